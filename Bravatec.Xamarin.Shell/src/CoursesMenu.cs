/*
 * Builds a page of course categories. It loads category configuration and the user's course
 * progress through a chain of asynchronous server calls, then draws one card per category showing
 * a completion count, a percentage and a progress bar. The chain runs from the constructor to
 * UpdateGenericConfigurationCompleted, GetGenericConfiguration, GetProductsUsedCompleted,
 * GetValidProducts, the multi-user or single-user completion callbacks, and finally
 * drawCatogories. Results are kept on the shared DataManager lists (l_GenericConfig,
 * l_ProductsUsed, l_ValidProducts), so a page built with an already filled DataManager draws
 * straight from them. A card opens its category only when every matched product of the category
 * ordered before it is passed or complete, and CheckConnectionBeforeLaunch and LaunchCourse open a
 * single course in a web view after getting a sign-on token.
 */
using System;
using System.Collections.Generic;
using Xamarin.Forms;
using Bravatec.Xamarin.Forms;
using System.Linq;
using System.Threading;

namespace Bravatec.Xamarin.Shell
{
    /// <summary>
    /// The page derives from MenuContainerPage and passes false to its base constructor; its fields
    /// hold the controls that the asynchronous callbacks later update.
    /// </summary>
    public class CoursesMenu : Bravatec.Xamarin.Forms.Menu.MenuContainerPage
    {
        /// <summary>
        /// Shared state holder: supplies options, session id, user objects, the data access layer
        /// and the lists this page fills and reads.
        /// </summary>
        private DataManager DataManager;
        private Entry e_Search;
        private StackLayout sl_CourseList;
        private MultiUserExtended mu_MultiUser;

        private ActivityIndicator ai_Loading;
        private Label lbl_NoCourses;

        /// <summary>
        /// Title of the most recent LaunchCourse call; the sign-on callback reads this field rather
        /// than its own parameter, so it always shows the latest launch's title.
        /// </summary>
        private string s_LaunchedCourseTitle = "";
        /// <summary>
        /// Set while a valid-products request chain is in flight so GetValidProducts ignores repeat
        /// calls; it is reset at the start of the last callback of each chain (the custom-courses
        /// callback for multi users, the single-user callback otherwise).
        /// </summary>
        private bool b_GettingValidProds = false;

        public BoxView progressPercentageBar;

        public Generic_Configuration_Keys GenericConfigKeys;
        public Generic_Configuration_Tables GenericConfigTables;
        public Generic_Configuration GenericConfig;
        private List<Generic_Configuration_Keys> l_GenericConfigKeys = new List<Generic_Configuration_Keys>();
        private List<Generic_Configuration_Tables> l_GenericConfigTables = new List<Generic_Configuration_Tables>();
        private List<Generic_Configuration> l_GenericConfig = new List<Generic_Configuration>();
        private bool b_GettingValidConfigs = false;
        /// <summary>
        /// Tap guard shared by every category card: 0 when idle, 1 while a tap is being handled,
        /// swapped atomically with Interlocked so only one card's tap runs at a time.
        /// </summary>
        private int _isBusy;

        public CoursesMenu(DataManager dataManager): base(false)
        {
            #region page elements
            // DataManager must be assigned first, as every following step reads its Options.
            DataManager = dataManager;
            Title = "Menu";
            BackgroundColor = DataManager.Options.PageBackground;

            progressPercentageBar = new BoxView
            {
                Color = Color.Purple,          
                HeightRequest = 10,
                WidthRequest = 20,
                BackgroundColor = Color.Yellow              
            };            

            // Only a configured image replaces the page's background image; otherwise the base
            // page's value stays.
            if (DataManager.Options.BackgroundImage != null)
            {
                BackgroundImage = DataManager.Options.BackgroundImage;
            }

            // Back button and navigation bar visibility both come from the options.
            NavigationPage.SetHasBackButton(this, DataManager.Options.ShowNavbarButtons);
            NavigationPage.SetHasNavigationBar(this, DataManager.Options.ShowNavBarMenu);

            // Three auto-height rows and three columns; the outer columns are 0.1 units wide, so
            // the star middle column takes almost all the width and holds every visible control.
            Grid mainGrid = new Grid
            {
                Padding = 0,
                RowSpacing = 0
            };

            mainGrid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(1, GridUnitType.Auto) });
            mainGrid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(1, GridUnitType.Auto) });
            mainGrid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(1, GridUnitType.Auto) });

            mainGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(0.1, GridUnitType.Absolute) });
            mainGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
            mainGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(0.1, GridUnitType.Absolute) });

            // Added without a row or column, so it sits at cell 0,0, the narrow left column.
            mainGrid.Children.Add(new BoxView
            {
                BackgroundColor = DataManager.Options.PageBackground
            });

            sl_CourseList = new StackLayout
            {
                Padding = 0,
                Spacing = 3
            };

            // The scrolling course list fills row 0 of the middle column; drawCatogories appends
            // the cards to sl_CourseList.
            mainGrid.Children.Add(new ScrollView
            {
                Padding = 0,
                Content = sl_CourseList
            }, 1, 0);
            
            // The spinner and the No Courses label share cell 1,1; they start as spinner shown and
            // label hidden, and the callbacks and drawCatogories flip them.
            ai_Loading = new ActivityIndicator { IsVisible = true, IsRunning = true, WidthRequest = 60, HeightRequest = 60, HorizontalOptions = LayoutOptions.Center, VerticalOptions = LayoutOptions.Center };
            mainGrid.Children.Add(ai_Loading, 1, 1);

            lbl_NoCourses = new Label { Text = "No Courses", IsVisible = false, FontSize = 16, TextColor = DataManager.Options.DarkText, HorizontalOptions = LayoutOptions.Center, VerticalOptions = LayoutOptions.Center };
            mainGrid.Children.Add(lbl_NoCourses, 1, 1);

            Content = mainGrid;
            #endregion

            // Config is fetched only once per DataManager: when l_GenericConfig already has
            // entries, the server chain is skipped and categories are drawn at once from the lists
            // already on the DataManager, including whatever l_ValidProducts holds from earlier.
            if (DataManager.l_GenericConfig.Count == 0)
            {
                // First step of the load chain; the reply goes to
                // UpdateGenericConfigurationCompleted, and Parent_Id is taken from the multi-user
                // object.
                DataManager.DataAccess.CallProcedure(DataManager.SessionId, "GetGenericConfig", new List<Param>
                {
                    new Param("Parent_Id", DataManager.MultiUser.MultiId), //MultiId
                    new Param("Table_Id", 1),
                    new Param("Key_Id", 87)
                }, UpdateGenericConfigurationCompleted);
            }
            else
            {
                drawCatogories();
            }

            //change back to default background
            BackgroundColor = Color.FromRgb(217, 217, 217);
        }

        #region generic configuration stuff
        /// <summary>
        /// Gate step: loading only continues when the key-87 query returns exactly one row; zero or
        /// several rows end the chain and show the No Courses label in place of the spinner. The
        /// returned rows themselves are not kept.
        /// </summary>
        private void UpdateGenericConfigurationCompleted(IAsyncResult result)
        {
            try
            {
                List<Generic_Configuration> l_keys = DataManager.DataAccess.GetList<Generic_Configuration>(result);
                if (l_keys.Count == 1)
                {
                    DataManager.DataAccess.CallProcedure(DataManager.SessionId, "GetGenericConfig", new List<Param>
                    {
                        new Param("Parent_Id", DataManager.MultiUser.MultiId), //MultiId
                        new Param("Table_Id", 1),
                        new Param("Key_Id", 90)
                    }, GetGenericConfiguration);
                }
                else
                {
                    // UI changes are posted to the main thread because this runs inside a
                    // data-access callback.
                    Device.BeginInvokeOnMainThread(() => {
                        lbl_NoCourses.IsVisible = true;

                        ai_Loading.IsRunning = false;
                        ai_Loading.IsVisible = false;
                    });
                }
            }
            catch (Exception exc)
            {
                DataManager.GenericFaultHandling(exc);
            }
        }

        /// <summary>
        /// Copies each key-90 config row (key id, id and value) into DataManager.l_GenericConfig,
        /// which drawCatogories later parses into categories, then asks for the products used in
        /// this session.
        /// </summary>
        private void GetGenericConfiguration(IAsyncResult result)
        {
            try
            {
                List<Generic_Configuration> l_Configs = DataManager.DataAccess.GetList<Generic_Configuration>(result);
                foreach(Generic_Configuration Config in l_Configs)
                {
                    // Rows are appended to the shared list, which was empty when the constructor
                    // started this chain.
                    DataManager.l_GenericConfig.Add(new Generic_Configuration
                    {
                        Generic_Configuration_Key_Id = Config.Generic_Configuration_Key_Id,
                        Id = Config.Id,
                        Value = Config.Value
                    });
                }
                
                // Uses GetData with the session id as a parameter, unlike the CallProcedure calls;
                // its reply feeds GetProductsUsedCompleted.
                DataManager.DataAccess.GetData("GetProductsUsed", new List<Param>
                {
                    new Param("Session", DataManager.SessionId)
                }, GetProductsUsedCompleted);
            }
            catch (Exception exc)
            {
                // On failure the exception goes to the DataManager handler, and the page then
                // stops the spinner and shows No Courses.
                DataManager.GenericFaultHandling(exc);
                Device.BeginInvokeOnMainThread(() => {
                    lbl_NoCourses.IsVisible = true;

                    ai_Loading.IsRunning = false;
                    ai_Loading.IsVisible = false;
                });
            }
        }

        /// <summary>
        /// Stores the products-used reply on the DataManager and then starts the valid-products
        /// fetch, which ends in drawing the cards.
        /// </summary>
        private void GetProductsUsedCompleted(IAsyncResult result)
        {
            try
            {
                DataManager.l_ProductsUsed = DataManager.DataAccess.GetList<ProductsUsed>(result);

                GetValidProducts();
            }
            catch (Exception exc)
            {
                DataManager.GenericFaultHandling(exc);
            }
        }
        #endregion


        /// <summary>
        /// Rebuilds DataManager.l_ValidProducts: it clears the list, then takes the multi-user path
        /// when MultiUser is set, otherwise the single-user path; with neither user set the list
        /// stays empty and nothing is drawn. A call made while the flag is set does nothing, not
        /// even the clear.
        /// </summary>
        public void GetValidProducts()
        {
            if (!b_GettingValidProds)
            {
                // Cleared before the request, so until the callbacks finish, readers see an empty
                // or partial list.
                DataManager.l_ValidProducts.Clear();
                if (DataManager.MultiUser != null)
                {
                    b_GettingValidProds = true;
                    DataManager.DataAccess.CallProcedure(DataManager.SessionId, "GetMultiUserValidProducts", new List<Param>
                    {
                        new Param("MultiUserId", DataManager.MultiUser.MultiUserId)
                    }, GetMultiUserValidProductsCompleted);
                }
                else if (DataManager.SingleUser != null)
                {
                    b_GettingValidProds = true;
                    DataManager.DataAccess.CallProcedure(DataManager.SessionId, "GetSingleUserValidProducts", new List<Param>
                    {
                        new Param("SingleId", DataManager.SingleUser.SingleId)
                    }, GetSingleUserValidProductsCompleted);
                }
            }
        }

        /// <summary>
        /// First of two multi-user steps: adds one ValidProduct per standard product with
        /// CustomCourseId 0, then requests the custom courses; the busy flag stays set until the
        /// second step.
        /// </summary>
        private void GetMultiUserValidProductsCompleted(IAsyncResult result)
        {
            try
            {
                List<MultiUsersValidUsers_Employees_View> l_ValidUsers_Employees = DataManager.DataAccess.GetList<MultiUsersValidUsers_Employees_View>(result);


                foreach (MultiUsersValidUsers_Employees_View validUserEmployee in l_ValidUsers_Employees)
                {
                    // The percentage is rounded to a whole number and parsed back to int;
                    // Math.Round sends halves to the even neighbour by default, so 66.5 becomes 66
                    // and 67.5 becomes 68.
                    DataManager.l_ValidProducts.Add(new ValidProduct
                    {
                        ProductId = validUserEmployee.ProductId,
                        CustomCourseId = 0,
                        CurrentStatus = validUserEmployee.CurrentStatus,
                        PercentageComplete = int.Parse(Math.Round(validUserEmployee.PercentageComplete, 0).ToString())
                    });
                }


                // Chained here so custom courses are appended after the standard products in the
                // same list.
                DataManager.DataAccess.CallProcedure(DataManager.SessionId, "GetMultiUsersValidCustomCourses", new List<Param>
                {
                    new Param("MultiUserId", DataManager.MultiUser.MultiUserId)
                }, GetMultiUsersValidCustomCoursesCompleted);
            }
            catch (Exception exc)
            {
                DataManager.GenericFaultHandling(exc);
            }
        }

        /// <summary>
        /// Second multi-user step: clears the busy flag, appends the custom courses, then draws on
        /// the main thread.
        /// </summary>
        private void GetMultiUsersValidCustomCoursesCompleted(IAsyncResult result)
        {
            try
            {
                b_GettingValidProds = false;

                List<MultiUsersValidCustomCourses_View> l_ValidCustom = DataManager.DataAccess.GetList<MultiUsersValidCustomCourses_View>(result);
                foreach (MultiUsersValidCustomCourses_View validCustom in l_ValidCustom)
                {
                    // ProductId is 0 for custom courses, and drawCatogories matches on ProductId
                    // strings, so these entries only count under a course list that contains "0".
                    DataManager.l_ValidProducts.Add(new ValidProduct
                    {
                        ProductId = 0,
                        CustomCourseId = validCustom.CustomCoursesId,
                        CurrentStatus = validCustom.CurrentStatus,
                        PercentageComplete = int.Parse(Math.Round(validCustom.PercentageComplete ?? 0, 0).ToString())
                    });
                }

                Device.BeginInvokeOnMainThread(drawCatogories);
            }
            catch (Exception exc)
            {
                DataManager.GenericFaultHandling(exc);
            }
        }

        /// <summary>
        /// The single-user path has only one request: it clears the busy flag, adds the standard
        /// products and draws on the main thread.
        /// </summary>
        private void GetSingleUserValidProductsCompleted(IAsyncResult result)
        {
            try
            {
                b_GettingValidProds = false;

                List<SingleUsersValidUsers_View> l_ValidUsers_Employees = DataManager.DataAccess.GetList<SingleUsersValidUsers_View>(result);
                foreach (SingleUsersValidUsers_View validUserEmployee in l_ValidUsers_Employees)
                {
                    DataManager.l_ValidProducts.Add(new ValidProduct
                    {
                        ProductId = validUserEmployee.ProductId,
                        CustomCourseId = 0,
                        CurrentStatus = validUserEmployee.CurrentStatus,
                        PercentageComplete = int.Parse(Math.Round(validUserEmployee.PercentageComplete, 0).ToString())
                    });
                }

                Device.BeginInvokeOnMainThread(drawCatogories);
            }
            catch (Exception exc)
            {
                DataManager.GenericFaultHandling(exc);
            }
        }

        /// <summary>
        /// Parses each config value into a display order and a product-id list, sorts the
        /// categories by order and builds one tappable card per category, taking names, details and
        /// descriptions from three fixed arrays by position. Each card shows total courses, the
        /// completed count and a percentage bar derived from DataManager.l_ValidProducts.
        /// </summary>
        private void drawCatogories()
        {
            // Titles follow drawing position, not the key: the first card drawn gets index 0, and
            // any card after the third gets empty text.
            string[] courseNames = { "ECL", "Thor Cluster", "Roxie Cluster" };
            string[] courseDetails = { "ECL Development using ECL IDE", "Data Refinery", "Data Delivery" };
            string[] descriptions = { "", "Extraction Transformation Loading", "High Performance Highly Concurrent Real-time Delivery" };

            ai_Loading.IsRunning = false;
            ai_Loading.IsVisible = false;

            // Clearing lets this method run again without duplicating cards; the list starts
            // invisible and is faded back in at the end.
            sl_CourseList.Children.Clear();
            sl_CourseList.Opacity = 0;

            Dictionary<int, List<string>> courseRoot = new Dictionary<int, List<string>>();
            int i_count = 0;
            foreach (Generic_Configuration gc in DataManager.l_GenericConfig)
            {
                // Each config value is read as "order-course,course,...". For example "2-101,102"
                // gives order 2 and the product ids "101" and "102". A value with no course part
                // after the "-" gets an empty course list.
                List<string> l_courses = gc.Value.Contains("-") && gc.Value.Split(new[] { "-" }, StringSplitOptions.RemoveEmptyEntries).Length > 1 ? gc.Value.Split(new[] { "-" }, StringSplitOptions.RemoveEmptyEntries)[1].Split(new[] { "," }, StringSplitOptions.RemoveEmptyEntries).ToList() : new List<string>();
                // The order key is the text before the first "-", or the whole value when there is
                // none, so "3" gives key 3 with an empty list; a non-numeric prefix makes
                // int.Parse throw.
                int i_key = int.Parse(gc.Value.Split(new[] { "-" }, StringSplitOptions.RemoveEmptyEntries)[0]);

                // Duplicate orders are moved up by one until free, so "2-101" and "2-102" become
                // keys 2 and 3. After 20 such steps, the 21st try is replaced by a random key from
                // 300000 to 499999, which sorts after the normal orders.
                int i_Attempts = 0;
                int i_MaxAttempts = 20;
                while (courseRoot.ContainsKey(i_key))
                {
                    i_key = i_key + 1;

                    if (i_Attempts == i_MaxAttempts)
                    {
                        i_key = new Random().Next(300000, 500000);
                        break;
                    }

                    i_Attempts += 1;
                }

                courseRoot.Add(i_key, l_courses);
            }

            // Cards are drawn in ascending key order, and the tap handler uses the same ordering
            // to find the previous category.
            foreach (KeyValuePair<int, List<string>> keyPair in courseRoot.OrderBy(cr => cr.Key))
            {
                int displayOrder = keyPair.Key;
                // A copy of the product-id list, captured by the tap handler and passed to
                // MIRIVOCourses.
                List<string> l_courses = keyPair.Value.ToList();



                #region Categories
                // Number of valid products whose ProductId, as a string, appears in this
                // category's list.
                string s_totalCourses = DataManager.l_ValidProducts.Count(p => l_courses.Contains(p.ProductId.ToString())).ToString();

                //whole frame holder
                Frame g_frame = new Frame
                {
                    Padding = 0,
                    OutlineColor = Color.Transparent,
                    Margin = 7.5,
                    HasShadow = true,
                    BackgroundColor = Color.White,
                    ClassId = displayOrder.ToString()
                };

                // One recognizer per card; which element it is attached to depends on the platform
                // further down.
                TapGestureRecognizer tapGesture = new TapGestureRecognizer();

                // Transparent overlay added after the info grid in the same cell, so it lies on
                // top and receives taps on Android.
                BoxView outlineBox = new BoxView
                {
                    BackgroundColor = Color.Transparent
                };

                //creating info holder
                Grid g_infoHolder = new Grid()
                {
                    Padding = 0,
                    ColumnSpacing = 5,
                    RowSpacing = 0,
                    BackgroundColor = sl_CourseList.Children.Count % 2 == 0 ? DataManager.Options.AlternatingRowBackground1 : DataManager.Options.AlternatingRowBackground2,
                };

                g_infoHolder.RowDefinitions.Add(new RowDefinition { Height = new GridLength(50, GridUnitType.Auto) });
                g_infoHolder.RowDefinitions.Add(new RowDefinition { Height = new GridLength(15, GridUnitType.Auto) });
                g_infoHolder.RowDefinitions.Add(new RowDefinition { Height = new GridLength(15, GridUnitType.Auto) });
                g_infoHolder.RowDefinitions.Add(new RowDefinition { Height = new GridLength(45, GridUnitType.Absolute) });
                g_infoHolder.RowDefinitions.Add(new RowDefinition { Height = new GridLength(35, GridUnitType.Absolute) });
                g_infoHolder.RowDefinitions.Add(new RowDefinition { Height = new GridLength(30, GridUnitType.Auto) });

                g_infoHolder.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });


                // Dark strip for row 3 of the card: total courses in column 0 on the left and the
                // percentage in column 2 on the right, with filler BoxViews in the other cells.
                Grid g_progressBarHolder = new Grid
                {
                    Padding = new Thickness(15, 0),
                    RowSpacing = 0,
                    ColumnSpacing = 0
                };

                g_progressBarHolder.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(0.5, GridUnitType.Star) });        
                g_progressBarHolder.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(0.3, GridUnitType.Star) });
                g_progressBarHolder.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(0.2, GridUnitType.Star) });

                g_progressBarHolder.RowDefinitions.Add(new RowDefinition { Height = new GridLength(0.2, GridUnitType.Star) });
                g_progressBarHolder.RowDefinitions.Add(new RowDefinition { Height = new GridLength(0.8, GridUnitType.Star) });
           
                //creating info fields
                Label lbl_Category = new Label
                {
                    Text = i_count < courseNames.Length ? courseNames[i_count] : "",
                    FontSize = 22,
                    Margin = new Thickness(14, 10, 2, 2),
                    TextColor = Color.FromRgb(100, 105, 111),
                };

                Label lbl_ProductName = new Label
                {
                    Text = i_count < courseDetails.Length ? courseDetails[i_count] : "",
                    FontSize = 13,
                    TextColor = Color.FromRgb(22, 152, 199),
                    Margin = new Thickness(14, 2, 2, 2)
                };

                Label lbl_Description = new Label
                {
                    Text = i_count < descriptions.Length ? descriptions[i_count] : "",
                    FontSize = 12,
                    Margin = new Thickness(14, 2, 2, 8),
                    TextColor = Color.FromRgb(100, 105, 111),
                };

                // Each matched product adds 100 to the total and 100 to the completed sum when its
                // status is "Pass" or "Complete", so their ratio is completed products over all
                // matched products.
                double d_progressCount = 0;
                double d_numberComplete = 0;

                List<ValidProduct> categoryTotal = DataManager.l_ValidProducts.Where(p => l_courses.Contains(p.ProductId.ToString())).ToList(); 

                // Example: with 8 matched products and 1 passed, 100 / 800 * 100 = 12.5, which
                // Math.Round turns into 12; with no matches, the zero guard below gives 0%.
                foreach(ValidProduct validProduct in categoryTotal)
                {
                    d_progressCount += 100;
                    if (validProduct.CurrentStatus == "Pass" || validProduct.CurrentStatus == "Complete")
                    {
                        d_numberComplete += 100;
                    }
                }

                //if no value
                int i_progress = d_numberComplete == 0 || d_progressCount == 0 ? 0 : (int)Math.Round(d_numberComplete / d_progressCount * 100);

                // Counts the same "Pass" and "Complete" statuses again for the "N Complete" label.
                int i_completedCourses = categoryTotal.Where(p => p.CurrentStatus == "Pass" || p.CurrentStatus == "Complete").ToList().Count;


                Label lbl_CategoryCount = new Label
                {
                    Text = s_totalCourses + " Total Courses",
                    TextColor = Color.FromRgb(255, 255, 255),
                    Margin = new Thickness(0, 7.5, 0, 0),
                };

                Label lbl_CategoryProgress = new Label
                {
                    Text = i_progress + "%",
                    BackgroundColor = Color.FromRgb(97, 97, 97),
                    TextColor = Color.FromRgb(255, 255, 255),
                    Margin = new Thickness(0, 7.5, 0, 0),
                    HorizontalTextAlignment = TextAlignment.End
                };

                Label lbl_CategoryComplete = new Label
                {
                    HorizontalTextAlignment = TextAlignment.Center,
                    VerticalTextAlignment = TextAlignment.Center,
                    Text = i_completedCourses + " Complete",
                    TextColor = Color.FromRgb(22, 152, 199)
                };


                StackLayout sl_progress_percentage = new StackLayout
                {
                    Padding = 10,
                   
            };

                sl_progress_percentage.Children.Add(lbl_CategoryComplete);

                


                // The bar is split into star columns in proportion to progress, so 67% gives 67*
                // blue and 33* white. A share of 0 uses an absolute width of 0, so that side
                // disappears completely rather than taking star space.
                int barWidth1 = i_progress;
                int remaining1 = 100 - i_progress;

                // The 75/25 widths set here are replaced by the progress-based widths right after.
                Grid grid_progressBar = new Grid() { Padding = new Thickness(15, 0, 15, 15), ColumnSpacing = 0 };
                grid_progressBar.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(75, GridUnitType.Star) });
                grid_progressBar.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(25, GridUnitType.Star) });
                grid_progressBar.ColumnDefinitions[0].Width = new GridLength(barWidth1, barWidth1 == 0 ? GridUnitType.Absolute : GridUnitType.Star);
                grid_progressBar.ColumnDefinitions[1].Width = new GridLength(remaining1, remaining1 == 0 ? GridUnitType.Absolute : GridUnitType.Star);


                grid_progressBar.Children.Add(new BoxView
                {
                    BackgroundColor = Color.FromRgb(22, 152, 199),
                }, 0, 0);

                grid_progressBar.Children.Add(new BoxView
                {
                    BackgroundColor = Color.White,
                }, 1, 0);


                //adding info to holder
                g_infoHolder.Children.Add(lbl_Category, 0, 0);
                g_infoHolder.Children.Add(lbl_ProductName, 0, 1);
                g_infoHolder.Children.Add(lbl_Description, 0, 2);
                // This dark box and g_progressBarHolder share row 3; the holder, added after it,
                // is drawn on top.
                g_infoHolder.Children.Add(new BoxView
                {
                    BackgroundColor = Color.FromRgb(97, 97, 97),
                }, 0, 3);
                g_infoHolder.Children.Add(g_progressBarHolder, 0, 3);
                g_infoHolder.Children.Add(grid_progressBar, 0, 4);
                g_infoHolder.Children.Add(sl_progress_percentage, 0, 5);

                g_progressBarHolder.Children.Add(new BoxView
                {
                    BackgroundColor = Color.FromRgb(97, 97, 97),
                }, 0, 0);

                g_progressBarHolder.Children.Add(new BoxView
                {
                    BackgroundColor = Color.FromRgb(97, 97, 97),
                }, 0, 1);

                g_progressBarHolder.Children.Add(lbl_CategoryCount, 0, 1);
               

                g_progressBarHolder.Children.Add(new BoxView
                {
                    BackgroundColor = Color.FromRgb(97, 97, 97),
                }, 1, 0);

                g_progressBarHolder.Children.Add(new BoxView
                {
                    BackgroundColor = Color.FromRgb(97, 97, 97),
                }, 2, 0);

                g_progressBarHolder.Children.Add(new BoxView
                {
                    BackgroundColor = Color.FromRgb(97, 97, 97),
                }, 1, 1);

                g_progressBarHolder.Children.Add(new BoxView
                {
                    BackgroundColor = Color.FromRgb(97, 97, 97),
                }, 2, 1);
                g_progressBarHolder.Children.Add(lbl_CategoryProgress, 2, 1);

                g_infoHolder.BackgroundColor = Color.White;
                grid_progressBar.BackgroundColor = Color.FromRgb(97, 97, 97);

                // Wrapper grid that stacks the info grid and the tap overlay in one cell; it
                // becomes the frame's content, and on Android it is added to the list on its own
                // without the frame.
                Grid g_Content = new Grid
                {
                    Padding = 0,
                    BackgroundColor = Color.Transparent,
                };

                //adding info holder to frame holder
                g_frame.Content = g_infoHolder;
                g_Content.Children.Add(g_infoHolder);
                g_Content.Children.Add(outlineBox);

                g_frame.Content = g_Content;

                //add tap gesture recognition
                if (Device.OS == TargetPlatform.Android)
                {
                    // On Android the tap is taken by the overlay box; on other platforms it is
                    // taken by the frame.
                    outlineBox.GestureRecognizers.Add(tapGesture);
                }
                else
                {
                    g_frame.GestureRecognizers.Add(tapGesture);
                }
     
                // Takes the shared busy flag, dims the card, and checks the previous category in
                // key order; if all of its matched products are "Pass" or "Complete", or it
                // matches none, it pushes MIRIVOCourses, otherwise it shows an alert. On both
                // paths it restores the opacity and releases the flag.
                tapGesture.Tapped += async (s, e) =>
                {
                    // Exchange returns the old value, so a second tap while another is being
                    // handled sees 1 and returns at once.
                    if (Interlocked.Exchange(ref _isBusy, 1) != 0)
                    {
                        return;
                    }
             
                    g_frame.Opacity = .5;
            
                    // The ordering is rebuilt at tap time from courseRoot; IndexOf finds this
                    // card's pair by its key and list reference, and the first category, at index
                    // 0, skips the check.
                    List<KeyValuePair<int, List<string>>> courses_order = courseRoot.OrderBy(cr => cr.Key).ToList();
                    int displayorder_index = courses_order.IndexOf(keyPair);
                    if (displayorder_index != 0)
                    {
                        KeyValuePair<int, List<string>>? previous_course = courses_order.ElementAt(displayorder_index - 1);

                        int totalPercent = 0;
                        int percentComplete = 0;
                        string catName = "previous";

                        // previous_course is declared nullable, so .Value.Value first unwraps it
                        // and then takes its product-id list.
                        List<string> courses = previous_course.Value.Value;

                        if(courses != null)
                        {
                            // Example: a previous category with 2 matched products, one "Pass" and
                            // one with another status, gives a total of 200 against 100 completed,
                            // so the alert shows and navigation stops. With no matches, both sums
                            // stay 0 and the tap goes through.
                            List<ValidProduct> compareTotal = DataManager.l_ValidProducts.Where(p => courses.Contains(p.ProductId.ToString())).ToList();

                            foreach (ValidProduct validProduct in compareTotal)
                            {
                                totalPercent += 100;
                                if (validProduct.CurrentStatus == "Pass" || validProduct.CurrentStatus == "Complete")
                                {
                                    percentComplete += 100;
                                }

                                // True only on the last iteration, once every product has been
                                // added; catName then takes the previous card's fixed title when
                                // it is one of the first three, and otherwise stays "previous".
                                if (totalPercent == (compareTotal.Count * 100))
                                {
                                    catName = displayorder_index - 1 < courseNames.Length ? courseNames[displayorder_index - 1] : "previous";
                                }
                            }

                            if (percentComplete != totalPercent)
                            {
                                // The alert is started and the handler goes straight on to restore
                                // the card and release the flag, so the card can be tapped again.
                                DisplayAlert("Notice", "Please complete the " + catName + " category before progressing onto this one.", "Close");
                                g_frame.Opacity = 1;
                                Interlocked.Exchange(ref _isBusy, 0);
                                return;
                            }
                        }    
                    }

                    // Opacity and the busy flag are restored only after the push completes, so
                    // taps made during navigation are ignored.
                    await Navigation.PushAsync(new MIRIVOCourses(displayOrder, l_courses, DataManager));
                    g_frame.Opacity = 1;
                    Interlocked.Exchange(ref _isBusy, 0);
                };


                #endregion

                //add holder to course stack list holder
                if (Device.OS == TargetPlatform.Android)
                {
                    // Android adds the wrapper grid directly; other platforms add the framed card.
                    sl_CourseList.Children.Add(g_Content);
                }
                else
                {
                    sl_CourseList.Children.Add(g_frame);
                }

                // Advances the position used to index the fixed title arrays.
                i_count += 1;
            }

            //add holders to load page
            sl_CourseList.FadeTo(1, 250);
            // No Courses shows only when the config produced no categories; a category with zero
            // matching products still gets a card showing 0%.
            lbl_NoCourses.IsVisible = sl_CourseList.Children.Count == 0;
        }

        /// <summary>
        /// Gates a launch on the status string from the platform ISettingsManager: "no connection"
        /// shows an alert and stops, "cellular" asks the user and launches only on Continue, and
        /// any other value launches straight away.
        /// </summary>
        private void CheckConnectionBeforeLaunch(int ProductId, int CustomCourseId, string Title, bool Scorm)
        {
            if (DependencyService.Get<ISettingsManager>().InternetConnectionStatus() == "no connection")
            {
                Device.BeginInvokeOnMainThread(() => {
                    DisplayAlert("No internet connection", "You must have an internet connection to use this app", "OK");
                });
                return;
            }
            else if (DependencyService.Get<ISettingsManager>().InternetConnectionStatus() == "cellular")
            {
                // The confirm dialog is awaited on the main thread, and LaunchCourse runs from
                // there only when Continue is chosen.
                Device.BeginInvokeOnMainThread(async () =>
                {
                    bool alert = await DisplayAlert("Warning", "We recommend courses are taken on a WiFi connection as they may use a large amount of data", "Continue", "Cancel");
                    if (alert)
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
        /// Records a launch activity, asks the server for a single sign-on token through SsoSet,
        /// then on the main thread pushes a CourseViewer and points its web view at the Scorm,
        /// custom-course or standard course page with that token.
        /// </summary>
        private void LaunchCourse(int ProductId, int CustomCourseId, string Title, bool Scorm)
        {
            DataManager.RecordActivity((int)DataManager.eActivities.Courses_Launch_1, "Courses - Launch ProductId:" + ProductId.ToString());
            // The key is course-single-multi, using the custom course id when it is above 0 and
            // "0" for a missing user; ProductId 42 with CustomCourseId 0, SingleId 7 and no multi
            // user gives "42-7-0".
            string key = (CustomCourseId > 0 ? CustomCourseId.ToString() : ProductId.ToString()) + "-" + (DataManager.SingleUser != null ? DataManager.SingleUser.SingleId.ToString() : "0") + "-" + (DataManager.MultiUser != null ? DataManager.MultiUser.MultiUserId.ToString() : "0");

            s_LaunchedCourseTitle = Title;
            // The Guid parameter carries a text label for the launch type; a custom course on
            // Android gives "Launch Custom Course inside app - Android".
            DataManager.DataAccess.GetData("SsoSet", new List<Param> {
                new Param("Session", DataManager.SessionId),
                new Param("Key", key),
                new Param("Guid", "Launch " + (CustomCourseId > 0 ? "Custom " : Scorm ? "Scorm " : DataManager.Options.BrandingName == "MIRIVOSystems" ? "MIRIVOSystems" : "") + "Course inside app - " + Device.OS.ToString())
            }, result =>
            {
                try
                {
                    // The reply is read as a StringResult, and its Value is the token placed in
                    // the course address.
                    string s_SsoGuid = DataManager.DataAccess.GetObject<StringResult>(result).Value;

                    Device.BeginInvokeOnMainThread(() =>
                    {
                        // The viewer is pushed before its source is set; Scorm is checked first,
                        // so a Scorm launch takes the Scorm page even when CustomCourseId is above
                        // 0.
                        CourseViewer cw = new CourseViewer(DataManager, s_LaunchedCourseTitle);
                        Navigation.PushAsync(cw);

                        if (Scorm)
                        {
                            cw.wv_WebView.Source = DataManager.Options.ConsoleRootUrl + "/ScormLaunchFramed.aspx?SSO=" + s_SsoGuid;
                        }
                        else if (CustomCourseId > 0)
                        {
                            cw.wv_WebView.Source = DataManager.Options.ConsoleRootUrl + "/customcourse/?sso=" + s_SsoGuid;
                        }
                        else
                        {
                            cw.wv_WebView.Source = DataManager.Options.ConsoleRootUrl + "/course/squirrel.aspx?sso=" + s_SsoGuid;
                        }
                    });
                }
                catch (Exception exc)
                {
                    DataManager.GenericFaultHandling(exc);
                }
            });
        }
    }
}
