namespace Bravatec.Xamarin.Forms
{
    /// <summary>
    /// Whether a user has sites below them.
    /// </summary>
    public class MultiUserHasSiteDescendantsResult
    {
        /// <summary>1 when they have.</summary>
        public int HasSiteDescendants { get; set; }
    }
}
