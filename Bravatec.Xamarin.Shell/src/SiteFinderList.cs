/*
 * Shows one chosen site on a fixed map with its address and distance, and offers two actions. One
 * opens platform map directions to the site's coordinates. The other assigns a feedback survey for
 * the site and opens it. The survey path is two chained data-access calls: the second starts from
 * the first call's callback, and each outcome is finished on the main thread. While the requests
 * run, both buttons are disabled and the loader is visible, and that visibility is the flag the
 * back-button override reads to block leaving the page.
 */
using System;
using System.Collections.Generic;
using Xamarin.Forms;
using Xamarin.Forms.Maps;

namespace Bravatec.Xamarin.Shell
{
    public class SiteFinderList : ContentPage
    {
        private DataManager dm;

        private Color AlternatingRowColour
        {
            get {
                //set the alternating colours of the rows
                if (c_AlternatingRowColour == dm.Options.AlternatingRowBackground1)
                {
                    c_AlternatingRowColour = dm.Options.AlternatingRowBackground2;
                }
                else
                {
                    c_AlternatingRowColour = dm.Options.AlternatingRowBackground1;
                }
                return c_AlternatingRowColour;
            }
        }

        /// <summary>
        /// Returning true consumes the back press, so the page cannot be left while the loader
        /// shows that survey requests are still pending; otherwise default back navigation runs.
        /// </summary>
        protected override bool OnBackButtonPressed()
        {
            if (ai_Loader != null && ai_Loader.IsVisible)
                return true;
            else return base.OnBackButtonPressed();
        }

        private Color c_AlternatingRowColour;
        /// <summary>
        /// Hard-coded user id sent as MultiUserId, CreateId and Amend_Id in the survey assignment
        /// and link calls.
        /// </summary>
        private int i_GuestUser = 1145975;

        /// <summary>
        /// Replaced with the newly assigned survey once both calls succeed, then handed to
        /// FeedbackSurvey.
        /// </summary>
        private Bravatec.Xamarin.Forms.SurveyList sa_Survey = new Bravatec.Xamarin.Forms.SurveyList();

        /// <summary>
        /// Hidden until the survey button is pressed; its IsVisible doubles as the busy flag for
        /// OnBackButtonPressed.
        /// </summary>
        private ActivityIndicator ai_Loader = new ActivityIndicator { IsVisible = false, IsRunning = false, VerticalOptions = LayoutOptions.Center, HorizontalOptions = LayoutOptions.Center };

        public SiteFinderList(DataManager dataManager, List<Bravatec.Xamarin.Forms.Multi> l_ClosestSites, Bravatec.Xamarin.Forms.Multi mp_Chosen)
        {
            //keep the data manager
            dm = dataManager;

            //create a scrollview
            var Scroll = new ScrollView();

            //create the main stack
            var MainStack = new StackLayout() { Spacing = 0 };

            //move the chosen site to the top of the list
            l_ClosestSites.Remove(mp_Chosen);
            // Remove then Insert changes the caller's list in place; if mp_Chosen was not in it,
            // Remove does nothing and the list gains one entry.
            l_ClosestSites.Insert(0, mp_Chosen);

            //set the page background colour
            BackgroundColor = Color.White;

            // The map sits in a 200-unit-high grid, so it takes a fixed band at the top of the
            // stack.
            var MapArea = new Grid()
            {
                HeightRequest = 200
            };

            var map = new Map()
            {
                HasScrollEnabled = false,
                HasZoomEnabled = false,
                IsShowingUser = true,
                VerticalOptions = LayoutOptions.FillAndExpand,
                HorizontalOptions = LayoutOptions.FillAndExpand
            };

            // Centres a region with a half-mile radius on the chosen site; with scrolling and
            // zooming disabled, the view stays fixed there.
            map.MoveToRegion(MapSpan.FromCenterAndRadius(
                new Position((double)mp_Chosen.Latitude.Value, (double)mp_Chosen.Longitude.Value),
                Distance.FromMiles(.5)));
            
            MapArea.Children.Add(map);

            var pin = new Pin
            {
                Type = PinType.Place,
                Position = new Position(Convert.ToDouble(mp_Chosen.Latitude.Value), Convert.ToDouble(mp_Chosen.Longitude.Value)),
                Label = mp_Chosen.CompanyName,
                Address = mp_Chosen.Address1
            };

            map.Pins.Add(pin);

            MainStack.Children.Add(MapArea);

            //Add a border to the bottom of the stack
            MainStack.Children.Add(new BoxView
            {
                HeightRequest = 1,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.Center,
                BackgroundColor = dataManager.Options.LightGrey,
                Margin = new Thickness(0, 0),
            });

            //create a grid to for the details
            var Details = new Grid { Padding = new Thickness(15, 10, 5, 10) };

            //add row definitions
            Details.RowDefinitions.Add(new RowDefinition { Height = new GridLength(1, GridUnitType.Auto) });
            Details.RowDefinitions.Add(new RowDefinition { Height = new GridLength(1, GridUnitType.Auto) });
            Details.RowDefinitions.Add(new RowDefinition { Height = new GridLength(1, GridUnitType.Auto) });
            Details.RowDefinitions.Add(new RowDefinition { Height = new GridLength(1, GridUnitType.Auto) });
            Details.RowDefinitions.Add(new RowDefinition { Height = new GridLength(1, GridUnitType.Auto) });

            // The five auto-height rows hold name, street, town, postcode and distance in rows 0
            // to 4; this first Add gives no position, so the label lands in column 0, row 0.
            Details.Children.Add(new Label()
            {
                Text = mp_Chosen.CompanyName,
                FontSize = 24,
                FontFamily = dataManager.Options.TextFamily,
                TextColor = dataManager.Options.DarkText,
                Margin = new Thickness(5, 10)
            });

            Details.Children.Add(new Label()
            {
                Text = mp_Chosen.Address1,
                FontSize = 18,
                FontFamily = dataManager.Options.TextFamily,
                TextColor = dataManager.Options.DarkGrey,
                Margin = new Thickness(5, 0)
            }, 0, 1);

            Details.Children.Add(new Label()
            {
                Text = mp_Chosen.Town,
                FontSize = 18,
                FontFamily = dataManager.Options.TextFamily,
                TextColor = dataManager.Options.DarkGrey,
                Margin = new Thickness(5, 0)
            }, 0, 2);

            Details.Children.Add(new Label()
            {
                Text = mp_Chosen.Postcode,
                FontSize = 18,
                FontFamily = dataManager.Options.TextFamily,
                TextColor = dataManager.Options.DarkGrey,
                Margin = new Thickness(5, 0)
            }, 0, 3);

            // Math.Round keeps two decimal places with the default midpoint rule, so a distance of
            // 3.14159 shows as "3.14 miles away".
            Details.Children.Add(new Label()
            {
                Text = Math.Round(mp_Chosen.Distance, 2) + " miles away",
                FontSize = 16,
                FontFamily = dataManager.Options.TextFamily,
                TextColor = dataManager.Options.DarkText,
                Margin = new Thickness(5, 10)
            }, 0, 4);

            MainStack.Children.Add(Details);

            // Add(view, left, right, top, bottom) treats right and bottom as exclusive, so the
            // loader spans column 0, rows 0 to 3, over the name and address lines but not the
            // distance row.
            Details.Children.Add(ai_Loader, 0, 1, 0, 4);

            //Add a border to the bottom of the stack
            MainStack.Children.Add(new BoxView
            {
                HeightRequest = 1,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.Center,
                BackgroundColor = dataManager.Options.LightGrey,
                Margin = new Thickness(0, 5),
            });

            // Labelled with SiteReviewButtonText; its Clicked handler below assigns and opens the
            // feedback survey, while GetDirectionsButton handles directions.
            var btn_Directions = new Button()
            {
                Text = dataManager.Options.SiteReviewButtonText,
                TextColor = Color.White,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.Center,
                BackgroundColor = dm.Options.ButtonBackground,
                BorderRadius = 4,
                BorderWidth = 0,
                HeightRequest = 50,
                FontSize = 16,
                Margin = new Thickness(5)
            };

            MainStack.Children.Add(btn_Directions);

            var GetDirectionsButton = new Button()
            {
                Text = "Get Directions",
                TextColor = dm.Options.ButtonBackground,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.Center,
                BackgroundColor = Color.White,
                BorderRadius = 4,
                BorderWidth = 2,
                BorderColor = dm.Options.ButtonBackground,
                HeightRequest = 50,
                FontSize = 16,
                Margin = new Thickness(5),
            };

            MainStack.Children.Add(GetDirectionsButton);

            // Builds a daddr destination query of the form latitude,longitude on the platform's
            // maps site, for example the base followed by "51.5,-0.12", and opens it with the
            // device's URI handler.
            GetDirectionsButton.Clicked += (sender, e) => {
                string Uri = null;

                switch (Device.RuntimePlatform)
                {
                    case Device.iOS:
                        Uri = "https://maps.apple.com/?daddr=";
                        break;

                    case Device.Android:
                        Uri = "https://maps.google.com/?daddr=";
                        break;

                    default:
                        break;
                }

                //launch directions to a location
                Device.OpenUri(new System.Uri(Uri + mp_Chosen.Latitude + "," + mp_Chosen.Longitude));
            };

            // Both buttons are disabled and the loader is shown before the first request, so
            // repeated taps cannot start a second assignment. Back navigation stays blocked until
            // an outcome handler restores the controls.
            btn_Directions.Clicked += (sender, e) => {

                btn_Directions.IsEnabled = false;

                GetDirectionsButton.IsEnabled = false;

                ai_Loader.IsVisible = true;
                ai_Loader.IsRunning = true;

                // The first call creates the survey assignment for survey 3633 under the guest
                // user id; its callback receives the result and starts the second call only if an
                // id came back.
                dm.DataAccess.CallProcedure(dm.SessionId, "Insert_Generic_SurveyAssign",
                    new List<Bravatec.Xamarin.Forms.Param>
                    {
                        new Bravatec.Xamarin.Forms.Param("SurveyId",3633),
                        new Bravatec.Xamarin.Forms.Param("MultiUserId",i_GuestUser),
                        new Bravatec.Xamarin.Forms.Param("Active",1),
                        new Bravatec.Xamarin.Forms.Param("CreateId",i_GuestUser)
                    },
                    ar =>
                    {
                        // dataManager is the same object stored in dm; the assignment id is taken
                        // from the first IdObj in the returned list.
                        var l_AssignId = dataManager.DataAccess.GetList<Bravatec.Xamarin.Forms.IdObj>(ar, true);

                        if (l_AssignId != null && l_AssignId.Count > 0)
                        {
                            // The second call links the new assignment (Object_Id) to the chosen
                            // site's MultiId (Link_Id); Id is sent as null.
                            this.dm.DataAccess.CallProcedure(this.dm.SessionId, "Create_Generic_Link",
                                new List<Bravatec.Xamarin.Forms.Param>
                                {
                                    new Bravatec.Xamarin.Forms.Param("Object_Id", l_AssignId[0].Id),
                                    new Bravatec.Xamarin.Forms.Param("Object_Generic_Configuration_Table_Id", 34),
                                    new Bravatec.Xamarin.Forms.Param("Generic_Configuration_Key_Id", 638),
                                    new Bravatec.Xamarin.Forms.Param("Link_Id", mp_Chosen.MultiId),
                                    new Bravatec.Xamarin.Forms.Param("Link_Generic_Configuration_Table_Id", 50),
                                    new Bravatec.Xamarin.Forms.Param("Amend_Id", i_GuestUser),
                                    new Bravatec.Xamarin.Forms.Param("Id", null)
                                },
                                ar2 =>
                                {
                                    // This result is only checked for being non-empty; the survey
                                    // below uses the assignment id from the first call, not this
                                    // link result.
                                    var l_Assign = dm.DataAccess.GetList<Bravatec.Xamarin.Forms.IdObj>(ar2, true);

                                    if (l_Assign != null && l_Assign.Count > 0)
                                    {
                                        // The survey is live from now until one day later, and
                                        // Active is set as the string "true".
                                        sa_Survey = new Bravatec.Xamarin.Forms.SurveyList()
                                        {
                                            SurveyId = 3633,
                                            SurveyAssignId = l_AssignId[0].Id,
                                            CreateDate = DateTime.Now,
                                            LiveEndDate = DateTime.Now.AddDays(1),
                                            Active = "true",
                                            Title = "Feedback Survey"
                                        };

                                        // The UI changes are posted to the main thread because
                                        // this code runs inside the data-access callback.
                                        Device.BeginInvokeOnMainThread(async () =>
                                        {
                                            // dm.Options is replaced by a new instance of
                                            // LoginPageType before FeedbackSurvey is constructed,
                                            // so that page receives dm already holding it. The
                                            // type needs a public parameterless constructor and
                                            // must cast to Options, or this line throws.
                                            this.dm.Options = (Options)Activator.CreateInstance(this.dm.Options.LoginPageType);
                                            await Navigation.PushAsync(new FeedbackSurvey(dm, sa_Survey));
                                            // The loader and buttons are reset only after the push
                                            // completes, so the page is usable again when the user
                                            // navigates back to it.
                                            ai_Loader.IsVisible = false;
                                            ai_Loader.IsRunning = false;
                                            btn_Directions.IsEnabled = true;
                                            GetDirectionsButton.IsEnabled = true;
                                        });
                                    }
                                    else
                                    {
                                        Device.BeginInvokeOnMainThread(() => {
                                            // DisplayAlert is not awaited, so the controls are
                                            // restored while the alert is still showing.
                                            DisplayAlert("Notice", "Something went wrong. Please check your connection and try again", "OK");

                                            ai_Loader.IsVisible = false;
                                            ai_Loader.IsRunning = false;
                                            btn_Directions.IsEnabled = true;
                                            GetDirectionsButton.IsEnabled = true;
                                        });
                                    }
                                });
                        }
                        else
                        {
                            // Same recovery as the link failure, reached when the assignment call
                            // returned no id.
                            Device.BeginInvokeOnMainThread(() => {
                                DisplayAlert("Notice", "Something went wrong. Please check your connection and try again", "OK");

                                ai_Loader.IsVisible = false;
                                ai_Loader.IsRunning = false;
                                btn_Directions.IsEnabled = true;
                                GetDirectionsButton.IsEnabled = true;
                            });
                        }
                    });
            };
            
            //add the stack to the scroll
            Scroll.Content = MainStack;
            
            //add controls to the page
            Content = Scroll;
        }
        
    }
}
