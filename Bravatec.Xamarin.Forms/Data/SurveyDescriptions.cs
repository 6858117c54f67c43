namespace Bravatec.Xamarin.Forms
{
    /// <summary>
    /// The description of a survey.
    /// </summary>
    public class SurveyDescriptions
    {
        /// <summary>Id.</summary>
        public int Id { get; set; }

        /// <summary>Description.</summary>
        public string Description { get; set; }
    }
}
