/*
 * A view model for one news record in a list, built on NewsWithReadFlag, that turns the record's
 * fields into display text, counts, icons, media views and commands. Most properties are computed
 * each time they are read. The NewsContent, Caption and Likes setters raise change notifications
 * for the properties that depend on them, so bound views can refresh. All four commands share one
 * Navigating flag, which blocks repeat taps while a page push or a like call is running.
 * DataManager must be assigned before the like and page commands run, because they pass it to
 * pages and read its session and user from it.
 */
using System;
using FFImageLoading.Forms;
using System.Collections.Generic;
using Bravatec.Xamarin.Shell;
using Newtonsoft.Json;
using Xamarin.Forms;
using Bravatec.Xamarin.Forms;
using HtmlAgilityPack;
using System.Linq;
using System.Text.RegularExpressions;
using Plugin.DownloadManager;

namespace Bravatec.Xamarin.Shell
{
    /// <summary>
    /// Inherits the raw fields (NewsId, NewsTitle, CreateDate, NewsType, NoOfLikes, HasLiked and
    /// others) and exposes them in forms that the list cells bind to.
    /// </summary>
    public class NewsListViewItem : NewsWithReadFlag
	{
        /// <summary>
        /// The Options are kept only so TextColour can read DarkText from them.
        /// </summary>
        public NewsListViewItem(Options Options)
        {
            this.o_Options = Options;
        }

        /// <summary>
        /// Read by ExecuteLikeItem for DataAccess, SessionId and MultiUser, and handed to the likes
        /// and comments pages it opens.
        /// </summary>
        public DataManager DataManager { get; set; }

        public int NewsItemId { get { return this.NewsId; } }
        public string TitleText
        {
            get { return this.NewsTitle; }
        }
        public string DescriptionText
        {
            get
            {
                // Builds a relative age from CreateDate compared with local DateTime.Now. For
                // example, with creation at 10:05 today, 10:06 gives "Just now", 10:30 gives "25
                // minutes ago", and 14:00 gives "4 hours ago".
                DateTime createDate = this.CreateDate;
                int i_ThisYear = DateTime.Now.Date.Year;
                DateTime date;
                // Dates from earlier years skip every relative phrase and fall through to the "d
                // MMM yy" format.
                if (createDate.Date.Year == i_ThisYear)
                {
                    createDate = this.CreateDate;
                    DateTime dt_CreatedDay = createDate.Date;
                    date = DateTime.Now;
                    DateTime dt_Today = date.Date;
                    if (dt_CreatedDay == dt_Today)
                    {
                        date = DateTime.Now;
                        int i_HourNow = date.Hour;
                        createDate = this.CreateDate;
                        int i_HourCreated = createDate.Hour;
                        if (i_HourNow == i_HourCreated)
                        {
                            date = DateTime.Now;
                            int i_MinuteNow = date.Minute;
                            date = this.CreateDate;
                            // This is the minute part of the creation time plus two, so 10:05
                            // gives 7. Any current minute up to 7 within the same hour counts as
                            // just now.
                            int i_JustNowLimit = date.AddMinutes(2.0).Minute;
                            if (i_MinuteNow <= i_JustNowLimit)
                                return "Just now";
                            date = DateTime.Now;
                            int i_MinuteNowCount = date.Minute;
                            date = this.CreateDate;
                            int i_MinuteCreatedCount = date.Minute;
                            return (i_MinuteNowCount - i_MinuteCreatedCount).ToString() + " minutes ago";
                        }
                        date = DateTime.Now;
                        int i_HourNowNext = date.Hour;
                        createDate = this.CreateDate;
                        // AddHours wraps past midnight, but dt_CreatedDay == dt_Today already holds, so the
                        // hour can only be one later on the same day.
                        int i_HourAfterCreated = createDate.AddHours(1.0).Hour;
                        if (i_HourNowNext == i_HourAfterCreated)
                            return "1 i_HourNow ago";
                        date = DateTime.Now;
                        int i_HourNowCount = date.Hour;
                        createDate = this.CreateDate;
                        int i_HourCreatedCount = createDate.Hour;
                        return (i_HourNowCount - i_HourCreatedCount).ToString() + " hours ago";
                    }
                    // Reached for an earlier day of this year. Relative day text is used only
                    // while today is at most seven days after the creation date.
                    date = DateTime.Now;
                    DateTime dt_TodayForWeek = date.Date;
                    createDate = this.CreateDate;
                    date = createDate.Date;
                    DateTime dt_WeekAfterCreated = date.AddDays(7.0);
                    if (dt_TodayForWeek <= dt_WeekAfterCreated)
                    {
                        date = DateTime.Now;
                        DateTime dt_TodayForDay = date.Date;
                        createDate = this.CreateDate;
                        date = createDate.Date.AddDays(1.0);
                        if (dt_TodayForDay == date)
                            return "1 day ago";
                        date = DateTime.Now;
                        // Subtracting DayOfYear values is valid here because both dates lie in the
                        // current year. For example, 3 Mar (day 62) to 5 Mar (day 64) gives "2
                        // days ago" in a non-leap year.
                        int i_DayNow = date.DayOfYear;
                        createDate = this.CreateDate;
                        int i_DayCreated = createDate.DayOfYear;
                        return (i_DayNow - i_DayCreated).ToString() + " days ago";
                    }
                    // Older dates within this year show day and short month, such as "1 Mar", in
                    // the current culture.
                    return this.CreateDate.ToString("d MMM");
                }
                return this.CreateDate.ToString("d MMM yy");
            }
        }
        /// <summary>
        /// For image and video items this holds the media URL, which MediaView and
        /// ExecuteFullScreenNewsItem use as a source. The setter notifies each computed property
        /// that reads it.
        /// </summary>
        public string NewsContent
		{
			get
			{
				return this._newsContent;
			}
			set
			{
				this._newsContent = value;
				this.OnPropertyChanged("NewsContent");
				this.OnPropertyChanged("NewsDescription");
				this.OnPropertyChanged("NewsDescriptionStripped");
                this.OnPropertyChanged("NewsContentForWebView");
                this.OnPropertyChanged("NewsContentWithHTML");

            }
		}

        public string NewsContentWithHTML
        {
            get
            {
                // The stored content is inserted into a minimal HTML page unchanged, with no
                // encoding. The only style is a vertical margin on spans.
                return "<!DOCTYPE html><html><head><style>span { margin: 10px 0; }</style></head><body>" + _newsContent + "</body></html>";
            }
        }

        /// <summary>
        /// The setter notifies only the properties that read Caption. NewsContentWithHTML reads
        /// only NewsContent, so it is not notified here.
        /// </summary>
        public string Caption
		{
			get
			{
				return this._caption;
			}
			set
			{
				this._caption = value;
				this.OnPropertyChanged("Caption");
				this.OnPropertyChanged("NewsDescription");
				this.OnPropertyChanged("NewsDescriptionStripped");
                this.OnPropertyChanged("NewsContentForWebView");
			}
		}
		public string NewsDescription
		{
			get
			{
				// Video and image items, matched without regard to case, show the caption because
				// their content is a media URL. A null NewsType or any other type shows the
				// content itself.
				if (this.NewsType == null || (this.NewsType.ToLower() != "video" && this.NewsType.ToLower() != "image")) {
					return this.NewsContent;
				} else {
					return this.Caption;
				}
			}
		}
		public string NewsDescriptionStripped
		{
			get
			{
				// Content that starts with "http" is treated as a link rather than markup, so the
				// caption is shown.
				if (this.NewsContent.StartsWith("http")) {
					return this.Caption;
				}
				try {
					HtmlDocument doc = new HtmlDocument ();
					doc.LoadHtml (this.NewsContent);
					string text = "";
					// The inner text of each node in this list is joined with newlines, with no
					// separator before the first one.
					List<HtmlNode> ns = doc.DocumentNode.ChildNodes.Elements().ToList<HtmlNode>();
					for (int i = 0; i < ns.Count; i++) {
						if (i != 0) {
							text += "\n";
						}
						text += ns [i].InnerText;
					}
					// The lazy pattern removes each angle-bracket pair on its own, clearing any
					// tag text left after parsing. The catch below applies the same pattern to the
					// raw content if parsing throws.
					return Regex.Replace(text, "<.*?>", string.Empty);
				} catch (Exception) {
					return Regex.Replace(this.NewsContent, "<.*?>", string.Empty);
				}
			}
		}

		public WebViewSource NewsContentForWebView
		{
			get
			{
				// The description is wrapped in a div. For image and video items this displays the
				// caption, not the media URL.
				return new HtmlWebViewSource{
					Html = string.Format("<div>{0}</div>",this.NewsDescription),
					BindingContext = this,
				};
			}
		}

		public Dictionary<string,string> Links
		{
			get
			{
				// Maps a label to a URL for each anchor with an href in NewsDescription, in
				// document order. If anything throws, including Add on a repeated key, the entries
				// gathered so far are returned, so the result is never null.
				Dictionary<string,string> d_Links = new Dictionary<string, string> ();
                try
                {
                    HtmlDocument doc = new HtmlDocument();
                    doc.LoadHtml(this.NewsDescription);

                    HtmlNode Root = doc.DocumentNode;
                    var nodes = Root?.Descendants("a")?.Where(a => a.Attributes["href"] != null).ToList();
                    foreach (HtmlNode node in nodes)
                    {
                        string documentText = node.InnerText;
                        // Text of 25 characters or more is cut to its first 25 characters followed
                        // by "...".
                        if (documentText.Length >= 25)
                        {
                            documentText = documentText.Substring(0, 25) + "...";
                        }
                        // Counts existing keys that begin with this label. Two anchors named
                        // "Report" become "Report" and "Report (2)", and a third sees two matches
                        // and becomes "Report (3)".
                        int i_SameLabelCount = d_Links.Keys.Count(k => k.StartsWith(documentText));
                        if (i_SameLabelCount > 0)
                        {
                            documentText += string.Format(" ({0})", ++i_SameLabelCount);
                        }
                        d_Links.Add(documentText, HelperMethods.GetUrl(node.Attributes["href"].Value));
                    }
                }catch {
                    //just catch all - something to do with the HTML parsed...
                }
				return d_Links;
			}
		}

        public string CommentsNum
        {
            get {
                // A missing comment count is shown as "0".
                if (this.NoOfComments.HasValue)
                {
                    return this.NoOfComments.ToString();
                }
                else
                {
                    return "0";
                }
            }
        }
        public string LikesNum
        {
            get
            {
                if (this.NoOfLikes.HasValue)
                {
                    return this.NoOfLikes.ToString();
                }
                else
                {
                    return "0";
                }
            }
        }

        /// <summary>
        /// Produces the same text as CommentsNum.
        /// </summary>
        public string CommentsNumLarge
        {
            get {
                if (this.NoOfComments.HasValue)
                    return this.NoOfComments.ToString();
                else
                    return "0";
            }
        }
        /// <summary>
        /// Writes straight to NoOfLikes and refreshes the count text and the liked icon.
        /// </summary>
        public int? Likes
        {
            get { return this.NoOfLikes; }
            set
            {
                this.NoOfLikes = value;
                this.OnPropertyChanged("LikesNum");
                this.OnPropertyChanged("LikedIconURL");
            }
        }

        public string LikesNumLarge
        {
            get { if (this.NoOfLikes.HasValue)
                    return this.NoOfLikes.ToString();
                else
                    return "0";
            }
        }

        public bool LargeNumberGrid
        {
            get
            {
                int? noOfLikes = this.NoOfLikes;
                // GetValueOrDefault turns null into 0, so a null count gives false. Only counts of
                // 100 or more give true.
                return noOfLikes.GetValueOrDefault() > 99 & noOfLikes.HasValue;
            }
        }

        public bool SmallNumberGrid
        {
            get
            {
                int? noOfLikes = this.NoOfLikes;
                // True for counts under 100 and for a null count, so exactly one of
                // SmallNumberGrid and LargeNumberGrid is true for any value.
                if (noOfLikes.GetValueOrDefault() < 100 & noOfLikes.HasValue)
                    return true;
                noOfLikes = this.NoOfLikes;
                return !noOfLikes.HasValue;
            }
        }

        public Color CommentsNumColor { get { return Color.FromHex("BBBBBB"); } }
        public Color TextColour { get { return o_Options.DarkText; } }
        public Color BackgroundColour { get; set; }
        public Color DividerColour { get; set; }

        public GridLength Spacing { get { return new GridLength(3); } }

        public string NewsOwner { get { return base.Author; } }

        public ImageSource LikedIconURL {
            get
            {
                // Only a HasLiked value of exactly 1 shows the filled icon. A null value or any
                // other number shows the empty one.
                if ( !this.HasLiked.HasValue || (this.HasLiked.Value != 1) )
                    return ImageSource.FromResource("Bravatec.Xamarin.Shell.Images.like_false.png");
                return ImageSource.FromResource("Bravatec.Xamarin.Shell.Images.like_true.png");
            }
        }

        public int OverrideOrder_Priority { get { return this.Priority.Value; } }

        public string IconUrl
        {
            get
            {
                // Lower-cases NewsType, so a null NewsType throws here. Types other than the four
                // listed get an empty string.
                switch (NewsType.ToLower())
                {
                    case "image":
                        return "http://www.newsicons.example/MobileApp/images/ImageIconNew.png";
                    case "text":
                        return "http://www.newsicons.example/MobileApp/images/TextIconNew.png";
                    case "video":
                        return "http://www.newsicons.example/MobileApp/images/VideoIconNew.png";
                    case "audio":
                        return "http://www.newsicons.example/MobileApp/images/audioIconNew.png";
                    default:
                        return "";
                }
            }
        }

        public string TypeOfNews
        {
            get
            {
                return this.NewsType.ToLower();
            }
        }



        /// <summary>
        /// Shared by all four commands. Each execute method returns at once while it is true, and
        /// the command CanExecute delegates read it too.
        /// </summary>
        public bool Navigating
        {
            get { return _navigating; }
            set
            {
                _navigating = value;
            }
        }

        public Command LikeItem
        {
            get
            {
                // The command is created on first read and reused afterwards. The other three
                // command properties follow the same pattern.
                return _LikeItem ??
                       (_LikeItem = new Command(ExecuteLikeItem, () => !Navigating));
            }
        }

private void ExecuteLikeItem()
	{
		if (this.Navigating) {
			return;
		}

		// Runs only when HasLiked has a value and it is 0. It marks the item liked, raises the
		// count on the screen, and then calls AddNewsLike. Navigating stays true until the
		// procedure's callback reloads NewsLikes_View. In every other case the likes page opens
		// instead.
		if(this.HasLiked != null && this.HasLiked == (byte)0)
		{
			this.Navigating = true;
			this.HasLiked = (byte)1;

			if(this.Likes != null){
				// A null count starts at 1 instead of being incremented.
				this.Likes++;
			}else{
				this.Likes = 1;
			}
            this.OnPropertyChanged("LikesNum");
            this.OnPropertyChanged("LikedIconURL");
			DataManager.DataAccess.CallProcedure(DataManager.SessionId, "AddNewsLike",
				new List<Param>()
            { 
                new Param("NewsId", this.NewsItemId),
                new Param("MultiUserId", DataManager.MultiUser.MultiUserId)
            },
				(callback) => {
					DataManager.DataAccess.GetList<NewsLikes_View>(callback, true);
					this.Navigating = false;
				}
			);
		}else{
			// The push runs on the main thread, and Navigating is cleared only after PushAsync
			// completes.
			Device.BeginInvokeOnMainThread (async () => {
				this.Navigating = true;
                await Application.Current.MainPage.Navigation.PushAsync(
                    new Shell.NewsLikesPage(this.DataManager, null, null, this)
                    );
				
				this.Navigating = false;
			});
		}
	}

		public Command ViewLikesPage
		{
			get
			{
				return _viewLikesPage ??
					   (_viewLikesPage = new Command(ExecuteViewLikesPage, () => !Navigating));
			}
		}

		/// <summary>
		/// Opens the same likes page as the already-liked branch of ExecuteLikeItem.
		/// </summary>
		private void ExecuteViewLikesPage()
		{
			if (this.Navigating) {
				return;
			}
			Device.BeginInvokeOnMainThread (async () => {
				this.Navigating = true;
                await Application.Current.MainPage.Navigation.PushAsync(
                    new Shell.NewsLikesPage(this.DataManager, null, null, this)
                    );
				this.Navigating = false;
			});
		}

		public Command ViewCommentsPage
		{
			get
			{
				return _viewCommentsPage ??
					   (_viewCommentsPage = new Command(ExecuteViewCommenetsPage, () => !Navigating ));
			}
		}

		/// <summary>
		/// Guarded the same way as the likes page, but pushes the comments page.
		/// </summary>
		private void ExecuteViewCommenetsPage()
		{
			if (this.Navigating) {
				return;
			}
			Device.BeginInvokeOnMainThread (async () => {
				this.Navigating = true;
       
                await Application.Current.MainPage.Navigation.PushAsync(
                    new Shell.NewsCommentsPage(this.DataManager, null, null, this)
                    );
				this.Navigating = false;
			});
		}

        public Command ViewFullScreenNewsItem
        {
            get
            {
                return _viewFullScreenNewsItem ??
                       (_viewFullScreenNewsItem = new Command(ExecuteFullScreenNewsItem, () => !Navigating));
            }
        }
				/// <summary>
				/// Matches NewsType case-sensitively ("Video", "Image", "Text"), unlike the other
				/// properties, which lower-case it. Video and Image build a page that is pushed at
				/// the end. Text opens a link and returns, and any other type does nothing.
				/// </summary>
				private async void ExecuteFullScreenNewsItem()
        {
            if (this.Navigating)
            {
                return;
            }
						ContentPage cp = new ContentPage ();
            switch (this.NewsType) {
                case "Video":
                    MyWebViewFullScreen _wv = new MyWebViewFullScreen {
                        Source = this.NewsContent,
                    };
                    cp.Title = base.NewsTitle;
                    cp.Content = _wv;
                    break;
                case "Image":
                    // For an Image item, NewsContent is the image source, decoded to the view size
                    // with a downsample width of 200.
                    CachedImageExtended _img = new CachedImageExtended
                    {
                        Source = NewsContent,
                        Aspect = Aspect.AspectFit,
                        BitmapOptimizations = true,
                        DownsampleToViewSize = true,
                        DownsampleWidth = 200,
                    };
                    cp.Title = base.NewsTitle;
                    cp.Content = _img;
                    break;
                case "Text":
                    Dictionary<string, string> links = this.Links;
                    if (links == null)
                        return;
										string url = null;
										// With no links, FirstOrDefault yields a default pair
										// whose Value is null, so nothing opens. With one link,
										// its URL is used directly.
										url = links.FirstOrDefault ().Value;
                    if (links.Count > 1) {
											url = null;
                        // With several links, the user picks a label from an action sheet. Cancel,
                        // or closing the sheet without a choice (null), returns.
                        var x = await Application.Current.MainPage.DisplayActionSheet ("Links", "Cancel", null, links.Select (c => c.Key).ToArray ());
												switch(x) {
													case null:
													case "Cancel":
														return;
													default:
														url = links[x];
														break;
												}
                    }
                    if (url != null)
                    {
                        // Document and resource links are resolved through GetAzureStorageUrl. For
                        // example, ".../xconsole/documents/Annual%20Plan.pdf" is unescaped and
                        // sent as container "documents" with file name "Annual Plan.pdf". If
                        // GetDataManager returns null, nothing opens.
                        if (url.ToLower().Contains("/xconsole/documents/") || url.ToLower().Contains("/xconsole/resources/"))
                        {
                            DataManager _DataManager = HelperMethods.GetDataManager();
                            if (_DataManager != null)
                            {
                                url = System.Uri.UnescapeDataString(url);
                                string fileName = url.Substring(url.LastIndexOf("/") + 1);
                                string containerName = url.ToLower().Contains("/xconsole/documents/") ? "documents" : "resources";
                                _DataManager.DataAccess.GetData(
                                    "GetAzureStorageUrl",
                                    new List<Param>(){
                                    new Param("Session", _DataManager.SessionId),
                                    new Param("ContainerName", containerName),
                                    new Param("FileName", fileName),
                                },
                                (result) =>
                                {
                                    try
                                    {
                                        string newUrl = _DataManager.DataAccess.GetObject<StringResult>(result).Value;
                                        // A blank result, or any exception while reading it, falls
                                        // back to opening the unescaped original URL.
                                        HelperMethods.OpenLinkInNewPage(string.IsNullOrWhiteSpace(newUrl) ? url : newUrl);
                                    }catch{
                                        HelperMethods.OpenLinkInNewPage (url);
                                    }
                                });
                            }
                        }
                        else
                        {
                            try
                            {
                                // Exceptions from opening an ordinary link are swallowed.
                                HelperMethods.OpenLinkInNewPage(url);
                            }
                            catch { }
                        }
                    }
                    return;
                default:
                    return;
            }

            // Reached only for Video and Image items. The Text case and the default case have
            // returned earlier.
            Device.BeginInvokeOnMainThread (async () => {
                this.Navigating = true;
                await Application.Current.MainPage.Navigation.PushAsync(
                    cp
                    );
                this.Navigating = false;
			});
        }

        /// <summary>
        /// Set once in the constructor.
        /// </summary>
        private Options o_Options;
        bool _navigating;
        Command _LikeItem;
        Command _viewLikesPage;
        Command _viewCommentsPage;
        Command _viewFullScreenNewsItem;

        /// <summary>
        /// A new view is built on every read. A video shows its thumbnail, or the bundled video.png
        /// when there is none, under a play icon. An image loads NewsContent as a Uri, which must
        /// be absolute or the Uri constructor throws. Text, audio and other types get an empty view
        /// with zero height.
        /// </summary>
        public View MediaView
        {
            get {
                switch (this.NewsType.ToLower())
                {
                    case "video":
                        Grid innerGrid = new Grid();
                        Image iv = new Image
                        {
                            Aspect = Aspect.AspectFit,
                        };
                        if (this.ThumbnailUrl != null)
                        {
                            iv.Source = this.ThumbnailUrl;
                        }
                        else
                        {
                            iv.Source = ImageSource.FromResource("Bravatec.Xamarin.Shell.Images.video.png");
                        }
                        int padding = 20;
                        Image playImage = new Image
                        {
                            Aspect = Aspect.AspectFit,
                            Source = ImageSource.FromResource("Bravatec.Xamarin.Shell.Images.play.png"),
                        };
                        // The padding of 20 insets the play icon inside its cell. It is added
                        // after the thumbnail in the same cell (0, 0), so it is drawn on top.
                        Grid playGrid = new Grid() { Padding = padding };
                        playGrid.Children.Add(playImage, 0, 0);
                        innerGrid.Children.Add(iv, 0, 0);
                        innerGrid.Children.Add(playGrid, 0, 0);
                        return new ContentView { Content = innerGrid, HeightRequest = 200 };
                    case "image":
                        var _image = new global::Xamarin.Forms.Image { HeightRequest = 200, Source = new System.Uri(this.NewsContent), Aspect = Aspect.AspectFit };
                        return _image;
                    case "text":
                    case "audio":
                    default:
                        return new ContentView { HeightRequest = 0 };
                }
            }
        }

        /// <summary>
        /// Plain auto-properties that raise no change notification.
        /// </summary>
        public string MediaSource { get; set; }
        public string MediaVisable { get; set; }
    }
}
