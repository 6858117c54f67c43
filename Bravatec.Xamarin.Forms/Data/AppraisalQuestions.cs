namespace Bravatec.Xamarin.Forms
{
    /// <summary>
    /// A question on an appraisal section.
    /// </summary>
    public class AppraisalQuestions
    {
        /// <summary>Appraisal question id.</summary>
        public int AppraisalQuestionId { get; set; }

        /// <summary>Appraisal section id.</summary>
        public int AppraisalSectionId { get; set; }

        /// <summary>Question order.</summary>
        public int QuestionOrder { get; set; }

        /// <summary>Title.</summary>
        public string Title { get; set; }

        /// <summary>Description, as html when asked for with HtmlDesc.</summary>
        public string Description { get; set; }

        /// <summary>Label of the result set the question belongs to.</summary>
        public string ResultSetLabel { get; set; }

        /// <summary>Name of the question type, e.g. "Objectives" or "AppraiserPicker".</summary>
        public string QuestionType { get; set; }

        /// <summary>Question parameters.</summary>
        public string QuestionParameters { get; set; }

        /// <summary>Target.</summary>
        public string Target { get; set; }

        /// <summary>Mandatory.</summary>
        public string Mandatory { get; set; }

        /// <summary>Question this one takes its parameters from.</summary>
        public int? LinkedQuestionId { get; set; }
    }
}
