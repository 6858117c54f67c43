/*
 * Fills an Options instance with fixed values for a guest build: application id, labels, text
 * sizes, colours, menu icons and a circle-layout menu. All values are assigned in the constructor.
 * Platform checks shrink the text sizes on Android and hide the nav-bar menu on Windows platforms.
 * The parameterless constructor chains with null, which leaves LoginPageType untouched. The menu
 * layout is built last and receives this instance only after every styling value above has been
 * assigned.
 */
using System;
using Bravatec.Xamarin.Shell.Menu;
using Xamarin.Forms;

namespace Bravatec.Xamarin.Shell
{
	/// <summary>
	/// Passport Options.
	/// </summary>
	public class GuestOptions : Options
	{
		/// <summary>
		/// Initializes a new instance of the <see cref="GuestOptions"/> class.
		/// </summary>
		public GuestOptions() : this(null)
		{
		}

		/// <summary>
		/// A non-null type replaces the login page type, while null keeps the inherited
		/// LoginPageType unchanged.
		/// </summary>
		public GuestOptions(Type type)
		{
			ApplicationId = 71;
			VersionLabelText = "Guest Version";
			BrandingName = "BRAVATEC";
			SampleAppView = true;

			if (type != null)
			{
				LoginPageType = type;
			}

			// These sizes are the defaults for every platform except Android. Android overrides
			// the four text sizes below with smaller values (12→10, 13→11, 14→13, 16→14), while
			// LoginEntryTextSize and MenuTextSize stay the same everywhere.
			LoginEntryTextSize = 12;

			SmallTextSize = 12;
			PrimaryTextSize = 13;
			SecondaryTextSize = 14;
			LargeTextSize = 16;

			MenuTextSize = 11;

			if (Device.OS == TargetPlatform.Android)
			{
				SmallTextSize = 10;
				PrimaryTextSize = 11;
				SecondaryTextSize = 13;
				LargeTextSize = 14;
			}

			// The nav-bar menu starts enabled and is turned off only for WinPhone and Windows.
			ShowNavBarMenu = true;
			if (Device.OS == TargetPlatform.WinPhone || Device.OS == TargetPlatform.Windows)
			{
				ShowNavBarMenu = false;
			}

			ShowNavbarButtons = true;

			NavBarBackground = Color.FromHex("152935");
			NavBarText = Color.White;

			MainMenuBackground = Color.FromHex("152935");
			MenuHeaderLogo = ImageSource.FromResource("Bravatec.Xamarin.Shell.Images.LoginLogoTransBG.png");

			// GridLength with a single number is an absolute height, so the menu header row is
			// always 110 units tall whatever the screen size.
			MenuHeaderRow = new RowDefinition
			{
				Height = new GridLength(110)
			};

			MenuButtonText = Color.FromHex("000000");
			TabBackground = Color.FromHex("152935");
			TabText = Color.FromHex("f9f9f9");
			SelectedTabBackground = Color.FromHex("152936");
			SelectedTabText = Color.FromHex("4dd7cd");

			ButtonBackground = Color.FromHex("4dd6cd");
			LoginButtonBackground = Color.FromHex("4dd6cd");
			SubMenuBackBar = Color.FromHex("4dd6cd");
			MainButtonBackground = Color.FromHex("4dd6cd");
			UserProfileBackgroundColor = Color.FromHex("152935");

			FooterBackground = Color.FromHex("333333");
			PageBackground = Color.FromRgb(255, 255, 255);
			// The palette holds eight colours in a fixed order, so any consumer indexing into it
			// depends on that order.
			ColorPalette = new[] {Color.FromHex("#ef6447"), Color.FromHex("#f69160"), Color.FromHex("#ffbe27"), Color.FromHex("#5fcf80"), Color.FromHex("#4dd6cd"), Color.FromHex("#6d66ac"), Color.FromHex("#461d46"), Color.FromHex("#682107")};

			MenuData.BackgroundImage = null;
			MenuBackgroundImage = null;

			TextFamily = "Verdana";

			LogOutBackgroundColor = Color.FromHex("4dd6cd");
            
			// Each icon is loaded from an embedded resource by its full manifest name. The name
			// must match the resource exactly, including case, underscores and spaces, or the icon
			// will not load.
			MenuAppraisals = ImageSource.FromResource("Bravatec.Xamarin.Shell.Images.menu_appraisals_white.png");
			MenuAuthorisations = ImageSource.FromResource("Bravatec.Xamarin.Shell.Images.menu_authorisations_white.png");
			MenuBookshelf = ImageSource.FromResource("Bravatec.Xamarin.Shell.Images.menu_bookshelf_white.png");
			MenuCareerPathway = ImageSource.FromResource("Bravatec.Xamarin.Shell.Images.menu_pathway_white.png");
			MenuCerts = ImageSource.FromResource("Bravatec.Xamarin.Shell.Images.menu_certificates_white.png");
			MenuCourses = ImageSource.FromResource("Bravatec.Xamarin.Shell.Images.menu_courses_white.png");
			MenuDashboard = ImageSource.FromResource("Bravatec.Xamarin.Shell.Images.menu_dashboard_white.png");
			MenuEmotions = ImageSource.FromResource("Bravatec.Xamarin.Shell.Images.menu_emotions_white.png");
			MenuEvents = ImageSource.FromResource("Bravatec.Xamarin.Shell.Images.menu_events_white.png");
			MenuIncidents = ImageSource.FromResource("Bravatec.Xamarin.Shell.Images.menu_incidents_accidents_white.png");
			MenuMessages = ImageSource.FromResource("Bravatec.Xamarin.Shell.Images.menu_messages_white.png");
			MenuNews = ImageSource.FromResource("Bravatec.Xamarin.Shell.Images.menu_news_white.png");
			MenuRotas = ImageSource.FromResource("Bravatec.Xamarin.Shell.Images.menu_rotas_white.png");
			MenuSites = ImageSource.FromResource("Bravatec.Xamarin.Shell.Images.menu_site_stats_white.png");
			MenuSocial = ImageSource.FromResource("Bravatec.Xamarin.Shell.Images.menu_sociallearning_white.png");
			MenuStats = ImageSource.FromResource("Bravatec.Xamarin.Shell.Images.menu_stats_white.png");
			MenuSurvey = ImageSource.FromResource("Bravatec.Xamarin.Shell.Images.menu_survey_white.png");
			MenuTraining = ImageSource.FromResource("Bravatec.Xamarin.Shell.Images.menu_trainingrecord_white.png");
			MenuTaskSheet = ImageSource.FromResource("Bravatec.Xamarin.Shell.Images.menu__task_list_white.png");
			MenuVideos = ImageSource.FromResource("Bravatec.Xamarin.Shell.Images.menu_videos_white.png");
			MenuUserProfile = ImageSource.FromResource("Bravatec.Xamarin.Shell.Images.App_userprofile _white.png");

			// These three social icons use a different resource naming pattern from the white menu
			// icons above.
			MenuLinkedIn = ImageSource.FromResource("Bravatec.Xamarin.Shell.Images.Menu_affinity_linkedin.png");
			MenuFacebook = ImageSource.FromResource("Bravatec.Xamarin.Shell.Images.Menu_affinity_facebook.png");
			MenuTwitter = ImageSource.FromResource("Bravatec.Xamarin.Shell.Images.Menu_affinity_twitter.png");

			// The layout is given this options instance only after all colours, sizes and icons
			// above are set. Replacing MenuData here means the menu object assigned earlier in the
			// constructor is not the one kept.
			var circleMenu = new ThreeGridCircleLayout(this, false);

			MenuData = circleMenu;
		}
	}
}
