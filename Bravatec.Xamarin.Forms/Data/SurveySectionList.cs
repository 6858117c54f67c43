namespace Bravatec.Xamarin.Forms
{
    /// <summary>
    /// A section of a survey.
    /// </summary>
    public class SurveySectionList
    {
        /// <summary>Id.</summary>
        public int Id { get; set; }

        /// <summary>Survey id.</summary>
        public int SurveyId { get; set; }

        /// <summary>Order.</summary>
        public int Order { get; set; }

        /// <summary>Title.</summary>
        public string Title { get; set; }

        /// <summary>Description.</summary>
        public string Description { get; set; }
    }
}
