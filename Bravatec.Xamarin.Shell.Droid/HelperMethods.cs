// Stand-in for the push registration (the push service's device registration and the notification hub named by
// Constants), which can't be had here: the device gets a token of its own the first time, kept as the setting
// "UserToken" that sign-in sends as the DeviceIdentifier. No notification ever arrives.
using System;

namespace Bravatec.Xamarin.Shell.Droid
{
    /// <summary>
    /// Android helpers for the app's activity.
    /// </summary>
    public static class HelperMethods
    {
        #region Push
        /// <summary>
        /// Registers the device for push notifications: gives it a device token, saved as "UserToken".
        /// </summary>
        public static void Register()
        {
            SettingsManager sm_Settings = new SettingsManager();
            if (string.IsNullOrEmpty(sm_Settings.Load("UserToken")))
            {
                sm_Settings.Save("UserToken", Guid.NewGuid().ToString("N"));
            }
        }
        #endregion
    }
}
