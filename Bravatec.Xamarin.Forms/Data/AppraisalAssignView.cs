using System;

namespace Bravatec.Xamarin.Forms
{
    /// <summary>
    /// An appraisal assigned to an employee, with its manager and status.
    /// </summary>
    public class AppraisalAssignView
    {
        /// <summary>Appraisal assign id.</summary>
        public int AppraisalAssignId { get; set; }

        /// <summary>Appraisal id.</summary>
        public int AppraisalId { get; set; }

        /// <summary>Title.</summary>
        public string Title { get; set; }

        /// <summary>Appraisal term.</summary>
        public string AppraisalTerm { get; set; }

        /// <summary>Appraisal status.</summary>
        public string AppraisalStatus { get; set; }

        /// <summary>1 once the appraisal has ended.</summary>
        public int? AppraisalEnded { get; set; }

        /// <summary>Introduction shown before the sections.</summary>
        public string Introduction { get; set; }

        /// <summary>Assign date.</summary>
        public DateTime? AssignDate { get; set; }

        /// <summary>Complete date.</summary>
        public DateTime? CompleteDate { get; set; }

        /// <summary>Employee multi user id.</summary>
        public int EmployeeMultiUserId { get; set; }

        /// <summary>The employee's company.</summary>
        public int EmployeeMultiId { get; set; }

        /// <summary>Employee's name.</summary>
        public string Employee { get; set; }

        /// <summary>Manager multi user id.</summary>
        public int ManagerMultiUserId { get; set; }

        /// <summary>The user whose answers count as the manager's.</summary>
        public int ManagerAnswerMuid { get; set; }

        /// <summary>The employee's line manager.</summary>
        public int? LineManagerMultiUserId { get; set; }

        /// <summary>Manager's name.</summary>
        public string Manager { get; set; }
    }
}
