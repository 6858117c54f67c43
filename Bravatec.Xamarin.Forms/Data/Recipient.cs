namespace Bravatec.Xamarin.Forms
{
    /// <summary>
    /// A recipient of a message or news item: a user, position, site, division, role or "MyStaff".
    /// </summary>
    public class Recipient
    {
        /// <summary>Id.</summary>
        public int Id { get; set; }

        /// <summary>Type.</summary>
        public string Type { get; set; }

        /// <summary>Description.</summary>
        public string Description { get; set; }
    }
}
