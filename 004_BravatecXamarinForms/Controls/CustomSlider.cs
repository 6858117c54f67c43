using Xamarin.Forms;

namespace Bravatec.Xamarin.Forms
{
    /// <summary>
    /// The slider of the appraisal rating questions; a <see cref="Slider"/> whose ValueChanged the
    /// appraisal screens handle.
    /// </summary>
    public class CustomSlider : Slider
    {
    }
}
