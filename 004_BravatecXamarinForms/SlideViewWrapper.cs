using Xamarin.Forms;

namespace Bravatec.Xamarin.Forms
{
    /// <summary>
    /// Holds the drawn content of an authorisation list so that it can be placed on a page.
    /// </summary>
    public class SlideViewWrapper
    {
        /// <summary>The content.</summary>
        public View View { get; set; }
    }
}
