using Xamarin.Forms;

namespace Bravatec.Xamarin.Forms
{
    /// <summary>
    /// The picker of the forms, with a placeholder colour: the picker's Title is its placeholder,
    /// shown until an item is picked.
    /// </summary>
    public class PickerExtended : Picker
    {
        #region Properties

        /// <summary>
        /// The colour of the placeholder (the picker's TitleColor).
        /// </summary>
        public Color PlaceholderTextColor
        {
            get { return TitleColor; }
            set { TitleColor = value; }
        }

        #endregion
    }
}
