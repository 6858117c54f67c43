/*
 * Presents a position as a list row titled by its Description, with empty description text,
 * settable colours and a Spacing of zero.
 */
using Xamarin.Forms;

namespace Bravatec.Xamarin.Shell
{
    public class ListViewItemPosition : Bravatec.Xamarin.Forms.Position
    {
        public string TitleText
        {
            get { return Description; }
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
