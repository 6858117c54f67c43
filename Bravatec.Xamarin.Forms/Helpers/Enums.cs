namespace Bravatec.Xamarin.Forms
{
    /// <summary>
    /// Codes that the screens compare with or send to the web service.
    /// </summary>
    public static class Enums
    {
        /// <summary>
        /// Activity codes recorded with DataManager.RecordActivity.
        /// </summary>
        public enum Activities
        {
            /// <summary>A menu button was used (the same code as the screens' other button taps).</summary>
            Menu = 34,

            /// <summary>A stats navigation button was used.</summary>
            Stats = 34
        }

        /// <summary>
        /// Application ids (Options.ApplicationId).
        /// </summary>
        public enum AppId
        {
            /// <summary>The OMS app, whose pathway screens keep the navigation bar.</summary>
            PROD_OMS = 32
        }

        /// <summary>
        /// Company (multi) ids.
        /// </summary>
        public enum Multi
        {
            /// <summary>OMS, whose pathway tiles show a percentage.</summary>
            OMS = 692
        }

        /// <summary>
        /// Activity codes of the screens, by library.
        /// </summary>
        public static class ScreenRef
        {
            /// <summary>
            /// Activity codes of the shell's screens.
            /// </summary>
            public enum Shell
            {
                /// <summary>A sort button of the site stats was used.</summary>
                StatsSites = 34,

                /// <summary>The site stats' search text changed.</summary>
                StatsSitesSearch = 37
            }
        }
    }
}
