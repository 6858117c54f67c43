using System;

namespace Bravatec.Xamarin.Forms
{
    /// <summary>
    /// An extra field of an incident, held as a reference and a value.
    /// </summary>
    public class IncidentExtras
    {
        /// <summary>Id.</summary>
        public int Id { get; set; }

        /// <summary>Incident id.</summary>
        public int IncidentId { get; set; }

        /// <summary>Reference.</summary>
        public string Reference { get; set; }

        /// <summary>Value.</summary>
        public string Value { get; set; }

        /// <summary>Create id.</summary>
        public int CreateId { get; set; }

        /// <summary>Create date.</summary>
        public DateTime CreateDate { get; set; }

        /// <summary>Amend id.</summary>
        public int AmendId { get; set; }

        /// <summary>Amend date.</summary>
        public DateTime AmendDate { get; set; }
    }
}
