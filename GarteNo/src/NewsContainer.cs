/*
 * Builds a news landing page with two stacked, tappable tiles whose colors and images depend on
 * the brand name read from MainMenu. The top tile opens the in-app news page through InternalNews,
 * which passes along the DataManager kept in _dataManager. The bottom tile first asks the data
 * layer for a single sign-on value using the stored credentials. It then opens a web view whose
 * address carries that value. All layout is built in the constructor, and the only later work
 * happens in the tap handlers.
 */
using System;


using Xamarin.Forms;
using Bravatec.Xamarin.Shell;
using Bravatec.Xamarin.Forms;
using Bravatec.Xamarin.Forms.Menu;
using DataManager = Bravatec.Xamarin.Shell.DataManager;

namespace GarteNo
{
    public class NewsContainer : MenuContainerPage
    {
        /// <summary>
        /// Kept so InternalNews, which runs after the constructor has returned, can pass the same
        /// DataManager to the news page it opens.
        /// </summary>
        private DataManager _dataManager;

        public NewsContainer(DataManager dataManager) : base(false)
        {
            _dataManager = dataManager;
            Title = "News";
            // Back button and navigation bar visibility come from the shared options, so the same
            // page can appear with or without the navigation chrome.
            NavigationPage.SetHasBackButton(this, _dataManager.Options.ShowNavbarButtons);
            NavigationPage.SetHasNavigationBar(this, _dataManager.Options.ShowNavBarMenu);

            string bgcolor = "";

            // Picks the hex color for the outer grid from the brand name. Names that match no
            // case, including an empty one, fall to the default branch, so bgcolor always holds a
            // value when Color.FromHex runs. Two brands share the same value.
            switch (MainMenu.BrandName)
            {
                case "HIT":
                    bgcolor = "E20613";
                    break;
                case "BRADETEC":
                    bgcolor = "00A3B4";
                    break;
                case "ELSANEX":
                    bgcolor = "E20613";
                    break;
                case "Center Prileto":
                    bgcolor = "9B9E20";
                    break;
                default:
                    bgcolor = "A51C71";
                    break;
            }

            var grid = new Grid
            {
                RowSpacing = 0,
                Padding = 0,
                BackgroundColor = Color.FromHex(bgcolor)
            };

            grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
            grid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(1, GridUnitType.Star) });

            // Unlike the outer grid, this grid's background comes from the options rather than
            // from the brand switch.
            var unitsGrid = new Grid
            {
                RowSpacing = 10, // Separate the grid rows vertically.

                Padding = new Thickness(10, 20, 10, 10),
                Margin = new Thickness(0, 0, 0, 0),
                BackgroundColor = dataManager.Options.AddNewsBackground
            };
            // Three columns: fixed 10-unit gutters on either side, with the tiles in the
            // star-sized middle column.
            unitsGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(10, GridUnitType.Absolute) });
            unitsGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
            unitsGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(10, GridUnitType.Absolute) });

            // Two equal star rows split the remaining height. For a 630-unit tall grid, removing
            // 30 of vertical padding and 10 of row spacing leaves 590, so each tile row gets 295.
            unitsGrid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(.5, GridUnitType.Star) });
            unitsGrid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(.5, GridUnitType.Star) });


            grid.Children.Add(unitsGrid, 0, 0);

            var internalGrid = new Grid
            {
                RowSpacing = 0,
                Padding = 0,

                BackgroundColor = Color.White,
                VerticalOptions = LayoutOptions.CenterAndExpand,
                HorizontalOptions = LayoutOptions.CenterAndExpand
            };

            internalGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Auto) });
            internalGrid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(1, GridUnitType.Auto) });

            // Filler for the top cell. It shares the cell with internalGrid, which sizes only to
            // its image and is centered, so taps on the empty part of the cell still reach a
            // recognizer.
            var topMargin = new BoxView
            {
                Color = Color.White,
                Margin = new Thickness(0, 5)
            };
            var topMarginTap = new TapGestureRecognizer();
            topMargin.GestureRecognizers.Add(topMarginTap);
            // One recognizer is shared by the filler and the image, so a tap on either one opens
            // the internal news page.
            topMarginTap.Tapped += InternalNews;

            string internalImageSourceLink = "";
            string externalImageSourceLink = "";
            // Chooses embedded resource names for the two tile images by brand. FromResource looks
            // them up by full name, so each string must match a resource compiled into the
            // assembly. Two brands share the same pair.
            switch (MainMenu.BrandName)
            {
                case "HIT":
                    internalImageSourceLink = "GarteNo.Images.HIT.News_Large.png";
                    externalImageSourceLink = "GarteNo.Images.External_News_Large.png";
                    break;
                case "BRADETEC":
                    internalImageSourceLink = "GarteNo.Images.BRADETEC.News_Blue.png";
                    externalImageSourceLink = "GarteNo.Images.BRADETEC.External_News_Blue.png";
                    break;
                case "ELSANEX":
                    internalImageSourceLink = "GarteNo.Images.HIT.News_Large.png";
                    externalImageSourceLink = "GarteNo.Images.External_News_Large.png";
                    break;
                case "Center Prileto":
                    internalImageSourceLink = "GarteNo.Images.SeldeRix.News_Large.png";
                    externalImageSourceLink = "GarteNo.Images.SeldeRix.external_news.png";
                    break;
                default:
                    internalImageSourceLink = "GarteNo.Images.Star.news_Large.png";
                    externalImageSourceLink = "GarteNo.Images.Star.external_news.png";
                    break;
            }

            var newsImage = new Image
            {
                Source = ImageSource.FromResource(internalImageSourceLink),
                Aspect = Aspect.AspectFill,
                VerticalOptions = LayoutOptions.Center,
                HorizontalOptions = LayoutOptions.Center
            };
            newsImage.GestureRecognizers.Add(topMarginTap);

            var bottomGrid = new Grid
            {
                RowSpacing = 0,
                Padding = 0,

                BackgroundColor = Color.White,
                VerticalOptions = LayoutOptions.CenterAndExpand,
                HorizontalOptions = LayoutOptions.CenterAndExpand
            };

            bottomGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Auto) });
            bottomGrid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(1, GridUnitType.Auto) });

            var bottomMargin = new BoxView
            {
                Color = Color.White,
                Margin = new Thickness(0, 5)
            };
            var bottomMarginTap = new TapGestureRecognizer();
            bottomMargin.GestureRecognizers.Add(bottomMarginTap);
            // Each tap starts a new sign-on request, sent from inside a call already marshalled to
            // the main thread.
            bottomMarginTap.Tapped += (sender, e) => Device.BeginInvokeOnMainThread(() =>
            {
                // Requests a sign-on value built from the stored username, password and the Sky
                // answer and indexes. The callback receives the raw result, which GetObject turns
                // into a StringResult whose Value is read.
                dataManager.DataAccess.GetObjectAsync<StringResult>(dataManager.IsRegistered.Api.GetSSO(dataManager.Username, dataManager.Password, dataManager.Sky.Answer, dataManager.Sky.Indexes), (result) =>
              {
                  var s_SsoGuid = dataManager.DataAccess.GetObject<StringResult>(result).Value;

                // The thread that runs the callback is not controlled here, so the page push is
                // marshalled back to the UI thread, where navigation has to happen.
                Device.BeginInvokeOnMainThread(() =>
                  {
                    // Pushes a page whose WebView loads the external feed, with the sign-on value
                    // placed in the query string.
                    Navigation.PushAsync(new ContentPage
                    {
                        Title = "External News",
                        Content = new WebView
                        {
                            Source = new Uri($"https://portal.example/ExternalFeed.aspx?SSO={s_SsoGuid}")
                        }
                    });
                });
              });          
            });

            var bottomImage = new Image
            {
                Source = ImageSource.FromResource(externalImageSourceLink),
                Aspect = Aspect.AspectFill,
                VerticalOptions = LayoutOptions.FillAndExpand,
                HorizontalOptions = LayoutOptions.FillAndExpand
            };
            bottomImage.GestureRecognizers.Add(bottomMarginTap);

            // The filler and the tile grid are added to the same cell in this order, so the tile
            // grid is drawn above the filler.
            unitsGrid.Children.Add(topMargin, 1, 0);
            unitsGrid.Children.Add(internalGrid, 1, 0);
            internalGrid.Children.Add(newsImage, 0, 0);

            unitsGrid.Children.Add(bottomMargin, 1, 1);
            unitsGrid.Children.Add(bottomGrid, 1, 1);
            bottomGrid.Children.Add(bottomImage, 0, 0);

            Content = grid;
        }
        /// <summary>
        /// Handler for the top tile. It pushes a NewsPage built from the shared DataManager and the
        /// argument 0, and does so on the UI thread.
        /// </summary>
        private void InternalNews(object sender, EventArgs e)
        {
            Device.BeginInvokeOnMainThread(() =>
            {
                Navigation.PushAsync(new NewsPage(_dataManager, 0));
            });
        }
    }
}
