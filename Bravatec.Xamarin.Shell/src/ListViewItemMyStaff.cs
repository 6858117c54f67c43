/*
 * Supplies a fixed list row with a constant title and no description; unlike the other row classes
 * here, it wraps no underlying record.
 */
using Xamarin.Forms;

namespace Bravatec.Xamarin.Shell
{
    public class ListViewItemMyStaff
    {
        public string TitleText
        {
            get { return "Send to all of my staff"; }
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
