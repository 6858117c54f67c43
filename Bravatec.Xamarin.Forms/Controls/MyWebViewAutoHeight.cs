using System;
using Xamarin.Forms;

namespace Bravatec.Xamarin.Forms
{
    /// <summary>
    /// A web view as tall as its page: once the page has loaded, its height is set to the height
    /// of the page's content, so it can sit in a scrolling layout without a scroll bar of its own.
    /// </summary>
    public class MyWebViewAutoHeight : WebView
    {
        #region Constructors

        /// <summary>
        /// Creates the web view.
        /// </summary>
        public MyWebViewAutoHeight()
        {
            Navigated += MyWebViewAutoHeight_Navigated;
        }

        #endregion

        #region Methods

        /// <summary>
        /// Reads the loaded page's content height from the platform's web view and takes it as
        /// this view's height.
        /// </summary>
        private async void MyWebViewAutoHeight_Navigated(object sender, WebNavigatedEventArgs e)
        {
            if (e.Result != WebNavigationResult.Success)
            {
                return;
            }

            string s_Height = await EvaluateJavaScriptAsync("document.body.scrollHeight");
            double d_Height;
            if (double.TryParse(s_Height, System.Globalization.NumberStyles.Float, System.Globalization.CultureInfo.InvariantCulture, out d_Height) && d_Height > 0)
            {
                Device.BeginInvokeOnMainThread(() => HeightRequest = d_Height);
            }
        }

        #endregion
    }
}
