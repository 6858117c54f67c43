// Stand-in for Android's share sheet (a chooser over the apps that take shared text), which can't be had here:
// the phone's screen shows what is shared.
using Bravatec.Xamarin.Forms;
using Xamarin.Forms;
using Xamarin.Forms.Platform.Android;

[assembly: Dependency(typeof(Bravatec.Xamarin.Shell.Droid.Shareable))]

namespace Bravatec.Xamarin.Shell.Droid
{
    /// <summary>
    /// Shares text or a link through the phone's share sheet.
    /// </summary>
    public class Shareable : IShareable
    {
        /// <summary>
        /// Opens the share sheet for the text or link.
        /// </summary>
        public void OpenShareIntent(string content)
        {
            Phone.Notice("share: " + content);
        }
    }
}
