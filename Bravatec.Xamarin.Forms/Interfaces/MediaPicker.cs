using System;

namespace Bravatec.Xamarin.Forms
{
    /// <summary>
    /// A pick from the device's gallery, made by <see cref="ISettingsManager.InitMediaPicker"/> or
    /// <see cref="ISettingsManager.InitMediaPicker_video"/>. The platform fills in the chosen file
    /// and raises <see cref="ItemSelected"/>; the bytes stay null when nothing was chosen.
    /// </summary>
    public class MediaPicker
    {
        #region Events

        /// <summary>
        /// Raised once the user has chosen (or cancelled).
        /// </summary>
        public event EventHandler ItemSelected;

        #endregion

        #region Properties

        /// <summary>
        /// The chosen file's extension.
        /// </summary>
        public string FileExtension { get; set; }

        /// <summary>
        /// The chosen image's bytes; null when no image was chosen.
        /// </summary>
        public byte[] ImageBytes { get; set; }

        /// <summary>
        /// The chosen video's bytes; null when no video was chosen.
        /// </summary>
        public byte[] VideoBytes { get; set; }

        #endregion

        #region Methods

        /// <summary>
        /// Raises <see cref="ItemSelected"/>; called by the platform once the pick is over.
        /// </summary>
        public void OnItemSelected()
        {
            ItemSelected?.Invoke(this, EventArgs.Empty);
        }

        #endregion
    }
}
