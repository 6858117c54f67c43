using System;

namespace Bravatec.Xamarin.Forms
{
    /// <summary>
    /// A booking request waiting for the manager or the organiser.
    /// </summary>
    public class EventPendingBooking
    {
        /// <summary>Id.</summary>
        public int Id { get; set; }

        /// <summary>Event course id.</summary>
        public int EventCourseId { get; set; }

        /// <summary>Multi user id.</summary>
        public int MultiUserId { get; set; }

        /// <summary>Employee firstname.</summary>
        public string EmployeeFirstname { get; set; }

        /// <summary>Employee surname.</summary>
        public string EmployeeSurname { get; set; }

        /// <summary>Manager multi user id.</summary>
        public int ManagerMultiUserId { get; set; }

        /// <summary>Manager firstname.</summary>
        public string ManagerFirstname { get; set; }

        /// <summary>Manager surname.</summary>
        public string ManagerSurname { get; set; }

        /// <summary>Manager approved date.</summary>
        public DateTime? ManagerApprovedDate { get; set; }

        /// <summary>Manager rejected date.</summary>
        public DateTime? ManagerRejectedDate { get; set; }

        /// <summary>Organiser approved date.</summary>
        public DateTime? OrganiserApprovedDate { get; set; }

        /// <summary>Organiser rejected date.</summary>
        public DateTime? OrganiserRejectedDate { get; set; }
    }
}
