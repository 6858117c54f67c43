namespace Bravatec.Xamarin.Forms
{
    /// <summary>
    /// A question of a survey.
    /// </summary>
    public class SurveyQuestionList
    {
        /// <summary>Id.</summary>
        public int Id { get; set; }

        /// <summary>Section id.</summary>
        public int SectionId { get; set; }

        /// <summary>Question order.</summary>
        public int? QuestionOrder { get; set; }

        /// <summary>Display order.</summary>
        public int? DisplayOrder { get; set; }

        /// <summary>Question type id.</summary>
        public int QuestionTypeId { get; set; }

        /// <summary>Question description.</summary>
        public string QuestionDescription { get; set; }

        /// <summary>Question parameters.</summary>
        public string QuestionParameters { get; set; }

        /// <summary>Information.</summary>
        public string Information { get; set; }

        /// <summary>Mandatory.</summary>
        public string Mandatory { get; set; }

        /// <summary>The question this one depends on.</summary>
        public int? Dependancy_Id { get; set; }

        /// <summary>The answer that makes this question apply.</summary>
        public string Dependancy_Value { get; set; }
    }
}
