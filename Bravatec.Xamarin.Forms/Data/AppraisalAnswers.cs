namespace Bravatec.Xamarin.Forms
{
    /// <summary>
    /// One answer to an appraisal question.
    /// </summary>
    public class AppraisalAnswers
    {
        /// <summary>Appraisal answer id.</summary>
        public int AppraisalAnswerId { get; set; }

        /// <summary>Appraisal assign id.</summary>
        public int AppraisalAssignId { get; set; }

        /// <summary>Appraisal question id.</summary>
        public int AppraisalQuestionId { get; set; }

        /// <summary>The user who gave the answer.</summary>
        public long MultiUserId { get; set; }

        /// <summary>Answer value.</summary>
        public string AnswerValue { get; set; }

        /// <summary>Comments.</summary>
        public string Comments { get; set; }

        /// <summary>Type of the question answered.</summary>
        public string QuestionType { get; set; }

        /// <summary>Set when the answer was overridden.</summary>
        public int? AnswerOveridden { get; set; }
    }
}
