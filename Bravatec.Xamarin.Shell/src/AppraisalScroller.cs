using Bravatec.Xamarin.Forms;
using System;
using Xamarin.Forms;

namespace Bravatec.Xamarin.Shell
{
    //This is a custom scrollview used in the appraisal screen. Once scrolling has stopped, the content is re-measured
    internal class AppraisalScroller : ScrollView
    {
        double d_LastScrollY;

        public AppraisalScroller()
        {
            Scrolled += (sender, e) =>
            {
                // Each Scrolled event starts its own one-second timer, which keeps polling until
                // the offset stops changing.
                Device.StartTimer(TimeSpan.FromSeconds(1), () =>
                {
                    // Scrolling is taken as finished when the offset is unchanged since the
                    // previous tick; the timer then stops by returning false.
                    if (ScrollY == d_LastScrollY)
                    {
                        // Only a StackLayoutExtended content gets re-measured; any other content
                        // is left as it is.
                        if (Content is StackLayoutExtended) ((StackLayoutExtended)Content).ForceInvalidateMeasure();
                        return false;
                    }

                    d_LastScrollY = ScrollY;
                    return true;
                });
            };
        }
    }
}
