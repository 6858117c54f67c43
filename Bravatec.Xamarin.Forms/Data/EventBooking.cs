using System;

namespace Bravatec.Xamarin.Forms
{
    /// <summary>
    /// A user's booking on an event course.
    /// </summary>
    public class EventBooking
    {
        /// <summary>Event booking id.</summary>
        public int EventBookingId { get; set; }

        /// <summary>Event course id.</summary>
        public int EventCourseId { get; set; }

        /// <summary>Multi user id.</summary>
        public int MultiUserId { get; set; }

        /// <summary>Firstname.</summary>
        public string Firstname { get; set; }

        /// <summary>Booking date.</summary>
        public DateTime? BookingDate { get; set; }

        /// <summary>Attendance confirmed.</summary>
        public int? AttendanceConfirmed { get; set; }

        /// <summary>Attended.</summary>
        public int? Attended { get; set; }

        /// <summary>Passed.</summary>
        public int? Passed { get; set; }

        /// <summary>Failed.</summary>
        public int? Failed { get; set; }

        /// <summary>Cancelled date.</summary>
        public DateTime? CancelledDate { get; set; }

        /// <summary>Not attending reason.</summary>
        public string NotAttendingReason { get; set; }

        /// <summary>Certificate issued.</summary>
        public int? CertificateIssued { get; set; }

        /// <summary>External reference.</summary>
        public string ExternalReference { get; set; }

        /// <summary>Create date.</summary>
        public DateTime? CreateDate { get; set; }

        /// <summary>Create id.</summary>
        public int? CreateId { get; set; }
    }
}
