/*
 * Shows a searchable list of active users, from which users can be added to an appraisal
 * assignment, up to a combined total of five. Typing three or more characters calls the
 * Search_MultiUsers_Summary procedure. Its asynchronous callback parses the rows and has DrawUsers
 * rebuild the list on the UI thread. Tapping a row toggles its id in a pending selection. The Add
 * to List button moves those ids into DataManager.l_MuIds360Form, sends one
 * Create_Generic_Configuration call per id and redraws. DataManager.l_MuIds360Form acts as the
 * shared exclusion set: DrawUsers hides every user whose id is in it, so users already added do
 * not reappear.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Xamarin.Forms;
using Bravatec.Xamarin.Forms;
using Bravatec.Xamarin.Forms.Menu;

namespace Bravatec.Xamarin.Shell
{
    public class SearchList : MenuContainerPage
    {
        private DataManager DataManager;
        private ActivityIndicator ai_Loading;
        private int i_CurrentMultiUserId;
        private Label lbl_Name, lbl_Position, lbl_NoStatsMsg;
        private Entry e_Search;
        /// <summary>
        /// True while the search text is shorter than three characters. DrawUsers then draws no
        /// rows, so a search result that arrives after the text was shortened does not refill the
        /// list.
        /// </summary>
        private bool b_ClearSearch;
        private Button btn_AddtoList, btn_Search;
        private List<MultiUserSummary> l_Users = new List<MultiUserSummary>();
        private StackLayout sl_AppraiserList;
        private Bravatec.Xamarin.Forms.AppraisalAssignView aav;
        private Color c_AlternatingRowColour;
        /// <summary>
        /// Ids tapped but not yet added. The tap handler adds and removes ids here, and the Add to
        /// List handler empties it after sending.
        /// </summary>
        private List<int> l_MuIdsToAddToList = new List<int>();
        /// <summary>
        /// Reading this property flips the stored colour between the two alternating backgrounds
        /// and returns the new value, so each read advances the stripe. Any extra read shifts the
        /// colour of later rows.
        /// </summary>
        private Color AlternatingRowColour
        {
            get
            {
                if (c_AlternatingRowColour == DataManager.Options.AlternatingRowBackground1) { c_AlternatingRowColour = DataManager.Options.AlternatingRowBackground2; }
                else { c_AlternatingRowColour = DataManager.Options.AlternatingRowBackground1; }
                return c_AlternatingRowColour;
            }
        }
        public SearchList(DataManager dataManager, List<int> l_ExlcudeMuIds, Bravatec.Xamarin.Forms.AppraisalAssignView aav_View) : base(false)
        {
            this.DataManager = dataManager;
            aav = aav_View;
            // ToList stores a new list built from the excluded ids, so ids added on this page go
            // into DataManager's list and not into the list object the caller passed in.
            this.DataManager.l_MuIds360Form = l_ExlcudeMuIds.ToList<int>();
            Grid stack = new Grid()
            { Padding = 5, BackgroundColor = this.DataManager.Options.PageBackground, RowSpacing = 0, ColumnSpacing = 0 };
            // The search frame goes in row 0, the scrolling list in the auto-sized row 1 and the
            // button in row 2.
            stack.RowDefinitions.Add(new RowDefinition { Height = new GridLength(1, GridUnitType.Star) });
            stack.RowDefinitions.Add(new RowDefinition { Height = new GridLength(1, GridUnitType.Auto) });
            stack.RowDefinitions.Add(new RowDefinition { Height = new GridLength(1, GridUnitType.Star) });
            e_Search = new Entry
            {
                BackgroundColor = DataManager.Options.SearchBar,
                TextColor = DataManager.Options.DarkText,
                Placeholder = "Search",
                VerticalOptions = LayoutOptions.Center,
                Keyboard = Keyboard.Create(KeyboardFlags.None)
            };
            e_Search.TextChanged += (sender, e) =>
            {
                // Only terms of three or more characters are sent. For example, "ab" clears the
                // list, while "abc" starts a search. Each further keystroke sends a new request.
                if (e_Search.Text.Length > 2)
                {
                    DataManager.DataAccess.CallProcedure(this.DataManager.SessionId, "Search_MultiUsers_Summary",
                            new List<Param> {
                                        new Param("SearchTerm",e_Search.Text),
                                        new Param("ActiveOnly",1),
                                        new Param("MultiId",this.DataManager.MultiUser.MultiId)
                            }, GetMultiUsersSearchCompleted);
                    ai_Loading.IsVisible = true;
                    ai_Loading.IsRunning = true;
                    // Resetting the flag lets the result of this search be drawn.
                    b_ClearSearch = false;
                }
                else
                {
                    // Clearing the rows here keeps the list empty for short terms, and the flag
                    // stops a pending result from redrawing them.
                    b_ClearSearch = true;
                    sl_AppraiserList.Children.Clear();
                    ai_Loading.IsVisible = false;
                    ai_Loading.IsRunning = false;
                }
            };
            Frame frmSearch = new Frame
            {
                BackgroundColor = DataManager.Options.SearchBackground,
                Content = e_Search,
                Padding = new Thickness(0, 5),
                HasShadow = false
            };
            stack.Children.Add(frmSearch);
            NavigationPage.SetHasBackButton(this, this.DataManager.Options.ShowNavbarButtons);
            NavigationPage.SetHasNavigationBar(this, this.DataManager.Options.ShowNavBarMenu);
            // Add Appraisal List
            ScrollView sv_Appraisers = new ScrollView
            {
                HorizontalOptions = LayoutOptions.StartAndExpand,
                Padding = new Thickness(0),
                Orientation = ScrollOrientation.Vertical,
                Content = sl_AppraiserList = new StackLayout
                {
                    Orientation = StackOrientation.Vertical,
                    HorizontalOptions = LayoutOptions.StartAndExpand,
                }
            };
            stack.Children.Add(sv_Appraisers, 0, 1);
            //Add Submit Button
            btn_AddtoList = new Button
            {
                IsEnabled = false,
                FontSize = DataManager.Options.LargeTextSize,
                HeightRequest = 40,
                FontFamily = this.DataManager.Options.TextFamily,
                Text = "Add to List",
                BackgroundColor = DataManager.Options.ButtonBackground,
                TextColor = DataManager.Options.ButtonText,
                FontAttributes = FontAttributes.Bold,
                BorderRadius = 0
            };
            stack.Children.Add(btn_AddtoList, 0, 2);
            btn_AddtoList.Clicked += Btn_AddtoList_Clicked;
            //Add Loading icon
            ai_Loading = new ActivityIndicator
            {
                IsVisible = false,
                IsRunning = false,
                WidthRequest = 30,
                HeightRequest = 30,
                HorizontalOptions = LayoutOptions.Center,
                VerticalOptions = LayoutOptions.Center
            };
            // This overload takes left, right, top and bottom, so the spinner covers column 0
            // across rows 0 and 1, centred over the search box and the list.
            stack.Children.Add(ai_Loading, 0, 1, 0, 2);
            this.Content = stack;
        }

        private void Btn_AddtoList_Clicked(object sender, EventArgs e)
        {
            // The limit counts users already on the form plus those selected. For example, 3
            // existing and 3 selected gives 6, which is rejected, while 3 and 2 gives exactly 5,
            // which is accepted.
            if (this.DataManager.l_MuIds360Form.Count + l_MuIdsToAddToList.Count > 5)
            {
                // When more than one user is selected, the message asks the user to deselect
                // someone, because a smaller selection might still fit.
                if(l_MuIdsToAddToList.Count > 1)
                {
                    DisplayAlert("Warning", "You have reached the maximum allocation. Please deselect at least one user", "OK");

                }
                else
                {
                    DisplayAlert("Warning", "You have reached the maximum allocation", "OK");
                }
                
            }
            else
            {
                foreach(int muid in l_MuIdsToAddToList)
                {
                    // The id is added to the shared list before the server call, so the redraw
                    // below hides the user at once without waiting for the insert.
                    this.DataManager.l_MuIds360Form.Add(muid);
                    // One procedure call is made per selected id. The id goes as a string in
                    // Value, and the assignment's id goes as Parent_Id.
                    this.DataManager.DataAccess.CallProcedure(this.DataManager.SessionId, "Create_Generic_Configuration",
                    new List<Param> {
                            new Param("Parent_Id",aav.AppraisalAssignId),
                            new Param("Generic_Configuration_Table_Id",31),
                            new Param("Generic_Configuration_Key_Id",214),
                            new Param("Value",muid.ToString()),
                            new Param("Create_Id",this.DataManager.MultiUser.MultiUserId)
                    }, CreateGenericConfigurationCompleted);
                }
                // The selection is cleared and the button disabled, so a second click cannot send
                // the same ids again.
                l_MuIdsToAddToList.Clear();

                btn_AddtoList.IsEnabled = false;
                // The last search result is redrawn, and the filter in DrawUsers removes the users
                // just added.
                DrawUsers(l_Users);
            }
        }

        internal void DrawUsers(List<MultiUserSummary> l_MuIds)
        {
            // Starting from the second colour makes the first AlternatingRowColour read return the
            // first colour, so rows run 1, 2, 1, 2.
            this.c_AlternatingRowColour = DataManager.Options.AlternatingRowBackground2;

            sl_AppraiserList.Children.Clear();

            // Users already on the form are filtered out of every redraw, whatever the search
            // returned.
            l_MuIds = l_MuIds.Where(w => !this.DataManager.l_MuIds360Form.Contains(w.MultiUserId)).ToList();

            // No rows are drawn when every user is filtered out, or when the search box holds
            // fewer than three characters.
            if (l_MuIds.Count > 0 && !b_ClearSearch)
            {
                foreach (var mu_Appraisers in l_MuIds.OrderBy(o => o.Firstname))
                {
                    Grid stackview = new Grid() { BackgroundColor = AlternatingRowColour, HorizontalOptions = LayoutOptions.FillAndExpand };
                    // A person already chosen is redrawn selected, so a tap deselects them.
                    if (l_MuIdsToAddToList.Contains(mu_Appraisers.MultiUserId))
                        stackview.BackgroundColor = DataManager.Options.SelectedTabBackground;
                    stackview.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Auto) });
                    // ClassId carries the user id as text. The tap handler converts it back to an
                    // int and compares it across rows.
                    stackview.ClassId = mu_Appraisers.MultiUserId.ToString();

                    // A user whose SiteId matches no entry in l_Sites is shown as Head Office.
                    var site = this.DataManager.l_Sites.FirstOrDefault(f => mu_Appraisers.SiteId == f.SiteId);

                    StackLayout nameStack = new StackLayout
                    {
                        Children = {
                            new Label
                            {
                                Text = mu_Appraisers.Firstname + " " + mu_Appraisers.Surname,
                                HorizontalOptions = LayoutOptions.Start,
                                TextColor = DataManager.Options.DarkText,
                                VerticalOptions = LayoutOptions.Center,
                                FontSize = 13
                            },
                            new Label
                            {
                                Text = mu_Appraisers.Position != null? mu_Appraisers.Position: "No Position",
                                HorizontalOptions = LayoutOptions.Start,
                                TextColor = DataManager.Options.DarkText,
                                VerticalOptions = LayoutOptions.Center,
                                FontSize = 12,
                                FontAttributes = FontAttributes.Italic
                            },
                            new Label
                            {
                                Text = site != null? site.SiteName: "Head Office",
                                HorizontalOptions = LayoutOptions.Start,
                                TextColor = DataManager.Options.DarkerGrey,
                                VerticalOptions = LayoutOptions.Center,
                                FontSize = 12
                            }
                        },
                        Orientation = StackOrientation.Vertical,
                        Padding = new Thickness(5),
                        HorizontalOptions = LayoutOptions.StartAndExpand
                    };
                    stackview.Children.Add(nameStack);

                    stackview.GestureRecognizers.Add(new TapGestureRecognizer
                    {
                        Command = new Command((x) =>
                        {
                            // The row's background colour is its only selection state, so a row
                            // showing the selected colour counts as selected.
                            if (stackview.BackgroundColor != DataManager.Options.SelectedTabBackground)
                            {
                                stackview.BackgroundColor = DataManager.Options.SelectedTabBackground;
                                l_MuIdsToAddToList.Add(Convert.ToInt32(stackview.ClassId));
                                btn_AddtoList.IsEnabled = true;
                            }
                            else
                            {
                                // On deselect, the button turns off again once no ids remain
                                // selected.
                                l_MuIdsToAddToList.Remove(Convert.ToInt32(stackview.ClassId));
                                if(l_MuIdsToAddToList.Count == 0)
                                {
                                    btn_AddtoList.IsEnabled = false;
                                }
                                // This read also advances the shared stripe colour. The loop below
                                // then sets tempColour to the background of each row that precedes
                                // the tapped one.
                                var tempColour = AlternatingRowColour;
                                // Every child of the list is a Grid built above, so the type test
                                // passes each row and the cast holds.
                                foreach (Grid g in sl_AppraiserList.Children.Where(w => w.GetType().ToString().EndsWith("Grid")))
                                {
                                    if (g.ClassId == stackview.ClassId)
                                    {
                                        // The tapped row gets the second colour only when the
                                        // colour before it is the first colour. Any other colour,
                                        // including the selected colour, gives it the first
                                        // colour.
                                        if (tempColour == DataManager.Options.AlternatingRowBackground1)
                                        {
                                            g.BackgroundColor = DataManager.Options.AlternatingRowBackground2;
                                        }
                                        else
                                        {
                                            g.BackgroundColor = DataManager.Options.AlternatingRowBackground1;
                                        }
                                        // The loop stops at the tapped row, so rows after it keep
                                        // their colours.
                                        break;
                                    }
                                    else
                                    {
                                        tempColour = g.BackgroundColor;
                                    }
                                }
                            }

                        })
                    });

                    this.sl_AppraiserList.Children.Add(stackview);
                }
            }
            ai_Loading.IsVisible = false;
            ai_Loading.IsRunning = false;
        }

        private void GetMultiUsersSearchCompleted(IAsyncResult result)
        {
            try
            {
                // Each completed search replaces l_Users, which the Add to List handler later
                // redraws from.
                l_Users = DataManager.DataAccess.GetList<MultiUserSummary>(result, true, null);
                // The callback may run off the UI thread, and Xamarin.Forms views must be changed
                // on the main thread, so the drawing is queued there.
                Device.BeginInvokeOnMainThread(() =>
                {
                    DrawUsers(l_Users);
                });
            }
            catch (Exception e)
            {
                // When parsing fails, the error is handed to DataManager's shared handler and the
                // list is not redrawn.
                this.DataManager.GenericFaultHandling(e);
            }
        }

        /// <summary>
        /// This is the completion callback for each configuration insert. Its body is empty, so the
        /// page does nothing when an insert finishes.
        /// </summary>
        private void CreateGenericConfigurationCompleted(IAsyncResult result)
        {
        }
    }
}
