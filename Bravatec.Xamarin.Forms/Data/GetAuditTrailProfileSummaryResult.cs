using System;

namespace Bravatec.Xamarin.Forms
{
    /// <summary>
    /// A change to a profile column (position, home site ...).
    /// </summary>
    public class GetAuditTrailProfileSummaryResult
    {
        /// <summary>Id.</summary>
        public int Id { get; set; }

        /// <summary>Column name.</summary>
        public string ColumnName { get; set; }

        /// <summary>Old description.</summary>
        public string OldDescription { get; set; }

        /// <summary>New description.</summary>
        public string NewDescription { get; set; }

        /// <summary>Change date.</summary>
        public DateTime? ChangeDate { get; set; }
    }
}
