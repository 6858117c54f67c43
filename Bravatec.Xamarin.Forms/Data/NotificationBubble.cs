namespace Bravatec.Xamarin.Forms
{
    /// <summary>
    /// A count shown on a menu tile (e.g. unread messages).
    /// </summary>
    public class NotificationBubble
    {
        /// <summary>Names the tile the count belongs to.</summary>
        public string Description { get; set; }

        /// <summary>Counted.</summary>
        public int Counted { get; set; }
    }
}
