namespace Bravatec.Xamarin.Forms
{
    /// <summary>
    /// A company (or one of its sites) with its address and map position.
    /// </summary>
    public class Multi
    {
        /// <summary>Multi id.</summary>
        public int MultiId { get; set; }

        /// <summary>Company name.</summary>
        public string CompanyName { get; set; }

        /// <summary>Address1.</summary>
        public string Address1 { get; set; }

        /// <summary>Town.</summary>
        public string Town { get; set; }

        /// <summary>Postcode.</summary>
        public string Postcode { get; set; }

        /// <summary>Latitude.</summary>
        public double? Latitude { get; set; }

        /// <summary>Longitude.</summary>
        public double? Longitude { get; set; }

        /// <summary>Distance from the searched position.</summary>
        public double Distance { get; set; }

        /// <summary>1 when only managers see online certificates.</summary>
        public int? ManagerOnlyOnlineCerts { get; set; }
    }
}
