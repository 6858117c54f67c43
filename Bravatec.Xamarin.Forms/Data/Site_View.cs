namespace Bravatec.Xamarin.Forms
{
    /// <summary>
    /// A site of the company.
    /// </summary>
    public class Site_View
    {
        /// <summary>Site id.</summary>
        public int? SiteId { get; set; }

        /// <summary>Site name.</summary>
        public string SiteName { get; set; }

        /// <summary>Site no.</summary>
        public string SiteNo { get; set; }

        /// <summary>Address.</summary>
        public string Address { get; set; }

        /// <summary>Multi id.</summary>
        public int? MultiId { get; set; }

        /// <summary>Division id.</summary>
        public int? DivisionId { get; set; }

        /// <summary>Division.</summary>
        public string Division { get; set; }

        /// <summary>Region.</summary>
        public string Region { get; set; }

        /// <summary>External reference.</summary>
        public string ExternalReference { get; set; }

        /// <summary>The user that stands for the site.</summary>
        public int? SiteMultiUserId { get; set; }
    }
}
