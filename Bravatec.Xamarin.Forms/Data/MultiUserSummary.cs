namespace Bravatec.Xamarin.Forms
{
    /// <summary>
    /// A user's name, position and site, as lists of users show them.
    /// </summary>
    public class MultiUserSummary
    {
        /// <summary>Multi user id.</summary>
        public int MultiUserId { get; set; }

        /// <summary>Multi id.</summary>
        public int MultiId { get; set; }

        /// <summary>Title.</summary>
        public string Title { get; set; }

        /// <summary>Firstname.</summary>
        public string Firstname { get; set; }

        /// <summary>Surname.</summary>
        public string Surname { get; set; }

        /// <summary>Position id.</summary>
        public int? PositionId { get; set; }

        /// <summary>Position.</summary>
        public string Position { get; set; }

        /// <summary>Site id.</summary>
        public int? SiteId { get; set; }

        /// <summary>Site name.</summary>
        public string SiteName { get; set; }
    }
}
