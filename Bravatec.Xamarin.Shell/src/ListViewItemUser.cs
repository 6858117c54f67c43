/*
 * Presents a user summary as a list row titled by first name and surname, with a description built
 * from the position and site name.
 */
using Xamarin.Forms;

namespace Bravatec.Xamarin.Shell
{
    public class ListViewItemUser : Bravatec.Xamarin.Forms.MultiUserSummary
    {
        public string TitleText
        {
            get { return Firstname + " " + Surname; }
        }

        public string DescriptionText
        {
            get
            {
                string narrative = "";
                if (string.IsNullOrWhiteSpace(Position) == false)
                {
                    narrative += Position;
                }
                if (string.IsNullOrWhiteSpace(SiteName) == false)
                {
                    // The " at " joiner is added only when both parts are present: Position
                    // "Manager" and SiteName "Leeds" give "Manager at Leeds", while a blank
                    // Position gives just "Leeds".
                    if (string.IsNullOrWhiteSpace(narrative) == false) narrative += " at ";
                    narrative += SiteName;
                }
                return narrative;
            }
        }

        public Color TextColour { get; set; }

        public Color BackgroundColour { get; set; }

        public GridLength Spacing
        {
            get { return new GridLength(0); }
        }
    }
}
