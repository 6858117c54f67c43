namespace Bravatec.Xamarin.Forms
{
    /// <summary>
    /// Number of answers one appraiser has given on an appraisal.
    /// </summary>
    public class AppraisalAnswerCount
    {
        /// <summary>The appraiser.</summary>
        public int MultiUserId { get; set; }

        /// <summary>Answers given so far.</summary>
        public int TotalAnswers { get; set; }
    }
}
