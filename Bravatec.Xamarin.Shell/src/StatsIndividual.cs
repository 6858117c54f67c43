/*
 * Shows one user's course statistics: a header with the user's name and position, then a scrolling
 * list with one row per course showing an icon, the course name, a progress bar and a pass or fail
 * mark. The constructor builds the layout and starts loading. If the product list is already
 * cached it calls LoadStats straight away; otherwise it fetches the list first and
 * GetProductsUsedCompleted chooses the user. LoadStats records the current multi-user id, clears
 * the rows and sends a single-user or multi-user query. Each query's callback turns the results
 * into CourseStat items and hands them to DrawStats, which rebuilds the rows on the main thread.
 * Multi-user responses are dropped when a different user was requested after them.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Xamarin.Forms;
using Bravatec.Xamarin.Forms;
using FFImageLoading.Forms;
using HtmlAgilityPack;
using Bravatec.Xamarin.Forms.Menu;
using System.Threading;
using System.IO;

namespace Bravatec.Xamarin.Shell
{
    public class StatsIndividual : MenuContainerPage
    {
        /// <summary>
        /// Supplies the option colours and fonts, the session id, the signed-in users, the cached
        /// product list and the data access calls used throughout the page.
        /// </summary>
        DataManager DataManager;

        #region Page Properties

        /// <summary>
        /// The page that opened this one. Whether it is a Stats page or a UserProfile page decides
        /// if nav buttons appear, what the profile button does, and who is told when products load
        /// or stats are drawn.
        /// </summary>
        object p_ParentPage;
        Label lbl_Name;
        Label lbl_Position;
        Label lbl_NoStatsMsg;
        /// <summary>
        /// sl_Courses holds the course rows and is rebuilt on every DrawStats. sl_Name stacks the
        /// name label above the position label.
        /// </summary>
        StackLayout sl_Courses, sl_Name;

        /// <summary>
        /// Second header column. LoadStats sets its width to 0 for single-user loads so the centred
        /// name gets the whole row.
        /// </summary>
        ColumnDefinition cd_ProfileBtnCol;

        /// <summary>
        /// Becomes true only once a real user image replaces the placeholder. The image tap opens
        /// the viewer only when this is set.
        /// </summary>
        bool b_ImageLoaded = false;

        Button btn_ViewProfile;

        Image img;

        ActivityIndicator ai_Loading;

        /// <summary>
        /// Each read flips the stored colour between the two alternating option backgrounds and
        /// returns the new value, so reading it has a side effect. For example, starting from
        /// Background2, the first read returns Background1 and the second returns Background2.
        /// </summary>
        Color AlternatingRowColour
        {
            get
            {
                if (c_AlternatingRowColour == DataManager.Options.AlternatingRowBackground1)
                    c_AlternatingRowColour = DataManager.Options.AlternatingRowBackground2;
                else
                    c_AlternatingRowColour = DataManager.Options.AlternatingRowBackground1;

                return c_AlternatingRowColour;
            }
        }

        /// <summary>
        /// Set by LoadStats from its MultiUserId argument. The profile button uses it as the user
        /// to open, and multi-user callbacks compare against it to drop stale responses.
        /// </summary>
        int i_CurrentMultiUserId = 0;
        /// <summary>
        /// Constructor arguments kept so GetProductsUsedCompleted can still load the requested user
        /// after the product list arrives.
        /// </summary>
        int i_MultiUserIdToLoad;
        string s_NameToLoad = "";
        string s_PositionToLoad = "";

        Color c_AlternatingRowColour;

        #endregion

        /// <summary>
        /// A 0/1 flag swapped with Interlocked in the row tap handler. The handler body runs only
        /// when the swap finds 0, and the finally resets it to 0.
        /// </summary>
        int _isBusy = 0;

        /// <summary>
        /// Builds the whole view tree, then either loads stats directly or fetches the product list
        /// first. Layout is fixed here; later calls change only label text, visibility, the profile
        /// column width and the course rows.
        /// </summary>
        public StatsIndividual(DataManager dataManager, 
            object ParentPage, 
            int MultiUserIdToLoad = 0, 
            string NameToLoad = "",
            string PositionToLoad = "",
            bool UserProfile = false)
            : base(false)
        {
            DataManager = dataManager;

            p_ParentPage = ParentPage;

            //Alternating rows start dark
           c_AlternatingRowColour = DataManager.Options.AlternatingRowBackground2;

			BackgroundColor = DataManager.Options.PageBackground;
			
			Padding = 0;

            if (DataManager.Options.BackgroundImage != null)
            {
                BackgroundImage = DataManager.Options.BackgroundImage;
            }

            Title = "Individual";

            i_MultiUserIdToLoad = MultiUserIdToLoad;
            s_NameToLoad = NameToLoad;
            s_PositionToLoad = PositionToLoad;

            // Row 0 sizes to its content and holds the nav buttons, which are added without a
            // position. Row 1 takes the remaining height and holds the spinner grid, the header
            // and list grid, and the "No Stats" label, layered in the order they are added.
            var g = new Grid()
            {
                RowSpacing = 0,
                ColumnSpacing = 0,
                Padding = 0,
                BackgroundColor = DataManager.Options.PageBackground
            };

            g.RowDefinitions.Add(new RowDefinition { Height = new GridLength(1, GridUnitType.Auto) });
            g.RowDefinitions.Add(new RowDefinition { Height = new GridLength(1, GridUnitType.Star) });

            ai_Loading = new ActivityIndicator() { IsVisible = true, IsRunning = true, WidthRequest = 30, HeightRequest = 30, HorizontalOptions = LayoutOptions.Center, VerticalOptions = LayoutOptions.Center };

            // A single star cell that centres the loading indicator across row 1.
            Grid IndividualStatsLoadingGrid = new Grid();
            IndividualStatsLoadingGrid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(1, GridUnitType.Star) });
            IndividualStatsLoadingGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });

            IndividualStatsLoadingGrid.Children.Add(ai_Loading, 0, 0);
            g.Children.Add(IndividualStatsLoadingGrid, 0, 1);

            //NavButtons
            if (p_ParentPage is Stats && DataManager.MultiUser != null)
                g.Children.Add(new StatsNavButtons(DataManager, (Stats)p_ParentPage, StatsPage.IndividualStats));

            // The auto row holds the header with the name and button or image. The star row gives
            // the scrolling course list the remaining height.
            var g_properties = new Grid()
            {
                RowSpacing = 0
            };

            g_properties.RowDefinitions.Add(new RowDefinition { Height = new GridLength(1, GridUnitType.Auto) });
            g_properties.RowDefinitions.Add(new RowDefinition { Height = new GridLength(1, GridUnitType.Star) });

            var g_PropertiesInner = new Grid()
            {
                VerticalOptions = LayoutOptions.Start,
                HorizontalOptions = LayoutOptions.Fill,
                BackgroundColor = DataManager.Options.PageBackground,
                Padding = 7,
                RowSpacing = 0,
                ColumnSpacing = 10
            };

            // The name column gets twice the width of the button or image column.
            g_PropertiesInner.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(2, GridUnitType.Star) });
            cd_ProfileBtnCol = new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) };
            g_PropertiesInner.ColumnDefinitions.Add(cd_ProfileBtnCol);

            sl_Name = new StackLayout
            {
                Orientation = StackOrientation.Vertical,
                VerticalOptions = LayoutOptions.Center,
                HorizontalOptions = LayoutOptions.Start,
                Padding = 0,
                Spacing = 0
            };

            lbl_Name = new Label
            {
                FontSize = 16,
                TextColor = DataManager.Options.DarkText,
                HorizontalOptions = LayoutOptions.Start,
                LineBreakMode = LineBreakMode.WordWrap,
                FontAttributes = FontAttributes.None
            };

            sl_Name.Children.Add(lbl_Name);

            lbl_Position = new Label
            {
                FontSize = 14,
                TextColor = DataManager.Options.DarkText,
                HorizontalOptions = LayoutOptions.Start,
                LineBreakMode = LineBreakMode.WordWrap,
                FontAttributes = FontAttributes.Italic
            };

            sl_Name.Children.Add(lbl_Position);

            g_PropertiesInner.Children.Add(sl_Name);
            // Apps other than this one application id get a hidden View Profile button, which
            // LoadStats shows for multi-user loads. This id instead shows the signed-in multi
            // user's image, and that branch casts DataManager.MultiUser to MultiUser and needs it
            // to be non-null.
            if (DataManager.Options.ApplicationId != (int)Enums.AppId.PROD_OMS)
            {
                btn_ViewProfile = new BackgroundButton
                {
                    IsVisible = false,
                    FontFamily = DataManager.Options.TextFamily,
                    FontSize = DataManager.Options.SmallTextSize - 1,
                    Text = "View Profile",
                    BackgroundColor = DataManager.Options.StatsIndividualViewProfileBtn,
                    TextColor = DataManager.Options.ButtonText,
                    FontAttributes = FontAttributes.Bold,
                    BorderRadius = DataManager.Options.MainButtonBorders
                };

                btn_ViewProfile.Clicked += async delegate
                {
                    // Disabled while navigation is in progress so repeated clicks cannot push
                    // several pages; it is re-enabled after the awaited navigation returns.
                    btn_ViewProfile.IsEnabled = false;

                    DataManager.RecordActivity((int)DataManager.ActivityTypes.ButtonNavigation, "Stats - Individual Stats - View Profile Button");
                    if (Device.OS != TargetPlatform.Windows)
                    {
                        // When opened from a UserProfile, popping goes back to that profile
                        // instead of stacking a second one. Otherwise a UserProfile for
                        // i_CurrentMultiUserId is pushed with this page as its parent.
                        if (p_ParentPage is UserProfile)
                            await Navigation.PopAsync();
                        else
                            await Navigation.PushAsync(new UserProfile(DataManager, i_CurrentMultiUserId, true, true, this));
                    }
                    else
                        await Navigation.PushAsync(new StatsProfile(DataManager, i_CurrentMultiUserId));

                    btn_ViewProfile.IsEnabled = true;
                };

                g_PropertiesInner.Children.Add(btn_ViewProfile, 1, 0);
            }
            else
            {
                img = new Image
                {
                    HeightRequest = 80
                };

                if ((DataManager.MultiUser as MultiUser).RewardCardImage != null)
                {
                    // Reuses image bytes already cached on the MultiUser. The factory creates a
                    // fresh MemoryStream each time the source is read, so the image can be decoded
                    // more than once.
                    img.Source = ImageSource.FromStream(() => { return new MemoryStream((DataManager.MultiUser as MultiUser).RewardCardImage); });
                    b_ImageLoaded = true;
                }
                else
                {
                    // Shows the placeholder while the user's image is fetched;
                    // GetUserImageCompleted swaps in the real image. b_ImageLoaded stays false
                    // until then, so tapping the placeholder does nothing.
                    img.Source = ImageSource.FromResource("Bravatec.Xamarin.Shell.Images.PersonPlaceholder.png");
                    DataManager.DataAccess.GetData("GetUserImageByMultiUserId", new List<Param>
                    {
                        new Param("Session", DataManager.SessionId),
                        new Param("MultiUserId", (DataManager.MultiUser as MultiUser).MultiUserId)
                    }, 
                    GetUserImageCompleted);
                }

                g_PropertiesInner.Children.Add(img, 1, 0);

                img.GestureRecognizers.Add(new TapGestureRecognizer()
                {
                    Command = new Command((x) =>
                        {
                            if (b_ImageLoaded)
                            {
                                DataManager.ViewImage(img.Source);
                            }
                        })
                });
            }

            g_properties.Children.Add(g_PropertiesInner);

            sl_Courses = new StackLayout()
            {
                Orientation = StackOrientation.Vertical,
                Spacing = 3
            };

            var sv = new ScrollView()
            {
                Content = sl_Courses,
                Padding = new Thickness(0, 1)
            };

            g_properties.Children.Add(sv, 0, 1);

            g.Children.Add(g_properties, 0, 1);

            // Hidden at first; it covers row 1 when DrawStats receives an empty list.
            lbl_NoStatsMsg = new Label
            {
                Text = "No Stats",
                IsVisible = false,
                FontSize = 16,
                TextColor = DataManager.Options.DarkText,
                HorizontalOptions = LayoutOptions.Center,
                VerticalOptions = LayoutOptions.Center
            };

            g.Children.Add(lbl_NoStatsMsg, 0, 1);

            Content = g;

            // Course rows take their colour and icon URL from the cached product list, so that
            // list is fetched first when it is empty. Otherwise the page loads an explicitly given
            // multi-user id when it is positive, or else the signed-in user.
            if(DataManager.l_ProductsUsed.Count == 0)
            {
                DataManager.DataAccess.GetData("GetProductsUsed", new List<Param>
                {
                    new Param("Session", DataManager.SessionId),
                }, GetProductsUsedCompleted);
            }
            else
            {
                if (MultiUserIdToLoad > 0)
                    LoadStats(0, MultiUserIdToLoad, NameToLoad, PositionToLoad);
                else
                    LoadLoggedInUserStats();
            }
        }

        /// <summary>
        /// Passes the scroll request to the nav buttons only when the root grid's first child is a
        /// StatsNavButtons; otherwise it does nothing.
        /// </summary>
        internal void ScrollNavButtonIntoView(double deviceWidth)
        {
            if ((base.Content as Grid).Children[0] is StatsNavButtons)
                ((base.Content as Grid).Children[0] as StatsNavButtons).DelayedScrollIntoView(deviceWidth);
        }

        /// <summary>
        /// Missing users give id 0. The name comes from the single user when present, otherwise
        /// from the multi user, which must then be non-null. LoadStats checks SingleId first, so a
        /// signed-in single user wins even when a multi user also exists: SingleId 5 with
        /// MultiUserId 12 runs the single-user query.
        /// </summary>
        void LoadLoggedInUserStats()
        {
            int i_SingleId = DataManager.SingleUser != null ? DataManager.SingleUser.SingleId : 0;
            int i_MultiUserId = DataManager.MultiUser != null ? (DataManager.MultiUser as MultiUser).MultiUserId : 0;
            string s_Name = DataManager.SingleUser != null ? DataManager.SingleUser.Firstname + " " + DataManager.SingleUser.Surname : (DataManager.MultiUser as MultiUser).Firstname + " " + (DataManager.MultiUser as MultiUser).Surname;

            string s_Position = DataManager.MultiUser != null && !string.IsNullOrWhiteSpace(DataManager.MultiUser.Position) ? 
                DataManager.MultiUser.Position : 
                "";

            LoadStats(i_SingleId, i_MultiUserId, s_Name, s_Position);
        }

        /// <summary>
        /// Runs as the data-access callback. A null result or null AsyncState returns silently and
        /// leaves the spinner running. ProductsUsedLoaded is called on the callback's thread, while
        /// the stats loads are posted to the main thread.
        /// </summary>
        void GetProductsUsedCompleted(IAsyncResult result)
        {
            try
            {
                if (result == null || result.AsyncState == null) return;

                DataManager.l_ProductsUsed = DataManager.DataAccess.GetList<ProductsUsed>(result);

                // Under Stats, the parent is told first, then the signed-in user loads. Otherwise
                // an explicitly requested user loads, or the signed-in user when none was given.
                // The constructor passed that user's name and position, which are stored for this moment.
                if (p_ParentPage is Stats)
                {
                    (p_ParentPage as Stats).ProductsUsedLoaded();
                    Device.BeginInvokeOnMainThread(() =>
                    {
                        LoadLoggedInUserStats();
                    });
                }
                else if (i_MultiUserIdToLoad > 0)
                {
                    Device.BeginInvokeOnMainThread(() =>
                    {
                        LoadStats(0, i_MultiUserIdToLoad, s_NameToLoad, s_PositionToLoad);
                    });
                }
                else
                {
                    Device.BeginInvokeOnMainThread(() =>
                    {
                        LoadLoggedInUserStats();
                    });
                }
            }
            catch(Exception ex)
            {
                DataManager.GenericFaultHandling(ex);
            }
        }


        /// <summary>
        /// Callable from other pages to switch the user shown. The current id is set before the
        /// query so the stale-response check in the multi-user callback sees the new id. When
        /// neither id is positive, no query is sent and the spinner keeps running.
        /// </summary>
        internal void LoadStats(int SingleId, int MultiUserId, string Name, string Position)
        {
            i_CurrentMultiUserId = MultiUserId;

            sl_Courses.Children.Clear();
            ai_Loading.IsVisible = true;
            ai_Loading.IsRunning = true;
            lbl_NoStatsMsg.IsVisible = false;

            if(SingleId > 0)
            {
                // Single-user layout: the button column collapses, the name is centred and the
                // position is hidden. The name text is taken from DataManager.SingleUser rather
                // than the Name argument.
                cd_ProfileBtnCol.Width = 0;

                sl_Name.HorizontalOptions = LayoutOptions.Center;
                lbl_Name.HorizontalOptions = LayoutOptions.Center;

                lbl_Name.Text = DataManager.SingleUser.Firstname + " " + DataManager.SingleUser.Surname;

                lbl_Position.IsVisible = false;

                DataManager.DataAccess.CallMIRIVO(DataManager.SessionId, "singleuserstatsquery", new List<Param>
                {
                    new Param("SingleId", SingleId)
                }, 
                GetSingleStatsCompleted);
            }
            else if(MultiUserId > 0)
            {
                // The View Profile button is created only outside this application id, so this
                // check keeps the page from touching a button that was never built.
                if (DataManager.Options.ApplicationId != (int)Enums.AppId.PROD_OMS)
                {
                    btn_ViewProfile.IsVisible = true;
                }
                lbl_Name.Text = Name;

                if(!string.IsNullOrWhiteSpace(Position))
                {
                    lbl_Position.Text = Position;
                    lbl_Position.IsVisible = true;
                }
                else
                {
                    lbl_Position.Text = "";
                    lbl_Position.IsVisible = false;
                }

                // The lambda captures this call's MultiUserId and drops the response when a newer
                // LoadStats has changed the current id. For example, if user 7 is requested and
                // then user 9, the response for 7 arrives, 7 does not equal 9, and it is ignored.
                DataManager.DataAccess.CallMIRIVO(DataManager.SessionId, "CombinedMultiUserStatsQuery", new List<Param>
                {
                    new Param("MultiUserId", MultiUserId)
                },
                r => { if (MultiUserId == i_CurrentMultiUserId) GetMultiUserStatsCompleted(r); });
            }
        }

        /// <summary>
        /// Maps each single-user row to a CourseStat. Colour and icon come from the cached product
        /// matched by ProductId, and are empty strings when no product matches. Any exception goes
        /// to GenericFaultHandling before DrawStats runs, so the spinner keeps turning.
        /// </summary>
        void GetSingleStatsCompleted(IAsyncResult result)
        {
            try
            {
                var singleStats = DataManager.DataAccess.GetList<MIRIVOSingleUserStatsResult>(result);

                var CourseStatsList = new List<CourseStat>();

                foreach (MIRIVOSingleUserStatsResult s in singleStats)
                {
                    var product = DataManager.l_ProductsUsed.FirstOrDefault(f => f.ProductId == s.ProductId);

                    CourseStatsList.Add(new CourseStat
                    {
                        ActionDate = HelperMethods.GetMirivoDateTime(s.ActionDate),
                        TotalAttempts = s.Attempts,
                        PagesComplete = s.PageCount,
                        PercentPagesComplete = s.PercentPagesComplete,
                        PercentQuestionsCorrect = s.PercentQuestionsCorrect,
                        TotalCorrect = s.Correct,
                        DaysSinceOnline = int.Parse(s.DaysSinceOnline.ToString()),
                        FirstTransaction = HelperMethods.GetMirivoDateTime(s.FirstTransactionDate),
                        MultiUserId = 0,
                        ProductId = s.ProductId,
                        SingleId = s.SingleId,
                        LastQuestion = HelperMethods.GetMirivoDateTime(s.LastQuestionDate),
                        PassPercent = s.PassPercent,
                        Product = s.Description,
                        TotalQuestions = s.TotalQuestions,
                        TotalPages = s.TotalPages,
                        ProductColourHex = product != null ? product.Colour : "",
                        ProductIconUrl = product != null ? product.IconUrl : "",
                        CourseTime = s.CourseTime,
                        ExamTime = s.ExamTime,
                        CustomCourse = false
                    });
                }

                DrawStats(CourseStatsList);
            }
            catch(Exception ex)
            {
                DataManager.GenericFaultHandling(ex);
            }
        }



        /// <summary>
        /// A null or empty result still reaches DrawStats as an empty list, which shows the "No
        /// Stats" message.
        /// </summary>
        void GetMultiUserStatsCompleted(IAsyncResult result)
        {
            try
            {
                var MultiStats = DataManager.DataAccess.GetList<MIRIVOMultiUserStatsResult>(result);

                var CourseStatsList = new List<CourseStat>();

                if (MultiStats != null && MultiStats.Count > 0)
                {
                    foreach (MIRIVOMultiUserStatsResult s in MultiStats)
                    {
                        ProductsUsed product = null;

                        // For custom records, ProductId is matched against the product's
                        // CustomCourseId; for all other records it is matched against ProductId.
                        if (s.RecordType == "Custom")
                            product = DataManager.l_ProductsUsed.FirstOrDefault(f => f.CustomCourseId == s.ProductId);
                        else
                            product = DataManager.l_ProductsUsed.FirstOrDefault(f => f.ProductId == s.ProductId);

                        CourseStatsList.Add(new CourseStat
                        {
                            ActionDate = HelperMethods.GetMirivoDateTime(s.ActionDate),
                            DaysSinceOnline = int.Parse(s.DaysSinceOnline.ToString()),
                            FirstTransaction = HelperMethods.GetMirivoDateTime(s.FirstTransactionDate),
                            LastQuestion = HelperMethods.GetMirivoDateTime(s.LastQuestionDate),
                            MultiUserId = s.MultiUserId,
                            PagesComplete = s.PageCount,
                            PassPercent = s.PassPercent,
                            PercentPagesComplete = s.PercentPagesComplete,
                            PercentQuestionsCorrect = s.PercentQuestionsCorrect,
                            Product = s.Description,
                            ProductId = s.ProductId,
                            SingleId = 0,
                            TotalAttempts = s.Attempts,
                            TotalCorrect = s.Correct,
                            TotalPages = s.TotalPages,
                            TotalQuestions = s.TotalQuestions,
                            ProductColourHex = product != null ? product.Colour : "",
                            ProductIconUrl = product != null ? product.IconUrl : "",
                            CourseTime = s.CourseTime,
                            ExamTime = s.ExamTime,
                            CustomCourse = s.RecordType == "Custom",
                            CurrentStatus = s.CurrentStatus
                        });
                    }
                }

                DrawStats(CourseStatsList);
            }
            catch(Exception ex)
            {
                DataManager.GenericFaultHandling(ex);
            }
        }

        /// <summary>
        /// Stores the bytes on the shared MultiUser so later pages built from the constructor reuse
        /// them.
        /// </summary>
        private void GetUserImageCompleted(IAsyncResult result)
        {
            try
            {
                (DataManager.MultiUser as MultiUser).RewardCardImage = DataManager.DataAccess.GetList<byte>(result, false).ToArray();

                // A zero-length response becomes null. The placeholder then stays, and the next
                // page built requests the image again.
                if ((DataManager.MultiUser as MultiUser).RewardCardImage.Length == 0)
                    (DataManager.MultiUser as MultiUser).RewardCardImage = null;

                if ((DataManager.MultiUser as MultiUser).RewardCardImage != null)
                {
                    Device.BeginInvokeOnMainThread(() =>
                    {
                        img.Source = ImageSource.FromStream(() => { return new MemoryStream((DataManager.MultiUser as MultiUser).RewardCardImage); });
                        b_ImageLoaded = true;
                    });
                }
            }
            catch (Exception ex)
            {
                DataManager.GenericFaultHandling(ex);
            }
        }

        /// <summary>
        /// All UI work is posted to the main thread because this is reached from data-access
        /// callbacks. When the page is under Stats, the parent's p_DescStats is first told to
        /// reload the signed-in user's stats.
        /// </summary>
        void DrawStats(List<CourseStat> StatsList)
        {
            Device.BeginInvokeOnMainThread(() =>
            {
                if (p_ParentPage is Stats && (p_ParentPage as Stats).p_DescStats != null)
                {
                    (p_ParentPage as Stats).p_DescStats.LoadLoggedInUserStats();
                }

                sl_Courses.Children.Clear();

                if (StatsList.Count > 0)
                {
                    lbl_NoStatsMsg.IsVisible = false;

                    // Resetting to Background2 means the getter's flip gives the first row
                    // Background1 on every draw, whatever previous draws left behind.
                    c_AlternatingRowColour = DataManager.Options.AlternatingRowBackground2;

                    // The list is hidden while rows are added and faded in once they are all
                    // built.
                    sl_Courses.Opacity = 0;

                    // Rows are ordered by product name.
                    foreach (CourseStat cs in StatsList.OrderBy(o => o.Product))
                    {
                        //View containing both grids
                        var g_Stat = new Grid()
                        {
                            BackgroundColor = AlternatingRowColour,
                            HeightRequest = 50,
                            Padding = 0,
                            ColumnSpacing = 3
                        };

                        g_Stat.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(50) });
                        g_Stat.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(2, GridUnitType.Star) });
                        g_Stat.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });

                        g_Stat.Children.Add(new CachedImage
                        {
                            WidthRequest = 44,
                            HeightRequest = 44,
                            Source = HelperMethods.GetUrl(cs.ProductIconUrl),
                            DownsampleWidth = 44,
                            DownsampleHeight = 44,
                            DownsampleToViewSize = true,
                            HorizontalOptions = LayoutOptions.Center,
                            VerticalOptions = LayoutOptions.Center
                        });

                        // The bar length is the percentage of pages complete, or 0 when that is
                        // null.
                        double d_PercentWidth = cs.PercentPagesComplete != null ? cs.PercentPagesComplete.Value : 0;

                        // With nullable values, >= is false when either side is null. When
                        // questions correct reaches the pass mark, the bar is forced full: 40% of
                        // pages done with 85% correct against a pass of 80 shows 100.
                        if (cs.PercentQuestionsCorrect >= cs.PassPercent && cs.PercentQuestionsCorrect != null && cs.PassPercent != null)
                        {
                            d_PercentWidth = 100;
                        }

                        g_Stat.Children.Add(new Label
                        {
                            Text = cs.Product,
                            TextColor = DataManager.Options.DarkText,
                            VerticalOptions = LayoutOptions.Center,
                            FontSize = 13
                        }, 1, 0);

                        var g_PercentageCells = new Grid
                        {
                            Padding = new Thickness(4, 0),
                        };

                        g_PercentageCells.RowDefinitions.Add(new RowDefinition());
                        g_PercentageCells.RowDefinitions.Add(new RowDefinition { Height = new GridLength(4) });

                        // Two star columns weighted d and 100-d split the cell width, so d=40
                        // gives 40* and 60* and the bar covers 40%. A zero weight switches that
                        // column to Absolute so it takes no width: d=0 makes the first column 0
                        // units wide, and d=100 does the same for the second.
                        g_PercentageCells.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(d_PercentWidth, d_PercentWidth == 0 ? GridUnitType.Absolute : GridUnitType.Star) });
                        g_PercentageCells.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(100 - d_PercentWidth, d_PercentWidth == 100 ? GridUnitType.Absolute : GridUnitType.Star) });

                        // The bar sits in column 0 of the thin 4-unit bottom row, so its length
                        // follows the first column's width.
                        g_PercentageCells.Children.Add(new BoxView { BackgroundColor = DataManager.Options.Primary }, 0, 1);

                        // Rounds half away from zero, so 62.5 shows as "63%".
                        var lbl_Percent = new Label
                        {
                            Text = int.Parse(Math.Round(d_PercentWidth, 0, MidpointRounding.AwayFromZero).ToString()) + "%",
                            TextColor = DataManager.Options.DarkText,
                            HorizontalOptions = LayoutOptions.Start,
                            VerticalOptions = LayoutOptions.Center,
                            FontSize = 12
                        };

                        // The label and the tick frame span both columns and both rows, so their
                        // position inside the cell does not depend on the bar's split.
                        Grid.SetColumnSpan(lbl_Percent, 2);
                        Grid.SetRowSpan(lbl_Percent, 2);

                        g_PercentageCells.Children.Add(lbl_Percent);

                        var passFailImage = new CachedImage
                        {
                            Source = null,
                            WidthRequest = 15,
                            HeightRequest = 15,
                            HorizontalOptions = LayoutOptions.End,
                            VerticalOptions = LayoutOptions.Center,
                            DownsampleHeight = 15,
                            DownsampleWidth = 15,
                            DownsampleToViewSize = true
                        };

                        // A tick is shown for Pass or Complete in either status field, a cross for
                        // Fail or Failed, and the tick check runs first. When neither matches, no
                        // source is set and no frame is added.
                        if (new string[] { "Pass", "Complete" }.Contains(cs.CurrentStatus) || new string[] { "Pass", "Complete" }.Contains(cs.CourseStatus))
                            passFailImage.Source = ImageSource.FromResource("Bravatec.Xamarin.Shell.Images.tick2.png");
                        else if (new string[] { "Fail", "Failed" }.Contains(cs.CurrentStatus) || new string[] { "Fail", "Failed" }.Contains(cs.CourseStatus))
                            passFailImage.Source = ImageSource.FromResource("Bravatec.Xamarin.Shell.Images.Cross.png");

                        if (passFailImage.Source != null)
                        {
                            var f_TickFrame = new Frame
                            {
                                HasShadow = false,
                                BackgroundColor = DataManager.Options.Transparent,
                                Content = passFailImage,
                                Padding = new Thickness(0, 0, 10, 0)
                            };

                            Grid.SetColumnSpan(f_TickFrame, 2);
                            Grid.SetRowSpan(f_TickFrame, 2);

                            g_PercentageCells.Children.Add(f_TickFrame);
                        }

                        g_Stat.Children.Add(g_PercentageCells, 2, 0);

                        sl_Courses.Children.Add(g_Stat);
                        
                        // Adds a one-unit separator line under each row only for one specific
                        // branding name.
                        if (DataManager.Options.BrandingName == "Loungers")
                        {
                            sl_Courses.Children.Add(new BoxView
                            {
                                BackgroundColor = DataManager.Options.DarkGrey,
                                HeightRequest = 1,
                                VerticalOptions = LayoutOptions.End,
                                HorizontalOptions = LayoutOptions.FillAndExpand
                            });
                        }

                        g_Stat.GestureRecognizers.Add(new TapGestureRecognizer()
                        {
                            Command = new Command((x) =>
                            {
                                // A tap is ignored when the swap finds the flag already set.
                                if (Interlocked.Exchange(ref _isBusy, 1) != 0) return;
                                try
                                { 
                                    // The row is dimmed and fades back to full opacity over 250 ms
                                    // as tap feedback.
                                    g_Stat.Opacity = 0.5;

                                    g_Stat.FadeTo(1, 250);

                                    DataManager.RecordActivity((int)DataManager.ActivityTypes.ButtonNavigation, "Stats - Individual Stats - Selected " + ((cs.CustomCourse == true ? "CustomCourseId:" : "ProductId:") + cs.ProductId.ToString()));

                                    // The detail page gets this row's CourseStat and the name
                                    // currently shown in the header.
                                    Navigation.PushAsync(new StatsIndividualDetail(DataManager, cs, lbl_Name.Text));
                                }
                                finally { Interlocked.Exchange(ref _isBusy, 0); }
                            })
                        });
                    }

                    sl_Courses.FadeTo(1, 250);

                    // The spinner is stopped only after rows exist, once the fade has started.
                    ai_Loading.IsRunning = false;
                    ai_Loading.IsVisible = false;
                }
                else
                {
                    lbl_NoStatsMsg.IsVisible = true;
                    // The spinner is stopped only while the label still reads "No Stats".
                    if (lbl_NoStatsMsg.Text == "No Stats")
                    {
                        ai_Loading.IsRunning = false;
                        ai_Loading.IsVisible = false;
                    }
                }
            });
        }
    }
}
