using System;
using Xamarin.Forms;

namespace Bravatec.Xamarin.Forms
{
    /// <summary>
    /// The web view of the messages, news and appraisal screens: it can send the links the user
    /// taps to the device's browser, switch off its touch gestures, and report a long press.
    /// </summary>
    public class MyWebView : WebView
    {
        #region Bindable properties

        /// <summary>
        /// The bindable property of <see cref="DisableGestures"/>.
        /// </summary>
        public static readonly BindableProperty DisableGesturesProperty =
            BindableProperty.Create(nameof(DisableGestures), typeof(bool), typeof(MyWebView), false);

        /// <summary>
        /// The bindable property of <see cref="OpenLinksInNewTab"/>.
        /// </summary>
        public static readonly BindableProperty OpenLinksInNewTabProperty =
            BindableProperty.Create(nameof(OpenLinksInNewTab), typeof(bool), typeof(MyWebView), false);

        #endregion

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
        /// Creates the web view.
        /// </summary>
        public MyWebView()
        {
            Navigating += MyWebView_Navigating;
        }

        #endregion

        #region Properties

        /// <summary>
        /// When true, the platform renderer ignores the web view's scroll and zoom gestures.
        /// </summary>
        public bool DisableGestures
        {
            get { return (bool)GetValue(DisableGesturesProperty); }
            set { SetValue(DisableGesturesProperty, value); }
        }

        /// <summary>
        /// When true, a tapped web link opens in the device's browser instead of in this view.
        /// </summary>
        public bool OpenLinksInNewTab
        {
            get { return (bool)GetValue(OpenLinksInNewTabProperty); }
            set { SetValue(OpenLinksInNewTabProperty, value); }
        }

        /// <summary>
        /// When true (the default), the platform renderer's web client gives its default answer
        /// when a page in the view asks to load another address; the course screens set it false
        /// for courses that open their own windows (SCORM) and on Android.
        /// </summary>
        public bool WebClientReturnDefault { get; set; } = true;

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

        /// <summary>
        /// Sends a link navigation (http or https) to the browser when
        /// <see cref="OpenLinksInNewTab"/> is set; the view keeps its own page.
        /// </summary>
        private void MyWebView_Navigating(object sender, WebNavigatingEventArgs e)
        {
            if (!OpenLinksInNewTab || e.NavigationEvent != WebNavigationEvent.NewPage)
            {
                return;
            }

            Uri u_Link;
            if (Uri.TryCreate(e.Url, UriKind.Absolute, out u_Link) && (u_Link.Scheme == Uri.UriSchemeHttp || u_Link.Scheme == Uri.UriSchemeHttps))
            {
                e.Cancel = true;
                Device.OpenUri(u_Link);
            }
        }

        #endregion
    }
}
