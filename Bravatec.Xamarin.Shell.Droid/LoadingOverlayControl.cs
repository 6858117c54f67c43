using Xamarin.Forms;
using Xamarin.Forms.Platform.Android;

[assembly: Dependency(typeof(Bravatec.Xamarin.Shell.Droid.LoadingOverlayControl))]

namespace Bravatec.Xamarin.Shell.Droid
{
    /// <summary>
    /// The loading overlay the activity shows over the page, with a line of text (on the phone's screen).
    /// </summary>
    public class LoadingOverlayControl : ILoadingOverlayControl
    {
        #region Fields
        private static string s_Text = "Please Wait...";
        private static bool b_Visible;
        #endregion

        #region Overlay
        /// <summary>
        /// Shows the overlay; true once it shows.
        /// </summary>
        public bool ShowOverlay()
        {
            b_Visible = true;
            Phone.Overlay = s_Text;
            return true;
        }

        /// <summary>
        /// Hides the overlay; true once it is hidden.
        /// </summary>
        public bool HideOverlay()
        {
            b_Visible = false;
            Phone.Overlay = null;
            return true;
        }

        /// <summary>
        /// Whether the overlay shows.
        /// </summary>
        public bool IsOverlayVisible()
        {
            return b_Visible;
        }

        /// <summary>
        /// Sets the overlay's text, shown now or when it next shows.
        /// </summary>
        public bool ChangeOverlayText(string text)
        {
            s_Text = text;
            if (b_Visible)
            {
                Phone.Overlay = text;
            }
            return true;
        }

        /// <summary>
        /// Whether the overlay can show: an activity is there to show it on.
        /// </summary>
        public bool CanShowOverlay()
        {
            return global::Xamarin.Forms.Forms.Context != null;
        }
        #endregion
    }
}
