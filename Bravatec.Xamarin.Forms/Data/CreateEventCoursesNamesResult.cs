namespace Bravatec.Xamarin.Forms
{
    /// <summary>
    /// An event course a user has passed.
    /// </summary>
    public class CreateEventCoursesNamesResult
    {
        /// <summary>Event course names id.</summary>
        public int EventCourseNamesId { get; set; }
    }
}
