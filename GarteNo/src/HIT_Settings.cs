/*
 * Sets up a red-branded configuration for the shell by assigning properties inherited from
 * Options, all inside one constructor. The steps run in order: text sizes with an Android
 * override, the landing pages, login and menu styling, then a final palette block, the main menu
 * and the pathway screens. Many properties are assigned more than once, and the last assignment
 * wins, so moving a line can change the result. The constructor also fills dic_SettingsFile, which
 * maps a theme name to a settings type, and builds a MainMenu from the half-configured instance.
 */
using System;
using System.Collections.Generic;
using Bravatec.Xamarin.Shell;
using Bravatec.Xamarin.Forms.Menu;
using Xamarin.Forms;
using Bravatec.Xamarin.Forms;

namespace GarteNo
{
    public class HIT_Settings : Bravatec.Xamarin.Shell.Options
    {

        public HIT_Settings()
        {
            MainMenu.BrandName = "HIT";
            // ApplicationId is 75 here and in the blue settings class, so switching theme does not
            // change it.
            ApplicationId = 75;

            VersionLabelText = "Version 1.1.6";

            // LoginPageType is set to this settings class itself, not to a page type.
            LoginPageType = typeof(GarteNo.HIT_Settings);

            // This is the same embedded image used for LandingHeaderLogo and LoginHeaderLogo, so a
            // logo change means updating all three.
            imgs_Login = ImageSource.FromResource("GarteNo.Images.Star_LoginLogo.png");
            BrandingName = "GarteNo";
            // LoginEntryTextSize is outside the Android block below, so it stays 12 on every
            // platform.
            LoginEntryTextSize = 12;

            SmallTextSize = 12;
            PrimaryTextSize = 13;
            SecondaryTextSize = 14;
            LargeTextSize = 16;
            // MenuTextSize is also missing from the Android block, so menu text stays 11 on
            // Android while the other four sizes shrink.
            MenuTextSize = 11;

            iOSStatusBar = true;
            iOSStatusBarBackground = false;

            // Dictionary.Add throws on a duplicate key, so the colour names must stay unique, and
            // this same set has to be kept in step with every other settings class.
            this.dic_SettingsFile.Add("Red", typeof(GarteNo.HIT_Settings));
            this.dic_SettingsFile.Add("Blue", typeof(GarteNo.BRADETEC_Settings));
            this.dic_SettingsFile.Add("Black", typeof(GarteNo.ELSANEX_Settings));
            this.dic_SettingsFile.Add("SeldeRix", typeof(GarteNo.SeldeRix_Settings));

            // On Android the sizes drop a step (for example Large 16 becomes 14); the block must
            // come after the defaults so it overrides them.
            if (Device.OS == TargetPlatform.Android)
            {
                SmallTextSize = 10;
                PrimaryTextSize = 11;
                SecondaryTextSize = 13;
                LargeTextSize = 14;
            }

            // Both flags are false, so the nav bar shows neither its menu nor its buttons.
            ShowNavBarMenu = false;
            ShowNavbarButtons = false;

            // Assigned again further down with the same value; the later assignment is the one
            // that counts.
            NavBarBackground = Color.FromHex("DA061D");

            PathwayGroupTemplateHeight = 215;

            NavBarText = Color.White;

            HideFooters = true;

            RequestEmails = false;

            #region Landing page

            HasLandingPage = true;

            // A29065 is the tan also used for the page 0 and 1 button text and for the final login
            // border colour.
            LandingPageHeaderBackgroundColor = Color.FromHex("A29065");

            // Pages 0 and 1 are replaced below, which discards these ClassIds; only page 2 keeps
            // its value.
            LandingDataPages[0].ClassId = "WHO HIT";
            LandingDataPages[1].ClassId = "WHO BRADETEC";
            // This ClassId survives because page 2 is never replaced, and it matches the "SUPPORT"
            // label given to the third landing item near the end.
            LandingDataPages[2].ClassId = "SUPPORT";

            LandingDataPages[2].PageType = LandingPageType.TextListItemsBottomButton;

            // The indexer needs LandingPageRows to already hold at least one row. The 110 absolute
            // height matches MenuHeaderRow further down.
            LandingPageRows[0] = new RowDefinition { Height = new GridLength(110, GridUnitType.Absolute) };

            LandingPageLoginText = "Log In";

            LandingPageSupportEmailTextColor = Color.FromHex("000000");
            LandingPageSupportNumberTextColor = Color.FromHex("000000");

            LandingPageSupportTeamMessageTextColor = Color.Black;

            LandingHeaderLogo = ImageSource.FromResource("GarteNo.Images.Star_LoginLogo.png");
            LandingLogoHeight = 80;

            // The same value is assigned again in the final palette block, so changing only this
            // line has no effect.
            LandingPageBackgroundColor = Color.FromHex("DA061D");

            // E20613 is a different red from the brand DA061D, and it is not reassigned later, so
            // the landing login button keeps this shade.
            LandingPageLoginButtonBackground = Color.FromHex("E20613");

            LandingLoginDividerColour = Color.Transparent;

            // ButtonBackground is set three times: DA061D here, A29065 in the menu section, and
            // DA061D again in the final block, which is the value that lasts.
            ButtonBackground = Color.FromHex("DA061D");

            // The replacement object's ClassId has to match the label used in kvp_LandingPageItems
            // below, or the two will not pair up.
            LandingDataPages[0] = new LandingPageData
            {
                HeaderImage = ImageSource.FromResource("GarteNo.Images.WhoHIT.png"),
				TextContent = "At Northgate Learning we have a positive vision of what apprenticeships can do: improve individual’s skills and therefore their life chances; make businesses more efficient; and boost the economy. People are at the centre of everything we do; that goes for our own staff as well as those we serve. We take pride in helping people become the best they can be.\n\nFounded by a small group of directors who had successfully established and developed the major training provider ‘Hospitality Plus’, NGL offers hotel and catering apprenticeships across all sectors – not just chefs, bar staff and waiters, but in sales and marketing roles, banqueting and conferencing, events, functions and outside catering.\nOur unparalleled industry experience means that we understand the needs of both the employer and the learner. Each of our trainer-assessors has worked in the industry so has valuable practical experience, local knowledge and an understanding of what learners and employers need to forge a life-enhancing, or business-boosting, relationship.",
                Title = "Who we are",
                PageType = LandingPageType.TextListItemsBottomButton,
                ButtonBackgroundColor = Color.FromHex("ffffff"),
                ButtonTextColor = Color.FromHex("A29065"),
                ClassId = "Who are HIT"
            };

            // Page 1 is also a whole new object. Because the tablet branch below touches only page
            // 0, page 1 keeps the WhoBRADETEC.png header on every device.
            LandingDataPages[1] = new LandingPageData
            {
                HeaderImage = ImageSource.FromResource("GarteNo.Images.WhoBRADETEC.png"),
				TextContent = "At BraneRa we have a positive vision of what apprenticeships can do: improve individual’s skills and therefore their life chances; make businesses more efficient; and boost the economy. People are at the centre of everything we do; that goes for our own staff as well as those we serve. We take pride in helping people become the best they can be.\nBRADETEC trains professional staff in residential care and nursing homes throughout the country. As a wholly owned subsidiary of leading training provider Northgate Learning (NGL), BRADETEC and NGL frequently work together in the same care organisations. With a strong local focus, BRADETEC offers Health and Social Care apprenticeships at all levels up to Registered Manager whilst also offering qualifications to train and develop professions allied to care via the Healthcare Support Services qualifications and other non-care specific qualifications.",
                Title = "Who we are",
                PageType = LandingPageType.TextListItemsBottomButton,
                ButtonBackgroundColor = Color.FromHex("ffffff"),
                ButtonTextColor = Color.FromHex("A29065"),
                ClassId = "Who are BRADETEC"
            };

            // Must run after pages 0 and 1 are replaced, otherwise the replacement would reset the
            // tablet image.
            if (Device.Idiom == TargetIdiom.Tablet)
            {
                // Indexing page 0 assumes LandingDataPages is still non-empty after the
                // replacements above.
                LandingDataPages[0].HeaderImage = ImageSource.FromResource("GarteNo.Images.public_facing_about_us_ipad.jpg");
            }

            LandingPageLoginButtonPosition = LandingPageLoginButtonPosition.Top;

            // This assigns the same Black set in the landing section earlier, so it changes
            // nothing.
            LandingPageSupportTeamMessageTextColor = Color.Black;

            // The White border colour here is later replaced by A29065, so only that later colour
            // shows.
            LandingPageLoginButtonBorderColor = Color.White;
            LandingPageLoginButtonBorderWidth = 1;
            LandingPageLoginButtonBorderRadius = 1;

            #endregion

            LoginPageBackground = Color.Transparent;

            ContactPageHeaderImageLogo = ImageSource.FromResource("GarteNo.Images.Support_header.png");

            LoginHeaderLogo = ImageSource.FromResource("GarteNo.Images.Star_LoginLogo.png");
            // LoginHeaderBackground is assigned Transparent again in the final block, with the
            // same result.
            LoginHeaderBackground = Color.Transparent;
            LoginEntryBackground = Color.FromHex("ffffff");
            // LoginHeaderRow takes a plain number, unlike MenuHeaderRow below, which takes a full
            // RowDefinition.
            LoginHeaderRow = 20;

            // An Absolute GridLength fixes the menu header at 110 units whatever its content
            // needs.
            MenuHeaderRow = new RowDefinition { Height = new GridLength(110, GridUnitType.Absolute) };

            MenuButtonText = Color.FromHex("666666");

            MenuButtonBackground = Color.White;
            TabText = Color.White;
            SelectedTabText = Color.White;

            // ButtonBackground, SubMenuBackBar and MainButtonText are reassigned to the brand red
            // later, so these values do not last.
            ButtonBackground = Color.FromHex("A29065");
            SubMenuBackBar = Color.FromHex("FBCA14");
            // This white is replaced with the brand red later, so menu button text does not end up
            // white.
            MainButtonText = Color.FromHex("ffffff");
            AttachImageButtonShow = true;

            // Each icon comes from an embedded resource whose name is the folder path joined with
            // dots, here GarteNo.Images.HIT. These must be assigned before MenuData is created
            // below.
            MenuBookshelf = ImageSource.FromResource("GarteNo.Images.HIT.hit_Bookshelf.png");

            MenuCourses = ImageSource.FromResource("GarteNo.Images.HIT.hit_Courses.png");

            MenuMessages = ImageSource.FromResource("GarteNo.Images.HIT.hit_Messages.png");

            MenuNews = ImageSource.FromResource("GarteNo.Images.HIT.hit_News.png");

            MenuHeaderLogo = ImageSource.FromResource("GarteNo.Images.HIT.hit_StarLogo.png");

            MenuFacebook = ImageSource.FromResource("GarteNo.Images.HIT.SocialMedia.png");

            // This neutral palette is identical in the blue settings class, so a change here
            // should usually be made in both.
            DarkText = Color.FromRgb(0, 0, 0);
            DarkGrey = Color.Gray;
            TextOnPrimary = Color.FromRgb(255, 255, 255);
            PageBackground = Color.FromRgb(255, 255, 255);
            // LoginEntryHeight 35 sits among the colours but is a size for the login entry fields.
            LoginEntryHeight = 35;
            SearchBackground = Color.FromHex("F6F6F6");
            SearchBar = Color.FromRgb(255, 255, 255);
            LightText = Color.FromRgb(255, 255, 255);
            AlternatingRowBackground1 = Color.FromRgb(220, 220, 220);
            AlternatingRowBackground2 = Color.FromRgb(245, 245, 245);
            HighlightBackground = Color.FromRgb(250, 223, 226);
            ButtonText = Color.FromRgb(255, 255, 255);
            LightGrey = Color.FromRgb(210, 210, 210);
            VideoTitleBackground = Color.FromRgb(36, 39, 45);
            iOSEditorBackground = Color.FromRgb(239, 239, 239);

            SurveyInfoData.Description = "With this tool you can offer your opinions on a range of matters relating to your work. All responses are recorded anonymously to encourage sincere feedback, and we have endeavoured to ensure all surveys are kept short and, above all, relevant. We appreciate you taking the time to complete these surveys, and welcome your honesty.";

            ShowLoginNameInFooter = true;

            EventsMapPosition = EventMapPosition.Bottom;

            LoginUPEntry = Color.Black;

            ShowLocationOnUserProfile = false;
            ShowSiteOnUserProfile = true;

            // Maps a page key to the title shown in its place; keys that are not listed keep their
            // default title.
            PageTitles = new Dictionary<string, string>()
            {
                { "Certificates", "Certs" },
                { "Authorisations", "Auths" },
                { "Pathway", "My Courses" },
                { "Bookshelf", "Library" },
            };

            // The footer colour is set even though HideFooters is true earlier in this
            // constructor.
            FooterBackground = Color.FromHex("303030");
            AppraisalIntroductionBackground = Color.White;

            // These settings style the notification badge: size 22, text 10, white text on opaque
            // red.
            NotificationSize = 22;
            NotificationTextSize = 10;
            NotificationTextColor = Color.White;
            // An opacity of 1 makes the badge fully opaque; lower values between 0 and 1 would let
            // the background show through.
            NotificationOpacity = 1;
            // A six-digit hex string such as ff0000 has no alpha byte, so the colour is fully
            // opaque.
            NotificationBackgroundColor = Color.FromHex("ff0000");

            LandingPageVersion = "LandingV2";

            // Final brand red palette; this block must stay after the earlier assignments so it
            // takes precedence. The selected tab uses a darker red.
            NavBarBackground = Color.FromHex("DA061D");
            LandingPageBackgroundColor = Color.FromHex("DA061D");

            MainButtonText = Color.FromHex("DA061D");

            SubMenuBackBar = Color.FromHex("DA061D");
            UserProfileBackgroundColor = Color.FromHex("DA061D");
            ComposeButtonBackground = Color.FromHex("DA061D");
            AddNewsBackground = Color.FromHex("DA061D");
            ButtonBackground = Color.FromHex("DA061D");
            MainMenuBackground = Color.FromHex("DA061D");
            BehindMenuButtonBackground = Color.FromHex("DA061D");
            TabBackground = Color.FromHex("DA061D");
            MainButtonBackground = Color.FromHex("DA061D");
            // A8000A is R 168, G 0, B 10, which is darker than the 218 red channel of the normal
            // tabs, so the selected tab stands out.
            SelectedTabBackground = Color.FromHex("A8000A");

            // Width and radius end at 0, which overrides the 1 set in the landing page region.
            LandingPageLoginButtonBorderWidth = 0;
            LoginButtonBackground = Color.White;
            LoginHeaderBackground = Color.Transparent;
            RememberMeTextColor = Color.White;
            LandingPageLoginTextColor = Color.White;

            // This is the final border colour, but it is set alongside a width of 0.
            LandingPageLoginButtonBorderColor = Color.FromHex("A29065");
            LandingPageLoginButtonBorderWidth = 0;
            LandingPageLoginButtonBorderRadius = 0;
            // LoginPageIndicatorColor is assigned only here, so white is its one value in this
            // class.
            LoginPageIndicatorColor = Color.White;


            // Built from this instance, so the menu icons and colours must already be assigned by
            // this point.
            MenuData = new MainMenu(this);

            // This flag is set after MenuData is built, so MainMenu cannot have read it during
            // construction.
            ShowSocialLearningDeleteButtonForReviewers = false;

            // Labels match the landing page ClassIds. In ARGB form the "00FFFFFF" colour has alpha
            // 0, so it is transparent.
            kvp_LandingPageItems.Add(new KeyValuePair<ImageSource, KeyValuePair<string, string>>(ImageSource.FromResource("GarteNo.Images.WhoHIT.png"), new KeyValuePair<string, string>("Who are HIT", "00FFFFFF")));
            // The three items are added in page order, and their labels must match the ClassIds on
            // pages 0, 1 and 2.
            kvp_LandingPageItems.Add(new KeyValuePair<ImageSource, KeyValuePair<string, string>>(ImageSource.FromResource("GarteNo.Images.WhoBRADETEC.png"), new KeyValuePair<string, string>("Who are BRADETEC", "00FFFFFF")));
            // The support image is the red variant; the blue theme uses support_blue.png at the
            // same position.
            kvp_LandingPageItems.Add(new KeyValuePair<ImageSource, KeyValuePair<string, string>>(ImageSource.FromResource("GarteNo.Images.support_red.png"), new KeyValuePair<string, string>("SUPPORT", "00FFFFFF")));

            // BackgroundImage takes a bare file name, while PathwayBackgroundImage loads
            // Red_BG.png through its embedded resource path, so renaming the image means updating
            // both lines.
            BackgroundImage = "Red_BG.png";
            // This ends as White and overrides the Transparent set in the landing page region.
            LandingLoginDividerColour = Color.White;

            PathwayBackgroundImage = ImageSource.FromResource("GarteNo.Images.Red_BG.png");
            PathwayBackNavColour = Color.White;
            // The pathway screens use a lighter red than the main brand red.
            PathwayBackgroundColor = Color.FromHex("EC5159");
            // PathwayMenuIcon and PathwayIcon load the same resource; both lines must change to
            // give them different images.
            PathwayMenuIcon = ImageSource.FromResource("GarteNo.Images.PathwayMenuIcon.png");
            PathwayCarouselBG = Color.FromHex("EC5159");
            PathwayIcon = ImageSource.FromResource("GarteNo.Images.PathwayMenuIcon.png");

        }
    }
}
