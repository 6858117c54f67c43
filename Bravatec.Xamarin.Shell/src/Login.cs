/*
 * Builds a sign-in page from a branding options object, fills it from saved credentials, and may
 * sign in automatically after a short delay. A sign-in attempt sends the credentials to an
 * authentication service. Each completion callback then starts the next service call, so values
 * from one step become parameters of the next. The session id and the multi-user object are fields
 * shared by the callbacks in the chain. The multi-user path gathers position, hierarchy,
 * configuration, feature and notification data before choosing a branding options type, while the
 * single-user path ends after one lookup. A successful login saves or clears the remembered
 * credentials and raises the success event, and a failure re-enables the form or shows an alert.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using Bravatec.Xamarin.Forms;
using Xamarin.Forms;
using System.IO;

namespace Bravatec.Xamarin.Shell
{
	/// <summary>
	/// Sign-in page. On success it raises LoginSuccessful once a chain of service calls has
	/// finished. Each call's completion handler starts the next call, so the steps run strictly in
	/// sequence.
	/// </summary>
	public class Login : ContentPage
	{
        #region Fields
        #region EventHandlers
        /// <summary>
        /// Raised through OnLoginSuccessful at the end of LoginSuccess, after the credentials have
        /// been saved. The args carry the session id, whichever user object was loaded, and the
        /// options instance that replaced the one given to the constructor.
        /// </summary>
        public event EventHandler<LoginSuccessfulEventArgs> LoginSuccessful;
        #endregion
        /// <summary>
        /// Service client created in the constructor. The Authenticate request, every
        /// stored-procedure call in the chain, and the forgot-password page all go through this one
        /// instance.
        /// </summary>
        DataAccess DataAccess;
        /// <summary>
        /// Created in GetMultiUserCompleted from the first returned row, then filled in by each
        /// later step of the multi-user chain. It stays null on the single-user path and is passed
        /// as null in the success event args.
        /// </summary>
        MultiUserExtended mu_MultiUser;
        /// <summary>
        /// Set only on the single-user path, when GetSingleUser returns exactly one row.
        /// </summary>
        Bravatec.Xamarin.Forms.Single s_SingleUser;        
		/// <summary>
		/// Session id from the Authenticate reply. It is stored before the next request because
		/// every later CallProcedure in the chain sends it as its first argument.
		/// </summary>
		string s_SessionId;
        ISettingsManager _settingsManager;
        /// <summary>
        /// Incremented only in the retry branch of LoginCompleted, and compared there against the
        /// limit of 5.
        /// </summary>
        int i_LoginRetry;
        /// <summary>
        /// Resolved lazily from DependencyService on first use and cached in _settingsManager. If
        /// the lookup returns null, nothing is cached, so the next access tries the lookup again.
        /// </summary>
        public ISettingsManager SettingsManager
        {
            get
            {
                return _settingsManager ?? (_settingsManager = DependencyService.Get<ISettingsManager>());
            }
        }
        bool hadAccountSaved = true;
        #region Elements
        Entry e_Username;
        Entry e_Password;
        Label lbl_Remember, lbl_Guest, lbl_Version;
        Switch sw_Remember;
        ActivityIndicator ai_LoggingIn;
        Frame fr_Loading;
        Button btn_SignIn;
        Button btn_ForgottenPassword;
        #endregion
        /// <summary>
        /// Public and replaced in LoginSuccess by a new Options instance. After a successful login
        /// it therefore holds the branded or guest options rather than the ones passed to the
        /// constructor.
        /// </summary>
        public Options o_Options;
        bool b_ShowIncidents;
        Image backgroundImage;
        /// <summary>
        /// Embedded-resource name of the back-arrow image, chosen in InitialiseForm from the arrow
        /// colour option.
        /// </summary>
        string s_PublicBackNavImageUrl;
        /// <summary>
        /// Kept as fields because the constructor and ToggleFormEnabled change their visibility
        /// after the layout has been built.
        /// </summary>
        Grid forgotPasswordGrid, backNavigationGrid;
		#endregion

        /// <summary>
        /// InitialiseForm has to run first, because the rest of the constructor writes to controls
        /// it creates, such as sw_Remember, e_Username and forgotPasswordGrid. Calling them earlier
        /// would hit null fields.
        /// </summary>
        public Login(Options Options)
        {
            o_Options = Options;
			InitialiseForm();
            // The page background image is replaced only when the options supply one. Otherwise
            // the ContentPage default is kept.
            if (o_Options.BackgroundImage != null)
            {
                BackgroundImage = o_Options.BackgroundImage;
            }
            NavigationPage.SetHasNavigationBar(this, false);
            // On Android, when the options show a nav bar menu, the back button is also hidden, so
            // this page offers no way back through the navigation stack.
            if (o_Options.ShowNavBarMenu && Device.OS == TargetPlatform.Android)
            {
                NavigationPage.SetHasBackButton(this, false);
            }
            // Created after the form is built. The handlers that use it run only later, from taps,
            // the password Completed event or the auto-login timer.
            DataAccess = new DataAccess();
            Title = "Login";
            try
            {
                // This key must match the one used by HasAccountSaved, LoginFailed and
                // LoginSuccess.
                String cachedUsername = SettingsManager.Load("BRAVATECMobileConsoleUsername");
                // Starts empty, so with no saved username it stays empty. In that case the
                // password field is not filled and auto login does not run.
                String cachedPassword = "";                
                if (!String.IsNullOrWhiteSpace(cachedUsername))
                {
                    // The switch is turned on when a username was saved. Because LoginSuccess
                    // saves credentials only while the switch is on, a successful auto login keeps
                    // them stored for the next launch.
                    sw_Remember.IsToggled = true;
                    e_Username.Text = cachedUsername;
                    // An error while reading the password leaves it empty, which simply turns off
                    // auto login.
                    try
                    {
                        cachedPassword = SettingsManager.LoadPassword(cachedUsername);
                    }
                    catch
                    {

                    }
                }
                // Only a non-blank saved password is copied into the field. The same check further
                // down decides whether auto login runs.
                if (!String.IsNullOrWhiteSpace(cachedPassword))
                {
                    e_Password.Text = cachedPassword;  
                }
                #region Auto Login
                // With no connection, the alert is queued and the auto login below is skipped. The
                // cached details stay in the fields so the user can sign in manually later.
                if (SettingsManager.InternetConnectionStatus() == "no connection")
                {
                    Device.BeginInvokeOnMainThread(() =>
                    {
                        DisplayAlert("No internet connection", "You must have an internet connection to use this app", "OK");
                        return;
                    });
                }
                else
                {
                    // Auto sign-in happens only when a saved password exists. The form is hidden
                    // by setting opacity to zero, which keeps the layout in place. LoginFailed
                    // sets opacity back to 1 if the attempt fails.
                    if (!String.IsNullOrWhiteSpace(cachedPassword))
                    {
                        e_Username.Opacity = 0;
                        e_Password.Opacity = 0;
                        // These controls are hidden with IsVisible rather than opacity.
                        // LoginFailed makes them visible again through ToggleFormEnabled(true),
                        // but that method restores the forgot-password grid only when the
                        // forgotten-password option is on.
                        forgotPasswordGrid.IsVisible = false;
                        sw_Remember.IsVisible = false;
                        lbl_Remember.IsVisible = false;
                        lbl_Guest.IsVisible = false;
                        btn_SignIn.Opacity = 0;
                        // The click is delayed by half a second and runs once, because returning
                        // false stops the timer.
                        Device.StartTimer(TimeSpan.FromSeconds(.5), () =>
                        {
                            #region Clicked the button
                            // Null sender and args are passed, which the handler never reads. The
                            // handler does the same connection check and form disabling as a real
                            // tap.
                            btn_SignIn_Clicked(null, null);
                            #endregion
                            return false;
                        }); //end timer
                    }
                }
                #endregion
            }
            catch (Exception ex)
            {
                
            }
        }
		/// <summary>
		/// Define the style of the form and the controls
		/// </summary>
		void InitialiseForm()
		{
            #region Background Colour
            // Applied to the page itself. The form stack later uses the same colour, or a
            // transparent one in the alternative layouts.
            BackgroundColor = o_Options.LoginPageBackground;
            #endregion
			// With zero row spacing, the stacked status-bar, nav-bar, header, form and footer rows
			// touch without gaps.
			Grid grid_PageLayout = new Grid(){ RowSpacing = 0 };
            int backgroundImageRow = 0;
            // On iOS with a status bar option, an extra 12-unit row is added at the top. Every row
            // index used later is offset by backgroundImageRow.
            if (Device.OS == TargetPlatform.iOS && o_Options.iOSStatusBar)
            {
                
                backgroundImageRow = 1;
                grid_PageLayout.RowDefinitions.Add(new RowDefinition() { Height = new GridLength(12, GridUnitType.Absolute) });
                // Added with no row or column, so the filler sits in row 0, the 12-unit status-bar
                // row, and is coloured like the nav bar.
                grid_PageLayout.Children.Add(new Grid() { BackgroundColor = o_Options.NavBarBackground, Padding = 0, Margin = 0 });
            }          
			#region Navigation Bar
			// The nav bar row is 50 units high and sits at index backgroundImageRow, which is 0,
			// or 1 when the iOS status-bar row was added above it.
			grid_PageLayout.RowDefinitions.Add(new RowDefinition() { Height = new GridLength(50, GridUnitType.Absolute) });
            #region Back Arrow Navigation
            // Holds the back-arrow image and its enlarged tap target. It goes into the nav bar row
            // of grid_PageLayout, or into row 0 of outerGrid in the alternative layout.
            backNavigationGrid = new Grid
                {
                    BackgroundColor = o_Options.NavBarBackground
                };
                // One recognizer is shared by the transparent box and the arrow image, so a tap on
                // either runs the same logout handler.
                TapGestureRecognizer gesture_BackNav = new TapGestureRecognizer();

                // A transparent 70 by 50 box at the left edge makes the tap area larger than the
                // arrow image itself.
                BoxView backNavBox = new BoxView
                {
                    BackgroundColor = Color.Transparent,
                    HeightRequest = 50,
                    WidthRequest = 70,
                    HorizontalOptions = LayoutOptions.Start,
                    AutomationId = "Back Nav"
                };
                backNavigationGrid.Children.Add(backNavBox, 0, 0);
                backNavBox.GestureRecognizers.Add(gesture_BackNav);
                // The option picks between two embedded arrow images of different colours, and the
                // resource name is kept in s_PublicBackNavImageUrl.
                if (o_Options.PubicNavColour_IsBlack)
                {
                    s_PublicBackNavImageUrl = "Bravatec.Xamarin.Shell.Images.navigation_arrow_black.png";
                }
                else
                {
                    s_PublicBackNavImageUrl = "Bravatec.Xamarin.Shell.Images.navigation_arrow.png";
                }
                // Loaded from an embedded resource in this assembly by its full resource name.
                Image backNavImage = new Image
                {
                    Source = ImageSource.FromResource(s_PublicBackNavImageUrl),
                    HorizontalOptions = LayoutOptions.Start,
                    VerticalOptions = LayoutOptions.Center,
                    AutomationId = "Back Nav"
                };
                backNavigationGrid.Children.Add(backNavImage, 0, 0);
                backNavImage.GestureRecognizers.Add(gesture_BackNav);
                gesture_BackNav.Tapped += (sender, e) => 
                {
                    // The back tap does not pop the navigation stack. It calls the menu's Logout
                    // with the current options and false.
                    Menu.BaseMenuData.Logout(o_Options, false);
                };
            // The back arrow is shown only on landing-page apps where no login is saved. A saved
            // login means the user is signed in automatically, so going back is not offered.
            backNavigationGrid.IsVisible = o_Options.HasLandingPage && !HasAccountSaved();
			#endregion
            #region Navigation Bar
            // When the nav bar menu is shown, or on Windows, and the branding is not the excluded
            // one, two star rows are added after the nav bar: the header and the form. The ratio
            // is 1:7 for one branding or the small-header option, and 1:3 otherwise. For example,
            // with 1:3 and 800 units left after the fixed and auto rows, the header gets 200 and
            // the form 600.
            if ((o_Options.ShowNavBarMenu && o_Options.BrandingName != "Loungers") || (Device.OS == TargetPlatform.Windows && o_Options.BrandingName != "Loungers"))
            {
                if (o_Options.BrandingName == "TGI" || o_Options.SmallLoginHeader)
                {
                    grid_PageLayout.RowDefinitions.Add(new RowDefinition() { Height = new GridLength(1, GridUnitType.Star) });
                    grid_PageLayout.RowDefinitions.Add(new RowDefinition() { Height = new GridLength(7, GridUnitType.Star) });
                }
                else
                {
                    grid_PageLayout.RowDefinitions.Add(new RowDefinition() { Height = new GridLength(1, GridUnitType.Star) });
                    grid_PageLayout.RowDefinitions.Add(new RowDefinition() { Height = new GridLength(3, GridUnitType.Star) });
                }
            }
            else
            {
                // Otherwise only the header's star row is defined here. When the final layout
                // condition is also false, grid_PageLayout is not used as the page content at all.
                grid_PageLayout.RowDefinitions.Add(new RowDefinition() { Height = new GridLength(1, GridUnitType.Star) });
            }
            #endregion
			#endregion
			#region Login Form
            // Holds the form controls from top to bottom: username, password, the forgot-password
            // and remember-me row, the sign-in button, the optional guest link and the loading
            // spinner.
            StackLayout StackView = new StackLayout
            {
                VerticalOptions = LayoutOptions.Start,
                BackgroundColor = o_Options.LoginPageBackground,
                Padding = new Thickness(0)
            };
            // Windows gets 10 units of spacing between the stacked controls. Other platforms keep
            // the StackLayout default.
            if (Device.OS == TargetPlatform.Windows)
            {
                StackView.Spacing = 10;
            }
            // The optional login background starts in the nav bar row. If the footer is added, it
            // is later made to span three rows.
            if (o_Options.LoginBackgroundImageSource != null)
            {
                backgroundImage = new Image()
                {
                    Source = o_Options.LoginBackgroundImageSource,
                    Aspect = Aspect.AspectFill,
                    BackgroundColor = o_Options.loginBackgrounColor,
                    HorizontalOptions = LayoutOptions.Fill
                };
                grid_PageLayout.Children.Add(backgroundImage, 0, backgroundImageRow);
            }
            #region Top Logo grid
            // The header row places a colour box and the logo in the same cell. The logo is added
            // second, so it draws on top of the box.
            grid_PageLayout.Children.Add(new BoxView { BackgroundColor = o_Options.LoginHeaderBackground }, 0, backgroundImageRow + 1);
                Image img_Logo = new Image()
                {
                Source = o_Options.LoginHeaderLogo,
                    HorizontalOptions = LayoutOptions.Center,
                    Aspect = Aspect.AspectFill,
                    VerticalOptions = LayoutOptions.Center,
                };
            grid_PageLayout.Children.Add(img_Logo, 0, backgroundImageRow + 1);

            //added here for both background images or just one!
            grid_PageLayout.Children.Add(new BoxView { BackgroundColor = o_Options.NavBarBackground }, 0, backgroundImageRow);
            // Added last to this cell, so the back arrow draws above the nav bar colour box and
            // any background image that shares the row.
            grid_PageLayout.Children.Add(backNavigationGrid, 0, backgroundImageRow);
            #endregion

            #region Login Form
            // Wraps the form stack with 15 units of padding on every side and places it in the
            // form row, two rows below the nav bar.
            Frame fr_Data = new Frame
                {
                    Padding = new Thickness(15, 15, 15, 15),
                    HasShadow = false,
                    Content = StackView,
                    BackgroundColor = o_Options.Transparent
                };
            grid_PageLayout.Children.Add(fr_Data, 0, backgroundImageRow + 2);
            // KeyboardFlags.None gives a keyboard with no auto-capitalisation, spellcheck or
            // suggestions, so the username is sent exactly as typed.
            e_Username = new Entry
                {
                    AutomationId = "Username Entry",
                    FontSize = o_Options.LoginEntryTextSize,
                    BackgroundColor = o_Options.SearchBar,
                    Placeholder = "Username",
                    TextColor = o_Options.LoginUPEntry,
                    PlaceholderColor = o_Options.PlaceholderTextColour,
                    HeightRequest = o_Options.LoginEntryHeight,
                    Keyboard = Keyboard.Create(KeyboardFlags.None)

                };
            // These assignments replace the colours set in the initializer, so
            // LoginEntryBackground is the background that shows.
            e_Username.BackgroundColor = o_Options.LoginEntryBackground;
            e_Username.TextColor = o_Options.LoginUPEntry;
            if (Device.OS == TargetPlatform.Windows)
            {
                // On Windows the entry is 5 units taller than the configured height. The password
                // entry gets the same on non-mobile platforms.
                e_Username.HeightRequest = o_Options.LoginEntryHeight + 5;
            }
            // Pressing return in the username field moves focus to the password field.
            e_Username.Completed += (obj, EventArgs) =>
            {
                e_Password.Focus();
            };
            StackView.Children.Add(e_Username);                
            e_Password = new Entry
                {
                    AutomationId = "Password Entry",
                    FontSize = o_Options.LoginEntryTextSize,
                    BackgroundColor = o_Options.SearchBar,
                    TextColor = o_Options.LoginUPEntry,
                    PlaceholderColor = o_Options.PlaceholderTextColour,
                    Placeholder = "Password",
                    HeightRequest = o_Options.LoginEntryHeight,
                    IsPassword = true
                };
            e_Password.BackgroundColor = o_Options.LoginEntryBackground;
            e_Password.TextColor = o_Options.LoginUPEntry;
            // Android and iOS use the default keyboard. Every other platform gets the email
            // keyboard and an entry 5 units taller.
            if (Device.OS == TargetPlatform.Android || Device.OS == TargetPlatform.iOS)
            {
                e_Password.Keyboard = Keyboard.Default;
            }
            else
            {
                e_Password.Keyboard = Keyboard.Email;
                e_Password.HeightRequest = o_Options.LoginEntryHeight + 5;
            }
            // Pressing return in the password field submits the form, just like the sign-in
            // button.
            e_Password.Completed += (obj, EventArgs) =>
            {
                btn_SignIn_Clicked(null, null);
            };
            StackView.Children.Add(e_Password);
            // The grid has two auto-height rows, but the forgot-password grid and the remember-me
            // stack both sit in row 0.
            Grid grid_Password = new Grid();
            grid_Password.RowDefinitions.Add(new RowDefinition() { Height = new GridLength(1, GridUnitType.Auto) });
            grid_Password.RowDefinitions.Add(new RowDefinition() { Height = new GridLength(1, GridUnitType.Auto) });
            // When forgotten password is turned off, the first column has zero absolute width, so
            // the remember-me controls take the whole row.
            grid_Password.ColumnDefinitions.Add(new ColumnDefinition() { Width = new GridLength(o_Options.ShowForgottenPassword ? 0.4 : 0, o_Options.ShowForgottenPassword ? GridUnitType.Star : GridUnitType.Absolute) });
            // The remember-me column gets 0.6 star. With forgotten password on, the row splits 0.4
            // to 0.6, which is 120 and 180 units of a 300-unit row.
            grid_Password.ColumnDefinitions.Add(new ColumnDefinition() { Width = new GridLength(0.6, GridUnitType.Star) });
            #region Forgotten Password
            // Starts visible only when the option is on. ToggleFormEnabled toggles it while a
            // request runs, but only under that same option.
            forgotPasswordGrid = new Grid { IsVisible = o_Options.ShowForgottenPassword };
            Label forgotPasswordLabel = new Label
                {
                    TextColor = o_Options.RememberMeTextColor,
                    Text = "Forgot password?",
                    HorizontalOptions = LayoutOptions.Start,
                    VerticalOptions = LayoutOptions.Center,
                    FontSize = 14,
                    AutomationId = "Forgot password"
                };
                // A transparent box in the same cell as the label enlarges the tap area. Both
                // views share one recognizer, which opens the forgot-password page.
                BoxView forgotPasswordBoxView = new BoxView()
                {
                    AutomationId = "Forgot password",
                    BackgroundColor = Color.Transparent
                };
                TapGestureRecognizer forgotPasswordTap = new TapGestureRecognizer();
                forgotPasswordTap.Tapped += ForgotPassword;
                forgotPasswordLabel.GestureRecognizers.Add(forgotPasswordTap);
                forgotPasswordBoxView.GestureRecognizers.Add(forgotPasswordTap);
                forgotPasswordGrid.Children.Add(forgotPasswordLabel, 0, 0);
                forgotPasswordGrid.Children.Add(forgotPasswordBoxView, 0, 0);
            grid_Password.Children.Add(forgotPasswordGrid, 0, 0);
            #endregion
            #region Rememeber me label & switch
            // Right-aligned, so the label and switch sit at the far end of column 1.
            StackLayout stack_Remember = new StackLayout()
            {
                Orientation = StackOrientation.Horizontal,
                HorizontalOptions = LayoutOptions.End
            };
            // Kept as a field because the constructor and ToggleFormEnabled hide it, and
            // LoginFailed resets its opacity.
            lbl_Remember = new Label()
            {
                TextColor = o_Options.RememberMeTextColor,
                Text = "Remember me:",
                HorizontalOptions = LayoutOptions.End,
                VerticalOptions = LayoutOptions.Center,
                FontSize = 14
            };
            stack_Remember.Children.Add(lbl_Remember);
            sw_Remember = new Switch()
            {
                AutomationId = "Remember me toggle",
                HorizontalOptions = LayoutOptions.End,
                VerticalOptions = LayoutOptions.Center
            };
            stack_Remember.Children.Add(sw_Remember);
            grid_Password.Children.Add(stack_Remember, 1, 0);
            #endregion
            StackView.Children.Add(grid_Password);
            #region Sign In button
            // A BackgroundButton stored in a Button field. Its border and radius come from the
            // login button options.
            btn_SignIn = new Bravatec.Xamarin.Forms.BackgroundButton
                {
                    FontFamily = o_Options.TextFamily,
                    FontSize = o_Options.LargeTextSize,
                    BorderRadius = o_Options.LoginButtonBorderRadius,
                    Text = "Sign in",
                    BackgroundColor = o_Options.LoginButtonBackground,
                    TextColor = o_Options.MainButtonText,
                    BorderWidth = o_Options.LoginButtonBorderWidth,
                    BorderColor = o_Options.LoginButtonBorderColor,
                    AutomationId = "Sign in"
                };
            // The tap handler is the same method used by auto login and by pressing return in the
            // password field.
            btn_SignIn.Clicked += btn_SignIn_Clicked;
            StackView.Children.Add(btn_SignIn);
            #endregion
            #region Guest Login

            TapGestureRecognizer Tap_Guest = new TapGestureRecognizer();

            // Created and kept as a field even when the guest option is off. ToggleFormEnabled and
            // the constructor set its visibility without checking that option, so the field must
            // never be null.
            lbl_Guest = new Label()
            {
                TextColor = o_Options.RememberMeTextColor,
                Text = "Continue as a Guest",
                HorizontalOptions = LayoutOptions.Center,
                VerticalOptions = LayoutOptions.Center,
                FontSize = 14,
                FontFamily = o_Options.TextFamily,
                AutomationId = "Continue as a Guest",
                Margin = new Thickness(0,8,0,0)
            };
            // Added to the form only when guest login is enabled. Without that, it stays detached
            // and the tap handler below can never fire.
            if (o_Options.ShowGuestUserLogin) StackView.Children.Add(lbl_Guest);
            lbl_Guest.GestureRecognizers.Add(Tap_Guest);
            Tap_Guest.Tapped += Tap_Guest_Tapped;
            #endregion
            #region Activity Indicator
            // The spinner starts idle inside a hidden frame. ToggleFormEnabled(false) shows the
            // frame and starts it running.
            ai_LoggingIn = new ActivityIndicator()
            {
                Color = o_Options.LoginPageIndicatorColor
            };
            fr_Loading = new Frame
                {
                    IsVisible = false,
                    BackgroundColor = o_Options.Transparent,
                    Padding = new Thickness(0, 20, 0, 14),
                    HasShadow = false,
                    Content = ai_LoggingIn
                };

            StackView.Children.Add(fr_Loading);
            #endregion
            #endregion
            #endregion
            #region Footer Logo
            // One branding gets 100 units of top padding above the form stack.
            if (o_Options.BrandingName == "TGI")
            {
                StackView.Padding = new Thickness(0, 100, 0, 0);
            }
            // The footer has two fixed rows: a 50-unit row with the footer logos aligned to its
            // bottom, and a 20-unit strip holding the version label.
            Grid footer = new Grid {
                Padding = 0,
                RowSpacing = 0,
                Margin = 0,
                BackgroundColor = o_Options.FooterBannerBackgroundLogin

            };
                footer.RowDefinitions.Add(new RowDefinition() { Height = new GridLength(50, GridUnitType.Absolute) });
                footer.RowDefinitions.Add(new RowDefinition() { Height = new GridLength(20, GridUnitType.Absolute) });
                footer.Children.Add(new Image { Source = o_Options.FooterLogos, HorizontalOptions = LayoutOptions.Center, Aspect = Aspect.AspectFit, VerticalOptions = LayoutOptions.End });
                footer.Children.Add(new BoxView { BackgroundColor = o_Options.FooterBackground }, 0, 1);               
                // The three leading spaces give a small inset from the left edge. AttemptLogin may
                // later prefix more text to this label.
                lbl_Version = new Label
                {
                    Text = "   " + o_Options.VersionLabelText,
                    TextColor = o_Options.LightText,
                    FontSize = 10,
                    HorizontalOptions = LayoutOptions.Start,
                    VerticalOptions = LayoutOptions.Center
                    
                };
                footer.Children.Add(lbl_Version,0,1);
                // The footer row and the footer are added only when neither hide option is set.
                // Otherwise the layout has no row at backgroundImageRow plus 3.
                if (!o_Options.HideFooters && !o_Options.HideFooterOnLoginPage)
                {
                    if (o_Options.BrandingName == "Yummys")
                    {
                        // One branding uses a fixed 75-unit footer row. All others size the row to
                        // the footer's content.
                        grid_PageLayout.RowDefinitions.Add(new RowDefinition() { Height = new GridLength(75, GridUnitType.Absolute) });
                    }
                    else {
                    grid_PageLayout.RowDefinitions.Add(new RowDefinition() { Height = new GridLength(1, GridUnitType.Auto) });
                    }
                    // The footer goes in the row after the form. With the iOS status bar, that is
                    // row 4, because every index is shifted by one.
                    grid_PageLayout.Children.Add(footer, 0, backgroundImageRow + 3);
                    if (backgroundImage != null)
                    {
                        // The background spans three rows starting at backgroundImageRow: the nav
                        // bar, the header and the form.
                        Grid.SetRowSpan(backgroundImage, 3);
                    }
                }
            #endregion
            #region Layout
			// Because && binds tighter than ||, the Windows case applies even when SimpleLoginPage
			// is set.
			if (o_Options.ShowNavBarMenu && o_Options.BrandingName != "Loungers" && !o_Options.SimpleLoginPage || Device.OS == TargetPlatform.Windows && o_Options.BrandingName != "Loungers")
			{
                // In this case grid_PageLayout, with its nav bar, header, form and optional footer
                // rows, becomes the page content.
                Content = grid_PageLayout;
			}
            else 
            {
				// Application 32 uses its own layout, with a nav bar row of 55 on iOS with a
				// status bar and 44 otherwise.
				if (o_Options.ApplicationId != (int)Enums.AppId.PROD_OMS) {
					// This grid has an auto-height row for the form and a star row for the login
					// image, split across columns of 10, 80 and 10 percent. At a width of 360 that
					// gives 36, 288 and 36 units.
					Grid temp = new Grid ();
					temp.RowDefinitions.Add (new RowDefinition (){ Height = new GridLength (1, GridUnitType.Auto) });
					temp.RowDefinitions.Add (new RowDefinition (){ Height = new GridLength (1, GridUnitType.Star) });
                    temp.ColumnDefinitions.Add(new ColumnDefinition() { Width = new GridLength(.1, GridUnitType.Star) });
                    temp.ColumnDefinitions.Add(new ColumnDefinition() { Width = new GridLength(.8, GridUnitType.Star) });
                    temp.ColumnDefinitions.Add(new ColumnDefinition() { Width = new GridLength(.1, GridUnitType.Star) });

					//make the login form hold more of the window, force space around
					StackView.Padding = new Thickness (10, 20, 10, 20); 
					// Made transparent so the page background colour shows through behind the form
					// in this layout.
					StackView.BackgroundColor = o_Options.Transparent;
					// The span is set before the stack is added. Because it is added with no
					// position, the stack sits in row 0 across all three columns.
					Grid.SetColumnSpan (StackView, 3);

					// The login image goes in the middle column of the star row, below the form,
					// with 15 units of side padding.
					temp.Children.Add (new Frame
						{
                            Padding = new Thickness(15, 0, 15, 0),
							HasShadow = false,
							Content = new Image { Source = o_Options.imgs_Login, HorizontalOptions = LayoutOptions.Center, Aspect = Aspect.AspectFit, VerticalOptions = LayoutOptions.End },
							BackgroundColor = Color.Transparent
						}, 1, 1);
					temp.Children.Add (StackView);
					Content = temp;
				} else {
					// Three rows: a fixed nav bar row of 55 or 44 units, an auto-height form row,
					// and a star row for the login image, over the same 10, 80 and 10 percent
					// columns.
					Grid outerGrid = new Grid();
					outerGrid.RowDefinitions.Add(new RowDefinition() { Height = new GridLength(Device.OS == TargetPlatform.iOS && o_Options.iOSStatusBar ? 55 : 44, GridUnitType.Absolute) });
					outerGrid.RowDefinitions.Add(new RowDefinition() { Height = new GridLength(1, GridUnitType.Auto) });
					outerGrid.RowDefinitions.Add(new RowDefinition() { Height = new GridLength(1, GridUnitType.Star) });
					outerGrid.ColumnDefinitions.Add(new ColumnDefinition() { Width = new GridLength(.1, GridUnitType.Star) });
					outerGrid.ColumnDefinitions.Add(new ColumnDefinition() { Width = new GridLength(.8, GridUnitType.Star) });
					outerGrid.ColumnDefinitions.Add(new ColumnDefinition() { Width = new GridLength(.1, GridUnitType.Star) });
					StackView.Padding = new Thickness (10, 20, 10, 20); 
					StackView.BackgroundColor = o_Options.Transparent;
					#region Footer Logo
					var footer2_Banner = new Frame
					{
						Padding = new Thickness(15, 0, 15, 0),
						HasShadow = false,
						Content = new Image { Source = o_Options.imgs_Login, HorizontalOptions = LayoutOptions.Center, Aspect = Aspect.AspectFit, VerticalOptions = LayoutOptions.End
						},
						BackgroundColor = Color.Transparent
					};
					// The login image goes in the middle column of the bottom row. Only the nav
					// bar and form rows span all three columns.
					outerGrid.Children.Add(footer2_Banner, 1, 2);
					#endregion
					// The form sits in row 1, below the back-navigation row, spanning the full
					// width.
					outerGrid.Children.Add(StackView, 0, 1);
					Grid.SetColumnSpan(StackView, 3);
					// In this layout the back arrow gets its own row 0 directly in the outer grid.
					// In the main layout it shares the nav bar row of grid_PageLayout instead.
					outerGrid.Children.Add(backNavigationGrid, 0, 0);
					Grid.SetColumnSpan(backNavigationGrid, 3);
					// The page content is this outer grid, so grid_PageLayout and the footer are
					// not shown.
					Content = outerGrid;
				}
            }
            #endregion
		}


        /// <summary>
        /// Pushes the forgot-password page onto this page's navigation stack. It passes a
        /// DataManager with the current options and the shared DataAccess, and null for the other
        /// arguments.
        /// </summary>
        private void ForgotPassword(object sender, EventArgs e)
        {
            Device.BeginInvokeOnMainThread(() =>
            {
                Navigation.PushAsync(new ForgotPassword(new DataManager(null, o_Options, null, null, DataAccess)));
                return;
            });
        }

        /// <summary>
        /// True only when both a username and a non-blank password are stored. A missing settings
        /// service counts as no account.
        /// </summary>
        public static bool HasAccountSaved()
        {
            // Resolves its own settings manager from DependencyService, because a static method
            // cannot use the instance's cached property. InitialiseForm calls it to decide whether
            // the back arrow is shown.
            ISettingsManager settingsManager = DependencyService.Get<ISettingsManager>();
            if (settingsManager == null)
            {
                return false;
            }
            String username = settingsManager.Load("BRAVATECMobileConsoleUsername");
            if (String.IsNullOrWhiteSpace(username))
            {
                return false;
            }
            // The password is stored per username, so it is loaded with the name just read and not
            // with a fixed key.
            String password = settingsManager.LoadPassword(username);
            return !String.IsNullOrWhiteSpace(password);
        }

        /// <summary>
        /// Guest sign-in follows the same path as the sign-in button, with the same connection
        /// check and form disabling, but uses fixed credentials instead of the entry fields.
        /// </summary>
        void Tap_Guest_Tapped(object sender, EventArgs e)
        {
            #region No internet
            if (SettingsManager.InternetConnectionStatus() == "no connection")
            {
                Device.BeginInvokeOnMainThread(() =>
                {
                    DisplayAlert("No internet connection", "You must have an internet connection to use this app", "OK");
                    return;
                });
            }
            #endregion
            else
            {
                #region Clicked the button
                ToggleFormEnabled(false);
                // Remember-me is turned off, so LoginSuccess saves empty strings and the guest
                // credentials are never stored. Any login saved earlier is also cleared.
                sw_Remember.IsToggled = false;
                // AttemptLogin compares against this exact pair to set SampleAppView, which makes
                // LoginSuccess build guest options.
                string username = "guestuser";
                string password = "gupass";
                // The guest credentials are constants and never empty, so this check always goes
                // on to AttemptLogin.
                if (username.Trim().Length == 0 && password.Trim().Length == 0)
                {
                    LoginFailed();
                }
                else
                {
                    AttemptLogin(username, password);
                }
                #endregion
            }

        }
        /// <summary>
        /// Called by the button, by pressing return in the password field and by the auto-login
        /// timer. The form is disabled before any request, so a second attempt cannot start until
        /// LoginFailed enables it again.
        /// </summary>
        void btn_SignIn_Clicked(object sender, EventArgs e)
        {
            #region No internet
            if (SettingsManager.InternetConnectionStatus() == "no connection")
            {
                Device.BeginInvokeOnMainThread(() =>
                {
                    DisplayAlert("No internet connection", "You must have an internet connection to use this app", "OK");
                    return;
                });
            }
            #endregion
            else
            {
                #region Clicked the button
                ToggleFormEnabled(false);
                // Null text becomes an empty string, so the Trim calls below cannot throw.
                string username = e_Username.Text != null ? e_Username.Text : "";
                string password = e_Password.Text != null ?  e_Password.Text : "";
                // The attempt is rejected only when both fields are blank. A blank username with a
                // password, or the other way round, is still sent to the server.
                if (username.Trim().Length == 0 && password.Trim().Length == 0)
                {
                    LoginFailed();
                }
                else
                {
                    AttemptLogin(username, password);
                }
                #endregion
            }
        }
        /// <summary>
        /// Sends the Authenticate request, and LoginCompleted receives the reply. Both parameters
        /// default to empty, which lets the retry path call it with no arguments.
        /// </summary>
        void AttemptLogin(string s_Username = "", string s_Password = "")
        {
            #region Login
            // Against a development service URL, "T - " is added to the version label. Each
            // attempt adds it again, so retries prepend it more than once.
            if(DataAccess != null && DataAccess.WEBSERVICE_URL.ToLower().Contains("servicesdev"))
            {
                lbl_Version.Text = "T - " + lbl_Version.Text;
            }
            // Empty arguments fall back to the entry fields, which is how the parameterless retry
            // call works.
            if (s_Username == "") s_Username = e_Username.Text != null ? e_Username.Text : "";
            if (s_Password == "") s_Password = e_Password.Text != null ? e_Password.Text : "";
            // True only when the exact guest pair is sent. LoginSuccess later reads this to choose
            // GuestOptions.
            o_Options.SampleAppView = (s_Username == "guestuser" && s_Password == "gupass");
            // The device token is read from settings. If it is missing or loading fails, an empty
            // string is sent.
            string s_DeviceToken = "";
            try
            {
                s_DeviceToken = SettingsManager.Load("UserToken");
            }
            catch
            {
            }
			// Any platform other than Android, Windows or WinPhone is reported as "Apple".
			string osType = Device.OS.ToString() == "Android" ? "Android" : "Apple";
			// Windows and WinPhone override the default chosen above. Android stays "Android", and
			// any other platform is sent as "Apple".
			if (Device.OS == TargetPlatform.Windows)
				osType = "Windows";
			if (Device.OS == TargetPlatform.WinPhone)
				osType = "Windows Phone";
            // Authenticate receives the credentials, device token, platform, application id and
            // version text. Its reply goes to LoginCompleted.
            DataAccess.GetData("Authenticate", new List<Param>()
                {
                    new Param("Username", s_Username),
                    new Param("Password", s_Password), 
                    new Param("DeviceIdentifier", s_DeviceToken), 
					new Param("DeviceType", osType)
					, new Param("ApplicationId", o_Options.ApplicationId)
					, new Param("Version", o_Options.VersionLabelText)
                }, LoginCompleted);
            #endregion
        }
        /// <summary>
        /// Resets the opacity that auto login set to zero, enables the form again and shows an
        /// alert. It is queued on the main thread because it is called from service callback
        /// threads.
        /// </summary>
        public void LoginFailed(String reason = null)
        {
            Device.BeginInvokeOnMainThread(() =>
                {
                    e_Username.Opacity = 1;
                    e_Password.Opacity = 1;
                    lbl_Remember.Opacity = 1;
                    lbl_Guest.Opacity = 1;
                    sw_Remember.Opacity = 1;
                    btn_SignIn.Opacity = 1;

                    ToggleFormEnabled(true);
                    // After a failed login with remember-me on, the stored details are wiped. This
                    // stops a bad saved password from being retried on every launch.
                    if (sw_Remember.IsToggled)
                    {
                        // The stored username is read again here instead of using the entry text,
                        // so the password is cleared under the same name it was saved with.
                        String username = SettingsManager.Load("BRAVATECMobileConsoleUsername");
                        if (!String.IsNullOrWhiteSpace(username))
                        {
                            SettingsManager.Save("BRAVATECMobileConsoleUsername", "");
                            SettingsManager.SavePassword(username, "");
                        }
                    }
                    // Without a reason, the default message about checking the username and
                    // password is shown. The callers shown here pass no reason.
                    DisplayAlert("Log in Failed", reason ?? "Please check that your username and password are correct.", "OK");
                });
        }
        /// <summary>
        /// The username, password and sign-in button are disabled. The other controls are hidden,
        /// and the spinner is shown while a request is in progress. The forgot-password link and
        /// back arrow are changed only when the options enable them.
        /// </summary>
        void ToggleFormEnabled(bool Enabled)
        {
            // Queued on the main thread because it is also called from flows that start on service
            // callbacks, and controls must be changed on the UI thread.
            Device.BeginInvokeOnMainThread(() =>
                {
                    e_Username.IsEnabled = Enabled;
                    e_Password.IsEnabled = Enabled;
                    btn_SignIn.IsEnabled = Enabled;

                    if (o_Options.ShowForgottenPassword)
                    {
                        forgotPasswordGrid.IsVisible = Enabled;
                        if(btn_ForgottenPassword != null)
                        {
                            btn_ForgottenPassword.IsEnabled = Enabled;
                        }
                    }
                    if (o_Options.HasLandingPage)
                    {
                        // The back arrow is hidden during a request and shown again afterwards
                        // only in landing-page apps. Otherwise its visibility from InitialiseForm
                        // is left as it was.
                        backNavigationGrid.IsVisible = Enabled;
                    }
                    sw_Remember.IsVisible = Enabled;
                    lbl_Remember.IsVisible = Enabled;
                    lbl_Guest.IsVisible = Enabled;
                    // The spinner frame and the form controls always have opposite visibility.
                    fr_Loading.IsVisible = !Enabled;
                    ai_LoggingIn.IsRunning = !Enabled;
                });
        }
        /// <summary>
        /// Handles the Authenticate reply. A non-blank session id continues the chain, a blank one
        /// fails the login, and an exception either retries or fails.
        /// </summary>
        void LoginCompleted(IAsyncResult result)
        {
            #region Get SessionId returned
            try
            {
                // GetObject reads the typed reply from the async result. Any error it raises,
                // including a connection failure, is handled by the catch below.
                StringResult SessionID = DataAccess.GetObject<StringResult>(result);
                // A blank session id means the credentials were rejected.
                if (!String.IsNullOrWhiteSpace(SessionID.Value))
                {
                    #region Received SessionID
                    s_SessionId = SessionID.Value;
                    DataAccess.GetData("GetUserSession", new List<Param>()
                        {
                            new Param("Session", s_SessionId)
                        }, GetUserSessionCompleted);
                    #endregion
                }
                else
                {
                    #region Failed Login
                    Device.BeginInvokeOnMainThread(() =>
                        {
                            // This LoginFailed call is already queued on the main thread, and
                            // LoginFailed queues its own work again. The alert therefore shows one
                            // dispatch later.
                            LoginFailed();
                        });
                    #endregion
                }
            }
            catch (Exception ex)
            {
                #region Failed to connect
                // Only this one exception message triggers a retry, and there are at most 5
                // retries. Each retry calls AttemptLogin with no arguments, so it re-reads the
                // username and password from the entry fields. The counter is never reset, so the
                // retry limit covers the whole life of the page.
                if (ex.Message == "Error writing headers" && i_LoginRetry < 5)
                {
                    //max 5 retries
                    i_LoginRetry += 1;
                    // Because the arguments default to empty, a guest login that retries here uses
                    // whatever is in the entry fields, not the guest credentials.
                    AttemptLogin();
                }
                else
                {
                    Device.BeginInvokeOnMainThread(() =>
                    {
                        LoginFailed();
                    });
                }
                #endregion
            }
            #endregion
        }
        /// <summary>
        /// Uses the session to find out which kind of user signed in, then starts either the
        /// multi-user chain or the single-user lookup.
        /// </summary>
        void GetUserSessionCompleted(IAsyncResult result)
        {
            #region Get User session
            try
            {
                // Any exception here, including a session-expired error, goes to
                // GenericFaultHandling instead of LoginFailed, so the form is not re-enabled.
                SessionObject User = DataAccess.GetObject<SessionObject>(result);
                if (User != null)
                {
                    // A multi-user account takes precedence over a single id. If neither id is
                    // positive, or User is null, nothing more happens and the form stays disabled
                    // with the spinner running.
                    if (User.MultiUserId > 0)
                    {
                        // Id values are sent with an explicit "int" type through this Param
                        // overload. Other calls in the chain use the two-argument form.
                        DataAccess.CallProcedure(s_SessionId, "GetMultiUser", new List<Param>()
                        {
                            new Param("MultiUserId", "int", User.MultiUserId)
                        }, GetMultiUserCompleted);
                    }
                    else if (User.SingleId > 0)
                    {
                        // The single-user path has one step and goes straight to LoginSuccess from
                        // GetSingleUserCompleted.
                        DataAccess.CallProcedure(s_SessionId, "GetSingleUser", new List<Param>()
                        {
                            new Param("SingleId", "int", User.SingleId)
                        }, GetSingleUserCompleted);
                    }
                }
            }
            catch (Exception ex)
            {
                GenericFaultHandling(ex);
            }
            #endregion
        }
        void GetMultiUserCompleted(IAsyncResult result)
        {
            try
            {
                List<MultiUser> lo_Multi = DataAccess.GetList<MultiUser>(result);
                // The chain continues only when exactly one user is returned. Otherwise it stops
                // silently and the form stays disabled.
                if (lo_Multi.Count == 1)
                {
                    // The base row is copied field by field into MultiUserExtended. That type has
                    // extra members, such as Position, HasDescendants and the Show flags, which
                    // the later steps of the chain fill in.
                    mu_MultiUser = new MultiUserExtended
                    {
                        Active = lo_Multi[0].Active,
                        Admin = lo_Multi[0].Admin,
                        AmendDate = lo_Multi[0].AmendDate,
                        AmendId = lo_Multi[0].AmendId,
                        AppraisalAdmin = lo_Multi[0].AppraisalAdmin,
                        AuthorisationAdmin = lo_Multi[0].AuthorisationAdmin,
                        CompanyAdmin = lo_Multi[0].CompanyAdmin,
                        ComplaintsAdmin = lo_Multi[0].ComplaintsAdmin,
                        CreateDate = lo_Multi[0].CreateDate,
                        CreateId = lo_Multi[0].CreateId,
                        CustomCourseCreator = lo_Multi[0].CustomCourseCreator,
                        DateofBirth = lo_Multi[0].DateofBirth,
                        Directory_Bio = lo_Multi[0].Directory_Bio,
                        Directory_Position_Id = lo_Multi[0].Directory_Position_Id,
                        DivisionId = lo_Multi[0].DivisionId,
                        DocumentsAdmin = lo_Multi[0].DocumentsAdmin,
                        Email = lo_Multi[0].Email,
                        EnforcementLiaisonAdmin = lo_Multi[0].EnforcementLiaisonAdmin,
                        EnquiriesAdmin = lo_Multi[0].EnquiriesAdmin,
                        ExternalReference = lo_Multi[0].ExternalReference,
                        ExternalReference2 = lo_Multi[0].ExternalReference2,
                        FailedLoginCount = lo_Multi[0].FailedLoginCount,
                        Firstname = lo_Multi[0].Firstname,
                        Gender = lo_Multi[0].Gender,
                        HomeAddress1 = lo_Multi[0].HomeAddress1,
                        HomeAddress2 = lo_Multi[0].HomeAddress2,
                        HomeAddress3 = lo_Multi[0].HomeAddress3,
                        HomeTown = lo_Multi[0].HomeTown,
                        HomeCounty = lo_Multi[0].HomeCounty,
                        HomePostcode = lo_Multi[0].HomePostcode,
                        Image_Id = lo_Multi[0].Image_Id,
                        IncidentAdmin = lo_Multi[0].IncidentAdmin,
                        Include_In_Directory = lo_Multi[0].Include_In_Directory,
                        Initials = lo_Multi[0].Initials,
                        LastLogin = lo_Multi[0].LastLogin,
                        LeaveDate = lo_Multi[0].LeaveDate,
                        LockoutDateTime = lo_Multi[0].LockoutDateTime,
                        MenuSelector = lo_Multi[0].MenuSelector,
                        Mobile = lo_Multi[0].Mobile,
                        MultiId = lo_Multi[0].MultiId,
                        MultiUserId = lo_Multi[0].MultiUserId,
                        NINumber = lo_Multi[0].NINumber,
                        PositionId = lo_Multi[0].PositionId,
                        QuestionBankTool = lo_Multi[0].QuestionBankTool,
                        ReminderAnswer = lo_Multi[0].ReminderAnswer,
                        ReminderQuestion = lo_Multi[0].ReminderQuestion,
                        ResetPassword = lo_Multi[0].ResetPassword,
                        ResitAdmin = lo_Multi[0].ResitAdmin,
                        RolesAdmin = lo_Multi[0].RolesAdmin,
                        Segment = lo_Multi[0].Segment,
                        ShowReports = lo_Multi[0].ShowReports,
                        SiteId = lo_Multi[0].SiteId,
                        StaffId = lo_Multi[0].StaffId,
                        StartDate = lo_Multi[0].StartDate,
                        Start_Visible = lo_Multi[0].Start_Visible,
                        Surname = lo_Multi[0].Surname,
                        TCsConfirmed = lo_Multi[0].TCsConfirmed,
                        Telephone = lo_Multi[0].Telephone,
                        Title = lo_Multi[0].Title,
                        TrainingRecordAdmin = lo_Multi[0].TrainingRecordAdmin,
                        UserName = lo_Multi[0].UserName,
                        VirtualUser = lo_Multi[0].VirtualUser,
                        School = lo_Multi[0].School
                    };

                    // A null PositionId is sent as 0, so the position lookup still runs and the
                    // chain continues.
                    DataAccess.CallProcedure(s_SessionId, "GetPosition", new List<Param>()
                    {
                        new Param("PositionId", mu_MultiUser.PositionId.HasValue ? mu_MultiUser.PositionId.Value : 0)
                    }, GetPositionCompleted);
                }
            }
            catch (Exception ex)
            {
                GenericFaultHandling(ex);
            }
        }
        void GetPositionCompleted(IAsyncResult result)
        {
            try
            {
                List<Position> PosList = DataAccess.GetList<Position>(result);
                // Position text is set only when exactly one match comes back. The chain carries
                // on either way.
                if (PosList.Count == 1)
                {
                    // Position stores the description text. With zero or several rows it keeps its
                    // default.
                    mu_MultiUser.Position = PosList[0].Description;
                }
                // The next step loads the user's direct descendants in the hierarchy, keyed by
                // both the multi id and the multi-user id.
                DataAccess.CallProcedure(s_SessionId, "GetDirectDescendants", new List<Param>()
                        {
                            new Param("MultiId", mu_MultiUser.MultiId), 
                            new Param("MultiUserId", mu_MultiUser.MultiUserId)
                        }, GetDirectDescendantsCompleted);
            }
            catch (Exception ex)
            {
                GenericFaultHandling(ex);
            }
        }
        void GetDirectDescendantsCompleted(IAsyncResult result)
        {
            try
            {
                List<Base_MultiUsersHierarchyInfoLiteExtended> HierarchyInfoMultiUsers = DataAccess.GetList<Base_MultiUsersHierarchyInfoLiteExtended>(result);
                // True when at least one direct descendant is returned. For example, two rows set
                // it true and zero rows set it false.
                mu_MultiUser.HasDescendants = HierarchyInfoMultiUsers.Count > 0;
                DataAccess.CallProcedure(s_SessionId, "GetGenericConfig", new List<Param>()
                    {
                        new Param("Parent_Id", mu_MultiUser.MultiId),
                        new Param("Table_Id", 1)
                    }, GetGenericConfigTableInfoCompleted);
            }
            catch (Exception ex)
            {
                GenericFaultHandling(ex);
            }
        }
        void GetGenericConfigTableInfoCompleted(IAsyncResult result)
        {
            try
            {
                // This list is the multi-level configuration, table 1 keyed by the multi id.
                // GetMultiUserFeaturesCompleted may later add an entry to it.
                mu_MultiUser.GenericConfigMultiLevel = DataAccess.GetList<Generic_Configuration>(result);
                // The position-level config (table 43) is fetched only when a position is set.
                // Both paths then go on to the site descendants check.
                if (mu_MultiUser.PositionId.HasValue)
                {
                    DataAccess.CallProcedure(s_SessionId, "GetGenericConfig", new List<Param>()
                    {                    
                        new Param("Parent_Id", mu_MultiUser.PositionId),
                        new Param("Table_Id", 43)
                    }, GetGenericConfigMultiLevelCompleted);
                }
                else
                {
                    DataAccess.CallProcedure(s_SessionId, "MultiUserHasSiteDescendants", new List<Param>()
                        {
                            new Param("MultiUserId", mu_MultiUser.MultiUserId), 
                        }, CheckForSiteStatsReturned);
                }
            }
            catch (Exception ex)
            {
                GenericFaultHandling(ex);
            }
        }
        void GetGenericConfigMultiLevelCompleted(IAsyncResult result)
        {
            try
            {
                // This list is stored separately from the multi-level list and loaded with
                // PositionId as its parent.
                mu_MultiUser.GenericConfigPosition = DataAccess.GetList<Generic_Configuration>(result);
                DataAccess.CallProcedure(s_SessionId, "MultiUserHasSiteDescendants", new List<Param>()
                        {
                            new Param("MultiUserId", mu_MultiUser.MultiUserId), 
                        }, CheckForSiteStatsReturned);
            }
            catch (Exception ex)
            {
                GenericFaultHandling(ex);
            }
        }
        private void CheckForSiteStatsReturned(IAsyncResult result)
        {
            try
            {
                // HasSiteDescendants is set only from a single result row and is true only when
                // that row's value is exactly 1. Any other count leaves the default.
                List<MultiUserHasSiteDescendantsResult> Descendants = DataAccess.GetList<MultiUserHasSiteDescendantsResult>(result);
                if (Descendants.Count == 1)
                {
                    mu_MultiUser.HasSiteDescendants = Descendants[0].HasSiteDescendants == 1;
                }
                // The next step loads the multi record, which is used for the manager-only
                // certificates flag.
                DataAccess.CallProcedure(s_SessionId, "Get_Multi", new List<Param>()
                    {
                            new Param("MultiId", mu_MultiUser.MultiId)
                    }, GetMultiCompleted);
            }
            catch (Exception ex)
            {
                GenericFaultHandling(ex);
            }
        }
        void GetMultiCompleted(IAsyncResult result)
        {
            try
            {
                List<Multi> multi = DataAccess.GetList<Multi>(result);
                // The flag is set only for a single Multi row whose value is exactly 1.
                if (multi.Count == 1 && multi[0].ManagerOnlyOnlineCerts.HasValue && multi[0].ManagerOnlyOnlineCerts.Value == 1)
                {
                    mu_MultiUser.ManagerOnlyCerts = true;
                }
                // The event-trainer lookup uses an inline callback. Both its success and catch
                // paths go on to the feature check, so an error in this step does not stop the
                // login.
                DataAccess.CallProcedure(s_SessionId, "Get_EventTrainer", new List<Param>()
                    {
                            new Param("MultiId", mu_MultiUser.MultiId),
                            new Param("MultiUserId", mu_MultiUser.MultiUserId)
                    }, (ar) =>
                    {
                        try
                        {
                            List<EventTrainer> trainer = DataAccess.GetList<EventTrainer>(ar);
                            // The null-conditional comparison is false for a null list, so a null
                            // or empty result leaves the trainer button off. Only the first
                            // trainer's id is kept.
                            if (trainer?.Count > 0)
                            {
                                mu_MultiUser.ShowEventTrainerButton = true;
                                mu_MultiUser.EventTrainerId = trainer[0].EventTrainerId;
                            }
                            DataAccess.CallProcedure(s_SessionId, "CheckMultiUserFeatures", new List<Param>()
                            {
                                    new Param("MultiUserId", mu_MultiUser.MultiUserId)
                            }, GetMultiUserFeaturesCompleted);
                        }
                        catch (Exception ex)
                        {
                            DataAccess.CallProcedure(s_SessionId, "CheckMultiUserFeatures", new List<Param>()
                            {
                                    new Param("MultiUserId", mu_MultiUser.MultiUserId)
                            }, GetMultiUserFeaturesCompleted);
                        }
                    });
            }
            catch (Exception ex)
            {
                GenericFaultHandling(ex);
            }
        }
        void GetMultiUserFeaturesCompleted(IAsyncResult result)
        {
            try
            {
                var features = DataAccess.GetList<CheckMultiUserFeatureResult>(result);
                // Each feature row with Applicable equal to 1 turns on its matching flag. Flags
                // are never set back to false here, and rows with other names are ignored.
                foreach (CheckMultiUserFeatureResult feature in features)
                {
                    if (feature.FeatureName == "Incidents" && feature.Applicable == 1)
                    {
                        mu_MultiUser.ShowIncidentsButton = true;
                    }
                    if (feature.FeatureName == "Surveys" && feature.Applicable == 1)
                    {
                        mu_MultiUser.ShowSurveysButton = true;
                    }
                    if (feature.FeatureName == "Appraisals" && feature.Applicable == 1)
                    {
                        mu_MultiUser.ShowAppraisalsButton = true;
                        if (mu_MultiUser.GenericConfigMultiLevel != null)
                        {
                            // The appraisals feature adds config key 415 with value "1" only when
                            // no entry with that key exists, so an existing server value is kept
                            // as it is.
                            if (mu_MultiUser.GenericConfigMultiLevel.Count(c => c.Generic_Configuration_Key_Id == (int)GenericKeys.Appraisals) == 0)
                            {
                                mu_MultiUser.GenericConfigMultiLevel.Add(new Generic_Configuration { Generic_Configuration_Key_Id = (int)GenericKeys.Appraisals, Generic_Configuration_Table_Id = 1, Value = "1", Parent_Id = mu_MultiUser.MultiId });
                            }
                        }
                    }
                    if (feature.FeatureName == "Authorisations" && feature.Applicable == 1)
                    {
                        mu_MultiUser.ShowAuthorisationsButton = true;
                    }
                    if (feature.FeatureName == "Social Learning Reviewer" && feature.Applicable == 1)
                    {
                        mu_MultiUser.IsSocialLearningReviewer = true;
                    }
                    if (feature.FeatureName == "Staff Appraisals" && feature.Applicable == 1)
                    {
                        mu_MultiUser.ShowStaffAppraisalsButton = true;
                    }
                }
                // Notification bubble counts are loaded for this user and application and stored
                // on the user object in the next step.
                DataAccess.CallProcedure(s_SessionId, "Get_MultiUser_Notification_Bubble_Counts", new List<Param>()
                {
                    new Param("MultiUserId", mu_MultiUser.MultiUserId),
                    new Param("Application_Id", o_Options.ApplicationId)
                }, GetNotificationStatusCompleted);
            }
            catch (Exception ex)
            {
                GenericFaultHandling(ex);
            }
        }
        void GetNotificationStatusCompleted(IAsyncResult result)
        {
            try
            {
                var countStatuses = DataAccess.GetList<NotificationBubble>(result);
                mu_MultiUser.NotificationBubbles = countStatuses;

                // The final configuration query filters only by key id and parent MultiId, leaving
                // the id and table id null. Its rows are then searched for a branding options
                // type.
                DataAccess.CallProcedure(s_SessionId, "Get_Generic_Configuration", new List<Param>()
                {
                    new Param("Id", null),
                    new Param("Generic_Configuration_Table_Id", null),
                    new Param("Generic_Configuration_Key_Id", 485),
                    new Param("Parent_Id", mu_MultiUser.MultiId)
                }, (ar) => 
                {
                    try
                    {
                        List<Generic_Configuration> Geconf = DataAccess.GetList<Generic_Configuration>(ar);
                        // Starts as the options' LoginPageType. It is replaced only when a
                        // matching setting names a key found in dic_SettingsFile.
                        Type logintype = o_Options.LoginPageType;
                        // With a single row or none, this block is skipped and the default
                        // LoginPageType from the options is used.
                        if (Geconf.Count > 1)
                        {
                            // Only values containing '~' are read. The part before the last '~' is
                            // looked up as a key in dic_SettingsFile, and the last part must equal
                            // the user's position, site or division id, depending on the table id.
                            // For example, "Brand~12" on table 43 matches only a user whose
                            // PositionId is 12.
                            foreach (Generic_Configuration Sett in Geconf.Where(w => w.Value.Contains("~")))
                            {
                                // The lookup key is the first segment and the id is the last. With
                                // "A~B~7", "A" is looked up, "7" is compared against the user's id
                                // and "B" is not used.
                                List<string> l_ids = Sett.Value.Split('~').ToList();
                                // Always true here, because only values containing '~' reach this
                                // point, and splitting such a value gives at least two parts.
                                if (l_ids.Count > 1)
                                {
                                    switch (Sett.Generic_Configuration_Table_Id)
                                    {
                                        case 43:
                                            // ToString on a nullable int with a value gives its
                                            // plain digits, so a PositionId of 12 matches a last
                                            // segment of exactly "12", with no padding or spaces.
                                            if (mu_MultiUser.PositionId.HasValue && l_ids.Last() == mu_MultiUser.PositionId.ToString())
                                            {
                                                var loginsettings = o_Options.dic_SettingsFile.FirstOrDefault(f => f.Key == l_ids.First());
                                                // FirstOrDefault on a dictionary returns a default
                                                // pair whose Key is null when nothing matches.
                                                // Continue moves on to the next setting and leaves
                                                // logintype unchanged.
                                                if (loginsettings.Key == null)
                                                {
                                                    continue;
                                                }
                                                logintype = loginsettings.Value;
                                            }
                                            break;
                                        case 50:
                                            if (mu_MultiUser.SiteId.HasValue && l_ids.Last() == mu_MultiUser.SiteId.ToString())
                                            {
                                                var loginsettings = o_Options.dic_SettingsFile.FirstOrDefault(f => f.Key == l_ids.First());
                                                if (loginsettings.Key == null)
                                                {
                                                    continue;
                                                }
                                                logintype = loginsettings.Value;
                                            }
                                            break;
                                        // Any table id other than 43 or 50 is matched against
                                        // DivisionId.
                                        default:
                                            if (mu_MultiUser.DivisionId.HasValue && l_ids.Last() == mu_MultiUser.DivisionId.ToString())
                                            {
                                                var loginsettings = o_Options.dic_SettingsFile.FirstOrDefault(f => f.Key == l_ids.First());
                                                // Unlike the other two cases, a missing key here
                                                // skips the assignment and falls through to break,
                                                // with the same result of leaving logintype
                                                // unchanged.
                                                if (loginsettings.Key != null)
                                                {
                                                    logintype = loginsettings.Value;
                                                }
                                            }
                                            break;
                                    }
                                }
                            }
                        }
                        // When several settings match, the last match in the list wins, because
                        // each match overwrites logintype.
                        LoginSuccess(logintype);
                    }
                    catch (Exception ex)
                    {
                        GenericFaultHandling(ex);
                    }
                });
            }
            catch (Exception ex)
            {
                GenericFaultHandling(ex);
            }
        }
        void GetSingleUserCompleted(IAsyncResult result)
        {
            try
            {
                // Each row is read as the Single type from the shared Forms library, named in full
                // to avoid clashing with System.Single.
                List<Bravatec.Xamarin.Forms.Single> su_s = DataAccess.GetList<Bravatec.Xamarin.Forms.Single>(result);
                // Only exactly one single-user row leads to success. Any other count stops
                // silently.
                if (su_s.Count == 1)
                {
                    // Stored before LoginSuccess so that the success event args can carry it. On
                    // this path mu_MultiUser stays null.
                    s_SingleUser = su_s[0];
                    LoginSuccess();
                }
            }
            catch (Exception ex)
            {
                GenericFaultHandling(ex);
            }
        }
        /// <summary>
        /// Builds the options the app runs with from here on, saves or clears the credentials, then
        /// raises the success event. All of this runs on the main thread.
        /// </summary>
        void LoginSuccess(Type appSettings = null)
        {
            Device.BeginInvokeOnMainThread(() =>
            {
                // SampleAppView is set in AttemptLogin from the guest credentials. Guests always
                // get GuestOptions, and any branding chosen from the server settings is ignored.
                if (o_Options.SampleAppView)
                {
                    //Set the options correctly                
                    o_Options = new GuestOptions(o_Options.LoginPageType);
                }
                else
                {
                    // A new Options instance is created from the matched branding type, falling
                    // back to LoginPageType. The type needs a public parameterless constructor, or
                    // Activator throws here.
                    o_Options = (Options)Activator.CreateInstance(appSettings ?? o_Options.LoginPageType);
                }
                // Both values start empty, and these empty values are what gets saved when
                // remember-me is off.
                string username = "";
                String password = "";
                // When remember-me is off, the username and password are saved as empty strings.
                // This clears any login saved earlier, so the next launch will not sign in
                // automatically.
                if (sw_Remember.IsToggled)
                {
                    // The entry text is saved, not the arguments given to AttemptLogin. A retry
                    // therefore saves exactly what is in the fields.
                    username = e_Username.Text;
                    password = e_Password.Text;                                     
                }
                // The save has to happen before the event is raised, because HasAccountSaved reads
                // these same keys.
                SettingsManager.Save("BRAVATECMobileConsoleUsername", username);
                SettingsManager.SavePassword(username, password);
                // The args carry the new o_Options, so subscribers receive the guest or branded
                // options rather than the ones passed to the constructor.
                OnLoginSuccessful(new LoginSuccessfulEventArgs{ SessionId = s_SessionId, MultiUserInfo = mu_MultiUser, SingleUserInfo = s_SingleUser, options=o_Options });
            });
        }
        protected virtual void OnLoginSuccessful(LoginSuccessfulEventArgs e)
        {
            // The delegate is copied to a local first, so the null check and the call use the same
            // value even if handlers change between them.
            EventHandler<LoginSuccessfulEventArgs> handler = LoginSuccessful;
            if (handler != null)
                handler(this, e);
        }
        /// <summary>
        /// "Session has expired." is the only error that rebuilds the app. It installs a fresh
        /// Login page, wrapped in Landing when the app uses a landing page, as the new main page.
        /// Any other error only shows an alert, and the form stays disabled.
        /// </summary>
        private void GenericFaultHandling(Exception ex)
        {
            if (ex.Message == "Session has expired.")
            {
                Device.BeginInvokeOnMainThread(async () =>
                {
                    // The alert is awaited before the main page is replaced, so the user sees it
                    // on this page first.
                    await DisplayAlert("Error", ex.Message, "OK");
                    Page newMainPage;
                    // The current o_Options is passed on, which after a success may already be the
                    // branded or guest options.
                    Login login = new Login(o_Options);
                    // The replacement page's success handler pushes NavCtr modally. Its
                    // DataManager uses the session and user objects from the event args, this
                    // page's o_Options field and a null last argument.
                    login.LoginSuccessful += (object sender, LoginSuccessfulEventArgs e) =>
                    {
                        Device.BeginInvokeOnMainThread(() =>
                        {
                            login.Navigation.PushModalAsync(new NavCtr(new DataManager(e.SessionId, o_Options, e.MultiUserInfo, e.SingleUserInfo, null)));
                            return;
                        });
                    };
                    newMainPage = login;
                    if (o_Options.HasLandingPage)
                    {
                        newMainPage = new Landing(login);
                    }
                    // The fresh page, or its Landing wrapper, is placed inside a new
                    // NavigationPage. This is what lets the success handler push the next page
                    // through login.Navigation.
                    Application.Current.MainPage = new NavigationPage(newMainPage);
                });
            }
            else
            {
                Device.BeginInvokeOnMainThread(() =>
                {
                    // Other errors show only an alert. The form stays disabled with the spinner
                    // running, because nothing here re-enables it.
                    DisplayAlert("Error", ex.Message, "OK");
                });
            }
        }
	}
}
