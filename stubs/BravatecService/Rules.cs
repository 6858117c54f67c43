// Stand-in for the maker's web service: the one table of rules. Each procedure, data method or
// GET path the app calls maps to a table and an action; adding a call is adding one line here.
using System;
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json.Linq;

namespace BravatecService
{
    /// <summary>
    /// What a rule does with its table.
    /// </summary>
    public enum Act
    {
        /// <summary>Sign in: the Users row with the given Username and Password starts a session
        /// (a row in "Sessions"); returns {Value: session id}, or an empty Value when none matches.</summary>
        SignIn,
        /// <summary>Who the session is: {MultiUserId, SingleId} of its Sessions row.</summary>
        Session,
        /// <summary>The rows whose columns equal the given parameters (searched, sorted and paged,
        /// counted by a column, or one field of the first, when the rule says so).</summary>
        Read,
        /// <summary>Insert a row from the parameters, or update the row whose id column equals the
        /// id parameter; returns the row with NewId and Value set to its id.</summary>
        Save,
        /// <summary>Set the rule's columns on the rows that match the parameters; returns
        /// {Value: how many}.</summary>
        Mark,
        /// <summary>Single sign-on: a new token, remembered with the session in the table;
        /// returns {Value: token}, the token also under the rule's id column.</summary>
        Sso,
        /// <summary>Write a chunk (BytesBase64String, ChunkNo) of the file Id.Extension in the
        /// upload folder's Container, or add it to the file FileName when the call names one;
        /// returns {Value: "Success"}.</summary>
        Upload,
        /// <summary>The address the stand-in serves ContainerName/FileName of its upload folder at, or
        /// the file Id.Extension that Upload wrote in the rule's ContainerName (Set; the Extension
        /// may be a Set too, and the file Id.* that Upload wrote is renamed to it); parameters are
        /// read under the names they map to. With a table, the row whose id column equals Id keeps
        /// the address in the column that Value maps to. Returns {Value: url}.</summary>
        FileUrl,
        /// <summary>A media handler (GET ?SSO=token): serves the uploaded file that the token's
        /// row in the table names by its Key ("...;container;id"): the file id.* of that container
        /// in the upload folder.</summary>
        Media,
        /// <summary>Remove the rows that match the parameters; returns {Value: how many}.</summary>
        Delete,
        /// <summary>How many rows match the given parameters; returns {Value: count}.</summary>
        Count,
        /// <summary>A learning console course page (GET ?SSO=token): a plain HTML page naming what the token's
        /// row in the table was issued for (its Guid and Key) and its session's user; an unknown token is
        /// refused (403).</summary>
        Course,
        /// <summary>Totals: the table's rows, each filled first by the rule's From lookups (read
        /// against its own columns), that match the given parameters, one row per value of the
        /// SumBy columns (see SumBy).</summary>
        Sum,
        /// <summary>Send a message to one recipient (a message to several people comes as one call
        /// each): their copy of the sender's own copy of the day with the same title and body that
        /// hasn't gone to them yet, else of a new message whose sender's own copy (MultiUserId the
        /// sender, read; theirs too when they send it to themselves) is added too; the recipient
        /// becomes one of its MessageAssign rows, and every copy lists the assigns' names in
        /// Recipients. Returns {NewId, Value: message id}.</summary>
        Send
    }

    /// <summary>
    /// One rule: a call name, the action and its table, and how parameters map to columns.
    /// </summary>
    public class Rule
    {
        #region Fields
        private readonly Dictionary<string, string> d_Columns = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
        private readonly Dictionary<string, string[]> d_AnyColumns = new Dictionary<string, string[]>(StringComparer.OrdinalIgnoreCase);
        #endregion

        #region Properties
        /// <summary>The procedure, data method or GET path the rule answers.</summary>
        public string Name { get; }

        /// <summary>What the rule does.</summary>
        public Act Action { get; }

        /// <summary>The table it works on.</summary>
        public string Table { get; }

        /// <summary>The id column of Save (default "Id").</summary>
        public string IdColumn { get; private set; } = "Id";

        /// <summary>The columns and values that Mark sets (and Save also stores, and the rows
        /// Read returns have).</summary>
        public Dictionary<string, JToken> Sets { get; } = new Dictionary<string, JToken>(StringComparer.OrdinalIgnoreCase);

        /// <summary>The column Read counts its rows by (null: Read returns the rows).</summary>
        public string CountByColumn { get; private set; }

        /// <summary>The column each count of CountByColumn comes back under.</summary>
        public string CountColumn { get; private set; }

        /// <summary>True when the call is answered without a session (asked before sign-in).</summary>
        public bool Open { get; private set; }

        /// <summary>Columns that the rows a Read or Mark matches must equal, whatever the parameters (Where).</summary>
        public Dictionary<string, JToken> Wheres { get; } = new Dictionary<string, JToken>(StringComparer.OrdinalIgnoreCase);

        /// <summary>The parameter whose text a Read's rows must contain in SearchColumns (Search).</summary>
        public string SearchParam { get; private set; }

        /// <summary>The columns a Search looks in.</summary>
        public string[] SearchColumns { get; private set; }

        /// <summary>The columns that Save fills from a row of another table (From, FromUser), and a Sum on each row (From).</summary>
        public List<Lookup> Froms { get; } = new List<Lookup>();

        /// <summary>The columns and values that Save stores only when it inserts the row (OnInsert).</summary>
        public Dictionary<string, JToken> Inserts { get; } = new Dictionary<string, JToken>(StringComparer.OrdinalIgnoreCase);

        /// <summary>The column under which Save answers how many rows of ReachTable its parameters
        /// name (Reach), or null.</summary>
        public string ReachColumn { get; private set; }

        /// <summary>The table Reach counts rows of.</summary>
        public string ReachTable { get; private set; }

        /// <summary>The parameters Reach reads (comma-separated ids), each with the column of
        /// ReachTable its ids name.</summary>
        public Dictionary<string, string> ReachParams { get; } = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);

        /// <summary>The rule run after this one with the same parameters (Then).</summary>
        public Rule Next { get; private set; }
        /// <summary>The parameter that picks a Read's order (Sort).</summary>
        public string SortParam { get; private set; }

        /// <summary>The orders by the SortParam's value: columns, each with " desc" when descending.</summary>
        public Dictionary<string, string[]> Sorts { get; } = new Dictionary<string, string[]>(StringComparer.OrdinalIgnoreCase);

        /// <summary>The parameters giving the first and last row (from 1) that a Read returns (Page).</summary>
        public string[] PageParams { get; private set; }

        /// <summary>The column whose value a Read returns, of its first row, in place of the rows (Field).</summary>
        public string FieldColumn { get; private set; }

        /// <summary>The latitude, longitude and row-count parameters of a Read that returns the rows
        /// nearest a point (see Nearest), or null.</summary>
        public string[] NearestParams { get; private set; }

        /// <summary>The parameter, the column it is matched against and the columns that, once
        /// set, leave a row out of a Read (Awaiting), or null.</summary>
        public string[] AwaitingColumns { get; private set; }

        /// <summary>The column a Sum adds up, the column its total comes back under, the parameter
        /// that (when true) leaves negative values out, then the columns it groups by (SumBy).</summary>
        public string[] SumColumns { get; private set; }

        /// <summary>The columns a Read fills on each row it returns with a count of another table's rows (CountOf).</summary>
        public List<Lookup> Counts { get; } = new List<Lookup>();

        /// <summary>The column a Read fills with a Tally's count and the column whose value picks the Tally, or null.</summary>
        public string[] TallyColumns { get; private set; }

        /// <summary>The rules whose rows a Read counts (Tally), by the value of the row's TallyColumns[1].</summary>
        public Dictionary<string, Rule> Tallies { get; } = new Dictionary<string, Rule>(StringComparer.OrdinalIgnoreCase);

        /// <summary>The column of the signed-in session's row that picks the row a Save updates (OfSession), or null.</summary>
        public string SessionColumn { get; private set; }
        #endregion

        #region Building
        /// <summary>
        /// A rule for the call name: action on table.
        /// </summary>
        public Rule(string name, Act action, string table)
        {
            Name = name;
            Action = action;
            Table = table;
        }

        /// <summary>Reads or stores the parameter under another column name.</summary>
        public Rule Map(string param, string column)
        {
            d_Columns[param] = column;
            return this;
        }

        /// <summary>Names the id column of Save.</summary>
        public Rule Id(string column)
        {
            IdColumn = column;
            return this;
        }

        /// <summary>A column that Mark sets (and Save stores, and Read requires) to a fixed value; in a
        /// text value, {name} stands for the parameter's value, {Address} for the stand-in's address
        /// and {Now} for the time of the call.</summary>
        public Rule Set(string column, object value)
        {
            Sets[column] = value == null ? JValue.CreateNull() : JToken.FromObject(value);
            return this;
        }

        /// <summary>Matches the parameter against any of the columns: a row passes when one of them
        /// equals it.</summary>
        public Rule MatchAny(string param, params string[] columns)
        {
            d_AnyColumns[param] = columns;
            return this;
        }

        /// <summary>Read returns, for each value of column among the matching rows, that value
        /// and under countColumn how many rows have it.</summary>
        public Rule CountBy(string column, string countColumn)
        {
            CountByColumn = column;
            CountColumn = countColumn;
            return this;
        }

        /// <summary>Answers the call without a session.</summary>
        public Rule WithoutSession()
        {
            Open = true;
            return this;
        }

        /// <summary>
        /// Read: the matching rows that have a Latitude and Longitude, nearest the point in the lat and
        /// long parameters first, each with its Distance from it in miles; at most as many as the count
        /// parameter.
        /// </summary>
        public Rule Nearest(string latParam, string longParam, string countParam)
        {
            NearestParams = new[] { latParam, longParam, countParam };
            return this;
        }

        /// <summary>The columns a parameter is matched against (MatchAny's, else its one column).</summary>
        public string[] ColumnsOf(string param)
        {
            string[] sa_Columns;
            return d_AnyColumns.TryGetValue(param, out sa_Columns) ? sa_Columns : new[] { ColumnOf(param) };
        }

        /// <summary>A column that the rows a Read or Mark matches must equal.</summary>
        public Rule Where(string column, object value)
        {
            Wheres[column] = JToken.FromObject(value);
            return this;
        }

        /// <summary>A Read keeps the rows whose columns, joined by spaces, contain the parameter's
        /// text (any case); an empty text keeps all.</summary>
        public Rule Search(string param, params string[] columns)
        {
            SearchParam = param;
            SearchColumns = columns;
            return this;
        }

        /// <summary>Save stores in column the values of columns (joined by spaces) of the row of
        /// table whose keyColumn equals the parameter param (in a Sum, the row's column param).</summary>
        public Rule From(string column, string table, string param, string keyColumn, params string[] columns)
        {
            Froms.Add(new Lookup { Column = column, Table = table, Param = param, KeyColumn = keyColumn, Columns = columns });
            return this;
        }

        /// <summary>Save stores in column, when it inserts the row, the values of columns (joined by
        /// spaces) of the signed-in user's row of table (its keyColumn equal to the session's MultiUserId).</summary>
        public Rule FromUser(string column, string table, string keyColumn, params string[] columns)
        {
            Froms.Add(new Lookup { Column = column, Table = table, KeyColumn = keyColumn, Columns = columns });
            return this;
        }

        /// <summary>A column that Save stores, only when it inserts the row, as Set would.</summary>
        public Rule OnInsert(string column, object value)
        {
            Inserts[column] = JToken.FromObject(value);
            return this;
        }

        /// <summary>Save answers under column how many rows of table its parameters name: pairs of a
        /// parameter holding comma-separated ids and the column of table the ids are matched against.</summary>
        public Rule Reach(string column, string table, params string[] paramColumnPairs)
        {
            ReachColumn = column;
            ReachTable = table;
            for (int i = 0; i + 1 < paramColumnPairs.Length; i += 2)
                ReachParams[paramColumnPairs[i]] = paramColumnPairs[i + 1];
            return this;
        }

        /// <summary>Runs another rule (with no name of its own) after this one, with the same parameters.</summary>
        public Rule Then(Rule next)
        {
            Next = next;
            return this;
        }

        /// <summary>A Read orders its rows by the columns ("Column" or "Column desc") when the
        /// parameter has the value.</summary>
        public Rule Sort(string param, string value, params string[] columns)
        {
            SortParam = param;
            Sorts[value] = columns;
            return this;
        }

        /// <summary>A Read returns the rows from the first parameter's row to the second's
        /// (counted from 1, both included).</summary>
        public Rule Page(string fromParam, string toParam)
        {
            PageParams = new[] { fromParam, toParam };
            return this;
        }

        /// <summary>A Read returns the column's value of its first row (null when none).</summary>
        public Rule Field(string column)
        {
            FieldColumn = column;
            return this;
        }

        /// <summary>True when the parameter steers a Search, Sort or Page rather than naming a column.</summary>
        public bool Steers(string param)
        {
            return string.Equals(param, SearchParam, StringComparison.OrdinalIgnoreCase)
                || string.Equals(param, SortParam, StringComparison.OrdinalIgnoreCase)
                || (PageParams != null && PageParams.Contains(param, StringComparer.OrdinalIgnoreCase));
        }

        /// <summary>The column a parameter stands for (its own name unless mapped).</summary>
        public string ColumnOf(string param)
        {
            string s_Column;
            return d_Columns.TryGetValue(param, out s_Column) ? s_Column : param;
        }

        /// <summary>A Read leaves out the rows whose column equals the parameter once any of the
        /// done columns is set (e.g. the requests their manager has approved or declined).</summary>
        public Rule Awaiting(string param, string column, params string[] doneColumns)
        {
            AwaitingColumns = new[] { param, column }.Concat(doneColumns).ToArray();
            return this;
        }

        /// <summary>A Sum returns, for each value of the columns among its rows, those columns,
        /// the From columns of the latest of the rows, and under totalColumn the sum of
        /// sumColumn over them (its negative values left out when the parameter positiveParam is
        /// true).</summary>
        public Rule SumBy(string sumColumn, string totalColumn, string positiveParam, params string[] columns)
        {
            SumColumns = new[] { sumColumn, totalColumn, positiveParam }.Concat(columns).ToArray();
            return this;
        }

        /// <summary>The From before it fills its column, in a Sum, only on the rows whose column
        /// equals the value.</summary>
        public Rule When(string column, object value)
        {
            Froms[Froms.Count - 1].WhenColumn = column;
            Froms[Froms.Count - 1].WhenValue = JToken.FromObject(value);
            return this;
        }

        /// <summary>A Read fills column on each row it returns with how many rows of table, not made
        /// inactive (Active 0) and without a value in any of the unset columns, have keyColumn equal to
        /// the row's; with userColumn, only those whose userColumn is the signed-in user's MultiUserId.</summary>
        public Rule CountOf(string column, string table, string keyColumn, string userColumn = null, params string[] unset)
        {
            Counts.Add(new Lookup { Column = column, Table = table, KeyColumn = keyColumn, Param = userColumn, Columns = unset });
            return this;
        }

        /// <summary>A Read fills column, on each row whose keyColumn is key, with how many rows the
        /// count rule reads with the call's parameters.</summary>
        public Rule Tally(string column, string keyColumn, string key, Rule count)
        {
            TallyColumns = new[] { column, keyColumn };
            Tallies[key] = count;
            return this;
        }

        /// <summary>A Save updates the row whose column equals that of the signed-in session (e.g. its
        /// login's Username), whatever id the parameters give.</summary>
        public Rule OfSession(string column)
        {
            SessionColumn = column;
            return this;
        }
        #endregion

        /// <summary>A column that Save fills from a row of another table.</summary>
        public class Lookup
        {
            /// <summary>The column filled.</summary>
            public string Column { get; set; }

            /// <summary>The table looked in.</summary>
            public string Table { get; set; }

            /// <summary>The parameter holding the key (null: the session's MultiUserId, on insert only).</summary>
            public string Param { get; set; }

            /// <summary>The table's column the key must equal.</summary>
            public string KeyColumn { get; set; }

            /// <summary>The columns whose values are taken.</summary>
            public string[] Columns { get; set; }

            /// <summary>The column a Sum's row must have equal to WhenValue to be filled (When), or null.</summary>
            public string WhenColumn { get; set; }

            /// <summary>The value of WhenColumn.</summary>
            public JToken WhenValue { get; set; }
        }
    }

    /// <summary>
    /// The rules the stand-in answers, one line each.
    /// </summary>
    public static class Rules
    {
        /// <summary>
        /// Every rule, by call name.
        /// </summary>
        public static readonly List<Rule> All = new List<Rule>
        {
            // Sign-in chain (Login.cs)
            new Rule("Authenticate", Act.SignIn, "Users"),
            new Rule("GetUserSession", Act.Session, "Sessions"),
            new Rule("GetMultiUser", Act.Read, "MultiUser"),
            new Rule("GetSingleUser", Act.Read, "Single"),
            new Rule("GetPosition", Act.Read, "Position"),
            new Rule("GetDirectDescendants", Act.Read, "Hierarchy").Map("MultiUserId", "ParentMultiUserId"),
            new Rule("GetGenericConfig", Act.Read, "Generic_Configuration").Map("Table_Id", "Generic_Configuration_Table_Id").Map("Key_Id", "Generic_Configuration_Key_Id"),
            new Rule("MultiUserHasSiteDescendants", Act.Read, "SiteDescendants"),
            new Rule("Get_Multi", Act.Read, "Multi"),
            new Rule("Get_EventTrainer", Act.Read, "EventTrainer"),
            new Rule("CheckMultiUserFeatures", Act.Read, "Features"),
            // The menu's counts (the bubbles a user has in an application) are the user's unread message copies, the
            // unread news and the event requests waiting for their decision.
            new Rule("Get_MultiUser_Notification_Bubble_Counts", Act.Read, "NotificationBubble").Tally("Counted", "Description", "Messages", new Rule(null, Act.Read, "Messages").Where("HasRead", 0))
                .Tally("Counted", "Description", "News", new Rule(null, Act.Read, "News").Where("HasRead", 0).Where("Active", 1))
                .Tally("Counted", "Description", "Events", new Rule(null, Act.Read, "EventPendingBooking").Map("MultiUserId", "ManagerMultiUserId").Awaiting("MultiUserId", "ManagerMultiUserId", "ManagerApprovedDate", "ManagerRejectedDate")),
            new Rule("Get_Generic_Configuration", Act.Read, "Generic_Configuration").Map("Parent_Id_List", "Parent_Id"),

            // Session-wide calls (DataManager)
            new Rule("RecordActivity", Act.Save, "ActivityLog"),
            new Rule("GetSSO", Act.Sso, "SsoTokens"),

            // Uploads and stored files
            new Rule("UploadFilePart", Act.Upload, null),
            new Rule("GetAzureStorageUrl", Act.FileUrl, null),

            // Events, event details and bookings, chunks, Mojo, task sheet, rotas, passwords
            // (Events/EventDates/EventDetails/EventCancel/EventDocuments/GenericPopUp,
            // Chunks/SelectAttendees, Mojo/MojoView/MojoSearchUser/MojoQuestion, TaskSheet,
            // RotaCalender, ForgotPassword, ChangePassword). A user's pending bookings are their own
            // requests and those still waiting for them as manager. An event's bookings are those of
            // its date that aren't marked not attending; a password change is the signed-in login's.
            new Rule("Get_Event_Details", Act.Read, "Events").CountOf("TotalBookings", "EventBooking", "EventCourseId", null, "NotAttendingReason"),
            new Rule("GetEvents", Act.Read, "Events").CountOf("TotalBookings", "EventBooking", "EventCourseId", null, "NotAttendingReason"),
            new Rule("GetEventsByCourseNameId", Act.Read, "Events").Map("EventCourseNameId", "EventCourseNamesId").CountOf("TotalBookings", "EventBooking", "EventCourseId", null, "NotAttendingReason"),
            new Rule("GetEventConfig", Act.Read, "EventConfig"),
            new Rule("GetEventCourseNames", Act.Read, "EventCourseNames"),
            new Rule("GetEventBookings", Act.Read, "EventBooking"),
            new Rule("Create_EventBooking", Act.Save, "EventBooking").Id("EventBookingId"),
            new Rule("NotAttendingEvent", Act.Mark, "EventBooking").Set("NotAttendingReason", "{Reason}"),
            new Rule("GetEventBookingPending", Act.Read, "EventPendingBooking").MatchAny("MultiUserId", "MultiUserId", "ManagerMultiUserId").Awaiting("MultiUserId", "ManagerMultiUserId", "ManagerApprovedDate", "ManagerRejectedDate"),
            new Rule("InsertUpdateEventBookingPending", Act.Save, "EventPendingBooking"),
            new Rule("GeocodePostcode", Act.Read, "Locations"),
            new Rule("GetDocuments", Act.Read, "Documents"),
            new Rule("Get_Documents", Act.Read, "Documents").Map("IdList", "ItemId"),
            new Rule("GetMultiUsers", Act.Read, "MultiUser"),
            new Rule("GetSites", Act.Read, "Sites"),
            new Rule("GetPositionsUsedAtMulti", Act.Read, "Position"),
            new Rule("GetDescendants", Act.Read, "Hierarchy").Map("MultiUserId", "ParentMultiUserId"),
            new Rule("GetAppraisalAssignView", Act.Read, "AppraisalAssignView"),
            new Rule("AssignAppraisal", Act.Save, "AppraisalAssignView").Id("AppraisalAssignId").From("Title", "AppraisalAssignView", "AppraisalId", "AppraisalId", "Title")
                .From("Employee", "MultiUser", "EmployeeMultiUserId", "MultiUserId", "Firstname", "Surname").From("Manager", "MultiUser", "ManagerMultiUserId", "MultiUserId", "Firstname", "Surname").Set("AssignDate", "{Now}").Set("AppraisalTerm", "Mojo").Set("AppraisalStatus", "Awaiting Manager"),
            new Rule("UpdateAppraisalStatus", Act.Save, "AppraisalAssignView").Id("AppraisalAssignId").Map("Status", "AppraisalStatus"),
            new Rule("GetAppraisalSections", Act.Read, "AppraisalSections"),
            new Rule("GetAppraisalQuestions", Act.Read, "AppraisalQuestions"),
            new Rule("GetAppraisalAnswers", Act.Read, "AppraisalAnswers"),
            new Rule("InsertUpdateAppraisalAnswer", Act.Save, "AppraisalAnswers").Id("AppraisalAnswerId"),
            new Rule("Get_Generic_Task", Act.Read, "Generic_Task"),
            new Rule("Create_Generic_Task", Act.Save, "Generic_Task"),
            new Rule("ResetPassword", Act.Mark, "Users").Set("ResetPassword", 1).WithoutSession(),
            new Rule("ChangePassword", Act.Save, "Users").Id("MultiUserId").OfSession("Username"),
            // Authorisations and career pathways (AuthorisationsPage, UserAuthorisations,
            // StaffAuthorisationsList, StaffAuthorisations, DrawUserAuthsList, AuthoriseUser,
            // PathwayMenu, PathwayGroupMenu, PathwayFolderMenu/PathwayGenericFolder, PathwayCarousel).
            // A member of staff's assigns carry their manager in ManagerMultiUserId; the dates the
            // switches set are the stand-in's date.
            new Rule("GetAuthorisationGroupsByMultiId", Act.Read, "AuthorisationGroups"),
            new Rule("GetAuthorisationsByMultiId", Act.Read, "Authorisations"),
            new Rule("GetAuthorisationAssignViews", Act.Read, "AuthorisationAssigns"),
            new Rule("Get_Direct_Descendant_Authorisation_Assigns", Act.Read, "AuthorisationAssigns").Map("MultiUserId", "ManagerMultiUserId"),
            new Rule("GetMultiUserResourcesViewed", Act.Read, "ResourcesViewed"),
            new Rule("GetAuthorisationsResourceConfigByMultiId", Act.Read, "AuthorisationsResourceConfig"),
            new Rule("Get_Evidence_Required_Auths", Act.Read, "EvidenceRequiredAuths"),
            new Rule("Get_HIT_Criteria_Links", Act.Read, "CriteriaLinks"),
            new Rule("SelfAuthorisation", Act.Save, "AuthorisationAssigns").Id("AuthorisationAssignId").Map("Comments", "EmployeeComments").Set("SelfAuthDate", DateTime.Today).Set("NA", null),
            new Rule("CancelSelfAuthorisation", Act.Save, "AuthorisationAssigns").Id("AuthorisationAssignId").Map("Comments", "EmployeeComments").Set("SelfAuthDate", null),
            new Rule("MarkAuthorisationAsNA", Act.Mark, "AuthorisationAssigns").Set("NA", 1).Set("SelfAuthDate", null),
            new Rule("UnMarkAuthorisationAsNA", Act.Mark, "AuthorisationAssigns").Set("NA", 0),
            new Rule("UpdateAuthorisationAssignEmployeeComments", Act.Save, "AuthorisationAssigns").Id("AuthorisationAssignId").Map("Comments", "EmployeeComments"),
            new Rule("Authorise_Pathway_Group", Act.Mark, "AuthorisationAssigns").Set("Status", "Authorised"),
            // Get_Pathway's Id 0 asks for every pathway: it is read against a column the rows
            // don't have, so it doesn't filter. The pathway tables' rows carry their Pathway_Id.
            new Rule("Get_Pathway", Act.Read, "Pathway").Map("Id", "Pathway_Id"),
            new Rule("Get_Pathway_Group", Act.Read, "Pathway_Group"),
            new Rule("Get_Pathway_Folder", Act.Read, "Pathway_Folder"),
            new Rule("Get_Pathway_Icon", Act.Read, "Pathway_Icon"),
            new Rule("Get_Pathway_Item", Act.Read, "Pathway_Item"),
            new Rule("Get_Pathway_Category", Act.Read, "Pathway_Category"),
            new Rule("Get_Pathway_Progression", Act.Read, "Pathway_Progression"),
            new Rule("Get_Generic_Dependency", Act.Read, "Generic_Dependency"),
            // Content screens: courses, bookshelf, social learning, news, messages and
            // the recipient picker, with the pages they open; a post is stored for its poster's
            // company under their name, and a new news item answers how many people its ids name
            new Rule("GetProductsUsed", Act.Read, "ProductsUsed"),
            new Rule("GetMultiUserValidProducts", Act.Read, "ValidProducts"),
            new Rule("GetMultiUsersValidCustomCourses", Act.Read, "ValidCustomCourses"),
            new Rule("SsoSet", Act.Sso, "SsoTokens"),
            new Rule("sp_MultiUsers_ResourceCategory", Act.Read, "ResourceCategories"),
            new Rule("GetResourcesByCategory", Act.Read, "Resources").Map("CategoryId", "ResourceCategoryId"),
            new Rule("GetResourceById", Act.Read, "Resources"),
            new Rule("MarkResourceViewed", Act.Save, "ResourcesViewed"),
            new Rule("GetUserUploads", Act.Read, "UserUploads"),
            new Rule("GetUserUploadCategories", Act.Read, "UserUploadCategories"),
            new Rule("StartUserUpload", Act.Save, "UserUploads").Id("UserUploadId").Map("Title", "TitleToDisplay").FromUser("MultiId", "MultiUser", "MultiUserId", "MultiId").FromUser("Author", "MultiUser", "MultiUserId", "Firstname", "Surname"),
            new Rule("EndUserUpload", Act.Mark, "UserUploads").Map("Id", "UserUploadId").Set("UploadEndDate", "{Now}"),
            new Rule("GetAzureNews", Act.Read, "News").CountOf("NoOfLikes", "NewsLikes", "NewsId").CountOf("HasLiked", "NewsLikes", "NewsId", "MultiUserId").CountOf("NoOfComments", "NewsComments", "NewsId"),
            new Rule("Get_Generic_Link", Act.Read, "GenericLink"),
            new Rule("MarkNewsRead", Act.Mark, "News").Set("HasRead", 1),
            new Rule("CreateNews", Act.Save, "News").Id("NewsId").From("Author", "MultiUser", "CreateId", "MultiUserId", "Firstname", "Surname").Set("CreateDate", "{Now}").OnInsert("HasRead", 0).Reach("TotalRecipients", "MultiUser", "ToMultiUserIds", "MultiUserId", "ToPositionIds", "PositionId", "ToSiteIds", "SiteId", "ToDivisionIds", "DivisionId", "ToRoleIds", "RoleId"),
            new Rule("EndNewsUpload", Act.Mark, "News").Map("Id", "NewsId").Set("Active", 1).Set("NewsContent", "{Address}/files/newsmedia/{Id}.{FileExtension}"),
            new Rule("GetMultiUserMessages", Act.Read, "Messages"),
            new Rule("MarkMessageRead", Act.Mark, "Messages").Set("HasRead", 1),
            new Rule("Get_MessageAssign", Act.Read, "MessageAssign"),
            new Rule("SendMessage", Act.Send, "Messages").Id("MessageId").Map("FromMultiUserId", "CreateId").Map("ToMultiUserId", "MultiUserId").Map("Title", "MessageTitle").Map("Body", "HtmlContent").From("Creator", "MultiUser", "FromMultiUserId", "MultiUserId", "Firstname", "Surname").Set("CreateDate", DateTime.Today).Set("HasRead", 0),
            new Rule("Search_MultiUsers_Summary", Act.Read, "MultiUser").Search("SearchTerm", "Firstname", "Surname"),
            new Rule("GetDivisions", Act.Read, "Divisions"),
            new Rule("GetRoles", Act.Read, "Roles"),
            // Videos, playlists and "How To" uploads (Videos, VideosPlaylist,
            // VideosPlaylistItems, HowToVideoUpload). Get_Generic_Permission's rows are the objects
            // of a type (TypeId 5: playlists) that a user may see.
            new Rule("GetVideos", Act.Read, "Videos"),
            new Rule("Get_Generic_Permission", Act.Read, "Generic_Permission"),
            new Rule("GetPlaylistItems", Act.Read, "PlaylistItems"),
            new Rule("StartHowToUserUpload", Act.Save, "HowToUploads"),
            new Rule("EndHowToUserUpload", Act.Mark, "HowToUploads"),
            // The GarteNo menu and news: the menu's single sign-on GETs
            // (BaseUri + IlpSSOUri / MyPlansSSOUri / MyPlansSSONoGoalUri, session in the query)
            new Rule("ILP", Act.Sso, "SsoTokens"),
            new Rule("MyPlans", Act.Sso, "SsoTokens"),
            new Rule("MyPlansNoGoal", Act.Sso, "SsoTokens"),
            // News (NewsView, NewsLikesPage, NewsListViewItem, NewsCommentsPage): the media handler's
            // token and the handler (under the service's address), likes (under the liker's name)
            // and comments (under the commenter's; a deleted one is made inactive); the news list counts each item's
            // likes (and the user's own) and active comments
            new Rule("Insert_SSO", Act.Sso, "SsoTokens").Id("Session_Guid"),
            new Rule("handlers/AzureMedia.ashx", Act.Media, "SsoTokens").WithoutSession(),
            new Rule("GetNewsLikes", Act.Read, "NewsLikes"),
            new Rule("AddNewsLike", Act.Save, "NewsLikes").From("Liker", "MultiUser", "MultiUserId", "MultiUserId", "Firstname", "Surname").Set("LikeDate", DateTime.Today),
            new Rule("GetNewsComments", Act.Read, "NewsComments").Where("Active", 1),
            new Rule("Create_NewsComments", Act.Save, "NewsComments").Id("NewsCommentsId").From("Commenter", "MultiUser", "MultiUserId", "MultiUserId", "Firstname", "Surname"),
            // Events, bookings, the trainer register and chunks: the e-mails the
            // bookings send; incidents: a company's sites, a site's incidents (by the
            // site's MultiUserId; a new one stamped with its time and creator), their extra answers,
            // and the photos uploaded to them (kept in the upload folder's "documents" container,
            // tied to the incident by ItemId)
            new Rule("Send_Mail", Act.Save, "Mail").Id("Mail_Id"),
            new Rule("GetIncidentSites", Act.Read, "Sites"),
            new Rule("GetIncidents", Act.Read, "Incidents"),
            new Rule("InsertUpdateIncident", Act.Save, "Incidents").Id("IncidentId").OnInsert("CreateDate", "{Now}").FromUser("CreateId", "MultiUser", "MultiUserId", "MultiUserId").FromUser("EnteredBy", "MultiUser", "MultiUserId", "Firstname", "Surname"),
            new Rule("GetIncidentExtras", Act.Read, "IncidentExtras"),
            new Rule("InsertUpdateIncidentExtra", Act.Save, "IncidentExtras"),
            new Rule("GetAzureIncidentDocuments", Act.Read, "Documents").Map("IncidentId", "ItemId"),
            new Rule("InsertDocument", Act.Save, "Documents").Id("DocumentId"),
            new Rule("EndDocumentUpload", Act.FileUrl, "Documents").Id("DocumentId").Map("FileExtension", "Extension").Map("Value", "AzureUrl").Set("ContainerName", "documents"),
            // Messages, surveys and authorisations. A message row is the copy
            // one person (MultiUserId) holds: each recipient's, and the sender's own (MultiUserId
            // the CreateId), read as sent; deleting a message removes the user's own copy. An answer makes its assignment
            // Part Complete, the submit makes it Submitted.
            new Rule("Archive_Message_Assign", Act.Delete, "Messages"),
            new Rule("Get_Generic_Surveys", Act.Read, "Generic_Survey"),
            new Rule("Get_Generic_SurveyStatus", Act.Read, "Generic_SurveyAssign"),
            new Rule("Get_Generic_SurveySection", Act.Read, "Generic_SurveySection"),
            new Rule("Get_Generic_SurveyQuestion", Act.Read, "Generic_SurveyQuestion"),
            new Rule("Get_Generic_SurveyAnswer", Act.Read, "Generic_SurveyAnswer"),
            new Rule("Insert_Generic_SurveyAnswer", Act.Save, "Generic_SurveyAnswer").Set("CreateDate", DateTime.Today).Then(new Rule(null, Act.Mark, "Generic_SurveyAssign").Set("Status", "Part Complete")),
            new Rule("Submit_Generic_SurveyAssign", Act.Mark, "Generic_SurveyAssign").Set("Status", "Submitted"),
            new Rule("Insert_Generic_SurveyAssign", Act.Save, "Generic_SurveyAssign").Id("SurveyAssignId").From("Title", "Generic_Survey", "SurveyId", "Id", "Title").From("LiveStartDate", "Generic_Survey", "SurveyId", "Id", "LiveStartDate").From("LiveEndDate", "Generic_Survey", "SurveyId", "Id", "LiveEndDate").Set("CreateDate", DateTime.Today).Set("Status", "Not Started"),
            // Appraisals, 360 forms and Mojo (AppraisalsContent, AppraisalObjectiveNew,
            // Form360AppraiserList, SearchList). A removed objective stays with Active 0, which
            // GetAppraisalObjectives leaves out; who removes it is no column. The answer count is
            // each person's answers on the assign.
            new Rule("GetAppraisalObjectives", Act.Read, "AppraisalObjectives").Where("Active", 1),
            new Rule("InsertUpdateAppraisalObjective", Act.Save, "AppraisalObjectives").Id("AppraisalObjectiveId"),
            new Rule("DeactivateAppraisalObjective", Act.Mark, "AppraisalObjectives").Map("AmendId", "DeactivatedById").Set("Active", 0),
            new Rule("GetAppraisalAnswerCount", Act.Read, "AppraisalAnswers").CountBy("MultiUserId", "TotalAnswers"),
            new Rule("Create_Generic_Configuration", Act.Save, "Generic_Configuration"),
            new Rule("Update_Generic_Configuration", Act.Save, "Generic_Configuration"),
            // Stats, training record and certificates (Stats, StatsIndividual,
            // StatsIndividualDetail, StatsHierarchy, StatsDescendants, StatsSites,
            // StatsTrainingRecord, StatsCertificates, StatsProfile, TrainingRecordAddEdit). The
            // stats queries page, search and sort as the device asks; a descendant stats row
            // carries the MultiUserId it is listed under (HierarchyMultiUserId, the person's own
            // among them), a site stats row the MultiUserId it is shown to. A training record's
            // ProductId is its TrainingRecordId; a profile picture is the user's configuration
            // row of table 2, key 167 (the newest is the current one). Course resets are kept as asked.
            new Rule("singleuserstatsquery", Act.Read, "SingleUserStats"),
            new Rule("CombinedMultiUserStatsQuery", Act.Read, "MultiUserStats"),
            new Rule("GetUserImageByMultiUserId", Act.Read, "Images").Field("Bytes"),
            new Rule("dynamicmobilehierarchystatsquery", Act.Read, "HierarchyStats").Map("MultiUserId", "HierarchyMultiUserId").Search("InFilter", "Firstname", "Surname", "Position").Page("RowFrom", "RowTo")
                .Sort("SortMode", "", "Surname", "Firstname").Sort("SortMode", "passed", "CompletePercentage desc", "FailPercentage desc", "PartCompletePercentage desc", "Surname")
                .Sort("SortMode", "failed", "FailPercentage desc", "PartCompletePercentage desc", "CompletePercentage desc", "Surname").Sort("SortMode", "incomplete", "PartCompletePercentage desc", "CompletePercentage desc", "FailPercentage desc", "Surname")
                .Sort("SortMode", "notstarted", "NotStartedPercentage desc", "CompletePercentage desc", "FailPercentage desc", "Surname"),
            new Rule("dynamicmobilesitehierarchystatsquery", Act.Read, "SiteHierarchyStats").Search("InFilter", "Sitename").Page("RowFrom", "RowTo")
                .Sort("SortMode", "", "Sitename").Sort("SortMode", "passed", "CompletePercentage desc", "FailPercentage desc", "PartCompletePercentage desc", "Sitename")
                .Sort("SortMode", "failed", "FailPercentage desc", "PartCompletePercentage desc", "CompletePercentage desc", "Sitename").Sort("SortMode", "incomplete", "PartCompletePercentage desc", "CompletePercentage desc", "FailPercentage desc", "Sitename")
                .Sort("SortMode", "notstarted", "NotStartedPercentage desc", "CompletePercentage desc", "FailPercentage desc", "Sitename"),
            new Rule("ScormCourseReset", Act.Save, "CourseResets").Id("CourseResetId"),
            new Rule("Reset_Failed_Course", Act.Save, "CourseResets").Id("CourseResetId"),
            new Rule("Reset_Failed_Custom_Course", Act.Save, "CourseResets").Id("CourseResetId"),
            new Rule("TrainingRecordStatsQuery", Act.Read, "TrainingRecords"),
            new Rule("GetTrainingRecord", Act.Read, "TrainingRecords").Map("TrainingRecordId", "ProductId"),
            new Rule("Get_TrainingRecordDocuments", Act.Read, "TrainingRecordDocuments"),
            new Rule("Get_News_Item", Act.Read, "News").Map("Id", "NewsId"),
            new Rule("GetMultiUserCerts", Act.Read, "MultiUserCerts"),
            new Rule("GetSingleUserPassDates", Act.Read, "SingleUserPassDates"),
            new Rule("CheckCourseHasOnlineCertificate", Act.Read, "OnlineCertificates"),
            new Rule("GetUserProfilePicId", Act.Read, "Generic_Configuration").Map("MultiUserId", "Parent_Id").Where("Generic_Configuration_Table_Id", 2).Where("Generic_Configuration_Key_Id", 167).Sort("Order", "", "Id desc"),
            new Rule("GetAuditTrailProfileSummary", Act.Read, "AuditTrail"),
            // Miles, prizes, leaderboards and the reward card (PointsHub, PointsGift,
            // PointProfile, PointActivity, PointPrizeMenu, PointPrizes, PointLeaders, RewardCard,
            // Achievements). A point given or redeemed (its Value, Notes) has earners (Parent_Id: a
            // MultiUserId in table 2, a SiteId in table 50); the league table is each earner's sum
            // of their points' values, with their name and site and their latest point's Notes as
            // PointsType. A card's photo is an Images row's bytes.
            new Rule("Get_Generic_League_Point_Table", Act.Sum, "Generic_League_Point_Earner").SumBy("Value", "Total_Points", "Exclude_Negative_Points", "Generic_Configuration_Table_Id", "Parent_Id")
                .From("MultiId", "Generic_League_Point", "Point_Id", "Id", "MultiId").From("Value", "Generic_League_Point", "Point_Id", "Id", "Value").From("PointsType", "Generic_League_Point", "Point_Id", "Id", "Notes")
                .From("Firstname", "MultiUser", "Parent_Id", "MultiUserId", "Firstname").When("Generic_Configuration_Table_Id", 2).From("Surname", "MultiUser", "Parent_Id", "MultiUserId", "Surname").When("Generic_Configuration_Table_Id", 2)
                .From("SiteId", "MultiUser", "Parent_Id", "MultiUserId", "SiteId").When("Generic_Configuration_Table_Id", 2).From("SiteId", "Sites", "Parent_Id", "SiteId", "SiteId").When("Generic_Configuration_Table_Id", 50)
                .From("Site_Name", "Sites", "SiteId", "SiteId", "SiteName"),
            new Rule("Get_Multiusers", Act.Read, "MultiUser"),
            new Rule("Create_Generic_League_Point", Act.Save, "Generic_League_Point"),
            new Rule("Create_Generic_League_Point_Earner", Act.Save, "Generic_League_Point_Earner"),
            new Rule("Get_Generic_Period", Act.Read, "Generic_Period"),
            new Rule("Get_Generic_League_Point", Act.Read, "Generic_League_Point"),
            new Rule("Get_Staff_Discount_Card", Act.Read, "Staff_Discount_Card"),
            new Rule("GetImageById", Act.Read, "Images").Map("ImageId", "Id").Field("Bytes"),
            new Rule("Mark_Staff_Discount_Card_Lost", Act.Mark, "Staff_Discount_Card").Set("Card_Type", "LOST"),
            new Rule("Get_Generic_Achievement", Act.Read, "Generic_Achievement"),
            // Start, landing page and sign-in: the site finder and the link of its review
            // survey to the site (LandingDataPage, SiteFinderList: a company's sites are the Multi rows
            // whose Parent_MultiId is the company; the survey itself uses the surveys' rules above),
            // registration and adding a company
            // (RegistrationPage, AddSitePage: "MultiUser" puts the new account under its ancestor in
            // the hierarchy), and the notification e-mail (BaseMenuData, PersonalDetails).
            new Rule("GetNearestSites", Act.Read, "Multi").Map("MultiId", "Parent_MultiId").Nearest("Lat", "Long", "RowsToReturn"),
            new Rule("Create_Generic_Link", Act.Save, "GenericLink"),
            new Rule("Does_Username_Exist", Act.Count, "MultiUser"),
            new Rule("Create_Multiusers", Act.Save, "MultiUser").Id("MultiUserId"),
            new Rule("MultiUser", Act.Save, "Hierarchy").Id("HierarchyId").Map("Ancestor", "ParentMultiUserId"),
            new Rule("Create_Multi", Act.Save, "Multi").Id("MultiId"),
            new Rule("Get_MultiUsers_Notification_Email_Address", Act.Read, "NotificationEmails"),
            new Rule("Set_MultiUsers_Notification_Email_Address", Act.Save, "NotificationEmails").Id("MultiUserId"),
            // Career pathways, task sheets, the user profile and the other screens
            // (BaseMenuData.GetPathwayData, PathwayGenericFolder, PathwayAction, Congratulations,
            // UserProfile, Achievements, TrainingRecordAddEdit). A profile picture is the user's
            // configuration row of table 2, key 167 (its Value the picture's address once uploaded),
            // its file userprofilepics/{id}.jpg (a picture uploaded as another kind is renamed so);
            // a user's site is their SiteMulti row.
            new Rule("GetMultiUserEventsPassed", Act.Read, "EventCoursesPassed"),
            new Rule("GetSiteMulti", Act.Read, "SiteMulti"),
            // The learning console's course pages (CoursesMenu, MIRIVO_Courses, PathwayAction open them under
            // Options.ConsoleRootUrl, the setting BRAVATEC_CONSOLE_URL) with a token of SsoSet
            new Rule("ScormLaunchFramed.aspx", Act.Course, "SsoTokens").WithoutSession(),
            new Rule("customcourse", Act.Course, "SsoTokens").WithoutSession(),
            new Rule("course/squirrel.aspx", Act.Course, "SsoTokens").WithoutSession(),
            new Rule("EndUserProfilePicUpload", Act.FileUrl, "Generic_Configuration").Set("ContainerName", "userprofilepics").Set("Extension", "jpg"),
        };

        /// <summary>
        /// The rule for a call name (any case), or null.
        /// </summary>
        public static Rule Find(string name)
        {
            return All.FirstOrDefault(r => string.Equals(r.Name, name, StringComparison.OrdinalIgnoreCase));
        }
    }
}
