/*
 * Builds a page that lists the signed-in user's appraisal assignments and opens one when its row
 * is tapped. The constructor lays out a grid, then asks DataManager.DataAccess to run the
 * "GetAppraisalAssignView" procedure, with GetAppraisalsCompleted as its callback. That callback
 * filters the results, stores the full list on the parent AppraisalsPage and passes the user's own
 * rows to DrawUserAppraisals. Drawing runs on the main thread, rebuilds the stack of rows from
 * scratch and then hides the loading indicator. Without a MultiUser, no call is made and the empty
 * message is drawn at once.
 */
using Bravatec.Xamarin.Forms;
using Bravatec.Xamarin.Forms.Menu;
using System;
using System.Collections.Generic;
using System.Linq;
using Xamarin.Forms;

namespace Bravatec.Xamarin.Shell
{
    /// <summary>
    /// Page colours and navbar flags are read from DataManager.Options once, in the constructor,
    /// while row colours and branding are read again each time rows are drawn.
    /// </summary>
    public class UserAppraisals : MenuContainerPage
    {

        DataManager DataManager;
        Label lbl_NoAppraisalsMsg;
        ActivityIndicator ai_Loading;
        /// <summary>
        /// Parent page whose l_Assigns field is overwritten on each load, so the filtered list is
        /// kept on the parent as well as here.
        /// </summary>
        AppraisalsPage s_ParentPage;
        StackLayout sl_Appraisals;
        ColumnDefinition cd_ProfileBtnCol;

        /// <summary>
        /// Holds every assignment returned after the exclusion filter, while l_UserAssigns is the
        /// subset where the current user is the employee, and only that subset is drawn.
        /// </summary>
        List<AppraisalAssignView> l_Assigns;
        List<AppraisalAssignView> l_UserAssigns;

        Color c_AlternatingRowColour;
        /// <summary>
        /// Each read flips the stored colour between the two alternating backgrounds and returns
        /// the new value, so it must be read once per row. Starting from Background2, three reads
        /// give Background1, Background2, Background1.
        /// </summary>
        private Color AlternatingRowColour
        {
            get
            {
                if (c_AlternatingRowColour == DataManager.Options.AlternatingRowBackground1)
                { c_AlternatingRowColour = DataManager.Options.AlternatingRowBackground2; }
                else
                { c_AlternatingRowColour = DataManager.Options.AlternatingRowBackground1; }
                return c_AlternatingRowColour;
            }
        }

        /// <summary>
        /// The base OnAppearing runs only when DataManager.b_RefreshAppraisalAssignList is set, so
        /// otherwise the base class's appearing logic is skipped.
        /// </summary>
        protected override void OnAppearing()
        {
            if (DataManager.b_RefreshAppraisalAssignList)
            {
                base.OnAppearing();
            }
        }

        /// <summary>
        /// GetAppraisalsCompleted dereferences ParentPage when the results arrive, so it must not
        /// be null whenever a MultiUser is set.
        /// </summary>
        public UserAppraisals(DataManager dataManager, AppraisalsPage ParentPage) : base(false)
        {
            DataManager = dataManager;

            NavigationPage.SetHasBackButton(this, DataManager.Options.ShowNavbarButtons);
            NavigationPage.SetHasNavigationBar(this, DataManager.Options.ShowNavBarMenu);

            if (DataManager.Options.BackgroundImage != null)
            {
                BackgroundImage = DataManager.Options.BackgroundImage;
            }

            s_ParentPage = ParentPage;
            // Seeded with the second colour so that the first AlternatingRowColour read yields the
            // first colour.
            c_AlternatingRowColour = DataManager.Options.AlternatingRowBackground2;
            BackgroundColor = DataManager.Options.PageBackground;
            Padding = 0;

            Grid MainGrid = new Grid
            {
                RowSpacing = 0,
                ColumnSpacing = 0,
                Padding = 0,
                BackgroundColor = DataManager.Options.PageBackground
            };
            // Row 0 sizes to the nav buttons when they are present. Row 1 takes the rest and holds
            // the loading indicator, the appraisal list and the empty message, stacked over one
            // another.
            MainGrid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(1, GridUnitType.Auto) });
            MainGrid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(1, GridUnitType.Star) });

            if (DataManager.MultiUser != null)
            {
                // Added without a position, so it lands in row 0, column 0 as Children[0], which
                // ScrollNavButtonIntoView relies on.
                MainGrid.Children.Add(new AppraisalsNavButtons(DataManager, s_ParentPage, AppraisalsPage.AppraisalsPages.UserAppraisals));
            }

            //Main Grid - Row1 : Appraisals
            Grid AppraisalsGrid = new Grid(){ RowSpacing = 0 };
            AppraisalsGrid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(1, GridUnitType.Auto) });
            AppraisalsGrid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(1, GridUnitType.Star) });

            //Main Grid - Row2 : Profile / Sign-Out btn
            Grid ProfileSignOutGrid = new Grid
            {
                VerticalOptions = LayoutOptions.Start,
                HorizontalOptions = LayoutOptions.Fill,
                BackgroundColor = DataManager.Options.PageBackground,
                Padding = 7,
                RowSpacing = 0,
                ColumnSpacing = 10
            };
            ProfileSignOutGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(2, GridUnitType.Star) });
            cd_ProfileBtnCol = new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) };
            ProfileSignOutGrid.ColumnDefinitions.Add(cd_ProfileBtnCol);

            sl_Appraisals = new StackLayout()
            {
                Orientation = StackOrientation.Vertical,
                Spacing = 3
            };

            ScrollView scroller = new ScrollView()
            {
                Content = sl_Appraisals,
                Padding = new Thickness(0, 1, 0, 1)
            };

            // The scroll view goes in row 1 of the inner grid, and row 0 stays empty.
            AppraisalsGrid.Children.Add(scroller, 0, 1);

            ai_Loading = new ActivityIndicator
            {
                IsVisible = true,
                IsRunning = true,
                WidthRequest = 30,
                HeightRequest = 30,
                HorizontalOptions = LayoutOptions.Center,
                VerticalOptions = LayoutOptions.Center
            };
            MainGrid.Children.Add(ai_Loading, 0, 1);

            //Add app content to window
            MainGrid.Children.Add(AppraisalsGrid, 0, 1);

            lbl_NoAppraisalsMsg = new Label
            {
                Text = "No Appraisals",
                IsVisible = false,
                FontSize = 16,
                TextColor = DataManager.Options.DarkText,
                HorizontalOptions = LayoutOptions.Center,
                VerticalOptions = LayoutOptions.Center
            };
            MainGrid.Children.Add(lbl_NoAppraisalsMsg, 0, 1);

            //Main Page content
            Content = MainGrid;
            // The load starts in the constructor and finishes in GetAppraisalsCompleted; without a
            // MultiUser, as in the nav-button check above, the empty message is shown instead.
            if (DataManager.MultiUser != null)
            {
                // Asynchronous call whose IAsyncResult goes to GetAppraisalsCompleted. The cast
                // assumes MultiUser is a Forms.MultiUser.
                DataManager.DataAccess.CallProcedure(DataManager.SessionId, "GetAppraisalAssignView",
                        new List<Param>()
                        {
                            new Param("MultiUserId", ((Forms.MultiUser)DataManager.MultiUser).MultiUserId),
                            new Param("HtmlIntro", 1)
                        },
                        GetAppraisalsCompleted
                    );
            }
            else
            {
                // A null list takes the empty branch of DrawUserAppraisals, which shows "No
                // Appraisals" and stops the indicator.
                DrawUserAppraisals(null);
            }
        }

        internal void ScrollNavButtonIntoView(double deviceWidth)
        {
            // Children[0] is the nav buttons only when MultiUser was set at construction.
            // Otherwise it is the loading indicator, and the type check skips the call.
            if (((Grid)Content).Children[0] is AppraisalsNavButtons)
            {
                ((AppraisalsNavButtons)((Grid)Content).Children[0]).DelayedScrollIntoView(deviceWidth);
            }
        }

        /// <summary>
        /// Any exception, including a failed fetch or cast, goes to
        /// DataManager.GenericFaultHandling, and in that case DrawUserAppraisals is not reached.
        /// </summary>
        void GetAppraisalsCompleted(IAsyncResult result)
        {
            try
            {
                // A null result stays null and skips the filter, while a non-null one is replaced
                // on the parent by its filtered copy.
                s_ParentPage.l_Assigns = DataManager.DataAccess.GetList<AppraisalAssignView>(result);
                if (s_ParentPage.l_Assigns != null)
                { s_ParentPage.l_Assigns = s_ParentPage.l_Assigns.Where(ap => ap.AppraisalTerm != "Mojo").ToList(); } //ignore Mojo Exercise
                l_Assigns = s_ParentPage.l_Assigns;

                // With a null list, ?. leaves l_UserAssigns null, which draws the empty message.
                // For example, three rows with employee ids 7, 7 and 9, with the current user as
                // 7, give two rows.
                l_UserAssigns = l_Assigns?.Where(w => w.EmployeeMultiUserId == ((Forms.MultiUser)DataManager.MultiUser).MultiUserId).ToList();

                DrawUserAppraisals(l_UserAssigns);
            }
            catch (Exception exc)
            {
                DataManager.GenericFaultHandling(exc);
            }
        }

        void DrawUserAppraisals(List<AppraisalAssignView> AppraisalsList)
        {
            // Marshalled to the main thread because the completion callback may arrive on another
            // thread, and view changes must run on the UI thread.
            Device.BeginInvokeOnMainThread(() =>
            {
                // Cleared first so that a later call replaces the rows rather than appending to
                // them.
                sl_Appraisals.Children.Clear();

                // Null and empty lists both fall to the else branch.
                if (AppraisalsList?.Count > 0)
                {
                    lbl_NoAppraisalsMsg.IsVisible = false;
                    // Reset on each draw so the first row always gets AlternatingRowBackground1,
                    // whatever colour the previous draw ended on.
                    c_AlternatingRowColour = DataManager.Options.AlternatingRowBackground2;
                    // Hidden while the rows are built, then faded in once all of them are added.
                    sl_Appraisals.Opacity = 0;
                    // Newest assignment first. The default comparer treats a null AssignDate as
                    // smallest, so such rows come last.
                    foreach (AppraisalAssignView aav in AppraisalsList.OrderByDescending(o => o.AssignDate))
                    {
                        Grid g_App = new Grid
                        {
                            BackgroundColor = AlternatingRowColour,
                            HeightRequest = 50,
                            Padding = 0
                        };
                        g_App.ColumnSpacing = 3;
                        // Column 0 is a fixed 30 units for the status marker, column 1 takes a
                        // star share for the title, and column 2 sizes to its content.
                        g_App.ColumnDefinitions.Add(new ColumnDefinition() { Width = new GridLength(30) });
                        g_App.ColumnDefinitions.Add(new ColumnDefinition() { Width = new GridLength(2, GridUnitType.Star) });
                        g_App.ColumnDefinitions.Add(new ColumnDefinition() { Width = new GridLength(1, GridUnitType.Auto) });

                        // A marker bar in the primary colour flags rows whose status contains
                        // "Employee" or is exactly "Awaiting Both". Contains is case-sensitive,
                        // and a null status throws here.
                        if (aav.AppraisalStatus.Contains("Employee") || aav.AppraisalStatus == "Awaiting Both")
                        {
                            g_App.Children.Add(new BoxView
                            {
                                WidthRequest = 18,
                                HeightRequest = 50,
                                HorizontalOptions = LayoutOptions.Start,
                                VerticalOptions = LayoutOptions.Center,
                                BackgroundColor = DataManager.Options.Primary
                            });
                        }

                        Label lbl_Title = new Label
                        {
                            TextColor = DataManager.Options.DarkText,
                            VerticalOptions = LayoutOptions.Center,
                            FontSize = 13
                        };
                        // Completed rows append the completion date in day/month/year form. For
                        // example, title Annual and status Complete give "Annual - Complete ("
                        // followed by the date and ")".
                        if (aav.CompleteDate != null)
                        {
                            lbl_Title.Text = aav.Title + " - " + aav.AppraisalStatus + " (" + ((DateTime)aav.CompleteDate).ToString("dd/MM/yyyy") + ")";
                        }
                        else
                        {
                            lbl_Title.Text = aav.Title + " - " + aav.AppraisalStatus;
                        }
                        g_App.Children.Add(lbl_Title, 1, 3, 0, 1);

                        // A missing assign date leaves just "Assigned: ".
                        Label lbl_AssignDate = new Label
                        {
                            Text = "Assigned: " + (aav.AssignDate != null ? aav.AssignDate.Value.ToString("dd/MM/yyyy") : ""),
                            TextColor = DataManager.Options.DarkText,
                            VerticalOptions = LayoutOptions.Center,
                            FontSize = 13
                        };
                        g_App.Children.Add(lbl_AssignDate, 3, 0);

                        // For this one branding name only, each row gets a 1-unit dark grey
                        // divider along its bottom edge, spanning four columns.
                        if (DataManager.Options.BrandingName == "Loungers")
                        {
                            BoxView bv = new BoxView
                            {
                                BackgroundColor = DataManager.Options.DarkGrey,
                                HeightRequest = 1,
                                VerticalOptions = LayoutOptions.End,
                                HorizontalOptions = LayoutOptions.FillAndExpand
                            };
                            Grid.SetColumnSpan(bv, 4);
                            g_App.Children.Add(bv);
                        }
                        sl_Appraisals.Children.Add(g_App);
                        // The handler captures this row's g_App and aav, so each tap acts on its
                        // own assignment.
                        g_App.GestureRecognizers.Add(new TapGestureRecognizer()
                        {
                            Command = new Command(x =>
                            {
                                // Tap feedback drops the row to half opacity and fades it back
                                // over 250 ms. The fade is not awaited, so navigation starts
                                // straight away.
                                g_App.Opacity = 0.5;
                                g_App.FadeTo(1, 250);
                                // Appraisal id 389 shows an alert and opens nothing.
                                if (aav.AppraisalId == 389)
                                {
                                    DisplayAlert("Oops!", "You cannot access the Care Certificate on a mobile device", "OK");
                                }
                                else if (aav.ManagerMultiUserId == 0) //Direct to review
                                {
                                    // Rows with a ManagerMultiUserId of 0 open Form360 for the
                                    // assignment.
                                    Navigation.PushAsync(new Form360(DataManager, aav));
                                }
                                else
                                {
                                    // Otherwise the appraisal opens on the employee side, passing
                                    // the row's employee id and the "Employee" role.
                                    Navigation.PushAsync(new AppraisalsContent(DataManager, aav.EmployeeMultiUserId, "Employee", aav));
                                }
                            })
                        });
                    }
                    sl_Appraisals.FadeTo(1, 250);
                }
                else
                {
                    // The message sits in the same grid cell as the list, so it shows over the
                    // empty list area.
                    lbl_NoAppraisalsMsg.IsVisible = true;
                }
                // Runs on both branches, so the indicator stops whether rows were drawn or not.
                ai_Loading.IsVisible = false;
                ai_Loading.IsRunning = false;
            });
        }
    }
}
