namespace Bravatec.Xamarin.Forms
{
    /// <summary>
    /// An item of a video playlist.
    /// </summary>
    public class GetPlaylistItemsResult
    {
        /// <summary>Resource id.</summary>
        public int ResourceId { get; set; }

        /// <summary>User upload id.</summary>
        public int UserUploadId { get; set; }

        /// <summary>Title.</summary>
        public string Title { get; set; }

        /// <summary>Resource file name.</summary>
        public string ResourceFileName { get; set; }

        /// <summary>Resource type.</summary>
        public string ResourceType { get; set; }

        /// <summary>User upload file type.</summary>
        public string UserUploadFileType { get; set; }

        /// <summary>Thumbnail resource id.</summary>
        public int? ThumbnailResourceId { get; set; }

        /// <summary>Display order.</summary>
        public int? DisplayOrder { get; set; }
    }
}
