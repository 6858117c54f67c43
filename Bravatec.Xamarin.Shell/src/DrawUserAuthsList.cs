using System;
using System.Collections.Generic;
using System.Linq;
using Bravatec.Xamarin.Forms;
using Xamarin.Forms;

namespace Bravatec.Xamarin.Shell
{
    /// <summary>
    /// The rows of one level of an authorisations page: the authorisation groups of the level, which
    /// open the next level, then the authorisations of the group with their status and switches.
    /// On the user's own authorisations the switches mark N/A and self-authorise; a member of
    /// staff's are shown with their status for the manager to review.
    /// </summary>
    public class DrawUserAuthsList : ContentView
    {
        #region Fields

        private DataManager DataManager;
        private AuthorisationsPage p_ParentPage;

        /// <summary>
        /// The rows, the view's content.
        /// </summary>
        public StackLayout slist = new StackLayout { Orientation = StackOrientation.Vertical, Spacing = 3 };

        private Color c_AlternatingRowColour;

        /// <summary>
        /// Each read flips between the two row backgrounds, so read it once per row.
        /// </summary>
        private Color AlternatingRowColour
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

        #endregion

        #region Constructor

        /// <summary>
        /// Draws the level s_Parent ("Root" for the top groups, else a group id) of the assigns.
        /// The header labels N/A and Authorise (either may be null) show when authorisation rows
        /// are drawn, the message when nothing is; an authorisation whose dependency is not yet
        /// done is drawn locked.
        /// </summary>
        public DrawUserAuthsList(DataManager dataManager, List<AuthorisationsAssign_View> l_Assigns, string s_Parent, string s_ParentGroupId,
                                 StackLayout sl_Parent, Label lbl_NoAuthorisationsMsg, Label lbl_Name, Label lbl_NA, Label lbl_Authorise,
                                 AuthorisationsPage ParentPage, List<Generic_Dependency> l_Dependencies)
        {
            DataManager = dataManager;
            p_ParentPage = ParentPage;
            c_AlternatingRowColour = DataManager.Options.AlternatingRowBackground2;
            Content = slist;

            int? i_Group = s_Parent == "Root" ? (int?)null : Convert.ToInt32(s_Parent);

            // A member of staff's assigns open staff pages; the user's own open user pages.
            AuthorisationsAssign_View aav_Staff = l_Assigns.FirstOrDefault(f => f.MultiUserId != DataManager.MultiUser.MultiUserId);

            foreach (AuthorisationGroups ag in DataManager.l_MultiAuthGroups.Where(w => w.ParentGroupId == i_Group &&
                     l_Assigns.Any(a => a.AuthorisationGroupId == w.AuthorisationGroupId || a.ParentGroupId == w.AuthorisationGroupId)))
            {
                slist.Children.Add(DrawGroup(ag, s_Parent, aav_Staff));
            }

            List<AuthorisationsAssign_View> l_Level = l_Assigns.Where(w => i_Group.HasValue && w.AuthorisationGroupId == i_Group).OrderBy(o => o.AuthDisplayOrder).ToList();
            foreach (AuthorisationsAssign_View aav in l_Level)
            {
                bool b_Locked = l_Dependencies.Any(d => d.Item_Id == aav.AuthorisationAssignId &&
                                                        l_Assigns.Any(a => a.AuthorisationAssignId == d.Dependency_Value && !a.SelfAuthDate.HasValue && a.NA != 1));
                slist.Children.Add(DrawAssign(aav, b_Locked));
            }

            if (l_Level.Count > 0)
            {
                if (lbl_NA != null && aav_Staff == null)
                {
                    lbl_NA.Opacity = 1;
                }
                if (lbl_Authorise != null)
                {
                    lbl_Authorise.Opacity = 1;
                }
            }

            if (lbl_NoAuthorisationsMsg != null)
            {
                lbl_NoAuthorisationsMsg.IsVisible = slist.Children.Count == 0;
            }

            // Rows are built hidden, then faded in together.
            sl_Parent.Opacity = 0;
            sl_Parent.FadeTo(1, 250);
        }

        #endregion

        #region Rows

        /// <summary>
        /// A group row; a tap opens the group's level for the same person.
        /// </summary>
        private View DrawGroup(AuthorisationGroups ag, string s_Parent, AuthorisationsAssign_View aav_Staff)
        {
            Grid g_Row = new Grid { BackgroundColor = AlternatingRowColour, HeightRequest = 50, Padding = 0, ColumnSpacing = 3 };
            g_Row.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(30, GridUnitType.Absolute) });
            g_Row.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });

            g_Row.Children.Add(new BoxView { WidthRequest = 18, HeightRequest = 50, HorizontalOptions = LayoutOptions.Start, VerticalOptions = LayoutOptions.Center, BackgroundColor = DataManager.Options.Primary });
            g_Row.Children.Add(new Label { Text = ag.Description, TextColor = DataManager.Options.DarkText, VerticalOptions = LayoutOptions.Center, FontSize = 13 }, 1, 0);

            g_Row.GestureRecognizers.Add(new TapGestureRecognizer
            {
                Command = new Command(() =>
                {
                    g_Row.Opacity = 0.5;
                    g_Row.FadeTo(1, 250);
                    // A page that shows again after the opened one redraws this level.
                    p_ParentPage.s_AuthParent = s_Parent;
                    if (aav_Staff != null)
                    {
                        p_ParentPage.Navigation.PushAsync(new StaffAuthorisations(DataManager, aav_Staff, p_ParentPage, ag.AuthorisationGroupId.ToString()));
                    }
                    else
                    {
                        p_ParentPage.Navigation.PushAsync(new UserAuthorisations(DataManager, p_ParentPage, ag.AuthorisationGroupId.ToString(), ag.Description));
                    }
                })
            });

            return g_Row;
        }

        /// <summary>
        /// An authorisation row in the header's columns: name, status (and the comments the
        /// authorisation allows), then, on the user's own, the N/A and authorise switches.
        /// </summary>
        private View DrawAssign(AuthorisationsAssign_View aav, bool b_Locked)
        {
            bool b_Own = aav.MultiUserId == DataManager.MultiUser.MultiUserId;

            Grid g_Row = new Grid { BackgroundColor = AlternatingRowColour, Padding = new Thickness(5, 7), ColumnSpacing = 5 };
            g_Row.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
            g_Row.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(50) });
            g_Row.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Auto) });

            StackLayout sl_Text = new StackLayout { Spacing = 2, VerticalOptions = LayoutOptions.Center };
            sl_Text.Children.Add(new Label { Text = aav.Name, TextColor = DataManager.Options.DarkText, FontSize = 13 });
            Label lbl_Status = new Label { Text = StatusText(aav), TextColor = DataManager.Options.DarkText, FontSize = 11 };
            sl_Text.Children.Add(lbl_Status);
            g_Row.Children.Add(sl_Text, 0, 0);

            if (!b_Own)
            {
                return g_Row;
            }

            Switch sw_NA = new Switch { IsToggled = aav.NA == 1, IsEnabled = !b_Locked, VerticalOptions = LayoutOptions.Center };
            g_Row.Children.Add(sw_NA, 1, 0);
            Switch sw_Authorise = new Switch { IsToggled = aav.SelfAuthDate.HasValue, IsEnabled = !b_Locked, VerticalOptions = LayoutOptions.Center };
            g_Row.Children.Add(sw_Authorise, 2, 0);

            EditorAutoHeight e_Comments = null;
            if (aav.AllowComments.HasValue && new int[] { 2, 3 }.Contains(aav.AllowComments.Value))
            {
                e_Comments = new EditorAutoHeight { Text = aav.EmployeeComments, Placeholder = "Comments", TextColor = DataManager.Options.DarkText, FontSize = 12 };
                e_Comments.Unfocused += (sender, e) =>
                {
                    aav.EmployeeComments = e_Comments.Text;
                    DataManager.DataAccess.CallProcedure(DataManager.SessionId, "UpdateAuthorisationAssignEmployeeComments", new List<Param>
                    {
                        new Param("MultiUserId", DataManager.MultiUser.MultiUserId),
                        new Param("AuthorisationAssignId", aav.AuthorisationAssignId),
                        new Param("Comments", e_Comments.Text)
                    }, UpdateCompleted);
                };
                sl_Text.Children.Add(e_Comments);
            }

            // Turning one switch on turns the other off, which sends that switch's own call.
            sw_Authorise.Toggled += (sender, e) =>
            {
                if (e.Value && sw_NA.IsToggled)
                {
                    sw_NA.IsToggled = false;
                }

                string s_Comments = e_Comments?.Text;
                DataManager.DataAccess.CallProcedure(DataManager.SessionId, e.Value ? "SelfAuthorisation" : "CancelSelfAuthorisation", new List<Param>
                {
                    new Param("MultiUserId", DataManager.MultiUser.MultiUserId),
                    new Param("AuthorisationAssignId", aav.AuthorisationAssignId),
                    new Param("Comments", s_Comments)
                }, UpdateCompleted);

                aav.SelfAuthDate = e.Value ? DateTime.Now : (DateTime?)null;
                aav.EmployeeComments = s_Comments;
                if (e.Value)
                {
                    aav.NA = null;
                }
                lbl_Status.Text = StatusText(aav);
            };

            sw_NA.Toggled += (sender, e) =>
            {
                if (e.Value && sw_Authorise.IsToggled)
                {
                    sw_Authorise.IsToggled = false;
                }

                DataManager.DataAccess.CallProcedure(DataManager.SessionId, e.Value ? "MarkAuthorisationAsNA" : "UnMarkAuthorisationAsNA", new List<Param>
                {
                    new Param("MultiUserId", DataManager.MultiUser.MultiUserId),
                    new Param("AuthorisationAssignId", aav.AuthorisationAssignId)
                }, UpdateCompleted);

                if (e.Value)
                {
                    aav.SelfAuthDate = null;
                }
                aav.NA = e.Value ? 1 : 0;
                lbl_Status.Text = StatusText(aav);
            };

            return g_Row;
        }

        /// <summary>
        /// The status of an assign: N/A, authorised or self-authorised with its date, else the
        /// service's status.
        /// </summary>
        private static string StatusText(AuthorisationsAssign_View aav)
        {
            if (aav.NA == 1)
            {
                return "N/A";
            }
            if (aav.AuthorisedDate.HasValue)
            {
                return "Authorised " + aav.AuthorisedDate.Value.ToString("dd/MM/yyyy");
            }
            if (aav.SelfAuthDate.HasValue)
            {
                return "Self authorised " + aav.SelfAuthDate.Value.ToString("dd/MM/yyyy");
            }

            return aav.Status;
        }

        /// <summary>
        /// Reads the reply so that service faults (an expired session …) reach GenericFaultHandling.
        /// </summary>
        private void UpdateCompleted(IAsyncResult result)
        {
            try
            {
                DataManager.DataAccess.GetObject<StringResult>(result);
            }
            catch (Exception ex)
            {
                DataManager.GenericFaultHandling(ex);
            }
        }

        #endregion
    }
}
