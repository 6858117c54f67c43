using System;
using Xamarin.Forms;
using System.Collections.Generic;

using Bravatec.Xamarin.Shell;
using Bravatec.Xamarin.Forms.Menu;
using Bravatec.Xamarin.Forms;



namespace GarteNo
{
	/// <summary>
	/// SeldeRix settings.
	/// </summary>
	public class SeldeRix_Settings : Bravatec.Xamarin.Shell.Options
	{
		/// <summary>
		/// Initializes a new instance of the <see cref="GarteNo.SeldeRix_Settings"/> class.
		/// </summary>
		public SeldeRix_Settings ()
		{
			//app name and version
			MainMenu.BrandName = "SeldeRix";
			BackgroundImage = "Maple.png";

			//id of organisation
			ApplicationId = 75;
			// Shown as given, not read from the app package, so bump it by hand with each release.
			VersionLabelText = "Version 1.1.6";

			//Login
			LoginPageType = typeof(SeldeRix_Settings);
			BrandingName = "GarteNo";
			LoginEntryTextSize = 12;

			//What platform does it use the iOS insets for the status bar
			iOSStatusBar = true;
			//iOS Status bar backgound
			iOSStatusBarBackground = false;

			SmallTextSize = 12;
			PrimaryTextSize = 13;
			SecondaryTextSize = 14;
			LargeTextSize = 16;

			//MenuTextSize
			MenuTextSize = 11;

			//Smaller text sizes on Android
			if (Device.OS == TargetPlatform.Android) {
				// These overwrite the defaults above, so Android gets a scale two points smaller,
				// except secondary at one point smaller. Keep small < primary < secondary < large
				// on both platforms.
				SmallTextSize = 10;
				PrimaryTextSize = 11;
				SecondaryTextSize = 13;
				LargeTextSize = 14;
			}

			//Settings file menu setup
			dic_SettingsFile.Add ("Red", typeof(HIT_Settings));
			// Dictionary.Add throws on a duplicate key, so each edition name may appear once. This
			// edition lists itself so the switcher can return to it.
			dic_SettingsFile.Add ("Blue", typeof(BRADETEC_Settings));
			dic_SettingsFile.Add ("Black", typeof(ELSANEX_Settings));
			dic_SettingsFile.Add ("SeldeRix", typeof(SeldeRix_Settings));

			//Secondary Menu
			ShowNavBarMenu = false;
			ShowNavbarButtons = false;
			// Hex without '#' and with six digits is read as opaque RGB.
			NavBarBackground = Color.FromHex ("CEC671");
			NavBarText = Color.White;

			HideFooters = true;
			RequestEmails = false;

			//Landing Page
			HasLandingPage = true;
			LandingPageHeaderBackgroundColor = Color.FromHex ("A29065");
			LandingDataPages [0].ClassId = "WHO HIT";
			LandingDataPages [1].ClassId = "WHO BRADETEC";
			LandingDataPages [2].ClassId = "SUPPORT";
			// Entry 2 is changed in place and keeps this type and ClassId, unlike entries 0 and 1.
			LandingDataPages [2].PageType = Bravatec.Xamarin.Forms.LandingPageType.RichText;

			//Landing Page Layout
			LandingPageRows [0] = new RowDefinition () { Height = 110 }; //Image

			//Text login button
			LandingPageLoginText = "Log In";

			//Landing Page Support
			LandingPageSupportEmailTextColor = Color.FromHex ("000000");
			LandingPageSupportNumberTextColor = Color.FromHex ("000000");
			LandingPageSupportTeamMessageTextColor = Color.Black;

			LandingHeaderLogo = ImageSource.FromResource ("GarteNo.Images.TelbeVex.Logo.png");
			LandingLogoHeight = 80;
			//Landing page background color
			LandingPageBackgroundColor = Color.FromHex ("9B9E20");
			//Login button background color
			LandingPageLoginButtonBackground = Color.FromHex ("CEC671");
			//Coloured Strip between the login buttons
			LandingLoginDividerColour = Color.Transparent;
			ButtonBackground = Color.FromHex ("CEC671");

			//Landing Page Texts
			LandingDataPages [0] = new LandingPageData {
				HeaderImage = ImageSource.FromResource ("GarteNo.Images.WhoHIT.png"),
				TextContent = "At Brightway Learning we have a positive vision of what apprenticeships can do: improve individual’s skills and therefore their life chances; make businesses more efficient; and boost the economy. People are at the centre of everything we do; that goes for our own staff as well as those we serve. We take pride in helping people become the best they can be.\n\nFounded by a small group of directors who had successfully established and developed the major training provider ‘Meridian Works’, Brightway offers hotel and catering apprenticeships across all sectors – not just chefs, bar staff and waiters, but in sales and marketing roles, banqueting and conferencing, events, functions and outside catering.\nOur unparalleled industry experience means that we understand the needs of both the employer and the learner. Each of our trainer-assessors has worked in the industry so has valuable practical experience, local knowledge and an understanding of what learners and employers need to forge a life-enhancing, or business-boosting, relationship.",
				Title = "Who we are",
				PageType = Bravatec.Xamarin.Forms.LandingPageType.RichText,
				ButtonBackgroundColor = Color.FromHex ("ffffff"),
				ButtonTextColor = Color.FromHex ("A29065"),
				ClassId = "Who is HIT"
			};
			// Assigning a new LandingPageData replaces the object whose ClassId was set above, so
			// that earlier ClassId does not survive. The ClassId set here is the one that counts.
			LandingDataPages [1] = new LandingPageData {
				HeaderImage = ImageSource.FromResource ("GarteNo.Images.WhoBRADETEC.png"),
				TextContent = "At BraneRa we have a positive vision of what apprenticeships can do: improve individual’s skills and therefore their life chances; make businesses more efficient; and boost the economy. People are at the centre of everything we do; that goes for our own staff as well as those we serve. We take pride in helping people become the best they can be.\nBRADETEC trains professional staff in residential care and nursing homes throughout the country. As a wholly owned subsidiary of leading training provider Brightway Learning (Brightway), BRADETEC and Brightway frequently work together in the same care organisations. With a strong local focus, BRADETEC offers Health and Social Care apprenticeships at all levels up to Registered Manager whilst also offering qualifications to train and develop professions allied to care via the Healthcare Support Services qualifications and other non-care specific qualifications.",
				Title = "Who we are",
				PageType = Bravatec.Xamarin.Forms.LandingPageType.RichText,
				ButtonBackgroundColor = Color.FromHex ("ffffff"),
				ButtonTextColor = Color.FromHex ("A29065"),
				ClassId = "Who is BRADETEC"
			};

			//Landing Page iPad
			if (Device.Idiom == TargetIdiom.Tablet) {
				// This must stay after the replacement of entry 0 above. Set any earlier, the
				// tablet header image would be lost with the old object.
				LandingDataPages [0].HeaderImage = ImageSource.FromResource ("GarteNo.Images.public_facing_about_us_ipad.jpg");
			}
			// Higher index first. After RemoveAt(4), index 3 still holds the original fourth page.
			// In the other order, the shift would remove the original fourth and sixth entries.
			// The list needs at least five entries here, or RemoveAt throws
			// ArgumentOutOfRangeException.
			LandingDataPages.RemoveAt (4);
			LandingDataPages.RemoveAt (3);

			LandingPageLoginButtonPosition = Bravatec.Xamarin.Shell.LandingPageLoginButtonPosition.Bottom;
			LandingPageSupportTeamMessageTextColor = Color.Black;
			LandingPageLoginButtonBorderColor = Color.White;
			LandingPageLoginButtonBorderWidth = 1;
			LandingPageLoginButtonBorderRadius = 1;

			//Pathway Class Tiles on Public Pages
			PathwayGroupTemplateHeight = 215;

			//Image for custom Contact Page
			ContactPageHeaderImageLogo = ImageSource.FromResource ("GarteNo.Images.Support_header.png");

			//Login Header 
			LoginHeaderLogo = ImageSource.FromResource ("GarteNo.Images.TelbeVex.Logo.png");
			LoginEntryBackground = Color.FromHex ("ffffff");
			loginBackgrounColor = Color.FromHex ("9B9E20");
			// Explicit conversion from a number gives an absolute GridLength of 20 units, not Star
			// or Auto.
			LoginHeaderRow = (GridLength)20;
			LoginPageBackground = Color.Transparent;

			MenuHeaderRow = new RowDefinition () { Height = 110 };

			//Colour of the text underneath the menu icons
			MenuButtonText = Color.FromHex ("666666");
			MenuButtonBackground = Color.White;

			//Colours for the TabBar Heading
			TabText = Color.White;
			SelectedTabText = Color.White;

			ButtonBackground = Color.FromHex ("A29065");
			SubMenuBackBar = Color.FromHex ("CEC671");

			//Side Menu Items (MainMenu pages)
			MainButtonText = Color.FromHex ("9B9E20");

			AttachImageButtonShow = true;

			//Menu Icons
			MenuHeaderLogo = ImageSource.FromResource ("GarteNo.Images.SeldeRix.Logo.png");
			MenuBookshelf = ImageSource.FromResource ("GarteNo.Images.SeldeRix.Bookshelf.png");
			MenuCourses = ImageSource.FromResource ("GarteNo.Images.SeldeRix.Courses.png");
			MenuMessages = ImageSource.FromResource ("GarteNo.Images.SeldeRix.Messages.png");
			MenuNews = ImageSource.FromResource ("GarteNo.Images.SeldeRix.News.png");
			MenuFacebook = ImageSource.FromResource ("GarteNo.Images.SeldeRix.social_media.png");

			// FromRgb with ints takes each channel in 0–255.
			DarkText = Color.FromRgb (0, 0, 0); //Font Colour, empty textboxes
			DarkGrey = Color.Gray; //Profile images while waiting to load
			TextOnPrimary = Color.FromRgb (255, 255, 255);//Side Menu icon Font Colour
			PageBackground = Color.FromRgb (255, 255, 255); //Backgound of Main pages
			LoginEntryHeight = 35; //Text Entry height on login Page
			SearchBackground = Color.FromHex ("F6F6F6"); //Search background
			SearchBar = Color.FromRgb (255, 255, 255); //Searchbar and buttons on the schedule
			LightText = Color.FromRgb (255, 255, 255); //Whiteish text
			AlternatingRowBackground1 = Color.FromRgb (220, 220, 220); //Alternating colours in a list
			AlternatingRowBackground2 = Color.FromRgb (245, 245, 245); //Alternating colours in a list
			HighlightBackground = Color.FromRgb (250, 223, 226);
			ButtonText = Color.FromRgb (255, 255, 255);
			LightGrey = Color.FromRgb (210, 210, 210);
			VideoTitleBackground = Color.FromRgb (36, 39, 45);//Intro Video Title/Done Background
			iOSEditorBackground = Color.FromRgb (239, 239, 239);

			//Surveys
			SurveyInfoData.Description = "With this tool you can offer your opinions on a range of matters relating to your work. All responses are recorded anonymously to encourage sincere feedback, and we have endeavoured to ensure all surveys are kept short and, above all, relevant. We appreciate you taking the time to complete these surveys, and welcome your honesty.";

			ShowLoginNameInFooter = true;
			EventsMapPosition = Bravatec.Xamarin.Shell.EventMapPosition.Top;
			LoginUPEntry = Color.Black;
			ShowLocationOnUserProfile = false;
			ShowSiteOnUserProfile = true;

			//Page Titles 
			PageTitles = new Dictionary<string, string> {
				{ "Certificates", "Certs" },
				{ "Authorisations", "Auths" },
				{ "Pathway", "My Courses" }
			};

			FooterBackground = Color.FromHex ("303030");
			AppraisalIntroductionBackground = Color.White;

			//Notifications
			NotificationSize = 22;
			NotificationTextSize = 10;
			NotificationTextColor = Color.White;
			NotificationOpacity = 1;
			NotificationBackgroundColor = Color.FromHex ("ff0000");

			// Selects which landing layout the shell renders. The string must match a version name
			// the shell knows.
			LandingPageVersion = "LandingV2";

			SubMenuBackBar = Color.FromHex ("CEC671");
			UserProfileBackgroundColor = Color.FromHex ("E2DBAA");
			ComposeButtonBackground = Color.FromHex ("CEC671");
			AddNewsBackground = Color.FromHex ("9B9E20");
			// Last of three ButtonBackground assignments, so "CEC671" is the value that holds. The
			// "A29065" set earlier is overwritten.
			ButtonBackground = Color.FromHex ("CEC671");
			// The menu header Grid built below copies MainMenuBackground and MenuHeaderLogo when
			// it is constructed. Changes to either must come before that block to show in the
			// header.
			MainMenuBackground = Color.FromHex ("9B9E20");

			//Top navigation background colour
			BehindMenuButtonBackground = Color.FromHex ("CEC671");
			TabBackground = Color.FromHex ("CEC671");
			MainButtonBackground = Color.FromHex ("CEC671");
			SelectedTabBackground = Color.FromHex ("E2DBAA");

			//Login Page
			LandingPageLoginButtonBorderWidth = 0;
			// LoginButtonBackground is white while the landing login button background above is
			// "CEC671". These are separate properties.
			LoginButtonBackground = Color.White;
			LoginHeaderBackground = Color.Transparent;
			RememberMeTextColor = Color.White;
			LandingPageLoginTextColor = Color.White;
			LandingPageLoginButtonBorderColor = Color.FromHex ("A29065");
			// Width and radius end at 0 and override the 1 set earlier. The later assignment in
			// this constructor always wins.
			LandingPageLoginButtonBorderWidth = 0;
			LandingPageLoginButtonBorderRadius = 0;
			LoginPageIndicatorColor = Color.White;
			LoginPageBackground = Color.Transparent;
			HideFooterOnLoginPage = false;
			// Final value: footers show, overriding the earlier HideFooters = true.
			HideFooters = false;

			//Selecting the MenuData Item that the app uses to show the Main Menu.
			MenuData = new MainMenu(this);

			// These replace the TelbeVex logos assigned earlier. The login, landing and imgs_Login
			// logos all end as the SeldeRix logo.
			LoginHeaderLogo = ImageSource.FromResource ("GarteNo.Images.SeldeRix.Logo.png");
			LandingHeaderLogo = ImageSource.FromResource ("GarteNo.Images.SeldeRix.Logo.png");
			imgs_Login = ImageSource.FromResource ("GarteNo.Images.SeldeRix.Logo.png");

			//Loading the pages in
			MenuData.Header = new Grid 
			{ 
				Padding = iOSStatusBar && Device.OS == TargetPlatform.iOS 
							? new Thickness(5, 10, 5, 0) 
							: new Thickness(5),
				BackgroundColor = MainMenuBackground,
				Children = 
				{
					new Image { Source = MenuHeaderLogo, Aspect = Aspect.AspectFit, BackgroundColor = Color.Transparent }
				}
			};

			//Knowledge Checks
			ShowSocialLearningDeleteButtonForReviewers = false;


			// Each label matches the ClassId of a landing page: "Who is HIT" and "Who is BRADETEC"
			// from the objects built above, and "SUPPORT" from entry 2. Keep them equal if either
			// side changes. The order of adding sets the item order.
			kvp_LandingPageItems.Add (new KeyValuePair<ImageSource, KeyValuePair<string, string>> (ImageSource.FromResource ("GarteNo.Images.WhoHIT.png"), new KeyValuePair<string, string> ("Who is HIT", "00FFFFFF")));
			kvp_LandingPageItems.Add (new KeyValuePair<ImageSource, KeyValuePair<string, string>> (ImageSource.FromResource ("GarteNo.Images.WhoBRADETEC.png"), new KeyValuePair<string, string> ("Who is BRADETEC", "00FFFFFF")));
			kvp_LandingPageItems.Add (new KeyValuePair<ImageSource, KeyValuePair<string, string>> (ImageSource.FromResource ("GarteNo.Images.Support.png"), new KeyValuePair<string, string> ("SUPPORT", "00FFFFFF")));

			//Landing Page Things
			LandingLoginDividerColour = Color.White;
			// Repeats the value set at the login header, so the result is the same either way.
			loginBackgrounColor = Color.FromHex ("9B9E20");
			BackgroundImage = "Maple.png";

			//Pathway Page
			PathwayBackgroundImage = ImageSource.FromResource ("GarteNo.Images.Red_BG.png");
			PathwayBackNavColour = Color.White;
			PathwayBackgroundColor = Color.FromHex ("EC5159");
			PathwayMenuIcon = ImageSource.FromResource ("GarteNo.Images.PathwayMenuIcon.png");
			//Background colour of the courses on the Pathway pages
			PathwayCarouselBG = Color.FromHex ("EC5159");
			PathwayIcon = ImageSource.FromResource ("GarteNo.Images.PathwayMenuIcon.png");
		}
	}
}
