// The README's example: an app's own options for the shell library's screens, as a caller sets them.
using Bravatec.Xamarin.Shell;
using Bravatec.Xamarin.Shell.Menu;

namespace Example
{
    /// <summary>
    /// The example's options: the shell's circle menu with its Log out footer and a "Mojo" and a "Chunks" tile, the
    /// sample view off, and the screens' actions on (the messages' delete button, news likes and comments, downloads
    /// and the video upload, the profile's private info with the password change, the pathway congratulations).
    /// </summary>
    public class ExampleOptions : GuestOptions
    {
        /// <summary>The example's settings.</summary>
        public ExampleOptions() : base(typeof(ExampleOptions))
        {
            SampleAppView = false;
            ShowMessagesArchiveButton = true;
            NewsButtonText = "Likes";
            NewsLikesButtonText = "Like";
            NewsLikePageTitleText = "Likes";
            NewsNoCommentsAndLikesOnList = true;
            ShowNewsCommentMore = true;
            ShowDownloadButton = true;
            VideoAdminUploader = true;
            ShowCongratsPathway = true;
            ShowPrivateProfile = true;

            ThreeGridCircleLayout l_Menu = (ThreeGridCircleLayout)MenuData;
            // The menu was made by GuestOptions, so its footer follows the option here.
            l_Menu.HasTileFooter = ShowLogoutButtonOnMenu = true;
            l_Menu.Tiles.Add(ThreeGridCircleLayout.CreateNewWaveLayoutTile(l_Menu, "Mojo", MenuAppraisals));
            l_Menu.Tiles.Add(ThreeGridCircleLayout.CreateNewWaveLayoutTile(l_Menu, "Chunks", MenuEvents));
        }
    }
}
