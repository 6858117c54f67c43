/*
 * Extends the shared forms data manager with app-wide state for the shell: many lists that screens
 * fill and read, a lazily created network manager, flags derived from the signed-in user's ids,
 * and helpers that open pages. Code that shows alerts or changes navigation mostly goes through
 * Application.Current.MainPage and is usually marshalled onto the main thread with
 * Device.BeginInvokeOnMainThread. Logout and HandlePushNotificationSuppliedInfo share four
 * settings keys. Push handling reads them, acts on the first one that parses as an integer, blanks
 * that key and pushes a page, while logout blanks all four. Server calls go through DataAccess
 * with completion callbacks. Some of those callbacks send their failures to GenericFaultHandling,
 * which shows an alert and, for an expired session, signs the user out.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using Bravatec.Xamarin.Forms;
using Bravatec.Xamarin.Shell.Menu;
using Xamarin.Forms;
using Page = Xamarin.Forms.Page;

namespace Bravatec.Xamarin.Shell
{
    /// <summary>
    /// Every list field below starts empty rather than null, so callers can enumerate or add to any
    /// of them before the matching data has been loaded.
    /// </summary>
    public class DataManager : Forms.DataManager
    {
        public bool b_Pushed;
        public List<Bravatec.Xamarin.Forms.Resources> l_VideoItems;
        public List<Bravatec.Xamarin.Forms.Playlist> l_Playlists;
        public NavigationPage NavCtr;
        internal bool b_RefreshAppraisalAssignList;
        internal bool b_AuthResourcesCalled;
        bool portraitView;
        bool landscapeView;
        public bool b_ShowIncidents;
        public bool b_ShowProgressPathwayStatus;

        private int _isBusy;

        internal StaffDiscountCard rc_RewardCard;

        private NetworkManager _networkManager;
        public bool b_NetworkChanging;
        public GetPathwayResult p_CurrentPathway;
        
        //Page IsPortrait if its width is smaller than its height
        private static bool IsPortrait(Page p)
        {
           
            // The comparison is strict, so a square page counts as landscape. For example, 400
            // wide by 800 high gives true, and 800 by 800 gives false; before layout Xamarin.Forms
            // reports both sizes as -1, which also gives false.
            if (p.Width < p.Height)
            {
                
                return true;

            }
            
            return false;
        }
        
        public int? CurrentCourseId { get; set; }
        public NetworkManager NetworkManager
        {
            // Builds the default manager on the first get and reuses it afterwards. Assigning null
            // through the setter makes the next get build a fresh default manager.
            get { return _networkManager ?? (_networkManager = GenerateDefaultNetworkManager()); }
            set { _networkManager = value; }
        }
        public bool HidePersonalProfile {
            get {
                var hide = false;

                // Stays false when no multi-user is signed in; otherwise it is true for exactly
                // one MultiId value.
                if (MultiUser != null && MultiUser.MultiId == 88555) {
                    //1ST GROUP
                    hide = true;
                }
                return hide;
            }
        }

        internal bool BrainsOrCoffeeUser {
            get {
               
                var cafeBrains = false;

                if (MultiUser != null)
                {
                    // True when the signed-in multi-user's MultiId equals either of the two listed
                    // values; false when there is no multi-user.
                    if (MultiUser.MultiId == 14088 || MultiUser.MultiId == 14683 )
                    {//1ST GROUP

                       cafeBrains = true;
                    }
                }
                return cafeBrains;
            }
        }

        internal bool SpiritUser {
            get
            {
                var spiritUser = false;

                if (MultiUser != null)
                {
                    // Two of the values are compared with MultiId and three with MultiUserId; a
                    // match on any one of the five makes the flag true.
                    if (MultiUser.MultiId == 18870 || MultiUser.MultiUserId == 191137 || MultiUser.MultiUserId == 191127 || MultiUser.MultiUserId == 18466 || MultiUser.MultiId == 37490)
                    {//1ST GROUP

                        spiritUser = true;
                    }
                }
                return spiritUser;
            }
        }
        
        public List<Generic_Configuration_Keys> l_GenericConfigKeys = new List<Generic_Configuration_Keys>();
        public List<Generic_Configuration_Tables> l_GenericConfigTables = new List<Generic_Configuration_Tables>();
        public List<Generic_Configuration> l_GenericConfig = new List<Generic_Configuration>();
        public List<MIRIVOGenericConfig> l_MirivoGenericConfig = new List<MIRIVOGenericConfig>();
        public List<ResourceCategories> l_ResourceCategories = new List<ResourceCategories>();
        public List<TrainingRecordDocument> TrainingRecordDocuments = new List<TrainingRecordDocument>();
        public List<Resources> l_Resources = new List<Resources>();
        public List<Resources> l_ResourcesAssigned = new List<Resources>();
        public List<int> l_LoadedResourceCategories = new List<int>();
        public List<ProductsUsed> l_ProductsUsed = new List<ProductsUsed>();
        public List<ValidProduct> l_ValidProducts = new List<ValidProduct>(); 
        public List<ValidProduct> l_PathwayValidProducts = new List<ValidProduct>();
        public List<MIRIVOMobileSiteHierarchyStatsQueryResult> l_SiteStats = new List<MIRIVOMobileSiteHierarchyStatsQueryResult>();
        public List<Site_View> l_IncidentSites = new List<Site_View>();
        public List<Generic_Configuration> l_MultiAuthResourceConfig = new List<Generic_Configuration>();
        internal List<AuthorisationsAssign_View> l_DescendantAssigns = new List<AuthorisationsAssign_View>();
        public List<AuthorisationsAssign_View> l_UserAssigns = new List<AuthorisationsAssign_View>();
        internal List<AppraisalAssignView> l_UserAppraisalAssigns = new List<AppraisalAssignView>();
        public List<AuthorisationGroups> l_MultiAuthGroups = new List<AuthorisationGroups>();
        public List<Authorisations> l_MultiAuths = new List<Authorisations>();
        public List<GetMultiUserResourcesViewedResult> l_ResourceIdsViewed = new List<GetMultiUserResourcesViewedResult>();
        public List<CreateEventCoursesNamesResult> l_EventCourseNamesPassed = new List<CreateEventCoursesNamesResult>();
        /// <summary>
        /// Created with an initial count of one, so at most one caller can hold it at a time.
        /// </summary>
        readonly SemaphoreSlim gate = new SemaphoreSlim(1);

        internal List<Site_View> l_Sites = new List<Site_View>();
        internal List<int> l_MuIds360Form = new List<int>();
        internal List<SurveyList> l_CurrentSurveys = new List<SurveyList>();
        internal List<GenericNotes> ResourceCategoryDescriptions = new List<GenericNotes>();
        public List<PathwayItem> l_PathwayItems = new List<PathwayItem>();
        public List<PathwayGroup> l_PathwayGroups = new List<PathwayGroup>();
        public List<PathwayIcon> l_PathwayIcons = new List<PathwayIcon>();
        public List<PathwayFolder> l_PathwayFolders = new List<PathwayFolder>();
        public List<PathwayCategory> l_PathwayCategories = new List<PathwayCategory>();
        public List<EventConfig> l_CurrentEventConfig = new List<EventConfig>();
        public List<GenericLink> l_CompletePathwayGroups = new List<GenericLink>();
        public List<Resources> l_ResourcesFromCategory = new List<Resources>();

        /// <summary>
        /// All arguments go straight to the base constructor. A null dataAccess is allowed, because
        /// PlayVideo creates a DataAccess if none is set.
        /// </summary>
        public DataManager(String sessionId, Options options, Bravatec.Xamarin.Forms.MultiUserExtended multiUser,
            Bravatec.Xamarin.Forms.Single singleUser, DataAccess dataAccess = null) : base(sessionId, options, multiUser, singleUser, dataAccess)
        {

        }

        private NetworkManager GenerateDefaultNetworkManager()
        {
            var nm = new NetworkManager();
            // The lambda captures nm, so each status change is handed back to the same manager
            // that raised it. Events with null args or a null NewStatus are ignored.
            nm.NetworkStatusChange += (sender, e)
                => {
                    if ((e == null) || (e.NewStatus == null))
                        return;
                    nm.HandleNetworkChange(e.NewStatus);
                };

            return nm;
        }

        public Options Options
        {
            get
            {
                // Casts the base class's stored options, so an options object of a different type
                // throws InvalidCastException here instead of returning null.
                return (Options)this._options;
            }

            set { this._options = value; }
        }
        
        public void Logout(MenuData data)
        {
            
            // The whole sequence runs on the main thread because it awaits a UI alert first.
            // Choosing Cancel returns before anything is recorded or cleared.
            Device.BeginInvokeOnMainThread(async () =>
            {
                var t_Response = await Application.Current.MainPage.DisplayAlert("Log out", "Are you sure?", "Yes", "Cancel");

                if (!t_Response)
                    return;
                
                this.RecordActivity(11, "Log Out Button Clicked"); 

                // Resolves which account's stored password to blank. The single user's name
                // overrides the multi-user's name when both exist, and the empty string is used
                // when neither exists.
                string t_Username;
                if(this.MultiUser == null)
                    t_Username = "";
                else
                    t_Username = this.MultiUser.UserName;

                if (this.SingleUser != null)
                    t_Username = this.SingleUser.UserName;

                //blank responsible user password
                DependencyService.Get<ISettingsManager>().SavePassword(t_Username, "");
                
                //clear any push notifications to launch
                DependencyService.Get<ISettingsManager>().Save("BravatecMobileConsolePushMessageIdToLaunch", "");
                // These are the same keys HandlePushNotificationSuppliedInfo reads, so blanking
                // them stops a pending push target from opening after the next sign-in.
                DependencyService.Get<ISettingsManager>().Save("BravatecMobileConsolePushNewsIdToLaunch", "");
                DependencyService.Get<ISettingsManager>().Save("BravatecMobileConsolePushUserUploadIdSubmitted", "");
                DependencyService.Get<ISettingsManager>().Save("BravatecMobileConsolePushUserUploadIdApproved", "");
                
                // Stored state is cleared either way, but navigation back to sign-in happens only
                // when the menu data supplies a "login" action.
                if (data.Actions == null || !data.Actions.ContainsKey("login"))
                    return;

                data.Actions["login"].Invoke();
            });
        }
        
        /// <summary>
        /// Handles only one target per call, checked in this order: message, news, submitted
        /// upload, approved upload. The keys it skips stay stored for a later call. A blanked key
        /// fails TryParse and is passed over. For example, if the message key is "" and the news
        /// key is "42", it pops to root, blanks the news key and pushes NewsPage with 42. Being
        /// async void, its exceptions cannot be awaited or caught by the caller.
        /// </summary>
        public async void HandlePushNotificationSuppliedInfo()
        {
            var s_MessageIdToLaunch = DependencyService.Get<ISettingsManager>().Load("BravatecMobileConsolePushMessageIdToLaunch");
            var s_NewsIdToLaunch = DependencyService.Get<ISettingsManager>().Load("BravatecMobileConsolePushNewsIdToLaunch");
            var s_UserUploadIdSubmittedToLaunch = DependencyService.Get<ISettingsManager>().Load("BravatecMobileConsolePushUserUploadIdSubmitted");
            var s_UserUploadIdApprovedToLaunch = DependencyService.Get<ISettingsManager>().Load("BravatecMobileConsolePushUserUploadIdApproved");
            var t_Navigation = Application.Current.MainPage.Navigation;

            //if we are supplied with a messageid then launch right to the messages screen
            //        such as /messages?id=111
            int i_MessageIdToLaunch;
            // TryParse returns false for null, empty or non-numeric text, which is how an absent
            // or cleared target is detected.
            if (Int32.TryParse(s_MessageIdToLaunch, out i_MessageIdToLaunch))
            {
                if (t_Navigation.NavigationStack.Count > 0)
                {
                    // Popping to root first makes the target page sit directly above the root page
                    // rather than on top of whatever screen was open.
                    await t_Navigation.PopToRootAsync();
                }

                //blank the value so we dont pop this page back out whenever we return
                //this will only populate when launching the app via a push notification link
                DependencyService.Get<ISettingsManager>().Save("BravatecMobileConsolePushMessageIdToLaunch", "");

                // After the pop, any MessagesPage still in the stack (for example as the root)
                // reloads its messages before a new MessagesPage is pushed on top.
                if (
                    Application.Current.MainPage.Navigation.NavigationStack.FirstOrDefault(
                        m => m is MessagesPage) != null)
                {
                    ((MessagesPage)
                        Application.Current.MainPage.Navigation.NavigationStack.FirstOrDefault(
                            m => m is MessagesPage)).LoadMessages();
                }

                //send the user direct to the messages page with the id to autoview  
                await t_Navigation.PushAsync(new MessagesPage(this, i_MessageIdToLaunch));
            }
            else
            {
                //if we are supplied with a newsid then launch right to the news screen
                //        such as /news?id=111
                int i_NewsIdToLaunch;
                if (Int32.TryParse(s_NewsIdToLaunch, out i_NewsIdToLaunch))
                {
                    if (t_Navigation.NavigationStack.Count > 0)
                    {
                        await t_Navigation.PopToRootAsync();
                    }

                    //blank the value so we dont pop this page back out whenever we return
                    //this will only populate when launching the app via a push notification link
                    DependencyService.Get<ISettingsManager>().Save("BravatecMobileConsolePushNewsIdToLaunch", "");
                    
                    //send the user direct to the news page with the id to autoview  
                    await t_Navigation.PushAsync(new NewsPage(this, i_NewsIdToLaunch));
                }
                else
                {
                    //if we are supplied with a usedupoadidsumbitted then launch right to the sociallearning screen
                    //        such as /Content?id=111
                    int i_UserUploadIdSubmittedToLaunch;
                    // A submitted upload id goes in the first id slot of SocialLearning with 0 in
                    // the second; the approved branch below does the reverse.
                    if (Int32.TryParse(s_UserUploadIdSubmittedToLaunch, out i_UserUploadIdSubmittedToLaunch))
                    {
                        if (t_Navigation.NavigationStack.Count > 0)
                        {
                            await t_Navigation.PopToRootAsync();
                        }

                        //blank the value so we dont pop this page back out whenever we return
                        //this will only populate when launching the app via a push notification link
                        DependencyService.Get<ISettingsManager>().Save("BravatecMobileConsolePushUserUploadIdSubmitted", "");
                        
                        //send the user direct to the social learning page with the id to autoview  
                        await t_Navigation.PushAsync(new SocialLearning(this, i_UserUploadIdSubmittedToLaunch, 0));
                    }
                    else
                    {
                        //if we are supplied with a usedupoadidapproved then launch right to the sociallearning screen
                        //        such as /Content?id=111
                        int i_UserUploadIdApprovedToLaunch;
                        if (Int32.TryParse(s_UserUploadIdApprovedToLaunch, out i_UserUploadIdApprovedToLaunch))
                        {
                            if (t_Navigation.NavigationStack.Count > 0)
                            {
                                await t_Navigation.PopToRootAsync();
                            }

                            //blank the value os we dont pop this page back out whenever we return
                            //this will only populate when launching the app via a push notification link
                            DependencyService.Get<ISettingsManager>().Save("BravatecMobileConsolePushUserUploadIdApproved", "");
                            
                            //send the user direct to the social learning page with the id to autoview  
                            await t_Navigation.PushAsync(new SocialLearning(this, 0, i_UserUploadIdApprovedToLaunch));
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Does nothing when there is no main page to show an alert on. A null ex throws on the
        /// Message access.
        /// </summary>
        public void GenericFaultHandling(Exception ex)
        {
            var page = Application.Current.MainPage;

            if (page == null)
            {
                return;
            }
            
            // Only this exact, case-sensitive message text is treated as an expired session; any
            // other text gets the generic error alert.
            if (ex.Message == "Session has expired.")
            {
                Device.BeginInvokeOnMainThread(async () =>
                {
                    await page.DisplayAlert("Oops...", "Oops, it appears your session expired.\nPlease press 'Sign in' to restart the app!", "Sign in");

                    // Because the alert is awaited, the logout starts only after the user
                    // dismisses it.
                    BaseMenuData.Logout(this.Options, false);
                });
            }
            else
            {
                Device.BeginInvokeOnMainThread(() =>
                {
                    // The alert task is not awaited, so this branch returns as soon as the alert
                    // is shown.
                    page.DisplayAlert("Oops...", "We had an error whilst getting your data, please go back and try again!", "Close");
                });    
            }
        }

        /// <summary>
        /// Completion callback for a surveys request. Reading the result inside the main-thread
        /// lambda means l_CurrentSurveys is replaced on the UI thread. Errors raised while reading
        /// are caught by the inner try; the outer try only covers scheduling the lambda.
        /// </summary>
        void GetSurveysCompleted(IAsyncResult result)
        {
            try
            {
                Device.BeginInvokeOnMainThread(() => {
                    try
                    {
                        l_CurrentSurveys = DataAccess.GetList<Bravatec.Xamarin.Forms.SurveyList>(result);
                    }
                    catch (Exception ex)
                    {
                        GenericFaultHandling(ex);
                    }
                });
            }

            catch (Exception e)
            {
                GenericFaultHandling(e);
            }
        }

        /// <summary>
        /// Creates a DataAccess on first use. The viewed mark is sent only for a positive
        /// ResourceId while a multi-user is signed in. That call is asynchronous, so the player
        /// page is pushed without waiting for its result.
        /// </summary>
        public void PlayVideo(string Title, string Url, int ResourceId, int UserUploadId)
        {
            if (this.DataAccess == null)
                this.DataAccess = new DataAccess();
            
            if(ResourceId > 0 && this.MultiUser != null){
                this.DataAccess.CallProcedure(
                    this.SessionId,
                    "MarkResourceViewed",
                    new List<Bravatec.Xamarin.Forms.Param>() {
                        new Bravatec.Xamarin.Forms.Param("MultiUserId", this.MultiUser.MultiUserId),
                        new Bravatec.Xamarin.Forms.Param("ResourceId", ResourceId)
                    },
                    MarkResourceViewedCompleted);
            }

            Device.BeginInvokeOnMainThread(() =>
            {
                Application.Current.MainPage.Navigation.PushAsync(new VideoPlayer(Title, Url));
            }); 
        }

        public void MarkResourceViewedCompleted(IAsyncResult result)
        {
            try
            {
                // The result is read only to complete the call and is then discarded. Any
                // exception is swallowed, so a failed viewed mark never reaches the user or
                // interrupts playback.
                DataAccess.GetObject<StringResult>(result);
            }
            catch (Exception)
            {
            }
        }
        
        /// <summary>
        /// Builds a bare white page holding only the image and pushes it on the calling thread
        /// without awaiting; unlike PlayVideo it does not marshal to the main thread.
        /// </summary>
        internal void ViewImage(ImageSource Source) {
            var t_Nav = Application.Current.MainPage.Navigation;
            var v_Content = new ContentPage();
            v_Content.Title = "View Image";
            v_Content.BackgroundColor = Color.White;
            v_Content.Content = new Image() {
                Source = Source
            };

            t_Nav.PushAsync(v_Content);
        }

        /// <summary>
        /// Each missing level falls back to defaultValue: no options, no text config, or no entry
        /// for key. For example, with a config lacking "Title", TextConfig("Title", "Home") returns
        /// "Home". A key that is present is returned as stored, even if its value is null.
        /// </summary>
        public string TextConfig(string key, string defaultValue) {
    		
    		if (Options == null) {
    			return defaultValue;
            } else if (Options.TextConfig == null) {
                return defaultValue;
            } else if (!Options.TextConfig.ContainsKey(key)) {
    			return defaultValue;
            } else {
    			return Options.TextConfig[key];
    		}
		}

    }
}
