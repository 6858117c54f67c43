namespace Bravatec.Xamarin.Forms
{
    /// <summary>
    /// Which sites, positions and divisions an event course applies to (0 for all).
    /// </summary>
    public class EventConfig
    {
        /// <summary>Event course name id.</summary>
        public int EventCourseNameId { get; set; }

        /// <summary>Site id.</summary>
        public int SiteId { get; set; }

        /// <summary>Position id.</summary>
        public int PositionId { get; set; }

        /// <summary>Division id.</summary>
        public int DivisionId { get; set; }
    }
}
