namespace Bravatec.Xamarin.Forms
{
    /// <summary>
    /// An event course.
    /// </summary>
    public class EventCourseNames
    {
        /// <summary>Event course names id.</summary>
        public int EventCourseNamesId { get; set; }

        /// <summary>Multi id.</summary>
        public int? MultiId { get; set; }

        /// <summary>Description.</summary>
        public string Description { get; set; }

        /// <summary>Course type.</summary>
        public string CourseType { get; set; }

        /// <summary>What to expect.</summary>
        public string What_To_Expect { get; set; }

        /// <summary>External reference.</summary>
        public string ExternalReference { get; set; }

        /// <summary>Display order.</summary>
        public int? DisplayOrder { get; set; }
    }
}
