using System;

namespace Bravatec.Xamarin.Forms
{
    /// <summary>
    /// A user's statistics on one course, built from the stats service's results for the
    /// statistics screens.
    /// </summary>
    public class CourseStat
    {
        #region Course

        /// <summary>Multi user id (0 for a single user).</summary>
        public int MultiUserId { get; set; }

        /// <summary>Single id (0 for a company user).</summary>
        public int SingleId { get; set; }

        /// <summary>Product id, or the custom course id for a custom course.</summary>
        public int ProductId { get; set; }

        /// <summary>True for a custom course.</summary>
        public bool CustomCourse { get; set; }

        /// <summary>Course name.</summary>
        public string Product { get; set; }

        /// <summary>Colour of the course, as a hex string.</summary>
        public string ProductColourHex { get; set; }

        /// <summary>Course icon address.</summary>
        public string ProductIconUrl { get; set; }

        /// <summary>Status the stats service gives, if any.</summary>
        public string CurrentStatus { get; set; }

        /// <summary>1 once the course has been reset.</summary>
        public int CourseReset { get; set; }

        #endregion

        #region Dates

        /// <summary>Last action.</summary>
        public DateTime? ActionDate { get; set; }

        /// <summary>First action on the course.</summary>
        public DateTime? FirstTransaction { get; set; }

        /// <summary>Last question answered.</summary>
        public DateTime? LastQuestion { get; set; }

        /// <summary>Days since the user was last online.</summary>
        public int DaysSinceOnline { get; set; }

        #endregion

        #region Figures

        /// <summary>Attempts at the exam.</summary>
        public int? TotalAttempts { get; set; }

        /// <summary>Questions answered correctly.</summary>
        public int? TotalCorrect { get; set; }

        /// <summary>Questions on the course.</summary>
        public int? TotalQuestions { get; set; }

        /// <summary>Pages completed.</summary>
        public int? PagesComplete { get; set; }

        /// <summary>Pages on the course.</summary>
        public int? TotalPages { get; set; }

        /// <summary>Percentage of pages completed.</summary>
        public double? PercentPagesComplete { get; set; }

        /// <summary>Percentage of questions answered correctly.</summary>
        public double? PercentQuestionsCorrect { get; set; }

        /// <summary>Percentage needed to pass.</summary>
        public double? PassPercent { get; set; }

        /// <summary>Minutes spent on the course.</summary>
        public double? CourseTime { get; set; }

        /// <summary>Minutes spent on the exam.</summary>
        public double? ExamTime { get; set; }

        #endregion

        #region Status

        /// <summary>
        /// Status worked out from the figures: "Complete" once the score reaches the pass mark,
        /// "Fail" after an attempt that scored below it, "In Progress" once pages are done,
        /// otherwise "Not Started".
        /// </summary>
        public string CourseStatus
        {
            get
            {
                if (PercentQuestionsCorrect.HasValue && PassPercent.HasValue)
                {
                    if (PercentQuestionsCorrect.Value >= PassPercent.Value)
                    {
                        return "Complete";
                    }
                    if (TotalAttempts.GetValueOrDefault() > 0)
                    {
                        return "Fail";
                    }
                }
                if (PercentPagesComplete.GetValueOrDefault() > 0)
                {
                    return "In Progress";
                }
                return "Not Started";
            }
        }

        #endregion
    }
}
