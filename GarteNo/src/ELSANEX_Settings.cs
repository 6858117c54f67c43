/*
 * Configures one brand's look and behaviour for a Xamarin.Forms shell app by setting members
 * inherited from Options, all inside a single constructor: text sizes, colours, images, landing
 * pages, login layout and menu. Everything is a sequence of assignments, so for any member set
 * more than once only the last assignment counts after construction. The inherited landing-page
 * list is edited in place: entries 0 and 1 are replaced, entry 2 is retyped, and the original
 * entries 3 and 4 are removed, leaving three pages that line up with the three items added to
 * kvp_LandingPageItems. The menu header is built near the end, so it captures colour and logo
 * values as they stand at that point.
 */
using System.Collections.Generic;
using Bravatec.Xamarin.Forms;
using Bravatec.Xamarin.Forms.Menu;
using Bravatec.Xamarin.Shell;
using ImageCircle.Forms.Plugin.Abstractions;
using Xamarin.Forms;

namespace GarteNo
{
    public class ELSANEX_Settings : Bravatec.Xamarin.Shell.Options
    {
        /// <summary>
        /// The constructor writes into objects and collections the base class must already provide:
        /// LandingDataPages (indexed up to 4 and then shortened), LandingPageRows,
        /// dic_SettingsFile, kvp_LandingPageItems and SurveyInfoData.
        /// </summary>
        public ELSANEX_Settings()
		{
			imgs_Login = ImageSource.FromResource("GarteNo.Images.elsanex_logo.png");

			MainMenu.BrandName = "ELSANEX";

            BackgroundImage = "";
			ApplicationId = 75;
			VersionLabelText = "Version 1.1.6";
			LoginPageType = typeof(ELSANEX_Settings);
            BrandingName = "GarteNo";
            LoginEntryTextSize = 12;
            iOSStatusBar = true;
            iOSStatusBarBackground = false;
            SmallTextSize = 12;
            PrimaryTextSize = 13;
            SecondaryTextSize = 14;
            LargeTextSize = 16;
            MenuTextSize = 11;
            // MenuTextSize is not reset here, so it stays 11 on every platform. On Android the
            // other four sizes drop: 12→10, 13→11, 14→13, 16→14.
            if (Device.OS == TargetPlatform.Android)
            {
                //Reset font sizes for Android
                SmallTextSize = 10;
                PrimaryTextSize = 11;
                SecondaryTextSize = 13;
                LargeTextSize = 14;
            }

            // Four colour-named keys each map to a settings type, and "Black" points back to this
            // class.
            dic_SettingsFile.Add("Red", typeof(HIT_Settings));
			dic_SettingsFile.Add("Blue", typeof(BRADETEC_Settings));
			dic_SettingsFile.Add("Black", typeof(ELSANEX_Settings));
		    dic_SettingsFile.Add("SeldeRix", typeof(SeldeRix_Settings));

            ShowNavBarMenu = false;
            ShowNavbarButtons = false;
            NavBarBackground = Color.FromHex("BE1522");
            NavBarText = Color.White;
            HideFooters = true;

            RequestEmails = false;

			HasLandingPage = true;
			LandingPageHeaderBackgroundColor = Color.FromHex("A29065");

            // These ClassId edits on entries 0 and 1 do not last, because both entries are
            // replaced by new LandingPageData objects further down. Only the changes to entry 2
            // survive.
            LandingDataPages[0].ClassId = "WHO HIT";
            LandingDataPages[1].ClassId = "WHO BRADETEC";
            LandingDataPages[2].ClassId = "SUPPORT";
            LandingDataPages[2].PageType = Bravatec.Xamarin.Forms.LandingPageType.Page;

            // The first landing-page grid row gets a fixed height of 110, replacing whatever row
            // the base class put at index 0.
            LandingPageRows[0] = new RowDefinition
            {
				Height = new GridLength(110)
			};

			LandingPageLoginText = "Log In";
			LandingPageSupportEmailTextColor = Color.FromHex("000000");
			LandingPageSupportNumberTextColor = Color.FromHex("000000");
			LandingPageSupportTeamMessageTextColor = Color.Black;

			LandingHeaderLogo = ImageSource.FromResource("GarteNo.Images.elsanex_logo.png");
			LandingLogoHeight = 80;

			LandingPageBackgroundColor = Color.FromHex("BE1522");
			LandingPageLoginButtonBackground = Color.FromHex("BE1522");

			LandingLoginDividerColour = Color.Transparent;
			// ButtonBackground is assigned four times in this constructor (BE1522, A29065, BE1522,
			// BE1522). The value in effect afterwards is BE1522, from the last colour block.
			ButtonBackground = Color.FromHex("BE1522");

			// Assigning a new object replaces the whole entry. Any property not set in this
			// initializer takes the LandingPageData default, not a value the base class had set.
			LandingDataPages[0] = new LandingPageData
			{
				HeaderImage = ImageSource.FromResource("GarteNo.Images.WhoHIT.png"),
				TextContent = "At Meridian Skills we have a positive vision of what apprenticeships can do: improve individual’s skills and therefore their life chances; make businesses more efficient; and boost the economy. People are at the centre of everything we do; that goes for our own staff as well as those we serve. We take pride in helping people become the best they can be.\n\nFounded by a small group of directors who had successfully established and developed the major training provider ‘Harbourline Services’, Meridian offers hotel and catering apprenticeships across all sectors – not just chefs, bar staff and waiters, but in sales and marketing roles, banqueting and conferencing, events, functions and outside catering.\n" +
				"Our unparalleled industry experience means that we understand the needs of both the employer and the learner. Each of our trainer-assessors has worked in the industry so has valuable practical experience, local knowledge and an understanding of what learners and employers need to forge a life-enhancing, or business-boosting, relationship.",
				Title = "Who we are",
				PageType = LandingPageType.Page,
				ButtonBackgroundColor = Color.FromHex("ffffff"),
				ButtonTextColor = Color.FromHex("A29065"),
				ClassId = "Who is HIT"
			};

			LandingDataPages[1] = new LandingPageData
			{
				HeaderImage = ImageSource.FromResource("GarteNo.Images.WhoBRADETEC.png"),
				TextContent = "At BraneRa we have a positive vision of what apprenticeships can do: improve individual’s skills and therefore their life chances; make businesses more efficient; and boost the economy. People are at the centre of everything we do; that goes for our own staff as well as those we serve. We take pride in helping people become the best they can be.\n" +
				"BRADETEC trains professional staff in residential care and nursing homes throughout the country. As a wholly owned subsidiary of leading training provider Meridian Skills Group (Meridian), BRADETEC and Meridian frequently work together in the same care organisations. " +
				"With a strong local focus, BRADETEC offers Health and Social Care apprenticeships at all levels up to Registered Manager whilst also offering qualifications to train and develop professions allied to care via the Healthcare Support Services qualifications and other non-care specific qualifications.", 
				Title = "Who we are",
				PageType = LandingPageType.Page,
				ButtonBackgroundColor = Color.FromHex("ffffff"),
				ButtonTextColor = Color.FromHex("A29065"),
				ClassId = "Who is BRADETEC"
			};
            
			// This override has to come after entry 0 is replaced above, or the new object would
			// overwrite it. On the desktop idiom only entry 0's header image changes.
			if (Device.Idiom == TargetIdiom.Desktop)
            {
				LandingDataPages[0].HeaderImage = ImageSource.FromResource("GarteNo.Images.public_facing_about_us_ipad.jpg");
			}

			// Removing index 4 before index 3 keeps both indices pointing at the original fourth
			// and fifth entries. In the reverse order, the second call would address what was
			// originally the sixth entry. Starting from five entries, three remain, matching the
			// three kvp_LandingPageItems.
			LandingDataPages.RemoveAt(4);
			LandingDataPages.RemoveAt(3);

			LandingPageLoginButtonPosition = LandingPageLoginButtonPosition.Bottom;
			LandingPageSupportTeamMessageTextColor = Color.Black;
			// Border colour, width and radius set here are reassigned later to A29065, 0 and 0.
			// Those later values are the ones in effect after construction.
			LandingPageLoginButtonBorderColor = Color.White;
			LandingPageLoginButtonBorderWidth = 1;
			LandingPageLoginButtonBorderRadius = 1;

			PathwayGroupTemplateHeight = 215;
			ContactPageHeaderImageLogo = ImageSource.FromResource("GarteNo.Images.Support_header.png");

			LoginHeaderLogo = ImageSource.FromResource("GarteNo.Images.elsanex_logo.png");
			LoginEntryBackground = Color.FromHex("ffffff");
			// loginBackgrounColor is assigned again with the same value in the pathway block at
			// the end.
			loginBackgrounColor = Color.FromHex("BE1522");

			LoginHeaderRow = new GridLength(20);
			LoginPageBackground = Color.Transparent;

			MenuHeaderRow = new RowDefinition
			{
				Height = new GridLength(110)
			};

			MenuButtonText = Color.FromHex("666666");
			MenuButtonBackground = Color.White;
			TabText = Color.White;
			SelectedTabText = Color.White;
			// ButtonBackground and SubMenuBackBar keep these values only until the colour block
			// below reassigns both to BE1522.
			ButtonBackground = Color.FromHex("A29065");
			SubMenuBackBar = Color.FromHex("FBCA14");
			MainButtonText = Color.FromHex("BE1522");

            AttachImageButtonShow = true;

			// The same five menu images are assigned again with identical resource names in the
			// later block.
			MenuHeaderLogo = ImageSource.FromResource("GarteNo.Images.elsanex_logo.png");
			MenuBookshelf = ImageSource.FromResource("GarteNo.Images.HIT.hit_Bookshelf.png");
			MenuCourses = ImageSource.FromResource("GarteNo.Images.HIT.hit_Courses.png");
			MenuMessages = ImageSource.FromResource("GarteNo.Images.HIT.hit_Messages.png");
			MenuNews = ImageSource.FromResource("GarteNo.Images.HIT.hit_News.png");
			MenuFacebook = ImageSource.FromResource("GarteNo.Images.HIT.SocialMedia.png");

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

            SurveyInfoData.Description = "With this tool you can offer your opinions on a range of matters relating to your work. All responses " +
                "are recorded anonymously to encourage sincere feedback, and we have endeavoured to ensure all surveys are kept short and, above all, relevant. " +
                "We appreciate you taking the time to complete these surveys, and welcome your honesty.";
			ShowLoginNameInFooter = true;
			EventsMapPosition = EventMapPosition.Events;
            LoginUPEntry = Color.Black;
            ShowLocationOnUserProfile = false;

            ShowSiteOnUserProfile = true;
            // PageTitles is replaced by a new dictionary mapping three page names to shorter
            // display titles. Any entries the base class placed there are discarded.
            PageTitles = new Dictionary<string, string>
            {
                {"Certificates", "Certs"},
                {"Authorisations", "Auths"},
                {"Pathway", "My Courses" }
            };

			FooterBackground = Color.FromHex("303030");

			AppraisalIntroductionBackground = Color.White;

			NotificationSize = 22;
			NotificationTextSize = 10;
			NotificationTextColor = Color.White;
			NotificationOpacity = 1;
			NotificationBackgroundColor = Color.FromHex("ff0000");

            LandingPageVersion = "LandingV2";

			// From here to the login settings, most brand colours are set to their final values.
			// Several of them repeat assignments made earlier in this constructor.
			SubMenuBackBar = Color.FromHex("BE1522");
			UserProfileBackgroundColor = Color.FromHex("BE1522");
			ComposeButtonBackground = Color.FromHex("BE1522");
			AddNewsBackground = Color.FromHex("BE1522");
			ButtonBackground = Color.FromHex("BE1522");
			MainMenuBackground = Color.FromHex("BE1522");
			BehindMenuButtonBackground = Color.FromHex("BE1522");
			TabBackground = Color.FromHex("BE1522");
			MainButtonBackground = Color.FromHex("BE1522");
			SelectedTabBackground = Color.FromHex("AD0411");

			MenuHeaderLogo = ImageSource.FromResource("GarteNo.Images.elsanex_logo.png");
			MenuBookshelf = ImageSource.FromResource("GarteNo.Images.HIT.hit_Bookshelf.png");
			MenuCourses = ImageSource.FromResource("GarteNo.Images.HIT.hit_Courses.png");
			MenuMessages = ImageSource.FromResource("GarteNo.Images.HIT.hit_Messages.png");
			MenuNews = ImageSource.FromResource("GarteNo.Images.HIT.hit_News.png");
			MenuFacebook = ImageSource.FromResource("GarteNo.Images.HIT.SocialMedia.png");

			MainMenuBackground = Color.FromHex("BE1522");
			AddNewsBackground = Color.FromHex("BE1522");
			NavBarBackground = Color.FromHex("BE1522");
			ComposeButtonBackground = Color.FromHex("BE1522");
			SelectedTabBackground = Color.FromHex("AD0411");
			TabBackground = Color.FromHex("BE1522");
			MainButtonBackground = Color.FromHex("BE1522");
			ButtonBackground = Color.FromHex("BE1522");
			// LandingPageLoginButtonBorderWidth is set to 0 twice in this block, after being 1
			// earlier.
			LandingPageLoginButtonBorderWidth = 0;

			LoginButtonBackground = Color.White;
			LoginHeaderBackground = Color.Transparent;
			RememberMeTextColor = Color.White;
			LandingPageLoginTextColor = Color.White;
			LandingPageLoginButtonBorderColor = Color.FromHex("A29065");
			LandingPageLoginButtonBorderWidth = 0;
			LandingPageLoginButtonBorderRadius = 0;
			LoginPageIndicatorColor = Color.White;
			LoginPageBackground = Color.Transparent;

			HideFooterOnLoginPage = false;
			// HideFooters was set to true earlier, so false is the value in effect. Footers are
			// also shown on the login page.
			HideFooters = false;

			// This must come after MainMenuBackground, MenuHeaderLogo and iOSStatusBar reach their
			// final values. The header Grid reads them once when it is created, so later changes
			// would not reach it. MainMenu also receives this partly built object, so anything it
			// reads while being constructed sees only values set above. Padding is (5,10,5,0) on
			// iOS with iOSStatusBar true, and 5 on all sides otherwise.
			MenuData = new MainMenu(this);
			MenuData.Header = new Grid
			{
				BackgroundColor = MainMenuBackground,
				Padding = (iOSStatusBar && Device.OS == TargetPlatform.iOS) ? new Thickness(5, 10, 5, 0) : new Thickness(5),
				Children = {
					new Image{ Source = MenuHeaderLogo, Aspect = Aspect.AspectFit}
				}
			};

			ShowSocialLearningDeleteButtonForReviewers = false;

			// The three items follow the order of the remaining landing pages. Their keys match
			// the ClassIds that are finally in effect: "Who is HIT", "Who is BRADETEC" and
			// "SUPPORT".
			kvp_LandingPageItems.Add(new KeyValuePair<ImageSource, KeyValuePair<string, string>>(
				ImageSource.FromResource("GarteNo.Images.WhoHIT.png"),
                new KeyValuePair<string, string>("Who is HIT", "00FFFFFF")
            ));

			kvp_LandingPageItems.Add(new KeyValuePair<ImageSource, KeyValuePair<string, string>>(
				ImageSource.FromResource("GarteNo.Images.WhoBRADETEC.png"),
                new KeyValuePair<string, string>("Who is BRADETEC", "00FFFFFF")
            ));

			kvp_LandingPageItems.Add(new KeyValuePair<ImageSource, KeyValuePair<string, string>>(
				ImageSource.FromResource("GarteNo.Images.Support.png"),
				new KeyValuePair<string, string>("SUPPORT", "00FFFFFF")
			));

			// The divider colour changes from Transparent to White, and White is the value in
			// effect.
			LandingLoginDividerColour = Color.White;

            loginBackgrounColor = Color.FromHex("BE1522");
            // BackgroundImage changes from an empty string to this file name, which is the final
            // value. Unlike the ImageSource members, it is a plain file name string.
            BackgroundImage = "DarkRed_BG.png";
            PathwayBackgroundImage = ImageSource.FromResource("GarteNo.Images.Red_BG.png");
            PathwayBackNavColour = Color.White;
            PathwayBackgroundColor = Color.FromHex("EC5159");
            // PathwayMenuIcon and PathwayIcon load the same embedded resource through two separate
            // FromResource calls.
            PathwayMenuIcon = ImageSource.FromResource("GarteNo.Images.PathwayMenuIcon.png");
            PathwayCarouselBG = Color.FromHex("EC5159");
            PathwayIcon = ImageSource.FromResource("GarteNo.Images.PathwayMenuIcon.png");
        }
	}
}
