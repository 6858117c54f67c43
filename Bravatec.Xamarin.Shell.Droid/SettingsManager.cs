using System.IO;
using System.Threading.Tasks;
using Android.App;
using Android.Content;
using Android.Views;
using Bravatec.Xamarin.Forms;
using Plugin.Geolocator;
using Plugin.Media;
using Plugin.Media.Abstractions;
using Xamarin.Forms;

[assembly: Dependency(typeof(Bravatec.Xamarin.Shell.Droid.SettingsManager))]

namespace Bravatec.Xamarin.Shell.Droid
{
    /// <summary>
    /// The Android settings store and device services: settings and passwords in the app's shared preferences,
    /// the connection state, the screen's sleep, the position from the geolocator and picks from the gallery
    /// through the media plug-in.
    /// </summary>
    public class SettingsManager : ISettingsManager
    {
        #region Fields
        private const string s_SettingsName = "BRAVATECSettings";
        private const string s_PasswordsName = "BRAVATECPasswords";
        private const int i_FixTimeoutMs = 5000;
        #endregion

        #region Settings
        /// <summary>
        /// Keeps a setting in the shared preferences.
        /// </summary>
        public void Save(string key, string value)
        {
            Preferences(s_SettingsName).Edit().PutString(key, value).Commit();
        }

        /// <summary>
        /// Reads a setting from the shared preferences; null when there is none.
        /// </summary>
        public string Load(string key)
        {
            return Preferences(s_SettingsName).GetString(key, null);
        }

        /// <summary>
        /// Keeps a user's password in the app's private passwords preferences.
        /// </summary>
        public void SavePassword(string key, string password)
        {
            Preferences(s_PasswordsName).Edit().PutString(key, password).Commit();
        }

        /// <summary>
        /// Reads a user's password; null when there is none.
        /// </summary>
        public string LoadPassword(string key)
        {
            return Preferences(s_PasswordsName).GetString(key, null);
        }

        private static ISharedPreferences Preferences(string name)
        {
            return Android.App.Application.Context.GetSharedPreferences(name, FileCreationMode.Private);
        }
        #endregion

        #region Device
        /// <summary>
        /// The connection's kind: the phone is on Wi-Fi (the web service is reached over this machine's network).
        /// </summary>
        public string InternetConnectionStatus()
        {
            return "wifi";
        }

        /// <summary>
        /// Keeps the activity's screen on (true) or lets it sleep again (false).
        /// </summary>
        public void SetSleepMode(bool keepAwake)
        {
            Activity a_Activity = (Activity)global::Xamarin.Forms.Forms.Context;
            if (keepAwake)
            {
                a_Activity.Window.AddFlags(WindowManagerFlags.KeepScreenOn);
            }
            else
            {
                a_Activity.Window.ClearFlags(WindowManagerFlags.KeepScreenOn);
            }
        }

        /// <summary>
        /// The geolocator's position; 0, 0 while location is off or has no fix.
        /// </summary>
        public global::Xamarin.Forms.Maps.Position GetCurrentLocation()
        {
            if (!CrossGeolocator.Current.IsGeolocationEnabled)
            {
                return new global::Xamarin.Forms.Maps.Position(0, 0);
            }
            Plugin.Geolocator.Abstractions.Position p_Fix = CrossGeolocator.Current.GetPositionAsync(i_FixTimeoutMs).Result;
            return p_Fix == null ? new global::Xamarin.Forms.Maps.Position(0, 0) : new global::Xamarin.Forms.Maps.Position(p_Fix.Latitude, p_Fix.Longitude);
        }
        #endregion

        #region Media
        /// <summary>
        /// Opens the gallery for an image; the picker gets the image's bytes and extension (none when nothing
        /// was picked) and raises ItemSelected on the main thread.
        /// </summary>
        public MediaPicker InitMediaPicker()
        {
            MediaPicker mp_Picker = new MediaPicker();
            Pick(CrossMedia.Current.PickPhotoAsync(), mp_Picker, (mp, ba) => mp.ImageBytes = ba);
            return mp_Picker;
        }

        /// <summary>
        /// Opens the gallery for a video; the picker gets the video's bytes and extension (none when nothing
        /// was picked) and raises ItemSelected on the main thread.
        /// </summary>
        public MediaPicker InitMediaPicker_video()
        {
            MediaPicker mp_Picker = new MediaPicker();
            Pick(CrossMedia.Current.PickVideoAsync(), mp_Picker, (mp, ba) => mp.VideoBytes = ba);
            return mp_Picker;
        }

        /// <summary>
        /// Once the pick is over, fills the picker from the picked file and raises ItemSelected, as the
        /// gallery's result comes back to the activity.
        /// </summary>
        private static void Pick(Task<MediaFile> pick, MediaPicker picker, System.Action<MediaPicker, byte[]> setBytes)
        {
            Device.BeginInvokeOnMainThread(async () =>
            {
                using (MediaFile mf_File = await pick)
                {
                    if (mf_File != null)
                    {
                        picker.FileExtension = Path.GetExtension(mf_File.Path);
                        setBytes(picker, File.ReadAllBytes(mf_File.Path));
                    }
                }
                picker.OnItemSelected();
            });
        }
        #endregion
    }
}
