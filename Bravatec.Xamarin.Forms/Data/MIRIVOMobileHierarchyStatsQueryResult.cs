namespace Bravatec.Xamarin.Forms
{
    /// <summary>
    /// Course statistics of a user below another.
    /// </summary>
    public class MIRIVOMobileHierarchyStatsQueryResult
    {
        /// <summary>Multi user id.</summary>
        public int MultiUserId { get; set; }

        /// <summary>Firstname.</summary>
        public string Firstname { get; set; }

        /// <summary>Surname.</summary>
        public string Surname { get; set; }

        /// <summary>Position.</summary>
        public string Position { get; set; }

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
