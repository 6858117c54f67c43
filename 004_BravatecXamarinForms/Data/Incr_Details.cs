namespace Bravatec.Xamarin.Forms
{
    /// <summary>
    /// Position and size of a drawn authorisation (group) entry, kept as a stack's binding context.
    /// </summary>
    public class Incr_Details
    {
        /// <summary>Id.</summary>
        public int id { get; set; }

        /// <summary>"authorisation group" or "authorisation".</summary>
        public string type { get; set; }

        /// <summary>Review initial left.</summary>
        public int review_initial_left { get; set; }

        /// <summary>Review initial top.</summary>
        public int review_initial_top { get; set; }

        /// <summary>Review initial width.</summary>
        public int review_initial_width { get; set; }

        /// <summary>Review initial height.</summary>
        public int review_initial_height { get; set; }

        /// <summary>Review initial width request.</summary>
        public int review_initial_widthRequest { get; set; }
    }
}
