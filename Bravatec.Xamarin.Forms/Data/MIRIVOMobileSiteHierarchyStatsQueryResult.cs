namespace Bravatec.Xamarin.Forms
{
    /// <summary>
    /// Course statistics of a site.
    /// </summary>
    public class MIRIVOMobileSiteHierarchyStatsQueryResult
    {
        /// <summary>Sitename.</summary>
        public string Sitename { get; set; }

        /// <summary>Total courses.</summary>
        public int TotalCourses { get; set; }

        /// <summary>Complete percentage.</summary>
        public double CompletePercentage { get; set; }

        /// <summary>Part complete percentage.</summary>
        public double PartCompletePercentage { get; set; }

        /// <summary>Not started percentage.</summary>
        public double NotStartedPercentage { get; set; }

        /// <summary>Fail percentage.</summary>
        public double FailPercentage { get; set; }
    }
}
