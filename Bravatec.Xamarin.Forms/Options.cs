using System;
using System.Collections.Generic;
using Bravatec.Xamarin.Forms.Menu;
using Bravatec.Xamarin.Forms.Menu.Enums;
using Xamarin.Forms;

namespace Bravatec.Xamarin.Forms
{
    /// <summary>
    /// The app's settings: colours, text sizes, texts and the main menu that the screens read.
    /// The shell's partial Options and the brand settings derive from it and set their own values
    /// in their constructors; the values here are the plain defaults used until then.
    /// </summary>
    public class Options
    {
        #region Constructors

        /// <summary>
        /// Creates the options with the default values and an empty main menu, then runs
        /// <see cref="SetDefaults"/>.
        /// </summary>
        public Options()
        {
            MenuData = new MenuData();
            SetDefaults();
        }

        /// <summary>
        /// Called once by the constructor, before a derived constructor runs, for a derived class
        /// to fill its own default values (the shell's Options fills its landing pages there).
        /// </summary>
        protected virtual void SetDefaults()
        {
        }

        #endregion

        #region Application

        /// <summary>
        /// The id of this app on the web service, sent with sign-in and configuration calls.
        /// </summary>
        public int ApplicationId { get; set; }

        /// <summary>
        /// The version text shown in the menu footer.
        /// </summary>
        public string VersionLabelText { get; set; } = "";

        /// <summary>
        /// True for the sample (guest) app, whose screens switch off sending and editing.
        /// </summary>
        public bool SampleAppView { get; set; }

        /// <summary>
        /// A page type to open first instead of the landing or login page; null for none.
        /// </summary>
        public Type InitalPage { get; set; }

        /// <summary>
        /// When true, the Courses tile asks for an internet connection before it opens.
        /// </summary>
        public bool CheckForInternetOnCourses { get; set; }

        /// <summary>
        /// The word the event screens use for an event (e.g. "Event Dates", "Event Documents").
        /// </summary>
        public string EventLabelText { get; set; } = "Event";

        /// <summary>
        /// The text of the site finder's button that starts the site review.
        /// </summary>
        public string SiteReviewButtonText { get; set; } = "Review this site";

        #endregion

        #region Menu

        /// <summary>
        /// The main menu shown after sign-in.
        /// </summary>
        public MenuData MenuData { get; set; }

        /// <summary>
        /// The tiles that a menu layout shows as "coming soon" instead of opening them.
        /// </summary>
        public List<MenuTile> l_MenuTilesComingSoon { get; set; } = new List<MenuTile>();

        /// <summary>
        /// How the menu layouts write a tile's name (see <see cref="StringExtentions.Format"/>).
        /// </summary>
        public MenuTileTextType MenuTileTextType { get; set; } = MenuTileTextType.Normal;

        /// <summary>
        /// The menu's background colour.
        /// </summary>
        public Color MainMenuBackground { get; set; } = Color.FromHex("333333");

        /// <summary>
        /// The background of a menu tile.
        /// </summary>
        public Color MenuButtonBackground { get; set; } = Color.White;

        /// <summary>
        /// The text colour of a menu tile.
        /// </summary>
        public Color MenuButtonText { get; set; } = Color.FromHex("666666");

        /// <summary>
        /// The colour behind the menu tiles.
        /// </summary>
        public Color BehindMenuButtonBackground { get; set; } = Color.Transparent;

        /// <summary>
        /// The bar behind a sub-menu's back button.
        /// </summary>
        public Color SubMenuBackBar { get; set; } = Color.FromHex("333333");

        /// <summary>
        /// The background of the page footers.
        /// </summary>
        public Color FooterBackground { get; set; } = Color.FromHex("333333");

        #endregion

        #region Notification bubbles

        /// <summary>
        /// The width and height of a tile's notification bubble.
        /// </summary>
        public double NotificationSize { get; set; } = 22;

        /// <summary>
        /// The corner radius of a notification bubble: half its size, so the bubble is round.
        /// </summary>
        public int NotificationBorderRadius
        {
            get { return (int)(NotificationSize / 2); }
        }

        /// <summary>
        /// The font size of the count in a notification bubble.
        /// </summary>
        public double NotificationTextSize { get; set; } = 10;

        /// <summary>
        /// The opacity of a notification bubble.
        /// </summary>
        public double NotificationOpacity { get; set; } = 1;

        /// <summary>
        /// The colour of a notification bubble.
        /// </summary>
        public Color NotificationBackgroundColor { get; set; } = Color.Red;

        /// <summary>
        /// The colour of the count in a notification bubble.
        /// </summary>
        public Color NotificationTextColor { get; set; } = Color.White;

        #endregion

        #region Text

        /// <summary>
        /// The font family of the screens; null for the platform's font.
        /// </summary>
        public string TextFamily { get; set; }

        /// <summary>
        /// The small font size.
        /// </summary>
        public double SmallTextSize { get; set; } = 12;

        /// <summary>
        /// The font size of body text.
        /// </summary>
        public double PrimaryTextSize { get; set; } = 13;

        /// <summary>
        /// The font size of secondary headings.
        /// </summary>
        public double SecondaryTextSize { get; set; } = 14;

        /// <summary>
        /// The large font size (titles and main buttons).
        /// </summary>
        public double LargeTextSize { get; set; } = 16;

        /// <summary>
        /// The colour of dark text on light backgrounds.
        /// </summary>
        public Color DarkText { get; set; } = Color.Black;

        /// <summary>
        /// The colour of light text on dark backgrounds.
        /// </summary>
        public Color LightText { get; set; } = Color.White;

        /// <summary>
        /// The colour of text on the <see cref="Primary"/> colour.
        /// </summary>
        public Color TextOnPrimary { get; set; } = Color.White;

        /// <summary>
        /// The colour of entry placeholders.
        /// </summary>
        public Color PlaceholderTextColour { get; set; } = Color.Gray;

        /// <summary>
        /// The colour of the career pathway's text.
        /// </summary>
        public Color PathwayTextColour { get; set; } = Color.Black;

        #endregion

        #region Colours

        /// <summary>
        /// The brand's main colour (progress bars, markers).
        /// </summary>
        public Color Primary { get; set; } = Color.FromHex("333333");

        /// <summary>
        /// The background of the pages.
        /// </summary>
        public Color PageBackground { get; set; } = Color.White;

        /// <summary>
        /// The name of a background image file for the pages; null for none.
        /// </summary>
        public string BackgroundImage { get; set; }

        /// <summary>
        /// A transparent colour.
        /// </summary>
        public Color Transparent { get; set; } = Color.Transparent;

        /// <summary>
        /// The background of highlighted (e.g. unread) rows.
        /// </summary>
        public Color HighlightBackground { get; set; } = Color.FromRgb(250, 223, 226);

        /// <summary>
        /// The background of odd list rows.
        /// </summary>
        public Color AlternatingRowBackground1 { get; set; } = Color.FromRgb(220, 220, 220);

        /// <summary>
        /// The background of even list rows.
        /// </summary>
        public Color AlternatingRowBackground2 { get; set; } = Color.FromRgb(245, 245, 245);

        /// <summary>
        /// A row background lighter than <see cref="AlternatingRowBackground2"/>.
        /// </summary>
        public Color AlternatingRowBackgroundLighter { get; set; } = Color.White;

        /// <summary>
        /// A light grey (dividers, borders).
        /// </summary>
        public Color LightGrey { get; set; } = Color.FromRgb(210, 210, 210);

        /// <summary>
        /// A dark grey (secondary text).
        /// </summary>
        public Color DarkGrey { get; set; } = Color.Gray;

        /// <summary>
        /// A grey darker than <see cref="DarkGrey"/> (labels).
        /// </summary>
        public Color DarkerGrey { get; set; } = Color.FromRgb(64, 64, 64);

        /// <summary>
        /// The background of a video's title.
        /// </summary>
        public Color VideoTitleBackground { get; set; } = Color.FromRgb(36, 39, 45);

        #endregion

        #region Navigation bar and tabs

        /// <summary>
        /// The navigation bar's background.
        /// </summary>
        public Color NavBarBackground { get; set; } = Color.FromHex("333333");

        /// <summary>
        /// The navigation bar's text colour.
        /// </summary>
        public Color NavBarText { get; set; } = Color.White;

        /// <summary>
        /// True when the public (landing) pages' back arrow is black rather than white.
        /// </summary>
        public bool PubicNavColour_IsBlack { get; set; }

        /// <summary>
        /// The text colour of the public (landing) pages' navigation bar.
        /// </summary>
        public Color PublicNavBarTextColour { get; set; } = Color.White;

        /// <summary>
        /// The background of a tab.
        /// </summary>
        public Color TabBackground { get; set; } = Color.FromHex("333333");

        /// <summary>
        /// The text colour of a tab.
        /// </summary>
        public Color TabText { get; set; } = Color.White;

        /// <summary>
        /// The background of the selected tab.
        /// </summary>
        public Color SelectedTabBackground { get; set; } = Color.FromHex("555555");

        /// <summary>
        /// The text colour of the selected tab.
        /// </summary>
        public Color SelectedTabText { get; set; } = Color.White;

        #endregion

        #region Buttons

        /// <summary>
        /// The background of buttons.
        /// </summary>
        public Color ButtonBackground { get; set; } = Color.FromHex("333333");

        /// <summary>
        /// The text colour of buttons.
        /// </summary>
        public Color ButtonText { get; set; } = Color.White;

        /// <summary>
        /// The colour of a button drawn the other way round (text in the button colour).
        /// </summary>
        public Color ButtonAlternativeBackground { get; set; } = Color.FromHex("333333");

        /// <summary>
        /// The background of a page's main button.
        /// </summary>
        public Color MainButtonBackground { get; set; } = Color.FromHex("333333");

        /// <summary>
        /// The text colour of a page's main button.
        /// </summary>
        public Color MainButtonText { get; set; } = Color.White;

        /// <summary>
        /// The corner radius of a page's main button.
        /// </summary>
        public int MainButtonBorders { get; set; }

        /// <summary>
        /// The colour of the survey buttons.
        /// </summary>
        public Color SurveyButtonBackground { get; set; } = Color.FromHex("333333");

        /// <summary>
        /// The image of the pathway's authorise button; null for none.
        /// </summary>
        public ImageSource Button_Authorise { get; set; }

        /// <summary>
        /// The image of the pathway's not-authorised button; null for none.
        /// </summary>
        public ImageSource Button_NoAuthorise { get; set; }

        #endregion

        #region Inputs and search

        /// <summary>
        /// The background of form inputs.
        /// </summary>
        public Color InputBackgroundColor { get; set; } = Color.White;

        /// <summary>
        /// The text colour of form inputs.
        /// </summary>
        public Color InputTextColor { get; set; } = Color.Black;

        /// <summary>
        /// The placeholder colour of form inputs.
        /// </summary>
        public Color InputPlaceholderColor { get; set; } = Color.Gray;

        /// <summary>
        /// The background of editors on iOS.
        /// </summary>
        public Color iOSEditorBackground { get; set; } = Color.FromRgb(239, 239, 239);

        /// <summary>
        /// The background around a search box.
        /// </summary>
        public Color SearchBackground { get; set; } = Color.FromRgb(246, 246, 246);

        /// <summary>
        /// The background of a search box.
        /// </summary>
        public Color SearchBar { get; set; } = Color.White;

        #endregion

        #region Login and landing

        /// <summary>
        /// The background of the login page.
        /// </summary>
        public Color LoginPageBackground { get; set; } = Color.White;

        /// <summary>
        /// The background of the login page's header.
        /// </summary>
        public Color LoginHeaderBackground { get; set; } = Color.Transparent;

        /// <summary>
        /// The background of the login entries.
        /// </summary>
        public Color LoginEntryBackground { get; set; } = Color.White;

        /// <summary>
        /// The height of the login entries.
        /// </summary>
        public double LoginEntryHeight { get; set; } = 35;

        /// <summary>
        /// The colour of the line between the landing page and its login button.
        /// </summary>
        public Color LandingLoginDividerColour { get; set; } = Color.White;

        #endregion
    }
}
