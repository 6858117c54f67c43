using System.Collections.Generic;
using Xamarin.Forms;

namespace Bravatec.Xamarin.Forms
{
    /// <summary>
    /// Settings of one page of the landing screen (before sign-in): its tile, header and content.
    /// </summary>
    public class LandingPageData
    {
        #region Tile

        /// <summary>Identifies the page; the landing tile carries it.</summary>
        public string ClassId { get; set; }

        /// <summary>Title of the page.</summary>
        public string Title { get; set; }

        /// <summary>Tile background colour.</summary>
        public Color ButtonBackgroundColor { get; set; }

        /// <summary>Tile text colour.</summary>
        public Color ButtonTextColor { get; set; }

        /// <summary>A page to open instead of building one from this data.</summary>
        public Page NavigatedPage { get; set; }

        #endregion

        #region Content

        /// <summary>How the page is laid out.</summary>
        public LandingPageType PageType { get; set; }

        /// <summary>Header image.</summary>
        public ImageSource HeaderImage { get; set; }

        /// <summary>Header background colour.</summary>
        public Color HeaderBackgroundColor { get; set; }

        /// <summary>Text (or HTML) of the page.</summary>
        public string TextContent { get; set; }

        /// <summary>Items of a list or grid page: a name and its icon.</summary>
        public Dictionary<string, ImageSource> ListItems { get; set; }

        /// <summary>True to turn the text matched by LinkConverter into links.</summary>
        public bool ConvertLinks { get; set; }

        /// <summary>Regular expression whose group 1 is made a link.</summary>
        public string LinkConverter { get; set; }

        /// <summary>Title of a web view page.</summary>
        public string WebViewTitle { get; set; }

        /// <summary>Address of a web view page.</summary>
        public string WebViewUrl { get; set; }

        #endregion
    }
}
