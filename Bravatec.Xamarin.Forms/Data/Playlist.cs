namespace Bravatec.Xamarin.Forms
{
    /// <summary>
    /// A video playlist.
    /// </summary>
    public class Playlist
    {
        /// <summary>Id.</summary>
        public int Id { get; set; }

        /// <summary>Parent id.</summary>
        public int? Parent_Id { get; set; }

        /// <summary>Title.</summary>
        public string Title { get; set; }

        /// <summary>Display order.</summary>
        public int? DisplayOrder { get; set; }

        /// <summary>Thumbnail resource id.</summary>
        public int ThumbnailResourceId { get; set; }
    }
}
