/*
 * Sets up the app's default look, layout and landing content by assigning values to members
 * inherited from Bravatec.Xamarin.Shell.Options. Everything happens in one constructor, and the
 * order of steps matters. Several properties are assigned more than once, and the last assignment
 * is the one that stays. Some values are changed by platform or device checks that run once, when
 * the object is built. Later steps read values set earlier: the menu data is built from the menu
 * colour, logo and status-bar flag. The landing page list is also changed in place, by index.
 */
using System;
using System.Collections.Generic;
using Xamarin.Forms;

namespace GarteNo
{
    /// <summary>
    /// Holds the default settings; all of its work is done in the constructor.
    /// </summary>
    public class Default_Settings : Bravatec.Xamarin.Shell.Options
    {
        /// <summary>
        /// Steps run in order from top to bottom, so when a property is set twice, the last value
        /// wins; for example, ButtonBackground ends as A51C71.
        /// </summary>
        public Default_Settings()
        {
            MainMenu.BrandName = "";
            BackgroundImage = "";
            ApplicationId = 75;
            VersionLabelText = "Version 1.1.6";
            LoginPageType = typeof(Default_Settings);
            BrandingName = "GarteNo";
            LoginEntryTextSize = 12;
            iOSStatusBar = true;
            iOSStatusBarBackground = false;
            SmallTextSize = 12;
            PrimaryTextSize = 13;
            SecondaryTextSize = 14;
            LargeTextSize = 16;
            MenuTextSize = 11;

            // The platform is checked once, at construction. On Android the small, primary,
            // secondary and large sizes fall from 12, 13, 14 and 16 to 10, 11, 13 and 14.
            // MenuTextSize stays at 11 on every platform.
            if (Device.OS == TargetPlatform.Android)
            {
                SmallTextSize = 10;
                PrimaryTextSize = 11;
                SecondaryTextSize = 13;
                LargeTextSize = 14;
            }

            // Each key is paired with a settings type, not with an instance.
            dic_SettingsFile.Add("Red", typeof(GarteNo.HIT_Settings));
            dic_SettingsFile.Add("Blue", typeof(GarteNo.BRADETEC_Settings));
            dic_SettingsFile.Add("Black", typeof(GarteNo.ELSANEX_Settings));
            dic_SettingsFile.Add("SeldeRix", typeof(GarteNo.SeldeRix_Settings));

            ShowNavBarMenu = false;
            ShowNavbarButtons = false;
            
            imgs_Login = ImageSource.FromResource("GarteNo.Images.Star_Logo.png");
            NavBarText = Color.White;

            // HideFooters is set to false again further down, so footers are shown in the end.
            HideFooters = true;
            RequestEmails = false;

            // Landing Page Properties
            HasLandingPage = true;

            LandingPageHeaderBackgroundColor = Color.FromHex("A29065");

            // These ClassId values are set on the page objects already held at indexes 0 and 1.
            // Both objects are replaced further down, so the ClassIds that stay are "Who is HIT"
            // and "Who is BRADETEC".
            LandingDataPages[0].ClassId = "WHO HIT";
            LandingDataPages[1].ClassId = "WHO BRADETEC";

            // Index 2 is not replaced later, so "SUPPORT" stays as its ClassId and matches the
            // third landing item key.
            LandingDataPages[2].ClassId = "SUPPORT";
            LandingDataPages[2].PageType = Bravatec.Xamarin.Forms.LandingPageType.Info;

            // Gives the first landing row a fixed height of 110 units, the same as the menu header
            // row.
            LandingPageRows[0] = new RowDefinition { Height = new GridLength(110, GridUnitType.Absolute) };

            LandingPageLoginText = "Log In";

            LandingPageSupportEmailTextColor = Color.FromHex("000000");
            LandingPageSupportNumberTextColor = Color.FromHex("000000");
            LandingPageSupportTeamMessageTextColor = Color.Black;

            LandingHeaderLogo = ImageSource.FromResource("GarteNo.Images.Star_Logo.png");
            LandingLogoHeight = 80;
            LandingPageBackgroundColor = Color.FromHex("A51C71");
            LandingPageLoginButtonBackground = Color.FromHex("CB176F");
            LandingLoginDividerColour = Color.Transparent;
            // ButtonBackground is set again further down; the value that stays is A51C71.
            ButtonBackground = Color.FromHex("A51C71");

            // This builds a new page object and puts it at index 0. Any change made to the old
            // object at index 0 before this point is lost.
            LandingDataPages[0] = new Bravatec.Xamarin.Forms.LandingPageData
            {
                HeaderImage = Xamarin.Forms.ImageSource.FromResource("GarteNo.Images.WhoHIT.png"),
                TextContent = "At Brightway Academy we have a positive vision of what apprenticeships can do: improve individual’s skills and therefore their life chances; make businesses more efficient; and boost the economy. People are at the centre of everything we do; that goes for our own staff as well as those we serve. We take pride in helping people become the best they can be.\n\nFounded by a small group of directors who had successfully established and developed the major training provider ‘Fairhaven Learning’, BWA offers hotel and catering apprenticeships across all sectors – not just chefs, bar staff and waiters, but in sales and marketing roles, banqueting and conferencing, events, functions and outside catering.\nOur unparalleled industry experience means that we understand the needs of both the employer and the learner. Each of our trainer-assessors has worked in the industry so has valuable practical experience, local knowledge and an understanding of what learners and employers need to forge a life-enhancing, or business-boosting, relationship.",
                Title = "Who we are",
                PageType = Bravatec.Xamarin.Forms.LandingPageType.Info,
                ButtonBackgroundColor = Color.FromHex("ffffff"),
                ButtonTextColor = Color.FromHex("A29065"),
                ClassId= "Who is HIT",
            };
            // This replaces the object at index 1 in the same way, so its earlier ClassId is
            // overwritten by "Who is BRADETEC", matching the second kvp_LandingPageItems key.
            LandingDataPages[1] = new Bravatec.Xamarin.Forms.LandingPageData
            {
                HeaderImage = Xamarin.Forms.ImageSource.FromResource("GarteNo.Images.WhoBRADETEC.png"),
                TextContent = "At BraneRa we have a positive vision of what apprenticeships can do: improve individual’s skills and therefore their life chances; make businesses more efficient; and boost the economy. People are at the centre of everything we do; that goes for our own staff as well as those we serve. We take pride in helping people become the best they can be.\nBRADETEC trains professional staff in residential care and nursing homes throughout the country. As a wholly owned subsidiary of leading training provider Brightway Academy (BWA), BRADETEC and BWA frequently work together in the same care organisations. With a strong local focus, BRADETEC offers Health and Social Care apprenticeships at all levels up to Registered Manager whilst also offering qualifications to train and develop professions allied to care via the Healthcare Support Services qualifications and other non-care specific qualifications.",
                Title = "Who we are",
                PageType = Bravatec.Xamarin.Forms.LandingPageType.Info,
                ButtonBackgroundColor = Color.FromHex("ffffff"),
                ButtonTextColor = Color.FromHex("A29065"),
                ClassId="Who is BRADETEC"
            };

            // This must come after index 0 is replaced above. If it ran earlier, the new object's
            // WhoHIT header image would overwrite the tablet image.
            if (Device.Idiom == TargetIdiom.Tablet)
            {
                LandingDataPages[0].HeaderImage = ImageSource.FromResource("GarteNo.Images.public_facing_about_us_ipad.jpg");
            }

            // Index 4 is removed before index 3. Removing 3 first would move the old item 4 down
            // to index 3, and the next call would then hit a different item or a position that no
            // longer exists. The list must hold at least five pages here. Afterwards only pages 0
            // to 2 are left, and they line up with the three landing items added below.
            LandingDataPages.RemoveAt(4);
            LandingDataPages.RemoveAt(3);

            LandingPageLoginButtonPosition = Bravatec.Xamarin.Shell.LandingPageLoginButtonPosition.Middle;

            LandingPageSupportTeamMessageTextColor = Color.Black;
            // The border colour, width and radius set here are set again further down, to A29065,
            // 0 and 0.
            LandingPageLoginButtonBorderColor = Color.White;
            LandingPageLoginButtonBorderWidth = 1;
            LandingPageLoginButtonBorderRadius = 1;
            PathwayGroupTemplateHeight = 215;

            ContactPageHeaderImageLogo = Xamarin.Forms.ImageSource.FromResource("GarteNo.Images.Support_header.png");

            LoginHeaderLogo = ImageSource.FromResource("GarteNo.Images.Star_LoginLogo.png");
            LoginEntryBackground = Color.FromHex("ffffff");
            LoginHeaderRow = 20;
            LoginPageBackground = Color.Transparent;

            // The menu header row is fixed at 110 units, the same height as the first landing row.
            MenuHeaderRow = new RowDefinition { Height = new GridLength(110, GridUnitType.Absolute) };
            MenuButtonText = Color.FromHex("666666");
            MenuButtonBackground = Color.White;

            TabText = Color.White;
            SelectedTabText = Color.White;

            // This middle value is replaced a few lines below, so buttons end with the A51C71
            // background.
            ButtonBackground = Color.FromHex("A29065");
            SubMenuBackBar = Color.FromHex("FBCA14");
            MainButtonText = Color.FromHex("A51C71");

            AttachImageButtonShow = true;

            MenuBookshelf = ImageSource.FromResource("GarteNo.Images.Star.bookshelf.png");
            MenuCourses = ImageSource.FromResource("GarteNo.Images.Star.courses.png");
            MenuMessages = ImageSource.FromResource("GarteNo.Images.Star.messages.png");
            MenuNews = ImageSource.FromResource("GarteNo.Images.Star.news.png");
            MenuHeaderLogo = ImageSource.FromResource("GarteNo.Images.HIT.hit_StarLogo.png");
            MenuFacebook = ImageSource.FromResource("GarteNo.Images.Star.social_media.png");

            // MenuData reads MainMenuBackground further down, so this colour must be set before
            // that block.
            MainMenuBackground = Color.FromHex("A51C71");
            AddNewsBackground = Color.FromHex("A51C71");
            NavBarBackground = Color.FromHex("A51C71");
            ComposeButtonBackground = Color.FromHex("A51C71");

            SelectedTabBackground = Color.FromHex("A8000A");
            TabBackground = Color.FromHex("A51C71");
            MainButtonBackground = Color.FromHex("A51C71");
            ButtonBackground = Color.FromHex("A51C71");

            DarkText = Color.FromRgb(0, 0, 0);
            DarkGrey = Color.Gray;
            TextOnPrimary = Color.FromRgb(255, 255, 255);
            PageBackground = Color.FromRgb(255, 255, 255);
            LoginEntryHeight = 35d;
            SearchBackground = Color.FromHex("F6F6F6");
            SearchBar = Color.FromRgb(255, 255, 255);
            LightText = Color.FromRgb(255, 255, 255);
            AlternatingRowBackground1 = Color.FromRgb(220, 220, 220);
            AlternatingRowBackground2 = Color.FromRgb(245, 245, 245);
            HighlightBackground = Color.FromRgb(250, 223, 226);
            ButtonText = Color.FromRgb(255, 255, 255);
            LightGrey = Color.FromRgb(210, 210, 210);
            VideoTitleBackground = Color.FromRgb(36, 39, 45);

            // Colours made with FromRgb take red, green and blue values from 0 to 255. For
            // example, 239, 239, 239 is a light grey.
            iOSEditorBackground = Color.FromRgb(239, 239, 239);

            SurveyInfoData.Description = "With this tool you can offer your opinions on a range of matters relating to your work. All responses are recorded anonymously to encourage sincere feedback, and we have endeavoured to ensure all surveys are kept short and, above all, relevant. We appreciate you taking the time to complete these surveys, and welcome your honesty.";

            ShowLoginNameInFooter = true;
            EventsMapPosition = Bravatec.Xamarin.Shell.EventMapPosition.LeftOfDetails;
            LoginUPEntry = Color.Black;
            ShowLocationOnUserProfile = false;
            ShowSiteOnUserProfile = true;
            // Replaces the whole title dictionary. Each key is a page name and each value is the
            // shorter title shown for it, such as "Pathway" shown as "My Courses".
            PageTitles = new Dictionary<string, string>
            {
                { "Certificates" , "Certs" },
                { "Authorisations" , "Auths" },
                { "Pathway" , "My Courses" }
            };
            FooterBackground = Color.FromHex("303030");
            AppraisalIntroductionBackground = Color.White;
            NotificationSize = 22;
            NotificationTextSize = 10;
            NotificationTextColor = Color.White;
            NotificationOpacity = 1;
            NotificationBackgroundColor = Color.FromHex("ff0000");
            LandingPageVersion = "LandingV2";
            // This replaces the FBCA14 value given earlier, so the sub-menu back bar matches the
            // main menu colour.
            SubMenuBackBar = Color.FromHex("A51C71");
            UserProfileBackgroundColor = Color.FromHex("A51C71");
            BehindMenuButtonBackground = Color.FromHex("A51C71");
            SelectedTabBackground = Color.FromHex("A8000A");

            // LandingPageLoginButtonBorderWidth is set to 0 here and again a few lines down. Both
            // replace the earlier value of 1.
            LandingPageLoginButtonBorderWidth = 0;
            LoginButtonBackground = Color.White;
            LoginHeaderBackground = Color.Transparent;
            RememberMeTextColor = Color.White;
            LandingPageLoginTextColor = Color.White;
            // This colour is used with a border width and radius of 0, so no border line is drawn.
            LandingPageLoginButtonBorderColor = Color.FromHex("A29065");
            LandingPageLoginButtonBorderWidth = 0;
            LandingPageLoginButtonBorderRadius = 0;

            LoginPageIndicatorColor = Color.White;
            LoginPageBackground = Color.Transparent;
            HideFooterOnLoginPage = false;
            // This overrides the earlier HideFooters = true.
            HideFooters = false;

            // MenuData is built now, from the values these properties hold at this point. Colour
            // is a struct, so Background gets a copy of the value. The header grid and image are
            // also created here. Changing MainMenuBackground or MenuHeaderLogo after this line
            // does not change this menu. new MainMenu(this) receives this object while the
            // constructor is still running, so anything it reads from it is what has been set
            // above.
            MenuData = new Bravatec.Xamarin.Forms.Menu.MenuData()
            {
                MenuButtons = new MainMenu(this).MenuButtons,
                Background = MainMenuBackground,
                Header = new Xamarin.Forms.Grid()
                {
                    BackgroundColor = MainMenuBackground,
                    Padding = iOSStatusBar == true && Device.OS == TargetPlatform.iOS ? new Thickness(5, 10, 5, 0) : new Thickness(5),
                    Children =
                    {
                        new Image {Source = MenuHeaderLogo, Aspect = Aspect.AspectFit}

                    }
                }
            };

            // Hides the social learning delete button from reviewers.
            ShowSocialLearningDeleteButtonForReviewers = false;

            // Each key string must equal the ClassId of a landing data page, which here are "Who
            // is HIT", "Who is BRADETEC" and "SUPPORT". The order of these entries follows the page
            // order.
            kvp_LandingPageItems.Add(new KeyValuePair<ImageSource, KeyValuePair<string, string>>(ImageSource.FromResource("GarteNo.Images.WhoHIT.png"), new KeyValuePair<string, string>("Who is HIT", "00FFFFFF")));
            // Each entry pairs a header image with a key string and a colour string.
            kvp_LandingPageItems.Add(new KeyValuePair<ImageSource, KeyValuePair<string, string>>(ImageSource.FromResource("GarteNo.Images.WhoBRADETEC.png"), new KeyValuePair<string, string>("Who is BRADETEC", "00FFFFFF")));

            kvp_LandingPageItems.Add(new KeyValuePair<ImageSource, KeyValuePair<string, string>>(ImageSource.FromResource("GarteNo.Images.Support.png"), new KeyValuePair<string, string>("SUPPORT", "00FFFFFF")));

            // This replaces the Transparent divider colour set earlier, so the landing login
            // divider is white in the end.
            LandingLoginDividerColour = Color.White;
            // This replaces the empty string assigned at the start, so the background image name
            // that stays is "Star_BG.png".
            BackgroundImage = "Star_BG.png";
            // The pathway screens get a background image and a plain colour of EC5159. The same
            // EC5159 is used for the pathway carousel below.
            PathwayBackgroundImage = ImageSource.FromResource("GarteNo.Images.Red_BG.png");
            PathwayBackNavColour = Color.White;
            PathwayBackgroundColor = Color.FromHex("EC5159");
            // One embedded image resource serves as both the pathway menu icon and the pathway
            // icon.
            PathwayMenuIcon = ImageSource.FromResource("GarteNo.Images.PathwayMenuIcon.png");
            PathwayCarouselBG = Color.FromHex("EC5159");
            PathwayIcon = ImageSource.FromResource("GarteNo.Images.PathwayMenuIcon.png");
        }
    }
}
