using Xamarin.Forms;

namespace Bravatec.Xamarin.Forms
{
    /// <summary>
    /// An editor that grows with its text.
    /// </summary>
    public class EditorAutoHeight : Editor
    {
        #region Constructors

        /// <summary>
        /// Creates the editor, resizing as its text changes.
        /// </summary>
        public EditorAutoHeight()
        {
            AutoSize = EditorAutoSizeOption.TextChanges;
        }

        #endregion
    }
}
