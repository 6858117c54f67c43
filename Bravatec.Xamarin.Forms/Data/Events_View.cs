using System;

namespace Bravatec.Xamarin.Forms
{
    /// <summary>
    /// A dated run of an event course, with its venue, trainer and bookings.
    /// </summary>
    public class Events_View
    {
        #region Course

        /// <summary>Event course id.</summary>
        public int EventCourseId { get; set; }

        /// <summary>Event course names id.</summary>
        public int EventCourseNamesId { get; set; }

        /// <summary>Course name.</summary>
        public string CourseName { get; set; }

        /// <summary>Course type.</summary>
        public string CourseType { get; set; }

        /// <summary>Agenda.</summary>
        public string Agenda { get; set; }

        /// <summary>Event cost.</summary>
        public decimal? EventCost { get; set; }

        /// <summary>1 while the course is active.</summary>
        public int? EventCourseActive { get; set; }

        /// <summary>1 when the course is by invitation only.</summary>
        public int? InviteOnly { get; set; }

        /// <summary>1 when the course is cancelled.</summary>
        public int? Cancelled { get; set; }

        /// <summary>Multi id.</summary>
        public int? MultiId { get; set; }

        /// <summary>External reference.</summary>
        public string ExternalReference { get; set; }

        #endregion

        #region Dates

        /// <summary>Start date and time.</summary>
        public DateTime? EventDate { get; set; }

        /// <summary>End date and time.</summary>
        public DateTime? EventEndDate { get; set; }

        #endregion

        #region Venue

        /// <summary>Event venue id.</summary>
        public int? EventVenueId { get; set; }

        /// <summary>Venue name.</summary>
        public string VenueName { get; set; }

        /// <summary>Address line 1.</summary>
        public string Address1 { get; set; }

        /// <summary>Address line 2.</summary>
        public string Address2 { get; set; }

        /// <summary>Address line 3.</summary>
        public string Address3 { get; set; }

        /// <summary>Town.</summary>
        public string Town { get; set; }

        /// <summary>County.</summary>
        public string County { get; set; }

        /// <summary>Postcode.</summary>
        public string Postcode { get; set; }

        /// <summary>Map position of the venue.</summary>
        public Location EventLocation { get; set; }

        #endregion

        #region People

        /// <summary>Event trainer id.</summary>
        public int? EventTrainerId { get; set; }

        /// <summary>Trainer's name.</summary>
        public string Trainer { get; set; }

        /// <summary>The organising user.</summary>
        public int? EventOrganiser { get; set; }

        /// <summary>Organiser's name.</summary>
        public string Organiser { get; set; }

        #endregion

        #region Places

        /// <summary>Minimum attendees.</summary>
        public int? MinAttendees { get; set; }

        /// <summary>Maximum attendees.</summary>
        public int? MaxAttendees { get; set; }

        /// <summary>Attendees.</summary>
        public int? Attendees { get; set; }

        /// <summary>Total bookings.</summary>
        public int? TotalBookings { get; set; }

        #endregion
    }
}
