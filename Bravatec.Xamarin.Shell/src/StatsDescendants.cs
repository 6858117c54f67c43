/*
 * Shows descendants statistics for one user: a header with the user's name and position, a
 * four-way status key that also selects the sort, a search box, and a list of people, each with a
 * four-part bar. LoadDescStats resets the state and requests the first page from the server.
 * MobileHierarchyStatsQueryCompleted appends each returned page to l_RawData and calls
 * DrawDescStats, which filters and orders l_RawData into row items and posts the UI update to the
 * main thread. Further pages are requested when the last received row comes into view, from
 * ItemAppearing or from Sv_List_Scrolled. Android draws rows by hand into a StackLayout inside a
 * ScrollView, while other platforms bind a ListView; both paths share the paging flags
 * b_QueryRunning, b_MoreDataToLoad and b_MoreThanOnePageOfData.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using Xamarin.Forms;
using Bravatec.Xamarin.Forms;
using Bravatec.Xamarin.Forms.Fall15;
using Bravatec.Xamarin.Forms.Menu;
using Bravatec.Xamarin.Forms.Map;

namespace Bravatec.Xamarin.Shell
{
    /// <summary>
    /// The page is built once in the constructor. Data arrives only after LoadDescStats or
    /// LoadLoggedInUserStats is called, and until then the loading indicator shows over row 3.
    /// </summary>
    public class StatsDescendants : MenuContainerPage
    {
        /// <summary>
        /// Shared app services used throughout: colour options, the session id, data access and
        /// activity logging.
        /// </summary>
        private DataManager DataManager;

        /// <summary>
        /// Holds the page that created this one. Row taps act only when it is a Stats or a
        /// StatsSites, and the nav buttons are added only for a Stats; any other type leaves taps
        /// with no effect.
        /// </summary>
        private Object p_ParentPage;
        private ActivityIndicator ai_Loading;
        private int i_CurrentMultiUserId;
        private Label lbl_Name;
        private Label lbl_Position;
        private Label lbl_NoStatsMsg;
        private BoxView colourKey_Box1;
        private BoxView colourKey_Box2;
        private BoxView colourKey_Box3;
        private BoxView colourKey_Box4;
        private Entry e_Search;
        private ListView lv_List;
        /// <summary>
        /// Current sort and filter mode. DrawDescStats and the key tap handlers set it, and every
        /// query sends it as SortMode, so a reload keeps the selected order.
        /// </summary>
        private DrawMode dm_Current;

        private int i_CurrentPageIndex;
        /// <summary>
        /// Rows per server page: 100 on Android and 500 elsewhere. Page n (counting from 0) asks
        /// for rows n*size+1 to n*size+size, so Android page 2 is rows 201 to 300.
        /// </summary>
        private int i_PageSize = Device.OS == TargetPlatform.Android ? 100 : 500;
        /// <summary>
        /// True when the first unfiltered response for the current user came back full. It decides
        /// whether search filters locally (false) or reloads from the server (true).
        /// </summary>
        private bool b_MoreThanOnePageOfData;
        /// <summary>
        /// True while the last page returned was full, meaning the server may hold more rows. A
        /// short page, for example 37 rows when the page size is 100, ends paging.
        /// </summary>
        private bool b_MoreDataToLoad;
        /// <summary>
        /// Set while a query is outstanding. Key taps and the search unfocus reload are ignored
        /// while it is set, and the completion callback's finally block clears it.
        /// </summary>
        private bool b_QueryRunning;
        /// <summary>
        /// Raised while LoadDescStats blanks the search text, so the TextChanged handler does not
        /// redraw in the middle of a load.
        /// </summary>
        private bool b_ClearingSearch;
        /// <summary>
        /// When set, the next completed query records into b_MoreThanOnePageOfData whether its page
        /// was full. LoadDescStats sets it only when it clears the search, so filtered or re-sorted
        /// reloads leave that flag as the first load set it.
        /// </summary>
        bool b_FirstLoadForUser = true;
        /// <summary>
        /// Every row received for the current user, page after page, in arrival order. It is
        /// cleared when a new load starts, and DrawDescStats always works from the whole list.
        /// </summary>
        List<MIRIVOMobileHierarchyStatsQueryResult> l_RawData = new List<MIRIVOMobileHierarchyStatsQueryResult>();

        /// <summary>
        /// Each read flips the stored colour between the two option colours and returns the new
        /// one, so reading this property changes state. Callers reset c_AlternatingRowColour to the
        /// second colour first, so the first row gets the first colour, the second row the second,
        /// and so on.
        /// </summary>
        Color AlternatingRowColour                                                   // Get the next colour in the alternating cycle
        {
            get
            {
                if (c_AlternatingRowColour == DataManager.Options.AlternatingRowBackground1)
                {
                    c_AlternatingRowColour = DataManager.Options.AlternatingRowBackground2;
                }
                else
                {
                    c_AlternatingRowColour = DataManager.Options.AlternatingRowBackground1;
                }

                return c_AlternatingRowColour;
            }
        }

        StackLayout sl_ItemsList;
        ScrollView sv_List;
        Color c_AlternatingRowColour;

        /// <summary>
        /// Key of the last Android draw, in the form "mode|search", for example "Passed|smi".
        /// DrawDescStats clears the drawn rows when the key changes, and LoadDescStats blanks it so
        /// the next draw always starts fresh.
        /// </summary>
        private String s_Mode = "";


        /// <summary>
        /// ParentPage decides what a row tap does. The header labels start with the name and
        /// position of DataManager.MultiUser; LoadDescStats later replaces them with the user whose
        /// descendants are shown.
        /// </summary>
        public StatsDescendants(DataManager dataManager, Object ParentPage)
            : base(false)
        {
            this.DataManager = dataManager;
            p_ParentPage = ParentPage;
                                                                                        // set up the header
            this.BackgroundColor = DataManager.Options.PageBackground;
            this.Padding = 0;
            this.Title = "Descendants Stats";

            if (DataManager.Options.ShowNavBarMenu)
            {
                NavigationPage.SetHasBackButton(this, false);
            }

            if (DataManager.Options.BackgroundImage != null)
            {
                BackgroundImage = DataManager.Options.BackgroundImage;
            }

            // Starts the stripe cycle so that the first AlternatingRowColour read yields the first
            // background.
            this.c_AlternatingRowColour = this.DataManager.Options.AlternatingRowBackground2;

            // Four rows: row 0 for the optional nav buttons, row 1 for the header and status key,
            // row 2 for the search box, and row 3, taking the remaining height, shared by the
            // list, the "No Stats" label and the loading indicator, which overlap.
            var g_Layout = new Grid { RowSpacing = 0, ColumnSpacing = 0 , Padding = 0, BackgroundColor = DataManager.Options.PageBackground };
            g_Layout.RowDefinitions.Add(new RowDefinition { Height = new GridLength(1, GridUnitType.Auto) });
            g_Layout.RowDefinitions.Add(new RowDefinition { Height = new GridLength(1, GridUnitType.Auto) });
            g_Layout.RowDefinitions.Add(new RowDefinition { Height = new GridLength(1, GridUnitType.Auto) });
            g_Layout.RowDefinitions.Add(new RowDefinition { Height = new GridLength(1, GridUnitType.Star) });

            // Nav buttons are added only for a Stats parent with a logged-in user.
            // ScrollNavButtonIntoView relies on them being child 0 when present.
            if (p_ParentPage is Stats && this.DataManager.MultiUser != null)
            {                                                                           // add a buttons if we're going to load individual user stats
                g_Layout.Children.Add(new StatsNavButtons(DataManager, (Stats)p_ParentPage, StatsPage.DescStats));
            }

            var sl_Header = new StackLayout
            {
                Orientation = StackOrientation.Vertical,
                VerticalOptions = LayoutOptions.End,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                Padding = new Thickness(15, 10, 15, 0)
            };

            this.lbl_Name = new Label
            {
                Text = this.DataManager.MultiUser.Firstname + " " + this.DataManager.MultiUser.Surname ,
                FontSize = 16,
                TextColor = DataManager.Options.DarkText,
                HorizontalOptions = LayoutOptions.Center,
                LineBreakMode = LineBreakMode.WordWrap,
                FontAttributes = FontAttributes.None
            };
            sl_Header.Children.Add(this.lbl_Name);

            this.lbl_Position = new Label
            {
                Text = !String.IsNullOrWhiteSpace(this.DataManager.MultiUser.Position)
                ? this.DataManager.MultiUser.Position
                : "",
                IsVisible = !String.IsNullOrWhiteSpace(this.DataManager.MultiUser.Position)
            ,
                FontSize = 14,
                TextColor = DataManager.Options.DarkText,
                HorizontalOptions = LayoutOptions.Center,
                LineBreakMode = LineBreakMode.WordWrap,
                FontAttributes = FontAttributes.Italic
            };
            sl_Header.Children.Add(this.lbl_Position);

            g_Layout.Children.Add(sl_Header, 0, 1);                                     // add header to the layout




                                                                                        // Colour Key Row

            var g_ColourKey = new Grid { Padding = 5, RowSpacing = 1, ColumnSpacing = 5, HorizontalOptions = LayoutOptions.FillAndExpand, VerticalOptions = LayoutOptions.Center };

            // Four equal columns, one per status, with the label above in row 0 and a 10-unit tall
            // colour box below in row 1.
            g_ColourKey.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
            g_ColourKey.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
            g_ColourKey.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
            g_ColourKey.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });

            g_ColourKey.RowDefinitions.Add(new RowDefinition { Height = new GridLength(1, GridUnitType.Star) });
            g_ColourKey.RowDefinitions.Add(new RowDefinition { Height = new GridLength(10, GridUnitType.Absolute) });


            var lbl_ColourKey1 = new Label
            {
                Text = "Passed",
                FontSize = 10,
                XAlign = TextAlignment.Center,
                HorizontalOptions = LayoutOptions.Center,
                VerticalOptions = LayoutOptions.End,
                TextColor = DataManager.Options.DarkText
            };

            var lbl_ColourKey2 = new Label
            {
                Text = "Failed",
                FontSize = 10,
                XAlign = TextAlignment.Center,
                HorizontalOptions = LayoutOptions.Center,
                VerticalOptions = LayoutOptions.End,
                TextColor = DataManager.Options.DarkText
            };
            var lbl_ColourKey3 = new Label
            {
                Text = "Incomplete",
                FontSize = 10,
                XAlign = TextAlignment.Center,
                HorizontalOptions = LayoutOptions.Center,
                VerticalOptions = LayoutOptions.End,
                TextColor = DataManager.Options.DarkText
            };
            var lbl_ColourKey4 = new Label
            {
                Text = "Not Started",
                FontSize = 10,
                XAlign = TextAlignment.Center,
                HorizontalOptions = LayoutOptions.Center,
                VerticalOptions = LayoutOptions.End,
                TextColor = DataManager.Options.DarkText
            };

            g_ColourKey.Children.Add(lbl_ColourKey1, 0, 0);
            g_ColourKey.Children.Add(lbl_ColourKey2, 1, 0);
            g_ColourKey.Children.Add(lbl_ColourKey3, 2, 0);
            g_ColourKey.Children.Add(lbl_ColourKey4, 3, 0);

            // Colour swatches for the four statuses, in the same column order as the labels.
            // UpdateModeBarsOpacity dims the unselected ones.
            this.colourKey_Box1 = new BoxView { BackgroundColor = Color.FromHex("5dd255") };
            this.colourKey_Box2 = new BoxView { BackgroundColor = Color.FromHex("ff0000") };
            this.colourKey_Box3 = new BoxView { BackgroundColor = Color.FromHex("ffc300") };
            this.colourKey_Box4 = new BoxView { BackgroundColor = Color.FromHex("808080") };

            g_ColourKey.Children.Add(colourKey_Box1, 0, 1);
            g_ColourKey.Children.Add(colourKey_Box2, 1, 1);
            g_ColourKey.Children.Add(colourKey_Box3, 2, 1);
            g_ColourKey.Children.Add(colourKey_Box4, 3, 1);

            // Invisible tap targets, one per column, so a tap on either the label or the swatch
            // selects that status.
            var b_ClickArea1 = new BoxView { BackgroundColor = Color.Transparent };
            var b_ClickArea2 = new BoxView { BackgroundColor = Color.Transparent };
            var b_ClickArea3 = new BoxView { BackgroundColor = Color.Transparent };
            var b_ClickArea4 = new BoxView { BackgroundColor = Color.Transparent };

            // Tapping the active status returns to Default; tapping another status selects it.
            // When every row is already in l_RawData, the list is redrawn locally and scrolled to
            // the top. Otherwise the mode is set and the data reloaded, so the server returns rows
            // in the new order from the first page. The search text is kept in both cases.
            b_ClickArea1.GestureRecognizers.Add(new TapGestureRecognizer
            {
                Command = new Command(x =>
                {
                    // Taps during a query are dropped, so a second load is not started while one
                    // is outstanding.
                    if (!b_QueryRunning)
                    {
                        if (dm_Current == DrawMode.Passed)
                        {
                            DataManager.RecordActivity((int)ActivityLogType.DescendantsStats, "Stats - Descendants Stats - Deselect Passed Sort");
                            if (!b_MoreDataToLoad)
                            {
                                DrawDescStats(DrawMode.Default, true);
                            }
                            else
                            {
                                // The mode is set before LoadDescStats because the query reads
                                // dm_Current as its SortMode.
                                dm_Current = DrawMode.Default;
                                UpdateModeBarsOpacity();
                                LoadDescStats(i_CurrentMultiUserId, lbl_Name.Text, lbl_Position.Text, false);                        // reload data to make sure we have all
                            }
                        }
                        else
                        {
                            DataManager.RecordActivity((int)ActivityLogType.DescendantsStats, "Stats - Descendants Stats - Select Passed Sort");
                            if (!b_MoreDataToLoad)
                            {
                                DrawDescStats(DrawMode.Passed, true);
                            }
                            else
                            {
                                dm_Current = DrawMode.Passed;
                                UpdateModeBarsOpacity();
                                LoadDescStats(i_CurrentMultiUserId, lbl_Name.Text, lbl_Position.Text, false);                        // reload data to make sure we have all
                            }
                        }
                    }
                })
            });

            // Same toggle as the Passed area, for Failed.
            b_ClickArea2.GestureRecognizers.Add(new TapGestureRecognizer
            {
                Command = new Command(x =>
                {
                    if (!b_QueryRunning)
                    {
                        if (dm_Current == DrawMode.Failed)
                        {
                            DataManager.RecordActivity((int)ActivityLogType.DescendantsStats, "Stats - Descendants Stats - Deselect Failed Sort");
                            if (!b_MoreDataToLoad)
                            {
                                DrawDescStats(DrawMode.Default, true);
                            }
                            else
                            {
                                dm_Current = DrawMode.Default;
                                UpdateModeBarsOpacity();
                                LoadDescStats(i_CurrentMultiUserId, lbl_Name.Text, lbl_Position.Text, false);                        // reload data to make sure we have all
                            }
                        }
                        else
                        {
                            DataManager.RecordActivity((int)ActivityLogType.DescendantsStats, "Stats - Descendants Stats - Select Failed Sort");
                            if (!b_MoreDataToLoad)
                            {
                                DrawDescStats(DrawMode.Failed, true);
                            }
                            else
                            {
                                dm_Current = DrawMode.Failed;
                                UpdateModeBarsOpacity();
                                LoadDescStats(i_CurrentMultiUserId, lbl_Name.Text, lbl_Position.Text, false);                        // reload data to make sure we have all
                            }
                        }
                    }
                })
            });

            // Same toggle as the Passed area, for Incomplete.
            b_ClickArea3.GestureRecognizers.Add(new TapGestureRecognizer
            {
                Command = new Command(x =>
                {
                    if (!b_QueryRunning)
                    {
                        if (dm_Current == DrawMode.Incomplete)
                        {
                            DataManager.RecordActivity((int)ActivityLogType.DescendantsStats, "Stats - Descendants Stats - Deselect Incomplete Sort");
                            if (!b_MoreDataToLoad)
                            {
                                DrawDescStats(DrawMode.Default, true);
                            }
                            else
                            {
                                dm_Current = DrawMode.Default;
                                UpdateModeBarsOpacity();
                                LoadDescStats(i_CurrentMultiUserId, lbl_Name.Text, lbl_Position.Text, false);                        // reload data to make sure we have all
                            }
                        }
                        else
                        {
                            DataManager.RecordActivity((int)ActivityLogType.DescendantsStats, "Stats - Descendants Stats - Select Incomplete Sort");
                            if (!b_MoreDataToLoad)
                            {
                                DrawDescStats(DrawMode.Incomplete, true);
                            }
                            else
                            {
                                dm_Current = DrawMode.Incomplete;
                                UpdateModeBarsOpacity();
                                LoadDescStats(i_CurrentMultiUserId, lbl_Name.Text, lbl_Position.Text, false);                        // reload data to make sure we have all
                            }
                        }
                    }
                })
            });

            // Same toggle as the Passed area, for NotStarted.
            b_ClickArea4.GestureRecognizers.Add(new TapGestureRecognizer
            {
                Command = new Command(x =>
                {
                    if (!b_QueryRunning)
                    {
                        if (dm_Current == DrawMode.NotStarted)
                        {
                            DataManager.RecordActivity((int)ActivityLogType.DescendantsStats, "Stats - Descendants Stats - Deselect Not Started Sort");
                            if (!b_MoreDataToLoad)
                            {
                                DrawDescStats(DrawMode.Default, true);
                            }
                            else
                            {
                                dm_Current = DrawMode.Default;
                                UpdateModeBarsOpacity();
                                LoadDescStats(i_CurrentMultiUserId, lbl_Name.Text, lbl_Position.Text, false);                        // reload data to make sure we have all
                            }
                        }
                        else
                        {
                            DataManager.RecordActivity((int)ActivityLogType.DescendantsStats, "Stats - Descendants Stats - Select Not Started Sort");
                            if (!b_MoreDataToLoad)
                            {
                                DrawDescStats(DrawMode.NotStarted, true);
                            }
                            else
                            {
                                dm_Current = DrawMode.NotStarted;
                                UpdateModeBarsOpacity();
                                LoadDescStats(i_CurrentMultiUserId, lbl_Name.Text, lbl_Position.Text, false);                        // reload data to make sure we have all
                            }
                        }
                    }
                })
            });

            Grid.SetColumn(b_ClickArea1, 0);
            Grid.SetColumn(b_ClickArea2, 1);
            Grid.SetColumn(b_ClickArea3, 2);
            Grid.SetColumn(b_ClickArea4, 3);
            // Spanning both rows makes each tap target cover both its label and its swatch.
            Grid.SetRowSpan(b_ClickArea1, 2);
            Grid.SetRowSpan(b_ClickArea2, 2);
            Grid.SetRowSpan(b_ClickArea3, 2);
            Grid.SetRowSpan(b_ClickArea4, 2);

            // Added after the labels and swatches, so they sit on top and receive the taps.
            g_ColourKey.Children.Add(b_ClickArea1);
            g_ColourKey.Children.Add(b_ClickArea2);
            g_ColourKey.Children.Add(b_ClickArea3);
            g_ColourKey.Children.Add(b_ClickArea4);

            // The key sits inside the header stack, below the name and position.
            sl_Header.Children.Add(g_ColourKey);
                                                                                        // Search box
            this.e_Search = new Entry
            {
                BackgroundColor = DataManager.Options.SearchBar,
                TextColor = DataManager.Options.DarkText,
                Placeholder = "Search",
                VerticalOptions = LayoutOptions.Center,
                Keyboard = Keyboard.Create(KeyboardFlags.None)
            };

            // Live filtering happens only when the whole data set arrived in one page; with more
            // pages, the search waits for Unfocused. b_ClearingSearch skips the change made by
            // LoadDescStats itself.
            e_Search.TextChanged += (sender, e) =>
            {
                if (!b_ClearingSearch && !b_MoreThanOnePageOfData)
                {
                    DataManager.RecordActivity((int)ActivityLogType.DescendantsStatsSearch, "Stats - Descendants Stats - Search Text Changed - " + e_Search.Text);
                    DrawDescStats(dm_Current, false);
                }
            };

            // Leaving the search box commits the search. With several pages, the data is reloaded
            // with the text as InFilter and the current mode kept; otherwise the local rows are
            // redrawn.
            e_Search.Unfocused += (sender, e) =>
            {
                DataManager.RecordActivity((int)ActivityLogType.DescendantsStatsSearch, "Stats - Descendants Stats - Search Text Changed - " + e_Search.Text);
                // If a query is still running on multi-page data, this falls through to a local
                // redraw of the rows that have already arrived.
                if (b_MoreThanOnePageOfData && !b_QueryRunning)
                {
                    LoadDescStats(i_CurrentMultiUserId, lbl_Name.Text, lbl_Position.Text, false);                        // reload data to make sure we have all
                }
                else
                {
                    DrawDescStats(dm_Current, false);
                }
            };

            var f_Search = new Frame  { BackgroundColor = DataManager.Options.SearchBackground, HasShadow = false, Padding = new Thickness(10, 5) };
            f_Search.Content = e_Search;

            g_Layout.Children.Add(f_Search, 0, 2);


                                                                                        // stats list view
            this.lv_List = new ListView
            {
                BackgroundColor = DataManager.Options.PageBackground,
                RowHeight = 50,
                SeparatorVisibility = SeparatorVisibility.None
            };

            // Android gets a hand-built ScrollView of Grid rows, and other platforms use lv_List
            // with a templated cell. lv_List is created on every platform, and other methods set
            // its properties either way.
            if (Device.OS == TargetPlatform.Android)
            {
                this.sv_List = new ScrollView();
                this.sl_ItemsList = new StackLayout { BackgroundColor = DataManager.Options.PageBackground };
                sv_List.Content = sl_ItemsList;

                // On Android, scrolling is what triggers paging.
                sv_List.Scrolled += Sv_List_Scrolled;
                g_Layout.Children.Add(sv_List, 0, 3);
            }
            else
            {
                // Rows are ListViewDescStats cells bound to the DescStatsListViewItem objects
                // built by DrawDescStats.
                lv_List.ItemTemplate = new DataTemplate(typeof(ListViewDescStats));
                lv_List.ItemTapped += ItemClicked;
                // ListView paging: when the row matching the last received record appears and the
                // last page was full, the next page is requested with the same mode and filter.
                lv_List.ItemAppearing += (sender, e) =>
                {
                    var i_Obj = e.Item as MIRIVOMobileHierarchyStatsQueryResult;

                    if (l_RawData.Count > 0 && i_Obj.MultiUserId == l_RawData.Last().MultiUserId && b_MoreDataToLoad)
        {
                        // The index is advanced first so that RowFrom and RowTo point at the new
                        // page. With 500 rows per page, moving to index 1 asks for rows 501 to
                        // 1000.
                        i_CurrentPageIndex += 1;                                        // Load more data

                        // Shows the busy state and disables search until the draw that follows
                        // this page finishes.
                        ai_Loading.IsVisible = true;
                        ai_Loading.IsRunning = true;
                        b_QueryRunning = true;
                        e_Search.IsEnabled = false;
                        lv_List.Opacity = 0.5;

                        // The response goes to MobileHierarchyStatsQueryCompleted, which appends
                        // to l_RawData rather than replacing it.
                        DataManager.DataAccess.CallMIRIVO(DataManager.SessionId,
                            "dynamicmobilehierarchystatsquery",
                            new List<Param> { new Param("MultiUserId", i_CurrentMultiUserId),
                                              new Param("SortMode", dm_Current == DrawMode.Default ? "" : dm_Current.ToString().ToLower()),
                                              new Param("InFilter", e_Search.Text != null ? e_Search.Text.ToLower() : ""),
                                              new Param("RowFrom", (i_CurrentPageIndex * i_PageSize) + 1),
                                              new Param("RowTo", (i_CurrentPageIndex * i_PageSize) + i_PageSize)
                            },
                            MobileHierarchyStatsQueryCompleted);
                    }
                };

                g_Layout.Children.Add(lv_List, 0, 3);
            }

            // Shown in row 3 by DrawDescStats when a draw yields no rows.
            lbl_NoStatsMsg = new Label
            {
                Text = "No Stats",
                IsVisible = false,
                FontSize = 16,
                TextColor = DataManager.Options.DarkText,
                HorizontalOptions = LayoutOptions.Center,
                VerticalOptions = LayoutOptions.Center
            };
            g_Layout.Children.Add(lbl_NoStatsMsg, 0, 3);


            // Starts visible and running, so the page shows loading until the first draw.
            ai_Loading = new ActivityIndicator { IsVisible = true, IsRunning = true,  WidthRequest = 30, HeightRequest = 30, HorizontalOptions = LayoutOptions.Center , VerticalOptions = LayoutOptions.Center };
            g_Layout.Children.Add(ai_Loading, 0, 3);

            Content = g_Layout;
        }

        /// <summary>
        /// Android paging: when the view has scrolled to near the bottom of the drawn rows and the
        /// last drawn row is the last record received, the next page is requested.
        /// </summary>
        private void Sv_List_Scrolled(object sender, ScrolledEventArgs e)
        {
            // The threshold comes from the number of drawn rows at 45 units each; with 100 rows it
            // is 4499.
            int i_Offset = sl_ItemsList.Children.Count * 45 - 1;

            if (sv_List.ScrollY >= i_Offset)
            {
                int i_SelectedItem = 0;

                if (sl_ItemsList.Children.Count > 0)
                {
                    // Each row Grid stores its MultiUserId in ClassId, so this reads back the last
                    // drawn person.
                    i_SelectedItem = Int32.Parse(sl_ItemsList.Children.Last().ClassId);
                }

                // Requires the last drawn row to match the newest record; under a sort or search
                // the last drawn row can be someone else, and then no page is fetched. The
                // running-indicator check stops a second request while one is loading.
                if (l_RawData.Count > 0 && i_SelectedItem == l_RawData.Last().MultiUserId && b_MoreDataToLoad && !ai_Loading.IsRunning)
                {
                    // Same page arithmetic and request as the ListView path.
                    i_CurrentPageIndex += 1;                                            // Load more data

                    ai_Loading.IsVisible = true;
                    ai_Loading.IsRunning = true;
                    b_QueryRunning = true;
                    e_Search.IsEnabled = false;
                    lv_List.Opacity = 0.5;

                    DataManager.DataAccess.CallMIRIVO(DataManager.SessionId,
                        "dynamicmobilehierarchystatsquery",
                        new List<Param> { new Param("MultiUserId", i_CurrentMultiUserId),
                                              new Param("SortMode", dm_Current == DrawMode.Default ? "" : dm_Current.ToString().ToLower()),
                                              new Param("InFilter", e_Search.Text != null ? e_Search.Text.ToLower() : ""),
                                              new Param("RowFrom", (i_CurrentPageIndex * i_PageSize) + 1),
                                              new Param("RowTo", (i_CurrentPageIndex * i_PageSize) + i_PageSize)
                        },
                        MobileHierarchyStatsQueryCompleted);
                }
            }
        }

        //
        // External API

        internal void LoadLoggedInUserStats()           // Load stats for the logged in user
        {
            // Only the first call loads anything. Once any user's stats are loaded, the id is
            // non-zero and this call does nothing.
            if (i_CurrentMultiUserId == 0 )
            {

                var i_MultiUserId = DataManager.MultiUser != null ? DataManager.MultiUser.MultiUserId : 0;
                var s_Name = DataManager.MultiUser.Firstname + " " + DataManager.MultiUser.Surname;
                var s_Position = !String.IsNullOrWhiteSpace(DataManager.MultiUser.Position)
                    ? DataManager.MultiUser.Position
                    : "";

                // Uses the default ClearSearch, so the search is blanked and the first-page check
                // runs again.
                LoadDescStats(i_MultiUserId, s_Name, s_Position);
            }
        }

        /// <summary>
        /// Starts a fresh load for one user: resets the stripes, hides the list, shows loading,
        /// optionally clears the search, and for a positive id resets paging and requests page 0.
        /// Key taps and search pass ClearSearch false to reload the same user with the current mode
        /// and filter. For an id of 0 or less, no query is made and the loading indicator stays
        /// shown.
        /// </summary>
        internal void LoadDescStats(int MultiUserId, String Name, string Position, bool ClearSearch = true)
        {
            c_AlternatingRowColour = this.DataManager.Options.AlternatingRowBackground2;                    // Reset to starting colour so list always starts on 1st colour

                                                                                        // Do display changes
            this.i_CurrentMultiUserId = MultiUserId;
                                                                                        // clear list & show loading
            lv_List.ItemsSource = null;
            // Blanks the Android draw key so the next draw clears the old rows.
            s_Mode = "";
            lv_List.IsVisible = false;
            ai_Loading.IsVisible = true;
            ai_Loading.IsRunning = true;
            lbl_NoStatsMsg.IsVisible = false;

            // ClearSearch marks the next response as the first load, so b_MoreThanOnePageOfData is
            // recomputed for this user.
            if (ClearSearch)
            {
                b_FirstLoadForUser = true;          // Setting this allows us to store off the number of records returned
                // Guards the TextChanged handler while the text is blanked.
                b_ClearingSearch = true;
                e_Search.Text = "";
                b_ClearingSearch = false;
            }

            if (MultiUserId > 0)
            {
                lbl_Name.Text = Name;

                if (!String.IsNullOrWhiteSpace(Position))
                {
                    lbl_Position.Text = Position;
                    lbl_Position.IsVisible = true;
                }
                else
                {
                    lbl_Position.Text = "";
                    lbl_Position.IsVisible = false;
                }

                // Paging starts over at page 0 with an empty list, assuming more data exists; the
                // completion callback corrects b_MoreDataToLoad.
                i_CurrentPageIndex = 0;
                b_MoreDataToLoad = true;
                l_RawData.Clear();

                // Set before the call, so taps and search are blocked until the callback's finally
                // block clears the flag.
                b_QueryRunning = true;
                e_Search.IsEnabled = false;

                // First page: rows 1 to i_PageSize, filtered by the lower-cased search text and
                // ordered by the current mode. SortMode is empty for Default and the lower-case
                // mode name otherwise, for example "notstarted".
                DataManager.DataAccess.CallMIRIVO(DataManager.SessionId,
                    "dynamicmobilehierarchystatsquery",
                    new List<Param> {
                        new Param("MultiUserId", i_CurrentMultiUserId),
                        new Param("SortMode", dm_Current == DrawMode.Default ? "" : dm_Current.ToString().ToLower()),
                        new Param("InFilter", e_Search.Text != null ? e_Search.Text.ToLower() : ""),
                        new Param("RowFrom", (i_CurrentPageIndex * i_PageSize) + 1),
                        new Param("RowTo", (i_CurrentPageIndex * i_PageSize) + i_PageSize)
                    },                                
                    MobileHierarchyStatsQueryCompleted);
            }
        }

        /// <summary>
        /// Completion callback for every query, both first loads and later pages. UI changes made
        /// from here go through BeginInvokeOnMainThread, both in this method and in DrawDescStats.
        /// </summary>
        private void MobileHierarchyStatsQueryCompleted(IAsyncResult result)
        {
            try
            {
                var l_Data = DataManager.DataAccess.GetList<MIRIVOMobileHierarchyStatsQueryResult>(result, true, null);   // Get the returned result

                // A null result counts as an empty page. That ends paging and can lead to "No
                // Stats" being shown.
                if (l_Data == null)
                {
                    l_Data = new List<MIRIVOMobileHierarchyStatsQueryResult>();
                }

                // Pages accumulate here; only LoadDescStats clears l_RawData.
                l_RawData.AddRange(l_Data);                                            // add the new items

                // A full page means more rows may follow. For example, 100 of 100 on Android keeps
                // paging on, while 99 turns it off.
                b_MoreDataToLoad = l_Data.Count == i_PageSize;

                // Only the first response after a search-clearing load sets
                // b_MoreThanOnePageOfData.
                if (b_FirstLoadForUser)
                {
                    b_FirstLoadForUser = false;
                    b_MoreThanOnePageOfData = l_Data.Count == i_PageSize;
                }

                // Redraws the whole list from l_RawData, not just the new page.
                DrawDescStats(dm_Current, false);                                            // draw the list
            }
            catch (Exception ex)
            {
                // On failure the busy state is undone so the user can search and tap again. Rows
                // already in l_RawData remain.
                DataManager.GenericFaultHandling(ex);
                Device.BeginInvokeOnMainThread(() =>
                {
                    ai_Loading.IsVisible = false;
                    ai_Loading.IsRunning = false;
                    lv_List.Opacity = 1;
                    e_Search.IsEnabled = true;
                });
            }
            finally
            {
                // Runs on both success and failure. The flag is cleared here while the UI work
                // posted by DrawDescStats may still be queued on the main thread.
                b_QueryRunning = false;
            }
        }

        /// <summary>
        /// Turns one record into a row item. Reading AlternatingRowColour advances the stripe, so
        /// row colours follow the order of calls; DrawDescStats resets the cycle before building
        /// each list.
        /// </summary>
        private DescStatsListViewItem GetDescStatsListViewItem(MIRIVOMobileHierarchyStatsQueryResult RawData, DrawMode CurrentMode)
        {
            var cmp_Item = new DescStatsListViewItem {
                TextColour = this.DataManager.Options.DarkText,
                BackgroundColour = AlternatingRowColour,
                MultiUserId = RawData.MultiUserId,
                Firstname = RawData.Firstname,
                Surname = RawData.Surname,
                Position = RawData.Position,
                TotalCourses = RawData.TotalCourses,
                CompletePercentage = RawData.CompletePercentage,
                FailPercentage = RawData.FailPercentage,
                PartCompletePercentage = RawData.PartCompletePercentage,
                NotStartedPercentage = RawData.NotStartedPercentage,
                Mode = CurrentMode
            };

            // Divider colour override for one branding name only; all other brandings keep the
            // item's own divider colour.
            if (DataManager.Options.BrandingName == "Loungers")                     // Custom colour
            {
                cmp_Item.DividerColour = DataManager.Options.DarkGrey;
            }
            
            return cmp_Item;
        }

        /// <summary>
        /// Shows the selected status swatch at full opacity and dims the others to 0.2. Default
        /// shows all four at full opacity.
        /// </summary>
        private void UpdateModeBarsOpacity()
        {
            switch (dm_Current)
            {
                // Any mode not listed leaves the swatches unchanged.
                default:
                    return;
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
        /// Sort and filter modes. The member name, lower-cased, is sent to the server as SortMode
        /// (Default sends an empty string), and the Android draw key is built from it, so renaming
        /// a member changes both the query and the key.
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
        /// Rebuilds the visible list from all of l_RawData for Mode and the search text, then posts
        /// the UI update. It also stores Mode as dm_Current and refreshes the swatches, so calling
        /// it is how a mode change takes effect locally. ScrollToTop scrolls the ListView to the
        /// first row after a mode switch.
        /// </summary>
        private void DrawDescStats(DrawMode Mode, bool ScrollToTop = false)
        {
            ObservableCollection<DescStatsListViewItem> l_ItemsToDraw = new ObservableCollection<DescStatsListViewItem>();
            // Restarts the stripes so the first row gets the first background colour on every
            // draw.
            c_AlternatingRowColour = this.DataManager.Options.AlternatingRowBackground2;


            // Search is case-insensitive because both the search text and the compared fields are
            // lower-cased. A null entry text counts as no search.
            string s_SearchText = e_Search.Text != null ? e_Search.Text.ToLower() : "";
            // Storing the mode here keeps later paging queries, search redraws and the Android
            // draw key on the same mode.
            dm_Current = Mode;
            UpdateModeBarsOpacity();
             
            switch (Mode)
            {
                case DrawMode.Default:
                    
                    // Default mode without a search pins the viewed user's own record first and
                    // lists everyone else by surname. With a search there is no pinning, and the
                    // user's own record appears only if it matches.
                    if (s_SearchText == "")
                    {
                        // The record whose id matches the user being viewed, if the server
                        // returned it.
                        var o = l_RawData.FirstOrDefault(f => f.MultiUserId == i_CurrentMultiUserId);                   // Draw own control
                        if (o != null)
                        {
                            l_ItemsToDraw.Add(GetDescStatsListViewItem(o, Mode));
                        }
                                                                                        // and then all the records
                        foreach (MIRIVOMobileHierarchyStatsQueryResult i in from w in l_RawData where !(w.MultiUserId == i_CurrentMultiUserId) orderby w.Surname select w)
                        {
                            l_ItemsToDraw.Add(GetDescStatsListViewItem(i, Mode));
                        }
                    }
                    else
                    {                                                                   // Search - checking names and position
                        // Matching is a lower-case substring test over "first surname position". A
                        // null name throws here.
                        foreach (MIRIVOMobileHierarchyStatsQueryResult i in from w in l_RawData where (w.Firstname.ToLower() + " " + w.Surname.ToLower() + " " + (w.Position ?? "").ToLower()).Contains(s_SearchText) orderby w.Surname select w)
                        {
                            l_ItemsToDraw.Add(GetDescStatsListViewItem(i, Mode));
                        }
                    }
                    break;

                // Status modes filter by the search text (an empty search matches everyone, since
                // every string contains "") and sort by the chosen percentage, highest first, then
                // by the other percentages and finally by surname.
                case DrawMode.Passed:

                    // For example, if two people are both 80% complete, the one with 10% failed
                    // comes before the one with 5%; if all three percentages are equal, surname
                    // decides the order.
                    foreach (MIRIVOMobileHierarchyStatsQueryResult i in (from w in l_RawData
                                                                       where (w.Firstname.ToLower() + " " + w.Surname.ToLower() + " " + (w.Position ?? "").ToLower()).Contains(s_SearchText)
                                                                       orderby w.CompletePercentage descending, w.FailPercentage descending, w.PartCompletePercentage descending, w.Surname select w))
                    {
                        l_ItemsToDraw.Add(GetDescStatsListViewItem(i, Mode));
                    }
                    break;

                // Orders by failed first, then part complete, then complete, then surname.
                case DrawMode.Failed:

                    foreach (MIRIVOMobileHierarchyStatsQueryResult i in (from w in l_RawData
                                                                       where (w.Firstname.ToLower() + " " + w.Surname.ToLower() + " " + (w.Position ?? "").ToLower()).Contains(s_SearchText)
                                                                       orderby w.FailPercentage descending, w.PartCompletePercentage descending, w.CompletePercentage descending, w.Surname select w))
                    {
                        l_ItemsToDraw.Add(GetDescStatsListViewItem(i, Mode));
                    }
                    break;

                // Orders by part complete first, then complete, then failed, then surname.
                case DrawMode.Incomplete:

                    foreach (MIRIVOMobileHierarchyStatsQueryResult i in (from w in l_RawData
                                                                       where (w.Firstname.ToLower() + " " + w.Surname.ToLower() + " " + (w.Position ?? "").ToLower()).Contains(s_SearchText)
                                                                       orderby w.PartCompletePercentage descending, w.CompletePercentage descending, w.FailPercentage descending, w.Surname select w))
                    {
                        l_ItemsToDraw.Add(GetDescStatsListViewItem(i, Mode));
                    }
                    break;

                case DrawMode.NotStarted:

                    // Orders by not started first, then complete, then failed, then surname.
                    foreach (var i in (from w in l_RawData
                                       where (w.Firstname.ToLower() + " " + w.Surname.ToLower() + " " + (w.Position ?? "").ToLower()).Contains(s_SearchText)
                                       orderby w.NotStartedPercentage descending, w.CompletePercentage descending, w.FailPercentage descending, w.Surname select w))
            {
                        l_ItemsToDraw.Add(GetDescStatsListViewItem(i, Mode));
                    }
                    break;
            }


            // All control changes happen on the main thread; l_ItemsToDraw is captured here and
            // read there.
            Device.BeginInvokeOnMainThread(() =>
            {
                if (Device.OS == TargetPlatform.Android)
                {
                    try
                    {
                        // Android rows are kept between draws and cleared when the mode or search
                        // text changes, or a new load starts. A new page in the same mode then
                        // appends only rows whose ClassId is not already present.
                        if (s_Mode != dm_Current.ToString() + "|" + s_SearchText)
                        {
                            sl_ItemsList.Children.Clear();
                        }
                        // The key is recorded after the check, so the next draw with the same mode
                        // and text appends instead of clearing.
                        s_Mode = dm_Current.ToString() + "|" + s_SearchText;

                        // One recognizer per draw, shared by the rows added in this draw. Its
                        // Tapped handler is attached after the loop and looks people up in this
                        // draw's l_ItemsToDraw.
                        var cell_Tap = new TapGestureRecognizer();

                        // Rows are appended in l_ItemsToDraw order, so when a new page arrives in
                        // the same mode, the new people are added below the rows already drawn.
                        foreach (DescStatsListViewItem item in l_ItemsToDraw)
                        {
                            // Skips rows already drawn, so paging and repeated redraws do not
                            // duplicate people.
                            if (sl_ItemsList.Children.Count(c => c.ClassId == item.MultiUserId.ToString()) == 0)
                            {
                                // ClassId carries the MultiUserId; the duplicate check, the scroll
                                // paging and the tap lookup all read it.
                                var g_Cell = new Grid
                                {
                                    ClassId = item.MultiUserId.ToString(),
                                    Padding = new Thickness(10, 0, 0, 0),
                                    HeightRequest = 50,
                                    RowSpacing = 0,
                                    ColumnSpacing = 10,
                                    BackgroundColor = item.BackgroundColour
                                };

                                // Two equal columns: name and position on the left, the status bar
                                // on the right.
                                g_Cell.ColumnDefinitions.Add(new ColumnDefinition());
                                g_Cell.ColumnDefinitions.Add(new ColumnDefinition());

                                var sl_TextStack = new StackLayout { Orientation = StackOrientation.Vertical, Spacing = 3, VerticalOptions = LayoutOptions.Center, HorizontalOptions = LayoutOptions.Start };

                                // This local label shadows the lbl_Name field, so the header label
                                // is not touched.
                                var lbl_Name = new Label { Text = item.NameText, TextColor = item.TextColour, FontSize = 14, VerticalOptions = LayoutOptions.Center };
                                sl_TextStack.Children.Add(lbl_Name);

                                var lbl_Position = new Label { Text = item.Position, TextColor = item.TextColour, FontSize = 11, FontAttributes = FontAttributes.Italic, VerticalOptions = LayoutOptions.Center };
                                sl_TextStack.Children.Add(lbl_Position);

                                g_Cell.Children.Add(sl_TextStack);

                                // Four-segment bar whose segment widths and colours come from the
                                // item's Col1 to Col4 properties.
                                var g_Mouse = new Grid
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
                                cd1.Width = item.Col1Width;
                                cd2.Width = item.Col2Width;
                                cd3.Width = item.Col3Width;
                                cd4.Width = item.Col4Width;

                                g_Mouse.ColumnDefinitions.Add(cd1);
                                g_Mouse.ColumnDefinitions.Add(cd2);
                                g_Mouse.ColumnDefinitions.Add(cd3);
                                g_Mouse.ColumnDefinitions.Add(cd4);

                                var b_Col1 = new BoxView { BackgroundColor = item.Col1Colour };
                                var b_Col2 = new BoxView { BackgroundColor = item.Col2Colour };
                                var b_Col3 = new BoxView { BackgroundColor = item.Col3Colour };
                                var b_Col4 = new BoxView { BackgroundColor = item.Col4Colour };

                                g_Mouse.Children.Add(b_Col1, 0, 0);
                                g_Mouse.Children.Add(b_Col2, 1, 0);
                                g_Mouse.Children.Add(b_Col3, 2, 0);
                                g_Mouse.Children.Add(b_Col4, 3, 0);

                                g_Cell.Children.Add(g_Mouse, 1, 0);

                                // A one-unit divider across both columns at the bottom of the row.
                                var b_Divider = new BoxView { HeightRequest = 1, VerticalOptions = LayoutOptions.End, BackgroundColor = item.DividerColour };

                                Grid.SetColumnSpan(b_Divider, 2);
                                g_Cell.Children.Add(b_Divider);

                                g_Cell.GestureRecognizers.Add(cell_Tap);
                                sl_ItemsList.Children.Add(g_Cell);
                            }
                        }
                        // Resolves the tapped Grid through its ClassId. With a Stats parent, it
                        // loads individual stats into the parent's page and switches to it; with a
                        // StatsSites parent, it pushes a new StatsIndividual page; otherwise
                        // nothing happens.
                        cell_Tap.Tapped += (s, e) =>
                        {
                            var g_Sender = (Grid)s;
                            DescStatsListViewItem Item = l_ItemsToDraw.FirstOrDefault(f => f.MultiUserId.ToString() == g_Sender.ClassId);

                            if (Item != null)
                            {
                                if (p_ParentPage is Stats)
                                {
                                    ((Stats)p_ParentPage).p_IndStats.LoadStats(0, Item.MultiUserId, Item.Firstname + " " + Item.Surname, Item.Position);
                                    ((Stats)p_ParentPage).SwitchPage(StatsPage.IndividualStats);
                               }
                                else
                                {
                                    if (p_ParentPage is StatsSites)
                                    {
                                        this.Navigation.PushAsync( new StatsIndividual(this.DataManager, p_ParentPage, Item.MultiUserId, Item.Firstname + " " + Item.Surname, Item.Position, false));
                                }
                            }
                        }
                        };
                    }
                    catch
                    {
                        // Any exception while building rows shows an alert, and the busy state is
                        // still cleared below.
                        Device.BeginInvokeOnMainThread(() => {
                        DisplayAlert("Notice", "Stats can't be shown at this point. Please try again", "OK");
                    });
                    }
                }
                else
                {
                    // On non-Android platforms, the new collection replaces the ListView source on
                    // every draw.
                    lv_List.ItemsSource = l_ItemsToDraw;
                }

                // Clears the busy state set by LoadDescStats or by a page request.
                ai_Loading.IsVisible = false;
                ai_Loading.IsRunning = false;
                lv_List.Opacity = 1;
                e_Search.IsEnabled = true;
                // "No Stats" appears when the data or the filter leaves nothing to show, and the
                // list is hidden then.
                lbl_NoStatsMsg.IsVisible = l_ItemsToDraw.Count == 0;
                lv_List.IsVisible = l_ItemsToDraw.Count != 0;

                // Scrolls only when asked to (after a mode switch) and only when there is a row to
                // scroll to.
                if (l_ItemsToDraw.Count > 0 & ScrollToTop)
                {
                    lv_List.ScrollTo(l_ItemsToDraw[0], ScrollToPosition.Start, true);
                }
            });
        }

        /// <summary>
        /// ListView tap handler: clears the selection, logs the tap, then opens individual stats
        /// the same way the Android row tap does.
        /// </summary>
        private void ItemClicked(object sender, ItemTappedEventArgs e)
        {
            var Item = e.Item as MIRIVOMobileHierarchyStatsQueryResult;

            ((ListView)sender).SelectedItem = null;

            DataManager.RecordActivity((int)ActivityLogType.DescendantsStats, "Stats - Descendants Stats - Load Individual Stats - MultiUserId:" + Item.MultiUserId.ToString());

            if (p_ParentPage is Stats)
            {
                ((Stats)p_ParentPage).p_IndStats.LoadStats(0, Item.MultiUserId, Item.Firstname + " " + Item.Surname, Item.Position);
                ((Stats)p_ParentPage).SwitchPage(StatsPage.IndividualStats);
            }
            else
            {
                if (p_ParentPage is StatsSites)
                {
                    this.Navigation.PushAsync(new StatsIndividual(this.DataManager, p_ParentPage, Item.MultiUserId, Item.Firstname + " " + Item.Surname, Item.Position, false));
                }
            }
        }
        //
        // Support functions

        private string GetSortString()
        {
            // Returns a fixed sort string for each status mode; any other mode, including Default,
            // gets the last string.
            switch (dm_Current)
            {
                case DrawMode.Passed:
                    return "c6 desc, c7 desc, c8 desc, c3 asc, c2 asc";

                case DrawMode.Failed:
                    return "c7 desc, c8 desc, c6 desc, c3 asc, c2 asc";

                case DrawMode.Incomplete:
                    return "c8 desc, c6 desc, c7 desc, c3 asc, c2 asc";

                case DrawMode.NotStarted:
                    return "c9 desc, c6 desc, c7 desc, c3 asc, c2 asc";

                default:
                    return "c3 asc, c2 asc";
            }
        }

        // this moves the nav-buttons into view so the user can immediately see  the content on android device with smaller screen
        internal void ScrollNavButtonIntoView(double deviceWidth)
        {
            // When the nav buttons were not added, child 0 is the header, so nothing is scrolled.
            if (((Grid)Content).Children[0] is StatsNavButtons)                     // Check its actually the nav buttons
            {
                ((StatsNavButtons)((Grid)Content).Children[0]).DelayedScrollIntoView(deviceWidth);
            }
        }
    }
}
