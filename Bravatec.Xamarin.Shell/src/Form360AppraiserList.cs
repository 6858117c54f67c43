using Bravatec.Xamarin.Forms;
using Bravatec.Xamarin.Forms.Menu;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using Xamarin.Forms;

namespace Bravatec.Xamarin.Shell
{
    /// <summary>
    /// Page listing the colleagues proposed to rate an employee. It works in two modes chosen by
    /// the User string passed in. "Appraisee" lets the employee add and remove colleagues.
    /// "Appraiser" lets a reviewer approve or decline each pending colleague. Both modes show each
    /// person's progress through the appraisal questions.
    /// </summary>
    public class Form360AppraiserList : MenuContainerPage
    {
        DataManager DataManager;
        Button btn_SubmitAppraisers;
        Bravatec.Xamarin.Forms.AppraisalAssignView aa_View;
        ActivityIndicator ai_Loading;
        MultiUserExtended mu_CurrentUser;
        MultiUserExtended mu_Employee;
        StackLayout sl_AppraiserList;
        StackLayout sl_AddAppraiser;
        Grid g_Container;
        BoxView bv_Header;
        string s_User;
        Label lbl_AppraiserCriteria;
        int i_ApprovedCount;
        int i_PositionsLoaded;

        Color c_AlternatingRowColour;
        /// <summary>
        /// Every read flips the stored colour between the two alternating backgrounds, so each row
        /// must read it exactly once. A second read in the same row would hand the next row the
        /// same colour again.
        /// </summary>
        Color AlternatingRowColour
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

        /// <summary>
        /// The lists below are refilled by a chain of service callbacks. They must stay in step:
        /// the load is complete when l_AppraisersPicked holds the user of each entry in
        /// l_StoredAppraisers that still has one, and a position reply has come for each entry.
        /// </summary>
        List<MultiUserExtended> l_AppraisersPicked = new List<MultiUserExtended>();
        List<Generic_Configuration> l_AppraisersGenericConfig = new List<Generic_Configuration>();
        /// <summary>
        /// Each stored Value is either a bare MultiUserId such as "1234", which is still pending,
        /// or an id followed by a decision such as "1234-ApprovedById:56" or
        /// "1234-RejectedById:56". Entries whose value contains "Rejected" are filtered out when
        /// loaded.
        /// </summary>
        List<Generic_Configuration> l_StoredAppraisers = new List<Generic_Configuration>();
        List<AppraisalAnswerCount> l_UsersAppraisalsCount = new List<AppraisalAnswerCount>();
        List<AppraisalQuestions> l_AppraisalQuestions = new List<AppraisalQuestions>();
        /// <summary>
        /// Holds button ClassIds such as "1234Approve" or "1234Decline". The click handlers keep at
        /// most one of the two for each id.
        /// </summary>
        List<string> l_MuIdsConfirmed = new List<string>();

        /// <summary>
        /// Runs again each time the page returns from SearchList, so every list and the shared id
        /// list are cleared before reloading. Otherwise rows and ids would be duplicated.
        /// </summary>
        protected override void OnAppearing()
        {
            base.OnAppearing();

            sl_AppraiserList.Children.Clear();

            DataManager.l_MuIds360Form.Clear();
            l_AppraisersPicked.Clear();
            i_PositionsLoaded = 0;

            ai_Loading.IsRunning = true;
            ai_Loading.IsVisible = true;

            // Sites are cached on DataManager and fetched only while that cache is empty. Both
            // branches end by loading the appraiser entries.
            if (DataManager.l_Sites.Count == 0)
            {
                DataManager.DataAccess.CallProcedure(DataManager.SessionId, "GetSites",
                    new List<Param>(){
                            new Param("MultiId", DataManager.MultiUser.MultiId),
                            new Param("MultiUserId", DataManager.MultiUser.MultiUserId)
                }, GetSitesCompleted);
            }
            else
            {
                DataManager.DataAccess.CallProcedure(DataManager.SessionId, "GetGenericConfig",
                    new List<Param>(){
                            new Param("Parent_Id", aa_View.AppraisalAssignId),
                            new Param("Table_Id", 31),
                            new Param("Key_Id", 214)
                }, GetAppraisersListCompleted);
            }
            // GetAppraisersListCompleted appends the count to this text, so the text must be reset
            // here. Otherwise a second appearance would show two counts.
            lbl_AppraiserCriteria.Text = "Min: 8 | Max: 12 | Currently: ";
        }

        public Form360AppraiserList(DataManager dataManager, Bravatec.Xamarin.Forms.AppraisalAssignView aav, string User) : base(false)
        {
            DataManager = dataManager;
            aa_View = aav;
            s_User = User;

            NavigationPage.SetHasBackButton(this, DataManager.Options.ShowNavbarButtons);
            NavigationPage.SetHasNavigationBar(this, DataManager.Options.ShowNavBarMenu);

            g_Container = new Grid
            {
                BackgroundColor = DataManager.Options.PageBackground,
                Padding = new Thickness(5),
            };
            // Appraisee mode has four rows: header, add-appraiser bar, list and submit button.
            // Appraiser mode has no add bar, so it uses three. Every later row index depends on
            // this split.
            g_Container.RowDefinitions.Add(new RowDefinition() { Height = new GridLength(1, GridUnitType.Auto) });
            if (s_User == "Appraisee")
            {
                g_Container.RowDefinitions.Add(new RowDefinition() { Height = new GridLength(1, GridUnitType.Auto) });
            }
            g_Container.RowDefinitions.Add(new RowDefinition() { Height = new GridLength(1, GridUnitType.Star) });
            g_Container.RowDefinitions.Add(new RowDefinition() { Height = new GridLength(1, GridUnitType.Auto) });

            StackLayout sl_Header = new StackLayout
            {
                Orientation = StackOrientation.Vertical,
                Spacing = 10,
                Padding = new Thickness(0, 5, 0, 5)
            };
            sl_Header.Children.Add(new Label
            {
                Text = "Appraiser List",
                HorizontalOptions = LayoutOptions.CenterAndExpand,
                TextColor = DataManager.Options.DarkText,
                VerticalOptions = LayoutOptions.Center,
                FontSize = DataManager.Options.LargeTextSize
            });
            lbl_AppraiserCriteria = new Label
            {
                Text = "Min: 8 | Max: 12 | Currently: ",
                HorizontalOptions = LayoutOptions.CenterAndExpand,
                TextColor = DataManager.Options.DarkText,
                VerticalOptions = LayoutOptions.Center,
                FontSize = 13
            };
            sl_Header.Children.Add(lbl_AppraiserCriteria);

            g_Container.Children.Add(sl_Header);

            if (s_User == "Appraisee")
            {
                bv_Header = new BoxView
                {
                    HorizontalOptions = LayoutOptions.FillAndExpand,
                    VerticalOptions = LayoutOptions.FillAndExpand,
                    BackgroundColor = DataManager.Options.ButtonBackground,
                    HeightRequest = 40
                };
                // The BoxView and the add-appraiser row share row 1. The BoxView paints the bar's
                // background behind the image and label.
                g_Container.Children.Add(bv_Header, 0, 1);

                sl_AddAppraiser = new StackLayout
                {
                    Orientation = StackOrientation.Horizontal,
                    Spacing = 10,
                    Padding = new Thickness(10, 0),
                };
                sl_AddAppraiser.Children.Add(new Image
                {
                    Source = ImageSource.FromResource("Bravatec.Xamarin.Shell.Images.ELROREN_add.png"),
                    HeightRequest = 40
                });
                sl_AddAppraiser.Children.Add(new Label
                {
                    Text = "Add Appraiser",
                    HorizontalOptions = LayoutOptions.StartAndExpand,
                    TextColor = DataManager.Options.TextOnPrimary,
                    VerticalOptions = LayoutOptions.Center,
                    FontSize = DataManager.Options.LargeTextSize,
                    FontFamily = DataManager.Options.TextFamily
                });
                sl_Header.Children.Add(lbl_AppraiserCriteria);

                sl_AddAppraiser.GestureRecognizers.Add(new TapGestureRecognizer
                {
                    Command = new Command(x =>
                    {
                        // SearchList receives DataManager.l_MuIds360Form, the ids already on the
                        // list. This is the same list that OnAppearing clears and
                        // GetAppraisersListCompleted refills.
                        Navigation.PushAsync(new SearchList(DataManager, DataManager.l_MuIds360Form, aa_View));
                    })
                });

                g_Container.Children.Add(sl_AddAppraiser, 0, 1);
            }

            ScrollView sv = new ScrollView
            {
                HorizontalOptions = LayoutOptions.StartAndExpand,
                Padding = new Thickness(0),
                Orientation = ScrollOrientation.Vertical
            };
            sl_AppraiserList = new StackLayout
            {
                Orientation = StackOrientation.Vertical,
                HorizontalOptions = LayoutOptions.StartAndExpand
            };
            sv.Content = sl_AppraiserList;
            if (s_User == "Appraiser")
            {
                g_Container.Children.Add(sv, 0, 1);
            }
            else
            {
                g_Container.Children.Add(sv, 0, 2);
            }

            // The button starts disabled and is enabled only by an approve or decline click.
            btn_SubmitAppraisers = new Button()
            {
                IsEnabled = false,
                FontSize = DataManager.Options.LargeTextSize,
                HeightRequest = 40,
                FontFamily = DataManager.Options.TextFamily,
                Text = "Submit Appraisers",
                BackgroundColor = DataManager.Options.ButtonBackground,
                TextColor = DataManager.Options.ButtonText,
                FontAttributes = FontAttributes.Bold,
                BorderRadius = 0,
            };
            if (s_User == "Appraiser")
            {
                btn_SubmitAppraisers.Text = "Submit";
                g_Container.Children.Add(btn_SubmitAppraisers, 0, 2);
            }
            else
            {
                g_Container.Children.Add(btn_SubmitAppraisers, 0, 3);
            }
            btn_SubmitAppraisers.Clicked += Btn_SubmitAppraisers_Clicked;

            ai_Loading = new ActivityIndicator
            {
                IsVisible = true,
                IsRunning = true,
                WidthRequest = 30,
                HeightRequest = 30,
                HorizontalOptions = LayoutOptions.Center,
                VerticalOptions = LayoutOptions.Center
            };
            if (s_User == "Appraiser")
            {
                // The indicator spans every row (three for Appraiser, four for Appraisee) so it
                // sits centred over the whole page while loading.
                g_Container.Children.Add(ai_Loading, 0, 1, 0, 3);
            }
            else
            {
                g_Container.Children.Add(ai_Loading, 0, 1, 0, 4);
            }

            Content = g_Container;
        }

        /// <summary>
        /// Sends one update for each decision the reviewer made. The button is disabled first so a
        /// second tap cannot send the same updates again.
        /// </summary>
        private void Btn_SubmitAppraisers_Clicked(object sender, EventArgs e)
        {
            btn_SubmitAppraisers.IsEnabled = false;

            if (s_User == "Appraiser")
            {
                foreach (string s in l_MuIdsConfirmed)
                {
                    // A ClassId such as "1234Approve" is reduced to "1234" to find its stored
                    // entry. The exact value is tried first, and then the part of the value before
                    // the first '-'.
                    Generic_Configuration gc = l_StoredAppraisers.FirstOrDefault(f => f.Value == s.Replace("Approve", "").Replace("Decline", ""));
                    if (gc == null)
                    {
                        gc = l_StoredAppraisers.FirstOrDefault(f => f.Value.Split('-')[0] == s.Replace("Approve", "").Replace("Decline", ""));
                    }
                    // Builds the stored value from the ClassId and the current user's id. For
                    // example, "1234Approve" from user 56 becomes "1234-ApprovedById:56".
                    string value = s.Replace("Approve", "-ApprovedById:").Replace("Decline", "-RejectedById:");
                    value += DataManager.MultiUser.MultiUserId;

                    DataManager.DataAccess.CallProcedure(DataManager.SessionId, "Update_Generic_Configuration",
                        new List<Param>(){
                                    new Param("Id", gc.Id),
                                    new Param("Parent_Id", gc.Parent_Id),
                                    new Param("Generic_Configuration_Table_Id", gc.Generic_Configuration_Table_Id),
                                    new Param("Generic_Configuration_Key_Id", gc.Generic_Configuration_Key_Id),
                                    new Param("Value", value),
                                    new Param("Amend_Id", DataManager.MultiUser.MultiUserId)
                    }, UpdateGenericConfigurationCompleted);
                }
            }
        }

        /// <summary>
        /// The tapped grid's ClassId is the appraiser's MultiUserId. The stored entry is looked up
        /// the same way as on submit.
        /// </summary>
        async void RemoveAppraiser_Tapped(object sender, EventArgs e)
        {
            Grid gr = (Grid)sender;
            Generic_Configuration gc = l_StoredAppraisers.FirstOrDefault(f => f.Value == gr.ClassId);
            if (gc == null)
            {
                gc = l_StoredAppraisers.FirstOrDefault(f => f.Value.Split('-')[0] == gr.ClassId);
            }

            if (await DisplayAlert("Remove Appraiser", "Are you sure you want to remove this appraiser from the list?", "Remove", "Cancel"))
            {
                DataManager.DataAccess.CallProcedure(DataManager.SessionId, "Update_Generic_Configuration",
                        new List<Param>(){
                                    new Param("Id", gc.Id),
                                    new Param("Parent_Id", gc.Parent_Id),
                                    new Param("Generic_Configuration_Table_Id", gc.Generic_Configuration_Table_Id),
                                    new Param("Generic_Configuration_Key_Id", gc.Generic_Configuration_Key_Id),
                                    new Param("Value", gc.Value + "-" + "RejectedById:" + DataManager.MultiUser.MultiUserId),
                                    new Param("Amend_Id", DataManager.MultiUser.MultiUserId)
                        }, UpdateGenericConfigurationCompleted);

                mu_CurrentUser = l_AppraisersPicked.Single(s => s.MultiUserId.ToString() == gr.ClassId);
                l_AppraisersPicked.Remove(mu_CurrentUser);

                DrawAppraiserList();

                i_ApprovedCount--;
                // Cuts the label back to its last space, then appends the new count. For example,
                // "Min: 8 | Max: 12 | Currently: 7" becomes "...Currently: 6".
                lbl_AppraiserCriteria.Text = lbl_AppraiserCriteria.Text.Substring(0, lbl_AppraiserCriteria.Text.LastIndexOf(' ') + 1);
                lbl_AppraiserCriteria.Text += i_ApprovedCount;

                // Convert.ToInt32 here parses the stored value itself, so it relies on that value
                // being a bare id.
                DataManager.l_MuIds360Form.Remove(Convert.ToInt32(gc.Value));

                // The add bar may have been hidden when the list was full, so it is put back after
                // a removal.
                g_Container.Children.Add(bv_Header);
                g_Container.Children.Add(sl_AddAppraiser);
            }
        }

        /// <summary>
        /// Loads the appraisers one at a time. Each completion adds the user it found, drops the head
        /// of l_AppraisersGenericConfig, and asks for the next entry's user until none is left.
        /// </summary>
        private void GetMultiUserCompleted(IAsyncResult result)
        {
            try
            {
                List<MultiUser> l_MultiUsers = DataManager.DataAccess.GetList<MultiUser>(result);

                if (l_MultiUsers.Count == 1)
                {
                    mu_CurrentUser = new MultiUserExtended
                    {
                        Active = l_MultiUsers[0].Active,
                        DivisionId = l_MultiUsers[0].DivisionId,
                        Email = l_MultiUsers[0].Email,
                        ExternalReference = l_MultiUsers[0].ExternalReference,
                        Firstname = l_MultiUsers[0].Firstname,
                        Gender = l_MultiUsers[0].Gender,
                        MultiId = l_MultiUsers[0].MultiId,
                        MultiUserId = l_MultiUsers[0].MultiUserId,
                        NINumber = l_MultiUsers[0].NINumber,
                        PositionId = l_MultiUsers[0].PositionId,
                        SiteId = l_MultiUsers[0].SiteId,
                        Surname = l_MultiUsers[0].Surname,
                        Title = l_MultiUsers[0].Title
                    };

                    l_AppraisersPicked.Add(mu_CurrentUser);

                    // Keeps the head of the queue pointing at the next entry to fetch.
                    // l_StoredAppraisers is a separate copy and keeps every entry.
                    l_AppraisersGenericConfig.RemoveAt(0);

                    // A user with no PositionId is looked up with 0. The reply is given this user,
                    // as the next user may be fetched before it comes.
                    MultiUserExtended mu_User = mu_CurrentUser;
                    DataManager.DataAccess.CallProcedure(DataManager.SessionId, "GetPosition",
                        new List<Param>() { new Param("PositionId", mu_CurrentUser.PositionId.HasValue ? mu_CurrentUser.PositionId.Value : 0) },
                        res => GetPositionCompleted(res, mu_User));
                }
                else
                {
                    // A stored id with no user is dropped from the queue and has no position to
                    // wait for, so the chain goes on and the list is drawn without it.
                    l_AppraisersGenericConfig.RemoveAt(0);
                    GetPositionCompleted(null, null);
                }

                if (l_AppraisersGenericConfig.Count > 0)
                {
                    string s_Value = l_AppraisersGenericConfig[0].Value;
                    if (s_Value.Contains("-"))
                    {
                        // Only the id before the first '-' is sent, so "1234-ApprovedById:56" is
                        // requested as "1234".
                        s_Value = s_Value.Substring(0, s_Value.IndexOf("-"));
                    }

                    DataManager.DataAccess.CallProcedure(DataManager.SessionId, "GetMultiUser",
                               new List<Param>() { new Param("MultiUserId", s_Value) },
                               GetMultiUserCompleted);
                }
            }
            catch (Exception ex)
            {
                DataManager.GenericFaultHandling(ex);
            }
        }

        /// <summary>
        /// Receives the stored appraiser entries, sets the count shown in the label, fills the
        /// shared id list, and starts the user-loading chain. If there are no entries, it just
        /// stops the indicator.
        /// </summary>
        private void GetAppraisersListCompleted(IAsyncResult result)
        {
            try
            {
                l_AppraisersGenericConfig = DataManager.DataAccess.GetList<Generic_Configuration>(result);

                // Rejected entries are dropped here, so nothing later sees them. This covers both
                // removed and declined appraisers.
                l_AppraisersGenericConfig = l_AppraisersGenericConfig.Where(w => w.Value.Contains("Rejected") == false).ToList();

                l_StoredAppraisers = l_AppraisersGenericConfig.ToList();

                // Service callbacks update controls only through the main thread.
                Device.BeginInvokeOnMainThread(() =>
                {
                    if (s_User == "Appraisee")
                    {
                        // The employee counts every entry still standing. The reviewer counts only
                        // entries already approved.
                        i_ApprovedCount = l_StoredAppraisers.Count;
                    }
                    else
                    {
                        i_ApprovedCount = l_StoredAppraisers.Count(c => c.Value.Contains("Approved"));
                    }
                    lbl_AppraiserCriteria.Text += i_ApprovedCount;

                    // Hides the add-appraiser bar once 5 entries, the most SearchList adds up to,
                    // are stored. The stored copy is counted, as the loading chain empties the queue.
                    if (l_StoredAppraisers.Count >= 5 && s_User == "Appraisee")
                    {
                        g_Container.Children.Remove(bv_Header);
                        g_Container.Children.Remove(sl_AddAppraiser);
                    }
                });

                foreach (Generic_Configuration gc in l_StoredAppraisers)
                {
                    string s_Value = gc.Value;
                    if (s_Value.Contains("-"))
                    {
                        s_Value = s_Value.Substring(0, s_Value.IndexOf("-"));
                    }

                    int multiUserId = Convert.ToInt32(s_Value);
                    DataManager.l_MuIds360Form.Add(multiUserId);
                }

                if (l_StoredAppraisers.Count > 0)
                {
                    string s_Value = l_StoredAppraisers[0].Value;
                    if (s_Value.Contains("-"))
                    {
                        s_Value = s_Value.Substring(0, s_Value.IndexOf("-"));
                    }

                    DataManager.DataAccess.CallProcedure(DataManager.SessionId, "GetMultiUser",
                               new List<Param>() { new Param("MultiUserId", s_Value) },
                               GetMultiUserCompleted);
                }
                else
                {
                    Device.BeginInvokeOnMainThread(() =>
                    {
                        ai_Loading.IsRunning = false;
                        ai_Loading.IsVisible = false;
                    });
                }
            }
            catch (Exception ex)
            {
                DataManager.GenericFaultHandling(ex);
            }
        }

        /// <summary>
        /// Sets the position text on the user it was asked for. Once every stored entry has had its
        /// position reply (a null result for an entry with no user), it requests the answer counts
        /// that feed the progress gauges.
        /// </summary>
        private void GetPositionCompleted(IAsyncResult result, MultiUserExtended mu_User)
        {
            try
            {
                List<Position> l_Position = result != null ? DataManager.DataAccess.GetList<Position>(result) : new List<Position>();

                if (l_Position.Count == 1)
                {
                    mu_User.Position = l_Position[0].Description;
                }

                if (Interlocked.Increment(ref i_PositionsLoaded) == l_StoredAppraisers.Count)
                {
                    Device.BeginInvokeOnMainThread(() =>
                    {
                        ai_Loading.IsRunning = false;
                        ai_Loading.IsVisible = false;

                        DataManager.DataAccess.CallProcedure(DataManager.SessionId, "GetAppraisalAnswerCount",
                                new List<Param>(){
                                        new Param("AppraisalAssignId", aa_View.AppraisalAssignId)
                            }, GetAppraisalAnswerCountCompleted);
                    });
                }
            }
            catch (Exception ex)
            {
                DataManager.GenericFaultHandling(ex);
            }
        }

        /// <summary>
        /// The questions and the employee are loaded before the list is drawn, as its gauges need
        /// them even while no one has answered.
        /// </summary>
        private void GetAppraisalAnswerCountCompleted(IAsyncResult result)
        {
            try
            {
                l_UsersAppraisalsCount = DataManager.DataAccess.GetList<AppraisalAnswerCount>(result);

                DataManager.DataAccess.CallProcedure(DataManager.SessionId, "GetAppraisalQuestions",
                            new List<Param>(){
                                new Param("AppraisalId", aa_View.AppraisalId),
                                new Param("HtmlDesc", 1),
                                new Param("IncludeLinked", 0)
                    }, GetAppraisalQuestionsCompleted);
            }
            catch (Exception ex)
            {
                DataManager.GenericFaultHandling(ex);
            }
        }

        private void GetAppraisalQuestionsCompleted(IAsyncResult result)
        {
            try
            {
                // Questions must be loaded before any gauge is drawn, because they set the number
                // of gauge columns.
                l_AppraisalQuestions = DataManager.DataAccess.GetList<AppraisalQuestions>(result);

                DataManager.DataAccess.CallProcedure(DataManager.SessionId, "GetMultiUser",
                                   new List<Param>() { new Param("MultiUserId", aa_View.EmployeeMultiUserId) },
                                   res =>
                                   {
                                       try
                                       {
                                           List<MultiUser> l_EmployeeMultiUser = DataManager.DataAccess.GetList<MultiUser>(res);

                                           // mu_Employee is used by the reviewer's header row. The
                                           // list is drawn only when exactly one user comes back.
                                           if (l_EmployeeMultiUser.Count == 1)
                                           {
                                               mu_Employee = new MultiUserExtended
                                               {
                                                   Active = l_EmployeeMultiUser[0].Active,
                                                   DivisionId = l_EmployeeMultiUser[0].DivisionId,
                                                   Email = l_EmployeeMultiUser[0].Email,
                                                   ExternalReference = l_EmployeeMultiUser[0].ExternalReference,
                                                   Firstname = l_EmployeeMultiUser[0].Firstname,
                                                   Gender = l_EmployeeMultiUser[0].Gender,
                                                   MultiId = l_EmployeeMultiUser[0].MultiId,
                                                   MultiUserId = l_EmployeeMultiUser[0].MultiUserId,
                                                   NINumber = l_EmployeeMultiUser[0].NINumber,
                                                   PositionId = l_EmployeeMultiUser[0].PositionId,
                                                   SiteId = l_EmployeeMultiUser[0].SiteId,
                                                   Surname = l_EmployeeMultiUser[0].Surname,
                                                   Title = l_EmployeeMultiUser[0].Title
                                               };

                                               Device.BeginInvokeOnMainThread(() =>
                                               {
                                                   ai_Loading.IsRunning = false;
                                                   ai_Loading.IsVisible = false;

                                                   DrawAppraiserList();
                                               });
                                           }
                                       }
                                       catch (Exception ex)
                                       {
                                           DataManager.GenericFaultHandling(ex);
                                       }
                                   });
            }
            catch (Exception ex)
            {
                DataManager.GenericFaultHandling(ex);
            }

        }

        /// <summary>
        /// Rebuilds every row from scratch. The reviewer also gets a header row showing the
        /// employee's own progress.
        /// </summary>
        private void DrawAppraiserList()
        {
            sl_AppraiserList.Children.Clear();

            if (s_User == "Appraiser")
            {
                Grid GridHeader = new Grid
                {
                    ClassId = aa_View.EmployeeMultiUserId.ToString(),
                    BackgroundColor = DataManager.Options.SelectedTabBackground,
                    HorizontalOptions = LayoutOptions.FillAndExpand,
                    Padding = new Thickness(0, 0, 5, 0),
                };
                GridHeader.ColumnDefinitions.Add(new ColumnDefinition() { Width = new GridLength(1, GridUnitType.Star) });
                GridHeader.ColumnDefinitions.Add(new ColumnDefinition() { Width = new GridLength(110, GridUnitType.Absolute) });
                GridHeader.ColumnDefinitions.Add(new ColumnDefinition() { Width = new GridLength(34, GridUnitType.Absolute) });

                StackLayout sl_Title = new StackLayout
                {
                    Orientation = StackOrientation.Vertical,
                    Padding = new Thickness(5),
                    HorizontalOptions = LayoutOptions.Start,
                };
                sl_Title.Children.Add(new Label
                {
                    Text = aa_View.Employee,
                    HorizontalOptions = LayoutOptions.Start,
                    TextColor = DataManager.Options.SelectedTabText,
                    VerticalOptions = LayoutOptions.Center,
                    FontSize = 13
                });
                sl_Title.Children.Add(new Label
                {
                    Text = "Appraisee Status",
                    HorizontalOptions = LayoutOptions.Start,
                    TextColor = DataManager.Options.SelectedTabText,
                    VerticalOptions = LayoutOptions.Center,
                    FontSize = 13
                });

                GridHeader.Children.Add(sl_Title);
                DrawGuageOfAnswers(GridHeader, mu_Employee);

                sl_AppraiserList.Children.Add(GridHeader);
            }

            // Rows are sorted by first name. Each row's ClassId is the appraiser's MultiUserId,
            // which the tap and click handlers rely on.
            foreach (MultiUserExtended mu_Appraisers in l_AppraisersPicked.OrderBy(o => o.Firstname))
            {
                Grid g = new Grid
                {
                    ClassId = mu_Appraisers.MultiUserId.ToString(),
                    BackgroundColor = AlternatingRowColour,
                    HorizontalOptions = LayoutOptions.FillAndExpand,
                    Padding = new Thickness(0, 0, 5, 0),
                };

                Generic_Configuration gc = l_StoredAppraisers.FirstOrDefault(f => f.Value == g.ClassId);
                if (gc == null)
                {
                    gc = l_StoredAppraisers.FirstOrDefault(f => f.Value.Split('-')[0] == g.ClassId);
                }
                // TryParse succeeds only for a bare id such as "1234", giving a value above 0 for
                // an entry still pending. A decided value such as "1234-ApprovedById:56" fails and
                // leaves 0.
                int i_Rejected = 0;
                Int32.TryParse(gc.Value, out i_Rejected);

                g.ColumnDefinitions.Add(new ColumnDefinition() { Width = new GridLength(1, GridUnitType.Star) });
                if (s_User == "Appraiser")
                {
                    // Pending rows get two 70-unit columns for Approve and Decline. Decided rows
                    // get the gauge (110) and percentage (34) columns instead.
                    if (i_Rejected > 0)
                    {
                        g.ColumnDefinitions.Add(new ColumnDefinition() { Width = new GridLength(70, GridUnitType.Absolute) });
                        g.ColumnDefinitions.Add(new ColumnDefinition() { Width = new GridLength(70, GridUnitType.Absolute) });
                    }
                    else
                    {
                        g.ColumnDefinitions.Add(new ColumnDefinition() { Width = new GridLength(110, GridUnitType.Absolute) });
                        g.ColumnDefinitions.Add(new ColumnDefinition() { Width = new GridLength(34, GridUnitType.Absolute) });
                    }
                }
                else
                {
                    // For the employee, a pending row gets one 40-unit column for the remove icon.
                    // Decided rows show the gauge.
                    if (i_Rejected > 0)
                    {
                        g.ColumnDefinitions.Add(new ColumnDefinition() { Width = new GridLength(40, GridUnitType.Absolute) });
                    }
                    else
                    {
                        g.ColumnDefinitions.Add(new ColumnDefinition() { Width = new GridLength(110, GridUnitType.Absolute) });
                        g.ColumnDefinitions.Add(new ColumnDefinition() { Width = new GridLength(34, GridUnitType.Absolute) });
                    }
                }

                Site_View sv = DataManager.l_Sites.FirstOrDefault(f => f.SiteId == mu_Appraisers.SiteId);

                StackLayout sl_AppraiserInfo = new StackLayout
                {
                    Orientation = StackOrientation.Vertical,
                    Padding = new Thickness(5),
                    HorizontalOptions = LayoutOptions.Start,
                };
                sl_AppraiserInfo.Children.Add(new Label
                {
                    Text = mu_Appraisers.Firstname + " " + mu_Appraisers.Surname,
                    HorizontalOptions = LayoutOptions.Start,
                    TextColor = DataManager.Options.DarkText,
                    VerticalOptions = LayoutOptions.Center,
                    FontSize = 13
                });
                sl_AppraiserInfo.Children.Add(new Label
                {
                    Text = mu_Appraisers.Position != null ? mu_Appraisers.Position : "No Position",
                    HorizontalOptions = LayoutOptions.Start,
                    TextColor = DataManager.Options.DarkText,
                    VerticalOptions = LayoutOptions.Center,
                    FontSize = 12,
                    FontAttributes = FontAttributes.Italic
                });
                // Users whose SiteId matches no cached site are shown as "Head Office".
                sl_AppraiserInfo.Children.Add(new Label
                {
                    Text = sv != null ? sv.SiteName : "Head Office",
                    HorizontalOptions = LayoutOptions.Start,
                    TextColor = DataManager.Options.DarkerGrey,
                    VerticalOptions = LayoutOptions.Center,
                    FontSize = 12
                });

                g.Children.Add(sl_AppraiserInfo);

                if (s_User == "Appraisee")
                {
                    if (i_Rejected > 0)
                    {
                        Grid gr = new Grid
                        {
                            ClassId = mu_Appraisers.MultiUserId.ToString(),
                            HorizontalOptions = LayoutOptions.CenterAndExpand,
                            VerticalOptions = LayoutOptions.CenterAndExpand,
                            WidthRequest = 40,
                            HeightRequest = 40
                        };

                        gr.Children.Add(new Image
                        {
                            Source = ImageSource.FromResource("Bravatec.Xamarin.Shell.Images.ELROREN_delete.png"),
                            Aspect = Aspect.AspectFit
                        });
                        g.Children.Add(gr, 1, 0);

                        TapGestureRecognizer tgr = new TapGestureRecognizer();
                        gr.GestureRecognizers.Add(tgr);
                        tgr.Tapped += RemoveAppraiser_Tapped;
                    }
                    else
                    {
                        DrawGuageOfAnswers(g, mu_Appraisers);
                    }

                }
                else
                {
                    if (i_Rejected > 0)
                    {
                        Button btn_Approve = new Button()
                        {
                            ClassId = mu_Appraisers.MultiUserId.ToString() + "Approve",
                            VerticalOptions = LayoutOptions.Center,
                            FontSize = DataManager.Options.PrimaryTextSize,
                            HeightRequest = 40,
                            FontFamily = DataManager.Options.TextFamily,
                            Text = "Approve",
                            BackgroundColor = Color.White,
                            TextColor = DataManager.Options.DarkerGrey,
                            FontAttributes = FontAttributes.Bold,
                            BorderRadius = 0,
                        };
                        Button btn_Decline = new Button()
                        {
                            ClassId = mu_Appraisers.MultiUserId.ToString() + "Decline",
                            VerticalOptions = LayoutOptions.Center,
                            FontSize = DataManager.Options.PrimaryTextSize,
                            HeightRequest = 40,
                            FontFamily = DataManager.Options.TextFamily,
                            Text = "Decline",
                            BackgroundColor = Color.White,
                            TextColor = DataManager.Options.DarkerGrey,
                            FontAttributes = FontAttributes.Bold,
                            BorderRadius = 0
                        };

                        // Colours the Approve button from the stored decision. Rejected values are
                        // already filtered out on load, so in practice only the green branch is
                        // reached.
                        if (gc.Value.Contains("Approved"))
                        {
                            btn_Approve.BackgroundColor = Color.Green;
                            btn_Approve.TextColor = Color.White;
                        }
                        else if (gc.Value.Contains("Rejected"))
                        {
                            btn_Approve.BackgroundColor = Color.Red;
                            btn_Approve.TextColor = Color.White;
                        }

                        btn_Approve.Clicked += Btn_Approve_Clicked;
                        btn_Decline.Clicked += Btn_Decline_Clicked;

                        g.Children.Add(btn_Approve, 1, 0);
                        g.Children.Add(btn_Decline, 2, 0);
                    }
                    else
                    {
                        DrawGuageOfAnswers(g, mu_Appraisers);
                    }
                }

                sl_AppraiserList.Children.Add(g);
            }
        }

        /// <summary>
        /// Draws a bar with one column per question the user answers, leaving out AppraiserPicker
        /// and CustomQuestion types. The pink fill spans TotalAnswers columns, and the percentage
        /// goes in column 2 of the row.
        /// </summary>
        private void DrawGuageOfAnswers(Grid g, MultiUserExtended mu)
        {
            AppraisalAnswerCount aac = l_UsersAppraisalsCount.FirstOrDefault(f => f.MultiUserId == mu.MultiUserId);
            double d_Percentage = 0;

            int i_Questions = l_AppraisalQuestions.Count(c => c.QuestionType != "AppraiserPicker" && c.QuestionType != "CustomQuestion");

            if (aac != null)
            {
                // Integer percentage: 7 answers out of 20 questions gives 700 / 20 = 35. The
                // result is capped at 100 below.
                d_Percentage = (aac.TotalAnswers * 100) / i_Questions;
            }

            if (d_Percentage > 100)
            {
                d_Percentage = 100;
            }

            Grid g_Question = new Grid
            {
                HorizontalOptions = LayoutOptions.FillAndExpand,
                ColumnSpacing = 0,
            };

            for (int i = 0; i < i_Questions; i++)
            {
                g_Question.ColumnDefinitions.Add(new ColumnDefinition() { Width = new GridLength(1, GridUnitType.Star) });
            }

            // The white background spans the count of all questions, including the excluded types.
            g_Question.Children.Add(new Button { HeightRequest = 30, BackgroundColor = Color.White, VerticalOptions = LayoutOptions.Center, HorizontalOptions = LayoutOptions.FillAndExpand }, 0, l_AppraisalQuestions.Count, 0, 1);
            Button btn_Percentage = new Button { HeightRequest = 30, BackgroundColor = Color.Pink, VerticalOptions = LayoutOptions.Center, HorizontalOptions = LayoutOptions.FillAndExpand };

            // The pink fill is added only when some answers exist, so an empty row shows plain
            // white.
            if (d_Percentage > 0)
            {
                g_Question.Children.Add(btn_Percentage);
                Grid.SetColumnSpan(btn_Percentage, aac.TotalAnswers);
            }

            Label lbl_Percentage = new Label
            {
                HorizontalOptions = LayoutOptions.Center,
                TextColor = DataManager.Options.DarkText,
                VerticalOptions = LayoutOptions.Center,
                FontSize = 13,
                Text = d_Percentage.ToString() + "%"
            };

            g.Children.Add(lbl_Percentage, 2, 0);
            g.Children.Add(g_Question, 1, 2, 0, 1);
        }

        private void GetSitesCompleted(IAsyncResult result)
        {
            try
            {
                DataManager.l_Sites = DataManager.DataAccess.GetList<Site_View>(result);

                DataManager.DataAccess.CallProcedure(DataManager.SessionId, "GetGenericConfig",
                                new List<Param>(){
                            new Param("Parent_Id", aa_View.AppraisalAssignId),
                            new Param("Table_Id", 31),
                            new Param("Key_Id", 214)
                }, GetAppraisersListCompleted);
            }
            catch (Exception ex)
            {
                DataManager.GenericFaultHandling(ex);
            }
        }

        /// <summary>
        /// Marks the row approved. The count rises only when the button was still white, so
        /// repeated taps do not count twice. Any decline on the same row is cleared.
        /// </summary>
        private void Btn_Approve_Clicked(object sender, EventArgs e)
        {
            Button btn = (Button)sender;
            if (btn.BackgroundColor == Color.White)
            {
                btn.BackgroundColor = Color.Green;
                btn.TextColor = Color.White;
                i_ApprovedCount++;
                lbl_AppraiserCriteria.Text = lbl_AppraiserCriteria.Text.Substring(0, lbl_AppraiserCriteria.Text.LastIndexOf(' ') + 1);
                lbl_AppraiserCriteria.Text += i_ApprovedCount;
            }

            // The partner button is found among the row grid's children by swapping the suffix in
            // the ClassId.
            Button btn_Decline = (Button)((Grid)btn.Parent).Children.First(f => f.GetType().ToString().EndsWith("Button") && f.ClassId == btn.ClassId.Replace("Approve", "Decline"));
            if (btn_Decline.BackgroundColor != Color.White)
            {
                btn_Decline.BackgroundColor = Color.White;
                btn_Decline.TextColor = DataManager.Options.DarkerGrey;
            }

            if (!l_MuIdsConfirmed.Contains(btn.ClassId))
            {
                l_MuIdsConfirmed.Add(btn.ClassId);
            }
            if (l_MuIdsConfirmed.Contains(btn.ClassId.Replace("Approve", "Decline")))
            {
                l_MuIdsConfirmed.Remove(btn.ClassId.Replace("Approve", "Decline"));
            }

            btn_SubmitAppraisers.IsEnabled = true;
        }

        /// <summary>
        /// Marks the row declined. The count falls only if this row had a pending approval, which
        /// keeps it matching the approvals in l_MuIdsConfirmed.
        /// </summary>
        private void Btn_Decline_Clicked(object sender, EventArgs e)
        {
            Button btn = (Button)sender;
            if (btn.BackgroundColor == Color.White)
            {
                btn.BackgroundColor = Color.Red;
                btn.TextColor = Color.White;
            }

            Button btn_Approve = (Button)((Grid)btn.Parent).Children.First(f => f.GetType().ToString().EndsWith("Button") && f.ClassId == btn.ClassId.Replace("Decline", "Approve"));
            if (btn_Approve.BackgroundColor != Color.White)
            {
                btn_Approve.BackgroundColor = Color.White;
                btn_Approve.TextColor = DataManager.Options.DarkerGrey;
            }

            if (!l_MuIdsConfirmed.Contains(btn.ClassId))
            {
                l_MuIdsConfirmed.Add(btn.ClassId);
            }
            if (l_MuIdsConfirmed.Contains(btn.ClassId.Replace("Decline", "Approve")))
            {
                l_MuIdsConfirmed.Remove(btn.ClassId.Replace("Decline", "Approve"));

                i_ApprovedCount--;
                lbl_AppraiserCriteria.Text = lbl_AppraiserCriteria.Text.Substring(0, lbl_AppraiserCriteria.Text.LastIndexOf(' ') + 1);
                lbl_AppraiserCriteria.Text += i_ApprovedCount;
            }

            btn_SubmitAppraisers.IsEnabled = true;
        }

        /// <summary>
        /// Called once for each update sent, so a submit with several decisions shows one alert per
        /// decision. A refused update goes to the fault handling in place of the alert.
        /// </summary>
        private void UpdateGenericConfigurationCompleted(IAsyncResult result)
        {
            try
            {
                DataManager.DataAccess.GetObject<StringResult>(result);
                Device.BeginInvokeOnMainThread(() => DisplayAlert("Success", "Saved", "OK"));
            }
            catch (Exception ex)
            {
                DataManager.GenericFaultHandling(ex);
            }
        }
    }
}
