/*
 * Shows staff members whose appraisals the current user can open, with one row per employee. The
 * constructor builds the layout with a loading spinner, then either calls the
 * GetAppraisalAssignView procedure or reuses the list already cached on the parent AppraisalsPage.
 * Both paths end in GetAppraisalsCompleted, which drops Mojo-term appraisals and the current
 * user's own, keeps one assignment per employee, and hands the result to DrawStaffAppraisals.
 * DrawStaffAppraisals rebuilds the rows on the main thread, and tapping a row opens
 * StaffAppraisals for that assignment.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Xamarin.Forms;
using Bravatec.Xamarin.Forms;
using Bravatec.Xamarin.Forms.Menu;

namespace Bravatec.Xamarin.Shell
{
    public class StaffAppraisalsList : MenuContainerPage
    {
        DataManager DataManager;
        Label lbl_NoStaffAppraisalsMsg;
        AppraisalsPage s_ParentPage;
        /// <summary>
        /// Every assignment after the Mojo filter, shared with the parent page's cached list.
        /// </summary>
        List<AppraisalAssignView> l_Assigns;
        /// <summary>
        /// Assignments for everyone except the current user. The tab check in DrawStaffAppraisals
        /// scans this list, so it sees all of an employee's assignments, not just the one row kept
        /// per employee.
        /// </summary>
        List<AppraisalAssignView> l_StaffAssigns;
        /// <summary>
        /// One assignment per employee, the one with the highest AppraisalAssignId. These are the
        /// rows that are drawn.
        /// </summary>
        List<AppraisalAssignView> l_StaffNames;
        StackLayout sl_Appraisals;
        ActivityIndicator ai_Loading;

        /// <summary>
        /// Backing field for AlternatingRowColour. Its value is the colour handed out on the last
        /// read.
        /// </summary>
        Color c_AlternatingRowColour;
        Color AlternatingRowColour
        {
            // Each read flips the stored colour, so a read is a state change. Read it exactly once
            // per row. Starting from Background2, successive reads give Background1, Background2,
            // Background1, and so on.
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

        public StaffAppraisalsList(DataManager dataManager, AppraisalsPage ParentPage) : base(false)
        {
            this.DataManager = dataManager;
            s_ParentPage = ParentPage;

            // Starting on Background2 makes the first row come out as Background1.
            c_AlternatingRowColour = DataManager.Options.AlternatingRowBackground2;

            BackgroundColor = DataManager.Options.PageBackground;
            Padding = 0;
            if (DataManager.Options.BackgroundImage != null)
            {
                BackgroundImage = DataManager.Options.BackgroundImage;
            }
            NavigationPage.SetHasBackButton(this, DataManager.Options.ShowNavbarButtons);
            NavigationPage.SetHasNavigationBar(this, DataManager.Options.ShowNavBarMenu);

            Grid mainContainerGrid = new Grid
            {
                RowSpacing = 0,
                ColumnSpacing = 0,
                Padding = 0,
                BackgroundColor = DataManager.Options.PageBackground
            };

            // Row 0 sizes to the nav buttons. Row 1 takes the rest and is shared by the spinner,
            // the list and the empty message, which sit on top of each other and are shown or
            // hidden by visibility.
            mainContainerGrid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(1, GridUnitType.Auto) });
            mainContainerGrid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(1, GridUnitType.Star) });

            if (DataManager.MultiUser != null)
            {
                // Adding without a position places the buttons at row 0, column 0. They are added
                // first so they become Children[0], which ScrollNavButtonIntoView relies on.
                mainContainerGrid.Children.Add(new AppraisalsNavButtons(DataManager, s_ParentPage, AppraisalsPage.AppraisalsPages.StaffAppraisals));
            }

            Grid StaffDetailsGrid = new Grid
            {
                RowSpacing = 0
            };

            StaffDetailsGrid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(1, GridUnitType.Auto) });
            StaffDetailsGrid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(1, GridUnitType.Star) });

            Grid headerContainerGrid = new Grid
            {
                VerticalOptions = LayoutOptions.Start,
                HorizontalOptions = LayoutOptions.Fill,
                BackgroundColor = DataManager.Options.PageBackground,
                Padding = 7,
                RowSpacing = 0,
                ColumnSpacing = 10,
            };

            headerContainerGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(2, GridUnitType.Star) });

            sl_Appraisals = new StackLayout() { Orientation = StackOrientation.Vertical, Spacing = 3 };

            ScrollView sv_Purchases = new ScrollView { Content = sl_Appraisals, Padding = new Thickness(0, 1) };
            // The scroll view fills the star row of the details grid. The auto row above it holds
            // nothing.
            StaffDetailsGrid.Children.Add(sv_Purchases, 0, 1);

            ai_Loading = new ActivityIndicator { IsVisible = true, IsRunning = true, WidthRequest = 30, HeightRequest = 30, HorizontalOptions = LayoutOptions.Center, VerticalOptions = LayoutOptions.Center };
            mainContainerGrid.Children.Add(ai_Loading, 0, 1);

            mainContainerGrid.Children.Add(StaffDetailsGrid, 0, 1);

            lbl_NoStaffAppraisalsMsg = new Label { Text = "No Staff Appraisals", IsVisible = false, FontSize = 16, TextColor = DataManager.Options.DarkText, HorizontalOptions = LayoutOptions.Center, VerticalOptions = LayoutOptions.Center };
            mainContainerGrid.Children.Add(lbl_NoStaffAppraisalsMsg, 0, 1);

            Content = mainContainerGrid;

            #region Get API

            // The parent page holds the loaded list, so the procedure is only called when no list
            // is stored yet. When a list is already stored it is drawn from there.
            if (s_ParentPage.l_Assigns == null)
            {
                // GetAppraisalsCompleted is called when the asynchronous call finishes, possibly
                // off the UI thread.
                DataManager.DataAccess.CallProcedure(DataManager.SessionId, "GetAppraisalAssignView", new List<Param>
                {
                    new Param("MultiUserId", DataManager.MultiUser.MultiUserId),
                    new Param("HtmlIntro", 1)
                },
                new AsyncCallback(GetAppraisalsCompleted));
            }
            else
            {
                // A null result tells GetAppraisalsCompleted to skip fetching and use the parent's
                // stored list.
                GetAppraisalsCompleted(null);
            }

            #endregion
        }

        internal void ScrollNavButtonIntoView(double deviceWidth)
        {
            // The nav buttons exist only when MultiUser was set. Otherwise Children[0] is the
            // spinner, the type test fails, and nothing happens.
            if (((Grid)Content).Children[0] is AppraisalsNavButtons)
            {
                ((AppraisalsNavButtons)((Grid)Content).Children[0]).DelayedScrollIntoView(deviceWidth);
            }
        }   

        void GetAppraisalsCompleted(IAsyncResult result)
        {
            try
            {
                // Runs on the callback of the asynchronous call, or with no result when the parent
                // page already holds the list. Drawing is handed to the main thread in DrawStaffAppraisals.
                if (result != null)
                {
                    // The fetched list is saved on the parent page, so a later instance of this
                    // page takes the cached path in the constructor.
                    s_ParentPage.l_Assigns = DataManager.DataAccess.GetList<AppraisalAssignView>(result);
                }
                // Remove Mojo appraisals
                if (s_ParentPage.l_Assigns != null)
                {
                    // The filtered list is written back to the parent, so the cached copy already
                    // excludes these entries.
                    s_ParentPage.l_Assigns = s_ParentPage.l_Assigns.Where(ap => ap.AppraisalTerm != "Mojo").ToList();
                }
                // If the parent's list is still null, the Where call below throws, and the catch
                // passes the exception to GenericFaultHandling without drawing anything.
                l_Assigns = s_ParentPage.l_Assigns;

                // Remove current user's appraisals from the list
                l_StaffAssigns = l_Assigns.Where(w => w.EmployeeMultiUserId != DataManager.MultiUser.MultiUserId).ToList();
                l_StaffNames = new List<AppraisalAssignView>();

                // Walking in descending AppraisalAssignId order keeps the first match per
                // employee. For example, an employee with assignments 12 and 40 is represented by
                // 40, and that row's date and target are used.
                foreach (AppraisalAssignView aa_Names in l_StaffAssigns.OrderByDescending(o => o.AppraisalAssignId))
                {
                    if (l_StaffNames.Count(c => c.EmployeeMultiUserId == aa_Names.EmployeeMultiUserId) == 0)
                    {
                        l_StaffNames.Add(aa_Names);
                    }
                }

                DrawStaffAppraisals(l_StaffNames);

            }
            catch (Exception genericEx)
            {
                DataManager.GenericFaultHandling(genericEx);
            }
        }


        void DrawStaffAppraisals(List<AppraisalAssignView> l_StaffNames)
        {
            Device.BeginInvokeOnMainThread(() =>
            {
                // Clearing first means a repeated draw replaces the rows instead of appending to
                // them.
                sl_Appraisals.Children.Clear();
                ai_Loading.IsVisible = false;
                ai_Loading.IsRunning = false;

                if(l_StaffNames.Count > 0)
                {
                    lbl_NoStaffAppraisalsMsg.IsVisible = false;
                    // Resetting here makes every redraw start its stripes on Background1.
                    c_AlternatingRowColour = DataManager.Options.AlternatingRowBackground2;
                    // The list stays hidden while rows are added and fades in at the end.
                    sl_Appraisals.Opacity = 0;

                    // Rows appear sorted by employee name, whatever order the deduplication used.
                    foreach (AppraisalAssignView aav in l_StaffNames.OrderBy(o => o.Employee))
                    {
                        // This is the only read of AlternatingRowColour per row, which gives the
                        // alternating stripes.
                        Grid g_App = new Grid()
                        {
                            BackgroundColor = AlternatingRowColour,
                            HeightRequest = 50,
                            Padding = 0,
                            ColumnSpacing = 3
                        };
                        // Column 0 is a fixed 30-unit slot for the status tab, column 1 takes the
                        // remaining width, and column 2 sizes to its content.
                        g_App.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(30, GridUnitType.Absolute) });
                        g_App.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(2, GridUnitType.Star) });
                        g_App.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Auto) });

                        // Display the colour tab if any of the staff member's appraisals is awaiting a manager
                        if (l_StaffAssigns.Count(c => c.EmployeeMultiUserId == aav.EmployeeMultiUserId && (c.AppraisalStatus.Contains("Manager") || c.AppraisalStatus == "Awaiting Both")) > 0)
                        {
                            // The tab is 18 units wide and aligned to the start of column 0. For
                            // example, a status of "Awaiting Manager" or "Awaiting Both" on any of
                            // the employee's assignments shows it.
                            g_App.Children.Add(new BoxView { WidthRequest = 18, HeightRequest = 50, HorizontalOptions = LayoutOptions.Start, VerticalOptions = LayoutOptions.Center, BackgroundColor = DataManager.Options.Primary }, 0, 0);
                        }

                        Label lbl_Emp = new Label { Text = aav.Employee, TextColor = DataManager.Options.DarkText, VerticalOptions = LayoutOptions.Center, FontSize = 11 };
                        // The name starts at column 1 and spans two columns.
                        g_App.Children.Add(lbl_Emp, 1, 3, 0, 1);
                        
                        // A missing AssignDate leaves the date blank. This runs on the UI thread,
                        // outside the try block in GetAppraisalsCompleted.
                        Label lbl_Date = new Label { Text = "Assigned: " + (aav.AssignDate != null ? ((DateTime)aav.AssignDate).ToString("dd/MM/yyyy") : ""), TextColor = DataManager.Options.DarkText, VerticalOptions = LayoutOptions.Center, FontSize = 13 };
                        g_App.Children.Add(lbl_Date, 3, 0);
                        // On Windows the date font goes from 13 to 14.
                        if (Device.OS == TargetPlatform.Windows)
                        {
                            lbl_Date.FontSize = 14;
                        }

                        // For this branding name only, a one-unit divider is drawn along the
                        // bottom of the row, spanning four columns from column 0.
                        if (DataManager.Options.BrandingName == "Loungers")
                        {
                            g_App.Children.Add(new BoxView { BackgroundColor = DataManager.Options.DarkGrey, HeightRequest = 1, VerticalOptions = LayoutOptions.End, HorizontalOptions = LayoutOptions.FillAndExpand }, 0, 4, 0, 1);
                        }

                        sl_Appraisals.Children.Add(g_App);

                        // Tapping dims the row to half opacity and fades it back as visual
                        // feedback before acting.
                        g_App.GestureRecognizers.Add(new TapGestureRecognizer()
                        {
                            Command = new Command((x) =>
                            {
                                g_App.Opacity = 0.5;
                                g_App.FadeTo(1);
                                // Assignments with this AppraisalId show an alert and stay on this
                                // page instead of opening.
                                if (aav.AppraisalId == 389)
                                {
                                    DisplayAlert("Oops!", "You cannot access the Care Certificate on a mobile device", "OK");
                                    return;
                                }
                                // The page opens with the row's assignment, which is the
                                // employee's highest-id one, along with the shared parent page.
                                Navigation.PushAsync(new StaffAppraisals(DataManager, aav, s_ParentPage));

                            })
                        });
                    }
                    sl_Appraisals.FadeTo(1);
                }
                else
                {
                    // This runs when no other staff remain after the filters, replacing the hidden
                    // spinner.
                    lbl_NoStaffAppraisalsMsg.IsVisible = true;
                }
            });
        }


    }
}
