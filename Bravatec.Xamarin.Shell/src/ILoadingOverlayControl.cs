/*
 * Contract for showing, hiding, querying and relabelling a loading overlay, with each call
 * returning a bool.
 */
namespace Bravatec.Xamarin.Shell
{
    public interface ILoadingOverlayControl
    {
        bool ShowOverlay();
        bool HideOverlay();
        bool IsOverlayVisible();
        bool ChangeOverlayText(string text);
        bool CanShowOverlay();
    }
}
