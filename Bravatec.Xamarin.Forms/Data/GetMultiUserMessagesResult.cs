using System;

namespace Bravatec.Xamarin.Forms
{
    /// <summary>
    /// A message sent to or by the user.
    /// </summary>
    public class GetMultiUserMessagesResult
    {
        /// <summary>Message id.</summary>
        public int MessageId { get; set; }

        /// <summary>Message title.</summary>
        public string MessageTitle { get; set; }

        /// <summary>Html content.</summary>
        public string HtmlContent { get; set; }

        /// <summary>The sender.</summary>
        public int CreateId { get; set; }

        /// <summary>The sender's name.</summary>
        public string Creator { get; set; }

        /// <summary>Create date.</summary>
        public DateTime CreateDate { get; set; }

        /// <summary>The recipients' names.</summary>
        public string Recipients { get; set; }

        /// <summary>1 once the user has read it.</summary>
        public int HasRead { get; set; }
    }
}
