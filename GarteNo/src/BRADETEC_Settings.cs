/*
 * Configures one brand of a Xamarin.Forms app by setting inherited Options members in a single
 * constructor: identity, text sizes, colours, images, landing pages, login, menu and page titles.
 * Several members are assigned more than once, and the last assignment wins. For example,
 * ButtonBackground is set three times and keeps the final hex, and the login border width goes
 * from 1 to 0. Device checks adjust text sizes for Android and the first landing image for
 * tablets. The menu object is built near the end from this instance, after most appearance values
 * are already in place.
 */
using System;
using System.Collections.Generic;
using Bravatec.Xamarin.Shell;
using Bravatec.Xamarin.Forms.Menu;
using Xamarin.Forms;
using Bravatec.Xamarin.Forms;

namespace GarteNo
{
    public class BRADETEC_Settings : Bravatec.Xamarin.Shell.Options
    {

        /// <summary>
        /// Reads no parameters. Every value is fixed here, except where the platform or idiom
        /// checks pick different ones.
        /// </summary>
        public BRADETEC_Settings()
        {
            MainMenu.BrandName = "BRADETEC";
            ApplicationId = 75;

            // This is a literal display string, so it is not read from the assembly version and
            // must be edited by hand for each release.
            VersionLabelText = "Version 1.1.6";

            LoginPageType = typeof(GarteNo.BRADETEC_Settings);

            BrandingName = "GarteNo";
            LoginEntryTextSize = 12;

            // These are the default sizes. The Android branch below lowers four of them and leaves
            // MenuTextSize at 11.
            SmallTextSize = 12;
            PrimaryTextSize = 13;
            SecondaryTextSize = 14;
            LargeTextSize = 16;
            MenuTextSize = 11;

            iOSStatusBar = true;
            iOSStatusBarBackground = false;

            // The higher index is removed first so that index 3 still refers to the original
            // fourth entry. In the reverse order, the original fifth entry would end up at index 3
            // and the sixth would be removed instead. The list needs at least five entries, or
            // RemoveAt throws; entries 0 to 2 are used later.
            LandingDataPages.RemoveAt(4);
            LandingDataPages.RemoveAt(3);

            // Maps colour names to settings types, and this class is registered under "Blue".
            this.dic_SettingsFile.Add("Red", typeof(GarteNo.HIT_Settings));
            this.dic_SettingsFile.Add("Blue", typeof(GarteNo.BRADETEC_Settings));
            this.dic_SettingsFile.Add("Black", typeof(GarteNo.ELSANEX_Settings));
            this.dic_SettingsFile.Add("SeldeRix", typeof(GarteNo.SeldeRix_Settings));

            // Only on Android, the sizes shift. For example, PrimaryTextSize 13 becomes 11 and
            // LargeTextSize 16 becomes 14.
            if (Device.OS == TargetPlatform.Android)
            {
                SmallTextSize = 10;
                PrimaryTextSize = 11;
                SecondaryTextSize = 13;
                LargeTextSize = 14;
            }

            ShowNavBarMenu = false;
            ShowNavbarButtons = false;

            NavBarText = Color.White;

            HideFooters = true;

            PathwayGroupTemplateHeight = 215;

            NavBarBackground = Color.FromHex("00A3B4");

            imgs_Login = ImageSource.FromResource("GarteNo.Images.BRADETEC.BlueStar_logo.png");

            RequestEmails = false;

            #region Landing page

            HasLandingPage = true;

            LandingPageHeaderBackgroundColor = Color.FromHex("A29065");

            // The ClassId values on entries 0 and 1 do not last, because those entries are
            // replaced by new LandingPageData objects further down. Only entry 2 keeps "SUPPORT"
            // and the page type set on the next line.
            LandingDataPages[0].ClassId = "WHO HIT";
            LandingDataPages[1].ClassId = "WHO BRADETEC";
            LandingDataPages[2].ClassId = "SUPPORT";

            LandingDataPages[2].PageType = LandingPageType.TextListItemsBottomButton;

            // Fixes the first landing grid row at 110 absolute units; LandingPageRows must already
            // have at least one row.
            LandingPageRows[0] = new RowDefinition { Height = new GridLength(110, GridUnitType.Absolute) };

            LandingPageLoginText = "Log In";

            LandingPageSupportEmailTextColor = Color.FromHex("000000");
            LandingPageSupportNumberTextColor = Color.FromHex("000000");

            LandingPageSupportTeamMessageTextColor = Color.Black;

            LandingHeaderLogo = ImageSource.FromResource("GarteNo.Images.BRADETEC.BlueStar_logo.png");
            LandingLogoHeight = 80;

            LandingLoginDividerColour = Color.White;

            LandingPageLoginButtonBackground = Color.FromHex("00A3B4");

            // This second assignment replaces the White set just above, so the divider ends up
            // Transparent.
            LandingLoginDividerColour = Color.Transparent;

            LandingPageBackgroundColor = Color.FromHex("00A3B4");

            ButtonBackground = Color.FromHex("00A3B4");
            // MainButtonText is set to this same hex again later, and ButtonBackground is
            // reassigned twice more.
            MainButtonText = Color.FromHex("00A3B4");

            // Creates a new object rather than editing the existing one. Its ClassId matches the
            // first label added to kvp_LandingPageItems near the end of the constructor.
            LandingDataPages[0] = new LandingPageData
            {
                HeaderImage = ImageSource.FromResource("GarteNo.Images.WhoHIT.png"),
				TextContent = "At Northgate Learning we have a positive vision of what apprenticeships can do: improve individual’s skills and therefore their life chances; make businesses more efficient; and boost the economy. People are at the centre of everything we do; that goes for our own staff as well as those we serve. We take pride in helping people become the best they can be.\n\nFounded by a small group of directors who had successfully established and developed the major training provider ‘Hospitality Plus’, NGL offers hotel and catering apprenticeships across all sectors – not just chefs, bar staff and waiters, but in sales and marketing roles, banqueting and conferencing, events, functions and outside catering.\nOur unparalleled industry experience means that we understand the needs of both the employer and the learner. Each of our trainer-assessors has worked in the industry so has valuable practical experience, local knowledge and an understanding of what learners and employers need to forge a life-enhancing, or business-boosting, relationship.",
                Title = "Who we are",
                PageType = LandingPageType.TextListItemsBottomButton,
                ButtonBackgroundColor = Color.FromHex("ffffff"),
                ButtonTextColor = Color.FromHex("A29065"),
                ClassId = "Who is HIT"
            };

            LandingDataPages[1] = new LandingPageData
            {
                HeaderImage = ImageSource.FromResource("GarteNo.Images.WhoBRADETEC.png"),
				TextContent = "At BraneRa we have a positive vision of what apprenticeships can do: improve individual’s skills and therefore their life chances; make businesses more efficient; and boost the economy. People are at the centre of everything we do; that goes for our own staff as well as those we serve. We take pride in helping people become the best they can be.\nBRADETEC trains professional staff in residential care and nursing homes throughout the country. As a wholly owned subsidiary of leading training provider Northgate Learning (NGL), BRADETEC and NGL frequently work together in the same care organisations. With a strong local focus, BRADETEC offers Health and Social Care apprenticeships at all levels up to Registered Manager whilst also offering qualifications to train and develop professions allied to care via the Healthcare Support Services qualifications and other non-care specific qualifications.",
                Title = "Who we are",
                PageType = LandingPageType.TextListItemsBottomButton,
                ButtonBackgroundColor = Color.FromHex("ffffff"),
                ButtonTextColor = Color.FromHex("A29065"),
                ClassId = "Who is BRADETEC"
            };

            // Must run after entry 0 is replaced above; if it ran earlier, the new object would
            // discard the tablet header image.
            if (Device.Idiom == TargetIdiom.Tablet)
            {
                LandingDataPages[0].HeaderImage = ImageSource.FromResource("GarteNo.Images.public_facing_about_us_ipad.jpg");
            }

            LandingPageLoginButtonPosition = LandingPageLoginButtonPosition.Top;

            LandingPageSupportTeamMessageTextColor = Color.Black;

            // These border values are temporary; width and radius are later set to 0, and the
            // colour is changed.
            LandingPageLoginButtonBorderColor = Color.White;
            LandingPageLoginButtonBorderWidth = 1;
            LandingPageLoginButtonBorderRadius = 1;

            #endregion

            ContactPageHeaderImageLogo = ImageSource.FromResource("GarteNo.Images.Support_header.png");

            LoginHeaderLogo = ImageSource.FromResource("GarteNo.Images.BRADETEC.BlueStar_logo.png");
            LoginEntryBackground = Color.FromHex("ffffff");
            LoginHeaderRow = 20;
            LoginPageBackground = Color.Transparent;

            // Gives the menu header the same 110-unit absolute height as the first landing row.
            MenuHeaderRow = new RowDefinition { Height = new GridLength(110, GridUnitType.Absolute) };

            MenuButtonText = Color.FromHex("666666");

            MenuButtonBackground = Color.White;
            TabText = Color.White;
            SelectedTabText = Color.White;

            // Not final: ButtonBackground is set back to the nav bar hex in the colour block near
            // the end. SubMenuBackBar is likewise overwritten there.
            ButtonBackground = Color.FromHex("A29065");
            SubMenuBackBar = Color.FromHex("FBCA14");
            MainButtonText = Color.FromHex("00A3B4");

            AttachImageButtonShow = true;

            MenuBookshelf = ImageSource.FromResource("GarteNo.Images.BRADETEC.bradetec_Bookshelf.png");

            MenuCourses = ImageSource.FromResource("GarteNo.Images.BRADETEC.bradetec_Courses.png");

            MenuMessages = ImageSource.FromResource("GarteNo.Images.BRADETEC.bradetec_Messages.png");

            MenuNews = ImageSource.FromResource("GarteNo.Images.BRADETEC.bradetec_News.png");

            MenuHeaderLogo = ImageSource.FromResource("GarteNo.Images.BRADETEC.bradetec_StarLogo.png");

            MenuFacebook = ImageSource.FromResource("GarteNo.Images.BRADETEC.Social_Medi_Blue.png");

            // FromRgb takes 0 to 255 channel values, so (0,0,0) gives black text and (255,255,255)
            // gives white.
            DarkText = Color.FromRgb(0, 0, 0);
            DarkGrey = Color.Gray;
            TextOnPrimary = Color.FromRgb(255, 255, 255);
            PageBackground = Color.FromRgb(255, 255, 255);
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

            // Assigning a new dictionary discards any titles the base class may have held. Keys
            // are default page names and values are the shown titles, so "Pathway" appears as "My
            // Courses".
            PageTitles = new Dictionary<string, string>()
            {
                { "Certificates", "Certs" },
                { "Authorisations", "Auths" },
                { "Pathway", "My Courses" },
                { "Bookshelf", "Library" },
            };

            FooterBackground = Color.FromHex("303030");
            AppraisalIntroductionBackground = Color.White;

			// These values style the notification badge: its size, text size, white text, full
			// opacity and red hex background.
			NotificationSize = 22;
			NotificationTextSize = 10;
			NotificationTextColor = Color.White;
			NotificationOpacity = 1;
			NotificationBackgroundColor = Color.FromHex("ff0000");

			LandingPageVersion = "LandingV2";

            // Final colour pass. These assignments override the earlier SubMenuBackBar and
            // ButtonBackground values. Only the selected tab gets a different, darker hex.
            SubMenuBackBar = Color.FromHex("00A3B4");
            UserProfileBackgroundColor = Color.FromHex("00A3B4");
            ComposeButtonBackground = Color.FromHex("00A3B4");
            AddNewsBackground = Color.FromHex("00A3B4");
            ButtonBackground = Color.FromHex("00A3B4");
            MainMenuBackground = Color.FromHex("00A3B4");
            BehindMenuButtonBackground = Color.FromHex("00A3B4");
            TabBackground = Color.FromHex("00A3B4");
            MainButtonBackground = Color.FromHex("00A3B4");
            SelectedTabBackground = Color.FromHex("0C7E89");

            // Width is set to 0 here and again below, together with radius 0, so the border colour
            // assigned below has no visible width.
            LandingPageLoginButtonBorderWidth = 0;
            LoginButtonBackground = Color.White;
            LoginHeaderBackground = Color.Transparent; 
            RememberMeTextColor = Color.White;
            LandingPageLoginTextColor = Color.White;

            LandingPageLoginButtonBorderColor = Color.FromHex("A29065");
            LandingPageLoginButtonBorderWidth = 0;
            LandingPageLoginButtonBorderRadius = 0;
            LoginPageIndicatorColor = Color.White;


            // Created after most appearance properties are set. Whatever MainMenu reads from this
            // instance during construction therefore sees the values above, but not the later
            // image and pathway settings.
            MenuData = new MainMenu(this);

            ShowSocialLearningDeleteButtonForReviewers = false;

            // Each item pairs an image with a label and a colour string. The labels match the
            // ClassId values given to the three landing pages.
            kvp_LandingPageItems.Add(new KeyValuePair<ImageSource, KeyValuePair<string, string>>(ImageSource.FromResource("GarteNo.Images.WhoHIT.png"), new KeyValuePair<string, string>("Who is HIT", "00FFFFFF")));
            kvp_LandingPageItems.Add(new KeyValuePair<ImageSource, KeyValuePair<string, string>>(ImageSource.FromResource("GarteNo.Images.WhoBRADETEC.png"), new KeyValuePair<string, string>("Who is BRADETEC", "00FFFFFF")));
            kvp_LandingPageItems.Add(new KeyValuePair<ImageSource, KeyValuePair<string, string>>(ImageSource.FromResource("GarteNo.Images.support_blue.png"), new KeyValuePair<string, string>("SUPPORT", "00FFFFFF")));

            // BackgroundImage is a plain file name, while PathwayBackgroundImage loads the same
            // name as an embedded resource under the GarteNo.Images prefix.
            BackgroundImage = "Blue_BG.png";
            PathwayBackgroundImage = ImageSource.FromResource("GarteNo.Images.Blue_BG.png");

            PathwayBackNavColour = Color.White;
            PathwayBackgroundColor = Color.FromHex("00A3B4");
            // PathwayMenuIcon and PathwayIcon load the same embedded resource.
            PathwayMenuIcon = ImageSource.FromResource("GarteNo.Images.PathwayMenuIcon.png");
            PathwayCarouselBG = Color.FromHex("00A3B4");
            PathwayIcon = ImageSource.FromResource("GarteNo.Images.PathwayMenuIcon.png");

        }


    }
}
