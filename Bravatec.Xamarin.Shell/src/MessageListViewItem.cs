/*
 * Adds list-row display properties to a multi-user message result, taking its colours from the
 * Options given to the constructor.
 */
using Xamarin.Forms;
namespace Bravatec.Xamarin.Shell
{
    /// <summary>
    /// List item for an individual Message in the Message List
    /// </summary>
    public class MessageListViewItem : Bravatec.Xamarin.Forms.GetMultiUserMessagesResult
    {
        private Options o_Options;
        public MessageListViewItem(Options Options) : base()
        {
            this.o_Options = Options;
        }
        /// <summary>
        /// Creator and title are joined by a colon and two spaces: "A" and "B" give "A:  B".
        /// </summary>
        public string TitleText { get { return Creator + ":  " + MessageTitle; } }

        public string DescriptionText { get; set; }

        public Color TextColour { get { return o_Options.DarkText; } }

        /// <summary>
        /// Any HasRead value but 1, such as 0, gets the highlight background.
        /// </summary>
        public Color BackgroundColour { get { return HasRead != 1 ? o_Options.HighlightBackground : o_Options.AlternatingRowBackground2; } }

        public GridLength Spacing { get { return new GridLength(3, GridUnitType.Absolute); } }

        public Color DividerColour { get; set; }


        public View RightIcon { get; set; }

    }
}
