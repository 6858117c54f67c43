using System.Text.RegularExpressions;
using Xamarin.Forms;

namespace Bravatec.Xamarin.Forms
{
    /// <summary>
    /// An entry that takes whole numbers only: it shows the numeric keyboard, and text that is not
    /// a whole number (an optional minus sign then digits) is put back to the previous text.
    /// </summary>
    public class IntegerOnlyEntry : Entry
    {
        #region Fields

        private static readonly Regex r_Integer = new Regex("^-?[0-9]*$");

        #endregion

        #region Constructors

        /// <summary>
        /// Creates the entry with the numeric keyboard.
        /// </summary>
        public IntegerOnlyEntry()
        {
            Keyboard = Keyboard.Numeric;
        }

        #endregion

        #region Methods

        /// <summary>
        /// Puts back the previous text when the new text is not a whole number; otherwise raises
        /// TextChanged as usual.
        /// </summary>
        protected override void OnTextChanged(string oldValue, string newValue)
        {
            if (!string.IsNullOrEmpty(newValue) && !r_Integer.IsMatch(newValue))
            {
                Text = oldValue;
                return;
            }

            base.OnTextChanged(oldValue, newValue);
        }

        #endregion
    }
}
