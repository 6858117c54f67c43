using Xamarin.Forms;

namespace Bravatec.Xamarin.Shell
{
    /// <summary>
    /// Fixed colours and service keys of the Emotions page and its tab buttons, and how the page
    /// shows an error.
    /// </summary>
    public static class Defaults
    {
        #region Colours

        /// <summary>Page background.</summary>
        public static readonly Color BACKGROUND_COLOR = Color.White;

        /// <summary>Text on light backgrounds.</summary>
        public static readonly Color DARK_TEXT_COLOR = Color.FromHex("#333333");

        /// <summary>Background of text entries.</summary>
        public static readonly Color ENTRY_BACKGROUND_COLOR = Color.FromHex("#f5f5f5");

        /// <summary>Placeholder text of entries.</summary>
        public static readonly Color PLACEHOLDER_TEXT_COLOR = Color.FromHex("#999999");

        /// <summary>Background of even list rows.</summary>
        public static readonly Color ROW_EVEN_COLOR = Color.White;

        /// <summary>Background of odd list rows.</summary>
        public static readonly Color ROW_ODD_COLOR = Color.FromHex("#f2f2f2");

        /// <summary>Background of the strip the tab buttons sit on.</summary>
        public static readonly Color TAB_SELECTION_BACKGROUND = Color.FromHex("#eaeaea");

        /// <summary>Background of a tab button; clear, so the strip shows through.</summary>
        public static readonly Color TAB_BACKGROUND_COLOR = Color.Transparent;

        /// <summary>Text of a tab button.</summary>
        public static readonly Color TAB_TEXT_COLOR = DARK_TEXT_COLOR;

        #endregion

        #region Service keys

        /// <summary>Subscription key of the emotion service (setting BRAVATEC_EMOTE_KEY).</summary>
        public static readonly string EMOTE_SUB_KEY = System.Environment.GetEnvironmentVariable("BRAVATEC_EMOTE_KEY") ?? "";

        /// <summary>Subscription key of the computer vision service (setting BRAVATEC_COMPUTER_VISION_KEY).</summary>
        public static readonly string COMPUTER_VISION_SUB_KEY = System.Environment.GetEnvironmentVariable("BRAVATEC_COMPUTER_VISION_KEY") ?? "";

        #endregion

        #region Errors

        /// <summary>
        /// Shows the message in an error alert on the page.
        /// </summary>
        public static void DisplayError(Emotions page, string message)
        {
            Device.BeginInvokeOnMainThread(() => page.DisplayAlert("Error", message, "Close"));
        }

        #endregion
    }
}
