namespace Bravatec.Xamarin.Forms
{
    #region Activity log

    /// <summary>
    /// Named activities written to the activity log by DataManager.RecordActivity.
    /// </summary>
    public enum Activities
    {
        /// <summary>An incident was saved or submitted.</summary>
        IncidentAdd = 1,
        /// <summary>A news comment was submitted.</summary>
        SubmitNewsComment = 2
    }

    /// <summary>
    /// Activity codes for course launches, written to the activity log.
    /// </summary>
    public enum ActivityCode
    {
        /// <summary>A course was launched.</summary>
        course_launch = 1
    }

    /// <summary>
    /// Activity log references for the reward card; callers pass them cast to int.
    /// </summary>
    public enum ActivityLogReference
    {
        /// <summary>A reward card was reported stolen or lost.</summary>
        RewardCard_ReportStolenOrLost = 1
    }

    /// <summary>
    /// Activity log types for the descendants statistics; callers pass them cast to int.
    /// </summary>
    public enum ActivityLogType
    {
        /// <summary>A sort or selection on the descendants statistics.</summary>
        DescendantsStats = 1,
        /// <summary>A search on the descendants statistics.</summary>
        DescendantsStatsSearch = 2
    }

    /// <summary>
    /// Activity types of the side menu; callers pass them cast to int.
    /// </summary>
    public enum ActivityTypes
    {
        /// <summary>A side menu button was used.</summary>
        SideMenu = 1
    }

    /// <summary>
    /// Custom activities of the incident screens; callers pass them cast to int.
    /// </summary>
    public enum CustomActivity
    {
        /// <summary>The search text changed.</summary>
        Search = 1,
        /// <summary>A button or row was touched.</summary>
        Touch = 2
    }

    /// <summary>
    /// Event hub activity identifiers written to the activity log.
    /// </summary>
    public enum EventHub
    {
        /// <summary>A menu or pathway button was clicked.</summary>
        ButtonClickId = 1
    }

    #endregion

    #region Screens

    /// <summary>
    /// Brandings whose name the screens compare with Options.BrandingName.
    /// </summary>
    public enum Branding
    {
        /// <summary>The Loungers branding.</summary>
        Loungers
    }

    /// <summary>
    /// Generic configuration keys of the menu tiles; callers cast them to int and compare them with
    /// Generic_Configuration.Generic_Configuration_Key_Id. Each is the key the other menu layouts
    /// write as a number for the same tile (e.g. Courses 427).
    /// </summary>
    public enum GenericKeys
    {
        /// <summary>Appraisals tile.</summary>
        Appraisals = 415,
        /// <summary>Authorisations tile.</summary>
        Authorisations = 436,
        /// <summary>Career pathway tile.</summary>
        CareerPathway = 445,
        /// <summary>Certificates tile.</summary>
        Certificates = 437,
        /// <summary>Dashboard tile.</summary>
        Dashboard = 188,
        /// <summary>Emotions tile.</summary>
        Emotions = 232,
        /// <summary>Events tile.</summary>
        Events = 215,
        /// <summary>Incidents tile.</summary>
        Incidents = 435,
        /// <summary>Messages tile.</summary>
        Messages = 428,
        /// <summary>Bookshelf tile.</summary>
        MyBookshelf = 431,
        /// <summary>Courses tile.</summary>
        MyCourses = 427,
        /// <summary>My events tile.</summary>
        MyEvents = 769,
        /// <summary>News tile.</summary>
        News = 432,
        /// <summary>Reward card tile.</summary>
        RewardCard = 386,
        /// <summary>Rota tile.</summary>
        Rota = 230,
        /// <summary>Site statistics tile.</summary>
        SiteStatistics = 430,
        /// <summary>Social learning tile.</summary>
        SocialLearning = 179,
        /// <summary>Statistics tile.</summary>
        Statistics = 429,
        /// <summary>Surveys tile.</summary>
        Surveys = 278,
        /// <summary>Task sheet tile.</summary>
        TaskSheet = 240,
        /// <summary>Training record tile.</summary>
        TrainingRecord = 433,
        /// <summary>User profile tile.</summary>
        UserProfile = 438,
        /// <summary>Videos tile.</summary>
        Videos = 434
    }

    /// <summary>
    /// Layout of a landing page (LandingPageData.PageType).
    /// </summary>
    public enum LandingPageType
    {
        /// <summary>Plain text.</summary>
        Text,
        /// <summary>Text with an image.</summary>
        TextImage,
        /// <summary>Rich (HTML) text.</summary>
        RichText,
        /// <summary>An information page.</summary>
        Info,
        /// <summary>A list of items.</summary>
        List,
        /// <summary>Text, a list of items and a button at the bottom.</summary>
        TextListItemsBottomButton,
        /// <summary>A grid of images.</summary>
        GridViewImages,
        /// <summary>A web page.</summary>
        WebView,
        /// <summary>A site finder.</summary>
        SiteFinder,
        /// <summary>A page of its own.</summary>
        Page
    }

    /// <summary>
    /// Kind of message being composed.
    /// </summary>
    public enum MessageType
    {
        /// <summary>A new message.</summary>
        Normal,
        /// <summary>A reply to a message.</summary>
        Reply,
        /// <summary>A message forwarded on.</summary>
        Forward
    }

    /// <summary>
    /// Product brands whose name the screens compare with Options.BrandingName.
    /// </summary>
    public enum ProductBrand
    {
        /// <summary>The MIRIVO Systems brand.</summary>
        MIRIVOSystems
    }

    /// <summary>
    /// Appraisal question types whose name the screens compare with AppraisalQuestions.QuestionType.
    /// </summary>
    public enum QuestionType
    {
        /// <summary>A question that picks the appraiser.</summary>
        AppraiserPicker
    }

    #endregion
}
