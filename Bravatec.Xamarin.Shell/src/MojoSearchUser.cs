/*
 * Shows a page where a manager searches the users below them and assigns the chosen Mojo to one of
 * them. The constructor builds the layout and starts a GetDescendants call. Its callback,
 * GetUsersCompleted, requests GetSites and then fills the shared Employees collection on the main
 * thread, with one row per distinct descendant other than the signed-in user and a GetPosition
 * lookup for each row that has a position id. Searching swaps the list's items source for a name
 * filter over Employees. Tapping a row asks for confirmation, calls AssignAppraisal and, when
 * exactly one id comes back, opens MojoQuestion with the new assignment.
 */
using Bravatec.Xamarin.Forms;
using Bravatec.Xamarin.Forms.Menu;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using Xamarin.Forms;

namespace Bravatec.Xamarin.Shell
{
    /// <summary>
    /// Keeps two views of the same users: l_DescendantMultiUsers holds full user records for the
    /// tap handler, while Employees holds only the display rows bound to the list.
    /// </summary>
    public class MojoSearchUser : MenuContainerPage
    {
        #region Private Variables

        /// <summary>
        /// Supplies the session, the signed-in user, the theming options and the data access used
        /// by every stored procedure call on this page.
        /// </summary>
        private DataManager DataManager;

        /// <summary>
        /// Set only when an assignment returns exactly one id, and then passed to the next page.
        /// </summary>
        private AppraisalAssignView aav_Current;

        private ActivityIndicator ai_Loading;

        /// <summary>
        /// Appraisal id sent with AssignAppraisal and copied into the assignment record.
        /// </summary>
        private int i_AppraisalSelected;

        /// <summary>
        /// Built on the main thread in GetUsersCompleted and searched by E_Search_Completed. It
        /// holds at most one row per MultiUserId, because each Add is guarded by a Count check.
        /// </summary>
        ObservableCollection<ChunksAttendee> Employees = new ObservableCollection<ChunksAttendee>();

        /// <summary>
        /// Each read flips the stored colour and returns the new value, so successive reads
        /// alternate. Starting from the default colour, the first read gives F1F1F2, the second
        /// White and the third F1F1F2 again. Reads happen once per cell the data template creates,
        /// so the banding follows the order in which cells are created.
        /// </summary>
        private Color AlternatingRowColour
        {
            get
            {
                if (c_AlternatingRowColour == Color.FromHex("F1F1F2"))
                {
                    c_AlternatingRowColour = Color.White;
                }
                else
                {
                    c_AlternatingRowColour = Color.FromHex("F1F1F2");
                }

                return c_AlternatingRowColour;
            }
        }

        private Color c_AlternatingRowColour;

        /// <summary>
        /// Descendants from GetDescendants, de-duplicated by MultiUserId once the sites arrive. The
        /// tap handler looks users up here by id.
        /// </summary>
        private List<MultiUserExtended> l_DescendantMultiUsers = new List<MultiUserExtended>();

        private ListView lv;

        private Entry e_Search;

        /// <summary>
        /// Mojo name shown in the assign confirmation.
        /// </summary>
        private string s_MojoSelected = "";

        /// <summary>
        /// Chooses the page title and is handed on to MojoQuestion.
        /// </summary>
        private bool b_ViewMojo;

        #endregion

        #region Constructors

        /// <summary>
        /// Stacks the header, search entry, search button, column headings, loading spinner and
        /// list in that vertical order, then starts the descendant fetch. Rows arrive later through
        /// callbacks, so the list is empty when the page first shows.
        /// </summary>
        public MojoSearchUser(DataManager dataManager, string selectedMojo, int selectedAppraisalId, bool ViewMojo) : base(false)
        {
            this.DataManager = dataManager;
            this.i_AppraisalSelected = selectedAppraisalId;
            this.s_MojoSelected = selectedMojo;
            this.b_ViewMojo = ViewMojo;

            if (ViewMojo)
                Title = "View Mojo";
            else
                Title = "New Mojo";

            StackLayout sl_MainLayout = new StackLayout()
            {
                Spacing = 20
            };

            // The back button and the navigation bar are shown or hidden according to the options.
            NavigationPage.SetHasBackButton(this, DataManager.Options.ShowNavbarButtons);
            NavigationPage.SetHasNavigationBar(this, DataManager.Options.ShowNavBarMenu);

            //Header
            Frame f_Label = new Frame()
            {
                Padding = new Thickness(10, 20, 10, 0),
                HasShadow = false
            };

            f_Label.Content = new Label()
            {
                Text = "Search Employee",
                HorizontalOptions = LayoutOptions.Center,
                TextColor = this.DataManager.Options.DarkText
            };

            sl_MainLayout.Children.Add(f_Label);

            //Search Box
            Frame f_SearchBox = new Frame()
            {
                Padding = new Thickness(10, 0, 0, 0),
                HasShadow = false
            };

            e_Search = new Entry()
            {
                Placeholder = "Employee Name",
                PlaceholderColor = this.DataManager.Options.DarkGrey,
                TextColor = this.DataManager.Options.DarkText
            };

            f_SearchBox.Content = e_Search;

            sl_MainLayout.Children.Add(f_SearchBox);

            #region Buttons

            Grid grid_Buttons = new Grid()
            {
                Padding = new Thickness(30, 0, 30, 0)
            };

            Button btn_Search = new Button()
            {
                Text = "Search",
                WidthRequest = 300,
                BorderRadius = 1,
                HeightRequest = 65,
                BorderWidth = 1.0,
                BackgroundColor = Color.FromHex("ffffff"),
                BorderColor = Color.FromHex("3874CE"),
                TextColor = Color.FromHex("3874CE")
            };

            // Search Grid
            Grid grid_Search = new Grid()
            {
                Padding = new Thickness(20, 0, 10, 0)
            };

            // Three equal star columns match the three equal columns in each row template, so the
            // headings sit over name, position and site.
            grid_Search.ColumnDefinitions.Add(new ColumnDefinition() { Width = new GridLength(1, GridUnitType.Star) });
            grid_Search.ColumnDefinitions.Add(new ColumnDefinition() { Width = new GridLength(1, GridUnitType.Star) });
            grid_Search.ColumnDefinitions.Add(new ColumnDefinition() { Width = new GridLength(1, GridUnitType.Star) });

            grid_Search.RowDefinitions.Add(new RowDefinition() { Height = new GridLength(18, GridUnitType.Absolute) });

            grid_Search.Children.Add(new Label() { Text = "Employee", TextColor = this.DataManager.Options.DarkText, FontSize = this.DataManager.Options.SmallTextSize }, 0, 0);
            grid_Search.Children.Add(new Label() { Text = "Position", TextColor = this.DataManager.Options.DarkText, FontSize = this.DataManager.Options.SmallTextSize }, 1, 0);
            grid_Search.Children.Add(new Label() { Text = "Site", TextColor = this.DataManager.Options.DarkText, FontSize = this.DataManager.Options.SmallTextSize }, 2, 0);


            // Starts bound to the Employees collection itself, so rows added by the callbacks
            // appear as they arrive.
            lv = new ListView()
            {
                ItemsSource = Employees,
                ItemTemplate = GetDataTemplate(),
                SeparatorVisibility = SeparatorVisibility.None

            };

            #endregion

            #region Search

            // Pressing return in the entry and clicking the button run the same filter.
            e_Search.Completed += E_Search_Completed;

            btn_Search.Clicked += E_Search_Completed;

            //Grid for buttons
            grid_Buttons.Children.Add(btn_Search, 0, 0);

            #endregion

            // The request is issued while the layout is still being built. GetUsersCompleted
            // chains the next call when the reply arrives.
            this.DataManager.DataAccess.CallProcedure(this.DataManager.SessionId, "GetDescendants", new List<Param>()
            {
                new Param("MultiId", this.DataManager.MultiUser.MultiId), new Param("MultiUserId", this.DataManager.MultiUser.MultiUserId)
            }, GetUsersCompleted);

            sl_MainLayout.Children.Add(grid_Buttons);
            sl_MainLayout.Children.Add(grid_Search);

            //Loading
            ai_Loading = new ActivityIndicator()
            {
                IsVisible = true,
                IsRunning = true,
                WidthRequest = 30,
                HeightRequest = 30,
                HorizontalOptions = LayoutOptions.Center,
                VerticalOptions = LayoutOptions.Center
            };

            // The spinner starts running and is hidden once the rows for the sites reply have been
            // built.
            sl_MainLayout.Children.Add(ai_Loading);

            sl_MainLayout.Children.Add(lv);

            //Apply Theming
            BackgroundColor = DataManager.Options.PageBackground;

            Content = sl_MainLayout;
        }

        #endregion

        #region Events

        /// <summary>
        /// Filters on a case-insensitive substring of Name: the text "ANN" matches "Joanne Smith"
        /// because both sides are lower-cased before Contains. Empty or whitespace text restores
        /// the full collection.
        /// </summary>
        private void E_Search_Completed(object sender, EventArgs e)
        {
            if (e_Search.Text != null)
            {
                e_Search.Text.ToLower();
            }

            if (!string.IsNullOrWhiteSpace(e_Search.Text))
            {
                // Where is lazy, so the filter runs against Employees whenever the list view
                // enumerates its source.
                lv.ItemsSource = Employees.Where(w => w.Name.ToLower().Contains(e_Search.Text.ToLower()));
            }
            else
            {
                lv.ItemsSource = Employees;
            }
        }

        #endregion

        #region Methods

        /// <summary>
        /// Runs when GetDescendants replies. It reads the result, then issues GetSites, whose
        /// callback builds the rows.
        /// </summary>
        private void GetUsersCompleted(IAsyncResult result)
        {
            l_DescendantMultiUsers = this.DataManager.DataAccess.GetList<MultiUserExtended>(result, true);

            // Sites are fetched only after the descendants have arrived, so both lists are
            // available when the rows are built. The rows are built on the main thread, as the
            // list view is bound to Employees.
            this.DataManager.DataAccess.CallProcedure(this.DataManager.SessionId, "GetSites", new List<Param>() { new Param("MultiId", this.DataManager.MultiUser.MultiId), new Param("MultiUserId", null) }, result3 => Device.BeginInvokeOnMainThread(() =>
            {
                try
                {
                    List<Site_View> Sites = this.DataManager.DataAccess.GetList<Site_View>(result3, true);

                    // Keeps the first record for each MultiUserId, so a user returned twice yields
                    // one row: ids 5, 7, 5 become 5, 7.
                    l_DescendantMultiUsers = l_DescendantMultiUsers.GroupBy(g => g.MultiUserId).Select(s => s.First()).ToList();

                    foreach (var item_User in l_DescendantMultiUsers)
                    {
                        // Skips the signed-in user and any id already in Employees, so rows are
                        // never added twice.
                        if (item_User.MultiUserId != this.DataManager.MultiUser.MultiUserId && Employees.Count(c => c.MultiUserId == item_User.MultiUserId) == 0)
                        {
                            // Gets the Site Name for the user
                            Site_View s_Site = null;

                            // A SiteId of 0 skips the lookup. If no site is found, the row shows
                            // Head Office.
                            if (item_User.SiteId != 0)
                            {
                                s_Site = Sites.FirstOrDefault(f => f.SiteId == item_User.SiteId);
                            }

                            // A null position becomes an empty string, which is shown until a
                            // GetPosition reply replaces it.
                            string PositionEmployee = "";

                            if (item_User.Position != null)
                            {
                                PositionEmployee = item_User.Position;
                            }

                            // This lookup completes after the employee has already been added with
                            // PositionEmployee's current value, so its reply sets the position on the
                            // added row and puts the row back in its place, on the main thread,
                            // which redraws it.
                            if (item_User.PositionId != null)
                            {
                                this.DataManager.DataAccess.CallProcedure(this.DataManager.SessionId, "GetPosition", new List<Param>() { new Param("PositionId", item_User.PositionId) }, result4 => Device.BeginInvokeOnMainThread(() =>
                                {
                                    List<Position> positions = this.DataManager.DataAccess.GetList<Position>(result4, true);

                                    // The row is updated only when exactly one position comes
                                    // back. Zero or several results leave it unchanged.
                                    if (positions.Count == 1)
                                    {
                                        ChunksAttendee ca_Employee = Employees.First(f => f.MultiUserId == item_User.MultiUserId);
                                        ca_Employee.Position = positions[0].Description;
                                        Employees[Employees.IndexOf(ca_Employee)] = ca_Employee;
                                    }
                                }));
                            }

                            Employees.Add(new ChunksAttendee()
                            {
                                Name = item_User.Firstname + " " + item_User.Surname,
                                Position = PositionEmployee,
                                Site = s_Site != null ? s_Site.SiteName : "Head Office",
                                MultiUserId = item_User.MultiUserId
                            });
                        }
                    }

                    // Hides the spinner once every row for this reply has been added. GetPosition
                    // replies may still be pending at that point.
                    Device.BeginInvokeOnMainThread(() =>
                    {
                        ai_Loading.IsRunning = false;
                        ai_Loading.IsVisible = false;
                    });
                }
                catch (Exception ex)
                {
                    // Any exception while building rows goes to the shared fault handler. In that
                    // case the spinner-hiding step is not reached.
                    this.DataManager.GenericFaultHandling(ex);
                }
            }));
        }

        // Binds/defines the 3 labels to the cell
        private DataTemplate GetDataTemplate()
        {
            // The factory runs once for each cell the list view creates, so every cell gets its
            // own grid, labels and tap handler.
            return new DataTemplate(() =>
            {
                ViewCell cell = new ViewCell();

                // Reading AlternatingRowColour here flips it, so neighbouring cells as they are
                // created get different backgrounds.
                Grid gr_Row = new Grid()
                {
                    Padding = new Thickness(10, 0, 10, 0),
                    BackgroundColor = this.AlternatingRowColour
                };

                // The row's ClassId carries the MultiUserId as text. The tap handler uses it both
                // to find the user and to pass the numeric id on.
                gr_Row.SetBinding(Label.ClassIdProperty, new Binding("MultiUserId"));

                // Nested Grid Items
                gr_Row.ColumnDefinitions.Add(new ColumnDefinition() { Width = new GridLength(1, GridUnitType.Star) });
                gr_Row.ColumnDefinitions.Add(new ColumnDefinition() { Width = new GridLength(1, GridUnitType.Star) });
                gr_Row.ColumnDefinitions.Add(new ColumnDefinition() { Width = new GridLength(1, GridUnitType.Star) });

                gr_Row.RowDefinitions.Add(new RowDefinition() { Height = new GridLength(45, GridUnitType.Absolute) });

                Label lbl_Name = new Label() { FontSize = this.DataManager.Options.SmallTextSize, VerticalOptions = LayoutOptions.Center, TextColor = this.DataManager.Options.DarkText };
                Label lbl_Position = new Label() { FontSize = this.DataManager.Options.SmallTextSize - 2, VerticalOptions = LayoutOptions.Center, TextColor = this.DataManager.Options.DarkText };
                Label lbl_Site = new Label() { FontSize = this.DataManager.Options.SmallTextSize, VerticalOptions = LayoutOptions.Center, TextColor = this.DataManager.Options.DarkText };


                lbl_Name.SetBinding(Label.TextProperty, new Binding("Name"));
                lbl_Position.SetBinding(Label.TextProperty, new Binding("Position"));
                lbl_Site.SetBinding(Label.TextProperty, new Binding("Site"));

                // The recognizer is attached to the whole row grid, so a tap anywhere on the row
                // starts an assignment.
                TapGestureRecognizer tgr = new TapGestureRecognizer();
                tgr.Tapped += async (sender, e) =>
                {
                    // Matches each MultiUserId's string form against the bound ClassId, so 42
                    // matches "42".
                    MultiUserExtended me_User = l_DescendantMultiUsers.First(f => f.MultiUserId.ToString() == gr_Row.ClassId);

                    // DisplayAlert returns true only for Assign. Cancel ends the handler without a
                    // server call.
                    if (await DisplayAlert("Assign Mojo", "Assign the " + s_MojoSelected + " Mojo to " + me_User.Firstname + " " + me_User.Surname, "Assign", "Cancel"))
                    {
                        // AllowDupes is sent as 1 and MeetingLocation as null, with the signed-in
                        // user as the manager.
                        this.DataManager.DataAccess.CallProcedure(this.DataManager.SessionId, "AssignAppraisal", new List<Param>()
                        {
                            new Param("AppraisalId", i_AppraisalSelected),
                            new Param("EmployeeMultiUserId", me_User.MultiUserId),
                            new Param("ManagerMultiUserId", DataManager.MultiUser.MultiUserId),
                            new Param("AllowDupes", 1),
                            new Param("MeetingLocation", null)
                    }, res =>
                            {
                                List<IdObj> appraisalAssignIds = this.DataManager.DataAccess.GetList<IdObj>(res, true);

                                // An assignment record is built, and the Mojo opened, only when
                                // exactly one id comes back.
                                if (appraisalAssignIds.Count == 1)
                                {
                                    int AppraisalAssignId = appraisalAssignIds[0].Id;

                                    // The status starts as Awaiting Manager, and the employee name
                                    // is built the same way as the row's name.
                                    aav_Current = new AppraisalAssignView()
                                    {
                                        AppraisalAssignId = AppraisalAssignId,
                                        AppraisalId = i_AppraisalSelected,
                                        EmployeeMultiUserId = me_User.MultiUserId,
                                        ManagerMultiUserId = DataManager.MultiUser.MultiUserId,
                                        AppraisalStatus = "Awaiting Manager",
                                        Employee = me_User.Firstname + " " + me_User.Surname
                                    };

                                    // The row's labels supply the name, position and site as
                                    // currently displayed, including a position filled in later by
                                    // GetPosition.
                                    NavigateToNextPage(Convert.ToInt32(gr_Row.ClassId), lbl_Name.Text, lbl_Position.Text, lbl_Site.Text, aav_Current);
                                }
                            });
                    }
                };

                gr_Row.GestureRecognizers.Add(tgr);

                gr_Row.Children.Add(lbl_Name, 0, 0);
                gr_Row.Children.Add(lbl_Position, 1, 0);
                gr_Row.Children.Add(lbl_Site, 2, 0);

                cell.View = gr_Row;

                return cell;
            });
        }

        /// <summary>
        /// Navigates to the next page
        /// </summary>
        /// <param name="ClassId"></param>
        /// <param name="s_Name"></param>
        /// <param name="s_Pos"></param>
        /// <param name="s_Site"></param>
        /// <param name="aav_Current"></param>
        private async void NavigateToNextPage(int ClassId, string s_Name, string s_Pos, string s_Site, AppraisalAssignView aav_Current)
        {
            // Navigation is moved to the main thread because this is reached from a data-access
            // callback.
            Device.BeginInvokeOnMainThread(() =>
            {
                // MojoQuestion receives the employee id, the display texts, the new assignment
                // record and the view flag.
                Navigation.PushAsync(new MojoQuestion(this.DataManager, ClassId, s_Name, s_Pos, s_Site, aav_Current, b_ViewMojo));
            });
        }

        #endregion
    }
}
