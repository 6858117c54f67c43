/*
 * Shows the signed-in user's reward card: name, card number, status, photo, and a button to report
 * the card lost or stolen. The card is cached on the shared DataManager as rc_RewardCard, and the
 * photo as MultiUser.RewardCardImage. With no cached card, the constructor requests one;
 * GetRewardCardCompleted stores it, fills the labels and fetches the photo if it isn't cached.
 * Server callbacks change views only through BeginInvokeOnMainThread, and a successful lost report
 * marks the cached card LOST and hides the button.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

using Xamarin.Forms;

using Bravatec.Xamarin.Forms;
using System.Runtime.CompilerServices;

namespace Bravatec.Xamarin.Shell
{
    public class RewardCard : Bravatec.Xamarin.Forms.Menu.MenuContainerPage
    {
        /// <summary>
        /// Shared data manager; the cached card and photo live on it, so they are still there when
        /// this page is built again.
        /// </summary>
        DataManager DataManager;

        Label lbl_CardNo;
        Button btn_ReportStolen;
        Image img_Photo;
        Label lbl_Status;

        /// <summary>
        /// Builds a three-row grid: header labels at auto height, the photo filling the remaining
        /// space, and the button at auto height. Card data shows at once from the cache or arrives
        /// later through GetRewardCardCompleted.
        /// </summary>
        public RewardCard(DataManager dataManager) : base(false)
        {
            DataManager = dataManager;
            Title = "Reward Card";
            BackgroundColor = dataManager.Options.LandingDetailsBackgroundColor;

            var mainView = new Grid();

            var layout = new Grid() { Padding = new Thickness(15.0), RowSpacing = 15.0 };

            layout.RowDefinitions.Add(new RowDefinition() { Height = new GridLength(1, GridUnitType.Auto) });
            layout.RowDefinitions.Add(new RowDefinition() { Height = new GridLength(1, GridUnitType.Star) });
            layout.RowDefinitions.Add(new RowDefinition() { Height = new GridLength(1, GridUnitType.Auto) });

            var headerLayout = new StackLayout() { Orientation = StackOrientation.Vertical, Padding = new Thickness(0.0), Spacing = 10.0 };

            headerLayout.Children.Add(new Label()
            {
                Text = dataManager.MultiUser.Firstname + " " + dataManager.MultiUser.Surname,
                FontSize = 16.0,
                TextColor = dataManager.Options.LandingPageLoginTextColor,
                FontAttributes = FontAttributes.Bold,
                HorizontalOptions = LayoutOptions.Center
            });

            headerLayout.Children.Add(new Label()
            {
                Text = "Your card ID number:",
                FontSize = 16.0,
                TextColor = dataManager.Options.LandingPageLoginTextColor,
                FontAttributes = FontAttributes.Bold,
                HorizontalOptions = LayoutOptions.Center
            });

            // Placeholder text until SetLabels or the no-card path replaces it.
            lbl_CardNo = new Label
            {
                Text = " ",
                TextColor = dataManager.Options.LandingPageLoginTextColor,
                FontSize = 35.0,
                FontAttributes = FontAttributes.Bold,
                HorizontalOptions = LayoutOptions.Center
            };
            headerLayout.Children.Add(lbl_CardNo);

            lbl_Status = new Label
            {
                Text = " ",
                TextColor = dataManager.Options.LandingPageLoginTextColor,
                FontSize = 15.0,
                VerticalOptions = LayoutOptions.Center,
                HorizontalOptions = LayoutOptions.Center
            };
            headerLayout.Children.Add(lbl_Status);

            layout.Children.Add(headerLayout);


            img_Photo = new Image
            {
                Aspect = Aspect.AspectFit
            };

            // Bundled placeholder shown until a stored or downloaded photo replaces it.
            img_Photo.Source = ImageSource.FromResource("Bravatec.Xamarin.Shell.Images.PersonPlaceholder.png");


            // A cached card is shown at once. Otherwise the latest active card for this user is
            // requested with a null Id, and the result goes to GetRewardCardCompleted.
            if (DataManager.rc_RewardCard != null)
            {
                SetLabels();
            }
            else
            {
                DataManager.DataAccess.CallProcedure(DataManager.SessionId, "Get_Staff_Discount_Card", new List<Param>() {
                    new Param("Id", "int", null),
                    new Param("MultiUserId", "int", DataManager.MultiUser.MultiUserId),
                    new Param("Active", "int", 1),
                    new Param("Latest", "int", 1),
                },
                GetRewardCardCompleted);
            }

            layout.Children.Add(img_Photo, 0, 1);

            // Shown at build time only for a cached card that is not LOST; for a card fetched
            // later, GetRewardCardCompleted makes it visible.
            btn_ReportStolen = new Button()
            {
                IsVisible = ((DataManager.rc_RewardCard == null) ? false : (DataManager.rc_RewardCard.Card_Type != "LOST")),
                Text = "Report stolen/lost card",
                BackgroundColor = dataManager.Options.ButtonBackground,
                TextColor = Color.White,
                FontSize = 20.0,
                FontAttributes = FontAttributes.Bold,
                BorderRadius = 0
            };

            // After the user confirms, the button is disabled before the request, so another tap
            // cannot send a second report. The action is logged before the server call.
            btn_ReportStolen.Clicked += async (object sender, EventArgs e) =>
            {
                var doReport = await DisplayAlert("Are you sure?", "Are you sure you wish to report your reward card as lost/stolen?", "Yes", "Cancel");

                if (doReport)
                {
                    btn_ReportStolen.IsEnabled = false;

                    dataManager.RecordActivity((int)ActivityLogReference.RewardCard_ReportStolenOrLost, "Reward Card - Report stolen or lost card");

                    DataManager.DataAccess.CallProcedure(DataManager.SessionId, "Mark_Staff_Discount_Card_Lost", new List<Param>() {
                    new Param("MultiUserId", DataManager.MultiUser.MultiUserId), },
                    MarkRewardCardLostCompleted);
                }

                return;
            };

            layout.Children.Add(btn_ReportStolen, 0, 2);

            var scrollView = new ScrollView()
            {
                Content = layout
            };
            mainView.Children.Add(scrollView);

            Content = mainView;
        }

        /// <summary>
        /// Copies the cached card into the labels, and the photo if bytes are stored; needs
        /// rc_RewardCard to be non-null and is only called on the main thread, since it changes
        /// views.
        /// </summary>
        void SetLabels()
        {
            lbl_CardNo.Text = DataManager.rc_RewardCard.Discount_Card_Number;
            lbl_Status.Text = "Status: " + ((DataManager.rc_RewardCard.Card_Type == "LOST") ? "Lost/Stolen" : "Active");

            if (DataManager.MultiUser.RewardCardImage != null)
            {
                // FromStream takes a factory, so each load opens a new MemoryStream over the same
                // byte array.
                img_Photo.Source = ImageSource.FromStream(() => { return new MemoryStream(DataManager.MultiUser.RewardCardImage); });
            }
        }

        /// <summary>
        /// Callback for Get_Staff_Discount_Card. Only the first row is used; an empty list or an Id
        /// of 0 means no card and clears the cache, so the page shows "No card found".
        /// </summary>
        private void GetRewardCardCompleted(IAsyncResult result)
        {
            try
            {
                var data = DataManager.DataAccess.GetList<Bravatec.Xamarin.Forms.StaffDiscountCard>(result);

                if (data == null || data.Count == 0 || data[0].Id == 0)
                {
                    DataManager.rc_RewardCard = null;
                }
                else
                {

                    DataManager.rc_RewardCard = data[0];
                }

                Device.BeginInvokeOnMainThread(() =>
                {
                    if (DataManager.rc_RewardCard != null)
                    {
                        SetLabels();
                        // A fetched card shows the report button only if it is not already LOST
                        // and has a card number.
                        if (DataManager.rc_RewardCard.Card_Type != "LOST" && !string.IsNullOrWhiteSpace(DataManager.rc_RewardCard.Discount_Card_Number))
                        {
                            btn_ReportStolen.IsVisible = true;
                        }
                    }
                    else
                    {
                        lbl_CardNo.Text = "No card found";
                        lbl_Status.Text = "Status: N/A";
                    }
                });

                // This check runs on the callback thread; the photo itself is set on the main thread. A
                // cached photo is used first. If there is none, the photo is fetched only when a
                // card exists.
                if (DataManager.MultiUser.RewardCardImage != null)
                {
                    Device.BeginInvokeOnMainThread(() =>
                    {
                        img_Photo.Source = ImageSource.FromStream(() => { return new MemoryStream(DataManager.MultiUser.RewardCardImage); });
                    });
                }
                else if (DataManager.rc_RewardCard != null)
                {
                    // Requests the photo by the card's Cloud_Object_Id;
                    // GetRewardCardImageCompleted stores and shows it.
                    DataManager.DataAccess.GetData("GetImageById", new List<Param>() { new Param("Session", DataManager.SessionId), new Param("ImageId", DataManager.rc_RewardCard?.Cloud_Object_Id) },
                   GetRewardCardImageCompleted);
                }
            }
            catch (Exception e)
            {
                // Errors go to the shared handler; any labels not yet updated keep their
                // placeholder text.
                DataManager.GenericFaultHandling(e);
            }
        }

        private void GetRewardCardImageCompleted(IAsyncResult result)
        {
            try
            {
                // The photo bytes are kept on the user so later visits use the cache; an empty
                // result is reset to null, so a later card fetch asks for the photo again.
                DataManager.MultiUser.RewardCardImage = DataManager.DataAccess.GetList<byte>(result, false).ToArray();

                if (DataManager.MultiUser.RewardCardImage.Length == 0)
                {
                    DataManager.MultiUser.RewardCardImage = null;
                }
                else
                {
                    Device.BeginInvokeOnMainThread(() =>
                    {
                        img_Photo.Source = ImageSource.FromStream(() => { return new MemoryStream(DataManager.MultiUser.RewardCardImage); });
                    });
                }
            }
            catch (Exception e)
            {
                DataManager.GenericFaultHandling(e);
            }
        }

        /// <summary>
        /// Handles the report result. True marks the cached card LOST on the main thread, refreshes
        /// the status to Lost/Stolen and hides the button; false shows an error alert.
        /// </summary>
        private void MarkRewardCardLostCompleted(IAsyncResult result)
        {
            try
            {
                var data = DataManager.DataAccess.GetObject<BoolResult>(result);
                if (data.Value)
                {
                    Device.BeginInvokeOnMainThread(() =>
                    {
                        DataManager.rc_RewardCard.Card_Type = "LOST";
                        SetLabels();
                        btn_ReportStolen.IsVisible = false;
                    });
                }
                else
                {
                    Device.BeginInvokeOnMainThread(() =>
                    {
                        DisplayAlert("Error", "Error reporting card lost/stolen.", "OK");
                    });
                }
            }
            catch (Exception e)
            {
                DataManager.GenericFaultHandling(e);
            }
        }

    }
}
