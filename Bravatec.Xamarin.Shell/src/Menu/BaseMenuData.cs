/*
 * Supplies the shell's menu behaviour on top of MenuData: tile click handlers that open feature
 * pages or run configured overrides, a logout that rebuilds the root navigation, a pre-render gate
 * that may ask multi-user accounts for a notification email, pathway loading, and notification
 * bubbles on tiles and the app badge. Most work starts as a server procedure call through
 * DataManager.DataAccess, and the callbacks queue their UI changes back to the main thread. The
 * session lives in the shared DataManager held by the Menu class, while the Career Pathway tap
 * guard and the device service are static. Tile taps flow from GenerateButtonClicks into
 * NavigatePage, or into GetPathwayData and GetAllGroupData for pathways, whose chained calls fill
 * DataManager lists before a pathway page is pushed.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Bravatec.Xamarin.Forms;
using Xamarin.Forms;
using Bravatec.Xamarin.Forms.Menu;
using ImageCircle.Forms.Plugin.Abstractions;
using Plugin.DownloadManager;
using Plugin.DownloadManager.Abstractions;
using Plugin.Permissions.Abstractions;
using Plugin.Permissions;
using Plugin.Media.Abstractions;
using Plugin.Media;

namespace Bravatec.Xamarin.Shell.Menu
{
    /// <summary>
    /// Each instance holds its own Options. The tap guard and the device service are static, so
    /// every instance in the process shares them.
    /// </summary>
    public class BaseMenuData : MenuData
    {
        #region Properties
        /// <summary>
        /// Protected, so derived menu data classes can reach it. It starts as an empty list for
        /// each instance.
        /// </summary>
        protected List<MenuSidebarItem> _menuNavigationItems = new List<MenuSidebarItem>();

        /// <summary>
        /// The new modifier hides the base MenuData member of the same name. Code typed as
        /// BaseMenuData gets the app's DataManager type, while code typed as MenuData still sees
        /// the base member. If the shared manager is of another type the cast throws, and a null
        /// manager stays null.
        /// </summary>
        public new DataManager DataManager
        {
            // Casts the menu's shared data manager to this app's DataManager type, so all menu
            // data shares one session.
            get { return (DataManager) Bravatec.Xamarin.Forms.Menu.Menu.DataManager; }
        }

        private Options _options;

        /// <summary>
        /// A plain read-write wrapper over _options. Logout() replaces it with a fresh instance,
        /// and the tile handlers read it through their layout argument.
        /// </summary>
        public Options Options
        {
            get { return _options; }
            set { _options = value; }
        }

        /// <summary>
        /// Device dependant Code
        /// </summary>
        private static IDevice _device;

        /// <summary>
        /// Device dependant Code
        /// </summary>
        public static IDevice IDevice
        {
            // Resolved lazily once through DependencyService and cached for the life of the
            // process.
            get { return (_device) ?? (_device = DependencyService.Get<IDevice>()); }
        }

        /// <summary>
        /// This is separate from the public DataManager property above, which reads the shared menu
        /// manager. The two names differ only in case.
        /// </summary>
        private DataManager dataManager { get; set; }

        /// <summary>
        /// Static, so one tap guard is shared by every BaseMenuData instance and by every generated
        /// click handler, whichever menu built them.
        /// </summary>
        public static bool b_TileClicked;

        #endregion

        #region Constructors
        /// <summary>
        /// Only registers handlers and stores Options. No server call is made until the menu
        /// appears or renders.
        /// </summary>
        public BaseMenuData(Options options)
        {
            // Options is set before the handlers are attached. Both lambdas read the property when
            // they run, so a later Logout() that replaces Options changes what they see.
            Options = options;
            // While RenderOnCreation is true, the pre-render handler below does nothing. The email
            // check only runs when this flag is later cleared.
            RenderOnCreation = true;
            // Appended to the base class's list, so any appear handlers already registered keep
            // running alongside this one.
            AppearEventHandlers.Add(
                (s, e) =>
                {
                    // Every time the menu reappears, the notification counts are refreshed and the
                    // Career Pathway tap guard is re-armed.
                    UpdateNotificationBubbles();
                    b_TileClicked = false;
                }
            );
            
            // Unlike the appear handlers, this assigns a new list. Any pre-render handler
            // registered earlier is dropped, and this lambda becomes the only one.
            this.PreRenderEventHandlers = new List<EventHandler<MenuEventArgs>>()
            {
                (sender, e) =>
                {
                    if (!RenderOnCreation) {

                        // RenderMenu also ignores a null menu. Returning here also keeps
                        // CheckAccountInfo from starting a server call for a menu that could never
                        // be rendered.
                        if (e.Menu == null)
                        {
                            return;
                        }

                        // Email collection is opt-in through Options. With it off, the menu
                        // renders at once, whatever kind of account is signed in.
                        if (!Options.RequestEmails)
                        {
                            RenderMenu(e.Menu);
                            return;
                        }

                        // Without a session or a multi-user account, the menu renders with no
                        // email check.
                        if (DataManager == null || !IsMulitUser())
                        {
                            RenderMenu(e.Menu);
                            return;
                        }

                        // Rendering is handed to CheckAccountInfo, which renders when the server
                        // answers or after the details form closes. The handler itself returns
                        // straight away.
                        CheckAccountInfo(e);
                    }
                }

            };

        }
        #endregion

        #region Methods

        public static Page CurrentPage
        {
            // Returns the top of the main page's navigation stack. It falls back to the main page
            // itself when the stack is empty, and returns null with no main page.
            get
            {
                var mainPage = Application.Current.MainPage;
                if ((mainPage == null) || (mainPage.Navigation == null))
                {
                    return null;
                }
                if ((mainPage.Navigation.NavigationStack == null) || (mainPage.Navigation.NavigationStack.Count == 0))
                {
                    return mainPage;
                }

                // NavigationStack holds only pushed pages. Modal pages live in ModalStack, so a
                // modal shown over the stack is not what this returns.
                return mainPage.Navigation.NavigationStack.LastOrDefault();
            }
            
        }

        /// <summary>
        /// Reads DataManager without a null check, so it expects a live session whenever
        /// ShowLoginNameInFooter is on.
        /// </summary>
        protected void DisplayNameInFooter(Grid footerGrid, Label nameLabel)
        {
            if (!Options.ShowLoginNameInFooter)
            {
                return;
            }

            // The single-user name wins over the multi-user one. Nothing is added when neither
            // gives a non-blank name.
            string loggedInName = "";

            if (DataManager.SingleUser != null)
            {
                // The parts are joined with one space. If both parts are null or empty, the result
                // is a single space, which the IsNullOrWhiteSpace check below treats as no name.
                loggedInName = DataManager.SingleUser.Firstname + " " + DataManager.SingleUser.Surname;
            }
            else if (DataManager.MultiUser != null)
            {
                loggedInName = DataManager.MultiUser.Firstname + " " + DataManager.MultiUser.Surname;
            }
            if (String.IsNullOrWhiteSpace(loggedInName))
            {
                return;
            }
            // The label change and grid insert are queued to the main thread, so callers on other
            // threads can use this method.
            Device.BeginInvokeOnMainThread(
                () =>
                {
                    // Trailing spaces pad the name away from the grid edge. The label goes in
                    // column 0, row 2 of the footer.
                    nameLabel.Text = loggedInName + "   ";
                    footerGrid.Children.Add(nameLabel , 0, 2);
                }
            );
        }

        /// <summary>
        /// The cast needs LoginPageType to be an Options type with a public parameterless
        /// constructor. Otherwise CreateInstance or the cast throws before any navigation.
        /// </summary>
        public void Logout()
        {
            // A fresh Options is made from LoginPageType, so the login flow starts with default
            // settings rather than the session's changed ones.
            Options = (Options)Activator.CreateInstance(Options.LoginPageType);
            // Calls the static overload with forceLoginView left false, so a configured landing
            // page is still shown.
            Logout(Options);
        }

        /// <summary>
        /// The badge is cleared first. A "launch" action replaces the whole built-in login flow.
        /// Otherwise the navigation root becomes Login, Landing, or the configured initial page, in
        /// increasing order of precedence.
        /// </summary>
        public static void Logout(Options options, bool forceLoginView = false)
        {
            IDevice.SetNotificationBadgeCount(0);
            // The override is looked up by the literal key "launch". A null Actions dictionary
            // counts as having no override.
            if (options.MenuData.Actions != null && options.MenuData.Actions.ContainsKey("launch"))
            {
                options.MenuData.Actions["launch"]();
            }
            else
            {
                // The Login page is built even when Landing or InitalPage becomes the root.
                // Landing wraps it, and its LoginSuccessful handler is the route back into the
                // app.
                Login login = new Login(options);
                login.LoginSuccessful += (sender2, e2) =>
                    {
                        // The success handler may be raised off the UI thread, so the modal push
                        // is queued to the main thread.
                        Device.BeginInvokeOnMainThread(() =>
                        {
                            // A successful login pushes a new DataManager built from the session
                            // it returns, shown modally over the login page.
                            Application.Current.MainPage.Navigation.PushModalAsync(
                                new NavCtr(new DataManager(e2.SessionId, e2.options, e2.MultiUserInfo,
                                    e2.SingleUserInfo, new DataAccess())));
                        });
                    };

                Page initialPage = login;

                // forceLoginView skips only the landing page. A configured InitalPage is checked
                // next and still takes the root.
                if (options.HasLandingPage && !forceLoginView)
                {
                    initialPage = new Landing(login);
                }

                if (options.InitalPage != null)
                {
                    // InitalPage is a Type, built with its parameterless constructor, so the page
                    // gets neither the Options nor the login page.
                    var init = Activator.CreateInstance(options.InitalPage);

                    // When the configured initial page type is not a Page, the method returns
                    // before replacing MainPage, leaving the current screen in place.
                    if (!(init is Page))
                    {
                        return;
                    }
                    initialPage = (Page)init;
                }

                // Replacing MainPage swaps out the whole previous page tree. The old session's
                // screens go with it.
                Application.Current.MainPage = new NavigationPage(initialPage);

                ((NavigationPage) Application.Current.MainPage).BarBackgroundColor = options.NavBarBackground;
                ((NavigationPage) Application.Current.MainPage).BarTextColor = options.NavBarText;
            }
            
        }


        /// <summary>
        /// Returns a single handler bound to the tile name. The whole handler runs on the UI
        /// thread, so page constructors and alerts below are safe to run directly.
        /// </summary>
        public static List<EventHandler> GenerateButtonClicks(string tileName, BaseMenuData layout)
        {
            // The list always holds exactly one handler. It captures tileName and layout, so
            // layout.Options and layout.DataManager are read at tap time, not when the handler is
            // built.
            List<EventHandler> r_list =
                new List<EventHandler>()
                {
                    (sender, e) => Device.BeginInvokeOnMainThread(() =>
                    {
                        // The click is recorded before any branch, so disabled and overridden
                        // tiles are still logged.
                        layout.DataManager.RecordActivity(EventHub.ButtonClickId, "Menu Button - " + tileName);
                        // A tile name with a non-null handler in TileClicks overrides the built-in
                        // behaviour for that name. Built-in names without such an entry fall to
                        // the switch, and unknown names do nothing.
                        if (layout.Options.TileClicks != null && layout.Options.TileClicks.ContainsKey(tileName) && layout.Options.TileClicks[tileName] != null)
                        {
                            // After an override runs, NavigatePage is not called. Any screen
                            // change is left to the override.
                            layout.Options.TileClicks[tileName]();
                        }
                        else
                        {

                            // page stays null for branches that build no screen, and NavigatePage
                            // then returns without pushing.
                            Page page = null;

                            switch (tileName)
                            {

                                case "Facebook":
                                    // All three social tiles follow the same rule. A null URL
                                    // shows a disabled notice, and a set URL is opened outside the
                                    // app with no page pushed.
                                    if (layout.Options.FacebookUrl == null)
                                    {
                                        Application.Current.MainPage.DisplayAlert("Notice", "This feature is currently disabled. Please try again later.", "Close");
                                    }

                                    else
                                    {
                                        // The URL is handed to the device to open. page stays
                                        // null, so nothing is pushed on the menu's stack.
                                        Device.OpenUri(layout.Options.FacebookUrl);
                                    }
                                    break;

                                case "Twitter":
                                    if (layout.Options.TwitterUrl == null)
                                    {
                                        Application.Current.MainPage.DisplayAlert("Notice", "This feature is currently disabled. Please try again later.", "Close");
                                    }
                                    else
                                    {
                                        Device.OpenUri(layout.Options.TwitterUrl);
                                    }
                                    break;

                                case "LinkedIn":
                                    if (layout.Options.LinkedInUrl == null)
                                    {
                                        Application.Current.MainPage.DisplayAlert("Notice", "This feature is currently disabled. Please try again later.", "Close");
                                    }
                                    else
                                    {
                                        Device.OpenUri(layout.Options.LinkedInUrl);
                                    }
                                    break;

                                case "Courses":
                                    // The offline check applies only when
                                    // CheckForInternetOnCourses is on. It relies on the settings
                                    // manager reporting exactly "no connection".
                                    if (DependencyService.Get<ISettingsManager>().InternetConnectionStatus() == "no connection" && layout.Options.CheckForInternetOnCourses)
                                    {
                                        // The alert is queued once more even though the handler
                                        // already runs on the main thread. It therefore shows
                                        // after the current callback finishes.
                                        Device.BeginInvokeOnMainThread(() =>
                                        {
                                            Application.Current.MainPage.DisplayAlert("No internet connection", "You must have an internet connection to use Courses",
                                            "OK");
                                        });
                                    }
                                    else
                                    {
                                        page = new CoursesMenu(layout.DataManager);
                                    }
                                    break;

                                case "User Profile":
                                    // Reads MultiUser.MultiUserId, so this tile needs a multi-user
                                    // session. The two true flags and the null are passed to
                                    // UserProfile as they are.
                                    page = new UserProfile(layout.DataManager, layout.DataManager.MultiUser.MultiUserId, true, true, null);
                                    break;

                                // Most feature tiles only build their page from the shared
                                // DataManager. The fixed numeric and null arguments are what menu
                                // entry always passes.
                                case "Social Learning":
                                    page = new SocialLearning(layout.DataManager, 0, 0);
                                    break;

                                case "Messages":
                                    page = new MessagesPage(layout.DataManager, 0);
                                    break;

                                case "Stats":
                                    page = new Stats(layout.DataManager);
                                    break;

                                case "Site Stats":
                                    page = new StatsSites(layout.DataManager);
                                    break;

                                case "Training Record":
                                    page = new StatsTrainingRecord(layout.DataManager, null);
                                    break;

                                case "Bookshelf":
                                    page = new Bookshelf(layout.DataManager, 0, null, false, null, null);
                                    break;

                                case "Events":
                                    page = new Events(layout.DataManager);
                                    break;

                                case "Surveys":
                                    page = new Surveys(layout.DataManager);
                                    break;

                                case "News":
                                    page = new NewsPage(layout.DataManager, 0);
                                    break;

                                case "Videos":
                                    // The starting tab comes from Options.InitalVideoTab, so each
                                    // app can open Videos on a different tab.
                                    page = new Videos(layout.DataManager, layout.Options.InitalVideoTab, null);
                                    break;

                                case "Authorisations":
                                    page = new AuthorisationsPage(layout.DataManager);
                                    break;

                                case "Appraisals":
                                    page = new AppraisalsPage(layout.DataManager);
                                    break;

                                case "Incidents":
                                    page = new IncidentsSites(layout.DataManager);
                                    break;

                                case "Certificates":
                                    page = new StatsCertificates(layout.DataManager, null);
                                    break;

                                case "Emotions":
                                    page = new Emotions(layout.DataManager);
                                    break;

                                case "Task Sheet":
                                    // The sheet starts at category level. GetData is called right
                                    // after construction to start its load before NavigatePage
                                    // pushes it.
                                    page = new TaskSheet(layout.DataManager,
                                        new TaskSheetData { Level = TaskLevel.Category, BottomButtonText = "Add Category" });
                                    ((TaskSheet)page).GetData();
                                    break;

                                case "Chunks":
                                    page = new Chunks(layout.DataManager);
                                    break;

                                case "Mojo":
                                    page = new Mojo(layout.DataManager);
                                    break;

                                case "Rotas":
                                    page = new RotaCalender(layout.DataManager);
                                    break;

                                case "Dashboard":
                                    page = new DashboardPage(layout.DataManager);
                                    break;

                                case "Reward Card":
                                    page = new RewardCard(layout.DataManager);
                                    break;

                                case "Logout":
                                    // Logout is handed to the DataManager together with this
                                    // layout. page is set to null so the NavigatePage call after
                                    // the switch pushes nothing.
                                    page = null;
                                    layout.DataManager.Logout(layout);
                                    break;

                                case "Coming Soon":
                                    // Uses the second landing data page, so at least two landing
                                    // data pages must be configured.
                                    LandingPageData dataPage = layout.DataManager.Options.LandingDataPages[1];
                                    
                                    // The landing data page takes Options from the DataManager
                                    // rather than from layout, and its title is fixed to "Coming
                                    // Soon".
                                    page = new LandingDataPage(dataPage, layout.DataManager.Options, "Coming Soon");
                                    break;

                                case "Trainer":
                                    page = new EventTrainerDates(layout.DataManager);
                                    break;


                                case "Career Pathway":
                                    // b_TileClicked blocks repeated taps while the pathway
                                    // procedures are running. It is reset only when the menu
                                    // appears again, so a load that never navigates leaves this
                                    // tile inert until then.
                                    if (!b_TileClicked)
                                    {
                                        b_TileClicked = true;
                                        layout.DataManager.b_ShowProgressPathwayStatus = false;
                                        // Get_Pathway is called with Id 0 and the user's MultiId.
                                        // The callback gets the pathways returned for that user
                                        // and picks which screen to open.
                                        layout.DataManager.DataAccess.CallProcedure(
                                            layout.DataManager.SessionId,
                                            "Get_Pathway",
                                            new List<Param>()
                                            {
                                                new Param("Id", 0),
                                                new Param("MultiId", layout.DataManager.MultiUser.MultiId)
                                            },
                                            ar =>
                                            {
                                                var l_Pathway =
                                                    layout.DataManager.DataAccess.GetList<GetPathwayResult>(ar,
                                                        true, null);

                                                // With config key 509 set to "1" and exactly one
                                                // pathway, that pathway is opened directly. Setting
                                                // "2" searches all pathways for one the user belongs
                                                // to. Otherwise, the pathway menu is shown.
                                                if (l_Pathway.Count == 1)
                                                {
                                                    if (layout.DataManager.MultiUser.GenericConfigMultiLevel.Count(
                                                        c => c.Generic_Configuration_Key_Id == 509 && c.Value == "1") >
                                                        0)
                                                    {
                                                        layout.GetPathwayData(layout, l_Pathway[0]);
                                                        return;
                                                    }
                                                }
                                                // Count looks at every matching config entry, so
                                                // several config levels can match. With two pathways
                                                // and only key 509 set to "1", neither branch fires
                                                // and PathwayMenu opens.
                                                if (layout.DataManager.MultiUser.GenericConfigMultiLevel.Count(
                                                    c => c.Generic_Configuration_Key_Id == 509 && c.Value == "2") > 0)
                                                {
                                                    layout.GetAllGroupData(layout, l_Pathway);
                                                    return;
                                                }


                                                // This callback comes from the server call, so the
                                                // push goes through NavigatePage, which queues it to
                                                // the main thread.
                                                page = new PathwayMenu(layout.DataManager);
                                                layout.NavigatePage(page);
                                            });
                                    }
                                    // This returns instead of breaking, because navigation happens
                                    // later inside the server callbacks. Falling through would
                                    // call NavigatePage with the null page.
                                    return;

                                case "Landara Coming Soon":
                                    // _options is read directly. It holds the same value as the
                                    // Options property used by the other tiles.
                                    page = new LandaraComingSoon(layout.DataManager, layout._options);
                                    break;

                                case "Miles":
                                    page = new PointsHub(layout.DataManager, layout._options);
                                    break;
                            }
                            layout.NavigatePage(page);
                        }
                    }),
                };

            return r_list;
        }

        /// <summary>
        /// Pathway supplies only its Id to every procedure call. Folder, icon, item and category
        /// results are stored on DataManager lists, while the group list stays local to the
        /// callbacks.
        /// </summary>
        public void GetPathwayData(BaseMenuData layout, GetPathwayResult Pathway)
        {
            // The calls are chained: groups, then folders, then icons, then items, then
            // categories. Each step reads lists stored by the earlier ones on DataManager. Every
            // stage swallows its exceptions, so a failure anywhere leaves the user with no page
            // and no message.
            DataManager.DataAccess.CallProcedure(DataManager.SessionId, "Get_Pathway_Group",
                new List<Param> { new Param("Pathway_Id", Pathway.Id), new Param("MultiUserId", DataManager.MultiUser.MultiUserId) },
                res =>
                {
                    try
                    {
                        // The group list is captured by the nested callbacks. Unlike folders and
                        // icons, it is not stored on DataManager.
                        var l_PathwayGroups = DataManager.DataAccess.GetList<PathwayGroup>(res, true, null);

                        DataManager.DataAccess.CallProcedure(DataManager.SessionId, "Get_Pathway_Folder",
                            new List<Param> { new Param("Pathway_Id", Pathway.Id) },
                            res2 =>
                            {
                                try
                                {
                                    DataManager.l_PathwayFolders = DataManager.DataAccess.GetList<PathwayFolder>(
                                        res2, true, null);

                                    DataManager.DataAccess.CallProcedure(DataManager.SessionId, "Get_Pathway_Icon", new List<Param> { new Param("Pathway_Id", Pathway.Id) }, res3 =>
                                    {
                                        try
                                        {
                                            DataManager.l_PathwayIcons =
                                                DataManager.DataAccess.GetList<PathwayIcon>(res3, true, null);

                                            // The branch choice runs on the main thread. Each
                                            // later server step queues its own UI work back to the
                                            // main thread.
                                            Device.BeginInvokeOnMainThread(() =>
                                            {
                                                // Declared outside the callbacks so that both the
                                                // single-group and multi-group paths can fill it
                                                // once items arrive, then pass it to the pages.
                                                List<string> l_ActionTypes = new List<string>();
                                                // A single group takes the direct path: folder,
                                                // categories or carousel. Several groups go to the
                                                // generic folder view below. The return after this
                                                // branch keeps the two paths from both running.
                                                if (l_PathwayGroups.Count == 1)
                                                {
                                                    // Items are requested only after groups, folders and
                                                    // icons have arrived, so the single-group logic can
                                                    // use all of them.
                                                    DataManager.DataAccess.CallProcedure(DataManager.SessionId,
                                                        "Get_Pathway_Item",
                                                        new List<Param>
                                                        {
                                                            new Param("Pathway_Id", Pathway.Id)
                                                        },
                                                        res4 =>
                                                        {
                                                            try
                                                            {
                                                                // The old items are cleared before the reference is
                                                                // replaced, so any other holder of the previous list
                                                                // also sees it emptied.
                                                                DataManager.l_PathwayItems.Clear();
                                                                DataManager.l_PathwayItems =
                                                                    DataManager.DataAccess.GetList<PathwayItem>(res4, true, null);

                                                                foreach (PathwayItem pathwayItem in DataManager.l_PathwayItems)
                                                                {
                                                                    // AlternativeAction defaults to the server action,
                                                                    // and a few server action names are mapped to the
                                                                    // names the pathway screens group by. Action itself
                                                                    // stays unchanged, and the action-type list below is
                                                                    // built from it.
                                                                    pathwayItem.AlternativeAction = pathwayItem.Action;
                                                                    // For example, an item with Action "Label" keeps
                                                                    // Action "Label" and gets AlternativeAction "Read
                                                                    // Only". An unlisted action such as "Event" has the
                                                                    // same text in both.
                                                                    switch (pathwayItem.Action)
                                                                    {
                                                                        case "Custom Elearning":
                                                                            pathwayItem.AlternativeAction = "Elearning";
                                                                            break;
                                                                        case "AuthorisationGroups":
                                                                            pathwayItem.AlternativeAction = "Authorisations";
                                                                            break;
                                                                        case "Resource Non Mandatory":
                                                                            pathwayItem.AlternativeAction = "Resource";
                                                                            break;
                                                                        case "Label":
                                                                            pathwayItem.AlternativeAction = "Read Only";
                                                                            break;
                                                                        case "NavigateNewWindowWithSSO":
                                                                            pathwayItem.AlternativeAction = "External Links";
                                                                            break;
                                                                    }
                                                                }

                                                                // One entry per distinct Action value, in first-seen
                                                                // order. This count is what the completion timer
                                                                // later waits for.
                                                                l_ActionTypes =
                                                                    DataManager.l_PathwayItems.GroupBy(g => g.Action)
                                                                        .Select(s => s.First().Action).ToList();

                                                                // Categories are fetched after items, because the
                                                                // single-folder branch below matches item category
                                                                // ids against them.
                                                                DataManager.DataAccess.CallProcedure(
                                                                    DataManager.SessionId, "Get_Pathway_Category",
                                                                    new List<Param>
                                                                    {
                                                                        new Param("Pathway_Id", Pathway.Id)
                                                                    },
                                                                    res5 =>
                                                                    {
                                                                        try
                                                                        {
                                                                            DataManager.l_PathwayCategories =
                                                                                DataManager.DataAccess.GetList<PathwayCategory>(res5, true, null);

                                                                            // Queued to the main thread because every outcome
                                                                            // below either pushes a page or starts a timer.
                                                                            Device.BeginInvokeOnMainThread(() =>
                                                                            {
                                                                                // With a single group that has exactly one folder,
                                                                                // that folder is opened directly. Any other folder
                                                                                // count for the group falls through to the generic
                                                                                // folder browser.
                                                                                if (DataManager.l_PathwayFolders.Count(
                                                                                    c => c.Pathway_Group_Id == l_PathwayGroups[0].Pathway_Group_Id) == 1)
                                                                                {
                                                                                    // First cannot fail here, because the check above
                                                                                    // found exactly one folder for this group.
                                                                                    PathwayFolder pf =
                                                                                        DataManager.l_PathwayFolders
                                                                                            .First(c => c.Pathway_Group_Id == l_PathwayGroups[0].Pathway_Group_Id);
                                                                                    // Category items are the ones sitting directly under
                                                                                    // the group, where Parent_Id equals the group id,
                                                                                    // and that carry a category. Their presence decides
                                                                                    // between the category menu and the carousel.
                                                                                    var l_pCategories =
                                                                                        DataManager.l_PathwayItems.Where(
                                                                                            w =>
                                                                                                w.Pathway_Group_Id == l_PathwayGroups[0].Pathway_Group_Id &&
                                                                                                w.Parent_Id == l_PathwayGroups[0].Pathway_Group_Id &&
                                                                                                w.Category_Id != null)
                                                                                            .ToList();

                                                                                    if (l_pCategories.Count > 0)
                                                                                    {
                                                                                        // Distinct category ids are used to filter the full
                                                                                        // category list, so each category appears once in
                                                                                        // the menu.
                                                                                        var l_PCIds =
                                                                                            l_pCategories
                                                                                            .GroupBy(g => g.Category_Id)
                                                                                            .Select(s => s.First().Category_Id.Value)
                                                                                                .ToList();
                                                                                        // With category items carrying ids 4, 4 and 7,
                                                                                        // l_PCIds is [4, 7]. Only categories with Id 4 or 7
                                                                                        // are passed on, each once, in the order of
                                                                                        // DataManager.l_PathwayCategories.
                                                                                        var l_PathwayCategories = DataManager
                                                                                            .l_PathwayCategories
                                                                                            .Where(w => l_PCIds.Contains(w.Id)).ToList();

                                                                                        var page =
                                                                                            new PathwayCategoryMenu(DataManager,
                                                                                                l_PathwayCategories,
                                                                                                pf,
                                                                                                l_PathwayGroups[0]);

                                                                                        // The category menu is wrapped in a new Menu with
                                                                                        // the same DataManager and pushed straight onto the
                                                                                        // main page's navigation. It does not go through
                                                                                        // NavigatePage, so no earlier pages are popped.
                                                                                        Application.Current.MainPage.Navigation
                                                                                            .PushAsync(
                                                                                                new Bravatec.Xamarin.Forms.Menu.Menu(page,
                                                                                                    DataManager));
                                                                                    }
                                                                                    else
                                                                                    {
                                                                                        // Both are locals captured by the callbacks and the
                                                                                        // timer. Each pathway load therefore has its own
                                                                                        // counter and fetch flag.
                                                                                        int i_TypesCalled = 0;
                                                                                        bool b_GettingProds = false;

                                                                                        // The loop runs over Action values, not
                                                                                        // AlternativeAction. Raw names such as "Custom
                                                                                        // Elearning" and "AuthorisationGroups" therefore
                                                                                        // reach their own cases.
                                                                                        foreach (string action in l_ActionTypes)
                                                                                        {
                                                                                            switch (action)
                                                                                            {
                                                                                                case "Resource":
                                                                                                case "Resource Category":
                                                                                                    // If both Resource and Resource Category appear, the
                                                                                                    // viewed list is fetched twice. Each callback
                                                                                                    // increments once, matching the two entries in
                                                                                                    // l_ActionTypes.
                                                                                                    DataManager.DataAccess.CallProcedure(DataManager.SessionId,
                                                                                                        "GetMultiUserResourcesViewed",
                                                                                                        new List<Param>
                                                                                                        {
                                                                                                            new Param("MultiUserId",
                                                                                                                DataManager.MultiUser.MultiUserId)
                                                                                                        },
                                                                                                        result1 =>
                                                                                                        {
                                                                                                            DataManager.l_ResourceIdsViewed =
                                                                                                                DataManager.DataAccess.GetList<
                                                                                                                    GetMultiUserResourcesViewedResult
                                                                                                                    >(result1, true, null);
                                                                                                            i_TypesCalled++;
                                                                                                        }
                                                                                                    );
                                                                                                    break;

                                                                                                case "Elearning":
                                                                                                case "Custom Elearning":
                                                                                                    // Valid products are fetched only once per pathway
                                                                                                    // load. The b_GettingProds flag keeps a second
                                                                                                    // Elearning-type action in the same loop, such as
                                                                                                    // both "Elearning" and "Custom Elearning", from
                                                                                                    // starting a duplicate fetch. A list that is already
                                                                                                    // filled is reused as it is.
                                                                                                    if (DataManager.l_PathwayValidProducts == null ||
                                                                                                        (DataManager.l_PathwayValidProducts.Count == 0 && !b_GettingProds))
                                                                                                    {
                                                                                                        // A null list is created before the call, so the
                                                                                                        // callbacks can add to it. A second Elearning-type
                                                                                                        // action in the same loop then sees a non-null but
                                                                                                        // still empty list.
                                                                                                        if (DataManager.l_PathwayValidProducts == null) { DataManager.l_PathwayValidProducts = new List<ValidProduct>(); }
                                                                                                        b_GettingProds = true;
                                                                                                        DataManager.DataAccess.CallProcedure(DataManager.SessionId,
                                                                                                            "GetMultiUserValidProducts",
                                                                                                            new List<Param>
                                                                                                            {
                                                                                                                new Param("MultiUserId",
                                                                                                                    DataManager.MultiUser.MultiUserId),
                                                                                                                new Param("TreatPreviousGenerationPassesAsCurrentGenerationPasses", true),
                                                                                                            },
                                                                                                            result2 =>
                                                                                                            {
                                                                                                                var l_productList = DataManager.DataAccess.GetList<MultiUsersValidUsers_Employees_View>(result2, true, null);
                                                                                                                foreach (MultiUsersValidUsers_Employees_View vp in l_productList)
                                                                                                                {
                                                                                                                    // Products are de-duplicated by ProductId so that
                                                                                                                    // repeated loads do not add the same product twice.
                                                                                                                    if (DataManager.l_PathwayValidProducts.Count(c => c.ProductId == vp.ProductId) == 0)
                                                                                                                    {
                                                                                                                        // PercentageComplete is rounded to a whole number,
                                                                                                                        // then turned into text and parsed back as an int.
                                                                                                                        // Math.Round rounds half to even by default, so 66.5
                                                                                                                        // gives 66, 67.5 gives 68 and 66.6 gives 67.
                                                                                                                        DataManager.l_PathwayValidProducts.Add(new ValidProduct()
                                                                                                                        {
                                                                                                                            ProductId = vp.ProductId,
                                                                                                                            CustomCourseId = 0,
                                                                                                                            CurrentStatus = vp.CurrentStatus,
                                                                                                                            PercentageComplete =
                                                                                                                                int.Parse(Math.Round(vp.PercentageComplete, 0).ToString())
                                                                                                                        });
                                                                                                                    }
                                                                                                                }

                                                                                                                // Custom courses are requested only inside the
                                                                                                                // product callback, after the products have been
                                                                                                                // merged. They are therefore appended after the
                                                                                                                // products.
                                                                                                                DataManager.DataAccess.CallProcedure(DataManager.SessionId,
                                                                                                                    "GetMultiUsersValidCustomCourses",
                                                                                                                    new List<Param>
                                                                                                                    {
                                                                                                                        new Param("MultiUserId",
                                                                                                                            DataManager.MultiUser.MultiUserId)
                                                                                                                    },
                                                                                                                    result3 =>
                                                                                                                    {
                                                                                                                        // The flag is cleared only after the second
                                                                                                                        // procedure returns, so the whole product plus
                                                                                                                        // custom-course fetch counts as one in-flight
                                                                                                                        // operation.
                                                                                                                        b_GettingProds = false;
                                                                                                                        var l_productList2 =
                                                                                                                            DataManager.DataAccess
                                                                                                                                .GetList<MultiUsersValidCustomCourses_View>(result3, true, null);
                                                                                                                        foreach (MultiUsersValidCustomCourses_View vp in l_productList2)
                                                                                                                        {
                                                                                                                            // Custom courses are keyed by CustomCourseId with
                                                                                                                            // ProductId 0, so they never clash with catalogue
                                                                                                                            // products, which are stored with CustomCourseId 0.
                                                                                                                            if (DataManager.l_PathwayValidProducts
                                                                                                                                    .Count(c => c.CustomCourseId == vp.CustomCoursesId) == 0)
                                                                                                                            {
                                                                                                                                // A null PercentageComplete counts as 0 before
                                                                                                                                // rounding, so such a course is stored at 0 percent.
                                                                                                                                DataManager.l_PathwayValidProducts
                                                                                                                                    .Add(new ValidProduct()
                                                                                                                                    {
                                                                                                                                        ProductId = 0,
                                                                                                                                        CustomCourseId = vp.CustomCoursesId,
                                                                                                                                        CurrentStatus = vp.CurrentStatus,
                                                                                                                                        PercentageComplete =
                                                                                                                                            int.Parse(Math.Round(vp.PercentageComplete ?? 0, 0)
                                                                                                                                                    .ToString())
                                                                                                                                    });
                                                                                                                            }
                                                                                                                        }
                                                                                                                        // Incremented once for the combined product and
                                                                                                                        // custom-course fetch, not once per procedure.
                                                                                                                        i_TypesCalled++;
                                                                                                                    });
                                                                                                            });
                                                                                                    }
                                                                                                    else
                                                                                                    {
                                                                                                        // With both Elearning and Custom Elearning present,
                                                                                                        // the first starts the fetch and the second lands
                                                                                                        // here, counting at once. The timer still waits for
                                                                                                        // the first one's custom-course callback.
                                                                                                        i_TypesCalled++;
                                                                                                    }
                                                                                                    break;

                                                                                                case "Event":
                                                                                                    // GetEventConfig and GetMultiUserEventsPassed run in
                                                                                                    // sequence. Each result replaces the matching
                                                                                                    // DataManager list.
                                                                                                    DataManager.DataAccess.CallProcedure(DataManager.SessionId,
                                                                                                        "GetEventConfig",
                                                                                                        new List<Param>
                                                                                                        {
                                                                                                            new Param("MultiUserId",
                                                                                                                DataManager.MultiUser.MultiUserId)
                                                                                                        },
                                                                                                        result4 =>
                                                                                                        {
                                                                                                            DataManager.l_CurrentEventConfig =
                                                                                                                DataManager.DataAccess.GetList<EventConfig>(result4, true, null);

                                                                                                            DataManager.DataAccess.CallProcedure(DataManager.SessionId,
                                                                                                                "GetMultiUserEventsPassed",
                                                                                                                new List<Param>
                                                                                                                {
                                                                                                                    new Param("MultiUserId",
                                                                                                                        DataManager.MultiUser.MultiUserId)
                                                                                                                },
                                                                                                                result5 =>
                                                                                                                {
                                                                                                                    DataManager.l_EventCourseNamesPassed =
                                                                                                                        DataManager.DataAccess
                                                                                                                            .GetList<CreateEventCoursesNamesResult>(result5, true, null);
                                                                                                                    // The Event type counts as done only after both the
                                                                                                                    // config and the passed-events calls have returned.
                                                                                                                    i_TypesCalled++;
                                                                                                                });
                                                                                                        });
                                                                                                    break;

                                                                                                case "Authorisations":
                                                                                                    // The returned assignments replace
                                                                                                    // DataManager.l_UserAssigns, and the Authorisations
                                                                                                    // type counts once this single call returns.
                                                                                                    DataManager.DataAccess.CallProcedure(DataManager.SessionId,
                                                                                                        "GetAuthorisationAssignViews",
                                                                                                        new List<Param>
                                                                                                        {
                                                                                                            new Param("MultiUserId",
                                                                                                                DataManager.MultiUser.MultiUserId)
                                                                                                        },
                                                                                                        result6 =>
                                                                                                        {
                                                                                                            DataManager.l_UserAssigns =
                                                                                                                DataManager.DataAccess.
                                                                                                                    GetList<AuthorisationsAssign_View>(result6,
                                                                                                                        true, null);
                                                                                                            i_TypesCalled++;
                                                                                                        }
                                                                                                    );
                                                                                                    break;

                                                                                                // These action types need no preloaded data, but
                                                                                                // they must still increment, because the timer
                                                                                                // compares the count against every distinct action
                                                                                                // type.
                                                                                                case "Appraisals":
                                                                                                    i_TypesCalled++;
                                                                                                    break;

                                                                                                case "AuthorisationGroups":
                                                                                                    i_TypesCalled++;
                                                                                                    break;

                                                                                                default:
                                                                                                    i_TypesCalled++;
                                                                                                    break;
                                                                                            }
                                                                                        }

                                                                                        // Completion is tracked by polling every half
                                                                                        // second. Each action type raises i_TypesCalled once
                                                                                        // when its server calls finish (or at once if it
                                                                                        // needs none). The carousel is pushed only when the
                                                                                        // counter reaches the number of distinct action
                                                                                        // types. If any callback never arrives, or throws
                                                                                        // before incrementing, the timer keeps polling and
                                                                                        // the carousel never opens.
                                                                                        Device.StartTimer(TimeSpan.FromSeconds(0.5),
                                                                                            () =>
                                                                                            {
                                                                                                // With three action types, say Resource, Event and
                                                                                                // Label, Label increments at once and the other two
                                                                                                // increment in their callbacks. The timer returns
                                                                                                // true until the count reaches 3, then pushes the
                                                                                                // page and returns false to stop.
                                                                                                if (i_TypesCalled < l_ActionTypes.Count)
                                                                                                {
                                                                                                    // Returning true keeps the timer running, so the
                                                                                                    // check repeats every half second.
                                                                                                    return true;
                                                                                                }
                                                                                                // Device.StartTimer callbacks run on the UI thread,
                                                                                                // so the push needs no extra queuing. It goes
                                                                                                // straight onto the main page's navigation, without
                                                                                                // popping through NavigatePage.
                                                                                                Page page = new PathwayCarousel(DataManager, pf, l_PathwayGroups[0], -1, false, "");
                                                                                                Application.Current.MainPage.Navigation.PushAsync(page);

                                                                                                return false;
                                                                                            });
                                                                                    }
                                                                                }
                                                                                else
                                                                                {
                                                                                    // Root folders are those with no Parent_Id, taken
                                                                                    // from the whole pathway's folders, not only those
                                                                                    // of the single group.
                                                                                    var l_RootFolders =
                                                                                        DataManager.l_PathwayFolders
                                                                                            .Where(w => !w.Parent_Id.HasValue)
                                                                                            .ToList();

                                                                                    Application.Current.MainPage.Navigation.PushAsync(
                                                                                        new Bravatec.Xamarin.Forms.Menu.Menu(
                                                                                            new PathwayGenericFolder(
                                                                                                DataManager, Pathway, l_RootFolders,
                                                                                                l_PathwayGroups, l_ActionTypes
                                                                                            ), DataManager
                                                                                        )
                                                                                    );
                                                                                    // This activity label differs from the multi-group
                                                                                    // path's, so the two routes into the folder view can
                                                                                    // be told apart.
                                                                                    DataManager.RecordActivity(EventHub.ButtonClickId, "Menu Button - Pathway Folder");
                                                                                }
                                                                            });
                                                                        }
                                                                        catch { }
                                                                    });
                                                            }
                                                            catch { }
                                                        });
                                                    return;
                                                }

                                                // Unlike the single-group path, items here get no
                                                // AlternativeAction mapping and no category fetch.
                                                DataManager.DataAccess.CallProcedure(DataManager.SessionId,
                                                    "Get_Pathway_Item",
                                                    new List<Param>
                                                    {
                                                        new Param("Pathway_Id", Pathway.Id)
                                                    },
                                                    res4 =>
                                                    {
                                                        DataManager.l_PathwayItems.Clear();
                                                        DataManager.l_PathwayItems =
                                                            DataManager.DataAccess.GetList<PathwayItem>(res4, true, null);

                                                        // The same distinct-Action list as on the
                                                        // single-group path. Here it is only passed on to
                                                        // PathwayGenericFolder.
                                                        l_ActionTypes =
                                                            DataManager.l_PathwayItems.GroupBy(g => g.Action)
                                                                .Select(s => s.First().Action).ToList();

                                                        // Computed before the config check, so this
                                                        // unfiltered set is what the final push uses when
                                                        // key 546 is not "1" or the member group has no root
                                                        // folder.
                                                        var l_RootFolders =
                                                            DataManager.l_PathwayFolders
                                                                .Where(w => !w.Parent_Id.HasValue)
                                                                .ToList();

                                                        Device.BeginInvokeOnMainThread(() =>
                                                        {
                                                            // When config key 546 is set to "1", a user must
                                                            // belong to exactly one group. That group's root
                                                            // folder is skipped and its child folders are shown
                                                            // directly. Zero or several memberships produce an
                                                            // allocation error instead of navigation.
                                                            if (DataManager.MultiUser.GenericConfigMultiLevel.Count(
                                                                c => c.Generic_Configuration_Key_Id == 546 && c.Value == "1") > 0)
                                                            {
                                                                if (l_PathwayGroups.Count(c => c.Is_Member) == 1)
                                                                {
                                                                    PathwayGroup pg = l_PathwayGroups.First(c => c.Is_Member);
                                                                    PathwayFolder pf = DataManager.l_PathwayFolders.FirstOrDefault(
                                                                        f => f.Pathway_Group_Id == pg.Pathway_Group_Id && !f.Parent_Id.HasValue);

                                                                    // If the member group has no root folder, this falls
                                                                    // through to the unfiltered folder view below.
                                                                    if (pf != null)
                                                                    {
                                                                        // Example: with groups A (member) and B (not a
                                                                        // member), pg is A. If A's root folder F has child
                                                                        // folders F1 and F2, those children become the
                                                                        // folder list, and only A is passed as a group.
                                                                        l_RootFolders = DataManager.l_PathwayFolders
                                                                            .Where(w => w.Parent_Id == pf.Id)
                                                                            .ToList();

                                                                        Application.Current.MainPage.Navigation.PushAsync(
                                                                            new Bravatec.Xamarin.Forms.Menu.Menu(
                                                                                new PathwayGenericFolder(
                                                                                    DataManager, Pathway, l_RootFolders,
                                                                                    l_PathwayGroups.Where(w => w.Is_Member).ToList(), l_ActionTypes
                                                                                ), DataManager
                                                                            )
                                                                        );
                                                                        return;
                                                                    }
                                                                }
                                                                else
                                                                {
                                                                    Application.Current.MainPage.DisplayAlert("Notice", "Your account hasn't been allocated correctly. Please contact support", "OK");
                                                                    return;
                                                                }
                                                            }

                                                            Application.Current.MainPage.Navigation.PushAsync(
                                                                new Bravatec.Xamarin.Forms.Menu.Menu(
                                                                    new PathwayGenericFolder(
                                                                        DataManager, Pathway, l_RootFolders,
                                                                        l_PathwayGroups, l_ActionTypes
                                                                    ), DataManager
                                                                )
                                                            );
                                                            // Recorded only on the unfiltered path. The filtered
                                                            // push above returns before reaching this line.
                                                            DataManager.RecordActivity(EventHub.ButtonClickId, "Pathway Button - Pathway Group");
                                                        });
                                                    });
                                            });
                                        }
                                        catch { }
                                    });
                                }
                                catch { }
                            });
                    }
                    catch { }
                });
        }

        public void GetAllGroupData(BaseMenuData layout, List<GetPathwayResult> l_Pathway)
        {
            // Pathways are tried in order, one server call at a time. Any pathway whose groups
            // have no membership for the user is removed from the caller's list itself, and the
            // method recurses. Once the list is empty, the user is told no pathway is assigned.
            if (l_Pathway.Count > 0)
            {
                // The empty list is replaced by the server result inside the callback.
                var l_Groups = new List<PathwayGroup>();

                DataManager.DataAccess.CallProcedure(DataManager.SessionId, "Get_Pathway_Group",
                    new List<Param> { new Param("Pathway_Id", l_Pathway[0].Id), new Param("MultiUserId", DataManager.MultiUser.MultiUserId) },
                    res =>
                    {
                        l_Groups = DataManager.DataAccess.GetList<PathwayGroup>(res, true, null);

                        // Example: with pathways P1 (no member groups) and P2 (one member group),
                        // P1 is removed, the method recurses, and GetPathwayData opens P2.
                        if (l_Groups.Count(c => c.Is_Member) > 0)
                        {
                            // GetPathwayData calls Get_Pathway_Group again for the chosen pathway
                            // and does not reuse l_Groups.
                            layout.GetPathwayData(layout, l_Pathway[0]);
                        }
                        else
                        {
                            l_Pathway.RemoveAt(0);
                            GetAllGroupData(layout, l_Pathway);
                        }

                    }

                );
            }
            else
            {
                // The alert is queued because this branch can run inside a server callback during
                // the recursion.
                Device.BeginInvokeOnMainThread(() =>
                {
                    Application.Current.MainPage.DisplayAlert("Notice", "No Pathway has been assigned to you", "OK");
                });
            }

        }

        /// <summary>
        /// Used by the tile handlers and by the Career Pathway callback. The pathway pages pushed
        /// inside GetPathwayData skip it and pop nothing.
        /// </summary>
        public void NavigatePage(Page page)
        {
            Device.BeginInvokeOnMainThread(() =>
            {
                // Tiles that show an alert, open a URL, log out or do nothing leave page null, and
                // nothing is pushed.
                if (page == null)
                {
                    return;
                }

                // When the current stack holds more than one page, every page above the root is
                // popped until the menu instance is reached. This keeps the new page one level
                // deep from the menu rather than stacking features on features. The root entry is
                // skipped, so it is never popped.
                var stack = CurrentPage.Navigation.NavigationStack.ToList();
                // A single-page stack skips the popping and only pushes.
                if (stack.Count > 1)
                {
                    stack.RemoveAt(0);
                    
                    // The loop walks a copy made by ToList, and each PopAsync(false) pops once
                    // without animation. With [Menu, Courses, Stats] and the menu at the root,
                    // both remaining entries are passed and two pops occur. With [Root, Menu,
                    // Courses], the loop meets Menu first and pops nothing.
                    foreach (var stackItem in stack)
                    {
                        if (MenuInstance != null && 
                            stackItem == MenuInstance)
                        {
                            break;
                        }

                        stackItem.Navigation.PopAsync(false);
                    }
                }

                // CurrentPage is read again after the pops were started. The pops are not awaited,
                // and the new page is pushed with animation.
                CurrentPage.Navigation.PushAsync(page, true);
            });

        }

        /// <summary>
        /// True when the session has a multi-user account. The pre-render handler checks
        /// DataManager for null before calling this.
        /// </summary>
        public bool IsMulitUser()
        {
            return DataManager.MultiUser != null;
        }

        /// <summary>
        /// Uses the DataManager carried on the event args for the lookup. It expects MultiUser to
        /// be set, which the pre-render handler checks first.
        /// </summary>
        public void CheckAccountInfo(MenuEventArgs data)
        {
            data.DataManager.DataAccess.CallProcedure(data.DataManager.SessionId,
                "Get_MultiUsers_Notification_Email_Address",
                new List<Param>() {new Param("MultiUserId", data.DataManager.MultiUser.MultiUserId)},
                ar =>
                {
                    try
                    {
                        var l_PersonalDetails = data.DataManager.DataAccess.GetList<Details>(ar, true, null);
                        if (l_PersonalDetails == null)
                        {
                            RenderMenu(data.Menu);
                            return;
                        }
                        // A stored notification email lets the menu render at once. An empty first
                        // row opens the personal-details form, and the menu renders after it
                        // closes.
                        if (l_PersonalDetails.Count > 0 && !string.IsNullOrWhiteSpace(l_PersonalDetails[0].Email))
                        {
                            data.DataManager.MultiUser.NotificationEmail = l_PersonalDetails[0].Email;
                            RenderMenu(data.Menu);
                        }
                        else
                        {
                            // With an empty result list, this index throws, and the catch below
                            // renders the menu instead.
                            RequestAccountInfo(data, l_PersonalDetails[0]);
                        }
                    }
                    catch
                    {
                        // A failed lookup, or an error while reading its result, still ends with
                        // the menu rendered.
                        RenderMenu(data.Menu);
                    }
                });
        }

        /// <summary>
        /// details is the first returned row, handed to the form so it can start from the stored
        /// values.
        /// </summary>
        private void RequestAccountInfo(MenuEventArgs data, Details details)
        {

            Device.BeginInvokeOnMainThread(() =>
            {
                // The personal-details modal is pushed over the menu. Its completion callback
                // renders the menu and returns true.
                data.Menu.Navigation.PushModalAsync(new PersonalDetails((DataManager)data.DataManager, details, () =>
                    {
                        RenderMenu(data.Menu);
                        return true;
                    })
                );

            });


        }

        /// <summary>
        /// Reached from the pre-render handler, from the email lookup and from the details form's
        /// completion callback.
        /// </summary>
        private void RenderMenu(Bravatec.Xamarin.Forms.Menu.Menu menu)
        {
            if (menu == null)
            {
                return;
            }
            // Layout creation is queued on the UI thread, since this is reached from server
            // callbacks.
            Device.BeginInvokeOnMainThread(menu.CreateMenuLayout);
        }

        /// <summary>
        /// A caller can pass its own callback. Without one, GetNotificationStatusCompleted applies
        /// the counts to the tiles.
        /// </summary>
        public void UpdateNotificationBubbles(AsyncCallback callback = null)
        {
            try
            {
                // Notification counts exist only for multi-user accounts; single-user sessions
                // skip the call.
                if (!IsMulitUser())
                {
                    return;
                }
                // The call sends the user and Options.ApplicationId, so the counts are scoped to
                // this application.
                DataManager.DataAccess.CallProcedure(
                    DataManager.SessionId,
                    "Get_MultiUser_Notification_Bubble_Counts",
                    new List<Param>
                    {
                        new Param("MultiUserId", DataManager.MultiUser.MultiUserId),
                        new Param("Application_Id", DataManager.Options.ApplicationId)
                    },
                    callback ?? GetNotificationStatusCompleted);

            }
            catch (Exception ex)
            {
                DataManager.GenericFaultHandling(ex);
            }
        }

        private void GetNotificationStatusCompleted(IAsyncResult result)
        {
            try
            {
                var dataBubbles =
                    DataManager.DataAccess.GetList<NotificationBubble>(result, true, null);

                // An empty or null result leaves the earlier bubbles and the tile counts as they
                // were; nothing is cleared.
                if (dataBubbles == null || dataBubbles.Count == 0)
                {
                    return;
                }

                Device.BeginInvokeOnMainThread(() =>
                {
                    DataManager.MultiUser.NotificationBubbles = dataBubbles;
                    
                    // Without a rendered menu, the bubbles are still stored on the user, but no
                    // tile or badge is updated.
                    if (Bravatec.Xamarin.Forms.Menu.Menu.MostRecentMenu == null)
                    {
                        return;
                    }
                    
                    IDevice.SetNotificationBadgeCount(0);
                    // Example: bubbles described "Messages" and "News Messages" both reach a tile
                    // whose Token is "Messages". String.Contains is case-sensitive, so "messages"
                    // would not match.
                    foreach (var tile in Bravatec.Xamarin.Forms.Menu.Menu.MostRecentMenu.MenuData.Tiles
                        .Where(e => e.DisplayNotifications && e.UpdateNotification != null && e.NotificationView != null))
                    {
                        // Each tile gets the bubbles whose Description contains the tile's token.
                        // This is a substring match, so one bubble can feed several tiles.
                        tile.UpdateNotification(dataBubbles.Where(b => b.Description.Contains(tile.Token)).ToList());
                    }
                });
            }
            catch (Exception ex)
            {
                DataManager.GenericFaultHandling(ex);
            }
        }

        /// <summary>
        /// Builds a fixed-size square grid for the tile's count. The circle image and label are
        /// attached only when a count above zero arrives.
        /// </summary>
        public static View AddGenericNotificationBubble(Options options, MenuTile tile)
        {

            // The grid has one cell, NotificationSize square, anchored to the top and end of
            // whatever holds it.
            var notificationGrid = new Grid()
            {
                ColumnDefinitions = {new ColumnDefinition() { Width = new GridLength((double)options.NotificationSize, GridUnitType.Absolute) } },
                RowDefinitions = { new RowDefinition() { Height = new GridLength((double)options.NotificationSize, GridUnitType.Absolute) } },
                VerticalOptions = LayoutOptions.Start,
                HorizontalOptions = LayoutOptions.End
            };

            //Numbers

            Label cmlbl = new Label
            {
                VerticalTextAlignment = TextAlignment.Center,
                HorizontalTextAlignment = TextAlignment.Center,
                VerticalOptions = LayoutOptions.Center,
                HorizontalOptions = LayoutOptions.Center,
                FontSize = options.NotificationTextSize,
                TextColor = options.NotificationTextColor
            };


            // Fill and border use the notification background colour with zero border thickness,
            // so the circle shows as a plain filled dot.
            var cm = new CircleImage
            {
                BackgroundColor = Color.Transparent,
                WidthRequest = options.NotificationSize,
                HeightRequest = options.NotificationSize,
                Aspect = Aspect.AspectFill,
                BorderColor = options.NotificationBackgroundColor,
                FillColor = options.NotificationBackgroundColor,
                BorderThickness = 0,
                HorizontalOptions = LayoutOptions.Center
            };


            var notificationCountButton = new Button
            {
                HeightRequest = options.NotificationSize,
                WidthRequest = options.NotificationSize,
                TextColor = options.NotificationTextColor,
                BackgroundColor = options.NotificationBackgroundColor,
                FontSize = options.NotificationTextSize,
                BorderRadius = options.NotificationBorderRadius,
                Opacity = options.NotificationOpacity
            };


            tile.DisplayNotifications = true;
            tile.NotificationView = notificationGrid;
            // This callback is what UpdateNotificationBubbles calls through each tile. Tiles are
            // picked up only while DisplayNotifications is set and this callback and
            // NotificationView are non-null.
            tile.UpdateNotification = bubbles =>
            {
                // The count is summed on whatever thread calls the callback. Only the view changes
                // are queued to the main thread.
                int notificationCount = TotalNotifications(bubbles);
                Device.BeginInvokeOnMainThread(() =>
                {
                    // A count of zero removes the circle and label. A non-zero count adds them
                    // again at cell 0,0 on every update.
                    if (notificationCount == 0)
                    {
                        notificationGrid.Children.Remove(cm);
                        notificationGrid.Children.Remove(cmlbl);
                        return;
                    }
                    // The app badge is raised by one for each tile with a non-zero count, and only
                    // for a saved account with a readable badge value. A refresh resets the badge
                    // to 0 before updating the tiles, so the badge ends up counting tiles, not
                    // notifications.
                    if (IDevice.GetNotificationBadgeCount().HasValue && Login.HasAccountSaved())
                    {
                        // Example: with the badge reset to 0 and three tiles at counts 2, 0 and 5,
                        // the two non-zero tiles each add one and the badge ends at 2.
                        IDevice.SetNotificationBadgeCount(IDevice.GetNotificationBadgeCount() + 1);
                    }

                    // Counts of 100 or more use a font one point smaller, and the label reads
                    // "99+".
                    notificationCountButton.FontSize = notificationCount < 100 ? options.NotificationTextSize : options.NotificationTextSize - 1;
                    notificationGrid.Children.Add(cm, 0, 0);
                    notificationGrid.Children.Add(cmlbl, 0, 0);
                    // A count of 42 shows "42" and 150 shows "99+". The smaller font is set on
                    // notificationCountButton, while cmlbl keeps NotificationTextSize.
                    cmlbl.Text = notificationCount < 100 ? notificationCount.ToString() : "99+";

                });
            };

            // The returned grid stays empty until the first non-zero update adds the circle and
            // label.
            return tile.NotificationView;
        }

        /// <summary>
        /// Sums only the positive Counted values. A null or empty list gives 0.
        /// </summary>
        public static int TotalNotifications(List<NotificationBubble> bubbles)
        {
            if (bubbles == null || bubbles.Count == 0)
            {
                return 0;
            }
            int total = 0;
            foreach (NotificationBubble bubble in bubbles)
            {
                // Zero and negative counts are ignored, so a negative entry cannot reduce the
                // total.
                if (bubble.Counted > 0)
                {
                    // Example: counts 3, -2 and 0 total 3, because only the 3 passes the check.
                    total += bubble.Counted;
                }
            }
            return total;
        }

        public static void HandleResume(DateTime lastActive, Action launch)
        {
            // After more than 55 minutes away, the app relaunches instead of resuming; a gap of
            // exactly 55 minutes still resumes. Navigation and refresh are skipped entirely in
            // that case.
            if ((DateTime.Now - lastActive).TotalMinutes > 55)
            {
                // launch runs on the calling thread, not queued to the main thread.
                launch();
                return;
            }
            // Resume work runs on the UI thread, and any exception is swallowed, so a failure
            // while refreshing the menu or handling push-notification info never surfaces to the
            // user.
            Device.BeginInvokeOnMainThread(() =>
            {
                try
                {
                    var menu = Bravatec.Xamarin.Forms.Menu.Menu.Instance;
                    if (menu == null)
                    {
                        return;
                    }
                    
                    // HandleAppearing runs before the push-notification step. A null menu skips
                    // both.
                    menu.HandleAppearing();
                    
                    // Read again here rather than captured earlier, so the resume handler works
                    // with whichever data manager the shared menu holds at the moment the callback
                    // runs.
                    var dataManager = (DataManager) Bravatec.Xamarin.Forms.Menu.Menu.DataManager;
                    if (dataManager == null)
                    {
                        return;
                    }
                    
                    dataManager.HandlePushNotificationSuppliedInfo();
                }
                catch
                {
                }
            });
        }

        #endregion
    }
}
