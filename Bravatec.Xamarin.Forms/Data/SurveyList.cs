using System;

namespace Bravatec.Xamarin.Forms
{
    /// <summary>
    /// A survey assigned to the user, with its dates and progress.
    /// </summary>
    public class SurveyList
    {
        /// <summary>Survey id.</summary>
        public int SurveyId { get; set; }

        /// <summary>The user's assignment of the survey.</summary>
        public int SurveyAssignId { get; set; }

        /// <summary>Title.</summary>
        public string Title { get; set; }

        /// <summary>Status, e.g. "Submitted".</summary>
        public string Status { get; set; }

        /// <summary>Active.</summary>
        public string Active { get; set; }

        /// <summary>Percentage of the survey answered.</summary>
        public int? Percentage_Complete { get; set; }

        /// <summary>Create date.</summary>
        public DateTime CreateDate { get; set; }

        /// <summary>Date the survey opens.</summary>
        public DateTime LiveStartDate { get; set; }

        /// <summary>Date the survey closes.</summary>
        public DateTime LiveEndDate { get; set; }

        /// <summary>The opening date as day/month/year.</summary>
        public string StartDateFormatted
        {
            get { return LiveStartDate.ToString("dd/MM/yyyy"); }
        }

        /// <summary>The closing date as day/month/year (the surveys list binds it).</summary>
        public string EndDateFormatted
        {
            get { return LiveEndDate.ToString("dd/MM/yyyy"); }
        }

        /// <summary>The title, as the surveys list binds it.</summary>
        public string TitleFormatted
        {
            get { return Title; }
        }

        /// <summary>The status, as the surveys list binds it.</summary>
        public string StatusFormatted
        {
            get { return Status; }
        }
    }
}
