/*
 * Builds a profile page for either the logged-in user or a user passed in as a MultiUserSummary,
 * and lets the viewer gift miles to that user. The constructor lays out a three-row grid: picture
 * and name at the top, scrollable details in the middle and a fixed bottom menu. It reads the
 * monthly gift amount from the logged-in user's configuration entry 877 into gc, then starts the
 * Get_Generic_Period call, whose callback chains to Get_Generic_League_Point. Gifting runs from
 * the Send Gift button through a confirmation alert into AssignPoints, which chains three
 * CallProcedure calls, each started from the previous one's callback. gc, mu_CurrentUser and the
 * i_Viewed fields are the shared state those later handlers read.
 */
namespace Bravatec.Xamarin.Shell
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Runtime.CompilerServices;
    using Bravatec.Xamarin.Forms;
    using Bravatec.Xamarin.Forms.Menu;
    using FFImageLoading.Forms;
    using ModernHttpClient;
    using global::Xamarin.Forms;

    public class PointProfile : MenuContainerPage
    {
        //Init local variables
        private DataManager dataManager;
        private Options Options;

        /// <summary>
        /// Configuration entry holding this month's giftable amount, found in the constructor and
        /// null when the logged-in user has no key 877 entry. Btn_SendGift_Clicked checks it for
        /// null before AssignPoints reads its Value and Id, so a null gc stops the gift at the
        /// alert.
        /// </summary>
        Generic_Configuration gc;

        //Hub that contains user's picture and user's points
        private PointsHub ph_Home;
        /// <summary>
        /// The user whose profile is shown. For the logged-in case it is the same object as
        /// dataManager.MultiUser; otherwise it is a new MultiUserExtended copied field by field
        /// from the summary, so fields the summary lacks, such as Directory_Bio, stay at their
        /// defaults.
        /// </summary>
        private MultiUserExtended mu_CurrentUser;
        private Image img_profileImage;

        private int ProfilePictureId { get; set; }
        private int ProfileId { get; set; }
        /// <summary>
        /// Stays true only when no profile is passed; it decides whether the hub's picture may be
        /// used.
        /// </summary>
        private bool b_ShowLoggedInUser = true;

        /// <summary>
        /// Set from the profile passed to the constructor and again inside the Get_Multiusers
        /// callback. They always stay 0 for the logged-in user. The gift calls send these values.
        /// </summary>
        private int i_ViewedMUID;
        private int i_ViewedSiteID;

        public PointProfile(DataManager dm, Options options, PointsHub ph, MultiUserSummary mu_profile = null)
            : base(false)
        {
            // Replaced a few lines below once the title prefix is known.
            this.Title = "Personal Profile";

            this.dataManager = dm;
            this.Options = options;
            this.ph_Home = ph;

            if (mu_profile == null)
            {
               
                // ProfileId is assigned only on this branch, so for another user's profile it
                // keeps its default of 0.
                this.ProfileId = this.dataManager.MultiUser.MultiUserId;
                this.mu_CurrentUser = this.dataManager.MultiUser;
            }
            else
            {
                this.b_ShowLoggedInUser = false;
                this.mu_CurrentUser = new MultiUserExtended()
                {
                    MultiId = mu_profile.MultiId,
                    MultiUserId = mu_profile.MultiUserId,
                    Firstname = mu_profile.Firstname,
                    Surname = mu_profile.Surname,
                    Position = mu_profile.Position,
                    PositionId = mu_profile.PositionId,
                    SiteId = mu_profile.SiteId
                };
                this.i_ViewedMUID = mu_profile.MultiUserId;
                // The SiteId here goes through Convert.ToInt32, while the callback below casts it
                // with (int).
                this.i_ViewedSiteID = Convert.ToInt32(mu_profile.SiteId);

                //Get Gift Relationship with current multi user and, get Recipient Multi User.
                this.dataManager.DataAccess.CallProcedure(this.dataManager.SessionId, "Get_Multiusers", new List<Param>
                    {
                      new Param("MultiUserId", mu_profile.MultiUserId),
                      new Param("MultiId", mu_profile.MultiId),
                      new Param("SiteId", mu_profile.SiteId)
                    }, ar =>
                    {
                        // The returned list is read and discarded; the fields below are refilled
                        // from mu_CurrentUser, which was built from the same summary.
                        this.dataManager.DataAccess.GetList<MultiUser>(ar, true);

                        this.i_ViewedMUID = this.mu_CurrentUser.MultiUserId;
                        this.i_ViewedSiteID = (int)this.mu_CurrentUser.SiteId;

                    });
            }

            // Example: for the logged-in user ProfileId equals MultiUser.MultiUserId, giving "My
            // User Profile". For another user ProfileId is 0, so the prefix is empty and the title
            // becomes " User Profile" with a leading space, unless the logged-in id is itself 0.
            string s_TitlePrefix = (this.ProfileId == this.dataManager.MultiUser.MultiUserId) ? "My" : string.Empty;

            this.Title = s_TitlePrefix + " User Profile";


           

            // Rows 0 and 1 share what is left after the fixed 65-unit menu row in a 0.7 : 1.0
            // ratio. For an 800-unit page, 735 remains, giving about 303 to the picture area and
            // 432 to the details.
            var rdUserProfileMain = new Grid()
            {
                RowDefinitions =
                {
                    new RowDefinition()
                    {
                        Height = new GridLength(0.7, GridUnitType.Star)
                    },
                    new RowDefinition()
                     {
                         Height = new GridLength(1.0, GridUnitType.Star)
                     },
                    new RowDefinition()
                    {
                        // Bottom row is fixed height
                        Height = new GridLength(65)
                    }
                }
            };
         
            var rdTop =
                new Grid {
                Padding = 10,
                    RowDefinitions = 
                {
                    new RowDefinition()
                    {
                        Height = new GridLength(1.0, GridUnitType.Star)
                    }
                }
            };

            //------------------                
            // Profile Picture
            //------------------
            this.img_profileImage = new Image
            {
                HeightRequest = 150,
                WidthRequest = 150
            };

            //------------------
            // Set profile image
            //------------------
            if (this.b_ShowLoggedInUser)
            {//Use the picture the hub already has, or the placeholder if there is none
                // MyProfilePicture comes from the hub passed in by the caller, so this page does
                // no image download of its own.
                if (this.ph_Home.MyProfilePicture == null)
                {
                    img_profileImage.Source = ImageSource.FromResource("Bravatec.Xamarin.Shell.Images.PersonPlaceholder.png");

                }
                else
                {//If success, then show it
                    this.img_profileImage.Source = this.ph_Home.MyProfilePicture;
                }
            }
            else
            {
                    // Other users always get the embedded placeholder, whatever picture they have.
                    this.img_profileImage.Source = ImageSource.FromResource("Bravatec.Xamarin.Shell.Images.PersonPlaceholder.png");
            }
            //------------------
            // Labels
            //------------------
            var lblUserName = new Label
            {
                Text = mu_CurrentUser?.Firstname + " " + mu_CurrentUser?.Surname,
                FontSize = 18,
                FontAttributes = FontAttributes.Bold,
                VerticalTextAlignment = TextAlignment.Center,
                HorizontalTextAlignment = TextAlignment.Center
            };

            // Position comes from the summary for other users and from the logged-in record
            // otherwise.
            var lblUserRole = new Label
            {
                Text = mu_CurrentUser?.Position,
                FontSize = 16,
                VerticalTextAlignment = TextAlignment.Center,
                HorizontalTextAlignment = TextAlignment.Center
            };

            //Holds the profile picture and the text
            var stkProfile = new StackLayout
            {
                VerticalOptions = LayoutOptions.Center,
                HorizontalOptions = LayoutOptions.Center,
                Children =
            {
                this.img_profileImage,
                lblUserName,
                lblUserRole
            }
            };

            rdTop.Children.Add(stkProfile, 0, 0);

            rdUserProfileMain.Children.Add(rdTop, 0, 0);

            var btn_SendGift = new Button
            {
                ClassId = "Gift",
                Text = "Send Gift",
                BorderWidth = 2,
                BorderColor = Color.FromHex("3ACBB0"),
                BackgroundColor = Color.White,
                TextColor = Color.FromHex("3ACBB0")
            };

            // Starts at "0" and is overwritten only if the configuration entry below is found.
            var lblGiftPointsValue = new Label
            {
                Text = "0",
                FontAttributes = FontAttributes.Bold
            };

            // StackLayout to place everything
            var stkMain = new StackLayout
            {
                Orientation = StackOrientation.Vertical,
                Padding = 20,
                Spacing = 15,
                Children =
            {
                new Label
                {
                    Text = "Location",
                    FontAttributes = FontAttributes.Bold
                },
                   new Label
                {
                    Text = "Site",
                },
                new BoxView()
                {
                    HeightRequest = 2,
                    BackgroundColor = Color.Gray,
                    Opacity = 0.50
                },
                 new Label
                {
                    Text = "Biography",
                    FontAttributes = FontAttributes.Bold
                },
                  new Label
                {
                   Text = mu_CurrentUser?.Directory_Bio,
                },
                new BoxView()
                {
                    HeightRequest = 2,
                    BackgroundColor = Color.Gray,
                    Opacity = 0.50
                },
                btn_SendGift,
                new StackLayout{
                    Orientation = StackOrientation.Horizontal,
                    Children =
                {
                    lblGiftPointsValue,
                    new Label{
                        Text = "miles remaining to gift this month"
                    }
                }}
             }
            };

            // Only the middle row scrolls, so the picture row and the bottom menu stay in place on
            // small screens.
            var scroll_mypoints_options =
                new ScrollView
                {
                    Content = stkMain
                };


            rdUserProfileMain.Children.Add(scroll_mypoints_options, 0, 1);

            //--------------
            // Find the Gift Points for the user.
            //--------------
            this.gc = (Generic_Configuration)this.dataManager.MultiUser.GenericConfigMultiLevel.FirstOrDefault(w => w.Generic_Configuration_Key_Id == 877);

            // With no matching entry the label keeps "0", and the Send Gift button later answers
            // with the "Oops!" alert instead of a confirmation.
            if (this.gc != null)
            {
                lblGiftPointsValue.Text = this.gc.Value;
            }

            //--------------------
            // Bottom options
            //--------------------
            var grd_bottomMenu = new Grid
            {
                BackgroundColor = Color.Yellow,
                ColumnDefinitions =
                {
                    new ColumnDefinition {
                        Width = new GridLength (1, GridUnitType.Star)
                    },
                    new ColumnDefinition {
                        Width = new GridLength(1, GridUnitType.Star)
                    }
                }
            };

            var btn_SiteInfo = new Button
            {
                ClassId = "Stats",
                Text = "STATS",
                BackgroundColor = Color.Yellow,
                TextColor = Color.Black,
                FontFamily = options.PointsPageFontFamily
            };

            var btn_SiteRankings = new Button
            {
                ClassId = "Search",
                Text = "SEARCH USERS",
                BackgroundColor = Color.Yellow,
                TextColor = Color.Black,
                FontFamily = options.PointsPageFontFamily
            };

            // Column placement comes from these Add calls, so SEARCH USERS sits left (column 0)
            // and STATS right (column 1).
            grd_bottomMenu.Children.Add(btn_SiteRankings, 0, 0);
            grd_bottomMenu.Children.Add(btn_SiteInfo, 1, 0);

            rdUserProfileMain.Children.Add(grd_bottomMenu, 0, 2);

            // Set page content
            this.Content = rdUserProfileMain;

            // Get the Month timeframe for the country
            this.dataManager.DataAccess.CallProcedure(this.dataManager.SessionId, "Get_Generic_Period", new List<Param>
            {
                new Param("Id", null),
                new Param("Parent_Id", this.dataManager.MultiUser.MultiId),
                new Param("Generic_Configuration_Table_Id", null),
                new Param("Type_Id", 3),
                new Param("Period_For_Date", "DateTime", DateTime.Now)
            }, this.GetPeriodCompleted);

            //assigns the events
            btn_SendGift.Clicked += Btn_SendGift_Clicked;
            // Both bottom buttons share one handler, which tells them apart by ClassId, so the
            // ClassId strings must match the switch cases in Btn_Clicked.
            btn_SiteInfo.Clicked += Btn_Clicked;
            btn_SiteRankings.Clicked += Btn_Clicked;
        }

        /// <summary>
        /// Callback for Get_Generic_Period that uses the first returned period as Parent_Id for the
        /// monthly league-point query. An empty list makes periods[0] throw; the catch absorbs it,
        /// so the second call is never started.
        /// </summary>
        private void GetPeriodCompleted(IAsyncResult result)
        {
            try
            {
                // Get the period for the month for the point generation
                List<TimeFrame_Period> periods = this.dataManager.DataAccess.GetList<TimeFrame_Period>(result);

                //// Get the points the multiuser has for the month
                this.dataManager.DataAccess.CallProcedure(
                    this.dataManager.SessionId,
                    "Get_Generic_League_Point",
                    new List<Param>
                    {
                        new Param("Id", null),
                        new Param("MultiId", this.dataManager.MultiUser.MultiId),
                        new Param("Parent_Id", periods[0].Id),
                        new Param("Generic_Configuration_Table_Id", 47),
                        new Param("Table_Id", "DateTime", DateTime.Now)
                    }, this.GetMonthlyPointAllocationCompleted);
            }

            catch (Exception ex)
            {
                ex.ToString();
            }
        }

        private void GetMonthlyPointAllocationCompleted(IAsyncResult r)
        {


            List<Generic_Configuration> items = new List<Generic_Configuration>();

        }

        /// <summary>
        /// Routes the bottom-menu taps by the sender's ClassId; a ClassId matching neither case
        /// does nothing.
        /// </summary>
        private void Btn_Clicked(object sender, EventArgs e)
        {
            string classId = (sender as Button).ClassId;

            switch (classId)
            {
                case "Stats":
                    // Always opens the logged-in user's stats, using dataManager.MultiUser rather
                    // than the profile being viewed.
                    Navigation.PushAsync(new StatsIndividual(this.dataManager, this, this.dataManager.MultiUser.MultiUserId, this.dataManager.MultiUser.UserName, this.dataManager.MultiUser.Position, true));
                    break;
                case "Search":
                    // The picker gets this page and the shared hub, so a profile picked there can
                    // build another PointProfile with the same hub.
                    RecipientPicker rp = new RecipientPicker(this.dataManager, this, null, true, this.ph_Home);
                    rp.Title = "Select profile";
                    Navigation.PushAsync(rp);
                    break;
            }
        }

        /// <summary>
        /// Guards the gift in order: no self-gift, then a configuration entry must exist, then the
        /// user must confirm. In the logged-in view mu_CurrentUser is dataManager.MultiUser itself,
        /// so the first branch always shows the warning there.
        /// </summary>
        private async void Btn_SendGift_Clicked(object sender, EventArgs e)
        {
            if (mu_CurrentUser.MultiUserId == this.dataManager.MultiUser.MultiUserId)
            {
                await DisplayAlert("Warning", "You can't gift yourself miles", "OK");
            }
            else
            {
                // gc must be checked here because both the confirmation text and AssignPoints read
                // gc.Value.
                if (this.gc == null)
                {
                    await DisplayAlert("Oops!", "Something went wrong, please try again", "OK");
                    return;
                }

                // Reads gc.Value, which is set only when key 877 was found. The text has
                // no space before the amount.
                bool b_Confirm = await DisplayAlert("Confirmation", "You are about to gift this months" + this.gc.Value + " miles to " + this.mu_CurrentUser.Firstname + " " + this.mu_CurrentUser.Surname, "OK", "Cancel");

                // Cancel returns false, so nothing is sent.
                if (b_Confirm)
                {
                    AssignPoints();
                }
            }
        }

        /// <summary>
        /// Records a gift in three dependent steps. First it creates a league point carrying
        /// gc.Value, then it adds an earner row linking that point to the viewed user (table 2,
        /// Parent_Id i_ViewedMUID), then another linking it to the viewed user's site (table 50,
        /// Parent_Id i_ViewedSiteID). Each step needs the point id returned by the first, so each
        /// call starts inside the previous callback.
        /// </summary>
        private void AssignPoints()
        {

            // Each try covers the CallProcedure it wraps; a failure there is shown as an alert
            // sent to the main thread.
            try
            {
                this.dataManager.DataAccess.CallProcedure(
                    this.dataManager.SessionId,
                    "Create_Generic_League_Point",
                    new List<Param>
                    {
                        new Param("MultiId", this.dataManager.MultiUser.MultiId),
                        new Param("Value", this.gc.Value),
                        new Param("Create_Id", this.dataManager.MultiUser.MultiUserId),
                        new Param("Parent_Id", this.gc.Id),
                        new Param("Generic_Configuration_Table_Id", 17),
                        new Param("Id", 0),
                        new Param("Notes", "Personal Gift of 10 Points")
                    }, ar =>
                    {//After posting, we fetch the id that was generated by the previous statement.
                        List<IdObj> id_point = this.dataManager.DataAccess.GetList<IdObj>(ar);

                        // The chain continues only when exactly one id comes back; any other count
                        // ends it with no message and no navigation.
                        if (id_point.Count == 1)
                        {
                            int i_PointId = id_point[0].Id;

                            //With the point mapped, we then attribute to the person that we are gifting
                            try
                            {
                                //Add point to earner record
                                this.dataManager.DataAccess.CallProcedure(
                                    this.dataManager.SessionId,
                                    "Create_Generic_League_Point_Earner",
                                    new List<Param>
                                    {
                                        new Param("Point_Id", i_PointId),
                                        new Param("Create_Id", this.dataManager.MultiUser.MultiUserId),
                                        new Param("Parent_Id", this.i_ViewedMUID), //update view info.
                                        new Param("Generic_Configuration_Table_Id", 2), //multiusers points for pats
                                        new Param("Id", 0)
                                    }, arRes1 =>
                                    {
                                        // The earner result is read only to complete the call; the
                                        // site allocation follows whatever it contains.
                                        this.dataManager.DataAccess.GetList < IdObj >(arRes1);

                                        try
                                        {
                                            //Update Points the person has for the month
                                            this.dataManager.DataAccess.CallProcedure(
                                                this.dataManager.SessionId,
                                                "Create_Generic_League_Point_Earner",
                                                new List<Param>
                                                {
                                                new Param("Point_Id", i_PointId),
                                                new Param("Create_Id", this.dataManager.MultiUser.MultiUserId),
                                                new Param("Parent_Id", this.i_ViewedSiteID), //allocate to site
                                                new Param("Generic_Configuration_Table_Id", 50), // route points for site
                                                new Param("Id", 0)
                                                }, arRes=>
                                                {

                                                    // Reads the site result only to finish the call.
                                                    this.dataManager.DataAccess.GetList<IdObj>(arRes);

                                                    // Display success message
                                                    Device.BeginInvokeOnMainThread(async () => {
                                                        // Runs through BeginInvokeOnMainThread so the alert
                                                        // and the PopAsync happen on the UI thread, whatever
                                                        // thread the callback uses. The page is popped only
                                                        // after the user dismisses the alert.
                                                        await DisplayAlert("Success", "You have gifted 10 points to " + this.mu_CurrentUser.Firstname + " " + this.mu_CurrentUser.Surname, "OK");
                                                        await Navigation.PopAsync();
                                                    });
                                                });
                                        }
                                        catch
                                        {
                                            // Alerts raised from callbacks are marshalled to the
                                            // main thread the same way as the success message.
                                            Device.BeginInvokeOnMainThread(() =>
                                            {
                                                DisplayAlert("Oops!", "No gifts todays", "OK");
                                            });
                                        }
                                    });
                                
                            }
                            catch
                            {
                                Device.BeginInvokeOnMainThread(() =>
                                {
                                    DisplayAlert("Oops!", "Something went wrong, please try again", "OK");
                                });
                            }
                        }
                    });
            }
            catch
            {
                Device.BeginInvokeOnMainThread(() =>
                {
                    this.DisplayAlert("Oops!", "Something went wrong, please try again", "OK");
                });
            }
        }
    }
}
