/*
 * Builds a leaderboard page with four rows: a picker to choose the board, a column header, the
 * ranked list, and a footer showing the signed-in user's own rank, name, site and total. The
 * constructor lays out the page, loads the site list when it is empty so a third "own site" picker
 * entry can be added, and starts the global points fetch. The picker handler routes each choice to
 * a fetch-or-reuse method, which ranks the rows and hands off to a reformat method that swaps the
 * header layout and row template and hides the spinner. Point lists are cached in fields and
 * ranked in place, with ties marked by "=". Profile pictures are then fetched one user at a time
 * by a recursive chain of callbacks.
 */
using Bravatec.Xamarin.Forms;
using Bravatec.Xamarin.Forms.Menu;
using System;
using System.Collections.Generic;
using Xamarin.Forms;
using System.Linq;
using System.Collections.ObjectModel;

namespace Bravatec.Xamarin.Shell
{
    /// <summary>
    /// The point lists are cached for the page's lifetime and are never refreshed. A fetch that
    /// returns no rows leaves Count at 0, so the next selection of that board fetches again.
    /// </summary>
    public class PointLeaders : MenuContainerPage
    {
        public class Points : PointLeadersView
        {
            public string GlobalRank { get; set; }
            public string UserName { get; set; }
            public string UserSite { get; set; }
            public string UserPoints { get; set; }
            public ImageSource ProfilePic { get; set; }
        }

        DataManager dataManager;
        Options Options;

        ListView lv_Leaderboard = new ListView();

        PointsHub PointData;
        List<PointsTotal> l_UserPoints = new List<PointsTotal>();
        /// <summary>
        /// Set only after the first global fetch. It stays null when the user has no row in the
        /// table.
        /// </summary>
        PointsTotal pt_PersonalRank = new PointsTotal();
        List<PointsTotal> l_SitePoints = new List<PointsTotal>();

        Picker p_Leaderboard_Selection;

        /// <summary>
        /// Starts visible so the spinner shows during the first load. The reformat methods hide it
        /// and the picker handler shows it again.
        /// </summary>
        ActivityIndicator ai_Loading = new ActivityIndicator() { IsVisible = true, IsRunning = true, HorizontalOptions = LayoutOptions.Center, VerticalOptions = LayoutOptions.Center };

        Label lbl_PersonalRank, lbl_PersonalName, lbl_SiteName, lbl_HeaderName, lbl_HeaderSite, lbl_HeaderPts;

        Grid g_header;

        /// <summary>
        /// Requires dm.l_Sites to be non-null and dm.MultiUser to be set, because both are read
        /// before any fetch completes. PointData.i_TotalPoints is read once here for the footer.
        /// </summary>
        public PointLeaders(DataManager dm, Options options, PointsHub pointdata) : base(false)
        {
            dataManager = dm;
            Options = options;
            PointData = pointdata;

            Title = "Leaderboard";

            // Create overall grid
            Grid g_Overall = new Grid();
            // Rows from top to bottom are: picker (60), column header (25), list (fills the
            // remaining space) and footer (65).
            g_Overall.RowDefinitions.Add(new RowDefinition() { Height = new GridLength(60, GridUnitType.Absolute) });
            g_Overall.RowDefinitions.Add(new RowDefinition() { Height = new GridLength(25, GridUnitType.Absolute) });
            g_Overall.RowDefinitions.Add(new RowDefinition() { Height = new GridLength(1, GridUnitType.Star) });
            g_Overall.RowDefinitions.Add(new RowDefinition() { Height = new GridLength(65, GridUnitType.Absolute) });

            // Create and populate search grid 
            Grid g_SelectGrid = new Grid() { Padding = 10 };

            p_Leaderboard_Selection = new Picker();
            p_Leaderboard_Selection.Items.Add("Global Leaderboard");
            p_Leaderboard_Selection.Items.Add("Site Leaderboard");
            p_Leaderboard_Selection.Title = "Global Leaderboard";

            // Sites are fetched only when none are cached. The callback may run off the UI thread,
            // so the picker entry is added through the main thread.
            if (dataManager.l_Sites.Count == 0)
                dataManager.DataAccess.CallProcedure(dataManager.SessionId, "GetSites", new List<Forms.Param>()
                {
                    new Param("MultiId", dataManager.MultiUser.MultiId)
                }, ar =>
                {
                    dataManager.l_Sites = dataManager.DataAccess.GetList<Site_View>(ar, true, null);

                    Device.BeginInvokeOnMainThread(() =>
                    {
                        AddSiteOption();
                    });
                });
            else
                AddSiteOption();

            // The default is set before the handler is attached, so it does not trigger a fetch.
            // The first load comes from CallUserPoints at the end of the constructor instead.
            p_Leaderboard_Selection.SelectedItem = p_Leaderboard_Selection.Items[0]; // Default Value
            p_Leaderboard_Selection.SelectedIndexChanged += P_Leaderboard_Selection_SelectedIndexChanged;

            g_SelectGrid.Children.Add(p_Leaderboard_Selection, 0, 0);

            g_Overall.Children.Add(g_SelectGrid, 0, 0);


            // Create Header
            g_header = new Grid() { Padding = new Thickness(10,0,10,0) };
            // Columns are: rank (35), picture (30), two equal flexible columns, and points (50).
            // The name label spans columns 1 and 2.
            g_header.ColumnDefinitions.Add(new ColumnDefinition() { Width = new GridLength(35, GridUnitType.Absolute) });
            g_header.ColumnDefinitions.Add(new ColumnDefinition() { Width = new GridLength(30, GridUnitType.Absolute) });
            g_header.ColumnDefinitions.Add(new ColumnDefinition() { Width = new GridLength(1, GridUnitType.Star) });
            g_header.ColumnDefinitions.Add(new ColumnDefinition() { Width = new GridLength(1, GridUnitType.Star) });
            g_header.ColumnDefinitions.Add(new ColumnDefinition() { Width = new GridLength(50, GridUnitType.Absolute) });

            g_header.Children.Add(new Label()
            {
                Text = "Rank",
                FontSize = 13,
                VerticalTextAlignment = TextAlignment.Center,
                HorizontalTextAlignment = TextAlignment.Start
            });

            lbl_HeaderName = new Label()
            {
                Text = "Name",
                FontSize = 13,
                VerticalTextAlignment = TextAlignment.Center,
                HorizontalTextAlignment = TextAlignment.Center
            };

            // Grid.Add(view, left, right, top, bottom) places the name in columns 1 up to (but not
            // including) 3, on row 0.
            g_header.Children.Add(lbl_HeaderName, 1, 3, 0, 1);

            lbl_HeaderSite = new Label()
            {
                Text = "Site Name",
                FontSize = 13,
                VerticalTextAlignment = TextAlignment.Center,
                HorizontalTextAlignment = TextAlignment.Center
            };

            g_header.Children.Add(lbl_HeaderSite, 3, 0);

            lbl_HeaderPts = new Label()
            {
                Text = "Miles",
                FontSize = 13,
                VerticalTextAlignment = TextAlignment.Center,
                HorizontalTextAlignment = TextAlignment.End
            };

            g_header.Children.Add(lbl_HeaderPts, 4, 0);

            g_Overall.Children.Add(g_header, 0, 1);

            ScrollView sc = new ScrollView() { Content = lv_Leaderboard };
            
            lv_Leaderboard.SeparatorVisibility = SeparatorVisibility.None;
            lv_Leaderboard.RowHeight = 50;
            // ReFormatUserLeaderBoard and ReFormatSiteLeaderBoard replace this template on every
            // load.
            lv_Leaderboard.ItemTemplate = new DataTemplate(typeof(PointLeadersView)); // CHanged on selected index changed event
            lv_Leaderboard.ItemTapped += Lv_Leaderboard_ItemTapped;
            
            g_Overall.Children.Add(sc, 0, 2);
                      
            // Footer columns are: rank (60), name and site (equal flexible), and points (100).
            Grid g_footer = new Grid() { BackgroundColor = Color.Yellow, Padding = new Thickness(10, 0, 10, 0) };

            g_footer.ColumnDefinitions.Add(new ColumnDefinition() { Width = new GridLength(60, GridUnitType.Absolute) });
            g_footer.ColumnDefinitions.Add(new ColumnDefinition() { Width = new GridLength(1, GridUnitType.Star) });
            g_footer.ColumnDefinitions.Add(new ColumnDefinition() { Width = new GridLength(1, GridUnitType.Star) });
            g_footer.ColumnDefinitions.Add(new ColumnDefinition() { Width = new GridLength(100, GridUnitType.Absolute) });
            
            lbl_PersonalRank = new Label()
            {
                FontSize = 17,
                VerticalTextAlignment = TextAlignment.Center,
                HorizontalTextAlignment = TextAlignment.Start,
                FontAttributes = FontAttributes.Bold
            };
            
            lbl_PersonalName = new Label()
            {
                FontSize = 15,
                VerticalTextAlignment = TextAlignment.Center,
                HorizontalTextAlignment = TextAlignment.Start,
                FontAttributes = FontAttributes.Bold
            };

            lbl_SiteName = new Label()
            {
                FontSize = 12,
                VerticalTextAlignment = TextAlignment.Center,
                HorizontalTextAlignment = TextAlignment.Center
            };

            StackLayout sl_Pts = new StackLayout()
            {
                VerticalOptions = LayoutOptions.Center,
                HorizontalOptions = LayoutOptions.End,
                Orientation = StackOrientation.Horizontal,
                Children =
                {
                    new Label()
                    {
                        // The total is copied once from PointData when the page is built. Later
                        // loads update the other footer labels only on the first global fetch and
                        // never update this one.
                        VerticalTextAlignment = TextAlignment.Center,
                        Text = PointData.i_TotalPoints.ToString(),
                        FontAttributes = FontAttributes.Bold,
                        FontSize = 17
                    },
                    new Label()
                    {
                        VerticalTextAlignment = TextAlignment.Center,
                        HorizontalTextAlignment = TextAlignment.Center,
                        Text = "Current\nMiles",
                        FontSize = 12
                    }
                }
            };

            g_footer.Children.Add(lbl_PersonalRank, 0, 0);
            g_footer.Children.Add(lbl_PersonalName, 1, 0);
            g_footer.Children.Add(lbl_SiteName, 2, 0);
            g_footer.Children.Add(sl_Pts, 3, 0);

            g_Overall.Children.Add(g_footer, 0, 3);            
            // Added after the footer into the same row as the list, so the spinner is drawn on top
            // of the list.
            g_Overall.Children.Add(ai_Loading, 0, 2);

            Content = g_Overall;
            
            CallUserPoints();
        }

        /// <summary>
        /// Requires MultiUser.SiteId to have a value, since .Value throws otherwise. When no cached
        /// site matches, no third picker entry is added. The entry text starts "Leaderboard at",
        /// which falls into the picker handler's default branch.
        /// </summary>
        void AddSiteOption()
        {
            var sv = dataManager.l_Sites.FirstOrDefault(f => f.SiteId == dataManager.MultiUser.SiteId.Value);
            if (sv != null)
            {
                Device.BeginInvokeOnMainThread(() =>
                {
                    string siteLead = "Leaderboard at " + sv.SiteName;
                    p_Leaderboard_Selection.Items.Add(siteLead);
                });
            }
        }

        /// <summary>
        /// Fetches the global user table on first use, otherwise re-ranks the cached list. With
        /// OwnSiteOnly, only users listed in PointData.l_SiteUsers are ranked and shown.
        /// </summary>
        void CallUserPoints(bool OwnSiteOnly = false)
        {
            if(l_UserPoints.Count == 0)
                dataManager.DataAccess.CallProcedure(dataManager.SessionId, "Get_Generic_League_Point_Table", new List<Param>()
                    {
                        new Param("MultiId", dataManager.MultiUser.MultiId),
                        new Param("Generic_Configuration_Table_Id", 2),
                        new Param("Parent_Id", null),
                        new Param("Exclude_Negative_Points", true),
                        new Param("Additional_Information", true)
                    }, rar =>
                    {
                        l_UserPoints = dataManager.DataAccess.GetList<PointsTotal>(rar, true, null);
                        // The rank loop below relies on this descending order, so equal totals sit
                        // next to each other.
                        l_UserPoints = l_UserPoints.OrderByDescending(o => o.Total_Points).ToList();

                        // Competition ranking example: totals 100, 90, 90, 80 give "1", "2=",
                        // "2=", "4". The first 90 raises i to 2 and finds a second 90, so it gets
                        // "2=". The next 90 takes the else path, which uses FindIndex of the first
                        // 90 plus 1 (giving "2=") and then raises i to 3. For 80, i becomes 4.
                        int i = 0, lastValue = int.MinValue;
                        foreach (var points in l_UserPoints)
                        {
                            if (points.Total_Points != lastValue)
                            {
                                i++;

                                if (l_UserPoints.Count(c => c.Total_Points == points.Total_Points) > 1)
                                    points.RankOrder = i.ToString() + "=";
                                else
                                    points.RankOrder = i.ToString();
                            }
                            else
                            {
                                if (l_UserPoints.Count(c => c.Total_Points == points.Total_Points) > 1)
                                    points.RankOrder = (l_UserPoints.FindIndex(c => c.Total_Points == points.Total_Points) + 1).ToString() + "=";
                                else
                                    points.RankOrder = i.ToString();

                                i++;
                            }

                            lastValue = points.Total_Points;
                            // Every row gets the bundled placeholder first.
                            // LoopThroughAndGetProfilePics later replaces it for users with a
                            // stored picture.
                            points.ProfilePic = ImageSource.FromResource("Bravatec.Xamarin.Shell.Images.PersonPlaceholder.png");
                        }

                        // This second call is made only after the points arrive, because it passes
                        // every user's Parent_Id as an id list.
                        dataManager.DataAccess.CallProcedure(dataManager.SessionId, "Get_Generic_Configuration", new List<Param>()
                        {
                            new Param("Id", null),
                            new Param("Generic_Configuration_Table_Id", 2),
                            new Param("Generic_Configuration_Key_Id", 167),
                            new Param("Parent_Id_List", "idlist", l_UserPoints.Select(s => (object)s.Parent_Id).ToArray())
                        }, ar2 =>
                        {
                            List<Generic_Configuration> l_ProfileIds = dataManager.DataAccess.GetList<Generic_Configuration>(ar2, true, null);

                            Device.BeginInvokeOnMainThread(() =>
                            {
                                // Starts the chain of picture requests and returns at once. The
                                // list below is shown with placeholders while those requests
                                // complete.
                                LoopThroughAndGetProfilePics(l_ProfileIds);

                                pt_PersonalRank = l_UserPoints.FirstOrDefault(f => f.Parent_Id == dataManager.MultiUser.MultiUserId);
                                // Example: RankOrder "2" shows "2nd", while a tied "2=" shows "2="
                                // because ReturnAbbreviation returns an empty suffix. Users not in
                                // the table see "--".
                                lbl_PersonalRank.Text = pt_PersonalRank != null ? pt_PersonalRank?.RankOrder.ToString() + ReturnAbbreviation(pt_PersonalRank?.RankOrder) : "--";
                                // Falls back to the signed-in user's own name when they have no
                                // row, so the footer never shows an empty name.
                                lbl_PersonalName.Text = pt_PersonalRank != null ? pt_PersonalRank?.Firstname + " " + pt_PersonalRank?.Surname : dataManager.MultiUser.Firstname + " " + dataManager.MultiUser.Surname;
                                lbl_SiteName.Text = pt_PersonalRank?.Site_Name;

                                ReFormatUserLeaderBoard(OwnSiteOnly);
                            });
                        });
                    });
            else
            {
                int i = 0, lastValue = int.MinValue;
                // ToList copies the list but not the PointsTotal objects. Ranking a site-only
                // subset therefore overwrites RankOrder on the shared rows. Because this branch
                // re-ranks on every call, the global ranks come back when the user switches back
                // to the global board.
                List<PointsTotal> l_Ranked = l_UserPoints.ToList();

                if (OwnSiteOnly)
                {
                    // get list of site multiids
                    List<int> l_SiteMuids = PointData.l_SiteUsers.Select(s => s.MultiUserId).ToList();

                    // Keeps only users whose Parent_Id matches a MultiUserId from
                    // PointData.l_SiteUsers.
                    l_Ranked = l_Ranked.Where(w => l_SiteMuids.Contains(w.Parent_Id)).ToList();
                }

                foreach (var points in l_Ranked)
                {
                    // Same ranking steps as the first fetch, but i runs over the filtered list.
                    // Tie detection counts equal totals in the full l_UserPoints, and FindIndex
                    // searches the filtered list.
                    if (points.Total_Points != lastValue)
                    {
                        i++;

                        if (l_UserPoints.Count(c => c.Total_Points == points.Total_Points) > 1)
                            points.RankOrder = i.ToString() + "=";
                        else
                            points.RankOrder = i.ToString();
                    }
                    else
                    {
                        if (l_UserPoints.Count(c => c.Total_Points == points.Total_Points) > 1)
                            points.RankOrder = (l_Ranked.FindIndex(c => c.Total_Points == points.Total_Points) + 1).ToString() + "=";
                        else
                            points.RankOrder = i.ToString();

                        i++;
                    }

                    lastValue = points.Total_Points;
                }

                // The footer labels are not touched here, so they keep the rank from the first
                // global fetch.
                ReFormatUserLeaderBoard(OwnSiteOnly);
            }
        }

        /// <summary>
        /// Has no main-thread marshalling of its own. Its callers reach it from the UI thread: the
        /// picker event, or the BeginInvokeOnMainThread block in CallUserPoints.
        /// </summary>
        void ReFormatUserLeaderBoard(bool OwnSiteOnly = false)
        {
            // Puts the header labels back in the user layout: the name spans columns 1–2, the site
            // sits in 3 and points in 4. This undoes the changes ReFormatSiteLeaderBoard makes.
            g_header.Children.Add(lbl_HeaderName, 1, 3, 0, 1);
            g_header.Children.Add(lbl_HeaderSite, 3, 0);
            g_header.Children.Add(lbl_HeaderPts, 4, 0);

            lv_Leaderboard.ItemTemplate = new DataTemplate(typeof(PointLeadersView));

            if (OwnSiteOnly)
            {
                // get list of site multiids
                List<int> l_SiteMuids = PointData.l_SiteUsers.Select(s => s.MultiUserId).ToList();

                // The site filter is applied again here, because the cached list still holds every
                // user.
                lv_Leaderboard.ItemsSource = new ObservableCollection<PointsTotal>(l_UserPoints).Where(w => l_SiteMuids.Contains(w.Parent_Id)).ToList();
            }
            else
                lv_Leaderboard.ItemsSource = new ObservableCollection<PointsTotal>(l_UserPoints).ToList();

            ai_Loading.IsVisible = false;
            ai_Loading.IsRunning = false;
        }

        /// <summary>
        /// Consumes the caller's list from its head, removing each entry once it has been handled,
        /// until the list is empty. Each storage URL request starts only in the previous request's
        /// callback, so at most one request is pending at a time.
        /// </summary>
        void LoopThroughAndGetProfilePics(List<Generic_Configuration> l_ProfileIds)
        {
            if(l_ProfileIds.Count > 0)
            {
                // Configuration rows are matched to users by Parent_Id. A row with no matching
                // user is dropped, and the method recurses at once without any request.
                var pt_Profile = l_UserPoints.FirstOrDefault(f => f.Parent_Id == l_ProfileIds[0].Parent_Id);

                if(pt_Profile != null)
                {
                    dataManager.DataAccess.GetData("GetAzureStorageUrl", new List<Param>()
                    {
                        new Param("Session", dataManager.SessionId),
                        new Param("ContainerName", "userprofilepics"),
                        new Param("FileName", l_ProfileIds[0].Id + ".jpg")
                    }, resDoc =>
                    {
                        // Any exception in this callback is swallowed and ends the chain. Users
                        // still left in the list keep the placeholder picture.
                        try
                        {
                            string resStr = dataManager.DataAccess.GetObject<StringResult>(resDoc).Value;

                            pt_Profile.ProfilePic = resStr;

                            l_ProfileIds.RemoveAt(0);

                            if (l_ProfileIds.Count > 0)
                                LoopThroughAndGetProfilePics(l_ProfileIds);
                        }
                        catch
                        {
                        }
                    });
                }
                else
                {
                    l_ProfileIds.RemoveAt(0);
                    LoopThroughAndGetProfilePics(l_ProfileIds);
                }
            }
        }


        /// <summary>
        /// Returns the English ordinal suffix for a rank string. Examples: "1" gives "st", "22"
        /// gives "nd", "111" gives "th", and any tied rank containing "=" gives "". Number must not
        /// be null.
        /// </summary>
        public string ReturnAbbreviation(string Number)
        {
            // Check for =
            if (Number.Contains("=")) // What a HACK
                return "";

            // The teens are checked before the last digit, so "11", "12" and "13" get "th" rather
            // than "st", "nd" and "rd".
            if (Number.EndsWith("11") || Number.EndsWith("12") || Number.EndsWith("13")) // 11th, 12th, 13th
                return "th";

            if (Number.EndsWith("1")) // 1st
                return "st";

            if (Number.EndsWith("2")) // 2nd
                return "nd";

            if (Number.EndsWith("3")) // 3rd
                return "rd";

            else
                return "th";
        }


        /// <summary>
        /// Fetches the site table once, then reuses it. Site rows are never filtered, so their
        /// ranks stay valid and are not recomputed on reuse.
        /// </summary>
        void CallSitePoints()
        {
            if (l_SitePoints.Count == 0)
                dataManager.DataAccess.CallProcedure(dataManager.SessionId, "Get_Generic_League_Point_Table", new List<Param>()
                {
                    new Param("MultiId", dataManager.MultiUser.MultiId),
                    new Param("Generic_Configuration_Table_Id", 50),
                    new Param("Parent_Id", null)
                }, ar =>
                {
                    l_SitePoints = dataManager.DataAccess.GetList<PointsTotal>(ar, true, null);
                    l_SitePoints = l_SitePoints.OrderByDescending(o => o.Total_Points).ToList();

                    int i = 0, lastValue = int.MinValue;
                    foreach (var points in l_SitePoints)
                    {
                        // Parent_Id on a site row holds a SiteId here. If dataManager.l_Sites has
                        // not loaded yet, no match is found and Site_Name is left unset.
                        var site = dataManager.l_Sites.FirstOrDefault(f => f.SiteId.HasValue && f.SiteId == points.Parent_Id);

                        if (site != null)
                            points.Site_Name = site.SiteName;

                        if (points.Total_Points != lastValue)
                        {
                            i++;

                            // Uses the same tie-aware competition ranking as the user board. For
                            // example, 500, 500, 300 gives "1=", "1=", "3".
                            if (l_SitePoints.Count(c => c.Total_Points == points.Total_Points) > 1)
                                points.RankOrder = i.ToString() + "=";
                            else
                                points.RankOrder = i.ToString();
                        }
                        else
                        {
                            if (l_SitePoints.Count(c => c.Total_Points == points.Total_Points) > 1)
                                points.RankOrder = (l_SitePoints.FindIndex(c => c.Total_Points == points.Total_Points) + 1).ToString() + "=";
                            else
                                points.RankOrder = i.ToString();

                            i++;
                        }

                        lastValue = points.Total_Points;
                    }

                    // Runs inside the fetch callback. ReFormatSiteLeaderBoard therefore moves its
                    // UI work onto the main thread itself.
                    ReFormatSiteLeaderBoard();
                });
            else
                ReFormatSiteLeaderBoard();
        }

        /// <summary>
        /// Changes the header for the site view: the name label is removed and points move to index
        /// 5. The user layout is restored by ReFormatUserLeaderBoard.
        /// </summary>
        void ReFormatSiteLeaderBoard()
        {
            Device.BeginInvokeOnMainThread(() =>
            {
                g_header.Children.Remove(lbl_HeaderName);
                g_header.Children.Add(lbl_HeaderSite, 3, 0);
                g_header.Children.Add(lbl_HeaderPts, 5, 0);

                lv_Leaderboard.ItemTemplate = new DataTemplate(typeof(PointLeadersSiteView));

                lv_Leaderboard.ItemsSource = new ObservableCollection<PointsTotal>(l_SitePoints).ToList();

                ai_Loading.IsVisible = false;
                ai_Loading.IsRunning = false;
            });
        }

        /// <summary>
        /// Chooses the board from the selected item's text. The third entry, "Leaderboard at …",
        /// matches neither case and goes to the default branch, which shows the own-site user
        /// board.
        /// </summary>
        private void P_Leaderboard_Selection_SelectedIndexChanged(object sender, EventArgs e)
        {
            var check = p_Leaderboard_Selection.Items[p_Leaderboard_Selection.SelectedIndex];

            // The spinner is shown before the work is routed, because cached paths hide it again
            // almost at once.
            ai_Loading.IsVisible = true;
            ai_Loading.IsRunning = true;

            switch (check)
            {
                case "Global Leaderboard":
                    CallUserPoints();
                    break;

                case "Site Leaderboard":
                    CallSitePoints();
                    break;

                default:
                    CallUserPoints(true);
                    break;
            }
        }

        private void Lv_Leaderboard_ItemTapped(object sender, ItemTappedEventArgs e)
        {
            
        }

        /// <summary>
        /// Same steps as the constructor's GetSites callback: it stores the site list and adds the
        /// own-site picker entry on the main thread.
        /// </summary>
        private void hrl(IAsyncResult ar)
        {
            dataManager.l_Sites = dataManager.DataAccess.GetList<Site_View>(ar, true, null);

            Device.BeginInvokeOnMainThread(() =>
            {
                AddSiteOption();
            });
        }
    }
}
