namespace Bravatec.Xamarin.Forms
{
    /// <summary>
    /// How far a user has got through a course.
    /// </summary>
    public class GetMultiUserCoursesViewedResult
    {
        /// <summary>Product id.</summary>
        public int ProductId { get; set; }

        /// <summary>Percent complete.</summary>
        public int PercentComplete { get; set; }
    }
}
