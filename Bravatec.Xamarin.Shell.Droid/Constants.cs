namespace Bravatec.Xamarin.Shell.Droid
{
    /// <summary>
    /// The push notification settings the app's activity gives before it registers for push.
    /// </summary>
    public static class Constants
    {
        #region Properties
        /// <summary>
        /// The push sender's project number.
        /// </summary>
        public static string SenderID { get; set; }

        /// <summary>
        /// The notification hub's name.
        /// </summary>
        public static string NotificationHubPath { get; set; }

        /// <summary>
        /// The connection string of the notification hub's namespace.
        /// </summary>
        public static string ConnectionString { get; set; }
        #endregion
    }
}
