/*
 * Builds one Xamarin.Forms page whose layout depends on the landing page type: a scrolling list of
 * image and text rows, a text-and-image screen or contact screen, a map-based site finder, or an
 * embedded web view. The constructor fixes the header text, the contact-page flag and the
 * back-arrow resource, then calls BuildPage once to set Content. OnAppearing requests a session
 * through the DataManager's data access while no session id is held, and GetSession stores the
 * returned id. On the site finder, SearchSites turns typed text or the device location into
 * coordinates and GetSites fetches nearby sites, pins them and recentres the map. These callbacks
 * share the loading overlay controls, the current site list and the b_CurrentLocationSearched
 * flag.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Xamarin.Forms;
using Xamarin.Forms.Maps;
using System.Text.RegularExpressions;
using System.Globalization;
using Bravatec.Xamarin.Forms;
using Position = Xamarin.Forms.Maps.Position;

namespace Bravatec.Xamarin.Shell
{
    /// <summary>
    /// A ContentPage whose Content is built once, in the constructor, from pageData.PageType. Each
    /// builder hides or shows the default navigation bar itself, and most of them draw their own
    /// header row with a back control that pops the navigation stack.
    /// </summary>
    public class LandingDataPage : ContentPage
    {

        // Data
        private readonly LandingPageData pageData;
        /// <summary>
        /// Shared app settings that supply the colours, text sizes, header images, contact details
        /// and web view fallback used by every builder.
        /// </summary>
        private readonly Options options;
        /// <summary>
        /// Header text shown by the custom headers. It is also compared with the last landing
        /// page's ClassId to detect the contact page, and checked for "features" in BuildListPage.
        /// </summary>
        private String s_Header;
        /// <summary>
        /// Set only in the constructor. BuildTextImagePage uses it to choose between the
        /// text-and-image layout and the contact layout with its different row split.
        /// </summary>
        private Boolean b_ContactPage;

        /// <summary>
        /// Built per page with only the options and a fresh DataAccess. OnAppearing authenticates
        /// whenever its SessionId is blank, and the site searches pass that SessionId with each
        /// request.
        /// </summary>
        private DataManager dm;

        /// <summary>
        /// Embedded resource name of the back arrow, chosen in the constructor from the nav colour
        /// option and reused by every custom header.
        /// </summary>
        private string s_PublicBackNavImageUrl;
        /// <summary>
        /// Assigned only by BuildSiteFinderPage. SearchSites reads its text, so searches make sense
        /// only on a site finder page.
        /// </summary>
        private Entry e_Postcode;

        /// <summary>
        /// The map and loading overlay fields are created only in BuildSiteFinderPage and are then
        /// shown, hidden and updated by SearchSites and GetSites.
        /// </summary>
        private Map m_Map;
        private BoxView bv_Loading; private ActivityIndicator ai_Loading; private Frame f_MapLoadingBox;
        /// <summary>
        /// Replaced by every GetSites result. Pin taps look the tapped site up in this list at tap
        /// time, not in the list that was current when the pin was made.
        /// </summary>
        private List<Multi> l_CurrentSites = new List<Multi>();
        /// <summary>
        /// Starts true so the current-location button does nothing until the startup timer in
        /// BuildSiteFinderPage clears it 750 ms after the page is built. It is set to true while a
        /// current-location search runs and set back to false when any search finishes or fails.
        /// </summary>
        private Boolean b_CurrentLocationSearched = true;
        /// <summary>
        /// Counts one-second location polls in SearchSites. It is reset to 0 each time a
        /// current-location search starts.
        /// </summary>
        private int i_CurrentLocationRetry = 0;
        /// <summary>
        /// Centre of the last site search. GetSites stores it so the map can be recentred on it
        /// once the results arrive.
        /// </summary>
        private Double d_Lat = 0; private Double d_Long = 0;

        /// <summary>
        /// s_string becomes the header text. Its default "Features" contains "features", so a list
        /// page built with the default shows the custom header.
        /// </summary>
        public LandingDataPage(LandingPageData pageData, Options options, String s_string = "Features")
        {

            this.pageData = pageData;
            this.options = options;
            // Only the options and a new DataAccess are supplied. Authentication happens later, in
            // OnAppearing, not here.
            this.dm = new DataManager(null, options, null, null, new DataAccess());
            s_Header = s_string;
            
            // If we're on the last page we know it's the contact page
            if (s_Header == options.LandingDataPages.Last().ClassId)
            {
                // A page counts as the contact page when its header equals the ClassId of the
                // final entry in options.LandingDataPages. That list must hold at least one entry,
                // because Last throws on an empty sequence.
                b_ContactPage = true;
            }

            // The option picks the black arrow image for light nav bars and the default arrow
            // otherwise. The choice affects only the back image, not the header text colour.
            if (options.PubicNavColour_IsBlack)
            {
                s_PublicBackNavImageUrl = "Bravatec.Xamarin.Shell.Images.navigation_arrow_black.png";
            }
            else
            {
                s_PublicBackNavImageUrl = "Bravatec.Xamarin.Shell.Images.navigation_arrow.png";
            }

            // Init Page
            Content = BuildPage(pageData.PageType);

        } // End of constructor



        #region Build UI

        /// <summary>
        /// Sets the page title and background, then returns the view for the given type. Several
        /// types share a builder, and any type not listed gets an empty Grid, so the page shows
        /// only its background.
        /// </summary>
        public View BuildPage(LandingPageType pageType)
        {

            // Page title
            Title = pageData.Title;

            // Background color
            BackgroundColor = options.PageBackground;

            // The constructor passes pageData.PageType here. Calling the method again with another
            // type would rebuild the view, but it would not assign Content.
            switch (pageType)
            {
                // List and GridViewImages both produce the same single-column list of image and
                // text rows.
                case LandingPageType.List:
                case LandingPageType.GridViewImages:
                    return BuildListPage();
                // All of these types go to the text-and-image builder. That builder switches to
                // the contact layout when b_ContactPage is set, whatever the type is.
                case LandingPageType.TextImage:
                case LandingPageType.Text:
                case LandingPageType.Info:
                case LandingPageType.RichText:
                case LandingPageType.Page:
                case LandingPageType.TextListItemsBottomButton:
                    return BuildTextImagePage();
                // The site finder builder also creates the map, search entry and overlay fields
                // that SearchSites and GetSites depend on.
                case LandingPageType.SiteFinder:
                    return BuildSiteFinderPage();
                case LandingPageType.WebView:
                    return BuildWebViewer();
                // Unrecognised types fall through to an empty layout instead of throwing.
                default:
                    return new Grid();
            }
        } // End of BuildPage


        /// <summary>
        /// Runs each time the page appears. A session request goes out only while dm.SessionId is
        /// blank, so later appearances after a successful GetSession make no request.
        /// </summary>
        protected override void OnAppearing()
        {
            // The base call comes first so the framework's own appearing work runs before the
            // request is started.
            base.OnAppearing();

            // Blank means null, empty or whitespace. A failed or empty authentication leaves the
            // id blank, so the next appearance tries again.
            if (string.IsNullOrWhiteSpace(dm.SessionId))
            {

                //API Authentication
                string s_DeviceIdentifier = "";
                // The stored device token is optional. Any exception, such as a missing settings
                // service, is swallowed and the identifier stays empty.
                try { s_DeviceIdentifier = DependencyService.Get<ISettingsManager>().Load("UserToken"); } catch { }

                // The call is asynchronous. GetSession receives the result later and is the only
                // place that sets the session id.
                dm.DataAccess.GetData("Authenticate", new List<Param> {
                                                             new Param("Username", "guestuser"),
                                                             new Param("Password", "<guest-password>"),
                                                             new Param("DeviceIdentifier", s_DeviceIdentifier),
                                                             new Param("DeviceType", Device.OS.ToString()),
                                                             new Param("ApplicationId", dm.Options.ApplicationId),
                                                             new Param("Version", dm.Options.VersionLabelText)
                }, GetSession);

            }
        } // At End Of OnAppearing


        /// <summary>
        /// Completion callback for the authentication request. It reads a StringResult from the
        /// async result and stores its value as the session id.
        /// </summary>
        private void GetSession(IAsyncResult result)
        {
            // Any failure while reading the result is handed to the DataManager's fault handler
            // instead of escaping the callback.
            try
            {
                // GetObject converts the async result into the typed reply. If it returns null,
                // the next line throws and the catch below handles it.
                StringResult sessionObject = dm.DataAccess.GetObject<StringResult>(result);
                // A blank session value leaves dm.SessionId unchanged, so a later OnAppearing will
                // authenticate again.
                if (string.IsNullOrWhiteSpace(sessionObject.Value))
                {
                    return;
                }

                // Update session
                dm.SessionId = sessionObject.Value;

            }
            catch (Exception ex)
            {
                // Central handling keeps exceptions from being thrown on the callback thread. The
                // session stays unset.
                dm.GenericFaultHandling(ex);
            }

        } // End of GetSession


        // This is the block within which all List data is displayed
        private Grid BuildListPage()
        {
            // Column with header design
            var logoColumn = new Grid
            {
                RowSpacing = 0
            };

            // Variable declarations
            int i_Row = 0;
            // Holds all list rows in order. Each row is followed by its own divider, so the stack
            // alternates row, divider, row, divider.
            StackLayout listItemStackLayout = new StackLayout { Spacing = 0, Margin = 10 };

            // The match ignores case and only needs "features" somewhere in the header, so "Key
            // Features" also gets the custom header and the hidden nav bar.
            if (s_Header.ToLower().Contains("features"))
            {
                // Hide the default navigation bar since this page has a custom navigation bar
                NavigationPage.SetHasNavigationBar(this, false);

                // With the header shown, the list goes in row 1 below the 50-unit header. Without
                // it, i_Row stays 0 and the list fills the grid by itself.
                i_Row++;  // Only increment row when header is displayed

                // Row definitions for grid layout that represents the header
                logoColumn.RowDefinitions.Add(new RowDefinition { Height = new GridLength(50, GridUnitType.Absolute) });
                // The star row takes all the height left after the 50-unit header and holds the
                // scroll view.
                logoColumn.RowDefinitions.Add(new RowDefinition { Height = new GridLength(1, GridUnitType.Star) });

                // On iOS with the status bar option, the extra 15 units of top margin keep the
                // text below the status bar. Every other case uses 5 on all sides.
                var header_Label = new Label
                {
                    Text = s_Header,
                    FontAttributes = FontAttributes.Bold,
                    TextColor = options.PublicNavBarTextColour,
                    HorizontalOptions = LayoutOptions.Center,
                    VerticalOptions = LayoutOptions.Center,
                    Margin = (Device.OS == TargetPlatform.iOS && options.iOSStatusBar) ? new Thickness(5, 15, 5, 0) : new Thickness(5)
                };

                // Android headers get an explicit 18-point size, while other platforms keep the
                // label's default size.
                if (Device.OS == TargetPlatform.Android)
                {
                    header_Label.FontSize = 18;
                }

                // Bar background, title, tap target and arrow all go in cell 0,0. Later children
                // draw on top, so this box is added first.
                logoColumn.Children.Add(new BoxView
                {
                    BackgroundColor = options.NavBarBackground
                }, 0, 0);

                // The title is added after the background so it draws on top of it.
                logoColumn.Children.Add(header_Label, 0, 0);

                //Home Button should go here
                Image img_Back = new Image
                {
                    Source = ImageSource.FromResource(s_PublicBackNavImageUrl),
                    HorizontalOptions = LayoutOptions.Start,
                    VerticalOptions = LayoutOptions.Center,
                    AutomationId = "Back Nav",
                    Margin = (Device.OS == TargetPlatform.iOS && options.iOSStatusBar) ? new Thickness(5, 15, 5, 0) : new Thickness(5)
                };
                // Close button that extends beyond image bounds
                BoxView bv_Close = new BoxView
                {
                    BackgroundColor = Color.Transparent,
                    HeightRequest = 50,
                    WidthRequest = 70,
                    HorizontalOptions = LayoutOptions.Start,
                    AutomationId = "Back Nav"
                };
                // Layout on the grid
                logoColumn.Children.Add(bv_Close, 0, 0);
                // One recognizer is shared by the transparent 70 by 50 box and the arrow image, so
                // a tap on either one pops this page.
                var gesture_Close = new TapGestureRecognizer();
                // The Task from PopAsync is not awaited. The tap returns straight away while
                // navigation continues.
                gesture_Close.Tapped += (sender, e) => Navigation.PopAsync();
                bv_Close.GestureRecognizers.Add(gesture_Close);
                // The image is added after the box, so it sits on top of it and needs its own copy
                // of the gesture to stay tappable.
                img_Back.GestureRecognizers.Add(gesture_Close);
                logoColumn.Children.Add(img_Back, 0, 0);

            }
            else
            {
                // Show the default navigation bar for this page
                NavigationPage.SetHasNavigationBar(this, true);

            } // End of if statement

            // Index for alternating
            int i_Index = 0;
            // Populate the view with content
            foreach (KeyValuePair<String, ImageSource> kvp in pageData.ListItems)
            {
                // Grids to house each list item
                var itemGrid = new Grid
                {
                    RowSpacing = 0,
                    Margin = new Thickness(0, 7.5),
                    VerticalOptions = LayoutOptions.Center,
                    RowDefinitions = {
                        new RowDefinition { Height = new GridLength(45, GridUnitType.Absolute) },
                        new RowDefinition { Height = new GridLength(1, GridUnitType.Absolute) }
                    },
                    ColumnDefinitions =
                    {
                           new ColumnDefinition {Width = new GridLength(45, GridUnitType.Absolute)},
                           new ColumnDefinition {Width = new GridLength(20, GridUnitType.Absolute)}
                    }
                };

                // Content to be displayed in each cell of the grid in the column
                var listItemImage = new Image
                {
                    Margin = new Thickness(0, 5),
                    Source = kvp.Value,
                    Aspect = Aspect.AspectFit,
                    VerticalOptions = LayoutOptions.Center
                };

                // Bottom border only for each item except the last
                var bottomLine = new BoxView
                {
                    BackgroundColor = Color.Gray,
                    HeightRequest = (pageData.ListItems.Count - 1) == i_Index ? 0 : 1
                };

                // Each key is shown as the row text and its ImageSource as the icon. Key order
                // follows the enumeration order of ListItems.
                var listItemTextFull = new Label
                {
                    Text = kvp.Key,
                    TextColor = options.DarkText,
                    FontSize = options.SmallTextSize,
                    HorizontalOptions = LayoutOptions.Start,
                    VerticalOptions = LayoutOptions.Center
                };

                // Layout content against each cell in the grid
                itemGrid.Children.Add(listItemImage, 0, 0);
                // The text goes in column 2, past the 45-unit image column and the 20-unit column
                // 1, which stays empty as a gap.
                itemGrid.Children.Add(listItemTextFull, 2, 0);

                // Combine to make one list item
                listItemStackLayout.Children.Add(itemGrid);
                // The divider's height was set from i_Index, e.g. with 3 items the rows at indexes
                // 0 and 1 get a 1-unit line and index 2 gets 0.
                listItemStackLayout.Children.Add(bottomLine);

                // This counter has to advance once per item for the last-item check on the divider
                // to match.
                i_Index++;
            } // End of for each loop

            // Scrollview that contains the content
            var scrollView = new ScrollView { Content = listItemStackLayout };

            // Layout items on the column
            logoColumn.Children.Add(scrollView, 0, i_Row);

            // Return the content
            return logoColumn;

        } // End of BuildListPage


        /// <summary>
        /// Builds a 50-unit custom header over a WebView that fills the rest of the page. The back
        /// controls pop the navigation stack, just as in the list header.
        /// </summary>
        public Grid BuildWebViewer()
        {
            // The WebView title replaces the Title that BuildPage set from pageData.Title.
            Title = pageData.WebViewTitle;

            // Hide the default navigation bar since this page has a custom navigation bar
            NavigationPage.SetHasNavigationBar(this, false);


            // Build header
            var webViewCol = new Grid
            {
                RowSpacing = 0,
                RowDefinitions =
                        {
                            new RowDefinition { Height = new GridLength(50, GridUnitType.Absolute) },
                            new RowDefinition { Height = new GridLength(1, GridUnitType.Star) }
                        }
            };

            // Header label
            var header_Label = new Label
            {
                Text = pageData.WebViewTitle,
                FontAttributes = FontAttributes.Bold,
                TextColor = options.PublicNavBarTextColour,
                HorizontalOptions = LayoutOptions.Center,
                VerticalOptions = LayoutOptions.Center,
                Margin = (Device.OS == TargetPlatform.iOS && options.iOSStatusBar) ? new Thickness(5, 15, 5, 0) : new Thickness(5)
            };

            // The same Android font size rule as the other headers.
            if (Device.OS == TargetPlatform.Android)
            {
                header_Label.FontSize = 18;
            }

            // Layout on the grid
            webViewCol.Children.Add(new BoxView
            {
                BackgroundColor = options.NavBarBackground
            }, 0, 0);

            // Added after the background BoxView so the title draws over the bar colour.
            webViewCol.Children.Add(header_Label, 0, 0);

            //Home Button should go here
            Image backNav = new Image
            {
                Source = ImageSource.FromResource(s_PublicBackNavImageUrl),
                HorizontalOptions = LayoutOptions.Start,
                VerticalOptions = LayoutOptions.Center,
                Margin = (Device.OS == TargetPlatform.iOS && options.iOSStatusBar) ? new Thickness(5, 15, 5, 0) : new Thickness(5)
            };


            // Close button that extends beyond image bounds
            BoxView bv_Close = new BoxView
            {
                BackgroundColor = Color.Transparent,
                HeightRequest = 50,
                WidthRequest = 70,
                HorizontalOptions = LayoutOptions.Start
            };

            // The transparent box enlarges the tap area. The arrow image added after it sits on
            // top and shares the same recognizer.
            webViewCol.Children.Add(bv_Close, 0, 0);
            var gesture_Close = new TapGestureRecognizer();
            // Not awaited, so the tap handler finishes before the pop completes.
            gesture_Close.Tapped += (sender, e) => Navigation.PopAsync();
            bv_Close.GestureRecognizers.Add(gesture_Close);
            backNav.GestureRecognizers.Add(gesture_Close);
            webViewCol.Children.Add(backNav, 0, 0);


            // Web view that display URL page
            string s_WebViewUrl = (pageData.WebViewUrl != null) ? pageData.WebViewUrl : options.LandingWebView;  // Allow look up of old landing web view url and new approach where url is set per landing page (new method wins)
            // Only a null per-page URL falls back to options.LandingWebView. An empty string is
            // non-null, so it is still used as the source.
            var webViewPage = new WebView
            {
                Source = s_WebViewUrl,
                Margin = new Thickness(0, 0, 0, 0)
            };

            // Row 1 is the star row, so the web content takes all the height below the header.
            webViewCol.Children.Add(webViewPage, 0, 1);

            // The caller assigns this grid as the page Content.
            return webViewCol;

        } // End of BuildWebViewer


        // This is the block within which all items for TextImage displayed is to be controlled
        public Grid BuildTextImagePage()
        {

            // Column with header design
            var textImageBlock = new Grid
            {
                RowSpacing = 0,
                ColumnDefinitions = {
                        new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) }
                    }
            };

            // Hide the default navigation bar since this page has a custom navigation bar
            NavigationPage.SetHasNavigationBar(this, false);

            // Header label
            var header_Label = new Label
            {
                Text = s_Header,
                FontAttributes = FontAttributes.Bold,
                TextColor = options.PublicNavBarTextColour,
                HorizontalOptions = LayoutOptions.Center,
                VerticalOptions = LayoutOptions.Center,
                Margin = (Device.OS == TargetPlatform.iOS && options.iOSStatusBar) ? new Thickness(5, 15, 5, 0) : new Thickness(5)
            };

            // Android headers get an explicit 18-point size.
            if (Device.OS == TargetPlatform.Android)
            {
                header_Label.FontSize = 18;
            }

            // Layout on the grid
            textImageBlock.Children.Add(new BoxView
            {
                BackgroundColor = options.NavBarBackground
            }, 0, 0);

            // Title over the nav bar background in the shared header cell.
            textImageBlock.Children.Add(header_Label, 0, 0);

            // Close button that extends beyond image bounds
            BoxView bv_Close = new BoxView
            {
                BackgroundColor = Color.Transparent,
                HeightRequest = 50,
                WidthRequest = 70,
                HorizontalOptions = LayoutOptions.Start
            };

            // The invisible tap target goes in before the arrow, so the arrow draws above it and
            // both receive the same back gesture.
            textImageBlock.Children.Add(bv_Close, 0, 0);

            //Home Button should go here
            Image backNav = new Image
            {
                Source = ImageSource.FromResource(s_PublicBackNavImageUrl),
                HorizontalOptions = LayoutOptions.Start,
                VerticalOptions = LayoutOptions.Center,
                Margin = (Device.OS == TargetPlatform.iOS && options.iOSStatusBar) ? new Thickness(5, 15, 5, 0) : new Thickness(5)
            };

            // Shared back gesture that pops the page. PopAsync is not awaited.
            var gesture_Close = new TapGestureRecognizer();
            gesture_Close.Tapped += (sender, e) => Navigation.PopAsync();
            bv_Close.GestureRecognizers.Add(gesture_Close);
            backNav.GestureRecognizers.Add(gesture_Close);

            // The header children are placed before any row definitions exist. Their row indexes
            // still resolve once the rows are added below.
            textImageBlock.Children.Add(backNav, 0, 0);


            // Create rows
            textImageBlock.RowDefinitions.Add(new RowDefinition { Height = new GridLength(50, GridUnitType.Absolute) });

            // if not the contact setup create a spacer
            if (b_ContactPage == false)
            {
                // Text-and-image layout: a 50-unit header and one star row for the scrolling
                // content. Contact layout: four star rows weighted 3, 2, 2, 2, e.g. with 900 units
                // left below the header, the image row gets 300 and each of the other three gets
                // 200.
                textImageBlock.RowDefinitions.Add(new RowDefinition { Height = new GridLength(1, GridUnitType.Star) });
            }
            else
            {
                // This gives spacing before the header image
                textImageBlock.RowDefinitions.Add(new RowDefinition { Height = new GridLength(3, GridUnitType.Star) });
                // This gives spacing before the list of items
                textImageBlock.RowDefinitions.Add(new RowDefinition { Height = new GridLength(2, GridUnitType.Star) });
                // This gives spacing before the contact team section
                textImageBlock.RowDefinitions.Add(new RowDefinition { Height = new GridLength(2, GridUnitType.Star) });
                // This gives spacing for a footer below everything
                textImageBlock.RowDefinitions.Add(new RowDefinition { Height = new GridLength(2, GridUnitType.Star) });
            }


            // The non-contact branch stacks the header image and the text in one scroll view in
            // row 1. The contact branch fills rows 1 to 4 with fixed sections.
            if (b_ContactPage == false)
            {
                // Holds header image and content in separate cells
                var stackLayout = new StackLayout { Spacing = 0 };


                // Header image
                Image headerImage = new Image
                {
                    Source = b_ContactPage ? ImageSource.FromResource("Bravatec.Xamarin.Shell.Images.BRAVATECContactHeader.png") : pageData.HeaderImage,
                    BackgroundColor = pageData.HeaderBackgroundColor,
                    Aspect = Aspect.AspectFill
                };

                // Resize header image if possible
                var currentDevice = DependencyService.Get<IDevice>();
                // The header image is sized only when an IDevice implementation is registered, and
                // otherwise keeps its natural size.
                if (currentDevice != null)
                {
                    // Half the reported screen height and the full width, e.g. a device reporting
                    // 800 by 400 gives an image 400 tall and 400 wide.
                    headerImage.HeightRequest = currentDevice.GetHeight() / 2;
                    headerImage.WidthRequest = currentDevice.GetWidth();
                }

                // The image comes first in the stack so the text frame sits under it.
                stackLayout.Children.Add(headerImage);


                // View that wraps the text
                View textBlock = new Label
                {
                    Text = pageData.TextContent,
                    TextColor = options.DarkText,
                    FontSize = options.SmallTextSize,
                    HorizontalTextAlignment = TextAlignment.Start
                };

                // Convert to web view so phone numbers and email addresses are made interactive (within Landing Page Data HTML property)
                if (pageData.ConvertLinks == true && string.IsNullOrWhiteSpace(pageData.LinkConverter) == false)
                {
                    // When both settings are present, the label is replaced by a WebView.
                    // Regex.Replace wraps each match in an anchor built from capture group 1, so
                    // the pattern must define that group, e.g. a match whose group 1 is X becomes
                    // <a href="X">X</a>.
                    textBlock = new WebView
                    {
                        Source = new HtmlWebViewSource
                        {
                            Html = Regex.Replace(pageData.TextContent, pageData.LinkConverter, "<a href=\"$1\">$1</a>")
                        }
                    };
                }


                // Frame with non-scroll content
                var textFrame = new Frame { Content = textBlock, Padding = new Thickness(8, 8, 8, 8), HasShadow = false };
                // The frame adds 8 units of padding around whichever text view was chosen above.
                stackLayout.Children.Add(textFrame);


                // Layout items on the grid
                var scrollView = new ScrollView { Content = stackLayout };

                // Layout items on the grid
                textImageBlock.Children.Add(scrollView, 0, 1);
            }
            else
            {
                // New content for the contact screen ////////////////////////////////
                Grid headGrid = new Grid
                {
                    Padding = 0,
                    RowSpacing = 0,
                    ColumnSpacing = 0
                };

                // Fills the whole head grid cell, and AspectFill crops the image to cover it.
                var headerImage = new Image
                {
                    Source = options.ContactPageHeaderImage,
                    Aspect = Aspect.AspectFill,
                    HorizontalOptions = LayoutOptions.FillAndExpand,
                    VerticalOptions = LayoutOptions.FillAndExpand
                };
                // Added first, so the logo below draws over it.
                headGrid.Children.Add(headerImage);

                // The logo overlays the header image at its top-left, 60 units tall and inset 10
                // from the left.
                headGrid.Children.Add(new Image
                {
                    Source = options.ContactPageHeaderImageLogo,
                    HeightRequest = 60,
                    HorizontalOptions = LayoutOptions.Start,
                    VerticalOptions = LayoutOptions.Start,
                    Margin = new Thickness(10, 0, 0, 0)
                });

                // Layout lower half of screen                
                textImageBlock.Children.Add(headGrid, 0, 1);

                // Make call
                var gestureCall = new TapGestureRecognizer();

                // Caption and value share one grey block: two equal rows, the caption pinned to
                // the bottom of row 0 and the number to the top of row 1, so the two sit together
                // in the middle.
                Grid callGrid = new Grid
                {
                    Padding = 0,
                    RowSpacing = 5,
                    ColumnSpacing = 0,
                    BackgroundColor = Color.FromHex("F2F2F2")
                };
                // Two equal star rows split the block height evenly.
                callGrid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(1, GridUnitType.Star) });
                callGrid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(1, GridUnitType.Star) });
                callGrid.Children.Add(new Label
                {
                    Text = "Call",
                    FontSize = 14,
                    TextColor = options.DarkText,
                    HorizontalOptions = LayoutOptions.Start,
                    VerticalOptions = LayoutOptions.End,
                    Margin = new Thickness(20, 0)
                });

                Label lbl_No = new Label
                {
                    Text = options.LandingPageSupportNumber,
                    FontSize = 22,
                    TextColor = options.LandingPageSupportNumberTextColor,
                    HorizontalOptions = LayoutOptions.Start,
                    VerticalOptions = LayoutOptions.Start,
                    Margin = new Thickness(20, 0)
                };
                // The number label is kept in a variable because the tap handler reads its Text
                // when it builds the tel link.
                callGrid.Children.Add(lbl_No, 0, 1);
                // A 1-unit divider aligned to the bottom of row 1 separates this block from the
                // next.
                callGrid.Children.Add(new BoxView { Color = Color.FromHex("E5E5E5"), HeightRequest = 1, HorizontalOptions = LayoutOptions.FillAndExpand, VerticalOptions = LayoutOptions.End }, 0, 1);

                // Row 2 is the first 2-weight contact row.
                textImageBlock.Children.Add(callGrid, 0, 2);
                // The recognizer is attached before its Tapped handler is added further down. Both
                // are in place before the page can be shown.
                callGrid.GestureRecognizers.Add(gestureCall);

                // Make Email
                Grid emailGrid = new Grid
                {
                    Padding = 0,
                    RowSpacing = 5,
                    ColumnSpacing = 0,
                    BackgroundColor = Color.FromHex("F2F2F2")
                };
                // Same two-row layout as the call block.
                emailGrid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(1, GridUnitType.Star) });
                emailGrid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(1, GridUnitType.Star) });
                emailGrid.Children.Add(new Label
                {
                    Text = "Email",
                    FontSize = 14,
                    TextColor = options.DarkText,
                    HorizontalOptions = LayoutOptions.Start,
                    VerticalOptions = LayoutOptions.End,
                    Margin = new Thickness(20, 0)
                });

                // Kept in a variable so the tap handler can read the email address.
                Label lbl_Email = new Label
                {
                    Text = options.LandingPageSupportEmail,
                    FontSize = 22,
                    TextColor = options.LandingPageSupportEmailTextColor,
                    HorizontalOptions = LayoutOptions.Start,
                    VerticalOptions = LayoutOptions.Start,
                    Margin = new Thickness(20, 0)
                };
                // The value goes in the lower row, under the caption.
                emailGrid.Children.Add(lbl_Email, 0, 1);
                // The same bottom divider as the call block.
                emailGrid.Children.Add(new BoxView { Color = Color.FromHex("E5E5E5"), HeightRequest = 1, HorizontalOptions = LayoutOptions.FillAndExpand, VerticalOptions = LayoutOptions.End }, 0, 1);

                // Row 3 is the second 2-weight row.
                textImageBlock.Children.Add(emailGrid, 0, 3);
                // This is the same recognizer as the call block, so tapping either block opens the
                // same Call or Email choice.
                emailGrid.GestureRecognizers.Add(gestureCall);


                // Make support
                var stackLayout = new StackLayout { Padding = 5, Spacing = 5, VerticalOptions = LayoutOptions.Center, HorizontalOptions = LayoutOptions.Center };

                // Shared tap handler for both contact blocks. It asks the user which action to
                // take and then opens a tel or mailto link.
                gestureCall.Tapped += async (sender, e) =>
                {
                    // DisplayActionSheet gives back the text of the chosen button, or null if the
                    // sheet is dismissed without a choice.
                    var action = await DisplayActionSheet("Contact", "Cancel", null, "Call", "Email");

                    switch (action)
                    {
                        // A dismissed sheet and Cancel both end the handler without opening
                        // anything.
                        case null:
                        case "Cancel":
                            return;
                        case "Call":
                            // Spaces are removed before the tel URI is built, e.g. "12 34 56"
                            // becomes "tel:123456".
                            Device.OpenUri(new Uri("tel:" + lbl_No.Text.Replace(" ", "").Trim()));
                            break;
                        case "Email":
                            // Spaces in the address are removed and a fixed subject is appended as
                            // a mailto query.
                            Device.OpenUri(new Uri("mailto:" + lbl_Email.Text.Replace(" ", "").Trim() + "?subject=App Support"));
                            break;
                    }
                };

                // The fixed grey lead-in line comes before the configurable message.
                var lbl_Support_Start = new Label { TextColor = Color.FromHex("666666"), Text = "Our support team are here to help:", FontSize = options.SmallTextSize, HorizontalOptions = LayoutOptions.Center };
                // The message text and its colour come from options.
                var lbl_Support_End = new Label { TextColor = options.LandingPageSupportTeamMessageTextColor, Text = options.LandingPageSupportTeamMessage, FontSize = options.SmallTextSize, HorizontalOptions = LayoutOptions.Center };

                stackLayout.Children.Add(lbl_Support_Start);
                stackLayout.Children.Add(lbl_Support_End);

                // Row 4 is the last 2-weight row, below both contact blocks.
                textImageBlock.Children.Add(stackLayout, 0, 4);

            }
            // Returned whichever branch ran. Only the rows and children differ between the two
            // layouts.
            return textImageBlock;
        }



        // This is the block within which all items for Site Finder displayed is to be controlled
        public Grid BuildSiteFinderPage()
        {


            // Column with header design
            var siteFinderPage = new Grid
            {
                RowSpacing = 0,
                RowDefinitions = {
                        new RowDefinition { Height = new GridLength((Device.RuntimePlatform == "iOS" && options.iOSStatusBar) ? 60 : 50, GridUnitType.Absolute) },
                        new RowDefinition { Height = new GridLength(70, GridUnitType.Absolute) },
                        new RowDefinition { Height = new GridLength(1, GridUnitType.Star) }
                    },
                ColumnDefinitions = {
                        new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) }
                    }
            };

            // Hide the default navigation bar since this page has a custom navigation bar
            NavigationPage.SetHasNavigationBar(this, false);

            // Header label
            var header_Label = new Label
            {
                Text = s_Header,
                FontAttributes = FontAttributes.Bold,
                TextColor = options.PublicNavBarTextColour,
                HorizontalOptions = LayoutOptions.Center,
                VerticalOptions = LayoutOptions.Center,
                Margin = (Device.RuntimePlatform == "iOS" && options.iOSStatusBar) ? new Thickness(5, 15, 5, 0) : new Thickness(5)
            };

            // Android headers get an explicit 18-point size.
            if (Device.OS == TargetPlatform.Android)
            {
                header_Label.FontSize = 18;
            }

            // Layout on the grid
            siteFinderPage.Children.Add(new BoxView
            {
                BackgroundColor = options.NavBarBackground
            }, 0, 0);

            // Title over the nav bar background in row 0.
            siteFinderPage.Children.Add(header_Label, 0, 0);

            // Close button that extends beyond image bounds
            BoxView bv_Close = new BoxView
            {
                BackgroundColor = Color.Transparent,
                HeightRequest = 50,
                WidthRequest = 70,
                HorizontalOptions = LayoutOptions.Start
            };

            // Transparent tap target that enlarges the back area. The arrow is added on top of it
            // below.
            siteFinderPage.Children.Add(bv_Close, 0, 0);


            //Home Button should go here
            Image backNav = new Image
            {
                Source = ImageSource.FromResource(s_PublicBackNavImageUrl),
                HorizontalOptions = LayoutOptions.Start,
                VerticalOptions = LayoutOptions.Center,
                Margin = (Device.OS == TargetPlatform.iOS && options.iOSStatusBar) ? new Thickness(5, 15, 5, 0) : new Thickness(5)
            };

            // One recognizer serves both the box and the arrow. Each tap pops the page without
            // awaiting.
            var gesture_Back = new TapGestureRecognizer();
            gesture_Back.Tapped += (sender, e) => Navigation.PopAsync();
            bv_Close.GestureRecognizers.Add(gesture_Back);
            backNav.GestureRecognizers.Add(gesture_Back);

            // The arrow is the last header child added, so it draws above the tap box.
            siteFinderPage.Children.Add(backNav, 0, 0);


            // Start of add

            m_Map = new Map
            {
                IsEnabled = false,
                IsShowingUser = true,
                VerticalOptions = LayoutOptions.FillAndExpand,
                HorizontalOptions = LayoutOptions.FillAndExpand
            };

            // The map starts at a fixed centre with a 200-mile radius until the first search
            // result moves it.
            m_Map.MoveToRegion(MapSpan.FromCenterAndRadius(new Position(54.6965, -2.5912), Distance.FromMiles(200.0)));

            // The map spans rows 1 and 2 (top 1, bottom 3), so the 70-unit search bar added later
            // in row 1 overlays the top of the map.
            siteFinderPage.Children.Add(m_Map, 0, 1, 1, 3);

            // Create grid for post code entry and geo locate button
            Grid g_PostCodeGrid = new Grid
            {
                Padding = 0,
                ColumnSpacing = 5,
                RowSpacing = 0,
                BackgroundColor = dm.Options.SiteFinderSearch,
                ColumnDefinitions = {
                        new ColumnDefinition { Width = new GridLength(50, GridUnitType.Absolute) },
                        new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) },
                        new ColumnDefinition { Width = new GridLength(100, GridUnitType.Absolute) }
                    }
            };
            // Post code entry
            e_Postcode = new Entry
            {
                BackgroundColor = Color.Transparent,
                FontSize = 12,
                TextColor = options.LightText,
                Placeholder = "Search Postcode/Town",
                PlaceholderColor = Color.White,
                Keyboard = Keyboard.Create(KeyboardFlags.None)
            };

            // Layout entry
            g_PostCodeGrid.Children.Add(e_Postcode, 1, 0);
            // Search button
            Image searchIcon = new Image
            {
                Source = ImageSource.FromResource("Bravatec.Xamarin.Shell.Images.Search.png"),
                HorizontalOptions = LayoutOptions.Center,
                VerticalOptions = LayoutOptions.Center,
                HeightRequest = 30,
                WidthRequest = 30
            };
            // Layout button
            g_PostCodeGrid.Children.Add(searchIcon);
            // Button search gesture
            searchIcon.GestureRecognizers.Add(new TapGestureRecognizer { Command = new Command(() =>
                    {
                        // Any nonblank text searches from the icon, even a single character. The
                        // icon was added without a cell position, so it sits in column 0.
                        if (!string.IsNullOrWhiteSpace(e_Postcode.Text)){
                            // SearchSites reads e_Postcode.Text directly, so it searches whatever
                            // the entry holds at the moment of the tap.
                            SearchSites();
                        }
                    })
            });

            e_Postcode.Completed += (sender, e) =>
            {
                // Pressing return needs at least two characters once spaces are stripped, e.g. " a
                // " gives "a" and is ignored, while "a b" gives "ab" and searches.
                if (!string.IsNullOrWhiteSpace(e_Postcode.Text) && e_Postcode.Text.Trim().Replace(" ", "").Length > 1)
                {
                    SearchSites();
                }
            };

            // Search current location
            e_Postcode.Focused += (sender, e) =>
            {
                // "Current Location" is the marker text that SearchSites checks. Clearing it on
                // focus lets the user type a place instead.
                if (e_Postcode.Text == "Current Location")
                {
                    e_Postcode.Text = "";
                }
            };


            // The search bar occupies row 1, over the top edge of the map.
            siteFinderPage.Children.Add(g_PostCodeGrid, 0, 1);

            // This button fills the 100-unit right column of the search bar.
            Image findCurrentLocation = new Image
            {
                Source = ImageSource.FromResource("Bravatec.Xamarin.Shell.Images.CurrentLocation.png"),
                HorizontalOptions = LayoutOptions.End,
                HeightRequest = 35,
                WidthRequest = 100,
                Margin = new Thickness(0, 0, 5, 0)
            };

            findCurrentLocation.GestureRecognizers.Add(new TapGestureRecognizer
            {
                Command = new Command(() =>
                                {
                                    // The flag stops a second current-location search from
                                    // starting while one is running, and blocks the button until
                                    // the startup timer clears it.
                                    if (!b_CurrentLocationSearched)
                                    {
                                        b_CurrentLocationSearched = true;
                                        // The marker text tells SearchSites to use the device
                                        // location instead of geocoding.
                                        e_Postcode.Text = "Current Location";
                                        SearchSites();
                                    }
                                })
            });
            // Column 2 is the 100-unit column reserved for this button.
            g_PostCodeGrid.Children.Add(findCurrentLocation, 2, 0);



            // Create loading screen
            bv_Loading = new BoxView
            {
                BackgroundColor = Color.White,
                Opacity = 0.7
            };

            // A hidden frame holding a 70%-opaque white box. SearchSites and GetSites show it over
            // the map area in row 2 while a search runs.
            f_MapLoadingBox = new Frame
            {
                IsVisible = false,
                BackgroundColor = Color.Transparent,
                HasShadow = false,
                Padding = new Thickness(0, 0, 0, 0),
                Content = bv_Loading
            };
            // The overlay covers only row 2, so the header and search bar stay usable while it is
            // shown.
            siteFinderPage.Children.Add(f_MapLoadingBox, 0, 2);

            // The spinner is centred over the same row as the overlay and is toggled with it.
            ai_Loading = new ActivityIndicator
            {
                IsRunning = false,
                IsVisible = false,
                WidthRequest = 30,
                HeightRequest = 30,
                HorizontalOptions = LayoutOptions.Center,
                VerticalOptions = LayoutOptions.Center
            };

            // Added after the overlay so it draws above it.
            siteFinderPage.Children.Add(ai_Loading, 0, 2);

            // Review prompt
            Grid g_Review = new Grid
            {
                TranslationY = 50,
                HeightRequest = 50,
                BackgroundColor = Color.White,
                VerticalOptions = LayoutOptions.End,
                HorizontalOptions = LayoutOptions.FillAndExpand
            };
            // A white strip with a centred label. Its 50-unit translation keeps it out of view
            // until the startup timer moves it.
            g_Review.Children.Add(new Label
            {
                Text = "Find site to write a review",
                FontSize = 16,
                TextColor = options.DarkText,
                HorizontalOptions = LayoutOptions.Center,
                VerticalOptions = LayoutOptions.Center
            });
            // Bottom-aligned in row 2, so a translation of 50 pushes it down by its own height.
            siteFinderPage.Children.Add(g_Review, 0, 2);

            // About 750 ms after the page is built, the map is enabled, the current-location
            // button is released and the review prompt slides up over 750 ms. Returning false
            // makes each timer fire only once.
            Device.StartTimer(TimeSpan.FromMilliseconds(750.0), () =>
            {
                m_Map.IsEnabled = true;
                b_CurrentLocationSearched = false;
                g_Review.TranslateTo(0, 0, 750, Easing.CubicIn);
                // This timer starts only when the outer one fires, so the prompt begins sliding
                // back down about 3.25 seconds after the page is built.
                Device.StartTimer(TimeSpan.FromMilliseconds(2500.0), () =>
                {
                    g_Review.TranslateTo(0, 50, 1000, Easing.CubicOut);
                    return false;
                });
                return false;
            });
            // End of add

            return siteFinderPage;
        }


        /// <summary>
        /// Shows the loading overlay, then either reads the device location (when the entry holds
        /// "Current Location") or geocodes the entry text. Both paths end in GetSites, or in an
        /// alert that hides the overlay.
        /// </summary>
        private void SearchSites()
        {
            // Posted to the UI thread because SearchSites is also called from timer callbacks.
            Device.BeginInvokeOnMainThread(() =>
            {
                f_MapLoadingBox.IsVisible = true;
                ai_Loading.IsVisible = true;
                ai_Loading.IsRunning = true;
            });

            // Both callers check for nonblank text before calling. The blank case skips all
            // lookups.
            if (!string.IsNullOrWhiteSpace(e_Postcode.Text))
            {
                // An exact match on the marker text set by the current-location button.
                if (e_Postcode.Text == "Current Location")
                {
                    Position pos_CurrentLocation = new Position(0, 0);
                    i_CurrentLocationRetry = 0;
                    // The first reading happens synchronously. A reading of 0,0 is treated as "no
                    // fix yet".
                    pos_CurrentLocation = DependencyService.Get<ISettingsManager>().GetCurrentLocation();
                    // Only when both coordinates are zero does the code fall back to polling.
                    if (pos_CurrentLocation.Latitude == 0 && pos_CurrentLocation.Longitude == 0)
                    {
                        // Polls once a second. The first and second failed polls return true to
                        // keep polling; the third failed poll, when the counter reaches 3, shows
                        // the alert. That makes four readings in all, including the first.
                        Device.StartTimer(TimeSpan.FromSeconds(1.0), () =>
                        {
                            i_CurrentLocationRetry++;
                            pos_CurrentLocation = DependencyService.Get<ISettingsManager>().GetCurrentLocation();
                            // A non-zero reading on either axis counts as a fix and stops the
                            // polling.
                            if (pos_CurrentLocation.Latitude == 0 && pos_CurrentLocation.Longitude == 0)
                            {
                                if (i_CurrentLocationRetry < 3)
                                {
                                    return true;
                                }
                                else
                                {
                                    // UI work is posted to the main thread. The alert is not
                                    // awaited, and the button is released by clearing the flag.
                                    Device.BeginInvokeOnMainThread(() =>
                                    {
                                        f_MapLoadingBox.IsVisible = false;
                                        ai_Loading.IsVisible = false;
                                        ai_Loading.IsRunning = false;
                                        DisplayAlert("Location not found", "Unable to get current location. Turn on Location Services for this app", "OK");
                                        b_CurrentLocationSearched = false;
                                    });
                                    return false;
                                }
                            }
                            else
                            {
                                // On a fix, SearchSites runs again from the start instead of
                                // calling GetSites. The entry still holds the marker text, so it
                                // takes the location branch and reads the location again.
                                SearchSites();
                                // Returning false stops this timer after it hands off to
                                // SearchSites.
                                return false;
                            }
                        });
                        // Returns so that the unresolved 0,0 position does not reach GetSites.
                        return;
                    }
                    // A fix on the first reading goes straight to the site lookup.
                    GetSites(pos_CurrentLocation.Latitude, pos_CurrentLocation.Longitude);
                    return;
                }
                // The raw entry text is sent together with the session id. The callback either
                // continues to GetSites or hides the overlay and shows an alert.
                dm.DataAccess.GetData("GeocodePostcode", new List<Param> {
                                                             new Param("Session", dm.SessionId),
                                                             new Param("Postcode", e_Postcode.Text)
                }, (IAsyncResult result) =>
                {
                    try
                    {
                        Location l_Location = dm.DataAccess.GetObject<Location>(result);
                        // A null reply, or one at exactly 0,0, counts as not found.
                        if (l_Location != null && (l_Location.Latitude != 0 || l_Location.Longitude != 0))
                        {
                            GetSites(l_Location.Latitude, l_Location.Longitude);
                        }
                        else
                        {
                            // Failure UI runs on the main thread. The alert is shown without
                            // awaiting it.
                            Device.BeginInvokeOnMainThread(() =>
                            {
                                f_MapLoadingBox.IsVisible = false;
                                ai_Loading.IsVisible = false;
                                ai_Loading.IsRunning = false;
                                DisplayAlert("Unable to get location from search value", "", "OK");
                            });
                        }
                        // Cleared after either outcome, so the current-location button works
                        // again.
                        b_CurrentLocationSearched = false;
                    }
                    catch (Exception)
                    {
                        // Any exception while reading the geocode result shows a generic alert and
                        // resets the overlay and the flag.
                        Device.BeginInvokeOnMainThread(() =>
                        {
                            f_MapLoadingBox.IsVisible = false;
                            ai_Loading.IsVisible = false;
                            ai_Loading.IsRunning = false;
                            DisplayAlert("Oops!", "Something went wrong. Please try again.", "OK");
                            b_CurrentLocationSearched = false;
                        });
                    }
                });
            }
        }

        /// <summary>
        /// Records the search centre, shows the overlay and asks the server for up to 20 nearest
        /// sites. On the main thread it then replaces the pins and zooms to fit the farthest
        /// result.
        /// </summary>
        private void GetSites(Double Lat, Double Long)
        {
            //Store lat and long for comparison to our current map view
            d_Lat = Lat; d_Long = Long;

            // The overlay is shown again here because GetSites can be reached from the geocode
            // callback without going back through SearchSites.
            Device.BeginInvokeOnMainThread(() =>
            {
                f_MapLoadingBox.IsVisible = true;
                ai_Loading.IsVisible = true;
                ai_Loading.IsRunning = true;
            });
            // Coordinates are formatted with the invariant culture, so a comma-decimal device
            // still sends a point, e.g. 51.5 is sent as "51.5", not "51,5".
            dm.DataAccess.CallProcedure(dm.SessionId, "GetNearestSites", new List<Param> {
                new Param("MultiId", dm.Options.MultiId),
                new Param("Lat", Lat.ToString(CultureInfo.InvariantCulture)),
                new Param("Long", Long.ToString(CultureInfo.InvariantCulture)),
                new Param("RowsToReturn", 20)
            }, (IAsyncResult result) =>
            {
                // Exceptions from reading the list and from posting to the main thread lead to the
                // generic alert below.
                try
                {

                    // The shared list is replaced even when empty. Later pin taps search this new
                    // list.
                    l_CurrentSites = dm.DataAccess.GetList<Multi>(result, true, null);
                    // Map pins and overlay state are changed on the main thread.
                    Device.BeginInvokeOnMainThread(() =>
                    {
                        f_MapLoadingBox.IsVisible = false;
                        ai_Loading.IsVisible = false;
                        ai_Loading.IsRunning = false;

                        // Clearing the flag here releases the current-location button whatever the
                        // result count is.
                        b_CurrentLocationSearched = false;

                        // An empty result leaves the previous pins and map position unchanged and
                        // hides the loading overlay.
                        if (l_CurrentSites.Count > 0)
                        {
                            // Pins are created from the results
                            m_Map.Pins.Clear();

                            // Pins are added in company-name order, and sites with a MultiId of 0
                            // or less get no pin.
                            foreach (var site in l_CurrentSites.OrderBy(o => o.CompanyName))
                            {
                                if (site.MultiId > 0)
                                {
                                    // The pin address gets a fixed suffix, which the tap handler
                                    // strips again to find the matching site.
                                    var pin_Site = new Pin
                                    {
                                        Type = PinType.Place,
                                        Position = new Position(Convert.ToDouble(site.Latitude.Value), Convert.ToDouble(site.Longitude.Value)),
                                        Label = site.CompanyName,
                                        Address = site.Address1 + " - Write a Review"
                                    };
                                    // The pin is added to the map first, and its Clicked handler
                                    // is attached on the next step.
                                    m_Map.Pins.Add(pin_Site);

                                    // A tap matches the site by Address1 and CompanyName in
                                    // l_CurrentSites. If several sites match, the first one in
                                    // list order is used.
                                    pin_Site.Clicked += (sender, e) =>
                                    {
                                        var s_multi = l_CurrentSites.FirstOrDefault(f => f.Address1 == pin_Site.Address.Replace(" - Write a Review", "") && f.CompanyName == pin_Site.Label);
                                        // If no site matches, which can happen once a later search
                                        // has replaced the list, nothing opens.
                                        if (s_multi != null)
                                        {
                                            // The whole current list and the selected site are
                                            // passed on, together with the shared DataManager and
                                            // its session.
                                            Navigation.PushAsync(new SiteFinderList(dm, l_CurrentSites, s_multi));
                                        }
                                    };
                                }
                            }

                            // Prepare to load map view
                            b_CurrentLocationSearched = false;

                            // Work out minimum zoom level
                            Double minDistance = l_CurrentSites.Max(m => m.Distance);


                            // minDistance holds the largest Distance. The radius is that value
                            // times 1000 plus 500, in metres, e.g. a largest Distance of 3.2 gives
                            // 3700 m around the stored centre.
                            m_Map.MoveToRegion(MapSpan.FromCenterAndRadius(new Position(d_Lat, d_Long), new Distance((minDistance * 1000) + 500)));  // Adding 500m to radius so the maximum distance pin is not right on the edge.
                        }
                    });
                }
                catch (Exception)
                {
                    // The generic failure path hides the overlay, releases the current-location
                    // button and shows the alert.
                    Device.BeginInvokeOnMainThread(() =>
                    {
                        f_MapLoadingBox.IsVisible = false;
                        b_CurrentLocationSearched = false;
                        ai_Loading.IsVisible = false;
                        ai_Loading.IsRunning = false;
                        DisplayAlert("Oops!", "Something went wrong. Please try again.", "OK");
                    });
                }
            });
        }
        #endregion
    }
}
