namespace Bravatec.Xamarin.Forms
{
    /// <summary>
    /// A custom course a user may take, with their progress.
    /// </summary>
    public class MultiUsersValidCustomCourses_View
    {
        /// <summary>Custom courses id.</summary>
        public int CustomCoursesId { get; set; }

        /// <summary>Current status.</summary>
        public string CurrentStatus { get; set; }

        /// <summary>Percentage complete.</summary>
        public double? PercentageComplete { get; set; }
    }
}
