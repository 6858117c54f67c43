namespace Bravatec.Xamarin.Forms
{
    /// <summary>
    /// A user picked as an attendee.
    /// </summary>
    public class ChunksAttendee
    {
        /// <summary>Multi user id.</summary>
        public int MultiUserId { get; set; }

        /// <summary>Name.</summary>
        public string Name { get; set; }

        /// <summary>Position.</summary>
        public string Position { get; set; }

        /// <summary>Site.</summary>
        public string Site { get; set; }

        /// <summary>Attended.</summary>
        public bool Attended { get; set; }
    }
}
