using System;

namespace Bravatec.Xamarin.Forms
{
    /// <summary>
    /// A social learning post, with whether the user has read it.
    /// </summary>
    public class SocialWithReadFlag
    {
        /// <summary>User upload id.</summary>
        public int UserUploadId { get; set; }

        /// <summary>Title to display.</summary>
        public string TitleToDisplay { get; set; }

        /// <summary>Description.</summary>
        public string Description { get; set; }

        /// <summary>Author.</summary>
        public string Author { get; set; }

        /// <summary>File type.</summary>
        public string FileType { get; set; }

        /// <summary>Upload end date.</summary>
        public DateTime? UploadEndDate { get; set; }
    }
}
