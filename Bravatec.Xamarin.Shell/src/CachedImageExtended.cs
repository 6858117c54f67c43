/*
 * Extends the cached image with a LongPress event, which outside code raises by calling
 * OnLongPress, and can re-measure the layout whenever Source changes so the view resizes to a new
 * image.
 */
using System;
using Xamarin.Forms;
using FFImageLoading.Forms;

namespace Bravatec.Xamarin.Shell
{

    public class CachedImageExtended : CachedImage
    {
        private bool _invalidateOnSourceChange;

        public event EventHandler LongPress;

        public void OnLongPress(object sender, EventArgs e)
        {
            LongPress?.Invoke(sender, e);
        }

        public bool InvalidateOnSourceChange
        {
            get { return _invalidateOnSourceChange; }
            set { _invalidateOnSourceChange = value; }
        }

        public CachedImageExtended()
        {
            PropertyChanged += (sender, e) =>
            {
                // The re-measure happens only for Source changes, and only while
                // InvalidateOnSourceChange is on.
                if (!InvalidateOnSourceChange || e.PropertyName != SourceProperty.PropertyName)
                    return;

                this.InvalidateMeasure();
            };
        }
    }
}
