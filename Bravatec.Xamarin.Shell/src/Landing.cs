/*
 * Builds a landing page shown ahead of login, with the whole layout created once in the
 * constructor from the options carried by the supplied Login page. A version string picks one of
 * two layouts. The first is a scrollable list of image tiles over an optional header and
 * background image, with a login button pinned to the bottom row. The second is a fixed header, a
 * central image with a login area, a row of data-page buttons and a support footer. In both,
 * tapping a tile or button finds the LandingDataPages entry with the same ClassId and pushes that
 * entry's page, while the login controls push the Login page passed in. Back-button presses are
 * reported as handled, so the page is not popped that way.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Xamarin.Forms;
using Bravatec.Xamarin.Forms;

namespace Bravatec.Xamarin.Shell
{
    /// <summary>
    /// Has no fields of its own; every control is a constructor local, kept alive by the visual
    /// tree and by the event-handler closures that capture it.
    /// </summary>
    public class Landing : ContentPage
    {
        /// <summary>
        /// The login page is both the source of every setting, through its options, and the page
        /// pushed by the login controls, so neither it nor its options may be null.
        /// </summary>
        public Landing(Login login)
        {
            // Captured by every handler below, so values such as LandingDataPages and the support
            // number are read when a tap happens, not when the page is built.
            var options = login.o_Options;

            // Hides the navigation bar for this page even though it is pushed inside a
            // NavigationPage.
            NavigationPage.SetHasNavigationBar(this, false);

            // Declared outside the switch but assigned only in the LandingV2 branch; LandingV1
            // uses its own local button.
            Button btn_Login;

            Grid grid_Content;
            // One recognizer instance is attached to every tile or button overlay in whichever
            // branch runs, so a single Tapped handler serves them all and tells them apart through
            // the sender's ClassId.
            var tapGestureRecognizer = new TapGestureRecognizer();
            
            // The match is an exact, case-sensitive string comparison; any value other than the
            // two below leaves Content unset.
            switch(options.LandingPageVersion)
            {
                case "LandingV2":
                    {
                        // Single-column grid; every child below is placed only by row index,
                        // counted after the optional header.
                        grid_Content = new Grid() { BackgroundColor = options.LandingPageBackgroundColor, Padding = 0, RowSpacing = 0, Margin = 0 };

                        // 0 without a header and 1 with one; every later row index adds it, so the
                        // content rows start right under the header row when it exists.
                        var headerOffset = 0;

                        if(options.LandingV2Header)
                        {
                            headerOffset++;
                            // The header row is 65 units on iOS when iOSStatusBar is set and 55
                            // otherwise; the header image below also gets a larger top margin in
                            // that same case (18 instead of 10).
                            grid_Content.RowDefinitions.Add(new RowDefinition() { Height = new GridLength((options.iOSStatusBar && Device.OS==TargetPlatform.iOS) ? 65 : 55, GridUnitType.Absolute) });
                            // Added without a row or column, so it lands in cell 0,0, the header
                            // row, and fills it with the header colour behind the image.
                            grid_Content.Children.Add(
                                new BoxView() { VerticalOptions = LayoutOptions.FillAndExpand,
                                    HorizontalOptions = LayoutOptions.FillAndExpand,
                                    BackgroundColor = options.LandingV2HeaderColor
                                }
                            );
                            // Also in row 0, drawn above the colour box because it is added after
                            // it.
                            grid_Content.Children.Add(
                               new FFImageLoading.Forms.CachedImage()
                               {
                                   Source = options.LandingV2HeaderSource,
                                   VerticalOptions = LayoutOptions.Center,
                                   HorizontalOptions = LayoutOptions.Center,
                                   Aspect = Aspect.AspectFit,
                                   Margin = (options.iOSStatusBar && Device.OS == TargetPlatform.iOS) ? new Thickness(0,18, 0, 10) : new Thickness(0,10)
                               });
                        }
                        // Content row: takes all height left over after the absolute rows.
                        grid_Content.RowDefinitions.Add(new RowDefinition() { Height = new GridLength(1, GridUnitType.Star) });
                        // Login row, fixed at 55 units to match the login button's HeightRequest.
                        // With a header the rows are 0 header, 1 content, 2 login; without one
                        // they are 0 content, 1 login.
                        grid_Content.RowDefinitions.Add(new RowDefinition() { Height = new GridLength(55, GridUnitType.Absolute) });

                        // The span arguments are left, right, top, bottom with exclusive ends, so
                        // the image covers column 0 and the content and login rows; with a header
                        // that is rows 1 and 2.
                        if (options.LandingBackgroundImageSource != null)
                        {
                            grid_Content.Children.Add(new FFImageLoading.Forms.CachedImage()
                            {
                                Source = options.LandingBackgroundImageSource,
                                VerticalOptions = LayoutOptions.CenterAndExpand,
                                HorizontalOptions = LayoutOptions.FillAndExpand,
                                Aspect = Aspect.AspectFill,
                                Margin = new Thickness(0)
                            }, 0, 1, headerOffset,2+headerOffset);

                            // On tablets a second AspectFit copy is drawn over the AspectFill one.
                            // The whole image is then visible in the middle, while the filled copy
                            // covers the edges.
                            if(Device.Idiom==TargetIdiom.Tablet)
                                grid_Content.Children.Add(new FFImageLoading.Forms.CachedImage()
                                {
                                    Source = options.LandingBackgroundImageSource,
                                    Aspect = Aspect.AspectFit,
                                    Margin = new Thickness(0)
                                }, 0, 1, headerOffset, 2+headerOffset);
                        }

                        // Later placed over the same two rows as the background, so the tiles
                        // scroll over the image and run under the login button.
                        var scrollView = new ScrollView(){Padding=0};

                        var stack = new StackLayout() { Padding = new Thickness(10,0), Spacing = 2, BackgroundColor = Color.Transparent };

                        // The logo is the first child, so it scrolls away with the tiles rather
                        // than staying fixed.
                        stack.Children.Add(new FFImageLoading.Forms.CachedImage { Source = options.LandingHeaderLogo, VerticalOptions = LayoutOptions.Center, HorizontalOptions = LayoutOptions.Center, HeightRequest = options.LandingLogoHeight, Margin = new Thickness(50, 50, 50, 50) });

                        // Each item's Key is the tile image source. Value.Key is both the
                        // displayed text and the ClassId used to find the page to open, and
                        // Value.Value is a hex colour string for the text.
                        foreach (var item in options.kvp_LandingPageItems)
                        {
                            // The ClassId ties this tile to a LandingDataPages entry at tap time;
                            // text with no matching ClassId gives a tile that does nothing when
                            // tapped.
                            var grid = new Grid()
                            {
                                Padding = 5,
                                HeightRequest = 200,
                                HorizontalOptions = LayoutOptions.FillAndExpand,
                                RowSpacing = 0,
                                ClassId = item.Value.Key,
                                AutomationId = "Landing - " + item.Value.Key
                            };

                            // Column index for the tile's children: 0 on phones, where the grid
                            // has no column definitions, and 1 on tablets.
                            var offset = 0;

                            // On tablets the columns are 1:2:1 stars and everything goes in the
                            // middle one, so the tile takes half the width; at 800 units wide that
                            // is 400, centred.
                            if (Device.Idiom == TargetIdiom.Tablet)
                            {
                                offset++;
                                grid.ColumnDefinitions.Add(new ColumnDefinition() { Width = new GridLength(1, GridUnitType.Star) });
                                grid.ColumnDefinitions.Add(new ColumnDefinition() { Width = new GridLength(2, GridUnitType.Star) });
                                grid.ColumnDefinitions.Add(new ColumnDefinition() { Width = new GridLength(1, GridUnitType.Star) });
                            }

                            var image = new FFImageLoading.Forms.CachedImage() { Source = item.Key, HeightRequest = 200, VerticalOptions = LayoutOptions.Center, HorizontalOptions = LayoutOptions.FillAndExpand, Aspect = Aspect.AspectFit };

                            // Image, label and tap overlay all share one cell and stack in the
                            // order added.
                            grid.Children.Add(image, offset, 0);

                            // The horizontal and vertical layout options and the text alignment
                            // come from options, so the text can sit anywhere over the image.
                            var label = new Label()
                            {
                                Text = item.Value.Key,
                                HorizontalOptions = options.LandingV2TextHorizLayout,
                                VerticalOptions = options.LandingV2TextVertLayout,
                                HorizontalTextAlignment = options.LandingV2TextHorizAlign,
                                BackgroundColor = Color.Transparent,
                                TextColor = Color.FromHex(item.Value.Value),
                                FontSize = options.LandingPageBtnFontSize,
                                FontFamily = options.TextFamily
                            };                                                                                                   

                            grid.Children.Add(label, offset, 0);

                            // Added last so this transparent box sits above the image and label
                            // and receives the taps for the whole tile.
                            var offerBox = new BoxView()
                            {
                                ClassId = item.Value.Key,
                                BackgroundColor = Color.Transparent,
                                GestureRecognizers = { tapGestureRecognizer },
                                AutomationId = "Landing - " + item.Value.Key
                            };

                            grid.Children.Add(offerBox, offset, 0);


                            stack.Children.Add(grid);
                        }

                        // Transparent spacer that adds 50 units of scroll room after the last
                        // tile.
                        stack.Children.Add(new BoxView { HeightRequest = 50, Color = Color.Transparent});

                        // Casts the sender to BoxView and takes the first LandingDataPages entry
                        // whose ClassId matches, so duplicate ClassIds resolve to the earliest
                        // entry. An entry's preset NavigatedPage wins; otherwise a new
                        // LandingDataPage is created with the ClassId as its third argument. Any
                        // exception thrown inside the block is caught and dropped.
                        tapGestureRecognizer.Tapped += (sender, e) =>
                        {
                            try
                            {
                                var g_Sender = (BoxView)sender;
                                var data = options.LandingDataPages.FirstOrDefault(f => f.ClassId == g_Sender.ClassId);
                                if (data != null)
                                {
                                    var nav = data.NavigatedPage ?? new LandingDataPage(data, options, g_Sender.ClassId);
                                    Navigation.PushAsync(nav);
                                }
                            }
                            catch { }
                        };

                        // The stack is the scroll view's only content, so the logo, tiles and
                        // spacer scroll as one.
                        scrollView.Content = stack;

                        // The button carries no text; this label is laid over it in the same cell
                        // to show the login text, and it has its own tap handler.
                        var lbl_LoginLink = new Label
                        {
                            Text = options.LandingPageLoginText,
                            HorizontalOptions = LayoutOptions.Center,
                            VerticalOptions = LayoutOptions.Center,
                            HorizontalTextAlignment = TextAlignment.Center,
                            TextColor = options.LandingPageLoginTextColor,
                            BackgroundColor = Color.Transparent,
                            FontAttributes = options.LandingLoginBtnFontAttribute,
                            FontFamily = options.TextFamily
                        };

                        btn_Login = new Button
                        {
                            BackgroundColor = options.LandingPageLoginButtonBackground,
                            HeightRequest = 55,
                            BorderColor = options.LandingPageLoginButtonBorderColor,
                            BorderWidth = options.LandingPageLoginButtonBorderWidth,
                            BorderRadius = options.LandingPageLoginButtonBorderRadius,
                            Margin = options.LandingLoginButtonMargin
                        };

                        // Add order sets stacking: scroll view first, then the button, its label
                        // and the divider above it in the login row.
                        grid_Content.Children.Add(scrollView, 0, 1, headerOffset, 2+headerOffset);
                        grid_Content.Children.Add(btn_Login, 0, 1 + headerOffset);
                        grid_Content.Children.Add(lbl_LoginLink, 0, 1 + headerOffset);

                        // 1-unit line with Start alignment, drawn along the top edge of the login
                        // row as a divider between it and the content above.
                        grid_Content.Children.Add(new BoxView { HeightRequest = 1, Color = options.LandingLoginDividerColour, VerticalOptions = LayoutOptions.Start, HorizontalOptions = LayoutOptions.FillAndExpand }, 0, 1 + headerOffset);

                        // Overrides the default label size on Android only; other platforms keep
                        // the default.
                        if (Device.OS == TargetPlatform.Android)
                        {
                            lbl_LoginLink.FontSize = 16;
                        }

                        var loginTapRecog = new TapGestureRecognizer();
                        // The alert call is not awaited, so the login page is pushed right away
                        // and the alert shows along with it. The push is skipped when the login
                        // page is already on the navigation stack.
                        loginTapRecog.Tapped += (sender, e) =>
                        {
                            // The alert appears only for one specific BrandingName value and only
                            // when DisplayAlertLoyalty is also set.
                            if (options.BrandingName == "PrisaFen" && options.DisplayAlertLoyalty)
                            {
                                DisplayAlert("Message", "To register your loyalty card please log in to our website www.rewards-shop.example", "Ok");
                            }

                            if (Navigation.NavigationStack.Contains(login))
                                return;

                            Navigation.PushAsync(login);
                        };

                        // The button is disabled for the duration of the push, so a second click
                        // cannot push the same page twice.
                        btn_Login.Clicked += async (sender, e) =>
                        {
                            if (options.BrandingName == "PrisaFen" && options.DisplayAlertLoyalty)
                            {
                                DisplayAlert("Message", "To register your loyalty card please log in to our website www.rewards-shop.example", "Ok");
                            }

                            btn_Login.IsEnabled = false;

                            // If the login page is already on the stack, a click removes it and
                            // returns instead of pushing it. The button is re-enabled on both
                            // paths.
                            if (Navigation.NavigationStack.ToList().Contains(login))
                            {
                                Navigation.RemovePage(login);
                                btn_Login.IsEnabled = true;
                                return;
                            }

                            await Navigation.PushAsync(login);
                            btn_Login.IsEnabled = true;
                        };

                        lbl_LoginLink.GestureRecognizers.Add(loginTapRecog);

                        // The check uses the RuntimePlatform string rather than Device.OS as
                        // elsewhere in this file.
                        if (options.iOSStatusBarBackground && global::Xamarin.Forms.Device.RuntimePlatform == "iOS")
                        {
                            // Wraps the content in a two-row grid. The top 20-unit row is filled
                            // with the status-bar colour and the page content goes in the star row
                            // below, so it starts under the status bar.
                            var statusBarBackground = new Grid() { BackgroundColor = Color.White, Padding = 0, RowSpacing = 0, Margin = 0 };
                            statusBarBackground.RowDefinitions.Add(new RowDefinition() { Height = new GridLength(20, GridUnitType.Absolute) });
                            statusBarBackground.RowDefinitions.Add(new RowDefinition() { Height = new GridLength(1, GridUnitType.Star) });
                            statusBarBackground.Children.Add(new BoxView() { BackgroundColor = options.iOSStatusBarBackgroundColor }, 0, 0);
                            statusBarBackground.Children.Add(grid_Content, 0, 1);
                            Content = statusBarBackground;
                        }
                        else
                            Content = grid_Content;
                    }

                    break;

                case "LandingV1":

                    // LandingV1 uses fixed row indexes 0 to 3: 0 header, 1 image and login area, 2
                    // data-page buttons, 3 support footer.
                    grid_Content = new Grid() { RowSpacing = 0 };
                    grid_Content.BackgroundColor = options.PageBackground;

                    // Default rows are an 84-unit header, a star row for the image, a 68-unit
                    // button row and an auto-sized footer. A supplied LandingPageRows replaces the
                    // whole collection and must still provide the four rows that the indexes below
                    // refer to.
                    if (options.LandingPageRows == null)
                    {
                        grid_Content.RowDefinitions.Add(new RowDefinition { Height = new GridLength(84, GridUnitType.Absolute) });
                        grid_Content.RowDefinitions.Add(new RowDefinition { Height = new GridLength(1, GridUnitType.Star) });
                        grid_Content.RowDefinitions.Add(new RowDefinition { Height = new GridLength(68, GridUnitType.Absolute) });
                        grid_Content.RowDefinitions.Add(new RowDefinition { Height = new GridLength(1, GridUnitType.Auto) });
                    }
                    else
                        grid_Content.RowDefinitions = options.LandingPageRows;

                    // The header BoxView added later in row 0 is drawn over this one, so only the
                    // later header colour is visible where the two overlap.
                    grid_Content.Children.Add(
                        new BoxView { BackgroundColor = options.MainMenuBackground },
                        0, 0);

                    grid_Content.Children.Add(
                        new Image { 
                            Source = options.LandingPageImage,
                            Aspect = Aspect.AspectFit 
                        },
                        0, 1);

                    // Sits behind the data-page buttons; with grid_Account's 1-unit padding and
                    // spacing, this colour shows as thin lines around and between the buttons.
                    grid_Content.Children.Add(new BoxView { BackgroundColor = Color.FromHex("CDCDCD") }, 0, 2);
                    // Sits behind the footer, whose own grid sets LandingDetailsBackgroundColor
                    // over it.
                    grid_Content.Children.Add(new BoxView { BackgroundColor = Color.White }, 0, 3);

                    var grid_Account = new Grid
                    {
                        Padding = new Thickness(0,1,0,1),
                        RowSpacing = 1,
                        ColumnSpacing = 1
                    };
                    
                    // The columns are 0.1:1:0.1 stars and the button goes in the middle one, which
                    // gets 1/1.2 of the width; 360 units wide gives a 300-unit button with 30-unit
                    // side gaps.
                    var grid_Account_Login = new Grid { RowSpacing= 0, ColumnSpacing=0};
                    grid_Account_Login.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(0.1, GridUnitType.Star) });
                    grid_Account_Login.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
                    grid_Account_Login.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(0.1, GridUnitType.Star) });

                    var lbl_Login = new Label
                    {
                        Text = options.LandingPageLoginText,
                        HorizontalOptions = LayoutOptions.Center,
                        VerticalOptions = LayoutOptions.Center,
                        HorizontalTextAlignment = TextAlignment.Center,
                        TextColor = options.LandingPageLoginTextColor,
                        BackgroundColor = Color.Transparent,
                        FontFamily = options.TextFamily
                    };

                    var btn_LoginV1 = new Button
                    {
                        BackgroundColor = options.LandingPageLoginButtonBackground,
                        HeightRequest = 55,
                        BorderColor = options.LandingPageLoginButtonBorderColor,
                        BorderWidth = options.LandingPageLoginButtonBorderWidth,
                        BorderRadius = options.LandingPageLoginButtonBorderRadius
                    };
                    
                    // Each case builds rows around a 55-unit row for the button. Top puts a
                    // 20-unit gap above it, Bottom puts a 20-unit gap below it, and Middle puts
                    // equal star rows on both sides. Custom and any unlisted value take both the
                    // rows and the row index from options.
                    switch (options.LandingPageLoginButtonPosition)
                    {
                        case LandingPageLoginButtonPosition.Top:
                            grid_Account_Login.RowDefinitions.Add(new RowDefinition { Height = new GridLength(20, GridUnitType.Absolute) });
                            grid_Account_Login.RowDefinitions.Add(new RowDefinition { Height = new GridLength(55, GridUnitType.Absolute) });
                            grid_Account_Login.RowDefinitions.Add(new RowDefinition { Height = new GridLength(1, GridUnitType.Star) });
                            grid_Account_Login.RowDefinitions.Add(new RowDefinition { Height = new GridLength(1, GridUnitType.Star) });
                            grid_Account_Login.Children.Add(btn_LoginV1, 1, 1);
                            grid_Account_Login.Children.Add(lbl_Login, 1, 1);
                            break;
                        case LandingPageLoginButtonPosition.Bottom:
                            grid_Account_Login.RowDefinitions.Add(new RowDefinition { Height = new GridLength(1, GridUnitType.Star) });
                            grid_Account_Login.RowDefinitions.Add(new RowDefinition { Height = new GridLength(1, GridUnitType.Star) });
                            grid_Account_Login.RowDefinitions.Add(new RowDefinition { Height = new GridLength(55, GridUnitType.Absolute) });
                            grid_Account_Login.RowDefinitions.Add(new RowDefinition { Height = new GridLength(20, GridUnitType.Absolute) });
                            grid_Account_Login.Children.Add(btn_LoginV1, 1, 2);
                            grid_Account_Login.Children.Add(lbl_Login, 1, 2);
                            break;
                        case LandingPageLoginButtonPosition.Middle:
                            grid_Account_Login.RowDefinitions.Add(new RowDefinition { Height = new GridLength(1, GridUnitType.Star) });
                            grid_Account_Login.RowDefinitions.Add(new RowDefinition { Height = new GridLength(55, GridUnitType.Absolute) });
                            grid_Account_Login.RowDefinitions.Add(new RowDefinition { Height = new GridLength(1, GridUnitType.Star) });
                            grid_Account_Login.Children.Add(btn_LoginV1, 1, 1);
                            grid_Account_Login.Children.Add(lbl_Login, 1, 1);
                            break;
                        case LandingPageLoginButtonPosition.Custom:
                            // Here the button row index comes from options and has to refer to one
                            // of the rows just added for the button to land where intended.
                            grid_Account_Login.RowDefinitions.AddRange(options.LandingPageLoginButtonRows);
                            grid_Account_Login.Children.Add(btn_LoginV1, 1, options.LandingPageLoginButonRowPositon);
                            grid_Account_Login.Children.Add(lbl_Login, 1, options.LandingPageLoginButonRowPositon);
                            break;
                        default:
                            grid_Account_Login.RowDefinitions.AddRange(options.LandingPageLoginButtonRows);
                            grid_Account_Login.Children.Add(btn_LoginV1, 1, options.LandingPageLoginButonRowPositon);
                            grid_Account_Login.Children.Add(lbl_Login, 1, options.LandingPageLoginButonRowPositon);
                            break;
                    }
                    

                    // Same Android-only font override as in LandingV2.
                    if (global::Xamarin.Forms.Device.OS == TargetPlatform.Android)
                    {
                        lbl_Login.FontSize = 16;
                    }

                    // Unlike the LandingV2 label, this handler has no branding alert; it only
                    // pushes the login page when it is not already on the stack.
                    var login_TapRecog = new TapGestureRecognizer();
                    login_TapRecog.Tapped += (sender, e) =>
                    {
                        if (Navigation.NavigationStack.Contains(login))
                            return;

                        Navigation.PushAsync(login);
                    };
                    
                    // Same toggle as in LandingV2: the button is disabled while pushing, and
                    // removes the login page instead of pushing it when the page is already on the
                    // stack.
                    btn_LoginV1.Clicked += async (sender, e) =>
                    {
                        btn_LoginV1.IsEnabled = false;

                        if (Navigation.NavigationStack.ToList().Contains(login))
                        {
                            Navigation.RemovePage(login);
                            btn_LoginV1.IsEnabled = true;
                            return;
                        }

                        await Navigation.PushAsync(login);
                        btn_LoginV1.IsEnabled = true;
                    };

                    lbl_Login.StyleId = "Login";
                    lbl_Login.GestureRecognizers.Add(login_TapRecog);
                    // Placed in row 1, over the landing image, which is added earlier in the same
                    // cell.
                    grid_Content.Children.Add(grid_Account_Login, 0, 1);

                    // Single star column; holds the centred support details in row 3.
                    var grid_Footer = new Grid { RowSpacing = 0, ColumnSpacing=0 };
                    grid_Footer.BackgroundColor = options.LandingDetailsBackgroundColor;
                    grid_Footer.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });                   
                    grid_Content.Children.Add(grid_Footer, 0, 3);

                    var stack_SupportInfo = new StackLayout { Padding = 5, Spacing = 0, VerticalOptions = LayoutOptions.Center, HorizontalOptions = LayoutOptions.Center };

                    // Shared by the number and email labels, so tapping either one opens the same
                    // Call/Email choice.
                    var tap = new TapGestureRecognizer();
                    tap.Tapped += async (sender, e) =>
                    {
                        // Returns the chosen button text. A result matching none of the cases
                        // below, such as a dismissal without a choice, falls through the switch
                        // and does nothing.
                        var result = await DisplayActionSheet("Contact", "Cancel", null, new []{"Call", "Email"});

                        switch(result)
                        {
                            case "Cancel":
                                break;
                            case "Call":
                                // Replace removes every space and Trim then strips other leading
                                // or trailing whitespace, so a number of "12 34" becomes
                                // "tel:1234".
                                Device.OpenUri(new System.Uri("tel:" + options.LandingPageSupportNumber.Replace(" ", "").Trim()));
                                break;
                            case "Email":
                                // Same space stripping on the email address, with a fixed subject
                                // query appended to the mailto URI.
                                Device.OpenUri(new System.Uri("mailto:" + options.LandingPageSupportEmail.Replace(" ", "").Trim() + "?subject=App Support")); 
                                break;
                        }
                    };

                    var lbl_SupportNumber = new Label
                    {
                        TextColor = options.LandingPageSupportNumberTextColor,
                        Text = options.LandingPageSupportNumber,
                        FontSize = options.SmallTextSize,
                        HorizontalOptions = LayoutOptions.Center,
                        FontFamily = options.TextFamily
                    };
                    lbl_SupportNumber.GestureRecognizers.Add(tap);

                    var lbl_SupportEmail = new Label
                    {
                        TextColor = options.LandingPageSupportEmailTextColor,
                        Text = options.LandingPageSupportEmail,
                        FontSize = options.SmallTextSize,
                        HorizontalOptions = LayoutOptions.Center,
                        FontFamily = options.TextFamily
                    };
                    lbl_SupportEmail.GestureRecognizers.Add(tap);

                    stack_SupportInfo.Children.Add(lbl_SupportNumber);
                    stack_SupportInfo.Children.Add(lbl_SupportEmail);  
                    stack_SupportInfo.Children.Add(new Label { Margin = new Thickness(0,10,0,0), TextColor = options.LandingPageSupportTeamMessageTextColor, Text = options.LandingPageSupportTeamMessage, FontSize = options.SmallTextSize, HorizontalTextAlignment = TextAlignment.Center, FontFamily = options.TextFamily});


                    grid_Footer.Children.Add(stack_SupportInfo, 0, 0);

                    // Column index for the next data-page button, increased once per entry.
                    var count = 0;

                    // Each entry adds one column, built from LandingPageButtonColumnTemplate, plus
                    // a button in row 0 of that column; with no entries the account grid stays
                    // empty.
                    foreach (var item in options.LandingDataPages)
                    {
                        var buttonLayout = new Grid() { Padding = new Thickness(0), RowSpacing = 0, ColumnSpacing = 0, ClassId = item.ClassId, BackgroundColor = item.ButtonBackgroundColor };

                        // Transparent overlay carrying the entry's ClassId and the shared
                        // recognizer; it is added after the label so it receives the taps.
                        var tapHome = new BoxView { ClassId = item.ClassId, BackgroundColor = Color.Transparent, GestureRecognizers = { tapGestureRecognizer } };

                        buttonLayout.Children.Add(new Label { Text = item.Title, HorizontalOptions = LayoutOptions.Center, VerticalOptions = LayoutOptions.Center, FontSize = 18, HorizontalTextAlignment = TextAlignment.Center, TextColor = item.ButtonTextColor, FontFamily = options.TextFamily });
                        buttonLayout.Children.Add(tapHome);
                        grid_Account.ColumnDefinitions.Add(options.LandingPageButtonColumnTemplate);
                        grid_Account.Children.Add(buttonLayout, count, 0);
                        count++;
                    }

                    // Same lookup as the LandingV2 handler, except that a new LandingDataPage is
                    // given the entry's Title as its third argument rather than the ClassId.
                    tapGestureRecognizer.Tapped += (sender, e) =>
                    {
                        try
                        {
                            var g_Sender = (BoxView)sender;
                            var data = options.LandingDataPages.FirstOrDefault(f => f.ClassId == g_Sender.ClassId);
                            if (data != null)
                            {
                                var nav = data.NavigatedPage ?? new LandingDataPage(data, options, data.Title);
                                Navigation.PushAsync(nav);
                            }
                        }
                        catch { }
                    };

                    // Header background for row 0, drawn over the earlier MainMenuBackground box.
                    grid_Content.Children.Add(new BoxView { BackgroundColor = options.LandingPageHeaderBackgroundColor }, 0, 0);

                    grid_Content.Children.Add(new Image
                    {
                        Source = options.LandingPageHeaderImage,
                        HorizontalOptions = LayoutOptions.Center,
                        VerticalOptions = LayoutOptions.Center,
                        BackgroundColor = options.LandingPageHeaderBackgroundColor,
                        Margin = Device.OS ==  TargetPlatform.iOS && options.iOSStatusBar && !options.iOSStatusBarBackground ? new Thickness(5,15,5,0) : new Thickness(5),
                        Aspect = Aspect.AspectFit
                    }, 0, 0);

                    // Added last among the row contents, so the data-page buttons sit above the
                    // grey divider box in row 2.
                    grid_Content.Children.Add(grid_Account, 0, 2);

                    // Same status-bar wrapper as in the LandingV2 branch.
                    if (options.iOSStatusBarBackground && global::Xamarin.Forms.Device.RuntimePlatform == "iOS")
                    {
                        var statusBarBackground = new Grid() { BackgroundColor = Color.White, Padding = 0, RowSpacing = 0, Margin = 0 };
                        statusBarBackground.RowDefinitions.Add(new RowDefinition() { Height = new GridLength(20, GridUnitType.Absolute) });
                        statusBarBackground.RowDefinitions.Add(new RowDefinition() { Height = new GridLength(1, GridUnitType.Star) });
                        statusBarBackground.Children.Add(new BoxView() { BackgroundColor = options.iOSStatusBarBackgroundColor }, 0, 0);
                        statusBarBackground.Children.Add(grid_Content, 0, 1);
                        Content = statusBarBackground;
                    }
                    else
                        Content = grid_Content;

                    break;
            }

        }

        /// <summary>
        /// Returning true reports the back press as handled, so the default pop does not happen and
        /// the user stays on this page.
        /// </summary>
        protected override bool OnBackButtonPressed()
        {
            return true;
        }

        public event EventHandler<LoginSuccessfulEventArgs> LoginSuccessful;
    }
}
