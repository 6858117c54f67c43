namespace Bravatec.Xamarin.Forms
{
    /// <summary>
    /// A resource (document, video ...).
    /// </summary>
    public class Resources
    {
        /// <summary>Resource id.</summary>
        public int ResourceId { get; set; }

        /// <summary>Resource category id.</summary>
        public int ResourceCategoryId { get; set; }

        /// <summary>Description.</summary>
        public string Description { get; set; }

        /// <summary>File name.</summary>
        public string FileName { get; set; }

        /// <summary>Resource type.</summary>
        public string ResourceType { get; set; }

        /// <summary>Thumbnail url.</summary>
        public string ThumbnailUrl { get; set; }
    }
}
