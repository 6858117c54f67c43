using System;

namespace Bravatec.Xamarin.Forms
{
    /// <summary>
    /// A comment on a news item.
    /// </summary>
    public class NewsComments_View
    {
        /// <summary>News comments id.</summary>
        public int NewsCommentsId { get; set; }

        /// <summary>News id.</summary>
        public int NewsId { get; set; }

        /// <summary>Multi user id.</summary>
        public int MultiUserId { get; set; }

        /// <summary>Commenter.</summary>
        public string Commenter { get; set; }

        /// <summary>Comments.</summary>
        public string Comments { get; set; }

        /// <summary>Comment date.</summary>
        public DateTime CommentDate { get; set; }

        /// <summary>False once the comment is deleted.</summary>
        public bool? Active { get; set; }
    }
}
