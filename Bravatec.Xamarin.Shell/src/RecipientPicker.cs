/*
 * Lets the user choose recipients for a news item or message, or find a colleague's profile. The
 * constructor picks the mode from the parent page's type. It builds a Users tab with a search box
 * and, depending on mode and options, tabs for positions, sites, divisions, roles and my staff,
 * starting one service call per group list. Each reply replaces a row field off the main thread
 * and is drawn on the main thread by DrawLists, which rebuilds every list and highlights rows
 * whose (Type, Id) pair is in the recipient list. Taps go to ItemClicked, which either toggles a
 * recipient on the parent page and redraws, or opens a profile.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Xamarin.Forms;
using Bravatec.Xamarin.Forms;
using Bravatec.Xamarin.Forms.Menu;

namespace Bravatec.Xamarin.Shell
{
    /// <summary>
    /// Picks people for the page that opened it. For a news item (NewsCreateItem) or a message
    /// (MessagesCompose) each tapped row is added to, or taken off, that page's recipients: users,
    /// and for news also positions, sites, divisions, roles or all of the user's staff. For a
    /// profile page (UserProfile, PointProfile) the tapped user's profile opens in its place.
    /// </summary>
    public class RecipientPicker : MenuContainerPage
    {
        #region Fields

        private DataManager DataManager;
        private Page p_ParentPage;
        /// <summary>
        /// The parent's recipient list, read by RowColour and ItemClicked to tell whether a row is
        /// chosen; it is set only in the constructor and is never null after it.
        /// </summary>
        private List<Recipient> l_Recipients;
        private PointsHub ph_Home;
        /// <summary>
        /// True when the parent is NewsCreateItem or MessagesCompose; false puts the page in
        /// profile mode, where taps open profiles and no Clear All or Done buttons are built.
        /// </summary>
        private bool b_PickRecipients;
        private SideScrollingTabControl tc_Tabs;
        private Entry e_Search;
        private ActivityIndicator ai_Loading;
        /// <summary>
        /// Set when the search text drops below three characters, so a reply from an earlier search
        /// is dropped instead of refilling the emptied user list; a new search or a position tap
        /// sets it back to false.
        /// </summary>
        private bool b_ClearSearch;
        /// <summary>
        /// Only lv_Users is always created; the others stay null when their tab is not added, which
        /// is why DrawLists checks them. lv_Sites, lv_Divisions, lv_Roles and lv_MyStaff are
        /// created together, so one null check covers all four.
        /// </summary>
        private ListView lv_Users, lv_Positions, lv_Sites, lv_Divisions, lv_Roles, lv_MyStaff;
        /// <summary>
        /// Row caches filled by the service replies; each starts empty so DrawLists can run before
        /// any reply arrives.
        /// </summary>
        private List<MultiUserSummary> l_Users = new List<MultiUserSummary>();
        private List<Position> l_Positions = new List<Position>();
        private List<Site_View> l_Sites = new List<Site_View>();
        private List<Division> l_Divisions = new List<Division>();
        private List<Roles> l_Roles = new List<Roles>();

        #endregion

        #region Constructor

        /// <summary>
        /// Builds the picker for ParentPage. Recipients are the parent's chosen recipients (a news
        /// item or message; null for a profile page); UsersOnly offers users alone; PointsHub is
        /// the points hub a PointProfile opens with.
        /// </summary>
        public RecipientPicker(DataManager dataManager, Page ParentPage, List<Recipient> Recipients = null, bool UsersOnly = false, PointsHub PointsHub = null) : base(false)
        {
            DataManager = dataManager;
            p_ParentPage = ParentPage;
            // A null list, as in profile mode, becomes empty, so RowColour and the chosen check
            // still work and no row is highlighted.
            l_Recipients = Recipients ?? new List<Recipient>();
            ph_Home = PointsHub;
            b_PickRecipients = ParentPage is NewsCreateItem || ParentPage is MessagesCompose;

            Title = "Select Recipients";
            BackgroundColor = DataManager.Options.PageBackground;
            NavigationPage.SetHasBackButton(this, DataManager.Options.ShowNavbarButtons);
            NavigationPage.SetHasNavigationBar(this, DataManager.Options.ShowNavBarMenu);

            Grid g_Body = new Grid { Padding = 0, RowSpacing = 0 };
            // The star row holds the tabs and the auto row the Clear All and Done buttons; in
            // profile mode no buttons are added and the auto row takes no height.
            g_Body.RowDefinitions.Add(new RowDefinition { Height = new GridLength(1, GridUnitType.Star) });
            g_Body.RowDefinitions.Add(new RowDefinition { Height = new GridLength(1, GridUnitType.Auto) });

            tc_Tabs = new SideScrollingTabControl(DataManager, "RecipientPicker");
            g_Body.Children.Add(tc_Tabs, 0, 0);

            #region Users
            Grid g_Users = new Grid { Padding = 0, RowSpacing = 0 };
            g_Users.RowDefinitions.Add(new RowDefinition { Height = new GridLength(1, GridUnitType.Auto) });
            g_Users.RowDefinitions.Add(new RowDefinition { Height = new GridLength(1, GridUnitType.Star) });

            e_Search = new Entry { PlaceholderColor = DataManager.Options.PlaceholderTextColour, BackgroundColor = DataManager.Options.SearchBar, TextColor = DataManager.Options.DarkText, Placeholder = "Search users", VerticalOptions = LayoutOptions.Center, Keyboard = Keyboard.Create(KeyboardFlags.None) };
            e_Search.TextChanged += (sender, e) =>
            {
                // As in the other user searches, the service is asked from three characters on;
                // shorter text empties the list and drops a reply still on its way.
                if (e_Search.Text.Length > 2)
                {
                    // Cleared so the reply to this search is kept. Each keystroke from three
                    // characters on sends a new search, and whichever reply arrives last sets the
                    // list.
                    b_ClearSearch = false;
                    SearchUsers(new Param("SearchTerm", e_Search.Text));
                }
                else
                {
                    b_ClearSearch = true;
                    l_Users.Clear();
                    DrawLists();
                }
            };
            g_Users.Children.Add(new Frame { BackgroundColor = DataManager.Options.SearchBackground, Padding = 5, HasShadow = false, Content = e_Search }, 0, 0);

            lv_Users = NewList();
            g_Users.Children.Add(lv_Users, 0, 1);

            ai_Loading = new ActivityIndicator { IsVisible = false, IsRunning = false, WidthRequest = 30, HeightRequest = 30, HorizontalOptions = LayoutOptions.Center, VerticalOptions = LayoutOptions.Center };
            // Shares row 1 with lv_Users, so the spinner draws over the list while a search runs.
            g_Users.Children.Add(ai_Loading, 0, 1);

            tc_Tabs.AddTab("Users", g_Users, true);
            #endregion

            // A profile search may also go by position when the options allow it.
            if (!UsersOnly && (b_PickRecipients || (ParentPage is UserProfile && DataManager.Options.EnableRecipientPositionTabUserProfile)))
            {
                // The list is created before the call, so DrawLists, run when the reply arrives,
                // finds lv_Positions not null.
                tc_Tabs.AddTab("Positions", lv_Positions = NewList());
                // Asks for active positions for the current MultiId; the reply replaces
                // l_Positions through the ref argument and triggers a redraw.
                DataManager.DataAccess.CallProcedure(DataManager.SessionId, "GetPositionsUsedAtMulti", new List<Param>
                {
                    new Param("MultiId", DataManager.MultiUser.MultiId),
                    new Param("Active", 1)
                }, result => ListCompleted(result, ref l_Positions));
            }

            // These group tabs exist only when picking recipients, never in profile mode, and not
            // when UsersOnly is set.
            if (!UsersOnly && b_PickRecipients)
            {
                tc_Tabs.AddTab("Sites", lv_Sites = NewList());
                tc_Tabs.AddTab("Divisions", lv_Divisions = NewList());
                tc_Tabs.AddTab("Roles", lv_Roles = NewList());
                tc_Tabs.AddTab("My Staff", lv_MyStaff = NewList());

                // Each of the three calls fills its own field, so the replies can arrive in any
                // order; each one redraws all lists.
                DataManager.DataAccess.CallProcedure(DataManager.SessionId, "GetSites", new List<Param>
                {
                    new Param("MultiId", DataManager.MultiUser.MultiId),
                    new Param("MultiUserId", null)
                }, result => ListCompleted(result, ref l_Sites));
                DataManager.DataAccess.CallProcedure(DataManager.SessionId, "GetDivisions", new List<Param>
                {
                    new Param("MultiId", DataManager.MultiUser.MultiId)
                }, result => ListCompleted(result, ref l_Divisions));
                DataManager.DataAccess.CallProcedure(DataManager.SessionId, "GetRoles", new List<Param>
                {
                    new Param("MultiId", DataManager.MultiUser.MultiId)
                }, result => ListCompleted(result, ref l_Roles));
            }

            if (b_PickRecipients)
            {
                Grid g_Buttons = new Grid { Padding = 3, ColumnSpacing = 3 };
                g_Buttons.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
                g_Buttons.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });

                Button btn_Clear = NewButton("Clear All");
                btn_Clear.Clicked += (sender, e) =>
                {
                    // Only NewsCreateItem and MessagesCompose parents reach here, since the
                    // buttons exist only when b_PickRecipients is true; the redraw then recolours
                    // every row from l_Recipients.
                    if (p_ParentPage is NewsCreateItem)
                        ((NewsCreateItem)p_ParentPage).ClearRecipients();
                    else
                        ((MessagesCompose)p_ParentPage).ClearRecipients();
                    DrawLists();
                };
                g_Buttons.Children.Add(btn_Clear, 0, 0);

                Button btn_Done = NewButton("Done");
                // Done only pops the page; the parent already holds the choices, as each tap
                // updates it directly.
                btn_Done.Clicked += (sender, e) => Navigation.PopAsync();
                g_Buttons.Children.Add(btn_Done, 1, 0);

                g_Body.Children.Add(g_Buttons, 0, 1);
            }

            Content = g_Body;
            // Draws the still-empty lists once, so every ItemsSource is set before any reply
            // arrives and the single My Staff row shows at once.
            DrawLists();
        }

        #endregion

        #region Data

        /// <summary>
        /// Asks for the company's active users that match the given parameter.
        /// </summary>
        private void SearchUsers(Param p_Filter)
        {
            // The spinner is turned off in the reply, whether or not the reply's rows are kept.
            ai_Loading.IsVisible = true;
            ai_Loading.IsRunning = true;

            // Asks for active users of the current MultiId; p_Filter is either SearchTerm with the
            // typed text or PositionId from a tapped position.
            DataManager.DataAccess.CallProcedure(DataManager.SessionId, "Search_MultiUsers_Summary", new List<Param>
            {
                p_Filter,
                new Param("ActiveOnly", 1),
                new Param("MultiId", DataManager.MultiUser.MultiId)
            }, result =>
            {
                try
                {
                    List<MultiUserSummary> l_Found = DataManager.DataAccess.GetList<MultiUserSummary>(result);
                    // The reply arrives off the main thread, so the field and the views are
                    // changed on the main thread.
                    Device.BeginInvokeOnMainThread(() =>
                    {
                        // If the search text was shortened below three characters meanwhile, the
                        // reply is dropped and the list stays empty.
                        if (!b_ClearSearch)
                        {
                            l_Users = l_Found;
                        }
                        ai_Loading.IsVisible = false;
                        ai_Loading.IsRunning = false;
                        DrawLists();
                    });
                }
                catch (Exception ex)
                {
                    // Errors reading the reply go to the shared fault handler.
                    DataManager.GenericFaultHandling(ex);
                }
            });
        }

        /// <summary>
        /// Keeps the rows of one of the group lists and redraws.
        /// </summary>
        private void ListCompleted<T>(IAsyncResult result, ref List<T> l_Rows)
        {
            try
            {
                // Replaces the caller's field through ref; the lambdas pass fields of this page,
                // so DrawLists reads the new list.
                l_Rows = DataManager.DataAccess.GetList<T>(result);
                // Redraws every list, not just this one, on the main thread.
                Device.BeginInvokeOnMainThread(DrawLists);
            }
            catch (Exception ex)
            {
                DataManager.GenericFaultHandling(ex);
            }
        }

        #endregion

        #region Drawing

        private ListView NewList()
        {
            // Rows are 53 high on Android and 43 elsewhere. Every list shares ItemClicked, which
            // tells rows apart by their item type.
            ListView lv = new ListView { BackgroundColor = DataManager.Options.PageBackground, RowHeight = Device.RuntimePlatform == Device.Android ? 53 : 43, SeparatorVisibility = SeparatorVisibility.Default };
            lv.ItemTemplate = new DataTemplate(typeof(ListViewRow));
            lv.ItemTapped += ItemClicked;
            return lv;
        }

        private Button NewButton(string Text)
        {
            return new BackgroundButton { Text = Text, FontFamily = DataManager.Options.TextFamily, FontSize = DataManager.Options.LargeTextSize, BackgroundColor = DataManager.Options.ButtonBackground, TextColor = DataManager.Options.ButtonText, FontAttributes = FontAttributes.Bold, BorderRadius = DataManager.Options.MainButtonBorders };
        }

        /// <summary>
        /// Chosen recipients are highlighted.
        /// </summary>
        private Color RowColour(string Type, int Id)
        {
            // A row counts as chosen when a recipient matches both Type and Id, so Position 5 and
            // Role 5 are different recipients.
            return l_Recipients.Any(a => a.Type == Type && a.Id == Id) ? DataManager.Options.HighlightBackground : DataManager.Options.PageBackground;
        }

        /// <summary>
        /// Fills every list shown from the rows read.
        /// </summary>
        private void DrawLists()
        {
            Color c_Text = DataManager.Options.DarkText;

            // Users are sorted by first name. Each row's colour is worked out again on every
            // redraw, so the highlight follows l_Recipients.
            lv_Users.ItemsSource = l_Users.OrderBy(o => o.Firstname).Select(s => new ListViewItemUser { MultiUserId = s.MultiUserId, MultiId = s.MultiId, Title = s.Title, Firstname = s.Firstname, Surname = s.Surname, PositionId = s.PositionId, Position = s.Position, SiteId = s.SiteId, SiteName = s.SiteName, TextColour = c_Text, BackgroundColour = RowColour("User", s.MultiUserId) }).ToList();
            if (lv_Positions != null)
                lv_Positions.ItemsSource = l_Positions.OrderBy(o => o.Description).Select(s => new ListViewItemPosition { PositionId = s.PositionId, Description = s.Description, TextColour = c_Text, BackgroundColour = RowColour("Position", s.PositionId) }).ToList();
            if (lv_Sites != null)
            {
                // A site with no id is treated as id 0, the same value RecipientOf gives it, so
                // its highlight and its toggle agree.
                lv_Sites.ItemsSource = l_Sites.OrderBy(o => o.SiteName).Select(s => new ListViewItemSite { SiteId = s.SiteId, SiteName = s.SiteName, TextColour = c_Text, BackgroundColour = RowColour("Site", s.SiteId ?? 0) }).ToList();
                lv_Divisions.ItemsSource = l_Divisions.OrderBy(o => o.Description).Select(s => new ListViewItemDivision { DivisionId = s.DivisionId, Description = s.Description, TextColour = c_Text, BackgroundColour = RowColour("Division", s.DivisionId) }).ToList();
                lv_Roles.ItemsSource = l_Roles.OrderBy(o => o.Description).Select(s => new ListViewItemRole { RoleId = s.RoleId, Description = s.Description, TextColour = c_Text, BackgroundColour = RowColour("Role", s.RoleId) }).ToList();
                // My Staff is one fixed row, shown as chosen when the list holds a MyStaff
                // recipient with id 0.
                lv_MyStaff.ItemsSource = new List<ListViewItemMyStaff> { new ListViewItemMyStaff { TextColour = c_Text, BackgroundColour = RowColour("MyStaff", 0) } };
            }
        }

        #endregion

        #region Events

        /// <summary>
        /// The recipient a row stands for.
        /// </summary>
        private Recipient RecipientOf(object Row)
        {
            // Each row type maps to a Type string that must match the one DrawLists uses for it,
            // or the highlight and the toggle would disagree.
            if (Row is ListViewItemUser)
                return new Recipient { Id = ((ListViewItemUser)Row).MultiUserId, Type = "User", Description = ((ListViewItemUser)Row).TitleText };
            if (Row is ListViewItemPosition)
                return new Recipient { Id = ((ListViewItemPosition)Row).PositionId, Type = "Position", Description = ((ListViewItemPosition)Row).TitleText };
            if (Row is ListViewItemSite)
                return new Recipient { Id = ((ListViewItemSite)Row).SiteId ?? 0, Type = "Site", Description = ((ListViewItemSite)Row).TitleText };
            if (Row is ListViewItemDivision)
                return new Recipient { Id = ((ListViewItemDivision)Row).DivisionId, Type = "Division", Description = ((ListViewItemDivision)Row).TitleText };
            if (Row is ListViewItemRole)
                return new Recipient { Id = ((ListViewItemRole)Row).RoleId, Type = "Role", Description = ((ListViewItemRole)Row).TitleText };

            // All of the user's staff: news goes to all descendants when this one has id 0.
            return new Recipient { Id = 0, Type = "MyStaff", Description = "All my staff" };
        }

        private async void ItemClicked(object sender, ItemTappedEventArgs e)
        {
            // A null item is ignored; otherwise the selection is cleared so the same row can be
            // tapped again to toggle it back.
            if (e.Item == null) return;
            ((ListView)sender).SelectedItem = null;

            if (!b_PickRecipients)
            {
                // Profile search: a position lists its users; a user's profile opens in the
                // picker's place.
                if (e.Item is ListViewItemPosition)
                {
                    // Kept false so this position search's reply fills the user list, which the
                    // Users tab then shows.
                    b_ClearSearch = false;
                    SearchUsers(new Param("PositionId", ((ListViewItemPosition)e.Item).PositionId));
                    tc_Tabs.SelectTab("Users");
                    return;
                }

                // In profile mode only the Users and Positions tabs exist, so any other tap is a
                // user row.
                ListViewItemUser u = (ListViewItemUser)e.Item;
                DataManager.RecordActivity((int)DataManager.ActivityTypes.ButtonNavigation, "Recipient Picker - Profile Selected - MultiUserId:" + u.MultiUserId);
                // A PointProfile parent opens a PointProfile for the user with the picker's points
                // hub; any other parent opens a UserProfile.
                if (p_ParentPage is PointProfile)
                    await Navigation.PushAsync(new PointProfile(DataManager, DataManager.Options, ph_Home, u));
                else
                    await Navigation.PushAsync(new UserProfile(DataManager, u.MultiUserId, true, true, p_ParentPage));
                // Removed after the push, so going back from the profile returns to the page below
                // the picker rather than to the picker.
                Navigation.RemovePage(this);
                return;
            }

            // Toggles the recipient: a chosen one is removed from the parent, any other is added.
            Recipient r = RecipientOf(e.Item);
            bool b_Chosen = l_Recipients.Any(a => a.Type == r.Type && a.Id == r.Id);
            if (p_ParentPage is NewsCreateItem)
            {
                if (b_Chosen) ((NewsCreateItem)p_ParentPage).RemoveRecipient(r); else ((NewsCreateItem)p_ParentPage).AddRecipient(r);
            }
            else
            {
                if (b_Chosen) ((MessagesCompose)p_ParentPage).RemoveRecipient(r); else ((MessagesCompose)p_ParentPage).AddRecipient(r);
            }

            // Redraws so the tapped row's highlight follows the parent's change.
            DrawLists();
        }

        #endregion
    }
}
