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
    }
}
