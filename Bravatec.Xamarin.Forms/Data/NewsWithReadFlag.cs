using System;
using System.ComponentModel;

namespace Bravatec.Xamarin.Forms
{
    /// <summary>
    /// A news item with the user's read and like flags and its comment and like counts.
    /// </summary>
    public class NewsWithReadFlag : INotifyPropertyChanged
    {
        #region Fields

        /// <summary>Backing value of Caption.</summary>
        protected string _caption;

        /// <summary>Backing value of NewsContent.</summary>
        protected string _newsContent;

        #endregion

        #region Item

        /// <summary>News id.</summary>
        public int NewsId { get; set; }

        /// <summary>Multi id.</summary>
        public int? MultiId { get; set; }

        /// <summary>News title.</summary>
        public string NewsTitle { get; set; }

        /// <summary>Kind of news: "text", "image", "video" or "audio".</summary>
        public string NewsType { get; set; }

        /// <summary>Text, HTML or, for media, the media address.</summary>
        public string NewsContent
        {
            get { return _newsContent; }
            set { _newsContent = value; }
        }

        /// <summary>Caption of a media item.</summary>
        public string Caption
        {
            get { return _caption; }
            set { _caption = value; }
        }

        /// <summary>Thumbnail image address.</summary>
        public string ThumbnailUrl { get; set; }

        /// <summary>Author's name.</summary>
        public string Author { get; set; }

        /// <summary>Create id.</summary>
        public int CreateId { get; set; }

        /// <summary>Create date.</summary>
        public DateTime CreateDate { get; set; }

        /// <summary>1 while the item is shown.</summary>
        public int? Active { get; set; }

        /// <summary>1 when the item goes to everyone.</summary>
        public int? GlobalNews { get; set; }

        /// <summary>Whether comments are allowed (0 or missing for none).</summary>
        public int? AllowComments { get; set; }

        /// <summary>Priority in the list.</summary>
        public int? Priority { get; set; }

        #endregion

        #region The user

        /// <summary>1 once the user has read it.</summary>
        public int HasRead { get; set; }

        /// <summary>When the user read it.</summary>
        public DateTime? ReadDate { get; set; }

        /// <summary>1 when the user likes it.</summary>
        public int? HasLiked { get; set; }

        /// <summary>Comments on the item.</summary>
        public int? NoOfComments { get; set; }

        /// <summary>Likes of the item.</summary>
        public int? NoOfLikes { get; set; }

        /// <summary>1 once the item was drawn on the first page of the list.</summary>
        public int? Paged { get; set; }

        #endregion

        #region Property changed

        /// <summary>Raised when a property changes.</summary>
        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>Reports that the named property has changed.</summary>
        protected void OnPropertyChanged(string propertyName)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        #endregion
    }
}
