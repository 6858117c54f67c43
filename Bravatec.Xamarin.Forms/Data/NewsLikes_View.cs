using System;

namespace Bravatec.Xamarin.Forms
{
    /// <summary>
    /// A like of a news item.
    /// </summary>
    public class NewsLikes_View
    {
        /// <summary>Multi user id.</summary>
        public int MultiUserId { get; set; }

        /// <summary>Liker.</summary>
        public string Liker { get; set; }

        /// <summary>Like date.</summary>
        public DateTime LikeDate { get; set; }
    }
}
