using System;

namespace Bravatec.Xamarin.Forms
{
    /// <summary>
    /// An entry of a user's training record.
    /// </summary>
    public class TrainingRecord
    {
        /// <summary>Description.</summary>
        public string Description { get; set; }

        /// <summary>Supplier.</summary>
        public string Supplier { get; set; }

        /// <summary>Department.</summary>
        public string Department { get; set; }

        /// <summary>Location.</summary>
        public string Location { get; set; }

        /// <summary>Start date.</summary>
        public DateTime StartDate { get; set; }

        /// <summary>End date.</summary>
        public DateTime EndDate { get; set; }

        /// <summary>Outcome.</summary>
        public string Outcome { get; set; }

        /// <summary>Comments.</summary>
        public string Comments { get; set; }
    }
}
