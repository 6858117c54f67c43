/*
 * Asks the service to reset the password for a username typed on a page that has no session.
 * Pressing Return in the entry and tapping the button both run Btn_Reset_Clicked. It checks the
 * entry, disables the button, shows the loader and sends "ResetPassword" through
 * DataManager.DataAccess.GetData. ResetPasswordCompleted reads the count the service sends back
 * and restores the button and loader on the main thread. It then either reports success and goes
 * back a page or says the username was not found; a failure to read the answer gives a server
 * alert instead.
 */
using System;
using System.Collections.Generic;
using Bravatec.Xamarin.Forms;
using Bravatec.Xamarin.Forms.Menu;
using Xamarin.Forms;

namespace Bravatec.Xamarin.Shell
{
    /// <summary>
    /// Page opened from the login page's "Forgot password?": the user gives their username and
    /// the service is asked to reset that account's password. There is no session yet, so the
    /// request is a data method ("ResetPassword") rather than a procedure.
    /// </summary>
    public class ForgotPassword : MenuContainerPage
    {
        #region Fields
        /// <summary>
        /// Kept from the constructor; it supplies both the look (Options) and the link to the
        /// service (DataAccess).
        /// </summary>
        private DataManager DataManager;
        private Entry e_Username;
        private BackgroundButton btn_Reset;
        /// <summary>
        /// Hidden until a request is sent, and hidden again when its answer or its failure comes
        /// back.
        /// </summary>
        private ActivityIndicator ai_Loading;
        #endregion

        #region Constructor
        /// <summary>
        /// Builds the page for the login page's options and service link (the DataManager has no
        /// session and no user).
        /// </summary>
        public ForgotPassword(DataManager dataManager) : base(false)
        {
            DataManager = dataManager;

            Title = "Forgot Password";
            BackgroundColor = DataManager.Options.LoginPageBackground;

            NavigationPage.SetHasBackButton(this, DataManager.Options.ShowNavbarButtons);
            NavigationPage.SetHasNavigationBar(this, DataManager.Options.ShowNavBarMenu);

            StackLayout sl_Body = new StackLayout { Padding = new Thickness(20, 30, 20, 20), Spacing = 15 };

            sl_Body.Children.Add(new Label
            {
                Text = "Please enter your username and we will reset your password.",
                TextColor = DataManager.Options.DarkText,
                FontFamily = DataManager.Options.TextFamily,
                FontSize = DataManager.Options.SecondaryTextSize,
                HorizontalTextAlignment = TextAlignment.Center
            });

            e_Username = new NoAutoCorrectEntry
            {
                Placeholder = "Username",
                FontSize = DataManager.Options.LoginEntryTextSize,
                BackgroundColor = DataManager.Options.LoginEntryBackground,
                TextColor = DataManager.Options.LoginUPEntry,
                PlaceholderColor = DataManager.Options.PlaceholderTextColour,
                HeightRequest = DataManager.Options.LoginEntryHeight
            };
            // Completed fires when the user finishes the entry (Return on the keyboard), so the
            // request can be sent without tapping the button; both events share one handler, which
            // ignores its sender and arguments.
            e_Username.Completed += Btn_Reset_Clicked;
            sl_Body.Children.Add(e_Username);

            btn_Reset = new BackgroundButton
            {
                Text = "Reset Password",
                FontFamily = DataManager.Options.TextFamily,
                FontSize = DataManager.Options.LargeTextSize,
                FontAttributes = FontAttributes.Bold,
                BackgroundColor = DataManager.Options.MainButtonBackground,
                TextColor = DataManager.Options.MainButtonText,
                BorderRadius = DataManager.Options.MainButtonBorders
            };
            btn_Reset.Clicked += Btn_Reset_Clicked;
            sl_Body.Children.Add(btn_Reset);

            ai_Loading = new ActivityIndicator { IsVisible = false, IsRunning = false, WidthRequest = 30, HeightRequest = 30, HorizontalOptions = LayoutOptions.Center };
            sl_Body.Children.Add(ai_Loading);

            Content = new ScrollView { Content = sl_Body };
        }
        #endregion

        #region Reset
        /// <summary>
        /// Sends the request only when the entry holds more than whitespace; a blank name shows an
        /// alert and stops before anything is disabled. The name is trimmed before it is sent, so "
        /// jsmith " goes as "jsmith". The button stays disabled and the loader runs until
        /// ResetPasswordCompleted puts them back.
        /// </summary>
        private void Btn_Reset_Clicked(object sender, EventArgs e)
        {
            if (string.IsNullOrWhiteSpace(e_Username.Text))
            {
                DisplayAlert("Notice", "Please enter your username.", "Close");
                return;
            }

            btn_Reset.IsEnabled = false;
            ai_Loading.IsVisible = true;
            ai_Loading.IsRunning = true;

            DataManager.DataAccess.GetData("ResetPassword", new List<Param>
            {
                new Param("Username", e_Username.Text.Trim())
            }, ResetPasswordCompleted);
        }

        /// <summary>
        /// The service answers how many accounts it reset; none means the username is unknown.
        /// </summary>
        private void ResetPasswordCompleted(IAsyncResult result)
        {
            try
            {
                // Reads the answer from the finished call; if this throws, the catch below
                // restores the page and shows the server alert.
                IntResult ir_Reset = DataManager.DataAccess.GetObject<IntResult>(result);

                // The callback is not assumed to run on the UI thread, so every change to controls
                // is posted to the main thread.
                Device.BeginInvokeOnMainThread(async () =>
                {
                    ai_Loading.IsVisible = false;
                    ai_Loading.IsRunning = false;
                    btn_Reset.IsEnabled = true;

                    // A null answer and a Value of 0 both count as not found. A Value of 1 or more
                    // shows the success alert, and once it is closed PopAsync returns to the page
                    // that opened this one.
                    if (ir_Reset != null && ir_Reset.Value > 0)
                    {
                        await DisplayAlert("Password Reset", "Your password has been reset. Please check your email for your new sign-in details.", "OK");
                        await Navigation.PopAsync();
                    }
                    else
                    {
                        await DisplayAlert("Notice", "We could not find an account with that username.", "Close");
                    }
                });
            }
            catch (Exception)
            {
                Device.BeginInvokeOnMainThread(() =>
                {
                    ai_Loading.IsVisible = false;
                    ai_Loading.IsRunning = false;
                    btn_Reset.IsEnabled = true;
                    DisplayAlert("Oops...", "We could not reach the server, please try again later.", "Close");
                });
            }
        }
        #endregion
    }
}
