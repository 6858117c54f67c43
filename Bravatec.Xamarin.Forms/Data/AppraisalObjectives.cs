using System;

namespace Bravatec.Xamarin.Forms
{
    /// <summary>
    /// An objective set on an appraisal.
    /// </summary>
    public class AppraisalObjectives
    {
        /// <summary>Appraisal objective id.</summary>
        public int AppraisalObjectiveId { get; set; }

        /// <summary>Created on appraisal assign id.</summary>
        public int CreatedOnAppraisalAssignId { get; set; }

        /// <summary>Multi user id.</summary>
        public int MultiUserId { get; set; }

        /// <summary>Active.</summary>
        public int Active { get; set; }

        /// <summary>Objective type.</summary>
        public string ObjectiveType { get; set; }

        /// <summary>Objective title.</summary>
        public string ObjectiveTitle { get; set; }

        /// <summary>Objective description.</summary>
        public string ObjectiveDescription { get; set; }

        /// <summary>Measure.</summary>
        public string Measure { get; set; }

        /// <summary>Support required.</summary>
        public string SupportRequired { get; set; }

        /// <summary>Actions past.</summary>
        public string ActionsPast { get; set; }

        /// <summary>Actions future.</summary>
        public string ActionsFuture { get; set; }

        /// <summary>Completion type.</summary>
        public string CompletionType { get; set; }

        /// <summary>Status.</summary>
        public string Status { get; set; }

        /// <summary>Target completion date.</summary>
        public DateTime? TargetCompletionDate { get; set; }

        /// <summary>Actual completion date.</summary>
        public DateTime? ActualCompletionDate { get; set; }

        /// <summary>Complete date.</summary>
        public DateTime? CompleteDate { get; set; }

        /// <summary>Employee comments.</summary>
        public string EmployeeComments { get; set; }

        /// <summary>Manager comments.</summary>
        public string ManagerComments { get; set; }

        /// <summary>Employee rating.</summary>
        public int? EmployeeRating { get; set; }

        /// <summary>Manager rating.</summary>
        public int? ManagerRating { get; set; }
    }
}
