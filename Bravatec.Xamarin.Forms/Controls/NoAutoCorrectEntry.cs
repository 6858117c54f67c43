using Xamarin.Forms;

namespace Bravatec.Xamarin.Forms
{
    /// <summary>
    /// An entry with spell checking and text prediction switched off (e.g. for search terms).
    /// </summary>
    public class NoAutoCorrectEntry : Entry
    {
        #region Constructors

        /// <summary>
        /// Creates the entry without auto-correction.
        /// </summary>
        public NoAutoCorrectEntry()
        {
            IsSpellCheckEnabled = false;
            IsTextPredictionEnabled = false;
        }

        #endregion
    }
}
