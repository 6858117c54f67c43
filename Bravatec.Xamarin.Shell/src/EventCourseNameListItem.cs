namespace Bravatec.Xamarin.Shell
{
    using Bravatec.Xamarin.Forms;

    using global::Xamarin.Forms;

    /// <summary>
    /// Encapsulates an item that is to be displayed in a list.
    /// </summary>
    public class EventCourseNameListItem : EventCourseNames
    {
        /// <summary>
        /// Gets the item's title text.
        /// </summary>
        public string TitleText
        {
            get
            {
                // The title shown in the list is the inherited course description, so an empty or
                // null description yields an empty title line.
                return this.Description;
            }
        }

        /// <summary>
        /// Gets the item's description text.
        /// </summary>
        public string DescriptionText
        {
            get
            {
                // The description line reuses the inherited course type rather than a separate
                // field.
                return this.CourseType;
            }
        }

        /// <summary>
        /// Gets or sets the colour for the item's text.
        /// </summary>
        public Color TextColour { get; set; }

        /// <summary>
        /// Gets or sets the colour of the list item's background.
        /// </summary>
        public Color BackgroundColour { get; set; }

        /// <summary>
        /// Gets or sets the colour of the list item's divider.
        /// </summary>
        public Color DividerColour { get; set; }

        /// <summary>
        /// Gets the grid length of an optional spacing element after each item (0d = no spacing element).
        /// </summary>
        public GridLength Spacing
        {
            get
            {
                // Always zero absolute height, so no spacing row is ever drawn between items.
                return new GridLength(0.0d, GridUnitType.Absolute);
            }
        }

        /// <summary>
        /// Gets or sets an optional right icon or button.
        /// </summary>
        public View RightIcon { get; set; }
    }
}
