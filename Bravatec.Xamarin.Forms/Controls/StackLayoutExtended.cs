using Xamarin.Forms;

namespace Bravatec.Xamarin.Forms
{
    /// <summary>
    /// A stack layout whose size can be measured again on request (the appraisal scroller does so
    /// when its content has changed).
    /// </summary>
    public class StackLayoutExtended : StackLayout
    {
        #region Methods

        /// <summary>
        /// Marks the layout's size as out of date, so it is measured and laid out again.
        /// </summary>
        public void ForceInvalidateMeasure()
        {
            InvalidateMeasure();
        }

        #endregion
    }
}
