using System;

namespace Bravatec.Xamarin.Forms
{
    /// <summary>
    /// A company user, as GetMultiUser returns them.
    /// </summary>
    public class MultiUser
    {
        #region Identity

        /// <summary>Multi user id.</summary>
        public int MultiUserId { get; set; }

        /// <summary>The company.</summary>
        public int MultiId { get; set; }

        /// <summary>User name.</summary>
        public string UserName { get; set; }

        /// <summary>Title.</summary>
        public string Title { get; set; }

        /// <summary>Firstname.</summary>
        public string Firstname { get; set; }

        /// <summary>Surname.</summary>
        public string Surname { get; set; }

        /// <summary>Initials.</summary>
        public string Initials { get; set; }

        /// <summary>Gender.</summary>
        public string Gender { get; set; }

        /// <summary>Date of birth.</summary>
        public DateTime? DateofBirth { get; set; }

        /// <summary>NI number.</summary>
        public string NINumber { get; set; }

        /// <summary>Staff id.</summary>
        public string StaffId { get; set; }

        /// <summary>External reference.</summary>
        public string ExternalReference { get; set; }

        /// <summary>External reference2.</summary>
        public string ExternalReference2 { get; set; }
        #endregion

        #region Contact

        /// <summary>Email.</summary>
        public string Email { get; set; }

        /// <summary>Telephone.</summary>
        public string Telephone { get; set; }

        /// <summary>Mobile.</summary>
        public string Mobile { get; set; }

        /// <summary>Home address1.</summary>
        public string HomeAddress1 { get; set; }

        /// <summary>Home address2.</summary>
        public string HomeAddress2 { get; set; }

        /// <summary>Home address3.</summary>
        public string HomeAddress3 { get; set; }

        /// <summary>Home town.</summary>
        public string HomeTown { get; set; }

        /// <summary>Home county.</summary>
        public string HomeCounty { get; set; }

        /// <summary>Home postcode.</summary>
        public string HomePostcode { get; set; }
        #endregion

        #region Employment

        /// <summary>Site id.</summary>
        public int? SiteId { get; set; }

        /// <summary>Position id.</summary>
        public int? PositionId { get; set; }

        /// <summary>Division id.</summary>
        public int? DivisionId { get; set; }

        /// <summary>Start date.</summary>
        public DateTime? StartDate { get; set; }

        /// <summary>Leave date.</summary>
        public DateTime? LeaveDate { get; set; }

        /// <summary>Segment.</summary>
        public string Segment { get; set; }

        /// <summary>Active.</summary>
        public int? Active { get; set; }
        #endregion

        #region Rights

        /// <summary>Admin.</summary>
        public int? Admin { get; set; }

        /// <summary>Appraisal admin.</summary>
        public int? AppraisalAdmin { get; set; }

        /// <summary>Authorisation admin.</summary>
        public int? AuthorisationAdmin { get; set; }

        /// <summary>Company admin.</summary>
        public int? CompanyAdmin { get; set; }

        /// <summary>Complaints admin.</summary>
        public int? ComplaintsAdmin { get; set; }

        /// <summary>Documents admin.</summary>
        public int? DocumentsAdmin { get; set; }

        /// <summary>Enforcement liaison admin.</summary>
        public int? EnforcementLiaisonAdmin { get; set; }

        /// <summary>Enquiries admin.</summary>
        public int? EnquiriesAdmin { get; set; }

        /// <summary>Incident admin.</summary>
        public int? IncidentAdmin { get; set; }

        /// <summary>Resit admin.</summary>
        public int? ResitAdmin { get; set; }

        /// <summary>Roles admin.</summary>
        public int? RolesAdmin { get; set; }

        /// <summary>Training record admin.</summary>
        public int? TrainingRecordAdmin { get; set; }

        /// <summary>Custom course creator.</summary>
        public int? CustomCourseCreator { get; set; }

        /// <summary>Question bank tool.</summary>
        public int? QuestionBankTool { get; set; }

        /// <summary>Show reports.</summary>
        public int? ShowReports { get; set; }

        /// <summary>Menu selector.</summary>
        public int? MenuSelector { get; set; }

        /// <summary>Virtual user.</summary>
        public int? VirtualUser { get; set; }
        #endregion

        #region Sign-in

        /// <summary>Last login.</summary>
        public DateTime? LastLogin { get; set; }

        /// <summary>Failed login count.</summary>
        public int? FailedLoginCount { get; set; }

        /// <summary>Lockout date time.</summary>
        public DateTime? LockoutDateTime { get; set; }

        /// <summary>Reset password.</summary>
        public int? ResetPassword { get; set; }

        /// <summary>Reminder question.</summary>
        public string ReminderQuestion { get; set; }

        /// <summary>Reminder answer.</summary>
        public string ReminderAnswer { get; set; }

        /// <summary>T cs confirmed.</summary>
        public int? TCsConfirmed { get; set; }

        /// <summary>Start visible.</summary>
        public int? Start_Visible { get; set; }
        #endregion

        #region Directory

        /// <summary>Include in directory.</summary>
        public int? Include_In_Directory { get; set; }

        /// <summary>Directory position id.</summary>
        public int? Directory_Position_Id { get; set; }

        /// <summary>Directory bio.</summary>
        public string Directory_Bio { get; set; }

        /// <summary>Image id.</summary>
        public int? Image_Id { get; set; }

        /// <summary>The picture on the user's reward card, once loaded.</summary>
        public byte[] RewardCardImage { get; set; }
        #endregion

        #region Audit

        /// <summary>Create date.</summary>
        public DateTime? CreateDate { get; set; }

        /// <summary>Create id.</summary>
        public int? CreateId { get; set; }

        /// <summary>Amend date.</summary>
        public DateTime? AmendDate { get; set; }

        /// <summary>Amend id.</summary>
        public int? AmendId { get; set; }

        #endregion

        #region School

        /// <summary>The school or college the learner belongs to.</summary>
        public School School { get; set; }

        #endregion
    }
}
