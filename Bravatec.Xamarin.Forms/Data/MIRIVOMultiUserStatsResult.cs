namespace Bravatec.Xamarin.Forms
{
    /// <summary>
    /// A company user's statistics on one course, as the stats service gives them.
    /// </summary>
    public class MIRIVOMultiUserStatsResult
    {
        /// <summary>Multi user id.</summary>
        public int MultiUserId { get; set; }

        /// <summary>Product id.</summary>
        public int ProductId { get; set; }

        /// <summary>"Custom" for a custom course, whose id is then in ProductId.</summary>
        public string RecordType { get; set; }

        /// <summary>The course name.</summary>
        public string Description { get; set; }

        /// <summary>Current status.</summary>
        public string CurrentStatus { get; set; }

        /// <summary>Date in the stats service's text form.</summary>
        public string ActionDate { get; set; }

        /// <summary>Date in the stats service's text form.</summary>
        public string FirstTransactionDate { get; set; }

        /// <summary>Date in the stats service's text form.</summary>
        public string LastQuestionDate { get; set; }

        /// <summary>Days since online.</summary>
        public int? DaysSinceOnline { get; set; }

        /// <summary>Attempts.</summary>
        public int? Attempts { get; set; }

        /// <summary>Correct.</summary>
        public int? Correct { get; set; }

        /// <summary>Total questions.</summary>
        public int? TotalQuestions { get; set; }

        /// <summary>Page count.</summary>
        public int? PageCount { get; set; }

        /// <summary>Total pages.</summary>
        public int? TotalPages { get; set; }

        /// <summary>Percent pages complete.</summary>
        public double? PercentPagesComplete { get; set; }

        /// <summary>Percent questions correct.</summary>
        public double? PercentQuestionsCorrect { get; set; }

        /// <summary>Pass percent.</summary>
        public double? PassPercent { get; set; }

        /// <summary>Minutes spent on the course.</summary>
        public double? CourseTime { get; set; }

        /// <summary>Minutes spent on the exam.</summary>
        public double? ExamTime { get; set; }
    }
}
