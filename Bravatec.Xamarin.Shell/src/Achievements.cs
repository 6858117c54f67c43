/*
 * Loads the user's achievements and lays them out as a three-column grid of tiles, each an image
 * over a name. The constructor builds the fixed grid inside a scroll view, wires one shared tap
 * recognizer and starts an asynchronous stored-procedure call. The completion callback reads the
 * returned list and then adds one tile per item on the main thread. Tiles that are not achieved
 * show a bundled lock image, and tapping any tile opens the individual achievement page.
 */
using System;
using System.Collections.Generic;
using Bravatec.Xamarin.Forms;
using Bravatec.Xamarin.Forms.Controls;
using Bravatec.Xamarin.Forms.Helpers;
using Bravatec.Xamarin.Forms.Menu;
using Newtonsoft.Json;
using Xamarin.Forms;

namespace Bravatec.Xamarin.Shell
{
    public class Achievements : MenuContainerPage
    {
        DataManager dataManager;

        Options Options;

        List<AchievementItems> l_Achievements;

        /// <summary>
        /// The main grid of this page
        /// </summary>
        Grid g_main;

        public Achievements(DataManager dm, Options options, PointsHub ph_Home) : base(false)
        {
            dataManager = dm;

            this.Options = options;

            Title = "Achievements";

            BackgroundColor = Color.Yellow;

            // Setup and add the grid
            g_main = new Grid()
            {
                Margin = 0,
                Padding = 20,
            };
            // Three equal star columns split the padded width evenly, matching the index % 3
            // placement in the callback.
            g_main.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
            g_main.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
            g_main.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
            // Three fixed 150-unit rows are declared up front for the first nine tiles.
            g_main.RowDefinitions.Add(new RowDefinition { Height = 150 });
            g_main.RowDefinitions.Add(new RowDefinition { Height = 150 });
            g_main.RowDefinitions.Add(new RowDefinition { Height = 150 });

            ScrollView mainScroll = new ScrollView() { Content = g_main };

            Content = mainScroll;

            // GridTap is a field initializer, so it already exists here even though it is declared
            // below the constructor.
            GridTap.Tapped += Tapped_Tapped;

            GetAchievements();
        }

        /// <summary>
        /// One recognizer instance is added to every tile, so all tiles share this one handler.
        /// </summary>
        TapGestureRecognizer GridTap = new TapGestureRecognizer();

        private void Tapped_Tapped(object sender, EventArgs e)
        {
            // The same page is opened whatever tile was tapped; the sender and its ClassId are not
            // read here.
            Navigation.PushAsync(new AchievementIndividual(dataManager, this.Options));
        }


        /// <summary>
        /// Gets the achievements.
        /// </summary>
        public void GetAchievements()
        {
            try
            {
                // The call returns at once and GetAchievementsCompleted runs when the server
                // replies; an exception while starting the call is discarded, leaving the grid
                // without tiles.
                dataManager.DataAccess.CallProcedure(dataManager.SessionId, "Get_Generic_Achievement", new List<Param> { new Param("MultiUserId", dataManager.MultiUser.MultiUserId) }, GetAchievementsCompleted);
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Gets the achievements completed.
        /// </summary>
        /// <param name="result">The result.</param>
        private void GetAchievementsCompleted(IAsyncResult result)
        {
            // This completion callback adds children to g_main on the main thread.
            l_Achievements = dataManager.DataAccess.GetList<AchievementItems>(result);

            // A null list adds no tiles.
            if (l_Achievements == null)
                return;

            // The callback may arrive off the UI thread, so all child changes are queued onto the
            // main thread.
            Device.BeginInvokeOnMainThread(() =>
            {
            int index = 0;

            foreach (AchievementItems item in l_Achievements)
            {

                // ClassId carries the achievement id as text on each tile.
                Grid g = new Grid() { ClassId = item.Id.ToString(), Padding = new Thickness(0, 10, 0, 10) };

                // The star row gives the image the remaining height and the fixed row keeps 20
                // units for the name.
                g.RowDefinitions.Add(new RowDefinition { Height = new GridLength(1, GridUnitType.Star) });
                g.RowDefinitions.Add(new RowDefinition { Height = 20 });

                Image img = new Image()
                {
                    Source = ImageSource.FromResource("Bravatec.Xamarin.Shell.Images.PointsSystem.stamp_lock.png"),
                    WidthRequest = 150,
                    HeightRequest = 150,
                    VerticalOptions = LayoutOptions.Center,
                    HorizontalOptions = LayoutOptions.Center
                };

                // Only a value of exactly 1 counts as achieved; any other value keeps the lock
                // image.
                if (item.Achieved == 1)
                {
                    // The string converts implicitly to an ImageSource, which becomes a URI source
                    // when the address is an absolute URI.
                    img.Source = item.CDN_Icon_Address;
                }

                Label lbl = new Label()
                {
                    Text = item.Name,
                    VerticalTextAlignment = TextAlignment.Center,
                    HorizontalTextAlignment = TextAlignment.Center
                };

                g.Children.Add(img, 0, 0);
                g.Children.Add(lbl, 0, 1);


                // Column is index % 3 and row is index / 3, so the fifth item (index 4) lands in
                // column 1, row 1.
                g_main.Children.Add(g, index % 3, index / 3);
                index++;

                g.GestureRecognizers.Add(GridTap);
            }
            });
        }
    }
}
