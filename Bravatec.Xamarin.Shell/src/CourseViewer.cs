using Xamarin.Forms;
using Bravatec.Xamarin.Forms;
using Bravatec.Xamarin.Forms.Menu;

namespace Bravatec.Xamarin.Shell
{
    /// <summary>
    /// Shows a launched course in a web view under the course's title. The screen that launches
    /// the course sets the web view's address once the single sign-on token is back.
    /// </summary>
    public class CourseViewer : MenuContainerPage
    {
        #region Fields

        /// <summary>
        /// The web view the course runs in.
        /// </summary>
        public MyWebView wv_WebView;

        #endregion

        #region Constructor

        /// <summary>
        /// Builds the page titled with the course's title, its web view still empty.
        /// </summary>
        public CourseViewer(DataManager dataManager, string CourseTitle) : base(false)
        {
            Title = CourseTitle;
            BackgroundColor = dataManager.Options.PageBackground;

            NavigationPage.SetHasBackButton(this, dataManager.Options.ShowNavbarButtons);
            NavigationPage.SetHasNavigationBar(this, dataManager.Options.ShowNavigationForCoursePlayer);

            wv_WebView = new MyWebView
            {
                BackgroundColor = dataManager.Options.PageBackground,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.FillAndExpand
            };

            Content = wv_WebView;
        }

        #endregion
    }
}
