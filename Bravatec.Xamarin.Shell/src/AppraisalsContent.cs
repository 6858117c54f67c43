/*
 * Builds the page where one appraisal is viewed and answered, working out from the logged-in user,
 * the requested role (User) and the appraisal status who may edit, submit or complete it. The
 * constructor sets the edit flags, starts two asynchronous lookups (an admin config value and the
 * sign-off link) whose results land in fields after it returns, and lays out a header of title,
 * section scroller, question scroller, Save bar and an optional Submit/Complete row. OnAppearing
 * then requests the sections, and loading continues from GetAppraisalSectionsCompleted.
 * UpdateTalentRating later lights one box of a talent grid from two answers.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;

using Bravatec.Xamarin.Forms;
using Bravatec.Xamarin.Forms.Menu;

using Xamarin.Forms;

using Plugin.Geolocator;
using FFImageLoading.Forms;


using Xamarin;

namespace Bravatec.Xamarin.Shell
{
    public partial class AppraisalsContent : MenuContainerPage
    {
        #region Declarations
        DataManager DataManager;
        StackLayout sl_AppraisalSections;
        StackLayout sl_AppraisalQuestions;
        ActivityIndicator ai_Loading;
        Color c_AlternatingRowColour;
        Button btn_Submit, btn_Save, btn_Complete;
        List<AppraisalSections> l_AppraisalSections;
        List<AppraisalQuestions> l_AppraisalQuestions;
        /// <summary>
        /// Only l_UpdatedAppraisalAnswers gets the initializer; the other answer lists stay null
        /// until assigned elsewhere.
        /// </summary>
        List<AppraisalAnswers> l_AllAnswers, l_AppraisalAnswers, l_PreviousEmployeeAnswers, l_PreviousManagerAnswers, l_UpdatedAppraisalAnswers = new List<AppraisalAnswers>();
        AppraisalAnswers aa_LinkedEmployeeAnswer, aa_LinkedManagerAnswer;
        /// <summary>
        /// As above, only l_UpdatedAppraisalObjectives starts as an empty list;
        /// l_AppraisalObjectives starts null.
        /// </summary>
        internal List<AppraisalObjectives> l_AppraisalObjectives, l_UpdatedAppraisalObjectives = new List<AppraisalObjectives>();
        internal AppraisalAssignView aav_Assign;
        AppraisalObjectives ao_ObjectiveData;
        ScrollView sv_AppraialsScroller, sv_AppQuestionsScroller;
        /// <summary>
        /// Of these flags only b_HideWindow starts true; every other one starts false until the
        /// constructor or later code sets it.
        /// </summary>
        bool b_EmployeeEdit, b_ManagerEdit, b_Mandatory, b_ReadOnly, b_SpiritFullYearAppraisal, b_UserEmployee, b_UserManager, b_LineManagerEdit, b_UserLineManager, b_AppraisalEndDatePassed, b_SpiritNewUser, b_HideWindow = true, b_UserManagerOnly;
        /// <summary>
        /// The label texts are defaults that the constructor may replace for listed employees.
        /// </summary>
        string s_AppraisalStatus, s_EmployeeAnswer, s_ManagerAnswer, s_ManagerOverallStarsRating, s_EmployeeLabel = "Employee: ", s_ManagerLabel = "Manager: ", s_LineManagerLabel = "Line Manager: ", UserType;
        StackLayout sl, sp_EmpStars, sp_ManStars, stl_ObjectivePanel, stl_ObjectiveCommentsPanel, sp_EmpNumbers, sp_ManNumbers, sp_EmpNumberContainer, sp_ManNumberContainer, sp_EmpStarsAvg, sp_ManStarsAvg, sp_EmpNumberAvgContainer, sp_ManNumberAvgContainer, sp_EmpNumbersAvg, sp_ManNumbersAvg;
        Label lbl_EmpStarDesc, lbl_ManStarDesc, lbl_EmpNumberDesc, lbl_ManNumberDesc, lbl_EmpNumberRating, lbl_ManNumberRating;
        AppraisalQuestions aq_Current;
        Grid g_Intro, g_ObjectiveContainer, g_ActionsPast, g_ActionsFuture, g_Measures, g_Support, g_CompletionDate, g_CompletionType, g_TargetCompletionDate, g_ActualCompletionDate, g_Complete, g_EmpObjComments, g_ManObjComments, g_EmployeeNumberRating, g_ManagerNumberRating, g_EmployeeNumberRatingAvg, g_ManagerNumberRatingAvg;
        Label lbl_IntroTitle, lbl_ActionsPast, lbl_ActionsFuture, lbl_Measures, lbl_Support, lbl_CompletionDate, lbl_Target, lbl_ActualCompletionDate, lbl_Complete;
        EditorAutoHeight ed_ActionsPast, ed_ActionsFuture, ed_Measures, ed_Support, ed_EmpObjComments, ed_ManObjComments;
        DatePicker dp_CompletionDate, dp_TargetCompletionDate, dp_ActualCompletionDate;
        Switch sw_Complete;
        GenericLink gl_SignOffProcess = new GenericLink();
        TapGestureRecognizer tap_DescriptionAndroid = new TapGestureRecognizer();
        double d_ValSlider, d_ManValSlider;
        bool b_GenericConfigAdminUser, b_LORDATIXManagerOnly, b_CopyOf;
        Button btn_AutoSave;
        int i_SectionClicked;
        /// <summary>
        /// Pairs of AppraisalId (Key) and MultiId (Value); a match makes Complete span the whole
        /// actions row and leaves Submit out.
        /// </summary>
        List<KeyValuePair<int?,int>> l_SectionsToEnableSubmit = new List<KeyValuePair<int?, int>>();

        #endregion



        /// <summary>
        /// Flips between the two option backgrounds on each read, so consecutive rows alternate;
        /// for a "Complete" appraisal it always returns the fixed light green. The getter changes
        /// c_AlternatingRowColour, so every read advances the alternation.
        /// </summary>
        Color AlternatingRowColour
        {
            get
            {
                // Example: stored Background1 and status not "Complete" gives Background2; the
                // next read then finds Background2 and returns Background1.
                if (c_AlternatingRowColour == DataManager.Options.AlternatingRowBackground1)
                {
                    if (s_AppraisalStatus != null && s_AppraisalStatus == "Complete")
                    {
                        c_AlternatingRowColour = Color.FromRgb(228, 240, 223);
                    }
                    else
                    {
                        c_AlternatingRowColour = DataManager.Options.AlternatingRowBackground2;
                    }
                }
                else if (s_AppraisalStatus != null && s_AppraisalStatus == "Complete")
                {
                    c_AlternatingRowColour = Color.FromRgb(228, 240, 223);
                }
                else
                {
                    c_AlternatingRowColour = DataManager.Options.AlternatingRowBackground1;
                }
                return c_AlternatingRowColour;
            }
        }


        ILoadingOverlayControl _overlayController;
        int i_AutoSaveSection;

        /// <summary>
        /// Order matters: the identity and edit flags must be set before the layout code, which
        /// reads them to decide which buttons are added.
        /// </summary>
        public AppraisalsContent(DataManager dataManager, int Muid, string User, AppraisalAssignView aav) : base(false)
        {
            DataManager = dataManager;
            NavigationPage.SetHasNavigationBar(this, DataManager.Options.ShowNavBarMenu);
            aav_Assign = aav;

            s_AppraisalStatus = aav.AppraisalStatus;

            UserType = User;
            if(DataManager.Options.BrandingName=="Loungers"){
                Title = aav.Title;
            }
            // These identity flags compare the logged-in MultiUserId with the appraisal's three
            // roles and are independent of the User string passed in.
            b_UserEmployee = DataManager.MultiUser.MultiUserId == aav_Assign.EmployeeMultiUserId;
            b_UserManager = DataManager.MultiUser.MultiUserId == aav_Assign.ManagerMultiUserId;
            b_UserLineManager = DataManager.MultiUser.MultiUserId == aav_Assign.LineManagerMultiUserId;
            // True only for one fixed MultiId and AppraisalId pair; it only changes how the
            // manager's buttons are laid out.
            b_LORDATIXManagerOnly = dataManager.MultiUser.MultiId == 29517 && aav_Assign.AppraisalId == 384;

            // The same four AppraisalIds have their Submit and Complete buttons created disabled
            // further down.
            l_SectionsToEnableSubmit.Add(new KeyValuePair<int?, int>(458,2745));
            l_SectionsToEnableSubmit.Add(new KeyValuePair<int?, int>(468, 2811));
            l_SectionsToEnableSubmit.Add(new KeyValuePair<int?, int>(1012, 6353));
            l_SectionsToEnableSubmit.Add(new KeyValuePair<int?, int>(1013, 6357));

            //Check the logged in user is not the employee or manager. Check the manager aswell.
            if (!b_UserEmployee && !b_UserManager && !b_UserLineManager)
            {
                // Asynchronous: b_GenericConfigAdminUser is still false when the constructor
                // returns and is set only once the callback runs, and only when the first row's
                // Value is 1.
                DataManager.DataAccess.CallProcedure(DataManager.SessionId, "GetGenericConfig", new List<Param>() { new Param("Parent_Id", DataManager.MultiUser.MultiUserId), new Param("Table_Id", 2), new Param("Key_Id", 213) }, (ar) =>
                {
                    try
                    {
                        DataSet ds = DataManager.DataAccess.EndCallProcedure(ar);
                        if (ds.Success)
                        {
                            if (ds.Tables.Count > 0)
                            {
                                if (ds.Tables[0].Rows.Count > 0)
                                {
                                    b_GenericConfigAdminUser = ds.Tables[0].Rows[0].Get<int>("Value") == 1 ? true : false;
                                }
                            }
                        }
                        else
                        {
                            // The callback is not assumed to run on the UI thread, so alerts go
                            // through BeginInvokeOnMainThread.
                            Device.BeginInvokeOnMainThread(() =>
                            {
                                DisplayAlert("Error", ds.Message, "OK");
                            });
                        }
                    }
                    catch (Exception ex)
                    {
                        Device.BeginInvokeOnMainThread(() =>
                        {
                            DisplayAlert("Error", ex.ToString(), "OK");
                        });
                    }
                });
            }
            else
            {
                // A user in any of the three roles gets ManagerAnswerMuid defaulted to the manager
                // when it is 0; UpdateTalentRating filters manager answers by this id.
                if (aav_Assign.ManagerAnswerMuid == 0) { aav_Assign.ManagerAnswerMuid = aav_Assign.ManagerMultiUserId; }
            }



            if (DataManager.Options.BackgroundImage != null)
            {
                BackgroundImage = DataManager.Options.BackgroundImage;
            }
            NavigationPage.SetHasBackButton(this, DataManager.Options.ShowNavbarButtons);
            NavigationPage.SetHasNavigationBar(this, DataManager.Options.ShowNavBarMenu);
            // Only a value of exactly 1 counts as ended; null or any other value leaves editing
            // possible. An ended appraisal blocks all three edit flags below.
            if (aav_Assign.AppraisalEnded.HasValue && aav_Assign.AppraisalEnded.Value == 1)
            {
                b_AppraisalEndDatePassed = true;
            }
            else
            {
                b_AppraisalEndDatePassed = false;
            }

            // The User string picks which edit flag may be set, and the status text decides it;
            // for "Employee" any status containing "Employee", or exactly "Awaiting Both",
            // qualifies.
            if (User == "Employee")
            {
                if (aav.AppraisalStatus.Contains("Employee") || aav.AppraisalStatus == "Awaiting Both")
                {
                    if (!b_AppraisalEndDatePassed)
                    {
                        b_EmployeeEdit = true;
                    }

                }

            }

            // Worked example with a status "Awaiting LineManager": for a line manager it becomes
            // "Awaiting Manager" and grants edit; for anyone else it becomes "Awaiting " and does
            // not.
            if (User == "Manager")
            {
                // The line manager opens the appraisal as "Manager" too, so a "LineManager" status
                // gives edit rights to the line manager alone.
                if (aav.AppraisalStatus.Replace("LineManager", b_UserLineManager ? "Manager" : "").Contains("Manager") || aav.AppraisalStatus == "Awaiting Both")
                {
                    if (!b_AppraisalEndDatePassed)
                    {
                        b_ManagerEdit = true;
                    }

                }

            }
            // A "LineManager" role string sets b_LineManagerEdit, which the button layout and
            // AutoSave checks below do not read.
            if (User == "LineManager")
            {
                if (aav.AppraisalStatus.Contains("LineManager"))
                {
                    if (!b_AppraisalEndDatePassed)
                    {
                        b_LineManagerEdit = true;
                    }

                }

            }

            // A user of DataManager.SpiritUser counts as new when their start date is later than
            // 90 days before the assign date.
            if (DataManager.SpiritUser)
            {
                if (DataManager.MultiUser.StartDate.HasValue)
                {
                    if (DataManager.MultiUser.StartDate.Value > aav_Assign.AssignDate.Value.AddDays(-90))
                    {
                        b_SpiritNewUser = true;
                    }
                }
            }

            // Set to Background2 so that the first read of AlternatingRowColour (for g_Actions)
            // returns Background1 when the appraisal is not complete.
            c_AlternatingRowColour = DataManager.Options.AlternatingRowBackground2;
            BackgroundColor = DataManager.Options.PageBackground;
            Padding = 0;

            // Asynchronous like the config call; gl_SignOffProcess keeps the empty GenericLink
            // from its initializer unless exactly one row comes back.
            DataManager.DataAccess.CallProcedure(DataManager.SessionId
             , "Get_Generic_Link"
             , new List<Param>() {
                 new Param("Object_Id", aav.AppraisalId),
                 //Appraisal Table ID
                 new Param("Object_Generic_Configuration_Table_Id", 54),
                 //Sign Off Process 
                 new Param("Generic_Configuration_Key_Id", 616),
                 new Param("Link_Generic_Configuration_Table_Id", 72)
             }, (ar) =>
             {
                 DataSet ds = DataManager.DataAccess.EndCallProcedure(ar);
                 if (ds.Success)
                 {
                     if (ds.Tables.Count > 0)
                     {
                         if (ds.Tables[0].Rows.Count == 1)
                         {
                             DataRow dr = ds.Tables[0].Rows[0];
                             gl_SignOffProcess = new GenericLink()
                             {
                                 ObjectId = dr.Get<int>("Object_Id"),
                                 ObjectGenericConfigurationTableId = dr.Get<int>("Object_Generic_Configuration_Table_Id"),
                                 GenericConfigurationKeyId = dr.Get<int>("Generic_Configuration_Key_Id"),
                                 LinkId = dr.Get<int>("Link_Id"),
                                 LinkGenericConfigurationTableId = dr.Get<int>("Link_Generic_Configuration_Table_Id"),
                                 Link_Description = dr.Get<string>("Link_Description")
                             };
                         }
                     }
                 }
                 else
                 {
                     Device.BeginInvokeOnMainThread(() =>
                     {
                         DisplayAlert("Error", ds.Message, "OK");
                     });
                 }
             });

            // The match is case-insensitive: a title holding "FY14" contains "fy" and sets the
            // flag, while any title containing "fy13" never does, even if it also says "full
            // year".
            if (DataManager.SpiritUser)
            {
                List<string> ls_FullYearKeywords = new List<string>();
                ls_FullYearKeywords.Add("fy");
                ls_FullYearKeywords.Add("full year");
                ls_FullYearKeywords.Add("full");

                b_SpiritFullYearAppraisal = false;

                foreach (string s in ls_FullYearKeywords)
                {
                    if (aav_Assign.Title.ToLower().Contains(s) && !aav_Assign.Title.ToLower().Contains("fy13"))
                    {
                        b_SpiritFullYearAppraisal = true;
                    }
                }

            }

            // The match uses EmployeeMultiId, not MultiUserId; if both lists held an id, the
            // second block would win since it runs later.
            List<int> li_RetailDordetixUsers = new List<int>() { 67479, 39927 };
            if (li_RetailDordetixUsers.Contains(aav_Assign.EmployeeMultiId))
            {
                s_EmployeeLabel = "Appraisee:";
                s_ManagerLabel = "Appraiser:";
            }

            List<int> li_ChannelPartnerMuids = new List<int>() { 29517 };
            if (li_ChannelPartnerMuids.Contains(aav_Assign.EmployeeMultiId))
            {
                s_EmployeeLabel = aav_Assign.Employee + ":";
                s_ManagerLabel = aav_Assign.Manager + ":";
            }

            // Row 0 is Auto and stays empty; the loading indicator and g_Header both go in the
            // star row 1, the header added later so it is drawn above the indicator.
            Grid grid = new Grid()
            {
                RowSpacing = 0,
                ColumnSpacing = 0,
                Padding = 0,
                BackgroundColor = c_AlternatingRowColour
            };
            grid.RowDefinitions.Add(new RowDefinition() { Height = new GridLength(1, GridUnitType.Auto) });
            grid.RowDefinitions.Add(new RowDefinition() { Height = new GridLength( 1,GridUnitType.Star ) });

            // Header rows: 0 title, 1 section scroller over a tab-coloured band, 2 question
            // scroller taking the remaining height, 3 Save bar over a grey band; row 4 is added
            // only when a Submit/Complete row is shown.
            Grid g_Header = new Grid()
            {
                RowSpacing = 0,
            };
            g_Header.RowDefinitions.Add(new RowDefinition() { Height = new GridLength(1, GridUnitType.Auto) });
            g_Header.RowDefinitions.Add(new RowDefinition() { Height = new GridLength(1, GridUnitType.Auto) });
            g_Header.RowDefinitions.Add(new RowDefinition() { Height = new GridLength(1, GridUnitType.Star) });
            g_Header.RowDefinitions.Add(new RowDefinition() { Height = new GridLength(1, GridUnitType.Auto) });

            // The BoxView fills row 1 behind sv_AppraialsScroller to give it the tab background
            // colour.
            g_Header.Children.Add(new BoxView()
            {
                BackgroundColor = DataManager.Options.TabBackground
            }, 0, 1);

            Grid g_Title = new Grid()
            {
                VerticalOptions = LayoutOptions.Start,
                HorizontalOptions = LayoutOptions.Fill,
                BackgroundColor = DataManager.Options.ButtonBackground,
                Padding = 7,
                RowSpacing = 0,
                ColumnSpacing = 10
            };
            g_Title.ColumnDefinitions.Add(new ColumnDefinition() { Width = new GridLength(2, GridUnitType.Star) });

            // Added without a position, so it lands in row 0, column 0 of g_Title.
            g_Title.Children.Add(new Label()
            {
                Text = aav.Title,
                FontSize = 14,
                TextColor = DataManager.Options.LightText,
                HorizontalOptions = LayoutOptions.Center,
                VerticalOptions = LayoutOptions.Center,
                LineBreakMode = LineBreakMode.WordWrap,
                FontAttributes = FontAttributes.None
            });


            // Added without a position, so the title sits in header row 0.
            g_Header.Children.Add(g_Title);




            ai_Loading = new ActivityIndicator()
            {
                IsVisible = true,
                IsRunning = true,
                WidthRequest = 30,
                HeightRequest = 30,
                HorizontalOptions = LayoutOptions.Center,
                VerticalOptions = LayoutOptions.Center
            };
            grid.Children.Add(ai_Loading,0, 1);
            sl_AppraisalSections = new StackLayout()
            {
                Orientation = StackOrientation.Vertical,
                Spacing = 0
            };



            sv_AppraialsScroller = new ScrollView()
            {
                HorizontalOptions = LayoutOptions.Center,
                Padding = new Thickness(0, 0, 0, 0),
                Orientation = ScrollOrientation.Horizontal,
            };

            Grid g_Current = new Grid();
            sl_AppraisalSections.Children.Add(g_Current);

            g_Header.Children.Add(sv_AppraialsScroller, 0, 1);

            sl_AppraisalQuestions = new StackLayoutExtended()
            {
                Orientation = StackOrientation.Vertical,
                Spacing = 3
            };

            sv_AppQuestionsScroller = new AppraisalScroller()
            {
                VerticalOptions = LayoutOptions.Fill,
                HorizontalOptions = LayoutOptions.Fill,
                Padding = new Thickness(0, 0, 0, 2),
                Orientation = ScrollOrientation.Vertical,
            };

            sv_AppQuestionsScroller.Scrolled += (object s, ScrolledEventArgs e) =>
            {
            };

            g_Header.Children.Add(sv_AppQuestionsScroller, 0, 2);

            g_Header.Children.Add(new BoxView()
            {
                HeightRequest = 40,
                BackgroundColor = DataManager.Options.LightGrey
            }, 0, 3);

            Grid g_ActionButtonContainer = new Grid()
            {
                HorizontalOptions = LayoutOptions.FillAndExpand,
                Padding = new Thickness(0, 2)
            };


            // Two equal star columns let Submit and Complete sit side by side or one button span
            // both.
            Grid g_Actions = new Grid()
            {
                HorizontalOptions = LayoutOptions.FillAndExpand,
                Padding = 0,
                ColumnSpacing = 1,
                BackgroundColor = AlternatingRowColour
            };
            g_Actions.ColumnDefinitions.Add(new ColumnDefinition() { Width = new GridLength(1, GridUnitType.Star) });
            g_Actions.ColumnDefinitions.Add(new ColumnDefinition() { Width = new GridLength(1, GridUnitType.Star) });

            btn_Submit = new Button()
            {
                IsVisible = false,
                FontSize = DataManager.Options.PrimaryTextSize,
                HeightRequest = 40,
                FontFamily = DataManager.Options.TextFamily,
                BackgroundColor = DataManager.Options.ButtonBackground,
                TextColor = DataManager.Options.ButtonText,
                FontAttributes = FontAttributes.Bold,
                BorderRadius = 0
            };

            btn_Complete = new Button()
            {
                Text = "Complete Appraisal",
                IsVisible = false,
                FontSize = DataManager.Options.PrimaryTextSize,
                HeightRequest = 40,
                FontFamily = DataManager.Options.TextFamily,
                BackgroundColor = DataManager.Options.ButtonBackground,
                TextColor = DataManager.Options.ButtonText,
                FontAttributes = FontAttributes.Bold,
                BorderRadius = 0
            };

            // Android gets the shorter button text.
            if (Device.RuntimePlatform == "Android")
            {
                btn_Complete.Text = "Complete";
            }

            // These ids match the keys of l_SectionsToEnableSubmit; for them both buttons start
            // disabled.
            if (new int[] { 458, 468, 1012, 1013 }.Contains(aav.AppraisalId))
            {
                btn_Submit.IsEnabled = false;
                btn_Complete.IsEnabled = false;
                
            }

            // Handlers are attached whether or not the buttons are added to the layout below.
            btn_Submit.Clicked += Btn_Submit_Clicked;
            btn_Complete.Clicked += Btn_Complete_Clicked;

            // Both the identity flag and the role-and-status edit flag are needed; the employee
            // gets Submit spanning both columns.
            if (b_UserEmployee && b_EmployeeEdit)
            {
                   g_Actions.Children.Add(btn_Submit, 0, 2,0,1);
                   g_Header.RowDefinitions.Add(new RowDefinition() { Height = new GridLength(1, GridUnitType.Auto) });
                   g_Header.Children.Add(g_Actions, 0, 4);

            }

            //only allow managers to submit/complete etc.
            //Only allow users that are mangers of the user.
            if (b_UserManager && b_ManagerEdit && !b_UserManagerOnly)
            {
                // Submit is laid out beside Complete only when neither the LORDATIX check nor the
                // section table matches. When either matches, Complete spans both columns and
                // Submit is never added, so a manager on a listed appraisal and MultiId pair only
                // gets Complete.
                if (!b_LORDATIXManagerOnly && l_SectionsToEnableSubmit.Count(x=>x.Key == aav_Assign.AppraisalId && x.Value == DataManager.MultiUser.MultiId) == 0)
                {
                    // Added without a position, so Submit takes column 0 and Complete column 1.
                    g_Actions.Children.Add(btn_Submit);
                    g_Actions.Children.Add(btn_Complete, 1, 0);
                }
                else
                {
                    // Spanning columns 0 to 2 makes Complete fill the row when Submit is left out.
                    g_Actions.Children.Add(btn_Complete, 0, 2, 0, 1);
                }

                g_Header.RowDefinitions.Add(new RowDefinition() { Height = new GridLength(1, GridUnitType.Auto) });
                g_Header.Children.Add(g_Actions, 0, 4);
            }

            // Save starts disabled and sits alone in g_ActionButtonContainer, which goes over the
            // grey band in header row 3.
            btn_Save = new Button()
            {
                IsEnabled = false,
                FontSize = DataManager.Options.PrimaryTextSize,
                HeightRequest = 40,
                FontFamily = DataManager.Options.TextFamily,
                Text = "Save",
                BackgroundColor = DataManager.Options.ButtonBackground,
                TextColor = DataManager.Options.ButtonText,
                FontAttributes = FontAttributes.Bold,
                BorderRadius = 0
            };

            btn_Save.Clicked += Btn_Save_Clicked;
            g_ActionButtonContainer.Children.Add(btn_Save);



            g_Header.Children.Add(g_ActionButtonContainer, 0, 3);

            grid.Children.Add(g_Header, 0, 1);



            

            Content = grid;

            // AutoSave starts only for an unfinished appraisal the user may edit as employee or
            // manager; line-manager edit alone does not start it.
            if (s_AppraisalStatus != "Complete")
            {
                if (b_EmployeeEdit || b_ManagerEdit)
                {
                    AutoSave();
                }
            }

            // Wired last; the recognizer is a field shared by whatever description labels it is
            // attached to.
            tap_DescriptionAndroid.Tapped += DescriptionAndroid_Tapped2;
        }

        /// <summary>
        /// Resolved through DependencyService on first read and cached; if Get returns null, the
        /// lookup is tried again on the next read.
        /// </summary>
        public ILoadingOverlayControl OverlayController
        {
            get
            {
                return _overlayController ?? (_overlayController = DependencyService.Get<ILoadingOverlayControl>());
            }
        }

        #region Question in hand

        /// <summary>
        /// The question, its answers and its controls that the sign-off, date and completion type
        /// handlers work on.
        /// </summary>
        AppraisalQuestions aq;
        /// <summary>
        /// Answers of each side, the objective and the date and switch controls for the question in
        /// aq.
        /// </summary>
        AppraisalAnswers aa_Employee, aa_Manager;
        AppraisalObjectives ao;
        DatePicker dp_Employee, dp_Manager;
        Switch sw;
        /// <summary>
        /// The question's parameters split on ';'; the second is the sign-off prompt.
        /// </summary>
        string[] sa_Parameters;

        #endregion

        #region Loading and handlers

        /// <summary>
        /// The first time the page shows, the appraisal's sections are requested; the questions,
        /// answers and objectives follow from GetAppraisalSectionsCompleted.
        /// </summary>
        protected override void OnAppearing()
        {
            // The null check stops the request from repeating once l_AppraisalSections is
            // assigned; until then every appearance sends it again.
            base.OnAppearing();

            if (l_AppraisalSections == null)
            {
                DataManager.DataAccess.CallProcedure(DataManager.SessionId, "GetAppraisalSections", new List<Param>()
                {
                    new Param("AppraisalId", aav_Assign.AppraisalId),
                    new Param("HtmlIntro", 1)
                }, GetAppraisalSectionsCompleted);
            }
        }

        /// <summary>
        /// Opens the document or resource that a tapped question description links to. On Android
        /// the description is shown as html text in a Label, where its links cannot be tapped.
        /// </summary>
        private void DescriptionAndroid_Tapped2(object sender, EventArgs e)
        {
            // The sender must be a Label; the whole label text is passed on as the link.
            string s_Description = ((Label)sender).Text;

            // Only the "/xconsole/documents/" check ignores case; "resources/" must match exactly.
            if (!String.IsNullOrEmpty(s_Description) && (s_Description.ToLower().Contains("/xconsole/documents/") || s_Description.Contains("resources/")))
            {
                OpenBRAVATECLink(s_Description);
            }
        }

        /// <summary>
        /// Lights the box of the talent rating grid that the answers to the X and Y questions
        /// point to, and dims the others: the X answer picks the column and the Y answer the row,
        /// so X 3 and Y 1 light "bv_0_2". The answers are those of the side being edited, an
        /// answer changed in this session winning over the loaded one.
        /// </summary>
        void UpdateTalentRating(AppraisalQuestions aq_TalentRating, int i_XQuestion, int i_YQuestion)
        {
            int i_X = 0;
            int i_Y = 0;

            // Chooses the side: with b_EmployeeEdit only the employee's answers match, otherwise
            // those under ManagerAnswerMuid, so a user with no edit rights sees the manager's.
            Func<AppraisalAnswers, int, bool> f_Answer = (f, i_QuestionId) => f.AppraisalQuestionId == i_QuestionId
                && (b_EmployeeEdit ? f.MultiUserId == aav_Assign.EmployeeMultiUserId : f.MultiUserId == aav_Assign.ManagerAnswerMuid);

            // An answer edited in this session, held in l_UpdatedAppraisalAnswers, is taken before
            // the loaded one in l_AppraisalAnswers.
            AppraisalAnswers aa_X = l_UpdatedAppraisalAnswers.FirstOrDefault(f => f_Answer(f, i_XQuestion)) ?? l_AppraisalAnswers.FirstOrDefault(f => f_Answer(f, i_XQuestion));
            AppraisalAnswers aa_Y = l_UpdatedAppraisalAnswers.FirstOrDefault(f => f_Answer(f, i_YQuestion)) ?? l_AppraisalAnswers.FirstOrDefault(f => f_Answer(f, i_YQuestion));

            if (aa_X != null)
            {
                // A missing or non-numeric AnswerValue leaves the coordinate at 0, which the check
                // below treats as unanswered.
                int.TryParse(aa_X.AnswerValue, out i_X);
            }
            if (aa_Y != null)
            {
                int.TryParse(aa_Y.AnswerValue, out i_Y);
            }

            // Until both questions are answered there is no box to light.
            if (i_X == 0 || i_Y == 0)
            {
                return;
            }

            // The grid sits in the question's frame, whose ClassId carries the question id from
            // character 9 on, as the Spirit talent grids do.
            foreach (Grid frame_Question in sl.Children.Where(w => w.ClassId != null && w.ClassId.Contains("Question")))
            {
                // The length check keeps Substring(9) from being read on ClassIds shorter than
                // nine characters.
                if (frame_Question.ClassId.Length > 8 && frame_Question.ClassId.Substring(9) == aq_TalentRating.AppraisalQuestionId.ToString())
                {
                    // Boxes are searched both in nested grids and directly in the frame, taking
                    // only those whose ClassId starts with "bv".
                    foreach (BoxView bv_Box in frame_Question.Children.OfType<Grid>().SelectMany(s => s.Children).Concat(frame_Question.Children).OfType<BoxView>().Where(w => w.ClassId != null && w.ClassId.StartsWith("bv")))
                    {
                        // ClassIds use zero-based "bv_row_column", so the 1-based answers are
                        // reduced by one; the chosen box is fully opaque and all others drop to
                        // 0.2.
                        bv_Box.Opacity = bv_Box.ClassId == "bv_" + (i_Y - 1) + "_" + (i_X - 1) ? 1 : 0.2;
                    }
                }
            }
        }

        #endregion
    }
}
