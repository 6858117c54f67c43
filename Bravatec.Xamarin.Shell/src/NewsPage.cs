/*
 * Builds a news page that fetches news items for the current session, filters them with a search
 * box and shows them in a list with alternating or highlighted row colours. The constructor lays
 * out one grid, starts the news fetch and starts a link lookup that decides whether an add-news
 * button is shown; the page content is assigned only when that lookup returns. GetNewsCompleted
 * stores the fetched items in l_News and calls DrawNewsList on the main thread, which refills
 * l_ItemsToDraw and binds it to the list. On Android, DrawNewsList shows eight items at a time
 * with Previous and Next buttons, and DrawItemsListforAndroid pages through them using each item's
 * Paged number and the shared Order field. RefreshNews repeats the fetch and redraw.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;
using Xamarin.Forms;
using Bravatec.Xamarin.Forms;
using Bravatec.Xamarin.Forms.Menu;
using Bravatec.Xamarin.Forms.Tools;
using Newtonsoft.Json;
using HtmlAgilityPack;

namespace Bravatec.Xamarin.Shell
{
    public class NewsPage : MenuContainerPage
    {
        private DataManager DataManager;
        private Entry e_Search;
        private ListView lv_News;
        private ActivityIndicator ai_Loading;
        private Label lbl_NoNews;
        /// <summary>
        /// Items from the last GetAzureNews fetch. GetNewsCompleted replaces the whole list, and on
        /// Android each item also carries its page number in Paged.
        /// </summary>
        internal List<NewsWithReadFlag> l_News = new List<NewsWithReadFlag>();
        /// <summary>
        /// Id of a news item to open once the first fetch finishes. It is reset to zero after the
        /// lookup, so later refreshes do not open it again.
        /// </summary>
        private int i_NewsIdToLoad;
        private Button btn_AddNews;
        private Frame f_AddNewsBorder;
        private VideoPlayer vp;
        private Grid g;
        private Color c_AlternatingRowColour;
        /// <summary>
        /// Set when any link row from the Get_Generic_Link lookup matches the current user. Once
        /// set, the add-news button is added.
        /// </summary>
        private bool b_AccessConfig;
        /// <summary>
        /// Reading this property flips the stored colour between the two alternating backgrounds
        /// and returns the new one, so every read has a side effect. Starting from
        /// AlternatingRowBackground2, successive reads give Background1, Background2, Background1,
        /// so rows 1, 2 and 3 alternate. DrawNewsList resets the field first so that each redraw
        /// starts the same way.
        /// </summary>
        private Color AlternatingRowColour
        {
            get
            {
                if (this.c_AlternatingRowColour == this.DataManager.Options.AlternatingRowBackground1)
                {
                    this.c_AlternatingRowColour = this.DataManager.Options.AlternatingRowBackground2;
                }
                else
                {
                    this.c_AlternatingRowColour = this.DataManager.Options.AlternatingRowBackground1;
                }
                return c_AlternatingRowColour;
            }
        }

        /// <summary>
        /// NewsIdToLoad, when above zero, is the id of an item to open in NewsView as soon as the
        /// news has loaded.
        /// </summary>
        public NewsPage(DataManager dataManager, int NewsIdToLoad = 0)
            : base(false)
        {
            this.DataManager = dataManager;
            // Seeding the field with Background2 makes the first row read from
            // AlternatingRowColour come out as Background1.
            this.c_AlternatingRowColour = this.DataManager.Options.AlternatingRowBackground2;
            this.BackgroundColor = this.DataManager.Options.PageBackground;
            // Uses the configured title for the News key when PageTitles has one, otherwise the
            // plain title News.
            this.Title = this.DataManager.Options.PageTitles != null && this.DataManager.Options.PageTitles.Keys.Contains("News") ? this.DataManager.Options.PageTitles["News"] : "News";
            NavigationPage.SetHasBackButton(this, this.DataManager.Options.ShowNavbarButtons);
            NavigationPage.SetHasNavigationBar(this, this.DataManager.Options.ShowNavBarMenu);
            this.BackgroundColor = this.DataManager.Options.PageBackground;
            this.i_NewsIdToLoad = NewsIdToLoad;

            g = new Grid()
            {
                RowSpacing = 0,
                ColumnSpacing = 0,
                BackgroundColor = this.DataManager.Options.PageBackground
            };

            // The menu background image is added only for one branding value. It spans rows 0 to 3
            // and sits behind the other children because it is added first.
            if (DataManager.Options.MenuBackgroundImage != null && this.DataManager.Options.BrandingName == "Loungers") g.Children.Add(new Image() { Source = this.DataManager.Options.MenuBackgroundImage, Aspect = Aspect.AspectFill }, 0, 1, 0, 4);
            // There are five rows: the search frame goes in row 0, the list and its overlays span
            // the two star rows 2 and 3, and the add-news button goes in the auto row 4.
            g.RowDefinitions.Add(new RowDefinition() { Height = new GridLength(1, GridUnitType.Auto) });
            g.RowDefinitions.Add(new RowDefinition() { Height = new GridLength(1, GridUnitType.Auto) });
            g.RowDefinitions.Add(new RowDefinition() { Height = new GridLength(1, GridUnitType.Star) });
            g.RowDefinitions.Add(new RowDefinition() { Height = new GridLength(1, GridUnitType.Star) });
            g.RowDefinitions.Add(new RowDefinition() { Height = new GridLength(1, GridUnitType.Auto) });

            this.e_Search = new Entry { PlaceholderColor = this.DataManager.Options.PlaceholderTextColour, BackgroundColor = this.DataManager.Options.SearchBar, TextColor = this.DataManager.Options.DarkText, Placeholder = "Search", VerticalOptions = LayoutOptions.Center, Keyboard = Keyboard.Create(KeyboardFlags.None) };


            // Every keystroke records a search activity and redraws the list from l_News; no new
            // fetch is made.
            this.e_Search.TextChanged += new EventHandler<TextChangedEventArgs>((sender, e) => { this.DataManager.RecordActivity((int)DataManager.ActivityTypes.Search, "News - Search Text Changed - " + e_Search.Text); DrawNewsList(); });


            var f = new Frame { HasShadow = false, BackgroundColor = this.DataManager.Options.SearchBackground, Padding = 5, Content = this.e_Search };
            // In full-view mode the search box never appears, because the frame is added to the
            // grid only when NewsFullViewOnList is off.
            if (!dataManager.Options.NewsFullViewOnList)
            {
                g.Children.Add(f);
            }


            // Users with Admin equal to 1 get the add button at once. Other users may still get
            // one from the link lookup below.
            if (this.DataManager.MultiUser.Admin != null && this.DataManager.MultiUser.Admin == 1)
            {


                this.btn_AddNews = new BackgroundButton { FontFamily = this.DataManager.Options.TextFamily, FontSize = this.DataManager.Options.LargeTextSize, Text = "Add News Item", BackgroundColor = this.DataManager.Options.AddNewsBackground, TextColor = this.DataManager.Options.ButtonText, FontAttributes = FontAttributes.Bold, BorderRadius = this.DataManager.Options.MainButtonBorders };
                this.btn_AddNews.Clicked += new EventHandler((sender, e) =>
                {
                    this.DataManager.RecordActivity((int)DataManager.ActivityTypes.ButtonNavigation, "News - Add News Item Button");
                    this.Navigation.PushAsync(new NewsCreate(this.DataManager, this));
                });
                var b = this.f_AddNewsBorder = new Frame { HasShadow = false, BackgroundColor = this.DataManager.Options.Transparent, Padding = 3, Content = this.btn_AddNews };
                g.Children.Add(b, 0, 4);
            }


            // For that branding with a background image, the list is built without the
            // RecycleElement caching strategy and uses a themed separator colour.
            if (this.DataManager.Options.BackgroundImage != null && this.DataManager.Options.BrandingName == "Loungers")
            {
                this.lv_News = new ListView() { BackgroundColor = this.DataManager.Options.PageBackground, SeparatorVisibility = SeparatorVisibility.Default, SeparatorColor = this.DataManager.Options.MenuButtonText };
            }
            else
            {
                this.lv_News = new ListView(ListViewCachingStrategy.RecycleElement) { BackgroundColor = this.DataManager.Options.PageBackground, SeparatorVisibility = SeparatorVisibility.Default };
            }

            // The row template follows two options. ListViewRowWithIconAndComments is used when
            // NewsNoCommentsAndLikesOnList is set and full view is off. ListViewNewsFullView with
            // uneven row heights is used when full view is on. Otherwise ListViewRowWithIcon rows
            // are fixed at 53 on Android and 43 elsewhere.
            if (dataManager.Options.NewsNoCommentsAndLikesOnList && !dataManager.Options.NewsFullViewOnList)
            {
                this.lv_News.ItemTemplate = new DataTemplate(typeof(ListViewRowWithIconAndComments));
            }
            else if (dataManager.Options.NewsFullViewOnList)
            {
                this.lv_News.ItemTemplate = new DataTemplate(typeof(ListViewNewsFullView));
                this.lv_News.HasUnevenRows = true;
            }
            else
            {

                this.lv_News.ItemTemplate = new DataTemplate(typeof(ListViewRowWithIcon));
                lv_News.RowHeight = Device.RuntimePlatform == Device.Android ? 53 : 43;
            }

            this.lv_News.ItemTapped += new EventHandler<ItemTappedEventArgs>(this.NewsItemClicked);
            // The list covers column 0 across rows 2 and 3. The spinner and no-news label added
            // below share the same cells and lie on top of it.
            g.Children.Add(this.lv_News, 0, 1, 2, 4);


            // The fetch is asynchronous, and GetNewsCompleted receives the result and does the
            // drawing.
            this.DataManager.DataAccess.GetData("GetAzureNews", new List<Param>() { new Param("Session", (object)this.DataManager.SessionId) }, this.GetNewsCompleted);

            // The spinner starts visible and running and is hidden at the end of DrawNewsList.
            this.ai_Loading = new ActivityIndicator() { IsVisible = true, IsRunning = true, WidthRequest = 30, HeightRequest = 30, HorizontalOptions = LayoutOptions.Center, VerticalOptions = LayoutOptions.Center, };
            g.Children.Add(this.ai_Loading, 0, 1, 2, 4);
            this.lbl_NoNews = new Label() { IsVisible = false, Text = "No news", FontSize = 14, TextColor = this.DataManager.Options.DarkText, HorizontalOptions = LayoutOptions.Center, VerticalOptions = LayoutOptions.Center };
            g.Children.Add(this.lbl_NoNews, 0, 1, 2, 4);

            // Looks up generic links for this MultiId with the given table and key ids. Any
            // returned link that points at the current user grants the add-news button.
            this.DataManager.DataAccess.CallProcedure(this.DataManager.SessionId, "Get_Generic_Link", new List<Param>() { new Param("Object_Id", dataManager.MultiUser.MultiId), new Param("Object_Generic_Configuration_Table_Id", 1), new Param("Generic_Configuration_Key_Id", 658) }, (ar) =>
            {
                List<GenericLink> linkedTypesToHideNewsButton = this.DataManager.DataAccess.GetList<GenericLink>(ar, true, null);
                // The page is drawn on the main thread, where DrawNewsList reads the same fields.
                Device.BeginInvokeOnMainThread(() =>
                {

                if (linkedTypesToHideNewsButton.Count > 0)
                {
                    foreach (var g_Type in linkedTypesToHideNewsButton)
                    {
                        // Each case compares Link_Id with a different value of the current user:
                        // table 1 with MultiId, 2 with MultiUserId, 50 with SiteId, 43 with
                        // PositionId and 86 with DivisionId. The nullable values are skipped when
                        // empty, and other table ids are ignored. One match is enough, and later
                        // rows cannot clear the flag.
                        switch (g_Type.Link_Generic_Configuration_Table_Id)
                        {
                            case 1:
                                if (dataManager.MultiUser.MultiId == g_Type.Link_Id)
                                {
                                    b_AccessConfig = true;
                                }
                                break;
                            case 2:
                                if (dataManager.MultiUser.MultiUserId == g_Type.Link_Id)
                                {
                                    b_AccessConfig = true;
                                }
                                break;
                            case 50:
                                if (dataManager.MultiUser.SiteId != null && dataManager.MultiUser.SiteId.Value == g_Type.Link_Id)
                                {
                                    b_AccessConfig = true;
                                }
                                break;
                            case 43:
                                if (dataManager.MultiUser.PositionId != null && dataManager.MultiUser.PositionId.Value == g_Type.Link_Id)
                                {
                                    b_AccessConfig = true;
                                }
                                break;
                            case 86:
                                if (dataManager.MultiUser.DivisionId != null && dataManager.MultiUser.DivisionId.Value == g_Type.Link_Id)
                                {
                                    b_AccessConfig = true;
                                }
                                break;
                        }
                    }

                    // The button goes in grid row 4, the same cell the admin button uses.
                    if (b_AccessConfig)
                    {
                        this.btn_AddNews = new BackgroundButton { FontFamily = this.DataManager.Options.TextFamily, FontSize = this.DataManager.Options.LargeTextSize, Text = "Add News Item", BackgroundColor = this.DataManager.Options.AddNewsBackground, TextColor = this.DataManager.Options.ButtonText, FontAttributes = FontAttributes.Bold, BorderRadius = this.DataManager.Options.MainButtonBorders };
                        this.btn_AddNews.Clicked += new EventHandler((sender, e) =>
                        {
                            this.DataManager.RecordActivity((int)DataManager.ActivityTypes.ButtonNavigation, "News - Add News Item Button");
                            this.Navigation.PushAsync(new NewsCreate(this.DataManager, this));
                        });
                        this.f_AddNewsBorder = new Frame { HasShadow = false, BackgroundColor = this.DataManager.Options.Transparent, Padding = 3, Content = this.btn_AddNews };
                        g.Children.Add(this.f_AddNewsBorder, 0, 4);

                        // Every branch assigns the grid as Content, so the page shows its layout
                        // only once this lookup has returned.
                        this.Content = g;
                    }
                    else
                    {
                        this.Content = g;
                    }
                }
                else
                {
                    this.Content = g;
                }
                });

            });
        }

        /// <summary>
        /// draws the news list 
        /// </summary>
        internal void DrawNewsList()
        {

            // On every draw, including each search keystroke, a MarkNewsRead call is sent for the
            // current user and each loaded item. The result is read and discarded, and failures go
            // to GenericFaultHandling. The HasRead values used below still come from l_News, so
            // row colours do not change until the news is fetched again.
            foreach (var n in this.l_News)
            {
                this.DataManager.DataAccess.CallProcedure(this.DataManager.SessionId, "MarkNewsRead", new List<Param>() { new Param("MultiUserId", this.DataManager.MultiUser.MultiUserId), new Param("NewsId", n.NewsId) }, (ar) =>
                {
                    try
                    {
                        var result = this.DataManager.DataAccess.GetObject<StringResult>(ar);
                    }
                    catch (Exception ex)
                    {
                        this.DataManager.GenericFaultHandling(ex);
                    }

                });


            }
            // Resetting the colour makes the first drawn row Background1 on every redraw.
            this.c_AlternatingRowColour = this.DataManager.Options.AlternatingRowBackground2;
            // The same ObservableCollection is cleared and refilled rather than replaced.
            this.l_ItemsToDraw.Clear();


            // A null search text counts as empty. Matching below is a lower-cased substring test
            // on the title, content and caption as stored, before DecodeEncodedNonAsciiCharacters
            // is applied.
            string s_SearchText = e_Search.Text == null ? "" : e_Search.Text.ToLower();
            // Set once the Android paged view has been built, so that the full list below is
            // skipped.
            bool b_DrawnPaged = false;

            if (Device.RuntimePlatform == Device.Android)
            {
                // With no loaded items, Android falls through to the full list, which is then
                // empty and shows the no-news label.
                if (l_News?.Count > 0)
                {
                    // Every item's page number is cleared and paging restarts at page 1, so each
                    // redraw, such as after a search change, starts paging afresh.
                    foreach (var p in this.l_News) p.Paged = null;
                    Order = 1;
                    // Page 1 holds the eight newest matching items by CreateDate, and each of them
                    // gets Paged set to 1.
                    foreach (NewsWithReadFlag n in this.l_News.Where(w => w.NewsTitle.ToLower().Contains(s_SearchText.ToLower()) || w.NewsContent.ToLower().Contains(s_SearchText.ToLower()) || w.Caption.ToLower().Contains(s_SearchText.ToLower())).OrderByDescending(o => o.CreateDate).Take(8))
                    {
                        NewsListViewItem nlvi = new NewsListViewItem(this.DataManager.Options)
                        {
                            Active = n.Active,
                            AllowComments = n.AllowComments,
                            Author = n.Author.DecodeEncodedNonAsciiCharacters(),
                            Caption = n.Caption.DecodeEncodedNonAsciiCharacters(),
                            CreateDate = n.CreateDate,
                            CreateId = n.CreateId,
                            GlobalNews = n.GlobalNews,
                            HasRead = n.HasRead,
                            MultiId = n.MultiId,
                            NewsContent = n.NewsContent.DecodeEncodedNonAsciiCharacters(),
                            NewsId = n.NewsId,
                            NewsTitle = n.NewsTitle.DecodeEncodedNonAsciiCharacters(),
                            NewsType = n.NewsType,
                            NoOfComments = n.NoOfComments,
                            NoOfLikes = n.NoOfLikes,
                            ReadDate = n.ReadDate,
                            DataManager = DataManager,
                            HasLiked = n.HasLiked,
                            ThumbnailUrl = n.ThumbnailUrl,
                            Priority = n.Priority
                        };
                        n.Paged = 1;
                        if (DataManager.Options.BrandingName == "Loungers")
                        {
                            nlvi.DividerColour = this.DataManager.Options.DarkGrey;
                        }
                        // The alternating colour is read before the unread check, so the
                        // alternation advances for every row. An unread row (HasRead not 1) shows
                        // the highlight colour instead. For read, unread and read rows the result
                        // is Background1, highlight, Background1.
                        nlvi.BackgroundColour = this.AlternatingRowColour;
                        if (n.HasRead != 1)
                            nlvi.BackgroundColour = this.DataManager.Options.HighlightBackground;
                        this.l_AndroidPagedNews.Add(nlvi);
                        l_ItemsToDraw.Add(nlvi);
                    }
                    // An extra auto-height row is added on the first Android draw. The paging bar goes in
                    // row 4, and the configured add button moves down to row 5 beneath it.
                    if (g.RowDefinitions.Count < 6)
                        g.RowDefinitions.Add(new RowDefinition() { Height = new GridLength(1, GridUnitType.Auto) });
                    // A new paging bar is built on each draw, and its buttons capture this draw's
                    // search text.
                    var g_Paging = new Grid() { Margin = 0, Padding = 2, BackgroundColor = Color.White };

                    // Previous starts disabled because paging begins at page 1.
                    var btn_Back = new BackgroundButton { FontFamily = this.DataManager.Options.TextFamily, FontSize = this.DataManager.Options.LargeTextSize, Text = "Previous", BackgroundColor = this.DataManager.Options.AddNewsBackground, TextColor = this.DataManager.Options.ButtonText, FontAttributes = FontAttributes.Bold, BorderRadius = this.DataManager.Options.MainButtonBorders, IsEnabled = false };
                    g_Paging.Children.Add(btn_Back);
                    btn_Next = new BackgroundButton { FontFamily = this.DataManager.Options.TextFamily, FontSize = this.DataManager.Options.LargeTextSize, Text = "Next", BackgroundColor = this.DataManager.Options.AddNewsBackground, TextColor = this.DataManager.Options.ButtonText, FontAttributes = FontAttributes.Bold, BorderRadius = this.DataManager.Options.MainButtonBorders };
                    // Next moves Order forward and enables Previous before drawing. If that page
                    // turns out empty, DrawItemsListforAndroid disables Next and steps Order back.
                    btn_Next.Clicked += new EventHandler((sender, e) =>
                     {
                         Order = Order + 1;
                         btn_Back.IsEnabled = true;
                         DrawItemsListforAndroid(Order, s_SearchText);
                     });


                    // Previous redraws the page already numbered Order minus one and disables
                    // itself on reaching page 1. Next is enabled again because a later page
                    // exists.
                    btn_Back.Clicked += new EventHandler((sender, e) =>
                    {
                        Order = Order - 1;
                        DrawItemsListforAndroid(Order, s_SearchText, "Back");
                        if(Order == 1)
                        {
                            btn_Back.IsEnabled = false;
                        }
                        btn_Next.IsEnabled = true;
                    });
                    g_Paging.Children.Add(btn_Next, 1, 0);
                    // The previous draw's paging bar is removed so that only one bar occupies row
                    // 4.
                    if (this.g_PagingBar != null)
                        this.g.Children.Remove(this.g_PagingBar);
                    this.g_PagingBar = g_Paging;
                    this.g.Children.Add(g_Paging, 0, 4);
                    // The add button, if there is one, moves from row 4 to row 5 to make room for
                    // the paging bar.
                    if (this.f_AddNewsBorder != null)
                    {
                        this.g.Children.Remove(this.f_AddNewsBorder);
                        this.g.Children.Add(this.f_AddNewsBorder, 0, 5);
                    }
                    b_DrawnPaged = true;
                }
            }

            if (!b_DrawnPaged)
            {
                // Off Android, or when Android has no items, all matching items are shown newest
                // first with no paging.
                foreach (NewsWithReadFlag n in this.l_News.Where(w => w.NewsTitle.ToLower().Contains(s_SearchText.ToLower()) || w.NewsContent.ToLower().Contains(s_SearchText.ToLower()) || w.Caption.ToLower().Contains(s_SearchText.ToLower())).OrderByDescending(o => o.CreateDate))
                {

                    NewsListViewItem nlvi = new NewsListViewItem(this.DataManager.Options)
                    {
                        Active = n.Active,
                        AllowComments = n.AllowComments,
                        Author = n.Author.DecodeEncodedNonAsciiCharacters(),
                        Caption = n.Caption.DecodeEncodedNonAsciiCharacters(),
                        CreateDate = n.CreateDate,
                        CreateId = n.CreateId,
                        GlobalNews = n.GlobalNews,
                        HasRead = n.HasRead,
                        MultiId = n.MultiId,
                        NewsContent = n.NewsContent.DecodeEncodedNonAsciiCharacters(),
                        NewsId = n.NewsId,
                        NewsTitle = n.NewsTitle.DecodeEncodedNonAsciiCharacters(),
                        NewsType = n.NewsType,
                        NoOfComments = n.NoOfComments,
                        NoOfLikes = n.NoOfLikes,
                        ReadDate = n.ReadDate,
                        DataManager = DataManager,
                        HasLiked = n.HasLiked,
                        ThumbnailUrl = n.ThumbnailUrl,
                        Priority = n.Priority
                    };
                    if (DataManager.Options.BrandingName == "Loungers")
                    {
                        nlvi.DividerColour = this.DataManager.Options.DarkGrey;
                    }
                    nlvi.BackgroundColour = this.AlternatingRowColour;
                    if (n.HasRead != 1)
                        nlvi.BackgroundColour = this.DataManager.Options.HighlightBackground;
                    l_ItemsToDraw.Add(nlvi);


                }
            }

            // The no-news label shows when nothing is drawn, whether the fetch was empty or the
            // search filtered everything out.
            this.lbl_NoNews.IsVisible = l_ItemsToDraw.Count == 0 ? true : false;
            lv_News.ItemsSource = l_ItemsToDraw;

            this.ai_Loading.IsRunning = false;
            this.ai_Loading.IsVisible = false;
        }

        private List<NewsWithReadFlag> l_AndroidPagedNews = new List<NewsWithReadFlag>();
        /// <summary>
        /// Bound to lv_News as its ItemsSource and refilled by both DrawNewsList and
        /// DrawItemsListforAndroid.
        /// </summary>
        private ObservableCollection<NewsListViewItem> l_ItemsToDraw = new ObservableCollection<NewsListViewItem>();
        /// <summary>
        /// Kept as a field so that DrawItemsListforAndroid can disable Next when no further page
        /// exists.
        /// </summary>
        private BackgroundButton btn_Next;
        /// <summary>
        /// The paging bar currently in the grid, kept so the next draw can remove it.
        /// </summary>
        private Grid g_PagingBar;


        /// <summary>
        /// Shows page i_Index of the Android paged view. Items already numbered i_Index are shown
        /// again, which is how Previous works. When going forward to a page with no number yet, the
        /// unnumbered matching items are taken and the eight newest are numbered i_Index. With 20
        /// matches, page 1 holds items 1 to 8, Next gives page 2 with items 9 to 16, and another
        /// Next gives page 3 with items 17 to 20. A further Next finds nothing, so Next is disabled
        /// and Order drops back to 3.
        /// </summary>
        private void DrawItemsListforAndroid(int i_Index, string s_SearchText, string Navigate = "Forward")
        {

            List<NewsWithReadFlag> l_PagedNews = new List<NewsWithReadFlag>();

            l_PagedNews = l_News.Where(w => w.Paged == i_Index).ToList();
            // Navigate is Back for Previous, so a backward move never numbers new items.
            if (Navigate == "Forward" && l_PagedNews.Count == 0)
            {
                l_PagedNews = l_News.Where(w => w.Paged == null && (w.NewsTitle.ToLower().Contains(s_SearchText.ToLower()) || w.NewsContent.ToLower().Contains(s_SearchText.ToLower()) || w.Caption.ToLower().Contains(s_SearchText.ToLower()))).ToList();
            }
        

            if (l_PagedNews.Count > 0)
            {
                l_ItemsToDraw.Clear();
                // Only the eight newest candidates are numbered. The rest keep a null Paged and
                // become the next page.
                foreach (var n in l_PagedNews.Where(w => w.NewsTitle.ToLower().Contains(s_SearchText.ToLower()) || w.NewsContent.ToLower().Contains(s_SearchText.ToLower()) || w.Caption.ToLower().Contains(s_SearchText.ToLower())).OrderByDescending(o => o.CreateDate).Take(8))
                {
                    NewsListViewItem nlvi = new NewsListViewItem(this.DataManager.Options)
                    {
                        Active = n.Active,
                        AllowComments = n.AllowComments,
                        Author = n.Author.DecodeEncodedNonAsciiCharacters(),
                        Caption = n.Caption.DecodeEncodedNonAsciiCharacters(),
                        CreateDate = n.CreateDate,
                        CreateId = n.CreateId,
                        GlobalNews = n.GlobalNews,
                        HasRead = n.HasRead,
                        MultiId = n.MultiId,
                        NewsContent = n.NewsContent.DecodeEncodedNonAsciiCharacters(),
                        NewsId = n.NewsId,
                        NewsTitle = n.NewsTitle.DecodeEncodedNonAsciiCharacters(),
                        NewsType = n.NewsType,
                        NoOfComments = n.NoOfComments,
                        NoOfLikes = n.NoOfLikes,
                        ReadDate = n.ReadDate,
                        DataManager = DataManager,
                        HasLiked = n.HasLiked,
                        ThumbnailUrl = n.ThumbnailUrl,
                        Priority = n.Priority
                    };
                    n.Paged = i_Index;
                    if (DataManager.Options.BrandingName == "Loungers")
                    {
                        nlvi.DividerColour = this.DataManager.Options.DarkGrey;
                    }
                    nlvi.BackgroundColour = this.AlternatingRowColour;
                    if (n.HasRead != 1)
                        nlvi.BackgroundColour = this.DataManager.Options.HighlightBackground;
                    l_ItemsToDraw.Add(nlvi);
                }
                lv_News.ItemsSource = l_ItemsToDraw;
                // Scrolls to the first row without animation so each new page starts at the top.
                if (l_ItemsToDraw.Count > 0)
                    lv_News.ScrollTo(l_ItemsToDraw[0], ScrollToPosition.Start, false);
            }
            else
            {
                // No items exist for this page, so Next is turned off and Order undoes the
                // increment made by the Next handler.
                btn_Next.IsEnabled = false;
                Order = Order - 1;
            }


        }

        /// <summary>
        /// Current Android page number, starting at 1. The paging buttons change it, and
        /// DrawItemsListforAndroid steps it back when a page is empty.
        /// </summary>
        private int Order = 1;
        /// <summary>
        /// Gets the news items and draws them
        /// </summary>
        internal void RefreshNews()
        {
            // Shows the spinner, hides the no-news label and unbinds the list, then repeats the
            // constructor's fetch; GetNewsCompleted redraws.
            this.ai_Loading.IsVisible = true;
            this.ai_Loading.IsRunning = true;
            this.lbl_NoNews.IsVisible = false;
            this.lv_News.ItemsSource = null;
            this.DataManager.DataAccess.GetData("GetAzureNews", new List<Param>() { new Param("Session", (object)this.DataManager.SessionId) }, this.GetNewsCompleted);
        }

        private void GetNewsCompleted(IAsyncResult result)
        {
            try
            {
                // The fetched list replaces l_News on the callback's thread. Drawing is then
                // marshalled to the main thread because it touches the view.
                this.l_News = this.DataManager.DataAccess.GetList<NewsWithReadFlag>(result, false, null);

                Device.BeginInvokeOnMainThread(() =>
                {
                    this.DrawNewsList();

                    // The pending item is opened at most once: the id is cleared before the push,
                    // and nothing opens if the id is not among the fetched items.
                    if (this.i_NewsIdToLoad > 0)
                    {
                        var news = this.l_News.FirstOrDefault(f => f.NewsId == this.i_NewsIdToLoad);
                        this.i_NewsIdToLoad = 0;

                        if (news != null) this.Navigation.PushAsync(new NewsView(this.DataManager, this, news));
                    }

                });
            }
            catch (Exception ex)
            {
                // Errors while reading the result go to GenericFaultHandling and nothing is drawn,
                // so the spinner keeps running.
                this.DataManager.GenericFaultHandling(ex);
            }

        }


        /// <summary>
        /// Handles the news item clicked event
        /// </summary>

        private void NewsItemClicked(object sender, ItemTappedEventArgs e)
        {
            // Ignores taps with no item, then clears the selection so the row does not stay
            // highlighted.
            if (e.Item == null) return;
            ((ListView)sender).SelectedItem = null;

            NewsListViewItem nlvi = e.Item as NewsListViewItem;

            this.DataManager.RecordActivity((int)DataManager.ActivityTypes.ButtonNavigation, "News - Item Selected - NewsId:" + nlvi.NewsId.ToString());


            // In full-view mode only Text items react, by running the item's
            // ViewFullScreenNewsItem command, and other types do nothing here. Outside full-view
            // mode every item opens in NewsView.
            if (nlvi.NewsType == "Text" && this.DataManager.Options.NewsFullViewOnList)
            {
                nlvi.ViewFullScreenNewsItem.Execute(nlvi);
            }
            else if (!this.DataManager.Options.NewsFullViewOnList)
            {
                this.Navigation.PushAsync(new NewsView(this.DataManager, this, nlvi));
            }

        }

    }

}
