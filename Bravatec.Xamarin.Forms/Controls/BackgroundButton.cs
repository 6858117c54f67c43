using Xamarin.Forms;

namespace Bravatec.Xamarin.Forms
{
    /// <summary>
    /// A button that shows its background colour with its border colour, width and radius; the
    /// screens use it for every coloured button. It adds nothing to <see cref="Button"/>: drawing
    /// the background is the platform renderer's work.
    /// </summary>
    public class BackgroundButton : Button
    {
    }
}
