/*
 * Shows per-site completion statistics for the current multi-user, with a tappable colour key that
 * picks a sort mode and a search box that filters by site name. LoadSiteStats resets state and
 * either reuses DataManager.l_SiteStats or requests the first page of up to i_PageSize rows.
 * MobileSiteHierarchyStatsQueryCompleted passes the result to SiteStatsReturned, which appends it
 * to l_RawData and calls DrawSiteStats. DrawSiteStats filters and sorts l_RawData locally, then
 * updates the controls on the main thread, either as hand-built row grids on Android or as a
 * templated ListView elsewhere. On non-Android platforms, showing the last loaded row fetches the
 * next page. b_QueryRunning is true while a request is in flight and blocks sort taps, paging and
 * unfocus-triggered redraws.
 */
using Bravatec.Xamarin.Forms;
using System;
using System.Collections.Generic;
using System.Linq;
using Xamarin.Forms;
using Xamarin.Forms.Internals;

namespace Bravatec.Xamarin.Shell
{
    public class StatsSites : Bravatec.Xamarin.Forms.Menu.MenuContainerPage
    {
        private DataManager DataManager;
        private Shell.Stats s_ParentPage;
        private ActivityIndicator ai_Loading;
        /// <summary>
        /// Multi-user id captured at load, so that later page requests ask for the same user's rows
        /// even if DataManager.MultiUser changes in the meantime.
        /// </summary>
        private int i_CurrentMultiUserId;
        private string s_CurrentSite;
        private Label lbl_NoStatsMsg;
        private BoxView colourKey_Box1;
        private BoxView colourKey_Box2;
        private BoxView colourKey_Box3;
        private BoxView colourKey_Box4;
        private Entry e_Search;
        private string s_SearchText;
        private ListView lv_List;
        /// <summary>
        /// Every row fetched so far for the current load, across all pages, in arrival order;
        /// DrawSiteStats filters and sorts from this list and never changes it.
        /// </summary>
        private List<MIRIVOMobileSiteHierarchyStatsQueryResult> l_RawData;
        private DrawMode dm_Current;
        private int i_CurrentPageIndex;
        private int i_PageSize;
        /// <summary>
        /// b_MoreThanOnePageOfData is decided only on the first load for a user and chooses how
        /// search reacts: with one page, each keystroke redraws, and with more pages, redrawing
        /// waits until the search box loses focus. b_MoreDataToLoad is true when the last page came
        /// back full.
        /// </summary>
        private bool b_FirstLoadForUser = true, b_MoreThanOnePageOfData, b_MoreDataToLoad, b_QueryRunning;
        /// <summary>
        /// Set while LoadSiteStats clears the search text, so that the TextChanged handler does not
        /// record activity or redraw for that change.
        /// </summary>
        private bool b_ClearingSearch = false;
        private Color c_AlternatingRowColour;
        private string s_Mode = "";
        /// <summary>
        /// Sort mode and lowercased filter captured when a load starts, so that later pages use the
        /// same SortMode and InFilter as page 0, even if the user has since changed the mode or the
        /// text.
        /// </summary>
        private DrawMode dm_QuerySort;
        private string s_QueryFilter = "";
        /// <summary>
        /// Flips between the two alternating backgrounds on each read, so every row built takes the
        /// next colour. Because callers reset the field to AlternatingRowBackground2 first, the
        /// first read gives Background1, the second Background2, the third Background1 again.
        /// </summary>
        private Color AlternatingRowColour
        {
            get
            {
                if (c_AlternatingRowColour == DataManager.Options.AlternatingRowBackground1)
                    c_AlternatingRowColour = DataManager.Options.AlternatingRowBackground2;
                else
                    c_AlternatingRowColour = DataManager.Options.AlternatingRowBackground1;

                return this.c_AlternatingRowColour;
            }
        }
        private StackLayout sl_ItemsList;
        private ScrollView sv_List;

        /// <summary>
        /// Default must remain the first member (value 0), because the query code sends an empty
        /// SortMode for it and the lowercased member name otherwise, for example "notstarted".
        /// </summary>
        public enum DrawMode
        {
            Default,
            Passed,
            Failed,
            Incomplete,
            NotStarted
        }

        /// <summary>
        /// Builds a four-row layout (key grid, an empty auto row, search frame, list area) and then
        /// starts the first load. LoadSiteStats is called last because it touches lv_List,
        /// ai_Loading, e_Search and lbl_NoStatsMsg, which must already exist.
        /// </summary>
        public StatsSites(DataManager dataManager)
            : base(false)
        {
            this.l_RawData = new List<MIRIVOMobileSiteHierarchyStatsQueryResult>();
            // Rows per request. Page n asks for rows n*5000+1 through n*5000+5000, so page 0 is 1
            // to 5000 and page 1 is 5001 to 10000.
            this.i_PageSize = 5000;

            this.DataManager = dataManager;
            // Uses a configured title for the "Site Stats" key when a PageTitles dictionary exists
            // and holds it, otherwise the literal text.
            Title = ((DataManager.Options.PageTitles != null) && DataManager.Options.PageTitles.Keys.Contains("Site Stats")) ? DataManager.Options.PageTitles["Site Stats"] : "Site Stats";
            this.BackgroundColor = DataManager.Options.PageBackground;
            this.Padding = 0;
            if (DataManager.Options.BackgroundImage != null)
                BackgroundImage = DataManager.Options.BackgroundImage;

            NavigationPage.SetHasBackButton(this, DataManager.Options.ShowNavbarButtons);
            NavigationPage.SetHasNavigationBar(this, DataManager.Options.ShowNavBarMenu);

            // Starting value for the alternating-colour toggle, so that the first row drawn gets
            // AlternatingRowBackground1.
            c_AlternatingRowColour = DataManager.Options.AlternatingRowBackground2;

            Grid gridLayout = new Grid
            {
                Padding = 0,
                RowSpacing = 0,
                ColumnSpacing = 0,
                BackgroundColor = DataManager.Options.PageBackground,
                RowDefinitions = {
                    new RowDefinition  { Height = new GridLength(1, GridUnitType.Auto)},
                    new RowDefinition  { Height = new GridLength(1, GridUnitType.Auto)},
                    new RowDefinition  { Height = new GridLength(1, GridUnitType.Auto)},
                    new RowDefinition  { Height = new GridLength(1, GridUnitType.Star)}
                }
            };

            // Colour key: row 0 holds the four status labels, and the 10-unit row 1 holds the
            // matching coloured boxes, one column per status in the same order as the DrawMode
            // values after Default.
            Grid g = new Grid
            {
                Padding = 10,
                RowSpacing = 1,
                ColumnSpacing = 5,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.Center,
                ColumnDefinitions = {
                new ColumnDefinition{ Width = new GridLength(1, GridUnitType.Star)},
                new ColumnDefinition{ Width = new GridLength(1, GridUnitType.Star) },
                new ColumnDefinition{ Width = new GridLength(1, GridUnitType.Star) },
                new ColumnDefinition{ Width = new GridLength(1, GridUnitType.Star) } },
                RowDefinitions = {
                new RowDefinition{ Height = new GridLength(1, GridUnitType.Star)},
                new RowDefinition{ Height = new GridLength(10, GridUnitType.Absolute)} }
            };


             g.Children.Add(new Label { Text = "Passed", FontSize = 10, XAlign = TextAlignment.Center, HorizontalOptions = LayoutOptions.Center, VerticalOptions = LayoutOptions.End, TextColor = DataManager.Options.DarkText }, 0, 0);
             g.Children.Add(new Label { Text = "Failed", FontSize = 10, XAlign = TextAlignment.Center, HorizontalOptions = LayoutOptions.Center, VerticalOptions = LayoutOptions.End, TextColor = DataManager.Options.DarkText }, 1, 0);
             g.Children.Add(new Label { Text = "Incomplete", FontSize = 10, XAlign = TextAlignment.Center, HorizontalOptions = LayoutOptions.Center, VerticalOptions = LayoutOptions.End, TextColor = DataManager.Options.DarkText }, 2, 0);
             g.Children.Add(new Label { Text = "Not Started", FontSize = 10, XAlign = TextAlignment.Center, HorizontalOptions = LayoutOptions.Center, VerticalOptions = LayoutOptions.End, TextColor = DataManager.Options.DarkText }, 3, 0);

            // These four boxes are kept as fields because UpdateModeBarsOpacity dims them to show
            // which sort is active.
            colourKey_Box1 = new BoxView { BackgroundColor = Color.FromHex("5dd255") };
            colourKey_Box2 = new BoxView { BackgroundColor = Color.FromHex("ff0000") };
            colourKey_Box3 = new BoxView { BackgroundColor = Color.FromHex("ffc300") };
            colourKey_Box4 = new BoxView { BackgroundColor = Color.FromHex("808080") };
            g.Children.Add(colourKey_Box1, 0, 1);
            g.Children.Add(colourKey_Box2, 1, 1);
            g.Children.Add(colourKey_Box3, 2, 1);
            g.Children.Add(colourKey_Box4, 3, 1);

            // Transparent boxes that span both key rows of each column. They are added after the
            // labels and colour boxes, so they sit on top and take the taps for the whole column.
            var bv_PassedTap = new BoxView { BackgroundColor = Color.Transparent };
            var bv_FailedTap = new BoxView { BackgroundColor = Color.Transparent };
            var bv_IncompleteTap = new BoxView { BackgroundColor = Color.Transparent };
            var bv_NotStartedTap = new BoxView { BackgroundColor = Color.Transparent };
            // Each tap handler toggles its mode: tapping the active column returns to Default, and
            // tapping any other column selects it. Taps are ignored while a query is running, so
            // the mode cannot change under an in-flight page. Each handler records the activity
            // and redraws from row 0.
            bv_PassedTap.GestureRecognizers.Add(new TapGestureRecognizer { Command = new Command(x =>
            {
                if (!b_QueryRunning)
                {
                    if(dm_Current == DrawMode.Passed)
                    {
                        this.DataManager.RecordActivity((int)Enums.ScreenRef.Shell.StatsSites, "Site Stats - Deselect Passed Sort");
                        DrawSiteStats(DrawMode.Default, true);
                    }
                    else
                    {
                        this.DataManager.RecordActivity((int)Enums.ScreenRef.Shell.StatsSites, "Site Stats - Select Passed Sort");
                        DrawSiteStats(DrawMode.Passed, true);
                    }
                    UpdateModeBarsOpacity();
                }
            }) });
            bv_FailedTap.GestureRecognizers.Add(new TapGestureRecognizer { Command = new Command(x =>
            {
                if (!b_QueryRunning)
                {
                    if (dm_Current == DrawMode.Failed)
                    {
                        this.DataManager.RecordActivity((int)Enums.ScreenRef.Shell.StatsSites, "Site Stats - Deselect Failed Sort");
                        DrawSiteStats(DrawMode.Default, true);
                    }
                    else
                    {
                        this.DataManager.RecordActivity((int)Enums.ScreenRef.Shell.StatsSites, "Site Stats - Select Failed Sort");
                        DrawSiteStats(DrawMode.Failed, true);
                    }
                    UpdateModeBarsOpacity();
                }
            })});
            bv_IncompleteTap.GestureRecognizers.Add(new TapGestureRecognizer { Command = new Command(x =>
            {
                if (!b_QueryRunning)
                {
                    if (dm_Current == DrawMode.Incomplete)
                    {
                        this.DataManager.RecordActivity((int)Enums.ScreenRef.Shell.StatsSites, "Site Stats - Deselect Incomplete Sort");
                        DrawSiteStats(DrawMode.Default, true);
                    }
                    else
                    {
                        this.DataManager.RecordActivity((int)Enums.ScreenRef.Shell.StatsSites, "Site Stats - Select Incomplete Sort");
                        DrawSiteStats(DrawMode.Incomplete, true);
                    }
                    UpdateModeBarsOpacity();
                }
            }) });
            bv_NotStartedTap.GestureRecognizers.Add(new TapGestureRecognizer { Command = new Command(x =>
            {
                if (!b_QueryRunning)
                {
                    if (dm_Current == DrawMode.NotStarted)
                    {
                        this.DataManager.RecordActivity((int)Enums.ScreenRef.Shell.StatsSites, "Site Stats - Deselect Not Started Sort");
                        DrawSiteStats(DrawMode.Default, true);
                    }
                    else
                    {
                        this.DataManager.RecordActivity((int)Enums.ScreenRef.Shell.StatsSites, "Site Stats - Select Not Started Sort");
                        DrawSiteStats(DrawMode.NotStarted, true);
                    }
                    UpdateModeBarsOpacity();
                }
            })});
            Grid.SetColumn(bv_PassedTap, 0);
            Grid.SetColumn(bv_FailedTap, 1);
            Grid.SetColumn(bv_IncompleteTap, 2);
            Grid.SetColumn(bv_NotStartedTap, 3);
            Grid.SetRowSpan(bv_PassedTap, 2);
            Grid.SetRowSpan(bv_FailedTap, 2);
            Grid.SetRowSpan(bv_IncompleteTap, 2);
            Grid.SetRowSpan(bv_NotStartedTap, 2);
            g.Children.Add(bv_PassedTap);
            g.Children.Add(bv_FailedTap);
            g.Children.Add(bv_IncompleteTap);
            g.Children.Add(bv_NotStartedTap);

            gridLayout.Children.Add(g);


          

            e_Search = new Entry { PlaceholderColor = DataManager.Options.PlaceholderTextColour, BackgroundColor = DataManager.Options.SearchBar, TextColor = DataManager.Options.DarkText, Placeholder = "Search", VerticalOptions = LayoutOptions.Center, Keyboard = Keyboard.Create(KeyboardFlags.None), };
            // Live filtering runs only when all data fit in one page; with more pages, the
            // Unfocused handler below does the redraw instead. Programmatic clears are skipped via
            // b_ClearingSearch.
            e_Search.TextChanged += (sender, e) => {
                if (!b_ClearingSearch && !b_MoreThanOnePageOfData)
                {
                    this.DataManager.RecordActivity((int)Enums.ScreenRef.Shell.StatsSitesSearch, "Site Stats - Search Text Changed - " + e_Search.Text);
                    DrawSiteStats(dm_Current, true);
                }
            };
            // With more than one page of data, the search redraws once the box loses focus, and
            // only when no query is in flight. The redraw still filters the rows already held in
            // l_RawData.
            e_Search.Unfocused += (sender, e) => {
                if (b_MoreThanOnePageOfData && !b_QueryRunning)
                {
                    this.DataManager.RecordActivity((int)Enums.ScreenRef.Shell.StatsSitesSearch, "Site Stats - Search Text Changed - " + e_Search.Text);
                    DrawSiteStats(dm_Current, true);
                }
            };

            Frame sbFrame = new Frame { HasShadow = false, BackgroundColor = DataManager.Options.SearchBackground, Padding = new Thickness(10, 5), Content = e_Search };
            gridLayout.Children.Add(sbFrame, 0, 2);

            lv_List = new ListView { RowHeight = 50, BackgroundColor = DataManager.Options.PageBackground, SeparatorVisibility = SeparatorVisibility.None };

            // Android shows rows in a ScrollView of hand-built grids, and other platforms use the
            // ListView with the ListViewSiteStats template and incremental paging.
            if (Device.OS == TargetPlatform.Android)
            {
                sv_List = new ScrollView();
                sl_ItemsList = new StackLayout { BackgroundColor = DataManager.Options.PageBackground };
                sv_List.Content = sl_ItemsList;
                gridLayout.Children.Add(sv_List, 0, 3);
            }
            else
            {
                lv_List.ItemTemplate = new DataTemplate(typeof(ListViewSiteStats));

                lv_List.ItemTapped += ItemClicked;
                // Paging trigger: when the item appearing has the same Sitename as the last row in
                // l_RawData, and the last page was full, the next page is requested. The search
                // box is disabled and the list dimmed until the callback finishes.
                lv_List.ItemAppearing += (sender, e) =>
                {
                    MIRIVOMobileSiteHierarchyStatsQueryResult o = e.Item as MIRIVOMobileSiteHierarchyStatsQueryResult;
                    // The comparison is with the last row in arrival order, not with the last row
                    // in the sorted display.
                    if ((l_RawData.Count > 0) && (o.Sitename == l_RawData.Last().Sitename))
                    {
                        if (b_MoreDataToLoad)
                        {
                            // The page index is advanced before the request, so the RowFrom and
                            // RowTo values below cover the next block of i_PageSize rows.
                            i_CurrentPageIndex += 1;
                            ai_Loading.IsVisible = true;
                            ai_Loading.IsRunning = true;
                            b_QueryRunning = true;
                            e_Search.IsEnabled = false;
                            lv_List.Opacity = 0.5;

                            DataManager.DataAccess.CallMIRIVO(this.DataManager.SessionId, "dynamicmobilesitehierarchystatsquery", new List<Param> {
                                new Param("MultiUserId", i_CurrentMultiUserId),
                                new Param("SortMode", ((int)dm_QuerySort == 0) ? "" : dm_QuerySort.ToString().ToLower()),
                                new Param("InFilter", s_QueryFilter),
                                new Param("RowFrom", (i_CurrentPageIndex * i_PageSize) + 1),
                                new Param("RowTo", (i_CurrentPageIndex * i_PageSize) + i_PageSize)
                            }, MobileSiteHierarchyStatsQueryCompleted);
                        }
                    }
                };
            }

            gridLayout.Children.Add(lv_List, 0, 3);

            lbl_NoStatsMsg = new Label { Text = "No Stats", IsVisible = false, FontSize = 16, TextColor = DataManager.Options.DarkText, HorizontalOptions = LayoutOptions.Center, VerticalOptions = LayoutOptions.Center };
            gridLayout.Children.Add(lbl_NoStatsMsg, 0, 3);


            // The indicator starts visible and spinning because the constructor ends by starting a
            // load.
            ai_Loading = new ActivityIndicator { IsVisible = true, IsRunning = true, WidthRequest = 30, HeightRequest = 30, HorizontalOptions = LayoutOptions.Center, VerticalOptions = LayoutOptions.Center };
            gridLayout.Children.Add(ai_Loading, 0, 3);

            Content = gridLayout;

            LoadSiteStats();
        }
        /// <summary>
        /// Resets the page and starts a load for the current multi-user. With ClearSearch true, the
        /// search text is emptied and b_FirstLoadForUser is set again, so b_MoreThanOnePageOfData
        /// is decided afresh from the first result. Nothing is requested unless MultiUserId is
        /// positive.
        /// </summary>
        internal void LoadSiteStats(bool ClearSearch = true)
        {
            c_AlternatingRowColour = DataManager.Options.AlternatingRowBackground2;
            i_CurrentMultiUserId = DataManager.MultiUser.MultiUserId;
            
            lv_List.ItemsSource = null;
            lv_List.IsVisible = false;
            ai_Loading.IsVisible = true;
            ai_Loading.IsRunning = true;
            lbl_NoStatsMsg.IsVisible = false;
            if (ClearSearch)
            {
                b_FirstLoadForUser = true;
                // The flag surrounds the assignment so that the TextChanged handler sees the clear
                // and ignores it.
                b_ClearingSearch = true;
                e_Search.Text = "";
                b_ClearingSearch = false;
            }
            if (DataManager.MultiUser.MultiUserId > 0)
            {
                i_CurrentPageIndex = 0;
                // Captures the sort and filter that later page requests in the ItemAppearing
                // handler reuse.
                dm_QuerySort = dm_Current;
                s_QueryFilter = (e_Search.Text != null) ? e_Search.Text.ToLower() : "";
                b_MoreDataToLoad = true;
                l_RawData.Clear();
                b_QueryRunning = true;
                e_Search.IsEnabled = false;
                // A non-empty DataManager.l_SiteStats is used as the whole data set without a
                // request. LoadingFromMenu is true here, so SiteStatsReturned does not store the
                // list back into the cache.
                if (DataManager.l_SiteStats.Count > 0)
                    SiteStatsReturned(DataManager.l_SiteStats, true);
                else
                {
                    DataManager.DataAccess.CallMIRIVO(DataManager.SessionId, "dynamicmobilesitehierarchystatsquery", new List<Param> {
                        new Param("MultiUserId", i_CurrentMultiUserId),
                        new Param("SortMode", ((int)dm_Current == 0) ? "" : dm_Current.ToString().ToLower()),
                        new Param("InFilter", (e_Search.Text != null) ?  e_Search.Text.ToLower() : ""),
                        new Param("RowFrom", (i_CurrentPageIndex * i_PageSize) + 1),
                        new Param("RowTo", (i_CurrentPageIndex * i_PageSize) + i_PageSize)
                    }, MobileSiteHierarchyStatsQueryCompleted);
                }
            }
        }


        /// <summary>
        /// Completion callback for a page request. It reads the rows with GetList, treats a null
        /// result as an empty page, and hands it to SiteStatsReturned. On any exception, the fault
        /// goes to GenericFaultHandling, the running flag is cleared, and the loading state is
        /// undone on the main thread.
        /// </summary>
        private void MobileSiteHierarchyStatsQueryCompleted(System.IAsyncResult result)
        {
            try
            {
                List<MIRIVOMobileSiteHierarchyStatsQueryResult> data = DataManager.DataAccess.GetList<MIRIVOMobileSiteHierarchyStatsQueryResult>(result, true, null);

                if (data == null)
                    data = new List<MIRIVOMobileSiteHierarchyStatsQueryResult>();
                SiteStatsReturned(data);
            }
            catch (Exception ex)
            {
                DataManager.GenericFaultHandling(ex);
                b_QueryRunning = false;
                Device.BeginInvokeOnMainThread(() =>
                {
                    ai_Loading.IsVisible = false;
                    ai_Loading.IsRunning = false;
                    e_Search.IsEnabled = true;
                    lv_List.Opacity = 1;
                });
            }
        }
        /// <summary>
        /// Appends a page, decides whether more pages exist, may cache the result, and redraws with
        /// the current mode. b_QueryRunning is cleared after DrawSiteStats returns, while its UI
        /// updates are still queued for the main thread.
        /// </summary>
        private void SiteStatsReturned(List<MIRIVOMobileSiteHierarchyStatsQueryResult> Data, bool LoadingFromMenu = false)
        {
            l_RawData.AddRange(Data);

            // A full page implies that more rows may exist. For example, 5000 rows gives true and
            // 3200 gives false; an exact multiple of 5000 leads to one more request, which returns
            // an empty page.
            b_MoreDataToLoad = (Data.Count == i_PageSize) ? true : false;
            // The cache is filled only when the whole data set arrived as a short page 0 from a
            // real query. For example, 3200 rows on page 0 are cached, but a full 5000-row page is
            // not.
            if(!b_MoreDataToLoad && !LoadingFromMenu && i_CurrentPageIndex == 0)
                DataManager.l_SiteStats = Data;

            if (b_FirstLoadForUser)
            {
                b_FirstLoadForUser = false;
                b_MoreThanOnePageOfData = (Data.Count == i_PageSize);
            }

            DrawSiteStats(dm_Current);
            b_QueryRunning = false;
        }

        /// <summary>
        /// Wraps one result row in a display item. Each call reads AlternatingRowColour once, which
        /// advances the row colour, so items must be built in display order.
        /// </summary>
        private SiteStatsListViewItem GetSiteStatsListViewItem(MIRIVOMobileSiteHierarchyStatsQueryResult RawData, DrawMode CurrentMode)
        {
            SiteStatsListViewItem dlvi = new SiteStatsListViewItem
            {
                TextColour = DataManager.Options.DarkText,
                BackgroundColour = AlternatingRowColour,
                Sitename = RawData.Sitename,
                TotalCourses = RawData.TotalCourses,
                CompletePercentage = RawData.CompletePercentage,
                FailPercentage = RawData.FailPercentage,
                PartCompletePercentage = RawData.PartCompletePercentage,
                NotStartedPercentage = RawData.NotStartedPercentage,
                Mode = CurrentMode
            };
            // Sets DividerColour to DarkGrey only for one specific BrandingName value. Otherwise
            // the item keeps whatever default the class gives it.
            if (DataManager.Options.BrandingName == "Loungers")
                dlvi.DividerColour = DataManager.Options.DarkGrey;

            return dlvi;
        }

        /// <summary>
        /// Shows the active sort on the colour key: the selected status box is fully opaque and the
        /// other three are at 0.2. In Default mode all four are opaque.
        /// </summary>
        private void UpdateModeBarsOpacity()
        {
            switch (dm_Current)
            {
                case DrawMode.Default:
                    colourKey_Box1.Opacity = 1;
                    colourKey_Box2.Opacity = 1;
                    colourKey_Box3.Opacity = 1;
                    colourKey_Box4.Opacity = 1;
                    break;
                case DrawMode.Passed:
                    colourKey_Box1.Opacity = 1;
                    colourKey_Box2.Opacity = 0.2;
                    colourKey_Box3.Opacity = 0.2;
                    colourKey_Box4.Opacity = 0.2;
                    break;
                case DrawMode.Failed:
                    colourKey_Box1.Opacity = 0.2;
                    colourKey_Box2.Opacity = 1;
                    colourKey_Box3.Opacity = 0.2;
                    colourKey_Box4.Opacity = 0.2;
                    break;
                case DrawMode.Incomplete:
                    colourKey_Box1.Opacity = 0.2;
                    colourKey_Box2.Opacity = 0.2;
                    colourKey_Box3.Opacity = 1;
                    colourKey_Box4.Opacity = 0.2;
                    break;
                case DrawMode.NotStarted:
                    colourKey_Box1.Opacity = 0.2;
                    colourKey_Box2.Opacity = 0.2;
                    colourKey_Box3.Opacity = 0.2;
                    colourKey_Box4.Opacity = 1;
                    break;
            }
        }

        /// <summary>
        /// Rebuilds the displayed rows from l_RawData for the given mode and stores it as
        /// dm_Current. ScrollToTop is honoured only on the ListView path. The filter is a lowercase
        /// substring match on Sitename, so an empty search keeps every row.
        /// </summary>
        private void DrawSiteStats(DrawMode Mode, bool ScrollToTop = false)
        {
            List<SiteStatsListViewItem> l_ItemsToDraw = new List<SiteStatsListViewItem>();
            // Resets the alternating toggle so that each redraw starts with
            // AlternatingRowBackground1, whatever earlier draws left behind.
            c_AlternatingRowColour = DataManager.Options.AlternatingRowBackground2;
            s_SearchText = (e_Search.Text != null) ? e_Search.Text.ToLower() : "";
            dm_Current = Mode;
            UpdateModeBarsOpacity();


            switch (Mode)
            {
                // Default orders by site name only. Each other mode orders by its own percentage,
                // highest first, then by two other percentages, highest first, and finally by site
                // name, so ties have a fixed order.
                case DrawMode.Default:
                    foreach (MIRIVOMobileSiteHierarchyStatsQueryResult o in l_RawData.Where(w => w.Sitename.ToLower().Contains(s_SearchText)).OrderBy(o => o.Sitename))
                        l_ItemsToDraw.Add(GetSiteStatsListViewItem(o, Mode));
                    break;

                case DrawMode.Passed:
                    foreach (MIRIVOMobileSiteHierarchyStatsQueryResult o in l_RawData.Where(w => w.Sitename.ToLower().Contains(s_SearchText)).OrderByDescending(o => o.CompletePercentage).ThenByDescending(t => t.FailPercentage).ThenByDescending(t => t.PartCompletePercentage).ThenBy(t => t.Sitename))
                        l_ItemsToDraw.Add(GetSiteStatsListViewItem(o, Mode));
                    break;

                case DrawMode.Failed:
                    foreach (MIRIVOMobileSiteHierarchyStatsQueryResult o in l_RawData.Where(w => w.Sitename.ToLower().Contains(s_SearchText)).OrderByDescending(o => o.FailPercentage).ThenByDescending(t => t.PartCompletePercentage).ThenByDescending(t => t.CompletePercentage).ThenBy(t => t.Sitename))
                        l_ItemsToDraw.Add(GetSiteStatsListViewItem(o, Mode));
                    break;

                case DrawMode.Incomplete:
                    foreach (MIRIVOMobileSiteHierarchyStatsQueryResult o in l_RawData.Where(w => w.Sitename.ToLower().Contains(s_SearchText)).OrderByDescending(o => o.PartCompletePercentage).ThenByDescending(t => t.CompletePercentage).ThenByDescending(t => t.FailPercentage).ThenBy(t => t.Sitename))
                        l_ItemsToDraw.Add(GetSiteStatsListViewItem(o, Mode));
                    break;

                case DrawMode.NotStarted:
                    foreach (MIRIVOMobileSiteHierarchyStatsQueryResult o in l_RawData.Where(w => w.Sitename.ToLower().Contains(s_SearchText)).OrderByDescending(o => o.NotStartedPercentage).ThenByDescending(t => t.CompletePercentage).ThenByDescending(t => t.FailPercentage).ThenBy(t => t.Sitename))
                        l_ItemsToDraw.Add(GetSiteStatsListViewItem(o, Mode));
                    break;
            }

            // All control updates are queued onto the main thread, because this method can run
            // from the query callback.
            Device.BeginInvokeOnMainThread(() =>
            {
                if (Device.OS == TargetPlatform.Android)
                {
                    try
                    {
                        // On Android, rows are built by hand. The stack is cleared on every draw
                        // and rebuilt from the current filtered and sorted rows.
                        sl_ItemsList.Children.Clear();
                        s_Mode = dm_Current.ToString();

                        foreach (SiteStatsListViewItem o in l_ItemsToDraw)
                        {
                            // Builds a row only if no row with this ClassId (the site name) exists
                            // yet, so when names repeat, only the first one in sorted order is
                            // shown.
                            if (sl_ItemsList.Children.Count(c => c.ClassId == o.Sitename.ToString()) == 0)
                            {
                                // ROW LEVEL GRID
                                Grid g = new Grid{
                                    ClassId = o.Sitename,
                                    Padding =  new Thickness(10, 0, 0, 0),
                                    HeightRequest = 50,
                                    RowSpacing = 0,
                                    ColumnSpacing = 10,
                                    BackgroundColor = o.BackgroundColour
                                };

                                // Two equal-width columns: the site name on the left and a
                                // four-segment bar on the right.
                                g.ColumnDefinitions.Add(new ColumnDefinition());
                                g.ColumnDefinitions.Add(new ColumnDefinition());

                                // Col 1 - Name
                                StackLayout sl1 = new StackLayout { Orientation = StackOrientation.Vertical, VerticalOptions = LayoutOptions.Center, HorizontalOptions = LayoutOptions.Start, Spacing = 3 };
                                sl1.Children.Add(new Label { Text = o.NameText, TextColor = o.TextColour, FontSize = 14, VerticalOptions = LayoutOptions.Center });
                                g.Children.Add(sl1);


                                // Col 2 - Progress Bars
                                Grid bar = new Grid
                                {
                                    HeightRequest = 14,
                                    VerticalOptions = LayoutOptions.Center,
                                    Padding = new Thickness(0, 0, 10, 0),
                                    RowSpacing = 0,
                                    ColumnSpacing = 0
                                };

                                var cd1 = new ColumnDefinition();
                                var cd2 = new ColumnDefinition();
                                var cd3 = new ColumnDefinition();
                                var cd4 = new ColumnDefinition();

                                // The bar segment widths and colours come from the item's Col1 to
                                // Col4 properties, in the same column order as the colour key.
                                cd1.Width = o.Col1Width;
                                cd2.Width = o.Col2Width;
                                cd3.Width = o.Col3Width;
                                cd4.Width = o.Col4Width;

                                bar.ColumnDefinitions.Add(cd1);
                                bar.ColumnDefinitions.Add(cd2);
                                bar.ColumnDefinitions.Add(cd3);
                                bar.ColumnDefinitions.Add(cd4);

                                var bv1 = new BoxView();
                                var bv2 = new BoxView();
                                var bv3 = new BoxView();
                                var bv4 = new BoxView();

                                bv1.BackgroundColor = o.Col1Colour;
                                bv2.BackgroundColor = o.Col2Colour;
                                bv3.BackgroundColor = o.Col3Colour;
                                bv4.BackgroundColor = o.Col4Colour;

                                bar.Children.Add(bv1, 0, 0);
                                bar.Children.Add(bv2, 1, 0);
                                bar.Children.Add(bv3, 2, 0);
                                bar.Children.Add(bv4, 3, 0);

                                g.Children.Add(bar, 1, 0);

                                // Divider
                                var bv_Divider = new BoxView { HeightRequest = 1, VerticalOptions = LayoutOptions.End, BackgroundColor = o.DividerColour };
                                // Spans both columns and sits at the row's bottom edge as a
                                // one-unit line.
                                Grid.SetColumnSpan(bv_Divider, 2);
                                g.Children.Add(bv_Divider);

                                sl_ItemsList.Children.Add(g);
                            }
                        }
                    }
                    catch
                    {
                        // Any failure while building rows replaces them with a notice asking the
                        // user to try again.
                        Device.BeginInvokeOnMainThread(() => DisplayAlert("Notice", "Stats can't be shown at this point. Please try again", "OK"));
                    }
                }
                else
                {
                    lv_List.Opacity = 1;
                    // The list is hidden when nothing matches, so lbl_NoStatsMsg, which shares the
                    // same grid cell, is visible instead.
                    lv_List.IsVisible = (l_ItemsToDraw.Count == 0) ? false : true;
                    if ((l_ItemsToDraw.Count > 0) & ScrollToTop)
                        lv_List.ScrollTo(l_ItemsToDraw[0], ScrollToPosition.Start, true);
                }

                // ItemsSource is set on both platforms. On Android, the hand-built stack is what
                // this page shows.
                lv_List.ItemsSource = l_ItemsToDraw;
                ai_Loading.IsVisible = false;
                ai_Loading.IsRunning = false;
                e_Search.IsEnabled = true;
                // The "No Stats" label appears exactly when the filtered list is empty, for
                // example when the search text matches no site name.
                lbl_NoStatsMsg.IsVisible = (l_ItemsToDraw.Count == 0) ? true : false;
            });
        }

        /// <summary>
        /// Clears the selection straight after a tap, so a tapped row does not stay highlighted and
        /// tapping it again still raises ItemTapped.
        /// </summary>
        private void ItemClicked(object sender, ItemTappedEventArgs e)
        {
            ((ListView)sender).SelectedItem = null;
        }
    }
}
