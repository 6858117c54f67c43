/*
 * Holds the shell's per-brand display and behaviour settings: landing pages, login, menus,
 * pathways, news, social learning, videos, bookshelf and status bar. Almost every member is a
 * plain property over a private field, returned as stored with no checks, so unset references read
 * null and structs read their default. SetDefaults replaces LandingDataPages with five fixed pages
 * and reads ConsoleRootUrl from an environment variable, which is null when that variable is
 * unset. Several colours keep a nullable override that falls back, on every read, to a base
 * colour. SurveyInfoData and TextConfig build their value on first read, and two getters also test
 * the running platform.
 */
using System;
using System.Collections.Generic;
using Xamarin.Forms;
using Xamarin.Forms.Maps;

namespace Bravatec.Xamarin.Shell {
public partial class Options : Bravatec.Xamarin.Forms.Options {
    /// <summary>
    /// Default pathway id is 2, used until a configuration sets another value.
    /// </summary>
    private int i_PathwayId = 2;
    /// <summary>
    /// Starts false and is reached only through ExcludePathwayCourses, whose getter and setter pass
    /// the value straight through without any extra logic.
    /// </summary>
    private bool b_ExcludePathwayCourses = false;
    /// <summary>
    /// Null until a configuration assigns it; BrandingName returns whatever string was stored,
    /// including an empty one, without trimming or checking.
    /// </summary>
    private string s_BrandingName;
    /// <summary>
    /// Only one operand of the ShowNavBarMenu getter. On iOS the getter is true whatever this
    /// holds, so storing false there has no visible effect. Worked cases: Android with false stored
    /// reads false, Android with true reads true, and iOS with false still reads true.
    /// </summary>
    private bool _showNavBarMenu;
    /// <summary>
    /// Starts false; SimpleLoginPage reads and writes it directly.
    /// </summary>
    private bool _simpleLoginPage = false;
    /// <summary>
    /// Default margin: 30 left, 0 top, 30 right, 15 bottom.
    /// </summary>
    private Thickness _LandingLogoMargin = new Thickness(30, 0, 30, 15);
    /// <summary>
    /// Holds the value assigned to ShowNavbarButtons. That getter ORs it with an iOS check, so a
    /// stored true reads back true on every platform, while a stored false reads back true only on
    /// iOS and false elsewhere.
    /// </summary>
    private bool _hideNavBarButtons = false;
    /// <summary>
    /// Starts false and is exposed through HideLoginHeader with no extra logic.
    /// </summary>
    private bool b_HideLoginHeader = false;
    /// <summary>
    /// This field is public and is also wrapped by HideFooters, so writing either one changes the
    /// same storage and each sees the other's change at once. It is separate from
    /// HideFooterOnLoginPage, which has its own flag.
    /// </summary>
    public bool b_HideFooters = false;
    /// <summary>
    /// Null until set, and returned unchanged by LandingPageLoginText.
    /// </summary>
    private string s_LandingPageLoginText;
    /// <summary>
    /// The stored text is used exactly as given; no default wording is supplied here, and nothing
    /// falls back to TextConfig.
    /// </summary>
    public string LandingPageLoginText { get { return s_LandingPageLoginText; } set { s_LandingPageLoginText = value; } }
    /// <summary>
    /// These landing-page login colours hold the Color struct's default until a brand assigns them.
    /// Unlike the nullable colours further down, they never fall back to any other colour when
    /// unset.
    /// </summary>
    private Color c_LandingPageLoginBackgroundColor;
    public Color LandingPageLoginBackgroundColor { get { return c_LandingPageLoginBackgroundColor; } set { c_LandingPageLoginBackgroundColor = value; } }
    /// <summary>
    /// Text colour for the landing login control, stored and returned with no link to
    /// LandingPageLoginBackgroundColor.
    /// </summary>
    private Color c_LandingPageLoginTextColor;
    public Color LandingPageLoginTextColor { get { return c_LandingPageLoginTextColor; } set { c_LandingPageLoginTextColor = value; } }
    /// <summary>
    /// Another plain colour with no fallback; reading it before assignment gives the Color default
    /// value.
    /// </summary>
    private Color c_LandingPageBusinessSolutions;
    public Color LandingPageBusinessSolutions { get { return c_LandingPageBusinessSolutions; } set { c_LandingPageBusinessSolutions = value; } }

    /// <summary>
    /// Tile actions are looked up by string key. The field starts null, so callers must assign it
    /// before using it.
    /// </summary>
    private Dictionary<string, Action> _tileClicks;
    /// <summary>
    /// The getter returns the stored dictionary itself, not a copy. Entries added through it
    /// therefore change the map this Options object holds. Reading an absent key with the indexer
    /// throws KeyNotFoundException, while TryGetValue returns false instead.
    /// </summary>
    public Dictionary<string, Action> TileClicks { get { return _tileClicks; } set { _tileClicks = value; } }
    /// <summary>
    /// Sets the defaults.
    /// </summary>
    protected override void SetDefaults () {
      // Replaces any list already assigned, rather than adding to it. Pages stay in the order
      // listed here. Each header image and tile icon is loaded from an embedded resource, so its
      // name must match the resource path in this assembly exactly.
      LandingDataPages = new List<Bravatec.Xamarin.Forms.LandingPageData> () {
        new Bravatec.Xamarin.Forms.LandingPageData(){ 
          // Each landing page is given its own copy of the text, so editing one page's TextContent
          // leaves the others unchanged. The two newline characters make a blank line between the
          // paragraphs. Title is the visible name, and ClassId is a separate value: for this page
          // they are "About" and "What we do".
          TextContent = "BRAVATEC Online are creators of online and interactive services, which include Web Design & Development, Database Design, Web Service Development, Software Development and Mobile App Development. \n\nWe also offer products such as the Appraisals System, Intranet Service, Custom Course Creator, Incident Reporting Tool, Career Pathway and our well-established product, the e-Learning Console. Over fifty companies have already benefitted from our online services, and our aim is to help you maximise your potential and run the best business possible.",
          Title = "About",
          PageType = Bravatec.Xamarin.Forms.LandingPageType.Text,
          HeaderImage = ImageSource.FromResource ("Bravatec.Xamarin.Shell.Images.landingImg.jpg"),
          HeaderBackgroundColor = Color.Transparent,
          ClassId = "What we do"
        },
        new Bravatec.Xamarin.Forms.LandingPageData(){
          ListItems = new Dictionary<string, ImageSource>(){
            {"Courses",ImageSource.FromResource ("Bravatec.Xamarin.Shell.Images.menu_courses_grey.png")},
            {"Messages",ImageSource.FromResource ("Bravatec.Xamarin.Shell.Images.menu_messages_grey.png")},
            {"Stats",ImageSource.FromResource ("Bravatec.Xamarin.Shell.Images.menu_stats_grey.png")},
            {"Events",ImageSource.FromResource ("Bravatec.Xamarin.Shell.Images.menu_events_grey.png")},
            {"Site Stats",ImageSource.FromResource ("Bravatec.Xamarin.Shell.Images.menu_site_stats_grey.png")},
            {"Bookshelf",ImageSource.FromResource ("Bravatec.Xamarin.Shell.Images.menu_bookshelf_grey.png")},
            {"News",ImageSource.FromResource ("Bravatec.Xamarin.Shell.Images.menu_news_grey.png")},
            {"Training Record",ImageSource.FromResource ("Bravatec.Xamarin.Shell.Images.menu_trainingrecord_grey.png")},
            {"Videos",ImageSource.FromResource ("Bravatec.Xamarin.Shell.Images.menu_videos_grey.png")},
            {"Social Learning",ImageSource.FromResource ("Bravatec.Xamarin.Shell.Images.menu_sociallearning_grey.png")},
            {"Accidents & Incidents",ImageSource.FromResource ("Bravatec.Xamarin.Shell.Images.menu_incidents_accidents_grey.png")},
            {"Authorisations",ImageSource.FromResource ("Bravatec.Xamarin.Shell.Images.menu_authorisations_grey.png")},
            {"Certificates",ImageSource.FromResource ("Bravatec.Xamarin.Shell.Images.menu_certificates_grey.png")},
            {"Appraisals",ImageSource.FromResource ("Bravatec.Xamarin.Shell.Images.menu_appraisals_grey.png")},
            {"Dashboard",ImageSource.FromResource ("Bravatec.Xamarin.Shell.Images.menu_dashboard_grey.png")},
            {"Reward Card",ImageSource.FromResource ("Bravatec.Xamarin.Shell.Images.menu_reward_grey.png")},
            {"Rotas",ImageSource.FromResource ("Bravatec.Xamarin.Shell.Images.menu_rotas_grey.png")},
            {"Surveys",ImageSource.FromResource ("Bravatec.Xamarin.Shell.Images.menu_survey_grey.png")},
          },
          Title = "Features",
          PageType = Bravatec.Xamarin.Forms.LandingPageType.GridViewImages,
          ButtonTextColor = Color.Black,
          ClassId = "App features"
        },
        new Bravatec.Xamarin.Forms.LandingPageData(){
          TextContent = "BRAVATEC Online are creators of online and interactive services, which include Web Design & Development, Database Design, Web Service Development, Software Development and Mobile App Development.  \n\nWe also offer products such as the Appraisals System, Intranet Service, Custom Course Creator, Incident Reporting Tool, Career Pathway and our well-established product, the e-Learning Console. Over fifty companies have already benefitted from our online services, and our aim is to help you maximise your potential and run the best business possible.",
          Title = "Store finder",
          PageType = Bravatec.Xamarin.Forms.LandingPageType.WebView,
          HeaderImage = ImageSource.FromResource ("Bravatec.Xamarin.Shell.Images.landingImg.jpg"),
          HeaderBackgroundColor = Color.Transparent,
          ConvertLinks = false,
          ClassId = "Store finder"
        },
        new Bravatec.Xamarin.Forms.LandingPageData(){
          TextContent = "BRAVATEC Online are creators of online and interactive services, which include Web Design & Development, Database Design, Web Service Development, Software Development and Mobile App Development. \n\nWe also offer products such as the Appraisals System, Intranet Service, Custom Course Creator, Incident Reporting Tool, Career Pathway and our well-established product, the e-Learning Console. Over fifty companies have already benefitted from our online services, and our aim is to help you maximise your potential and run the best business possible.",
          Title = "Contact Us",
          PageType = Bravatec.Xamarin.Forms.LandingPageType.Text,
          HeaderImage = ImageSource.FromResource ("Bravatec.Xamarin.Shell.Images.landingImg.jpg"),
          HeaderBackgroundColor = Color.Transparent,
          ClassId = "Contact us"
        },
        new Bravatec.Xamarin.Forms.LandingPageData() {
          TextContent = "BRAVATEC Online are creators of online and interactive services, which include Web Design & Development, Database Design, Web Service Development, Software Development and Mobile App Development. \n\nWe also offer products such as the Appraisals System, Intranet Service, Custom Course Creator, Incident Reporting Tool, Career Pathway and our well-established product, the e-Learning Console. Over fifty companies have already benefitted from our online services, and our aim is to help you maximise your potential and run the best business possible.",
          Title = "Game",
          PageType = Bravatec.Xamarin.Forms.LandingPageType.Text,
          HeaderImage = ImageSource.FromResource ("Bravatec.Xamarin.Shell.Images.landingImg.jpg"),
          HeaderBackgroundColor = Color.Transparent,
          ClassId = "Game"
        }
      };
      // The learning console's address is the setting BRAVATEC_CONSOLE_URL.
      ConsoleRootUrl = Environment.GetEnvironmentVariable ("BRAVATEC_CONSOLE_URL");
    }

    #region pathways
    /// <summary>
    /// Gets or sets the pathway id.
    /// </summary>
    /// <value>The pathway id.</value>
    public int PathwayId { get { return i_PathwayId; } set { i_PathwayId = value; } }
    /// <summary>
    /// Gets or sets the exclude pathway courses.
    /// </summary>
    /// <value>The exclude pathway courses.</value>
    public bool ExcludePathwayCourses { get { return b_ExcludePathwayCourses; } set { b_ExcludePathwayCourses = value; } }
    /// <summary>
    /// Gets or sets the branding name.
    /// </summary>
    /// <value>The name of the branding.</value>
    public string BrandingName { get { return s_BrandingName; } set { s_BrandingName = value; } }
    /// <summary>
    /// Gets or sets a value indicating whether this <see cref="Bravatec.Xamarin.Shell.Options"/> show nav bar menu.
    /// </summary>
    /// <value><c>true</c> if show nav bar menu; otherwise, <c>false</c>.</value>
    public bool ShowNavBarMenu { get { return Device.OS != TargetPlatform.Windows && Device.OS != TargetPlatform.WinPhone && Device.OS == TargetPlatform.iOS || _showNavBarMenu; } set { _showNavBarMenu = value; } }
    /// <summary>
    /// Gets or sets a value indicating whether this <see cref="Bravatec.Xamarin.Shell.Options"/> simple login page.
    /// </summary>
    /// <value><c>true</c> if simple login page; otherwise, <c>false</c>.</value>
    public bool SimpleLoginPage { get { return _simpleLoginPage; } set { _simpleLoginPage = value; } }
    /// <summary>
    /// Gets or sets the landing logo margin.
    /// </summary>
    /// <value>The landing logo margin.</value>
    public Thickness LandingLogoMargin { get { return _LandingLogoMargin; } set { _LandingLogoMargin = value; } }
    /// <summary>
    /// Gets or sets a value indicating whether this <see cref="Bravatec.Xamarin.Shell.Options"/> show navbar buttons.
    /// </summary>
    /// <value><c>true</c> if show navbar buttons; otherwise, <c>false</c>.</value>
    public bool ShowNavbarButtons { get { return Device.OS == TargetPlatform.iOS || _hideNavBarButtons; } set { _hideNavBarButtons = value; } }
    /// <summary>
    /// Gets or sets a value indicating whether this <see cref="Bravatec.Xamarin.Shell.Options"/> hide login header.
    /// </summary>
    /// <value><c>true</c> if hide login header; otherwise, <c>false</c>.</value>
    public bool HideLoginHeader { get { return b_HideLoginHeader; } set { b_HideLoginHeader = value; } }
    /// <summary>
    /// Gets or sets a value indicating whether this <see cref="Bravatec.Xamarin.Shell.Options"/> hide footers.
    /// </summary>
    /// <value><c>true</c> if hide footers; otherwise, <c>false</c>.</value>
    public bool HideFooters { get { return b_HideFooters; } set { b_HideFooters = value; } }

    /// <summary>
    /// Starts null until assigned; nothing in this class sets it.
    /// </summary>
    ColumnDefinition _landingPageButtonColumnTemplate;
    /// <summary>
    /// Gets the landing page button column template.
    /// </summary>
    /// <value>The landing page button column template.</value>
    public ColumnDefinition LandingPageButtonColumnTemplate { get { return _landingPageButtonColumnTemplate; } set { _landingPageButtonColumnTemplate = value; } }
    /// <summary>
    /// Null until SetDefaults runs or a value is assigned. SetDefaults stores a new list through
    /// LandingDataPages in this order: About, Features, Store finder, Contact Us and Game. Because
    /// the list is replaced and not appended to, anything a configuration assigned earlier is lost
    /// when SetDefaults runs later.
    /// </summary>
    List<Bravatec.Xamarin.Forms.LandingPageData> l_LandingDataPages;
    /// <summary>
    /// Gets the landing data pages.
    /// </summary>
    /// <value>The landing data pages.</value>
    public List<Bravatec.Xamarin.Forms.LandingPageData> LandingDataPages { get { return l_LandingDataPages; } set { l_LandingDataPages = value; } }


    /// <summary>
    /// Null until set. It is kept apart from LandingPageHeaderImage, LandingHeaderLogo and each
    /// page's own HeaderImage; nothing here links them.
    /// </summary>
    ImageSource is_LandingPageImage;
    public ImageSource LandingPageImage { get { return is_LandingPageImage; } set { is_LandingPageImage = value; } }
    /// <summary>
    /// Stored as free text, so the number is not checked for format or length. It keeps its own
    /// colour in LandingPageSupportNumberTextColor.
    /// </summary>
    string s_LandingPageSupportNumber;
    public string LandingPageSupportNumber { get { return s_LandingPageSupportNumber; } set { s_LandingPageSupportNumber = value; } }
    /// <summary>
    /// Holds the Color default until set. The pages built in SetDefaults set their own
    /// HeaderBackgroundColor to Transparent, and that value is independent of this one.
    /// </summary>
    Color _landingPageHeaderBackgroundColor;
    public Color LandingPageHeaderBackgroundColor { get { return _landingPageHeaderBackgroundColor; } set { _landingPageHeaderBackgroundColor = value; } }
    /// <summary>
    /// Text colour paired with LandingPageSupportNumber; neither property reads the other.
    /// </summary>
    Color s_LandingPageSupportNumberTextColor;
    public Color LandingPageSupportNumberTextColor { get { return s_LandingPageSupportNumberTextColor; } set { s_LandingPageSupportNumberTextColor = value; } }
    /// <summary>
    /// Any string is accepted, with no check that it is a well-formed email address; it is null
    /// until set.
    /// </summary>
    string s_LandingPageSupportEmail;
    public string LandingPageSupportEmail { get { return s_LandingPageSupportEmail; } set { s_LandingPageSupportEmail = value; } }
    /// <summary>
    /// Colour paired with LandingPageSupportEmail, returned as stored.
    /// </summary>
    Color s_LandingPageSupportEmailTextColor;
    public Color LandingPageSupportEmailTextColor { get { return s_LandingPageSupportEmailTextColor; } set { s_LandingPageSupportEmailTextColor = value; } }

    /// <summary>
    /// Message text and its colour at the next field form a pair; both start unset, null and Color
    /// default.
    /// </summary>
    string s_LandingPageSupportTeamMessage;
    public string LandingPageSupportTeamMessage { get { return s_LandingPageSupportTeamMessage; } set { s_LandingPageSupportTeamMessage = value; } }
    Color c_LandingPageSupportTeamMessageTextColor;
    public Color LandingPageSupportTeamMessageTextColor { get { return c_LandingPageSupportTeamMessageTextColor; } set { c_LandingPageSupportTeamMessageTextColor = value; } }



    /// <summary>
    /// Starts false. SetDefaults fills LandingDataPages but never touches this flag, so a populated
    /// page list and HasLandingPage being true are independent facts.
    /// </summary>
    bool b_hasLandingPage;
    public bool HasLandingPage { get { return b_hasLandingPage; } set { b_hasLandingPage = value; } }

    /// <summary>
    /// Holds the enum's zero value until a configuration chooses a position.
    /// </summary>
    LandingPageLoginButtonPosition _landingPageLoginButtonPosition;
    public LandingPageLoginButtonPosition LandingPageLoginButtonPosition { get { return _landingPageLoginButtonPosition; } set { _landingPageLoginButtonPosition = value; } }
    /// <summary>
    /// Row collections like this one start null. A layout that reads them must handle null, or a
    /// value must be assigned first.
    /// </summary>
    RowDefinitionCollection _landingPageLoginButtonRows;
    /// <summary>
    /// Returns the stored collection itself; a caller that adds rows through it changes this
    /// object's collection.
    /// </summary>
    public RowDefinitionCollection LandingPageLoginButtonRows { get { return _landingPageLoginButtonRows; } set { _landingPageLoginButtonRows = value; } }
    /// <summary>
    /// Zero until set. No check ties it to the number of rows in LandingPageLoginButtonRows, so a
    /// position past the last row is accepted here.
    /// </summary>
    int _landingPageLoginButtonRowPosition;
    public int LandingPageLoginButonRowPositon { get { return _landingPageLoginButtonRowPosition; } set { _landingPageLoginButtonRowPosition = value; } }
    /// <summary>
    /// Spacing is a whole number, zero until set, and is not range-checked.
    /// </summary>
    int _landingPageLoginButtonSpacing;
    public int LandingPageLoginButtonSpacing { get { return _landingPageLoginButtonSpacing; } set { _landingPageLoginButtonSpacing = value; } }
    Color c_LandingPageLoginButtonBackground;
    public Color LandingPageLoginButtonBackground { get { return c_LandingPageLoginButtonBackground; } set { c_LandingPageLoginButtonBackground = value; } }
    Color c_LandingPageLoginButtonBorderColor;
    public Color LandingPageLoginButtonBorderColor { get { return c_LandingPageLoginButtonBorderColor; } set { c_LandingPageLoginButtonBorderColor = value; } }
    /// <summary>
    /// The radius is an int while the border width at the next field is a double, so fractional
    /// widths such as 0.5 can be stored but fractional radii cannot.
    /// </summary>
    int c_LandingPageLoginButtonBorderRadius;
    public int LandingPageLoginButtonBorderRadius { get { return c_LandingPageLoginButtonBorderRadius; } set { c_LandingPageLoginButtonBorderRadius = value; } }
    /// <summary>
    /// Zero until set, so no width is stored by default.
    /// </summary>
    double c_LandingPageLoginButtonBorderWidth;
    public double LandingPageLoginButtonBorderWidth { get { return c_LandingPageLoginButtonBorderWidth; } set { c_LandingPageLoginButtonBorderWidth = value; } }
    /// <summary>
    /// Both background colours here hold the Color default until assigned, with no fallback.
    /// </summary>
    Color c_LandingDetailsBackgroundColor;
    public Color LandingDetailsBackgroundColor { get { return c_LandingDetailsBackgroundColor; } set { c_LandingDetailsBackgroundColor = value; } }
    Color c_LandingPageBackgroundColor;
    public Color LandingPageBackgroundColor { get { return c_LandingPageBackgroundColor; } set { c_LandingPageBackgroundColor = value; } }
    /// <summary>
    /// Four rows by default: 84 units absolute, one star share, 68 units absolute, then a row sized
    /// to its content. Worked example: on a 640-unit-tall grid whose auto row needs 40, the star
    /// row gets 640 minus 84 minus 68 minus 40, which is 448. Each Options instance builds its own
    /// collection, and assigning LandingPageRows replaces it outright.
    /// </summary>
    RowDefinitionCollection _landingPageRows = new RowDefinitionCollection { new RowDefinition { Height = new GridLength(84, GridUnitType.Absolute) }, new RowDefinition { Height = new GridLength(1, GridUnitType.Star) }, new RowDefinition { Height = new GridLength(68, GridUnitType.Absolute) }, new RowDefinition { Height = new GridLength(1, GridUnitType.Auto) } };
    public RowDefinitionCollection LandingPageRows { get { return _landingPageRows; } set { _landingPageRows = value; } }
    /// <summary>
    /// A separate slot from LandingPageImage and LandingHeaderLogo; each is null until set and
    /// nothing here copies one into another.
    /// </summary>
    ImageSource _landingPageHeaderImage;
    public ImageSource LandingPageHeaderImage { get { return _landingPageHeaderImage; } set { _landingPageHeaderImage = value; } }
    #endregion


    /// <summary>
    /// SetDefaults fills this from an environment variable, so it is null when that variable is
    /// unset. A value assigned after SetDefaults stays until SetDefaults runs again.
    /// </summary>
    string s_ConsoleRootUrl;
    /// <summary>
    /// Gets or sets the console root URL.
    /// </summary>
    /// <value>The console root URL.</value>
    public string ConsoleRootUrl { get { return s_ConsoleRootUrl; } set { s_ConsoleRootUrl = value; } }
    /// <summary>
    /// Gets or sets the menu layout.
    /// </summary>
    /// <value>The menu layout.</value>
    public string MenuLayoutOLD { get { return s_MenuLayout; } set { s_MenuLayout = value; } }
    /// <summary>
    /// Gets a value indicating whether this <see cref="Bravatec.Xamarin.Shell.Options"/> faded menu buttons.
    /// </summary>
    /// <value><c>true</c> if faded buttons; otherwise, <c>false</c>.</value>
    public bool FadedMenuButtons { get { return NonFadedButtons != null && NonFadedButtons.Count > 0 ? true : false; } }
    /// <summary>
    /// Drives FadedMenuButtons. A null or empty list makes that property false; a list with even
    /// one name makes it true. Worked cases: null gives false, an empty list gives false, and a
    /// list holding "News" gives true.
    /// </summary>
    List<string> l_NonFadedButtons;
    public List<string> NonFadedButtons { get { return l_NonFadedButtons; } set { l_NonFadedButtons = value; } }
    /// <summary>
    /// Reached only through MenuLayoutOLD, which reads and writes it directly.
    /// </summary>
    string s_MenuLayout;
    /// <summary>
    /// Default login entry text size is 16.
    /// </summary>
    double d_LoginEntryTextSize = 16;
    /// <summary>
    /// The size is returned as stored; zero or negative values are not rejected here.
    /// </summary>
    public double LoginEntryTextSize { get { return d_LoginEntryTextSize; } set { d_LoginEntryTextSize = value; } }
    /// <summary>
    /// The login, menu and landing header logos are three independent slots, each null until a
    /// brand sets it; none falls back to another.
    /// </summary>
    ImageSource imgs_LoginHeaderLogo;
    public ImageSource LoginHeaderLogo {
      get { return imgs_LoginHeaderLogo; }
      set { imgs_LoginHeaderLogo = value; }
    }
    /// <summary>
    /// Menu header logo, separate from the login and landing logos.
    /// </summary>
    ImageSource imgs_MenuHeaderLogo;
    public ImageSource MenuHeaderLogo {
      get { return imgs_MenuHeaderLogo; }
      set { imgs_MenuHeaderLogo = value; }
    }
    /// <summary>
    /// Landing header logo, null until set and not read by any getter in this class.
    /// </summary>
    ImageSource imgs_LandingHeaderLogo;
    public ImageSource LandingHeaderLogo {
      get { return imgs_LandingHeaderLogo; }
      set { imgs_LandingHeaderLogo = value; }
    }
    /// <summary>
    /// A single ImageSource even though the name is plural, so any group of logos must arrive as
    /// one image.
    /// </summary>
    ImageSource imgs_FooterLogos;
    public ImageSource FooterLogos {
      get { return imgs_FooterLogos; }
      set { imgs_FooterLogos = value; }
    }
    /// <summary>
    /// The social menu icons pair with FacebookUrl, TwitterUrl and LinkedInUrl, but nothing in this
    /// class ties an icon to its URL.
    /// </summary>
    ImageSource _facebookMenuIcon;
    public ImageSource MenuFacebook {
      get { return _facebookMenuIcon; }
      set { _facebookMenuIcon = value; }
    }
    /// <summary>
    /// Null until set.
    /// </summary>
    ImageSource _twitterMenuIcon;
    public ImageSource MenuTwitter {
      get { return _twitterMenuIcon; }
      set { _twitterMenuIcon = value; }
    }
    /// <summary>
    /// Null until set.
    /// </summary>
    ImageSource _linkedInMenuIcon;
    public ImageSource MenuLinkedIn {
      get { return _linkedInMenuIcon; }
      set { _linkedInMenuIcon = value; }
    }
    /// <summary>
    /// The menu icons from here down are each null until a brand assigns them. The Features grid
    /// built in SetDefaults loads its own grey icons from resources and does not read these
    /// properties.
    /// </summary>
    ImageSource imgs_MenuCourses;
    public ImageSource MenuCourses {
      get { return imgs_MenuCourses; }
      set { imgs_MenuCourses = value; }
    }
    ImageSource imgs_MenuMessages;
    public ImageSource MenuMessages {
      get { return imgs_MenuMessages; }
      set { imgs_MenuMessages = value; }
    }
    ImageSource imgs_MenuStats;
    public ImageSource MenuStats {
      get { return imgs_MenuStats; }
      set { imgs_MenuStats = value; }
    }
    ImageSource imgs_MenuSites;
    public ImageSource MenuSites {
      get { return imgs_MenuSites; }
      set { imgs_MenuSites = value; }
    }
    ImageSource imgs_MenuBookshelf;
    public ImageSource MenuBookshelf {
      get { return imgs_MenuBookshelf; }
      set { imgs_MenuBookshelf = value; }
    }
    ImageSource imgs_MenuNews;
    public ImageSource MenuNews {
      get { return imgs_MenuNews; }
      set { imgs_MenuNews = value; }
    }
    ImageSource imgs_MenuTraining;
    public ImageSource MenuTraining {
      get { return imgs_MenuTraining; }
      set { imgs_MenuTraining = value; }
    }
    ImageSource imgs_MenuVideos;
    public ImageSource MenuVideos {
      get { return imgs_MenuVideos; }
      set { imgs_MenuVideos = value; }
    }
    ImageSource imgs_MenuSocial;
    public ImageSource MenuSocial {
      get { return imgs_MenuSocial; }
      set { imgs_MenuSocial = value; }
    }
    ImageSource imgs_MenuDashboard;
    public ImageSource MenuDashboard {
      get { return imgs_MenuDashboard; }
      set { imgs_MenuDashboard = value; }
    }
    /// <summary>
    /// Null until set; the Features grid in SetDefaults has no tile for this key.
    /// </summary>
    ImageSource imgs_MenuEmotions;
    public ImageSource MenuEmotions {
      get { return imgs_MenuEmotions; }
      set { imgs_MenuEmotions = value; }
    }
    ImageSource imgs_MenuCerts;
    public ImageSource MenuCerts {
      get { return imgs_MenuCerts; }
      set { imgs_MenuCerts = value; }
    }
    ImageSource imgs_MenuIncidents;
    public ImageSource MenuIncidents {
      get { return imgs_MenuIncidents; }
      set { imgs_MenuIncidents = value; }
    }
    ImageSource imgs_MenuEvents;
    public ImageSource MenuEvents {
      get { return imgs_MenuEvents; }
      set { imgs_MenuEvents = value; }
    }
    ImageSource imgs_MenuAppraisals;
    public ImageSource MenuAppraisals {
      get { return imgs_MenuAppraisals; }
      set { imgs_MenuAppraisals = value; }
    }


    /// <summary>
    /// Null until set, like the surrounding menu icons.
    /// </summary>
    ImageSource imgs_MenuAuthorisations;
    public ImageSource MenuAuthorisations {
      get { return imgs_MenuAuthorisations; }
      set { imgs_MenuAuthorisations = value; }
    }


    ImageSource imgs_MenuSurvey;
    public ImageSource MenuSurvey {
      get { return imgs_MenuSurvey; }
      set { imgs_MenuSurvey = value; }
    }
    ImageSource imgs_MenuTaskSheet;
    public ImageSource MenuTaskSheet {
      get { return imgs_MenuTaskSheet; }
      set { imgs_MenuTaskSheet = value; }
    }
    ImageSource imgs_MenuRewardCard;
    public ImageSource MenuRewardCard {
      get { return imgs_MenuRewardCard; }
      set { imgs_MenuRewardCard = value; }
    }
    ImageSource imgs_MenuRotas;
    public ImageSource MenuRotas {
      get { return imgs_MenuRotas; }
      set { imgs_MenuRotas = value; }
    }
    /// <summary>
    /// The four event status images (green, orange, red and none) are independent slots. Any one
    /// left unset reads null while the others are set.
    /// </summary>
    ImageSource imgs_EventStatus_green;
    public ImageSource EventStatus_green {
      get { return imgs_EventStatus_green; }
      set { imgs_EventStatus_green = value; }
    }
    ImageSource imgs_EventStatus_orange;
    public ImageSource EventStatus_orange {
      get { return imgs_EventStatus_orange; }
      set { imgs_EventStatus_orange = value; }
    }
    ImageSource imgs_EventStatus_red;
    public ImageSource EventStatus_red {
      get { return imgs_EventStatus_red; }
      set { imgs_EventStatus_red = value; }
    }
    ImageSource imgs_EventStatus_none;
    public ImageSource EventStatus_none {
      get { return imgs_EventStatus_none; }
      set { imgs_EventStatus_none = value; }
    }
    /// <summary>
    /// Backs the property imgs_Login; null until assigned.
    /// </summary>
    ImageSource imgLogin;
    public ImageSource imgs_Login {
      get { return imgLogin; }
      set { imgLogin = value; }
    }
    /// <summary>
    /// The Chunks and Mojo icons and MyMojo are separate slots, each null until set.
    /// </summary>
    ImageSource img_MenuChunks;
    public ImageSource MenuChunks {
      get { return img_MenuChunks; }
      set { img_MenuChunks = value; }
    }
    ImageSource img_MenuMojo;
    public ImageSource MenuMojo {
      get { return img_MenuMojo; }
      set { img_MenuMojo = value; }
    }
    ImageSource img_myMojo;
    public ImageSource MyMojo {
      get { return img_myMojo; }
      set { img_myMojo = value; }
    }
    ImageSource _menuUserProfile;
    public ImageSource MenuUserProfile {
      get { return _menuUserProfile; }
      set { _menuUserProfile = value; }
    }
    /// <summary>
    /// Image for the "others" menu entry, which goes with OtherPageData and OtherPageTitle; nothing
    /// here links the three.
    /// </summary>
    ImageSource _otherPageImage;
    public ImageSource MenuOthers {
      get { return _otherPageImage; }
      set { _otherPageImage = value; }
    }
    /// <summary>
    /// Pairs by name with the ShowFourth flag, but ShowFourth does not read it and this getter does
    /// not read ShowFourth.
    /// </summary>
    ImageSource _menuFourth;
    public ImageSource MenuFourth { get { return _menuFourth; } set { _menuFourth = value; } }
    ImageSource _butterflyTemplate;
    public ImageSource ButterflyTemplate { get { return _butterflyTemplate; } set { _butterflyTemplate = value; } }
    /// <summary>
    /// Backs MenuCareerPathway and is separate from PathwayMenuIcon further down; both start null.
    /// </summary>
    ImageSource _menuPathway;
    public ImageSource MenuCareerPathway { get { return _menuPathway; } set { _menuPathway = value; } }
    ImageSource _menuEventTrainer;
    public ImageSource MenuEventTrainer { get { return _menuEventTrainer; } set { _menuEventTrainer = value; } }
    /// <summary>
    /// The two download icons sit alongside ShowDownloadButton, which reads neither; all three
    /// start unset.
    /// </summary>
    ImageSource _downloadIcon;
    public ImageSource DownloadIcon { get { return _downloadIcon; } set { _downloadIcon = value; } }
    ImageSource _finishedDownloadIcon;
    public ImageSource FinishedDownloadIcon { get { return _finishedDownloadIcon; } set { _finishedDownloadIcon = value; } }
    /// <summary>
    /// Gets or sets the social media page URLS.
    /// </summary>
    /// <value>The social media page URLS.</value>
    Uri _facebookUrl;
    /// <summary>
    /// Typed as Uri, so a text address must be turned into a Uri before assignment, and a malformed
    /// string fails at that parse, not here. All three URLs are null until set.
    /// </summary>
    public Uri FacebookUrl { get { return _facebookUrl; } set { _facebookUrl = value; } }
    Uri _twitterUrl;
    public Uri TwitterUrl { get { return _twitterUrl; } set { _twitterUrl = value; } }
    Uri _linkedInUrl;
    public Uri LinkedInUrl { get { return _linkedInUrl; } set { _linkedInUrl = value; } }

    /// <summary>
    /// Null until set. Callers must assign a list before reading entries, because nothing creates
    /// one on first read as SurveyInfoData and TextConfig do.
    /// </summary>
    List<OtherData> _otherPageData;
    /// <summary>
    /// Gets the other page titles.
    /// </summary>
    /// <value>The other page titles.</value>
    public List<OtherData> OtherPageData { get { return _otherPageData; } set { _otherPageData = value; } }
    /// <summary>
    /// Gets the other page title.
    /// </summary>
    /// <value>The other page title.</value>
    string _otherPageTitle;
    /// <summary>
    /// Null until set; returned as stored.
    /// </summary>
    public string OtherPageTitle { get { return _otherPageTitle; } set { _otherPageTitle = value; } }
    /// <summary>
    /// Gets the enable message history.
    /// </summary>
    /// <value>The enable message history.</value>
    bool _enableMessageHistory;
    /// <summary>
    /// Starts false.
    /// </summary>
    public bool EnableMessageHistory { get { return _enableMessageHistory; } set { _enableMessageHistory = value; } }
    /// <summary>
    /// Null until set. Unlike TextConfig, none of these title dictionaries is filled with defaults
    /// on first read.
    /// </summary>
    Dictionary<string, string> _pageTitles;
    public Dictionary<string, string> PageTitles { get { return _pageTitles; } set { _pageTitles = value; } }
    /// <summary>
    /// Staff titles, stored separately from PageTitles and UserTitles; null until set.
    /// </summary>
    Dictionary<string, string> _staffTitles;
    public Dictionary<string, string> StaffTitles { get { return _staffTitles; } set { _staffTitles = value; } }
    /// <summary>
    /// User titles; same rule, null until assigned.
    /// </summary>
    Dictionary<string, string> _userTitles;
    public Dictionary<string, string> UserTitles { get { return _userTitles; } set { _userTitles = value; } }
    /// <summary>
    /// Gets the type of the events map.
    /// </summary>
    /// <value>The type of the events map.</value>
    MapType _eventsMapType;
    /// <summary>
    /// Holds MapType.Street, the first member of the Maps enum, until a configuration picks
    /// Satellite or Hybrid.
    /// </summary>
    public MapType EventsMapType { get { return _eventsMapType; } set { _eventsMapType = value; } }
    /// <summary>
    /// Null until set.
    /// </summary>
    string _socialPostItemText;
    public string SocialPostItemText { get { return _socialPostItemText; } set { _socialPostItemText = value; } }
    /// <summary>
    /// Gets a value indicating whether this <see cref="Bravatec.Xamarin.Shell.Options"/> move events page switch bottom.
    /// </summary>
    /// <value><c>true</c> if move events page switch bottom; otherwise, <c>false</c>.</value>
    bool _moveEventsPageSwitchBottom;
    /// <summary>
    /// Starts false; a plain flag with no platform check.
    /// </summary>
    public bool MoveEventsPageSwitchBottom { get { return _moveEventsPageSwitchBottom; } set { _moveEventsPageSwitchBottom = value; } }
    /// <summary>
    /// Gets a value indicating whether this <see cref="Bravatec.Xamarin.Shell.Options"/> show stats button user profile.
    /// </summary>
    /// <value><c>true</c> if show stats button user profile; otherwise, <c>false</c>.</value>
    bool _showStatsButtonUserProfile;
    /// <summary>
    /// Starts false. It is independent of ShowStatsOnProfilePage, so both, either or neither may be
    /// true.
    /// </summary>
    public bool ShowStatsButtonUserProfile { get { return _showStatsButtonUserProfile; } set { _showStatsButtonUserProfile = value; } }
    /// <summary>
    /// Gets a value indicating whether this <see cref="Bravatec.Xamarin.Shell.Options"/> hide social dislike.
    /// </summary>
    /// <value><c>true</c> if hide social dislike; otherwise, <c>false</c>.</value>
    bool _hideSocialDislike;
    /// <summary>
    /// Starts false.
    /// </summary>
    public bool HideSocialDislike { get { return _hideSocialDislike; } set { _hideSocialDislike = value; } }
    /// <summary>
    /// Holds the VideoTab enum's zero value until set; it is exposed as InitalVideoTab.
    /// </summary>
    VideoTab _initialVideoTab;
    public VideoTab InitalVideoTab { get { return _initialVideoTab; } set { _initialVideoTab = value; } }
    /// <summary>
    /// Gets a value indicating whether this <see cref="Bravatec.Xamarin.Shell.Options"/> enable recipientposition tab user profile.
    /// </summary>
    /// <value><c>true</c> if enable recipientposition tab user profile; otherwise, <c>false</c>.</value>
    bool _enableRecipientPositionTabUserProfile;
    /// <summary>
    /// Starts false.
    /// </summary>
    public bool EnableRecipientPositionTabUserProfile { get { return _enableRecipientPositionTabUserProfile; } set { _enableRecipientPositionTabUserProfile = value; } }
    /// <summary>
    /// Holds the EventMapPosition enum's zero value until set.
    /// </summary>
    EventMapPosition _eventMapPosition;
    public EventMapPosition EventsMapPosition { get { return _eventMapPosition; } set { _eventMapPosition = value; } }
    bool _showStatsOnProfilePage;
    public bool ShowStatsOnProfilePage { get { return _showStatsOnProfilePage; } set { _showStatsOnProfilePage = value; } }
    /// <summary>
    /// Starts false; ShowLoginNameInFooter reads and writes it directly.
    /// </summary>
    bool b_ShowLoginNameInFooter;
    /// <summary>
    /// Toggle for the login name in footer
    /// </summary>
    /// <value><c>true</c> if show login name in footer; otherwise, <c>false</c>.</value>
    public bool ShowLoginNameInFooter { get { return b_ShowLoginNameInFooter; } set { b_ShowLoginNameInFooter = value; } }
    /// <summary>
    /// Starts false.
    /// </summary>
    bool _ShowDownloadButton;
    public bool ShowDownloadButton { get { return _ShowDownloadButton; } set { _ShowDownloadButton = value; } }
    /// <summary>
    /// May be null inside this class even though the SurveyInfoData getter never returns null; only
    /// the getter creates the instance.
    /// </summary>
    Bravatec.Xamarin.Forms.SurveyInfoData _surveyInfoData;
    public Bravatec.Xamarin.Forms.SurveyInfoData SurveyInfoData {
      get {
        // Created on first read, so this getter never returns null. Setting null only discards the
        // current instance; the next read creates a fresh, empty one.
        if (_surveyInfoData == null) {
          _surveyInfoData = new Bravatec.Xamarin.Forms.SurveyInfoData ();
        }
        return _surveyInfoData;
      }
      set { _surveyInfoData = value; }
    }
    /// <summary>
    /// Starts false.
    /// </summary>
    bool _hasEventImage;
    public bool HasEventImage {
      get { return _hasEventImage; }
      set { _hasEventImage = value; }
    }
    /// <summary>
    /// Login and landing background images are separate slots; UseImageAsBackground is a separate
    /// flag and reads neither.
    /// </summary>
    ImageSource _loginBackgroundImageSource;
    public ImageSource LoginBackgroundImageSource {
      get { return _loginBackgroundImageSource; }
      set { _loginBackgroundImageSource = value; }
    }
    ImageSource _landingBackgroundImageSource;
    public ImageSource LandingBackgroundImageSource {
      get { return _landingBackgroundImageSource; }
      set { _landingBackgroundImageSource = value; }
    }
    /// <summary>
    /// Gets a value indicating whether this <see cref="Bravatec.Xamarin.Shell.Options"/> hide footer on login page.
    /// </summary>
    /// <value><c>true</c> if hide footer on login page; otherwise, <c>false</c>.</value>
    bool _hideFooterOnLoginPage;
    /// <summary>
    /// Separate from HideFooters: setting one leaves the other unchanged.
    /// </summary>
    public bool HideFooterOnLoginPage { get { return _hideFooterOnLoginPage; } set { _hideFooterOnLoginPage = value; } }
    /// <summary>
    /// Complete and not-complete progress colours both hold the Color default until set.
    /// </summary>
    Color _progressBarCompleteColor;
    public Color ProgressBarCompleteColor { get { return _progressBarCompleteColor; } set { _progressBarCompleteColor = value; } }
    Color _progressBarNotCompleteColor;
    public Color ProgressBarNotCompleteColor { get { return _progressBarNotCompleteColor; } set { _progressBarNotCompleteColor = value; } }
    Color _loginPageIndicatorColor;
    public Color LoginPageIndicatorColor { get { return _loginPageIndicatorColor; } set { _loginPageIndicatorColor = value; } }
    /// <summary>
    /// Until set this is the GridLength default, which is zero with the Absolute unit, so the row
    /// has no height unless a brand assigns one.
    /// </summary>
    GridLength _loginHeaderRow;
    public GridLength LoginHeaderRow { get { return _loginHeaderRow; } set { _loginHeaderRow = value; } }
    /// <summary>
    /// Zero until set.
    /// </summary>
    int _logoutButtonRowHeight;
    public int LogoutButtonRowHeight { get { return _logoutButtonRowHeight; } set { _logoutButtonRowHeight = value; } }
    ImageSource _menuBackgroundImage;
    public ImageSource MenuBackgroundImage { get { return _menuBackgroundImage; } set { _menuBackgroundImage = value; } }
    /// <summary>
    /// Holds the list assigned to IncludedMenuTiles and is null until then, so readers must handle
    /// null.
    /// </summary>
    List<string> _excludedMenuTiles;
    public List<string> IncludedMenuTiles { get { return _excludedMenuTiles; } set { _excludedMenuTiles = value; } }
    Color _userProfileBackgroundColor;
    public Color UserProfileBackgroundColor { get { return _userProfileBackgroundColor; } set { _userProfileBackgroundColor = value; } }
    Color _editButtonTextColor;
    public Color EditButtonTextColor { get { return _editButtonTextColor; } set { _editButtonTextColor = value; } }
    Color _editButtonBorderColor;
    public Color EditButtonBorderColor { get { return _editButtonBorderColor; } set { _editButtonBorderColor = value; } }
    Color _rememberMeTextColor;
    public Color RememberMeTextColor { get { return _rememberMeTextColor; } set { _rememberMeTextColor = value; } }
    /// <summary>
    /// The getter returns the array itself, so writing an element through it changes the stored
    /// palette. It is null until set, and no length is required.
    /// </summary>
    Color[] _colorPalette;
    public Color[] ColorPalette { get { return _colorPalette; } set { _colorPalette = value; } }
    bool _showLogoutButtonOnMenu;
    public bool ShowLogoutButtonOnMenu { get { return _showLogoutButtonOnMenu; } set { _showLogoutButtonOnMenu = value; } }
    /// <summary>
    /// Null until set.
    /// </summary>
    RowDefinition _menuHeaderRow;
    public RowDefinition MenuHeaderRow { get { return _menuHeaderRow; } set { _menuHeaderRow = value; } }
    /// <summary>
    /// Zero until set.
    /// </summary>
    int _twoGridHeaderRow;
    public int TwoGridHeaderRow { get { return _twoGridHeaderRow; } set { _twoGridHeaderRow = value; } }
    /// <summary>
    /// Gets or sets the size of the menu text.
    /// </summary>
    /// <value>The size of the menu text.</value>
    int _menuTextSize;
    /// <summary>
    /// Zero until set.
    /// </summary>
    public int MenuTextSize { get { return _menuTextSize; } set { _menuTextSize = value; } }
    /// <summary>
    /// Typed as ImageSource, not Color; null until set.
    /// </summary>
    ImageSource _newsNotificationBubbleColor;
    public ImageSource NewsNotificationBubbleColor { get { return _newsNotificationBubbleColor; } set { _newsNotificationBubbleColor = value; } }
    /// <summary>
    /// The like and dislike button texts for news and social learning are each null until set. None
    /// falls back to TextConfig.
    /// </summary>
    string _socialLearningDislikeButtonText;
    public string SocialLearningDislikeButtonText { get { return _socialLearningDislikeButtonText; } set { _socialLearningDislikeButtonText = value; } }
    string _socialLearningDislikeActiveText;
    public string SocialLearningDislikeActiveText { get { return _socialLearningDislikeActiveText; } set { _socialLearningDislikeActiveText = value; } }
    ImageSource _userProfileBackgroundImage;
    public ImageSource UserProfileBackgroundImage { get { return _userProfileBackgroundImage; } set { _userProfileBackgroundImage = value; } }
    /// <summary>
    /// Backs NewsButtonText; null until set.
    /// </summary>
    string _newslikeButtonText;
    public string NewsButtonText { get { return _newslikeButtonText; } set { _newslikeButtonText = value; } }
    string _newsLikesButtonText;
    public string NewsLikesButtonText { get { return _newsLikesButtonText; } set { _newsLikesButtonText = value; } }
    string _newsLikesPageTitleText;
    public string NewsLikePageTitleText { get { return _newsLikesPageTitleText; } set { _newsLikesPageTitleText = value; } }
    /// <summary>
    /// Social learning like texts, separate from the dislike texts above.
    /// </summary>
    string _socialLearninglikeButtonText;
    public string SocialLearninglikeButtonText { get { return _socialLearninglikeButtonText; } set { _socialLearninglikeButtonText = value; } }
    string _socialLearninglikeActiveText;
    public string SocialLearninglikeActiveText { get { return _socialLearninglikeActiveText; } set { _socialLearninglikeActiveText = value; } }
    /// <summary>
    /// Starts false.
    /// </summary>
    bool _showCustomCoursesOnly;
    public bool ShowCustomCoursesOnly { get { return _showCustomCoursesOnly; } set { _showCustomCoursesOnly = value; } }
    /// <summary>
    /// Also the fallback for FooterBannerBackgroundLogin. While no login colour is set, changing
    /// this changes what that property returns.
    /// </summary>
    Color _footerBannerBackground;
    public Color FooterBannerBackground { get { return _footerBannerBackground; } set { _footerBannerBackground = value; } }
    /// <summary>
    /// Null means "use FooterBannerBackground". Worked example: with FooterBannerBackground set to
    /// blue and no login colour, the login getter gives blue; after it is set to green, it gives
    /// green even if the base changes.
    /// </summary>
    Color? _footerBannerBackgroundLogin;
    /// <summary>
    /// Falls back to FooterBannerBackground until a login colour is set. The fallback is read each
    /// time, so later changes to FooterBannerBackground show through. The setter takes a
    /// non-nullable Color, so once set it cannot be put back to the fallback through this property.
    /// </summary>
    public Color FooterBannerBackgroundLogin { get { return _footerBannerBackgroundLogin == null ? _footerBannerBackground : _footerBannerBackgroundLogin.Value; } set { _footerBannerBackgroundLogin = value; } }
    /// <summary>
    /// Gets a value indicating whether this <see cref="Bravatec.Xamarin.Shell.Options"/> small login header.
    /// </summary>
    /// <value><c>true</c> if small login header; otherwise, <c>false</c>.</value>
    bool _smallLoginHeader;
    /// <summary>
    /// Starts false.
    /// </summary>
    public bool SmallLoginHeader { get { return _smallLoginHeader; } set { _smallLoginHeader = value; } }
    /// <summary>
    /// Gets or sets a value indicating whether this <see cref="Bravatec.Xamarin.Shell.Options"/> use image as background.
    /// </summary>
    /// <value><c>true</c> if use image as background; otherwise, <c>false</c>.</value>
    bool _useImageAsBackground;
    public bool UseImageAsBackground { get { return _useImageAsBackground; } set { _useImageAsBackground = value; } }
    /// <summary>
    /// Holds the Color default until set, with no fallback.
    /// </summary>
    Color _messageBackground;
    public Color MessageBackground { get { return _messageBackground; } set { _messageBackground = value; } }
    /// <summary>
    /// Holds the Color default until set.
    /// </summary>
    Color _loginUPEntry;
    /// <summary>
    /// Gets or sets the login user/pass background.
    /// </summary>
    /// <value>The login UP entry.</value>
    public Color LoginUPEntry { get { return _loginUPEntry; } set { _loginUPEntry = value; } }
    Color _appraisalIntroductionBackground;
    public Color AppraisalIntroductionBackground { get { return _appraisalIntroductionBackground; } set { _appraisalIntroductionBackground = value; } }
    /// <summary>
    /// Starts false.
    /// </summary>
    bool _attachImageButtonShow = false;
    public bool AttachImageButtonShow { get { return _attachImageButtonShow; } set { _attachImageButtonShow = value; } }
    /// <summary>
    /// Starts false; MenuFourth is not read by this flag.
    /// </summary>
    bool _showFourth;
    public bool ShowFourth { get { return _showFourth; } set { _showFourth = value; } }
    /// <summary>
    /// Null means "use SubMenuBackBar"; any assignment through the property stores a value here.
    /// </summary>
    Color? _statsHierarchyTabBackground;
    /// <summary>
    /// Uses SubMenuBackBar until an override is set. The fallback is read on every get, so it
    /// follows later changes to the base colour. Once set, the override stays in force, because the
    /// setter never stores null.
    /// </summary>
    public Color StatsHierachyTabBackground { get { return _statsHierarchyTabBackground == null ? SubMenuBackBar : _statsHierarchyTabBackground.Value; } set { _statsHierarchyTabBackground = value; } }
    /// <summary>
    /// Starts false.
    /// </summary>
    bool _requestEmails;
    public bool RequestEmails { get { return _requestEmails; } set { _requestEmails = value; } }
    /// <summary>
    /// May be null inside this class, but the TextConfig getter fills it before returning.
    /// </summary>
    Dictionary<string, string> _textConfig;
    public Dictionary<string, string> TextConfig {
      get {
        // Filled from Shell.TextConfig.Defaults() on first read, so this getter never returns
        // null. Setting null makes the next read reload the defaults and drop any edits. A
        // dictionary that is set is returned as it stands, without being merged with the defaults.
        if (_textConfig == null) {
          _textConfig = Shell.TextConfig.Defaults ();
        }
        return _textConfig;
      }
      set { _textConfig = value; }
    }
    /// <summary>
    /// These social and profile flags start false and are plain stores.
    /// </summary>
    bool _showStarRatingOnSocialLearning;
    public bool ShowStarRatingOnSocialLearning { get { return _showStarRatingOnSocialLearning; } set { _showStarRatingOnSocialLearning = value; } }
    bool _showAge;
    public bool ShowAgeOnUserProfile { get { return _showAge; } set { _showAge = value; } }
    bool _showPrivateProfile;
    public bool ShowPrivateProfile { get { return _showPrivateProfile; } set { _showPrivateProfile = value; } }
    /// <summary>
    /// Starts false.
    /// </summary>
    bool _showNewsCommentMore;
    public bool ShowNewsCommentMore { get { return _showNewsCommentMore; } set { _showNewsCommentMore = value; } }
    /// <summary>
    /// Worked example: with ButtonBackground red and no override, ComposeButtonBackground reads
    /// red. Change ButtonBackground to blue and it reads blue. Assign green here and it reads green
    /// whatever ButtonBackground becomes.
    /// </summary>
    Color? _composeButtonBackground;
    /// <summary>
    /// Falls back to ButtonBackground, read on every get, until a value is set. After that the
    /// override always wins.
    /// </summary>
    public Color ComposeButtonBackground { get { return _composeButtonBackground == null ? ButtonBackground : _composeButtonBackground.Value; } set { _composeButtonBackground = value; } }
    /// <summary>
    /// Null means "use ButtonBackground".
    /// </summary>
    Color? _addNewsBackground;
    /// <summary>
    /// Same rule as ComposeButtonBackground: ButtonBackground applies until a value is set here.
    /// </summary>
    public Color AddNewsBackground { get { return _addNewsBackground == null ? ButtonBackground : _addNewsBackground.Value; } set { _addNewsBackground = value; } }
    /// <summary>
    /// Starts false.
    /// </summary>
    bool _showForgottenPassword;
    public bool ShowForgottenPassword { get { return _showForgottenPassword; } set { _showForgottenPassword = value; } }
    /// <summary>
    /// Null means "follow ShowNavBarMenu"; any assigned value, true or false, is kept from then on.
    /// </summary>
    bool? _showNavigationForCoursePlayer;
    public bool ShowNavigationForCoursePlayer {
      // Until a value is set, this follows ShowNavBarMenu, and so it is true on iOS. Setting it,
      // even to false, takes the value out of the nav-bar rule for good.
      get { return _showNavigationForCoursePlayer == null ? ShowNavBarMenu : _showNavigationForCoursePlayer.Value; }
      set { _showNavigationForCoursePlayer = value; }
    }
    /// <summary>
    /// Starts false.
    /// </summary>
    bool _clearNotificationBubblesOnLaunch;
    public bool ClearNotificationBubblesOnLaunch { get { return _clearNotificationBubblesOnLaunch; } set { _clearNotificationBubblesOnLaunch = value; } }
    /// <summary>
    /// Auto-properties like this one start false unless a configuration sets them.
    /// </summary>
    public bool AllowBookshelfItemsInRoot { get; set; }
    /// <summary>
    /// Starts false.
    /// </summary>
    bool _basicUserProfile;
    /// <summary>
    /// Show only name and email on the user profile
    /// </summary>
    /// <value><c>true</c> if basic user profile; otherwise, <c>false</c>.</value>
    public bool BasicUserProfile { get { return _basicUserProfile; } set { _basicUserProfile = value; } }
    /// <summary>
    /// Starts false.
    /// </summary>
    bool _showLocationOnUserProfile;
    public bool ShowLocationOnUserProfile { get { return _showLocationOnUserProfile; } set { _showLocationOnUserProfile = value; } }
    /// <summary>
    /// This field is public and is also wrapped by ShowSiteOnUserProfile, so both refer to one
    /// value.
    /// </summary>
    public bool _showSiteOnUserProfile;
    public bool ShowSiteOnUserProfile { get { return _showSiteOnUserProfile; } set { _showSiteOnUserProfile = value; } }
    /// <summary>
    /// Null until set.
    /// </summary>
    string _userProfileNoSiteSet;
    public string UserProfileNoSiteSet { get { return _userProfileNoSiteSet; } set { _userProfileNoSiteSet = value; } }
    /// <summary>
    /// Starts false.
    /// </summary>
    bool _openUserProfileOnSocialLearningReactions;
    public bool OpenUserProfileOnSocialLearningReactions { get { return _openUserProfileOnSocialLearningReactions; } set { _openUserProfileOnSocialLearningReactions = value; } }
    /// <summary>
    /// Null until set.
    /// </summary>
    string _eventsManagerSignOffText;
    public string EventsManagerSignOffText { get { return _eventsManagerSignOffText; } set { _eventsManagerSignOffText = value; } }
    public bool ShowSocialLearningDeleteButtonForReviewers { get; set; }
    public bool ShowMessagesArchiveButton { get; set; }
    /// <summary>
    /// Starts as an empty list, not null, so items can be added without assigning first. Each entry
    /// pairs an image with two strings; assigning the property replaces the whole list.
    /// </summary>
    List<KeyValuePair<ImageSource, KeyValuePair<string, string>>> _kvp_LandingPageItems = new List<KeyValuePair<ImageSource, KeyValuePair<string, string>>>();
    public List<KeyValuePair<ImageSource, KeyValuePair<string, string>>> kvp_LandingPageItems { get { return _kvp_LandingPageItems; } set { _kvp_LandingPageItems = value; } }
    /// <summary>
    /// Null until set; any string is accepted.
    /// </summary>
    string _LandingPageVersion;
    public string LandingPageVersion { get { return _LandingPageVersion; } set { _LandingPageVersion = value; } }
    /// <summary>
    /// Zero until set; LandingLogoMargin has its own default, set separately.
    /// </summary>
    int _LandingLogoHeight;
    public int LandingLogoHeight { get { return _LandingLogoHeight; } set { _LandingLogoHeight = value; } }
    /// <summary>
    /// Until set this is the Thickness default, zero on all four sides, unlike LandingLogoMargin's
    /// 30, 0, 30, 15.
    /// </summary>
    Thickness _LandingLoginButtonMargin;
    public Thickness LandingLoginButtonMargin { get { return _LandingLoginButtonMargin; } set { _LandingLoginButtonMargin = value; } }
    /// <summary>
    /// The pathway background, icon and menu icon images are each null until set.
    /// </summary>
    ImageSource _PathwayBackgroundImage;
    public ImageSource PathwayBackgroundImage { get { return _PathwayBackgroundImage; } set { _PathwayBackgroundImage = value; } }
    ImageSource _PathwayIcon;
    public ImageSource PathwayIcon { get { return _PathwayIcon; } set { _PathwayIcon = value; } }
    ImageSource _PathwayMenuIcon;
    public ImageSource PathwayMenuIcon { get { return _PathwayMenuIcon; } set { _PathwayMenuIcon = value; } }
    /// <summary>
    /// Starts as "icon". Any other value is passed through as set, with no check here.
    /// </summary>
    string _PathwayMenuDisplay = "icon";
    public string PathwayMenuDisplay { get { return _PathwayMenuDisplay; } set { _PathwayMenuDisplay = value; } }
    /// <summary>
    /// Default pathway background is RGB(253, 232, 164).
    /// </summary>
    Color _PathwayBackgroundColor = Color.FromRgb(253, 232, 164);
    public Color PathwayBackgroundColor { get { return _PathwayBackgroundColor; } set { _PathwayBackgroundColor = value; } }
    /// <summary>
    /// Null until set.
    /// </summary>
    ImageSource _PathwayFolderIconBackground;
    public ImageSource PathwayFolderIconBackground { get { return _PathwayFolderIconBackground; } set { _PathwayFolderIconBackground = value; } }
    /// <summary>
    /// Null until set.
    /// </summary>
    ImageSource _PathwayGroupTileIcon;
    public ImageSource PathwayGroupTileIcon { get { return _PathwayGroupTileIcon; } set { _PathwayGroupTileIcon = value; } }

    /// <summary>
    /// Holds the Color default until set.
    /// </summary>
    Color c_PathwayBackNavColour;
    public Color PathwayBackNavColour { get { return c_PathwayBackNavColour; } set { c_PathwayBackNavColour = value; } }

    /// <summary>
    /// Separate from LoginButtonBorderColor and from LandingPageLoginButtonBackground; each holds
    /// its own value.
    /// </summary>
    Color c_LoginButtonBackground;
    public Color LoginButtonBackground { get { return c_LoginButtonBackground; } set { c_LoginButtonBackground = value; } }

    /// <summary>
    /// Holds FontAttributes.None until set.
    /// </summary>
    FontAttributes _LandingLoginBtnFontAttribute;
    public FontAttributes LandingLoginBtnFontAttribute { get { return _LandingLoginBtnFontAttribute; } set { _LandingLoginBtnFontAttribute = value; } }
    


    /// <summary>
    /// Contact page header image and its logo are independent, each null until set.
    /// </summary>
    ImageSource _contactPageHeaderImage;
    public ImageSource ContactPageHeaderImage {
      get { return _contactPageHeaderImage; }
      set {
        _contactPageHeaderImage = value;
      }
    }

    /// <summary>
    /// Null until set.
    /// </summary>
    ImageSource _contactPageHeaderImageLogo;
    public ImageSource ContactPageHeaderImageLogo {
      get { return _contactPageHeaderImageLogo; }
      set {
        _contactPageHeaderImageLogo = value;
      }
    }


    /// <summary>
    /// Holds the Color default until set; the border width defaults to 0, as noted below.
    /// </summary>
    Color _mainButtonBorderColor;
    public Color MainButtonBorderColor {
      get { return _mainButtonBorderColor; }
      set { _mainButtonBorderColor = value; }
    }

    /// <summary>
    /// Default main button width is 190, with no border (width 0).
    /// </summary>
    int _mainButtonWidthSize = 190;
    public int MainButtonWidthSize {
      get { return _mainButtonWidthSize; }
      set { _mainButtonWidthSize = value; }
    }

    int _mainButtonBorderWidth = 0;
    public int MainButtonBorderWidth {
      get { return _mainButtonBorderWidth; }
      set { _mainButtonBorderWidth = value; }
    }

    /// <summary>
    /// Default pathway group template height is 200 and folder header row height is 80.
    /// </summary>
    int _PathwayGroupTemplateHeight = 200;
    /// <summary>
    /// Height 200 is the initial value and can be replaced by any int, with no range check.
    /// </summary>
    public int PathwayGroupTemplateHeight {
      get { return _PathwayGroupTemplateHeight; }
      set { _PathwayGroupTemplateHeight = value; }
    }

    int _PathwayFolderHeaderRow = 80;
    /// <summary>
    /// Row height 80 by default, stored as a whole number.
    /// </summary>
    public int PathwayFolderHeaderRow { get { return _PathwayFolderHeaderRow; } set { _PathwayFolderHeaderRow = value; } }

    /// <summary>
    /// Starts white.
    /// </summary>
    Color _mainPathwayBGColor = Color.White;
    public Color MainPathwayBGColor {
      get { return _mainPathwayBGColor; }
      set { _mainPathwayBGColor = value; }
    }

    /// <summary>
    /// Starts white.
    /// </summary>
    Color _logOutBackgroundColor = Color.White;
    public Color LogOutBackgroundColor {
      get { return _logOutBackgroundColor; }
      set { _logOutBackgroundColor = value; }
    }

    /// <summary>
    /// Starts black.
    /// </summary>
    Color _unassignedPathwayTextColor = Color.Black;
    public Color UnassignedPathwayTextColor {
      get { return _unassignedPathwayTextColor; }
      set { _unassignedPathwayTextColor = value; }
    }

    /// <summary>
    /// With this you can change the login page that gets called.
    /// </summary>
    /// <value>The type of the login page.</value>
    Type _LoginPageType;
    /// <summary>
    /// Any Type can be assigned; nothing here checks that it is a page type or that it can be
    /// created. It is null until set.
    /// </summary>
    public Type LoginPageType {
      get { return _LoginPageType; }
      set {
        _LoginPageType = value;
      }
    }

    /// <summary>
    /// Starts false. The four icon names below are strings, not images, and each is null until set.
    /// </summary>
    bool _BespokeCourseStatusIcons;
    public bool BespokeCourseStatusIcons {
      get { return _BespokeCourseStatusIcons; }
      set {
        _BespokeCourseStatusIcons = value;

      }
    }

    /// <summary>
    /// Null until set.
    /// </summary>
    string _CourseStartIcon;
    public string CourseStartIcon {
      get { return _CourseStartIcon; }
      set { _CourseStartIcon = value; }
    }
    /// <summary>
    /// Null until set.
    /// </summary>
    string _CourseFailedIcon;
    public string CourseFailedIcon {
      get { return _CourseFailedIcon; }
      set { _CourseFailedIcon = value; }
    }
    /// <summary>
    /// Null until set.
    /// </summary>
    string _CourseResumeIcon;
    public string CourseResumeIcon {
      get { return _CourseResumeIcon; }
      set { _CourseResumeIcon = value; }
    }
    /// <summary>
    /// Null until set.
    /// </summary>
    string _CourseCompleteIcon;
    public string CourseCompleteIcon {
      get { return _CourseCompleteIcon; }
      set { _CourseCompleteIcon = value; }
    }

    /// <summary>
    /// Holds the Color default until set.
    /// </summary>
    Color _SiteFinderSearch;
    public Color SiteFinderSearch {
      get { return _SiteFinderSearch; }
      set {
        _SiteFinderSearch = value;
      }
    }

    /// <summary>
    /// Defaults to 0 until set.
    /// </summary>
    int _MultiId = 0;
    public int MultiId {
      get { return _MultiId; }
      set {
        _MultiId = value;
      }
    }
    /// <summary>
    /// Holds the Color default until set.
    /// </summary>
    Color _PathwayCarouselBG;
    public Color PathwayCarouselBG {
      get { return _PathwayCarouselBG; }
      set {
        _PathwayCarouselBG = value;
      }
    }

    /// <summary>
    /// Starts false.
    /// </summary>
    bool _ShowCongratsPathway = false;
    public bool ShowCongratsPathway {
      get { return _ShowCongratsPathway; }
      set {
        _ShowCongratsPathway = value;
      }
    }

    /// <summary>
    /// Starts false.
    /// </summary>
    bool _showGuestUserLogin = false;
    public bool ShowGuestUserLogin {
      get {
        return _showGuestUserLogin;
      }
      set {
        _showGuestUserLogin = value;
      }
    }

    /// <summary>
    /// Null until set; this string is stored on its own and is not written into the Store finder
    /// page built in SetDefaults.
    /// </summary>
    string s_LandingWebView;
    public string LandingWebView {
      get {
        return s_LandingWebView;
      }
      set {
        s_LandingWebView = value;
      }
    }

    /// <summary>
    /// Null until set.
    /// </summary>
    ImageSource _unassignedPathwayBG;
    public ImageSource UnassignedPathwayBG {
      get {
        return _unassignedPathwayBG;
      }
      set {
        _unassignedPathwayBG = value;
      }
    }

    /// <summary>
    /// Starts empty; the brand settings fill it.
    /// </summary>
    Dictionary<string, Type> _dic_SettingsFile = new Dictionary<string, Type>();
    /// <summary>
    /// The getter returns the live dictionary, so entries added through it change this object's
    /// map. Adding an existing key with Add throws ArgumentException.
    /// </summary>
    public Dictionary<string, Type> dic_SettingsFile {
      get {
        return _dic_SettingsFile;
      }
      set {
        _dic_SettingsFile = value;
      }
    }




    /// <summary>
    /// Null until set.
    /// </summary>
    string _WebViewTitle;
    public string WebViewTitle {
      get { return _WebViewTitle; }
      set { _WebViewTitle = value; }
    }


    /// <summary>
    /// Default landing page button font size is 20.
    /// </summary>
    int _LandingPageBtnFontSize = 20;
    /// <summary>
    /// Font size 20 is the initial value; no range check is applied.
    /// </summary>
    public int LandingPageBtnFontSize {
      get { return _LandingPageBtnFontSize; }
      set { _LandingPageBtnFontSize = value; }
    }


    /// <summary>
    /// Landing V2 text defaults to centred, vertically expanding to fill the available space.
    /// </summary>
    LayoutOptions _LandingV2TextVertLayout = LayoutOptions.CenterAndExpand;
    public LayoutOptions LandingV2TextVertLayout {
      get {
        return _LandingV2TextVertLayout;
      }
      set {
        _LandingV2TextVertLayout = value;
      }
    }


    /// <summary>
    /// Horizontal layout starts centred, without the expand flag that the vertical default uses.
    /// </summary>
    LayoutOptions _LandingV2TextHorizLayout = LayoutOptions.Center;
    public LayoutOptions LandingV2TextHorizLayout {
      get {
        return _LandingV2TextHorizLayout;
      }
      set {
        _LandingV2TextHorizLayout = value;
      }
    }


    /// <summary>
    /// Text alignment starts centred.
    /// </summary>
    TextAlignment _LandingV2TextHorizAlign = TextAlignment.Center;
    public TextAlignment LandingV2TextHorizAlign {
      get {
        return _LandingV2TextHorizAlign;
      }
      set {
        _LandingV2TextHorizAlign = value;
      }
    }

    /// <summary>
    /// Welcome text and sub-header are both null until set.
    /// </summary>
    string s_CareerPathwayWelcome;
    public string CareerPathwayWelcome { get { return s_CareerPathwayWelcome; } set { s_CareerPathwayWelcome = value; } }

    string s_CareerPathwaySubHeader;
    public string CareerPathwaySubHeader { get { return s_CareerPathwaySubHeader; } set { s_CareerPathwaySubHeader = value; } }

    /// <summary>
    /// Null until set.
    /// </summary>
    ImageSource imgs_PathwayBackArrow;
    public ImageSource PathwayBackArrow { get { return imgs_PathwayBackArrow; } set { imgs_PathwayBackArrow = value; } }

    /// <summary>
    /// Starts false.
    /// </summary>
    bool b_PathwayGroupMenuTileShadow = false;
    public bool PathwayGroupMenuTileShadow { get { return b_PathwayGroupMenuTileShadow; } set { b_PathwayGroupMenuTileShadow = value; } }

    /// <summary>
    /// Starts false.
    /// </summary>
    bool _regularGenericConfig = false;
    public bool RegularGenericConfig {
      get { return _regularGenericConfig; }
      set {
        _regularGenericConfig = value;
      }
    }

    /// <summary>
    /// Three-grid and login buttons default to a border width of 5 with square corners (radius 0).
    /// Landing page borders default to width 0.
    /// </summary>
    int _threegridButtonBorderWidth = 5;
    public int ThreegridButtonBorderWidth {
      get { return _threegridButtonBorderWidth; }
      set { _threegridButtonBorderWidth = value; }
    }

    int _threegridButtonBorderRadius = 0;
    public int ThreegridButtonBorderRadius {
      get { return _threegridButtonBorderRadius; }
      set { _threegridButtonBorderRadius = value; }
    }

    /// <summary>
    /// Holds the Color default until set.
    /// </summary>
    Color _threegridButtonBorderColor;
    public Color ThreegridButtonBorderColor {
      get { return _threegridButtonBorderColor; }
      set { _threegridButtonBorderColor = value; }
    }
    /// <summary>
    /// Border width and radius start at 0 and the colour holds the Color default.
    /// </summary>
    int _landingPageBorderWidth = 0;
    public int LandingPageBorderWidth {
      get { return _landingPageBorderWidth; }
      set {
        _landingPageBorderWidth = value;

      }
    }
    int _landingPageBorderRadius = 0;
    public int LandingPageBorderRadius {
      get { return _landingPageBorderRadius; }
      set { _landingPageBorderRadius = value; }
    }
    Color _landingPageBorderColor;
    public Color LandingPageBorderColor {
      get { return _landingPageBorderColor; }
      set { _landingPageBorderColor = value; }
    }


    /// <summary>
    /// Null means "use MenuButtonBackground".
    /// </summary>
    Color? _threeGridPaddingGridBG = null;
    public Color ThreeGridPaddingGridBG {
      // Falls back to MenuButtonBackground, read on every get, until a value is set.
      get { return _threeGridPaddingGridBG == null ? MenuButtonBackground : _threeGridPaddingGridBG.Value; }
      set { _threeGridPaddingGridBG = value; }
    }

    /// <summary>
    /// Holds the Color default until set.
    /// </summary>
    Color _loginButtonBorderColor;
    public Color LoginButtonBorderColor {
      get { return _loginButtonBorderColor; }
      set {
        _loginButtonBorderColor = value;
      }
    }
    int _loginButtonBorderWidth = 5;
    public int LoginButtonBorderWidth {
      get { return _loginButtonBorderWidth; }
      set {
        _loginButtonBorderWidth = value;
      }
    }

    int _loginButtonBorderRadius = 0;
    public int LoginButtonBorderRadius {
      get { return _loginButtonBorderRadius; }
      set {
        _loginButtonBorderRadius = value;
      }
    }


    /// <summary>
    /// Null means "use SelectedTabBackground", which is read again each time the getter runs.
    /// </summary>
    Color? _messagesSelectedTabBackground = null;
    public Color MessagesSelectedTabBackground {
      // The message tab colours below each fall back to the matching general tab colour, such as
      // SelectedTabBackground or TabText. The fallback is read on every get, so a change to the
      // base theme carries through. Setting one of them overrides only that single value.
      get { return _messagesSelectedTabBackground == null ? SelectedTabBackground : _messagesSelectedTabBackground.Value; }
      set { _messagesSelectedTabBackground = value; }
    }

    /// <summary>
    /// Null means "use TabBackground".
    /// </summary>
    Color? _messagesTabBackground = null;
    public Color MessagesTabBackground {
      get { return _messagesTabBackground == null ? TabBackground : _messagesTabBackground.Value; }
      set { _messagesTabBackground = value; }
    }

    /// <summary>
    /// Null means "use SelectedTabText".
    /// </summary>
    Color? _messagesSelectedTabText = null;
    public Color MessagesSelectedTabText {
      get { return _messagesSelectedTabText == null ? SelectedTabText : _messagesSelectedTabText.Value; }
      set { _messagesSelectedTabText = value; }
    }
    /// <summary>
    /// Null means "use TabText".
    /// </summary>
    Color? _messagesTabText = null;
    public Color MessagesTabText {
      get { return _messagesTabText == null ? TabText : _messagesTabText.Value; }
      set { _messagesTabText = value; }
    }

    /// <summary>
    /// Null means "use SelectedTabBackground", the same base as the messages tab, but the two
    /// overrides are stored separately.
    /// </summary>
    Color? _videosSelectedTabBackground = null;
    public Color VideosSelectedTabBackground {
      // The video colours below fall back the same way, to the matching base value:
      // SelectedTabBackground, TabBackground, SelectedTabText, TabText, PageBackground,
      // SearchBackground, PlaceholderTextColour, SearchBar or DarkText.
      get { return _videosSelectedTabBackground == null ? SelectedTabBackground : _videosSelectedTabBackground.Value; }
      set { _videosSelectedTabBackground = value; }
    }

    Color? _videosTabBackground = null;
    public Color VideosTabBackground {
      get { return _videosTabBackground == null ? TabBackground : _videosTabBackground.Value; }
      set { _videosTabBackground = value; }
    }

    Color? _videosSelectedTabText = null;
    public Color VideosSelectedTabText {
      get { return _videosSelectedTabText == null ? SelectedTabText : _videosSelectedTabText.Value; }
      set { _videosSelectedTabText = value; }
    }
    Color? _videosTabText = null;
    public Color VideosTabText {
      get { return _videosTabText == null ? TabText : _videosTabText.Value; }
      set { _videosTabText = value; }
    }

    /// <summary>
    /// Null means "use PageBackground".
    /// </summary>
    Color? _videosPageBackground = null;
    public Color VideosPageBackground {
      get { return _videosPageBackground == null ? PageBackground : _videosPageBackground.Value; }
      set { _videosPageBackground = value; }
    }

    Color? _videosSearchBackground = null;
    public Color VideosSearchBackground {
      get { return _videosSearchBackground == null ? SearchBackground : _videosSearchBackground.Value; }
      set { _videosSearchBackground = value; }
    }

    Color? _videosSearchPlaceholderTextColour = null;
    public Color VideosSearchPlaceholderTextColour {
      get { return _videosSearchPlaceholderTextColour == null ? PlaceholderTextColour : _videosSearchPlaceholderTextColour.Value; }
      set { _videosSearchPlaceholderTextColour = value; }
    }

    /// <summary>
    /// Falls back to SearchBar, not SearchBackground. Worked example: with SearchBar grey and
    /// SearchBackground white, an unset VideosEntryBackground reads grey.
    /// </summary>
    Color? _videosEntryBackground = null;
    public Color VideosEntryBackground {
      get { return _videosEntryBackground == null ? SearchBar : _videosEntryBackground.Value; }
      set { _videosEntryBackground = value; }
    }

    /// <summary>
    /// Null means "use DarkText".
    /// </summary>
    Color? _videosSearchTextColour = null;
    public Color VideosSearchTextColour {
      get { return _videosSearchTextColour == null ? DarkText : _videosSearchTextColour.Value; }
      set { _videosSearchTextColour = value; }
    }
    /// <summary>
    /// Starts false; the header image and colour below are separate slots.
    /// </summary>
    bool _landingV2Header;
    public bool LandingV2Header {
      get { return _landingV2Header; }
      set { _landingV2Header = value; }
    }

    ImageSource img_LandingV2HeaderSource;
    public ImageSource LandingV2HeaderSource {
      get {
        return img_LandingV2HeaderSource;
      }
      set {
        img_LandingV2HeaderSource = value;
      }
    }

    Color _landingV2HeaderColor;
    public Color LandingV2HeaderColor {
      get {
        return _landingV2HeaderColor;
      }
      set {
        _landingV2HeaderColor = value;
      }
    }

    /// <summary>
    /// Starts false.
    /// </summary>
    bool _videoAdminUploader;
    public bool VideoAdminUploader {
      get { return _videoAdminUploader; }
      set { _videoAdminUploader = value; }
    }

    ImageSource _messagesComposeBg;
    public ImageSource MessagesComposeBg {
      get { return _messagesComposeBg; }
      set { _messagesComposeBg = value; }
    }

    /// <summary>
    /// Null means "use ButtonBackground".
    /// </summary>
    Color? _statsIndividualViewProfileBtn = null;
    public Color StatsIndividualViewProfileBtn {
      get {
        // Falls back to ButtonBackground, read on every get, until a value is set.
        return _statsIndividualViewProfileBtn == null ? ButtonBackground : _statsIndividualViewProfileBtn.Value;
      }
      set {
        _statsIndividualViewProfileBtn = value;
      }
    }

    /// <summary>
    /// The two news list flags are independent and both start false. This class does not stop both
    /// being true at once.
    /// </summary>
    bool _newsNoCommentsAndLikesOnList;
    public bool NewsNoCommentsAndLikesOnList {
      get { return _newsNoCommentsAndLikesOnList; }
      set { _newsNoCommentsAndLikesOnList = value; }
    }

    bool _newsFullViewOnList;
    public bool NewsFullViewOnList {
      get { return _newsFullViewOnList; }
      set { _newsFullViewOnList = value; }
    }

    /// <summary>
    /// Both titles are null until set.
    /// </summary>
    string _bookshelfTitle;
    public string BookshelfTitle {
      get { return _bookshelfTitle; }
      set { _bookshelfTitle = value; }
    }


    string _videoTitle;
    public string VideoTitle {
      get { return _videoTitle; }
      set { _videoTitle = value; }
    }


    Color? _bookshelfSearchBackground = null;
    public Color BookshelfSearchBackground {
      get {
        // The bookshelf search colours below fall back to SearchBackground, PlaceholderTextColour,
        // SearchBar and DarkText in the same way as the video search colours.
        return _bookshelfSearchBackground == null ? SearchBackground : _bookshelfSearchBackground.Value;
      }
      set {
        _bookshelfSearchBackground = value;
      }
    }

    Color? _bookshelfSearchPlaceholderTextColour = null;
    public Color BookshelfSearchPlaceholderTextColour {
      get {
        return _bookshelfSearchPlaceholderTextColour == null ? PlaceholderTextColour : _bookshelfSearchPlaceholderTextColour.Value;
      }
      set {
        _bookshelfSearchPlaceholderTextColour = value;
      }
    }

    /// <summary>
    /// Falls back to SearchBar, as the video entry background does.
    /// </summary>
    Color? _bookshelfEntryBackground = null;
    public Color BookshelfEntryBackground {
      get {
        return _bookshelfEntryBackground == null ? SearchBar : _bookshelfEntryBackground.Value;
      }
      set {
        _bookshelfEntryBackground = value;
      }
    }

    Color? _bookshelfSearchTextColour = null;
    public Color BookshelfSearchTextColour {
      get {
        return _bookshelfSearchTextColour == null ? DarkText : _bookshelfSearchTextColour.Value;
      }
      set {
        _bookshelfSearchTextColour = value;
      }
    }

    /// <summary>
    /// Null until set.
    /// </summary>
    ImageSource _pathwayCompleteImage;
    public ImageSource PathwayCompleteImage { get { return _pathwayCompleteImage; } set { _pathwayCompleteImage = value; } }

    /// <summary>
    /// Backs DisabledOfflineChecks; starts false.
    /// </summary>
    bool _disableOfflineChecks;
    public bool DisabledOfflineChecks { get { return _disableOfflineChecks; } set { _disableOfflineChecks = value; } }

    /// <summary>
    /// The iOS status bar settings are plain stores; unlike ShowNavBarMenu, none of them checks the
    /// running platform.
    /// </summary>
    bool _iOSStatusBar;
    public bool iOSStatusBar { get { return _iOSStatusBar; } set { _iOSStatusBar = value; } }

    bool _iOSStatusBarBackground;
    public bool iOSStatusBarBackground { get { return _iOSStatusBarBackground; } set { _iOSStatusBarBackground = value; } }

    Color _iOSStatusBarBackgroundColor;
    public Color iOSStatusBarBackgroundColor { get { return _iOSStatusBarBackgroundColor; } set { _iOSStatusBarBackgroundColor = value; } }

    /// <summary>
    /// Backs loginBackgrounColor; it holds the Color default until set and is separate from
    /// LoginBackgroundImageSource.
    /// </summary>
    Color _loginBackgroundColor;
    public Color loginBackgrounColor { get { return _loginBackgroundColor; } set { _loginBackgroundColor = value; } }

    /// <summary>
    /// Starts false.
    /// </summary>
    bool _displayAlertLoyalty;
    public bool DisplayAlertLoyalty { get { return _displayAlertLoyalty; } set { _displayAlertLoyalty = value; } }

    /// <summary>
    /// Email and phone display flags both start false and are independent.
    /// </summary>
    bool _showUserEmail;
    public bool ShowUserEmail { get { return _showUserEmail; } set { _showUserEmail = value; } }

    bool _showUserPhoneNumber;
    public bool ShowUserPhoneNumber { get { return _showUserPhoneNumber; } set { _showUserPhoneNumber = value; } }

    /// <summary>
    /// Both coming-soon images are null until set.
    /// </summary>
    ImageSource comingSoonBGImage;
    public ImageSource ComingSoonBGImage { get { return comingSoonBGImage; } set { comingSoonBGImage = value; } }
    ImageSource comingSoonImage;
    public ImageSource ComingSoonImage { get { return comingSoonImage; } set { comingSoonImage = value; } }

    /// <summary>
    /// Starts false.
    /// </summary>
    bool _showUnTabbedCarousel;
    public bool ShowUnTabbedCarousel { get { return _showUnTabbedCarousel; } set { _showUnTabbedCarousel = value; } }

    Color _unTabbedCarouselBGColor;
    public Color UnTabbedCarouselBGColor { get { return _unTabbedCarouselBGColor; } set { _unTabbedCarouselBGColor = value; } }

    Color _unTabbedCarouselTextColor;
    public Color UnTabbedCarouselTextColor { get { return _unTabbedCarouselTextColor; } set { _unTabbedCarouselTextColor = value; } }

    /// <summary>
    /// Null means "use NavBarBackground".
    /// </summary>
    Color? _unTabbedCarouselSelectedTextColor = null;
    /// <summary>
    /// Uses NavBarBackground as the selected text colour until a value is set. The fallback is read
    /// on every get.
    /// </summary>
    public Color UnTabbedCarouselSelectedTextColor { get { return _unTabbedCarouselSelectedTextColor == null ? NavBarBackground : _unTabbedCarouselSelectedTextColor.Value; } set { _unTabbedCarouselSelectedTextColor = value; } }

    /// <summary>
    /// Starts false.
    /// </summary>
    bool _bookshelfFacelift;
    public bool BookshelfFacelift { get { return _bookshelfFacelift; } set { _bookshelfFacelift = value; } }

    /// <summary>
    /// Past and future day counts are zero until set. Neither is checked for sign or range, so a
    /// negative value is stored as given.
    /// </summary>
    int eventTrainerPastDays;
    public int EventTrainerPastDays { get { return eventTrainerPastDays; } set { eventTrainerPastDays = value; } }

    int eventTrainerFutureDays;
    public int EventTrainerFutureDays { get { return eventTrainerFutureDays; } set { eventTrainerFutureDays = value; } }

    /// <summary>
    /// Separate from iOSStatusBarBackground; setting one leaves the other unchanged.
    /// </summary>
    bool iosStatusBarBackgroundMenu;
    public bool IOSStatusBarBackgroundMenu { get { return iosStatusBarBackgroundMenu; } set { iosStatusBarBackgroundMenu = value; } }

    /// <summary>
    /// Null until set; any font family name is stored as given.
    /// </summary>
    string _pointsPageFontFamily;
    public string PointsPageFontFamily { get { return _pointsPageFontFamily; } set { _pointsPageFontFamily = value; } }


  }
}
