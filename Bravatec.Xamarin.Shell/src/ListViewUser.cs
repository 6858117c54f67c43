using Bravatec.Xamarin.Forms;

using Xamarin.Forms;

namespace Bravatec.Xamarin.Shell
{
    /// <summary>
    /// Specialized a MultiUserSummary item for displaying in listviews
    /// </summary>
    public class ListViewUser : MultiUserSummary
    {
        /// <summary>
        /// Contact Fullname and Position if defined
        /// </summary>
        public string TitleText
        {
            get
            {
                // A null name part concatenates as empty, leaving just the single space.
                string fullname = Firstname + " " + Surname;
                // Null, empty or whitespace-only positions are left out, so no trailing hyphen
                // appears.
                if (!string.IsNullOrWhiteSpace(Position))
                {
                    // No spaces around the hyphen, e.g. "Jane Smith" and "Manager" give "Jane
                    // Smith-Manager".
                    fullname += "-" + Position;
                }

                return fullname;
            }
        }

        /// <summary>
        /// Get/Set the background colour of the cell when selected
        /// </summary>
        public Color HighlightBGColour { get; set; }

        /// <summary>
        /// Get/Set the subtitle colour
        /// </summary>
        public Color TextColour { get; set; }

        /// <summary>
        /// Get/Set the background colour of the cell
        /// </summary>
        public Color BackgroundColour { get; set; }

        /// <summary>
        /// Always a zero-width absolute length, so bound cells get no gap; a new GridLength is
        /// built on each read.
        /// </summary>
        public GridLength Spacing => new GridLength(0, GridUnitType.Absolute);
    }
}
