/*
 * Builds a Xamarin.Forms page that shows the current multi-user's miles total and profile picture,
 * with a two-by-two tile menu and three bottom buttons that open other points pages. The
 * constructor lays out the whole page. It attaches one shared tap recognizer to every tappable
 * grid and one click handler to every bottom button, then starts two asynchronous procedure calls.
 * The points call's completion sums the returned rows into the label, then chains a
 * profile-picture id lookup and a storage URL lookup that replaces the placeholder image. Both
 * handlers choose a destination by matching the sender's ClassId or button Text, so those strings
 * must stay in step with the values set in the constructor.
 */
using System;
using System.Collections.Generic;
using Xamarin.Forms;
using Bravatec.Xamarin.Forms.Menu;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Bravatec.Xamarin.Forms;
namespace Bravatec.Xamarin.Shell
{
	public class PointsHub : MenuContainerPage
	{



		#region Fields

		/// <summary>
		/// Accumulated miles total; the completion method adds each returned row's Total_Points
		/// onto whatever value this already holds.
		/// </summary>
		public int i_TotalPoints;

        /// <summary>
        /// Shown beside the "miles" label; it is written only inside a main-thread block after the
        /// points list arrives.
        /// </summary>
        private Label lbl_totalPoints;

        /// <summary>
        /// Starts as the embedded placeholder resource and is replaced by a URI source once a
        /// non-blank storage URL comes back.
        /// </summary>
        private Image img_profile;


        /// <summary>
        /// Replaced wholesale by the list returned from the points procedure.
        /// </summary>
        public List<PointsTotal> l_MyPoints = new List<PointsTotal>();

        /// <summary>
        /// Set to the storage URL only when the lookup returns a non-blank value; it is assigned on
        /// the callback's thread.
        /// </summary>
        public string MyProfilePicture = "";

        private DataManager dataManager;

        private Options Options;

        /// <summary>
        /// Filled by the GetSiteMultiUsers callback, which assigns it directly on whatever thread
        /// runs that callback; it is empty until then.
        /// </summary>
        public List<MultiUser> l_SiteUsers = new List<MultiUser>();

        /// <summary>
        /// One recognizer is shared by the profile grid, the four menu tiles and the admin grid,
        /// and Tapped_Tapped tells them apart by the sender's ClassId.
        /// </summary>
        private TapGestureRecognizer tapped = new TapGestureRecognizer();

		#endregion

		#region Constructors

		public PointsHub(DataManager dm, Options options) : base(false)
		{
            Title = "TLG Miles";
            BackgroundColor = Color.FromHex("E5E500");
			dataManager = dm;

			Options = options;

			// The page is three rows: a fixed 60-unit header, then the remaining height split 2:1
			// between the tile menu and the button area.
			var mainLayout = new Grid { Margin = 0, Padding = 0 };
			mainLayout.RowDefinitions.Add(new RowDefinition { Height = new GridLength(60) });
			mainLayout.RowDefinitions.Add(new RowDefinition { Height = new GridLength(2, GridUnitType.Star) });
			mainLayout.RowDefinitions.Add(new RowDefinition { Height = new GridLength(1, GridUnitType.Star) });

			mainLayout.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });

			var profileLayout = new Grid { Padding = 10, BackgroundColor = Color.White };
			// The outer columns are fixed at 40 units each for the profile image and the admin
			// cog, and the miles label takes the width left between them.
			profileLayout.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(40) });
			profileLayout.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
			profileLayout.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(40) });

            // This ClassId, like those of the tiles and the admin grid, is the key Tapped_Tapped
            // switches on.
            var profile = new Grid { ClassId = "ProfileImage" };

            img_profile = new Image { Source = ImageSource.FromResource("Bravatec.Xamarin.Shell.Images.PersonPlaceholder.png")};
            profile.Children.Add(img_profile);

            profile.GestureRecognizers.Add(tapped);

            lbl_totalPoints = new Label { Text = "0", FontAttributes = FontAttributes.Bold, VerticalTextAlignment = TextAlignment.Center, FontSize = 25         };
            var lblMiles = new Label { Text = "miles", VerticalTextAlignment = TextAlignment.Center, FontSize = 18 };

			var lblStack = new StackLayout { Orientation = StackOrientation.Horizontal };
			lblStack.Children.Add(lbl_totalPoints);
			lblStack.Children.Add(lblMiles);

			var adminLayout = new Grid { ClassId = "Admin" };
			var admin = new Image { Source = ImageSource.FromResource("Bravatec.Xamarin.Shell.Images.PointsSystem.cog.png") };
			adminLayout.Children.Add(admin, 0, 0);

			profileLayout.Children.Add(profile, 0, 0);
			profileLayout.Children.Add(lblStack, 1, 0);
			profileLayout.Children.Add(adminLayout, 2, 0);

			var menuLayout = new Grid { Padding = 15, };
			menuLayout.RowDefinitions.Add(new RowDefinition { Height = new GridLength(1, GridUnitType.Star) });
			menuLayout.RowDefinitions.Add(new RowDefinition { Height = new GridLength(1, GridUnitType.Star) });

			menuLayout.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
			menuLayout.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });

			// Each tile is three rows in a 1:5:2 ratio, with the image in the middle row and the
			// caption in the bottom row.
			var passportLayout = new Grid { ClassId = "Achievements"};
			passportLayout.RowDefinitions.Add(new RowDefinition { Height = new GridLength(1, GridUnitType.Star) });
			passportLayout.RowDefinitions.Add(new RowDefinition { Height = new GridLength(5, GridUnitType.Star) });
			passportLayout.RowDefinitions.Add(new RowDefinition { Height = new GridLength(2, GridUnitType.Star) });
			var passportImg = new Image { Source = ImageSource.FromResource("Bravatec.Xamarin.Shell.Images.PointsSystem.passport.png") };
			var passportBtn = new Button { BackgroundColor = Color.White };
			var lblPassport = new Label { Text = "PASSPORT", HorizontalTextAlignment= TextAlignment.Center, FontFamily = options.PointsPageFontFamily };
			// The button is added first and then spans all three rows, so it forms the white
			// backdrop drawn beneath the image and caption added after it.
			passportLayout.Children.Add(passportBtn, 0, 0);
			Grid.SetRowSpan(passportBtn, 3);
			passportLayout.Children.Add(passportImg, 0, 1);
			passportLayout.Children.Add(lblPassport, 0, 2);

			var activityLayout = new Grid { ClassId = "Activity" };
			activityLayout.RowDefinitions.Add(new RowDefinition { Height = new GridLength(1, GridUnitType.Star) });
			activityLayout.RowDefinitions.Add(new RowDefinition { Height = new GridLength(5, GridUnitType.Star) });
			activityLayout.RowDefinitions.Add(new RowDefinition { Height = new GridLength(2, GridUnitType.Star) });
			var activityImg = new Image { Source = ImageSource.FromResource("Bravatec.Xamarin.Shell.Images.PointsSystem.activity.png") };
			var activityBtn = new Button { BackgroundColor = Color.White };
			var lblActivity = new Label { Text = "ACTIVITY", HorizontalTextAlignment = TextAlignment.Center, FontFamily = options.PointsPageFontFamily };
			activityLayout.Children.Add(activityBtn, 0, 0);
			Grid.SetRowSpan(activityBtn, 3);
			activityLayout.Children.Add(activityImg, 0, 1);
			activityLayout.Children.Add(lblActivity, 0, 2);

			var prizesLayout = new Grid { ClassId = "Prizes" };
			prizesLayout.RowDefinitions.Add(new RowDefinition { Height = new GridLength(1, GridUnitType.Star) });
			prizesLayout.RowDefinitions.Add(new RowDefinition { Height = new GridLength(5, GridUnitType.Star) });
			prizesLayout.RowDefinitions.Add(new RowDefinition { Height = new GridLength(2, GridUnitType.Star) });
			var prizesImg = new Image { Source = ImageSource.FromResource("Bravatec.Xamarin.Shell.Images.PointsSystem.prizes.png") };
			var prizesBtn = new Button { BackgroundColor = Color.White };
			var lblPrizes = new Label { Text = "PRIZES", HorizontalTextAlignment = TextAlignment.Center, FontFamily = options.PointsPageFontFamily };
			prizesLayout.Children.Add(prizesBtn, 0, 0);
			prizesLayout.Children.Add(prizesImg, 0, 1);
			Grid.SetRowSpan(prizesBtn, 3);
			prizesLayout.Children.Add(lblPrizes, 0, 2);

			var leadersLayout = new Grid { ClassId= "Leaders"};
			leadersLayout.RowDefinitions.Add(new RowDefinition { Height = new GridLength(1, GridUnitType.Star) });
			leadersLayout.RowDefinitions.Add(new RowDefinition { Height = new GridLength(5, GridUnitType.Star) });
			leadersLayout.RowDefinitions.Add(new RowDefinition { Height = new GridLength(2, GridUnitType.Star) });
			var leadersImg = new Image { Source = ImageSource.FromResource("Bravatec.Xamarin.Shell.Images.PointsSystem.leaderboard.png") };
			var leadersBtn = new Button { BackgroundColor = Color.White };
			var lblLeaders = new Label { Text = "LEADERBOARDS", HorizontalTextAlignment = TextAlignment.Center, FontFamily = options.PointsPageFontFamily };
			leadersLayout.Children.Add(leadersBtn, 0, 0);
			leadersLayout.Children.Add(leadersImg, 0, 1);
			Grid.SetRowSpan(leadersBtn, 3);
			leadersLayout.Children.Add(lblLeaders, 0, 2);

			// The tiles fill the menu grid as Passport and Activity on the top row, and Prizes and
			// Leaderboards below.
			menuLayout.Children.Add(passportLayout, 0, 0);
			menuLayout.Children.Add(activityLayout, 1, 0);
			menuLayout.Children.Add(prizesLayout, 0, 1);
			menuLayout.Children.Add(leadersLayout, 1, 1);

            var btnLayout = new Grid { Padding = 10 };
			btnLayout.RowDefinitions.Add(new RowDefinition { Height = new GridLength(1, GridUnitType.Star) });
			btnLayout.RowDefinitions.Add(new RowDefinition { Height = new GridLength(1, GridUnitType.Star) });

			btnLayout.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
			btnLayout.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });

			// Btn_Clicked matches on these Text values, so changing a caption here also requires
			// changing its case there.
			var sendGift = new Button { Text = "SEND GIFT", BackgroundColor = Color.White, TextColor = Color.FromHex("3ACBB0"), Margin = 5, HeightRequest = 55,FontFamily = options.PointsPageFontFamily };
            var FAQ = new Button { Text = "FAQS", BackgroundColor = Color.Yellow, TextColor = Color.Black, Margin = 5,FontFamily = options.PointsPageFontFamily };
            var TandCs = new Button { Text = "T&Cs", BackgroundColor = Color.Yellow, TextColor = Color.Black, Margin = 5, FontFamily = options.PointsPageFontFamily };

			btnLayout.Children.Add(sendGift, 0, 0);
			// SEND GIFT spans both columns of the top row, while FAQS and T&Cs share the bottom
			// row.
			Grid.SetColumnSpan(sendGift, 2);
			btnLayout.Children.Add(FAQ, 0, 1);
			btnLayout.Children.Add(TandCs, 1, 1);

            passportLayout.GestureRecognizers.Add(tapped);
            activityLayout.GestureRecognizers.Add(tapped);
            prizesLayout.GestureRecognizers.Add(tapped);
            leadersLayout.GestureRecognizers.Add(tapped);
            adminLayout.GestureRecognizers.Add(tapped);

            // The handler is attached once, and every grid holding this recognizer reaches it.
            tapped.Tapped += Tapped_Tapped;

            sendGift.Clicked += Btn_Clicked;
            FAQ.Clicked += Btn_Clicked;
            TandCs.Clicked += Btn_Clicked;

			mainLayout.Children.Add(profileLayout, 0, 0);
			mainLayout.Children.Add(menuLayout, 0, 1);
			mainLayout.Children.Add(btnLayout, 0, 2);

			Content = mainLayout;

			// Both requests are started without waiting, so their callbacks may complete in either
			// order.
			GetUserPointsTotal();

            GetSiteMultiUsers();

		}

        /// <summary>
        /// Requests league point rows for the user's MultiId, with configuration table id 2 and the
        /// user's MultiUserId as Parent_Id, and hands the result to GetUserPointsTotalCompleted.
        /// </summary>
        private void GetUserPointsTotal()
        {

            dataManager.DataAccess.CallProcedure(dataManager.SessionId, "Get_Generic_League_Point_Table",
                new List<Param>()
                {
                    new Param("MultiId", dataManager.MultiUser.MultiId),
                    new Param("Generic_Configuration_Table_Id", 2),
                    new Param("Parent_Id", dataManager.MultiUser.MultiUserId)
                }
             , GetUserPointsTotalCompleted);
        }

        /// <summary>
        /// Requests every multi-user in the same MultiId and SiteId, passing a null MultiUserId.
        /// </summary>
        private void GetSiteMultiUsers()
        {
            dataManager.DataAccess.CallProcedure(dataManager.SessionId, "Get_Multiusers",
            new List<Param> {
                                new Param("MultiUserId", null),
                                new Param("MultiId", dataManager.MultiUser.MultiId),
                                new Param("SiteId", dataManager.MultiUser.SiteId)
            }, (IAsyncResult ar) =>
            {
                l_SiteUsers = dataManager.DataAccess.GetList<MultiUser>(ar);
            });
        }

		/// <summary>
		/// Reads the points rows, then on the main thread stores them and adds each Total_Points to
		/// the running total before showing it. For example, rows of 10 and 25 with a starting
		/// total of 0 display "35".
		/// </summary>
		private void GetUserPointsTotalCompleted(IAsyncResult result)
		{
            // Any exception caught here is discarded without notice.
            try
            {
                // The procedure callback may arrive off the UI thread, so the list work and
                // writing the label are marshalled to the main thread.
                List<PointsTotal> l_Points = dataManager.DataAccess.GetList<PointsTotal>(result);
                Device.BeginInvokeOnMainThread(() =>
                {
                    l_MyPoints = l_Points;

                    foreach (var points in l_MyPoints)
                    {
                        i_TotalPoints += points.Total_Points;
                    }

                    lbl_totalPoints.Text = i_TotalPoints.ToString();
                });

                // The picture lookup starts straight after the main-thread block is queued rather
                // than after it runs, so it does not wait for the total to appear.
                dataManager.DataAccess.CallProcedure(dataManager.SessionId, "GetUserProfilePicId",
                    new List<Param>() { new Param("MultiUserId", dataManager.MultiUser.MultiUserId) }
                    , (IAsyncResult ar) =>
                    {
                        var idList = dataManager.DataAccess.GetList<IdObj>(ar);
                        // The id stays 0 when no row comes back, and only a positive id continues
                        // to the storage lookup, so otherwise the placeholder image remains.
                        int id = 0;
                        if (idList.Count > 0)
                        {
                            id = idList[0].Id;
                            if(id > 0)
                            {
                            
                    // Asks for the URL of "<id>.jpg" in the userprofilepics container; for
                    // example, an id of 42 requests "42.jpg".
                    dataManager.DataAccess.GetData("GetAzureStorageUrl",
                    new List<Param>() { new Param("Session", dataManager.SessionId), new Param("ContainerName", "userprofilepics"), new Param("FileName", id + ".jpg") }, (IAsyncResult ar2) =>
                    {
                        var sr = dataManager.DataAccess.GetObject<StringResult>(ar2);
                        // A null result or blank URL leaves both MyProfilePicture and the
                        // placeholder image unchanged.
                        if (sr == null || string.IsNullOrWhiteSpace(sr.Value))
                        {
                            return;
                        }

                        MyProfilePicture = sr.Value;

                        // The image source is a UI property, so it is set on the main thread,
                        // unlike MyProfilePicture above.
                        Device.BeginInvokeOnMainThread(() =>
                        {
                            img_profile.Source = ImageSource.FromUri(new Uri(sr.Value));
                        });
                    });

                            }
                        }
                    });
            }
            catch (Exception) { }
		}
        
		#endregion


		#region Event Handlers

		/// <summary>
        /// Handles the Click event of the bottom buttons.
		/// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">The <see cref="EventArgs"/> instance containing the event data.</param>
		private void Btn_Clicked(object sender, EventArgs e)
		{

            // The clicked button's caption picks the destination; the cast assumes the handler is
            // only attached to Buttons, as the constructor does.
            string text = (((Button)sender).Text).ToString();

            switch (text)
            {
                case "SEND GIFT":
                    // The gift page receives this page as well as the data manager and options,
                    // while the FAQ and T&Cs pages do not.
                    Navigation.PushAsync(new PointsGift(dataManager, Options, this));
                    break;
                case "FAQS":
                    Navigation.PushAsync(new PointsFAQ(dataManager, Options));
                    break;
                case "T&Cs":
                    Navigation.PushAsync(new PointsTCs(dataManager, Options));
                    break;
                // A caption with no matching case does nothing.
                default:
                    return;

            }

		}

        /// <summary>
        /// The cast to Grid holds because the shared recognizer is only added to Grid instances,
        /// and ClassId picks the action.
        /// </summary>
        private void Tapped_Tapped(object sender, EventArgs e)
        {
            string classId = ((Grid)sender).ClassId;

            switch (classId)
            {
                // Profile, admin, activity, prizes and leaders each push a page that is also given
                // this page instance.
                case "ProfileImage":
                    Navigation.PushAsync(new PointProfile(dataManager, Options, this));
                    break;
                case "Admin":
                    Navigation.PushAsync(new PointManager(dataManager, Options, this));
                    break;
                case "Achievements":
					// Achievements has no page yet, so it only shows an alert, and the handler
					// returns without waiting for the alert to close.
					DisplayAlert("Coming Soon", "Achievements will be unlocked soon.", "OK");
					break;
                case "Activity":
                    Navigation.PushAsync(new PointActivity(dataManager, Options, this));
                    break;
                case "Prizes":
                    Navigation.PushAsync(new PointPrizeMenu(dataManager, Options, this));
                    break;
                case "Leaders":
                    Navigation.PushAsync(new PointLeaders(dataManager,Options, this));
                    break;
                // An unrecognised ClassId does nothing.
                default:
                    return;
            }

        }

		#endregion
	}
}
