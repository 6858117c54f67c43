namespace Bravatec.Xamarin.Forms
{
    /// <summary>
    /// The device's settings store and services the screens need from the platform; got from the
    /// DependencyService, each platform implements it.
    /// </summary>
    public interface ISettingsManager
    {
        /// <summary>
        /// Keeps a setting on the device.
        /// </summary>
        void Save(string key, string value);

        /// <summary>
        /// Reads a setting kept on the device; null when there is none.
        /// </summary>
        string Load(string key);

        /// <summary>
        /// Keeps a password in the device's secure store.
        /// </summary>
        void SavePassword(string key, string password);

        /// <summary>
        /// Reads a password from the device's secure store; null when there is none.
        /// </summary>
        string LoadPassword(string key);

        /// <summary>
        /// The state of the internet connection: "no connection" when there is none, "cellular" on
        /// a mobile network, otherwise the connection's kind (e.g. "wifi").
        /// </summary>
        string InternetConnectionStatus();

        /// <summary>
        /// True keeps the screen awake (while an upload runs); false lets it sleep again.
        /// </summary>
        void SetSleepMode(bool keepAwake);

        /// <summary>
        /// The device's current position; 0, 0 while it has no fix yet.
        /// </summary>
        global::Xamarin.Forms.Maps.Position GetCurrentLocation();

        /// <summary>
        /// Opens the device's picker for an image; the returned picker raises ItemSelected once
        /// the user has chosen.
        /// </summary>
        MediaPicker InitMediaPicker();

        /// <summary>
        /// Opens the device's picker for a video; the returned picker raises ItemSelected once the
        /// user has chosen.
        /// </summary>
        MediaPicker InitMediaPicker_video();
    }
}
