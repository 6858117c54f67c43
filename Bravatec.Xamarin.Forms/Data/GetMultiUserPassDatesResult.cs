using System;

namespace Bravatec.Xamarin.Forms
{
    /// <summary>
    /// A course a user has passed, and when.
    /// </summary>
    public class GetMultiUserPassDatesResult
    {
        /// <summary>Multi user id.</summary>
        public int MultiUserId { get; set; }

        /// <summary>Product id.</summary>
        public int ProductId { get; set; }

        /// <summary>Custom course id.</summary>
        public int CustomCourseId { get; set; }

        /// <summary>Event course id.</summary>
        public int EventCourseId { get; set; }

        /// <summary>Cert id.</summary>
        public int CertId { get; set; }

        /// <summary>Pass date.</summary>
        public DateTime PassDate { get; set; }

        /// <summary>Faked pass.</summary>
        public int FakedPass { get; set; }
    }
}
