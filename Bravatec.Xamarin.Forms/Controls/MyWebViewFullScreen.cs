using System;
using Xamarin.Forms;

namespace Bravatec.Xamarin.Forms
{
    /// <summary>
    /// A web view that fills its page (documents, images and videos opened full screen), and
    /// reports a long press.
    /// </summary>
    public class MyWebViewFullScreen : WebView
    {
        #region Events

        /// <summary>
        /// Raised when the user presses and holds on the web view. A long press is a touch
        /// gesture that only the platform's web view sees, so the platform renderer raises it
        /// through <see cref="OnLongPress"/>.
        /// </summary>
        public event EventHandler LongPress;

        #endregion

        #region Constructors

        /// <summary>
        /// Creates the web view, filling the space it is given.
        /// </summary>
        public MyWebViewFullScreen()
        {
            HorizontalOptions = LayoutOptions.FillAndExpand;
            VerticalOptions = LayoutOptions.FillAndExpand;
        }

        #endregion

        #region Methods

        /// <summary>
        /// Raises <see cref="LongPress"/>; public so the platform renderer can call it. It passes
        /// the given sender on unchanged.
        /// </summary>
        public void OnLongPress(object sender, EventArgs e)
        {
            LongPress?.Invoke(sender, e);
        }

        #endregion
    }
}
