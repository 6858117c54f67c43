namespace Bravatec.Xamarin.Forms
{
    /// <summary>
    /// Information about a site.
    /// </summary>
    public class SiteInformation
    {
        /// <summary>Company name.</summary>
        public string CompanyName { get; set; }
    }
}
