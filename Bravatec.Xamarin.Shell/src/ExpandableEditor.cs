/*
 * Editor that re-measures its layout on every text change, so its size follows its text.
 */
using Xamarin.Forms;

namespace Bravatec.Xamarin.Shell
{
    public class ExpandableEditor : Editor
    {
        public ExpandableEditor()
        {
            TextChanged += (sender, e) => InvalidateMeasure();
        }
    }
}
