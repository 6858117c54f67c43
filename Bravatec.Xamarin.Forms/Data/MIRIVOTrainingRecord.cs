namespace Bravatec.Xamarin.Forms
{
    /// <summary>
    /// A course on a user's training record, as the stats service gives it.
    /// </summary>
    public class MIRIVOTrainingRecord
    {
        /// <summary>Multi user id.</summary>
        public int MultiUserId { get; set; }

        /// <summary>Product id.</summary>
        public int ProductId { get; set; }

        /// <summary>Description.</summary>
        public string Description { get; set; }

        /// <summary>Supplier.</summary>
        public string Supplier { get; set; }

        /// <summary>Date in the stats service's text form.</summary>
        public string StartDate { get; set; }

        /// <summary>Date in the stats service's text form.</summary>
        public string EndDate { get; set; }

        /// <summary>Outcome.</summary>
        public string Outcome { get; set; }
    }
}
