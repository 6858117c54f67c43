/*
 * Lets a user type a new password twice and sends it for the given multi-user account through
 * procedure "ChangePassword" in the DataManager's session. The constructor styles the page and its
 * controls from the session's Options and wires the save button. The click handler checks the
 * entries, disables the button and starts the call with ChangePasswordCompleted as its callback.
 * That callback runs off the UI thread and reads the reply through GetObject, which throws the
 * service's error. It then returns to the main thread either to confirm and close the page or to
 * re-enable the button and show the message.
 */
using System;
using System.Collections.Generic;
using Xamarin.Forms;

namespace Bravatec.Xamarin.Forms
{
    /// <summary>
    /// Page that sets a new password for a user's account (the user's own, or another's for an
    /// admin): the new password twice, then procedure "ChangePassword" in the session.
    /// </summary>
    public class ChangePassword : ContentPage
    {
        #region Fields
        private readonly DataManager DataManager;
        private readonly MultiUser mu_User;
        private readonly Entry e_NewPassword;
        private readonly Entry e_ConfirmPassword;
        private readonly Button btn_Save;
        #endregion

        #region Constructor
        /// <summary>
        /// Builds the page for the session and the user whose password is changed.
        /// </summary>
        public ChangePassword(DataManager dataManager, MultiUser multiUser)
        {
            DataManager = dataManager;
            mu_User = multiUser;
            Options o_Options = dataManager._options;

            Title = "Change Password";
            BackgroundColor = o_Options.PageBackground;

            StackLayout sl_Body = new StackLayout { Padding = new Thickness(20, 30, 20, 20), Spacing = 15 };

            sl_Body.Children.Add(new Label
            {
                Text = "Enter a new password for " + mu_User.Firstname + " " + mu_User.Surname + ".",
                TextColor = o_Options.DarkText,
                FontFamily = o_Options.TextFamily,
                FontSize = o_Options.SecondaryTextSize,
                HorizontalTextAlignment = TextAlignment.Center
            });

            e_NewPassword = new Entry { Placeholder = "New password", IsPassword = true, BackgroundColor = o_Options.InputBackgroundColor, TextColor = o_Options.InputTextColor, PlaceholderColor = o_Options.InputPlaceholderColor };
            e_ConfirmPassword = new Entry { Placeholder = "Confirm new password", IsPassword = true, BackgroundColor = o_Options.InputBackgroundColor, TextColor = o_Options.InputTextColor, PlaceholderColor = o_Options.InputPlaceholderColor };
            sl_Body.Children.Add(e_NewPassword);
            sl_Body.Children.Add(e_ConfirmPassword);

            btn_Save = new BackgroundButton
            {
                Text = "Change Password",
                FontFamily = o_Options.TextFamily,
                FontSize = o_Options.LargeTextSize,
                FontAttributes = FontAttributes.Bold,
                BackgroundColor = o_Options.MainButtonBackground,
                TextColor = o_Options.MainButtonText,
                CornerRadius = o_Options.MainButtonBorders
            };
            btn_Save.Clicked += Btn_Save_Clicked;
            sl_Body.Children.Add(btn_Save);

            Content = new ScrollView { Content = sl_Body };
        }
        #endregion

        #region Saving
        private void Btn_Save_Clicked(object sender, EventArgs e)
        {
            // Whitespace-only text counts as empty; this check comes first, so two blank fields
            // show this notice rather than a mismatch.
            if (string.IsNullOrWhiteSpace(e_NewPassword.Text))
            {
                DisplayAlert("Notice", "Please enter a new password.", "Close");
                return;
            }

            // Ordinal comparison: "Pass" and "pass", or a trailing space, count as different.
            if (e_NewPassword.Text != e_ConfirmPassword.Text)
            {
                DisplayAlert("Notice", "The passwords do not match.", "Close");
                return;
            }

            // Keeps a second tap from sending another ChangePassword while one is pending; only
            // the failure path turns the button back on, since success leaves the page.
            btn_Save.IsEnabled = false;

            // DataAccess runs the callback on a background thread once the reply or a transport
            // failure is in.
            DataManager.DataAccess.CallProcedure(DataManager.SessionId, "ChangePassword", new List<Param>
            {
                new Param("MultiUserId", mu_User.MultiUserId),
                new Param("Password", e_NewPassword.Text)
            }, ChangePasswordCompleted);
        }

        private void ChangePasswordCompleted(IAsyncResult result)
        {
            try
            {
                // The IdObj itself is not used; the call waits for the reply and throws on a
                // service error or a failed HTTP request, which sends control to the catch.
                DataManager.DataAccess.GetObject<IdObj>(result);

                // Page alerts and navigation must run on the main thread, not the callback's
                // thread.
                Device.BeginInvokeOnMainThread(async () =>
                {
                    await DisplayAlert("Password Changed", "The password has been changed.", "OK");
                    // Runs only after the alert is dismissed, returning to the page that pushed
                    // this one.
                    await Navigation.PopAsync();
                });
            }
            catch (Exception ex)
            {
                // The service's message (e.g. "Session has expired.") is shown as it stands.
                Device.BeginInvokeOnMainThread(() =>
                {
                    // Lets the user correct the entries and try again after a failure.
                    btn_Save.IsEnabled = true;
                    DisplayAlert("Oops...", ex.Message, "Close");
                });
            }
        }
        #endregion
    }
}
