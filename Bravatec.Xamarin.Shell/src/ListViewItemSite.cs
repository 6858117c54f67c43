/*
 * Presents a site as a list row titled by its SiteName, with empty description text, settable
 * colours and a Spacing of zero.
 */
using Xamarin.Forms;

namespace Bravatec.Xamarin.Shell
{
    public class ListViewItemSite : Bravatec.Xamarin.Forms.Site_View
    {
        public string TitleText
        {
            get {  return this.SiteName; }
        }

        public string DescriptionText
        {
            get {  return ""; }
        }

        public Color TextColour { get; set; }

        public Color BackgroundColour { get; set; }

        public GridLength Spacing
        {
            get { return new GridLength(0); }
        }
    }
}
