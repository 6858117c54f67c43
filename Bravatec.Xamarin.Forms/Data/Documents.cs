using System;

namespace Bravatec.Xamarin.Forms
{
    /// <summary>
    /// An uploaded document attached to an item (incident, message, event ...).
    /// </summary>
    public class Documents
    {
        /// <summary>Document id.</summary>
        public int DocumentId { get; set; }

        /// <summary>What the document is attached to, e.g. "Attachment".</summary>
        public string DocumentType { get; set; }

        /// <summary>The item the document belongs to.</summary>
        public int ItemId { get; set; }

        /// <summary>Multi user id.</summary>
        public int? MultiUserId { get; set; }

        /// <summary>Create id.</summary>
        public int CreateId { get; set; }

        /// <summary>File name.</summary>
        public string FileName { get; set; }

        /// <summary>Where the file is stored.</summary>
        public string AzureUrl { get; set; }

        /// <summary>Upload date.</summary>
        public DateTime UploadDate { get; set; }

        /// <summary>Default document.</summary>
        public int DefaultDocument { get; set; }

        /// <summary>Active.</summary>
        public int Active { get; set; }
    }
}
