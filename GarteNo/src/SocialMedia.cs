/*
 * Builds a page of two stacked, tappable tiles whose inner background color depends on the brand
 * name read from MainMenu. Each tile is an image placed over a white filler box. A tap on either
 * part of a tile opens a fixed external address through the device. The layout mirrors the news
 * container: a full-size outer grid holds a padded grid with two equal rows between narrow
 * gutters. All work is done in the constructor, and the only later work happens in the tap
 * handlers.
 */
using Bravatec.Xamarin.Shell;
using System;
using Xamarin.Forms;

namespace GarteNo
{
    public class SocialMedia : ContentPage
    {
        /// <summary>
        /// Holds the DataManager passed in; the constructor reads its options to set navigation bar
        /// and back button visibility.
        /// </summary>
        private DataManager _dataManager;

        public SocialMedia(DataManager dataManager)
        {
            _dataManager = dataManager;
            Title = "Social Media";
            // The page and the outer grid use a fixed color, while the brand color is applied only
            // to the inner grid further down.
            BackgroundColor = Color.Red;
            NavigationPage.SetHasBackButton(this, _dataManager.Options.ShowNavbarButtons);
            NavigationPage.SetHasNavigationBar(this, _dataManager.Options.ShowNavBarMenu);

            var grid = new Grid
            {
                RowSpacing = 0,
                Padding = 0,
                BackgroundColor = Color.Red
            };

            grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
            grid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(1, GridUnitType.Star) });

            Color bgcolor = Color.FromHex("111111");
            // Every branch, including the default, assigns bgcolor, so an unlisted brand gets the
            // default value. Here each listed brand gets its own value, unlike the news container,
            // where two brands share one.
            switch (MainMenu.BrandName)
            {
                case "HIT":
                    bgcolor = Color.FromHex("E20613");
                    break;
                case "BRADETEC":
                    bgcolor = Color.FromHex("00A3B4");
                    break;
                case "ELSANEX":
                    bgcolor = Color.FromHex("BE1522");
                    break;
                case "Center Prileto":
                    bgcolor = Color.FromHex("9B9E20");
                    break;
                default:
                    bgcolor = Color.FromHex("A51C71");
                    break;
            }
            var unitsGrid = new Grid
            {
                RowSpacing = 10, // Separate the grid rows vertically.

                Padding = new Thickness(10, 20, 10, 10),
                Margin = new Thickness(0, 0, 0, 0),
                BackgroundColor = bgcolor
            };
            // Same three-column layout as the news container: fixed 10-unit gutters around a
            // star-sized middle column that holds the tiles.
            unitsGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(10, GridUnitType.Absolute) });
            unitsGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
            unitsGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(10, GridUnitType.Absolute) });

            // Equal halves. For a 530-unit tall grid, 30 of vertical padding and 10 of row spacing
            // leave 490, so each row is 245.
            unitsGrid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(.5, GridUnitType.Star) });
            unitsGrid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(.5, GridUnitType.Star) });


            grid.Children.Add(unitsGrid, 0, 0);

            var facebookGrid = new Grid
            {
                RowSpacing = 0,
                Padding = 0,

                BackgroundColor = Color.White,
                VerticalOptions = LayoutOptions.CenterAndExpand,
                HorizontalOptions = LayoutOptions.CenterAndExpand
            };

            facebookGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Auto) });
            facebookGrid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(1, GridUnitType.Auto) });

            // White filler that fills the whole top cell behind the centered tile grid, so taps
            // outside the image still open the link.
            var topMargin = new BoxView
            {
                Color = Color.White,
                Margin = new Thickness(0, 5)
            };
            var topMarginTap = new TapGestureRecognizer();
            topMargin.GestureRecognizers.Add(topMarginTap);
            // Opens the external address through the device rather than inside the app, marshalled
            // to the UI thread.
            topMarginTap.Tapped += (sender, e) => Device.BeginInvokeOnMainThread(() => Device.OpenUri(new Uri("https://facebook.example/northwind-page/")));

            // AspectFit keeps the whole image visible within its bounds, whereas the news tiles
            // use AspectFill and may crop.
            var facebookImage = new Image
            {
                Source = ImageSource.FromResource("GarteNo.Images.FB.png"),
                Aspect = Aspect.AspectFit,
                VerticalOptions = LayoutOptions.Center,
                HorizontalOptions = LayoutOptions.Center
            };
            // The same recognizer is attached to both the filler and the image, so either one
            // triggers the same link.
            facebookImage.GestureRecognizers.Add(topMarginTap);

            var twitterGrid = new Grid
            {
                RowSpacing = 0,
                Padding = 0,

                BackgroundColor = Color.White,
                VerticalOptions = LayoutOptions.CenterAndExpand,
                HorizontalOptions = LayoutOptions.CenterAndExpand
            };

            twitterGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Auto) });
            twitterGrid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(1, GridUnitType.Auto) });

            var bottomMargin = new BoxView
            {
                Color = Color.White,
                Margin = new Thickness(0, 5)
            };
            var bottomMarginTap = new TapGestureRecognizer();
            bottomMargin.GestureRecognizers.Add(bottomMarginTap);
            // Same pattern as the top tile, but opening the second fixed address.
            bottomMarginTap.Tapped += (sender, e) => Device.BeginInvokeOnMainThread(() => Device.OpenUri(new Uri("https://twitter.example/northwind-page")));

            var twitterImage = new Image
            {
                Source = ImageSource.FromResource("GarteNo.Images.TW.png"),
                Aspect = Aspect.AspectFit,
                VerticalOptions = LayoutOptions.FillAndExpand,
                HorizontalOptions = LayoutOptions.FillAndExpand
            };
            twitterImage.GestureRecognizers.Add(bottomMarginTap);

            // The filler goes in first and then the tile grid in the same cell, so the tile grid
            // draws on top. The image then fills the tile grid's single auto-sized cell, which
            // sizes the tile to the image.
            unitsGrid.Children.Add(topMargin, 1, 0);
            unitsGrid.Children.Add(facebookGrid, 1, 0);
            facebookGrid.Children.Add(facebookImage, 0, 0);

            unitsGrid.Children.Add(bottomMargin, 1, 1);
            unitsGrid.Children.Add(twitterGrid, 1, 1);
            twitterGrid.Children.Add(twitterImage, 0, 0);

            Content = grid;
        }
    }
}
