using System;

namespace Bravatec.Xamarin.Forms
{
    /// <summary>
    /// Tells its listeners when the device's network status changes, and handles a change.
    /// </summary>
    public class NetworkManager
    {
        #region Fields
        /// <summary>
        /// The status text the settings manager gives when the device is offline.
        /// </summary>
        private const string s_NoConnection = "no connection";
        #endregion

        #region Events
        /// <summary>
        /// Raised with the old and the new status when the network status changes.
        /// </summary>
        public event EventHandler<NetworkStatusEventArgs> NetworkStatusChange;
        #endregion

        #region Methods
        /// <summary>
        /// Handles a new status: going offline tells the user, as the screens do, that the app
        /// needs an internet connection.
        /// </summary>
        public void HandleNetworkChange(string newStatus)
        {
            if (newStatus != s_NoConnection || global::Xamarin.Forms.Application.Current?.MainPage == null)
                return;

            global::Xamarin.Forms.Device.BeginInvokeOnMainThread(() =>
            {
                global::Xamarin.Forms.Application.Current.MainPage.DisplayAlert("No internet connection", "You must have an internet connection to use this app", "OK");
            });
        }
        #endregion
    }

    /// <summary>
    /// The previous and the new network status of a NetworkStatusChange.
    /// </summary>
    public class NetworkStatusEventArgs : EventArgs
    {
        /// <summary>The status before the change.</summary>
        public string OldStatus { get; set; }

        /// <summary>The status after the change.</summary>
        public string NewStatus { get; set; }
    }
}
