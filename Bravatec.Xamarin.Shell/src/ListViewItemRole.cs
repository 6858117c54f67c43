/*
 * Presents a role as a list row titled by its Description, with empty description text, settable
 * colours and a Spacing of zero.
 */
using Xamarin.Forms;

namespace Bravatec.Xamarin.Shell
{
    public class ListViewItemRole : Bravatec.Xamarin.Forms.Roles
    {
        public string TitleText
        {
            get {  return this.Description; }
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
