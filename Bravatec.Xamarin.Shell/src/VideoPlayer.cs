using Xamarin.Forms;
using Bravatec.Xamarin.Forms;

namespace Bravatec.Xamarin.Shell
{
    /// <summary>
    /// Plays a video (a stored file or a YouTube link) full screen in a web view under its title.
    /// </summary>
    public class VideoPlayer : ContentPage
    {
        #region Fields

        private MyWebViewFullScreen wv_Video;

        #endregion

        #region Constructor

        /// <summary>
        /// Builds the page titled Title, playing the video at Url.
        /// </summary>
        public VideoPlayer(string Title, string Url)
        {
            this.Title = Title;
            BackgroundColor = Color.Black;

            wv_Video = new MyWebViewFullScreen { BackgroundColor = Color.Black, Source = Url };
            Content = wv_Video;
        }

        #endregion

        #region Methods

        /// <summary>
        /// Stops the video once the page has been left, by emptying the web view.
        /// </summary>
        public void Dispose()
        {
            wv_Video.Source = null;
        }

        #endregion
    }
}
