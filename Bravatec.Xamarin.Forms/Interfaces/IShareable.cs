namespace Bravatec.Xamarin.Forms
{
    /// <summary>
    /// Shares content through the platform's share sheet; got from the DependencyService.
    /// </summary>
    public interface IShareable
    {
        /// <summary>
        /// Opens the share sheet for the text or link.
        /// </summary>
        void OpenShareIntent(string content);
    }
}
