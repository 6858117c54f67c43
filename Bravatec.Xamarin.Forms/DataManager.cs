using System;
using System.Collections.Generic;

namespace Bravatec.Xamarin.Forms
{
    /// <summary>
    /// The session of the signed-in user: its id, the options, the multi-user or single user, and
    /// the DataAccess that the screens call the service through. Records what the user does.
    /// </summary>
    public class DataManager
    {
        #region Enums
        /// <summary>
        /// Activity type ids recorded through RecordActivity.
        /// </summary>
        public enum ActivityTypes
        {
            /// <summary>A button or tab that moves to another view.</summary>
            ButtonNavigation = 34,
            /// <summary>A change of search text.</summary>
            Search = 37
        }

        /// <summary>
        /// Activity ids recorded for course events.
        /// </summary>
        public enum eActivities
        {
            /// <summary>A course was launched.</summary>
            Courses_Launch_1 = 34
        }
        #endregion

        #region Fields
        /// <summary>The app's options (the shell's Options reads them through its own property).</summary>
        protected internal Options _options;

        /// <summary>The signed-in user's pathway dependencies.</summary>
        public List<Generic_Dependency> l_PathwayDependencies = new List<Generic_Dependency>();
        #endregion

        #region Properties
        /// <summary>The session id the service issued at sign-in; null before it.</summary>
        public string SessionId { get; set; }

        /// <summary>The signed-in multi-user account, null for a single user or before sign-in.</summary>
        public MultiUserExtended MultiUser { get; }

        /// <summary>The signed-in single user, null for a multi-user account.</summary>
        public Single SingleUser { get; }

        /// <summary>The link to the service that the screens call.</summary>
        public DataAccess DataAccess { get; set; }

        /// <summary>The signed-in user's id (the multi-user account's id).</summary>
        public IdObj LoggedInUser
        {
            get { return new IdObj { Id = MultiUser.MultiUserId }; }
        }

        /// <summary>The signed-in user's name: the single user's, else the multi-user account's.</summary>
        public string Username
        {
            get { return SingleUser != null ? SingleUser.UserName : MultiUser?.UserName; }
        }

        /// <summary>The password saved for Username on this device (empty when none is saved).</summary>
        public string Password
        {
            get { return global::Xamarin.Forms.DependencyService.Get<ISettingsManager>().LoadPassword(Username); }
        }

        /// <summary>The key single sign-on sends with the credentials.</summary>
        public SsoKey Sky { get; } = new SsoKey();

        /// <summary>The user's registration with the service, whose Api makes credential requests.</summary>
        public ServiceRegistration IsRegistered
        {
            get { return new ServiceRegistration(DataAccess, SessionId); }
        }
        #endregion

        #region Constructors
        /// <summary>
        /// A session for the given id, options and user; a new DataAccess is made when none is given.
        /// </summary>
        public DataManager(string sessionId, Options options, MultiUserExtended multiUser, Single singleUser, DataAccess dataAccess = null)
        {
            SessionId = sessionId;
            _options = options;
            MultiUser = multiUser;
            SingleUser = singleUser;
            DataAccess = dataAccess ?? new DataAccess();
        }
        #endregion

        #region Library
        /// <summary>
        /// The host of the online library of the given institution.
        /// </summary>
        public string GetGardnerUrl(string institution)
        {
            return institution.ToLowerInvariant() + ".library.example";
        }
        #endregion

        #region Activity
        /// <summary>
        /// Records an activity of the signed-in user with the service (procedure "RecordActivity").
        /// The reply is not waited for; recording never interrupts the user.
        /// </summary>
        public void RecordActivity(int activityId, string description)
        {
            DataAccess.CallProcedure(SessionId, "RecordActivity", new List<Param>
            {
                new Param("MultiUserId", MultiUser?.MultiUserId),
                new Param("SingleId", SingleUser?.SingleId),
                new Param("ActivityId", activityId),
                new Param("Description", description),
                new Param("ActivityDate", "datetime", DateTime.Now)
            }, null);
        }

        /// <summary>
        /// Records an activity given by an enum value (Activities, EventHub, ActivityCode ...),
        /// whose number is the activity id.
        /// </summary>
        public void RecordActivity(Enum activity, string description)
        {
            RecordActivity(Convert.ToInt32(activity), description);
        }
        #endregion
    }
}
