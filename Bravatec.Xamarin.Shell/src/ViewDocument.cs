/*
 * Displays one stored document. The page first asks the data service for a storage URL built from
 * the document's id and file name, then picks how to show it by file extension. While it waits, a
 * spinner fills the content row. Jpg, jpeg and png files replace the spinner with a full-width web
 * view of the image that has a long-press save option. Any other type is handed to Device.OpenUri,
 * and the page closes itself one second later. Return is the single exit path, and the _returned
 * flag it sets also stops a URL reply that arrives after leaving from rendering anything.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Net.NetworkInformation;

using Xamarin.Forms;
using Xamarin.Forms.Maps;
using FFImageLoading.Forms;

using Bravatec.Xamarin.Forms;
using Bravatec.Xamarin.Forms.Menu;

using ImageCircle.Forms.Plugin.Abstractions;
using Plugin.Media;

namespace Bravatec.Xamarin.Shell
{
    public class ViewDocument : ContentPage
    {
        DataManager DataManager;

        IDevice _IDevice;
        /// <summary>
        /// Resolved from DependencyService on first use and then cached; only the image long-press
        /// path calls it.
        /// </summary>
        public IDevice IDevice => _IDevice ?? (_IDevice = DependencyService.Get<IDevice>());

        private Bravatec.Xamarin.Forms.Documents _document;
        /// <summary>
        /// Set from the service reply before rendering, and read by both render branches and the
        /// save option.
        /// </summary>
        private string _azureUrl;
        private string s_PublicBackNavImageUrl = null;
        /// <summary>
        /// Set once by Return; it guards against a second pop and against rendering after the page
        /// has been left.
        /// </summary>
        private bool _returned;

        Grid mainGrid, backNavigationGrid;
        ActivityIndicator indicator;

        public ViewDocument(DataManager dataManager, Bravatec.Xamarin.Forms.Documents document)
        {
            this.DataManager = dataManager;
            _document = document;
            this.BackgroundColor = dataManager.Options.PageBackground;

            Title = document.FileName;

            NavigationPage.SetHasBackButton(this, this.DataManager.Options.ShowNavbarButtons);
            NavigationPage.SetHasNavigationBar(this, this.DataManager.Options.ShowNavBarMenu);

            // On Android the header row gets zero height, which leaves the content row all the
            // space; other platforms get a 55-unit header row.
            if (Device.RuntimePlatform == "Android")
            {
                this.mainGrid = new Grid()
                {
                    ColumnDefinitions =
                    {
                        new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star)}
                    },
                    RowDefinitions =
                    {
                        new RowDefinition{Height = new GridLength(0, GridUnitType.Absolute) },
                        new RowDefinition{Height = new GridLength(1, GridUnitType.Star) },
                    },
                    RowSpacing = 0,
                    ColumnSpacing = 0
                };
            }
            else
            {
                this.mainGrid = new Grid()
                {
                    ColumnDefinitions =
                    {
                        new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star)}
                    },
                    RowDefinitions =
                    {
                        new RowDefinition{Height = new GridLength(55, GridUnitType.Absolute) },
                        new RowDefinition{Height = new GridLength(1, GridUnitType.Star) },
                    },
                    RowSpacing = 0,
                    ColumnSpacing = 0
                };
            }

            BoxView tapBoxViewBackNavigation = new BoxView
            {
                BackgroundColor = Color.Transparent,
                HeightRequest = 40,
                WidthRequest = 40,
                HorizontalOptions = LayoutOptions.Start
            };

            this.backNavigationGrid = new Grid { BackgroundColor = dataManager.Options.NavBarBackground };
            TapGestureRecognizer backNavTap = new TapGestureRecognizer();
            BoxView backNavigationTapBox = new BoxView()
            {
                BackgroundColor = Color.Transparent,
                HeightRequest = 50,
                WidthRequest = 70,
                HorizontalOptions = LayoutOptions.Start,
                AutomationId = "Back Nav"
            };

            backNavigationGrid.Children.Add(backNavigationTapBox, 0, 0);
            backNavigationTapBox.GestureRecognizers.Add(backNavTap);

            // The option is used by its name as it stands; it only chooses which of two embedded
            // arrow resources is loaded.
            if (dataManager.Options.PubicNavColour_IsBlack)
            {
                s_PublicBackNavImageUrl = "Bravatec.Xamarin.Shell.Images.navigation_arrow_black.png";
            }
            else
            {
                s_PublicBackNavImageUrl = "Bravatec.Xamarin.Shell.Images.navigation_arrow.png";
            }

            Image backImage = new Image()
            {
                Source = ImageSource.FromResource(s_PublicBackNavImageUrl),
                HorizontalOptions = LayoutOptions.Start,
                VerticalOptions = LayoutOptions.End,
                AutomationId = "Back Nav",
                Margin = new Thickness(0, 0, 0, 10),
            };

            backNavigationGrid.Children.Add(backImage, 0, 0);

            backImage.GestureRecognizers.Add(backNavTap);

            // This tap handler calls Logout with false. backNavTap stays attached only to a tap box
            // inside backNavigationGrid; it is taken off backImage below. backNavigationGrid is
            // never added to the page.
            backNavTap.Tapped += (sender, e) =>
            {
                Bravatec.Xamarin.Shell.Menu.BaseMenuData.Logout(this.DataManager.Options, false);
            };

            // The tap goes through Return instead of popping directly, so repeated taps pop the
            // page only once.
            var backNavReturnTap = new TapGestureRecognizer()
            {
                Command = new Command(() =>
                {
                    this.Return();
                })
            };

            // backImage drops the logout tap and carries only this one that returns.
            backImage.GestureRecognizers.Remove(backNavTap);
            backImage.GestureRecognizers.Add(backNavReturnTap);
            // The transparent 40x40 box gets the same return tap and is added after the image, so
            // it lies over the arrow in the header cell.
            tapBoxViewBackNavigation.GestureRecognizers.Add(backNavReturnTap);

            mainGrid.Children.Add(new BoxView { BackgroundColor = this.DataManager.Options.NavBarBackground }, 0, 0);
            mainGrid.Children.Add(backImage, 0, 0);
            mainGrid.Children.Add(tapBoxViewBackNavigation, 0, 0);

            this.indicator = new ActivityIndicator()
            {
                HeightRequest = 36,
                WidthRequest = 36,
                IsRunning = true,
                IsEnabled = true,
                IsVisible = true,
                Color = Color.Black,
                VerticalOptions = LayoutOptions.Center,
                HorizontalOptions = LayoutOptions.Center,
            };

            // The spinner holds the content row until RenderPart2 removes it for images; in the
            // other branch it stays until the page is popped.
            mainGrid.Children.Add(indicator, 0, 1);
            this.Content = mainGrid;

            this.GetUrl();
        }

        void GetUrl()
        {
            // Asks for the storage URL of the file in the "documents" container. The name is the
            // id and file name joined by an underscore, so id 42 with "plan.pdf" requests
            // "42_plan.pdf". GetUrlComplete receives the reply.
            this.DataManager.DataAccess.GetData("GetAzureStorageUrl", new List<Param>
            {
                new Param("Session",   this.DataManager.SessionId),
                new Param("ContainerName",   "documents"),
                new Param("FileName",   _document.DocumentId + "_" + _document.FileName)
            }, GetUrlComplete);
        }

        void GetUrlComplete(IAsyncResult result)
        {
            // An exception from reading the reply is caught and dropped, so the page stays on the
            // spinner until the user goes back.
            try
            {
                var val = this.DataManager.DataAccess.GetObject<StringResult>(result);

                // A null or blank URL, or a page already left, ends here with the spinner still
                // showing.
                if (val == null || string.IsNullOrWhiteSpace(val.Value) || _returned)
                    return;

                this._azureUrl = val.Value;

                Device.BeginInvokeOnMainThread(Render);
            }
            catch { }
        }

        string GetFileType()
        {
            if (!string.IsNullOrWhiteSpace(_document.FileName) && _document.FileName.Contains("."))
            {
                // The extension is the text after the last dot: "scan.final.JPG" gives "JPG",
                // lowercased later to "jpg". A name ending in a dot gives "" and falls to the
                // default branch.
                return _document.FileName.Split('.').LastOrDefault();
            }
            // Blank names and names without a dot give an empty type and are opened externally.
            return "";
        }

        void Render()
        {
            // Render only posts RenderPart2 to the main thread, where the extension decides how
            // the document is shown.
            Device.BeginInvokeOnMainThread(RenderPart2);
        }

        void Return()
        {
            if (_returned)
                return;

            _returned = true;
            Device.BeginInvokeOnMainThread(() => { this.Navigation.PopModalAsync(); });
        }

        void RenderPart2()
        {
            // Matching goes through ToLower, so "PNG" and "png" both take the image branch.
            switch (GetFileType().ToLower())
            {
                case "jpg":
                case "png":
                case "jpeg":
                    {
                        this.mainGrid.Children.Remove(indicator);

                        // The image is shown through an HTML page whose img tag takes the full
                        // width, with _azureUrl inserted directly as its src.
                        MyWebViewFullScreen web = new MyWebViewFullScreen
                        {
                            Source = new HtmlWebViewSource()
                            {
                                Html = "<html><head><style type=\"text/css\"> html,body { margin:0; padding:0; background: #FFFFFF; color: #242424; font-size:13px; font-family: Verdana, Geneva, sans-serif; } </style></head><body><div style=\"width:100%;text-align:center;\"><img style=\"width:100%;\" src=\"" + _azureUrl + "\" /></div></body></html>"
                            }
                        };

                        web.LongPress += (sender, e) =>
                        {
                            Device.BeginInvokeOnMainThread(async () =>
                            {
                                // The action sheet offers one choice; any other result, including
                                // Cancel, does nothing.
                                string selection = await this.DisplayActionSheet("Options", "Cancel", null, "Save to gallery");
                                if (selection == "Save to gallery")
                                {
                                    try
                                    {
                                        // A new ImageSource is built from the same URL for saving;
                                        // an exception thrown by this call shows a notice instead.
                                        IDevice.SaveImageSourceToDevice(ImageSource.FromUri(new Uri(this._azureUrl)));
                                    }
                                    catch
                                    {
                                        await this.DisplayAlert("Notice", "Unable to save image to gallery.", "Close");
                                    }
                                }
                            });
                        };

                        this.mainGrid.Children.Add(web, 0, 1);
                    }
                    break;
                default:
                    {
                        // Other types are opened through Device.OpenUri rather than shown in this
                        // page.
                        Device.OpenUri(new Uri(_azureUrl));
                        // Returning false makes the timer fire once, so the page pops itself after
                        // one second; if the user already went back, _returned makes this call do
                        // nothing.
                        Device.StartTimer(TimeSpan.FromMilliseconds(1000), () =>
                        {
                            this.Return();
                            return false;
                        });
                    }
                    break;
            }
        }
    }
}
