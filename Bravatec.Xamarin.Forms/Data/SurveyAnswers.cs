using System;

namespace Bravatec.Xamarin.Forms
{
    /// <summary>
    /// An answer to a survey question.
    /// </summary>
    public class SurveyAnswers
    {
        /// <summary>Id.</summary>
        public int Id { get; set; }

        /// <summary>Survey assign id.</summary>
        public int SurveyAssignId { get; set; }

        /// <summary>Survey question id.</summary>
        public int SurveyQuestionId { get; set; }

        /// <summary>Answer.</summary>
        public string Answer { get; set; }

        /// <summary>Create id.</summary>
        public int CreateId { get; set; }

        /// <summary>Create date.</summary>
        public DateTime CreateDate { get; set; }

        /// <summary>Amend id.</summary>
        public int AmendId { get; set; }

        /// <summary>Amend date.</summary>
        public DateTime AmendDate { get; set; }
    }
}
