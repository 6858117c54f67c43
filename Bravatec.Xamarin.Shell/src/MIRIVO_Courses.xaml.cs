/*
 * Builds a searchable list of courses for the signed-in user and launches a chosen course in an
 * in-app web viewer. Data arrives through a chain of asynchronous calls, each callback starting
 * the next. The chain fetches generic configuration key 87, then key 90, then the products used,
 * then the user's valid products. For a multi-user those are products plus custom courses; for a
 * single user, products only. Results are kept in shared lists on DataManager, and DrawCourses
 * rebuilds every row from them on the main thread, and again on each search keystroke. Tapping a
 * row's button checks the connection and checks the course against the next one the user should
 * take. It then asks the server for a single sign-on value and opens CourseViewer on a URL built
 * from it.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using FFImageLoading.Forms;
using Bravatec.Xamarin.Forms;
using Bravatec.Xamarin.Forms.Menu;
using Xamarin.Forms;

namespace Bravatec.Xamarin.Shell
{
    /// <summary>
    /// Page built entirely in code from DataManager.Options colours and titles; most course data
    /// lives in lists on DataManager that this page both fills and reads.
    /// </summary>
    public class MIRIVOCourses : MenuContainerPage
    {

        /// <summary>
        /// Shared session state: options, data access, the current user and the lists that the
        /// callbacks fill and DrawCourses reads.
        /// </summary>
        DataManager DataManager;
        Entry e_Search;
        StackLayout sl_CourseList;
        ActivityIndicator ai_Loading;
        Label lbl_NoCourses;
        /// <summary>
        /// Title of the course being launched, stored before the SsoSet call so its callback can
        /// pass it to CourseViewer.
        /// </summary>
        string s_LaunchedCourseTitle = "";

        /// <summary>
        /// Product IDs as strings, in the order given to the constructor; DrawCourses uses them to
        /// order rows and to pick the next course to take.
        /// </summary>
        public List<string> l_Tcourses;

        /// <summary>
        /// Same list as DataManager.l_ProductsUsed, assigned when the products-used answer arrives.
        /// </summary>
        public List<ProductsUsed> l_productsUsed;
        /// <summary>
        /// Both set during DrawCourses from the first unfinished valid product; LaunchCourse uses
        /// the ID to decide whether a course may open, and the title in the message when it may
        /// not.
        /// </summary>
        public int currentCourseProductID;
        public string currentCourseTitle;

        /// <summary>
        /// True while a valid-products request chain is in flight, so a second call to
        /// GetValidProducts neither clears the list nor starts another chain; cleared by the last
        /// callback of each chain.
        /// </summary>
        private bool b_GettingValidProds;

        /// <summary>
        /// The layout is built first and loading starts only at the end, so DrawCourses always
        /// finds the search box, list, spinner and label already created.
        /// </summary>
        public MIRIVOCourses(int displayOrder, List<string> courses, DataManager dataManager) : base(false)
        {
            DataManager = dataManager;
            l_Tcourses = courses;

            // A custom page title under the key Courses wins; with no title map, or no such key,
            // the page is titled Courses.
            Title = DataManager.Options.PageTitles != null && DataManager.Options.PageTitles.Keys.Contains("Courses")
                ? DataManager.Options.PageTitles["Courses"] : "Courses";
            BackgroundColor = DataManager.Options.PageBackground;
            if (DataManager.Options.BackgroundImage != null)
            {
                BackgroundImage = DataManager.Options.BackgroundImage;
            }

            NavigationPage.SetHasBackButton(this, DataManager.Options.ShowNavbarButtons);
            NavigationPage.SetHasNavigationBar(this, DataManager.Options.ShowNavBarMenu);

            // Row 0 sizes to the search bar and row 1 takes the remaining height; the BoxView
            // fills row 0 behind the search frame with the page colour.
            Grid gr_Everything = new Grid
            {
                Padding = 0,
                RowSpacing = 0,
                RowDefinitions = {
                    new RowDefinition { Height = new GridLength(1, GridUnitType.Auto) },
                    new RowDefinition { Height = new GridLength(1, GridUnitType.Star) },
                },
                Children = {
                    new BoxView{BackgroundColor = DataManager.Options.PageBackground}
                }
            };

            // Disabled until DrawCourses first runs, so no search can trigger a redraw before data
            // is loaded.
            e_Search = new Entry()
            {
                BackgroundColor = DataManager.Options.SearchBar,
                TextColor = DataManager.Options.DarkText,
                PlaceholderColor = DataManager.Options.PlaceholderTextColour,
                IsEnabled = false,
                Placeholder = "Search",
                VerticalOptions = LayoutOptions.Center,
                Keyboard = Keyboard.Create(new KeyboardFlags())
            };

            // Each change logs the search text and rebuilds the whole list; filtering happens
            // inside DrawCourses rather than by hiding rows.
            e_Search.TextChanged += (sender, e) =>
            {
                DataManager.RecordActivity((int)DataManager.ActivityTypes.Search, "Courses - Search Text Changed - " + e_Search.Text);
                DrawCourses();
            };

            gr_Everything.Children.Add(new Frame
            {
                HasShadow = false,
                BackgroundColor = DataManager.Options.SearchBackground,
                Padding = 10,
                Content = e_Search
            });

            sl_CourseList = new StackLayout
            {
                Padding = 0,
                Spacing = 3
            };

            ScrollView sv_Content = new ScrollView
            {
                Padding = 0,
                Content = sl_CourseList
            };
            // The scroll view, spinner and empty label all share row 1 and overlap; DrawCourses
            // hides the spinner and shows the label only when no row was added.
            gr_Everything.Children.Add(sv_Content, 0, 1);

            ai_Loading = new ActivityIndicator
            {
                IsVisible = true,
                IsRunning = true,
                WidthRequest = 30,
                HeightRequest = 30,
                HorizontalOptions = LayoutOptions.Center,
                VerticalOptions = LayoutOptions.Center
            };

            gr_Everything.Children.Add(ai_Loading, 0, 1);

            lbl_NoCourses = new Label
            {
                Text = "No Courses",
                IsVisible = false,
                FontSize = 16,
                TextColor = DataManager.Options.DarkText,
                HorizontalOptions = LayoutOptions.Center,
                VerticalOptions = LayoutOptions.Center
            };

            gr_Everything.Children.Add(lbl_NoCourses, 0, 1);


            Content = gr_Everything;

            // An empty generic configuration list means nothing has loaded yet, so the full
            // request chain runs, starting with key 87 for the current multi-user; this path
            // expects DataManager.MultiUser to be set. Otherwise the lists already on DataManager
            // are drawn at once.
            if (DataManager.l_GenericConfig.Count == 0)
            {
                DataManager.DataAccess.CallProcedure(DataManager.SessionId, "GetGenericConfig",
                    new List<Param> { new Param("Parent_Id", DataManager.MultiUser.MultiId), new Param("Table_Id", 1), new Param("Key_Id", 87) },
                    new AsyncCallback(UpdateGenericConfigurationCompleted));
            }
            else
            {
                DrawCourses();
            }

        }

        /// <summary>
        /// Third step of the chain: stores the products-used list on DataManager and in this page,
        /// then asks for the user's valid products. An exception goes to the shared fault handler
        /// and the chain stops there.
        /// </summary>
        void GetProductsUsedCompleted(IAsyncResult result)
        {
            try
            {
                DataManager.l_ProductsUsed = DataManager.DataAccess.GetList<ProductsUsed>(result, true);
                l_productsUsed = DataManager.l_ProductsUsed;
                GetValidProducts();
            }
            catch (Exception ex)
            {
                DataManager.GenericFaultHandling(ex);
            }
        }

        /// <summary>
        /// Answer to the key 87 request; key 90 is fetched only when exactly one configuration row
        /// came back, so with zero or several rows this callback requests nothing further and no
        /// redraw follows from it.
        /// </summary>
        void UpdateGenericConfigurationCompleted(IAsyncResult result)
        {
            try
            {
                List<Generic_Configuration> l_UpdateGenericConfig = DataManager.DataAccess.GetList<Generic_Configuration>(result, true);

                if (l_UpdateGenericConfig.Count == 1)
                {
                    DataManager.DataAccess.CallProcedure(DataManager.SessionId, "GetGenericConfig",
                        new List<Param> { new Param("Parent_Id", DataManager.MultiUser.MultiId), new Param("Table_Id", 1), new Param("Key_Id", 90) },
                        new AsyncCallback(GetGenericConfiguration));
                }

            }
            catch (Exception ex)
            {
                DataManager.GenericFaultHandling(ex);
            }
        }

        /// <summary>
        /// Replaces the contents of the shared l_GenericConfig with copies of each returned row's
        /// key ID, ID and value. Once that list holds rows, a newly built page draws at once
        /// instead of running the chain. Then it requests the products used for this session.
        /// </summary>
        void GetGenericConfiguration(IAsyncResult result)
        {
            try
            {
                List<Generic_Configuration> l_GenericConfig = DataManager.DataAccess.GetList<Generic_Configuration>(result, true);

                DataManager.l_GenericConfig.Clear();

                foreach (Generic_Configuration genericConfig in l_GenericConfig)
                {
                    DataManager.l_GenericConfig.Add(new Generic_Configuration
                    {
                        Generic_Configuration_Key_Id = genericConfig.Generic_Configuration_Key_Id,
                        Id = genericConfig.Id,
                        Value = genericConfig.Value
                    });
                }

                DataManager.DataAccess.GetData("GetProductsUsed", new List<Param> { new Param("Session", DataManager.SessionId) }, new AsyncCallback(GetProductsUsedCompleted));
            }
            catch (Exception)
            {
            }
        }


        /// <summary>
        /// Starts one of two request chains depending on the user kind: a multi-user is checked
        /// first, a single user only when there is no multi-user. With neither, the flag stays
        /// false and no redraw is requested.
        /// </summary>
        public void GetValidProducts()
        {
            if (!b_GettingValidProds)
            {
                // The list is emptied here, before any answer arrives, so the callbacks below only
                // append to it.
                DataManager.l_ValidProducts.Clear();
                if (DataManager.MultiUser != null)
                {
                    b_GettingValidProds = true;
                    DataManager.DataAccess.CallProcedure(DataManager.SessionId, "GetMultiUserValidProducts",
                        new List<Param> { new Param("MultiUserId", DataManager.MultiUser.MultiUserId) },
                        new AsyncCallback(GetMultiUserValidProductsCompleted));
                }
                else if (DataManager.SingleUser != null)
                {
                    b_GettingValidProds = true;
                    DataManager.DataAccess.CallProcedure(DataManager.SessionId, "GetSingleUserValidProducts",
                        new List<Param> { new Param("SingleId", DataManager.SingleUser.SingleId) },
                        new AsyncCallback(GetSingleUserValidProductsCompleted));
                }
            }
        }

        /// <summary>
        /// First half of the multi-user chain: adds one ValidProduct per standard product with
        /// CustomCourseId 0, then asks for the user's custom courses. The in-flight flag stays set
        /// until that second answer.
        /// </summary>
        void GetMultiUserValidProductsCompleted(IAsyncResult result)
        {
            try
            {
                List<MultiUsersValidUsers_Employees_View> l_MultiUserValidUsers = DataManager.DataAccess.GetList<MultiUsersValidUsers_Employees_View>(result, true);

                foreach (var multiUserValidUser in l_MultiUserValidUsers)
                {
                    // The percentage is rounded to a whole number and read back as an int;
                    // Math.Round defaults to round-half-to-even, so 62.5 becomes 62 and 63.5
                    // becomes 64.
                    DataManager.l_ValidProducts.Add(new ValidProduct
                    {
                        ProductId = multiUserValidUser.ProductId,
                        CustomCourseId = 0,
                        CurrentStatus = multiUserValidUser.CurrentStatus,
                        PercentageComplete = int.Parse(Math.Round(multiUserValidUser.PercentageComplete, 0).ToString())
                    });
                }

                DataManager.DataAccess.CallProcedure(DataManager.SessionId, "GetMultiUsersValidCustomCourses",
                    new List<Param> { new Param("MultiUserId", DataManager.MultiUser.MultiUserId) },
                    new AsyncCallback(GetMultiUsersValidCustomCoursesCompleted));
            }
            catch (Exception ex)
            {
                DataManager.GenericFaultHandling(ex);
            }
        }

        /// <summary>
        /// Second half of the multi-user chain: clears the in-flight flag, appends custom courses
        /// with ProductId 0 and their custom course ID, then redraws.
        /// </summary>
        void GetMultiUsersValidCustomCoursesCompleted(IAsyncResult result)
        {
            try
            {
                b_GettingValidProds = false;
                List<MultiUsersValidCustomCourses_View> l_MultiUserValidCustomCourses = DataManager.DataAccess.GetList<MultiUsersValidCustomCourses_View>(result, true);

                foreach (var multiUserValidCustomCourse in l_MultiUserValidCustomCourses)
                {
                    // A missing percentage counts as 0 before the same rounding.
                    DataManager.l_ValidProducts.Add(new ValidProduct
                    {
                        ProductId = 0,
                        CustomCourseId = multiUserValidCustomCourse.CustomCoursesId,
                        CurrentStatus = multiUserValidCustomCourse.CurrentStatus,
                        PercentageComplete = int.Parse(Math.Round(multiUserValidCustomCourse.PercentageComplete.HasValue ? multiUserValidCustomCourse.PercentageComplete.Value : 0, 0).ToString())
                    });
                }

                // The redraw changes views, so it is posted to the main thread rather than run on
                // the callback's thread.
                Device.BeginInvokeOnMainThread(DrawCourses);
            }
            catch (Exception ex)
            {
                DataManager.GenericFaultHandling(ex);
            }
        }

        /// <summary>
        /// The single-user chain is one step: clears the flag, adds each product with
        /// CustomCourseId 0 using the same rounding as the multi-user case, then redraws on the
        /// main thread.
        /// </summary>
        void GetSingleUserValidProductsCompleted(IAsyncResult result)
        {
            try
            {
                b_GettingValidProds = false;
                List<SingleUsersValidUsers_View> l_SingleUserValidUsers = DataManager.DataAccess.GetList<SingleUsersValidUsers_View>(result, true);

                foreach (var singleUserValidUser in l_SingleUserValidUsers)
                {
                    DataManager.l_ValidProducts.Add(new ValidProduct
                    {
                        ProductId = singleUserValidUser.ProductId,
                        CustomCourseId = 0,
                        CurrentStatus = singleUserValidUser.CurrentStatus,
                        PercentageComplete = int.Parse(Math.Round(singleUserValidUser.PercentageComplete, 0).ToString())
                    });

                }

                Device.BeginInvokeOnMainThread(DrawCourses);
            }
            catch (Exception ex)
            {
                DataManager.GenericFaultHandling(ex);
            }
        }


        /// <summary>
        /// Rebuilds the list from scratch on every call. It hides the spinner, enables search and
        /// clears old rows. It then adds one row per products-used entry whose title matches the
        /// search text. The list starts transparent and fades in once all rows are added.
        /// </summary>
        void DrawCourses()
        {
            ai_Loading.IsRunning = false;
            ai_Loading.IsVisible = false;
            e_Search.IsEnabled = true;

            sl_CourseList.Children.Clear();
            sl_CourseList.Opacity = 0;

            //********** Custom Course Sorting **********

            // List that holds all valid courses

            List<ValidProduct> list = new List<ValidProduct>();

            //Adds to valid course list all courses that are in progress sorting them in order of percentage complete highest to lowest
            list.AddRange(DataManager.l_ValidProducts
                .Where(w => w.CustomCourseId == 0 && !(new string[] { "Not Started", "Complete", "Fail" }.Contains(w.CurrentStatus)))
                .OrderByDescending(o => o.PercentageComplete));

            //Adds to valid course list all courses that are not started, completed or failed sorting them by status

            list.AddRange(DataManager.l_ValidProducts
                .Where(w => w.CustomCourseId == 0 && (new string[] { "Not Started", "Complete", "Fail" }.Contains(w.CurrentStatus)))
                .OrderByDescending(o => o.CurrentStatus));

            // Adds custom courses to the valid courses list
            list.AddRange(DataManager.l_ValidProducts
                .Where(w => w.CustomCourseId > 0).OrderByDescending(o => o.CurrentStatus).ThenByDescending(t => t.PercentageComplete));

            //Gets list of product used sorted by Tcourses variable from console

            List<ProductsUsed> ll_productsUsed = DataManager.l_ProductsUsed
                .OrderBy(p => l_Tcourses.Contains(p.ProductId.ToString())).ToList().SortBy(l_Tcourses, c => c.ProductId.ToString()).ToList();

            //Gets the first valid course, in Tcourses order, whose current status is not complete.

            var nextValidCourse = DataManager.l_ValidProducts.ToList().SortBy(l_Tcourses, c => c.ProductId.ToString()).Where(v => v.CurrentStatus != "Complete").FirstOrDefault();

            // Rows follow the order of ll_productsUsed; for each entry the matching products-used
            // record is looked up again by product ID and custom course ID, taking the first one
            // found.
            foreach (var v_product in ll_productsUsed)
            {
                var productUsed = DataManager.l_ProductsUsed.Where(f => f.ProductId == v_product.ProductId && f.CustomCourseId == v_product.CustomCourseId)
                    .OrderBy(o => o.ProductId > 0).ThenBy(o => o.ProductId).FirstOrDefault();

                if (productUsed != null)
                {
                    // Case-insensitive substring match; an empty or null search text matches every
                    // title.
                    if (productUsed.Title.ToLower().Contains((e_Search.Text != null ? e_Search.Text.ToLower() : "")))
                    {
                        // Row colour alternates by how many rows exist before this one: the first
                        // row (0 existing) gets background 1, the second gets background 2.
                        Grid gr = new Grid
                        {
                            HeightRequest = 60,
                            Padding = 0,
                            ColumnSpacing = 5,
                            RowSpacing = 0,
                            BackgroundColor = sl_CourseList.Children.Count % 2 == 0 ? DataManager.Options.AlternatingRowBackground1 : DataManager.Options.AlternatingRowBackground2,
                            ColumnDefinitions = {
                                new ColumnDefinition { Width = new GridLength(60, GridUnitType.Absolute) },
                                new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) },
                                new ColumnDefinition { Width = new GridLength(60, GridUnitType.Absolute) },
                            },
                            RowDefinitions = {
                                new RowDefinition { Height = new GridLength(59, GridUnitType.Absolute) },
                                new RowDefinition { Height = new GridLength(1, GridUnitType.Absolute) },
                            },
                            Children = {
                                new CachedImage
                                {
                                    WidthRequest = 100,
                                    DownsampleWidth = 100,
                                    HeightRequest = 10.2,
                                    DownsampleHeight = 100,
                                    Source = HelperMethods.GetUrl(productUsed.CustomCourseId > 0 ? productUsed.ImageUrl : productUsed.IconUrl)
                                },

                                {
                                    new Label
                                    {
                                        Text = productUsed.Title,
                                        TextColor = DataManager.Options.DarkText,
                                        HorizontalOptions = LayoutOptions.Start,
                                        VerticalOptions = LayoutOptions.Center,
                                        FontSize = 14
                                    }, 1 , 0
                                }
                            }
                        };

                        // ClassId joins product ID and custom course ID, so product 12 with no
                        // custom course gives 12-0; row 0 of this button holds the icon and the
                        // 25-unit row 1 holds its caption.
                        Grid g_Btn = new Grid
                        {
                            ClassId = v_product.ProductId + "-" + v_product.CustomCourseId,
                            Padding = 0,
                            ColumnSpacing = 0,
                            RowSpacing = 0,
                            BackgroundColor = DataManager.Options.DarkGrey,
                            RowDefinitions =
                                {
                                    new RowDefinition {Height = new GridLength(1, GridUnitType.Star)},
                                    new RowDefinition {Height = new GridLength(25, GridUnitType.Absolute)}
                                }
                        };



                        //******** CODE TO GET CURRENT STATUS and COLOUR********


                        var validProduct = DataManager.l_ValidProducts.Where(v => v.ProductId == v_product.ProductId && v.CustomCourseId == v_product.CustomCourseId).FirstOrDefault();

                        // The button is built and the row added only inside this branch, so when
                        // every valid product is Complete, or there are none, no row is added and
                        // the No Courses label shows.
                        if (nextValidCourse != null)
                        {
                            int nvp = nextValidCourse.ProductId;

                            // currentCourseTitle is set only on the row whose product is the next
                            // course; currentCourseProductID gets the same value on every row.
                            if (productUsed.ProductId == nvp)
                            {
                                currentCourseTitle = productUsed.Title;
                            }
                            currentCourseProductID = nvp;

                            // A product listed as used but absent from the valid list gets an
                            // empty status, which the switch below leaves as Start.
                            if (validProduct == null)
                            {
                                validProduct = new ValidProduct()
                                {
                                    PercentageComplete = 0,
                                    CurrentStatus = ""
                                };
                            }

                            // Defaults for any status the switch does not name, such as Not
                            // Started or an empty status.
                            string s_Icon = "StartCourseIcon.png";
                            string s_Btn = "Start";

                            switch (validProduct.CurrentStatus)
                            {
                                // Complete and Pass share the passed icon and the Pass caption.
                                case "Complete":
                                case "Pass":
                                    s_Icon = "PassedCourseIcon.png";
                                    s_Btn = "Pass";
                                    break;
                                case "Fail":
                                    s_Icon = "FailedCourseIcon.png";
                                    s_Btn = "Fail";
                                    break;
                                case "Part Complete":
                                case "Incomplete":
                                    {
                                        // Part Complete and Incomplete pick a progress icon in
                                        // steps of ten. Up to and including 20 keeps icon 10; each
                                        // later test overwrites it, so 25 gives icon 20, 90 gives
                                        // icon 80 and 95 gives icon 90.
                                        s_Icon = "ResumeCourseIcon10.png";
                                        if (validProduct.PercentageComplete > 20 && validProduct.PercentageComplete <= 30)
                                        {
                                            s_Icon = "ResumeCourseIcon20.png";
                                        }
                                        if (validProduct.PercentageComplete > 30 && validProduct.PercentageComplete <= 40)
                                        {
                                            s_Icon = "ResumeCourseIcon30.png";
                                        }
                                        if (validProduct.PercentageComplete > 40 && validProduct.PercentageComplete <= 50)
                                        {
                                            s_Icon = "ResumeCourseIcon40.png";
                                        }
                                        if (validProduct.PercentageComplete > 50 && validProduct.PercentageComplete <= 60)
                                        {
                                            s_Icon = "ResumeCourseIcon50.png";
                                        }
                                        if (validProduct.PercentageComplete > 60 && validProduct.PercentageComplete <= 70)
                                        {
                                            s_Icon = "ResumeCourseIcon60.png";
                                        }
                                        if (validProduct.PercentageComplete > 70 && validProduct.PercentageComplete <= 80)
                                        {
                                            s_Icon = "ResumeCourseIcon70.png";
                                        }
                                        if (validProduct.PercentageComplete > 80 && validProduct.PercentageComplete <= 90)
                                        {
                                            s_Icon = "ResumeCourseIcon80.png";
                                        }
                                        if (validProduct.PercentageComplete > 90)
                                        {
                                            s_Icon = "ResumeCourseIcon90.png";
                                        }
                                        s_Btn = "Resume";
                                        break;
                                    }
                            }

                            // Icons are embedded resources named under
                            // Bravatec.Xamarin.Shell.Images, so a new icon name must match a
                            // resource in that namespace.
                            g_Btn.Children.Add(new Image
                            {
                                WidthRequest = 24,
                                HeightRequest = 24,
                                Aspect = Aspect.AspectFit,
                                Source = ImageSource.FromResource("Bravatec.Xamarin.Shell.Images." + s_Icon),
                                HorizontalOptions = LayoutOptions.Center,
                                VerticalOptions = LayoutOptions.End
                            });
                            g_Btn.Children.Add(new Label
                            {
                                Text = s_Btn,
                                TextColor = DataManager.Options.LightText,
                                FontSize = 12,
                                HorizontalOptions = LayoutOptions.Center,
                                VerticalOptions = LayoutOptions.Center
                            }, 0, 1);

                            // The tap flashes the button, then picks the launch kind. HTML5Live
                            // equal to 1 launches as non-SCORM; otherwise a non-blank SCORM launch
                            // URL launches as SCORM. With neither, the attempt is logged and an
                            // alert is shown instead.
                            g_Btn.GestureRecognizers.Add(
                                new TapGestureRecognizer
                                {
                                    Command = new Command(x =>
                                    {
                                        g_Btn.Opacity = 0.5;
                                        g_Btn.FadeTo(1, 250);

                                        if (productUsed.HTML5Live == 1)
                                        {
                                            CheckConnectionBeforeLaunch(v_product.ProductId, productUsed.CustomCourseId, productUsed.Title, false);
                                        }
                                        else if (!string.IsNullOrWhiteSpace(productUsed.ScormLaunchUrl))
                                        {
                                            CheckConnectionBeforeLaunch(v_product.ProductId, productUsed.CustomCourseId, productUsed.Title, true);
                                        }
                                        else
                                        {
                                            DataManager.RecordActivity((int)DataManager.ActivityTypes.ButtonNavigation, "Courses - Attempted Launch ProductId:" + productUsed.ProductId);
                                            DisplayAlert("This course is not yet available on this platform.", "You need to take this course on a Silverlight enabled computer.", "OK");
                                        }
                                    })
                                });

                            gr.Children.Add(g_Btn, 2, 0);

                            #region Underscore

                            // Only the Loungers branding gets a one-unit divider in the grid's
                            // second row, spanning all three columns.
                            if (DataManager.Options.BrandingName == "Loungers")
                            {
                                // Add line at bottom for dividing products
                                BoxView bv_Line = new BoxView
                                {
                                    BackgroundColor = DataManager.Options.MenuButtonText
                                };

                                gr.Children.Add(bv_Line, 0, 1);
                                Grid.SetColumnSpan(bv_Line, 3);
                            }
                            #endregion   
                            sl_CourseList.Children.Add(gr);
                        }
                    }
                }
            }

            // Fades back in from the opacity of 0 set at the start of the redraw.
            sl_CourseList.FadeTo(1, 250);
            lbl_NoCourses.IsVisible = sl_CourseList.Children.Count == 0;
        }

        /// <summary>
        /// Reads the connection state as a string from the platform settings service. No connection
        /// shows an alert, cellular asks the user before launching, and any other value launches at
        /// once. Alerts are posted to the main thread.
        /// </summary>
        private void CheckConnectionBeforeLaunch(int ProductId, int CustomCourseId, string Title, bool Scorm)
        {
            if (DependencyService.Get<ISettingsManager>().InternetConnectionStatus() == "no connection")
            {
                Device.BeginInvokeOnMainThread(() =>
                {
                    DisplayAlert("No internet connection", "You must have an internet connection to use this app", "OK");
                });
            }
            else if (DependencyService.Get<ISettingsManager>().InternetConnectionStatus() == "cellular")
            {
                Device.BeginInvokeOnMainThread(async () =>
                {
                    // With two buttons DisplayAlert returns true for Continue, so only that choice
                    // launches.
                    var action = await DisplayAlert("Warning", "We recommend courses are taken on a WiFi connection as they may use a large amount of data", "Continue", "Cancel");
                    if (action)
                    {
                        LaunchCourse(ProductId, CustomCourseId, Title, Scorm);
                    }
                });
            }
            else
            {
                LaunchCourse(ProductId, CustomCourseId, Title, Scorm);
            }
        }

        /// <summary>
        /// &amp;&amp; binds tighter than ||, so the course is refused when no valid product has
        /// this product ID, or when one of its entries is not Complete and it isn't
        /// currentCourseProductID. With the next course at 5: tapping 8 while Incomplete is
        /// refused, tapping 8 once Complete opens it, and tapping 5 opens it.
        /// </summary>
        private void LaunchCourse(int ProductId, int CustomCourseId, string Title, bool Scorm)
        {
            if (DataManager.l_ValidProducts.FirstOrDefault(p => p.ProductId == ProductId) == null
                || DataManager.l_ValidProducts.Count(v => v.CurrentStatus != "Complete" && v.ProductId == ProductId) >= 1
                && ProductId != currentCourseProductID)
            {
                DisplayAlert("To view this course", "Please ensure that you have passed the following course: " + currentCourseTitle, "OK");
            }
            else
            {
                DataManager.RecordActivity((int)DataManager.eActivities.Courses_Launch_1, ("Courses - Launch ProductId:" + ProductId));

                // A missing user kind is sent as 0.
                String SingleId = DataManager.SingleUser != null ? DataManager.SingleUser.SingleId.ToString() : "0";
                String MultiId = DataManager.MultiUser != null ? DataManager.MultiUser.MultiUserId.ToString() : "0";

                // Key format is course-single-multi, using the custom course ID when there is one:
                // custom course 7 for multi-user 3 gives 7-0-3, product 12 for single user 5 gives
                // 12-5-0.
                string s_ProductIdCustomCourseId = (CustomCourseId > 0 ? CustomCourseId.ToString() : ProductId.ToString()) + "-" + SingleId + "-" + MultiId;

                s_LaunchedCourseTitle = Title;

                // The Guid value is a launch label: Custom when a custom course ID is given, else
                // Scorm, else MIRIVOSystems for that branding, followed by the device OS.
                DataManager.DataAccess.GetData("SsoSet",
                    new List<Param>
                    {
                        new Param("Session", DataManager.SessionId),
                        new Param("Key", s_ProductIdCustomCourseId),
                        new Param("Guid",  "Launch " + (CustomCourseId > 0 ? "Custom " : Scorm ? "Scorm " : (DataManager.Options.BrandingName == "MIRIVOSystems" ? "MIRIVOSystems" : "")) + "Course inside app - " + Device.OS)
                    },
                    new AsyncCallback((result) =>
                    {
                        try
                        {
                            // The returned string is the single sign-on value placed in the course
                            // URL.
                            string s_SsoGuid = DataManager.DataAccess.GetObject<StringResult>(result).Value;

                            Device.BeginInvokeOnMainThread(() =>
                            {
                                // The viewer is pushed first and its web view source set
                                // afterwards; the URL path is chosen with SCORM first, then custom
                                // course, then the standard course page.
                                CourseViewer cv_CourseWindow = new CourseViewer(DataManager, s_LaunchedCourseTitle);
                                Navigation.PushAsync(cv_CourseWindow);
                                if (Scorm)
                                {
                                    cv_CourseWindow.wv_WebView.Source = DataManager.Options.ConsoleRootUrl + "/ScormLaunchFramed.aspx?SSO=" + s_SsoGuid + "";
                                }
                                else if (CustomCourseId > 0)
                                {
                                    cv_CourseWindow.wv_WebView.Source = DataManager.Options.ConsoleRootUrl + "/customcourse/?sso=" + s_SsoGuid + "";
                                }
                                else
                                {
                                    cv_CourseWindow.wv_WebView.Source = DataManager.Options.ConsoleRootUrl + "/course/squirrel.aspx?sso=" + s_SsoGuid + "";
                                }
                            });
                        }
                        catch (Exception ex)
                        {
                            DataManager.GenericFaultHandling(ex);
                        }
                    }));
            }
        }

        /// <summary>
        /// Each time the page shows, a multi-user reloads the chain from key 87, so statuses and
        /// percentages are fetched again after returning from CourseViewer. The constructor may
        /// start the same chain, and b_GettingValidProds keeps the valid-products step from
        /// overlapping.
        /// </summary>
        protected override void OnAppearing()
        {
            base.OnAppearing();

            if (DataManager.MultiUser != null)
            {
                DataManager.DataAccess.CallProcedure(DataManager.SessionId, "GetGenericConfig",
                new List<Param> { new Param("Parent_Id", DataManager.MultiUser.MultiId), new Param("Table_Id", 1), new Param("Key_Id", 87) },
                new AsyncCallback(UpdateGenericConfigurationCompleted));
            }
        }

        /// <summary>
        /// Same logging and redraw as the handler attached in the constructor, in the shape of a
        /// TextChanged event handler.
        /// </summary>
        void SearchTextChanged(object sender, TextChangedEventArgs e)
        {
            DataManager.RecordActivity((int)DataManager.ActivityTypes.Search, "Courses - Search Text Changed - " + e_Search.Text);
            DrawCourses();
        }
    }
}
