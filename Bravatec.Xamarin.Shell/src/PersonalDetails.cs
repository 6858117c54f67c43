/*
 * Shows a page that asks the user to complete missing account details, which here means only a
 * notification email, and only when the supplied details have none. Pressing Save asks for
 * confirmation, checks the text and sends it through DataManager's procedure call. On a non-null
 * reply the new address is stored on DataManager.MultiUser and the page closes. Closing pops the
 * modal page and, when the constructor was given a callback, calls it, whether the page closed by
 * saving or by the back arrow.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;

using Xamarin.Forms;

using Newtonsoft.Json.Linq;

using Bravatec.Xamarin.Forms;
using Bravatec.Xamarin.Forms.Menu;

namespace Bravatec.Xamarin.Shell
{
    public class PersonalDetails : MenuContainerPage
    {
        DataManager DataManager;

        Grid _mainGrid;
        StackLayout _layout;
        DescriptionEntry _emailEntry;
        Details _details;

        Button _save;

        Delegate<object> _forcedCallback;
        /// <summary>
        /// True when a callback was passed in; Hide uses it to decide whether to invoke that
        /// callback after popping.
        /// </summary>
        bool Forced
        {
            get
            {
                return this._forcedCallback != null;
            }
        }

        public PersonalDetails(DataManager dataManager, Details details = null, Delegate<object> forcedCallback = null)
            : base(false)
        {
            this.DataManager = dataManager;
            this._forcedCallback = forcedCallback;

            // A null details argument is replaced here, so later reads of _details.Email need no
            // null check.
            this._details = details ?? new Details();

            Title = "Personal details";

            this.BackgroundColor = dataManager.Options.PageBackground;

            if (dataManager.Options.BackgroundImage != null)
            {
                this.BackgroundImage = dataManager.Options.BackgroundImage;
            }

            this._mainGrid = new Grid
            {
                BackgroundColor = dataManager.Options.PageBackground,
                RowDefinitions =
                {
                    new RowDefinition {Height = new GridLength(40, GridUnitType.Absolute)},
                    new RowDefinition{Height = new GridLength(1, GridUnitType.Star) }
                },
                RowSpacing = 0,
            };

            // Row 0 is a 40-unit header: the navbar box, title, arrow and a transparent box all
            // share that cell, and later children are drawn over earlier ones.
            this._mainGrid.Children.Add(new BoxView { BackgroundColor = this.DataManager.Options.NavBarBackground }, 0, 0);

            // header
            this._mainGrid.Children.Add(new Label
            {
                Text = this.Title,
                TextColor = this.DataManager.Options.NavBarText,
                VerticalOptions = LayoutOptions.Center,
                VerticalTextAlignment = TextAlignment.Center,
                HorizontalOptions = LayoutOptions.Center,
                HorizontalTextAlignment = TextAlignment.Center
            }, 0, 0);

            var backTap = new TapGestureRecognizer()
            {
                Command = new Command((obj) => 
                {
                    Hide();
                })
            };

            this._mainGrid.Children.Add(new Image { Source = ImageSource.FromResource("Bravatec.Xamarin.Shell.Images.BackArrow.png"), HorizontalOptions = LayoutOptions.Start, HeightRequest = 40, WidthRequest = 40, BackgroundColor = Color.Transparent, Aspect = Aspect.AspectFit, GestureRecognizers = { backTap } }, 0, 0);
            // The arrow and this transparent 40x40 box carry the same backTap, and the box, added
            // last, sits on top in the header cell.
            this._mainGrid.Children.Add(new BoxView { BackgroundColor = Color.Transparent, HeightRequest = 40, WidthRequest = 40, HorizontalOptions = LayoutOptions.Start, GestureRecognizers = { backTap } }, 0, 0);

            this._layout = new StackLayout
            {
                Padding = 10,
            };

            Label description = new Label()
            {
                Text = "Your account does not appear to be complete. Please provide us with the information below to access all of the features of our app!",
                TextColor = dataManager.Options.DarkText,
                Margin = new Thickness(0, 5),
            };
            this._layout.Children.Add(description);

            // The email field is created only when the given details have no email; otherwise
            // _emailEntry stays null and Save sends nothing.
            if (string.IsNullOrWhiteSpace(this._details.Email))
            {
                _emailEntry = new DescriptionEntry(this.DataManager) { Entry = new Entry { TextColor = dataManager.Options.DarkText }, Description = "Email", Required = true };
                this._layout.Children.Add(_emailEntry);
            }

            this._save = new Button { Text = "Save", BackgroundColor = this.DataManager.Options.ButtonBackground, TextColor = this.DataManager.Options.ButtonText, BorderRadius = 0, HeightRequest = 40 };

            this._save.Clicked += SaveClicked;
            this._layout.Children.Add(this._save);

            this._mainGrid.Children.Add(new ScrollView { Content = this._layout }, 0, 1);

            this.Content = this._mainGrid;
        }

        void SaveClicked(object sender, EventArgs e)
        {
            // DisplayAlert is awaited inside a main-thread lambda, and only a Yes answer goes on
            // to Save.
            Device.BeginInvokeOnMainThread(async () =>
            {
                bool result = await DisplayAlert("Notice", "Are you sure you want to save these details?", "Yes", "Cancel");
                if (result)
                {
                    Save();
                }
            });
        }

        /// <summary>
        /// Nothing is saved, and no message is shown, when the email field is absent or the text
        /// fails IsValidEmail. A null Text counts as invalid.
        /// </summary>
        void Save()
        {
            if (this._emailEntry != null && this._emailEntry.Entry.Text != null && this._emailEntry.Entry.Text.IsValidEmail())
            {
                SaveEmail();
            }
        }

        void SaveEmail()
        {
            // The entry text is passed through AsEmail twice, once for the request and again in
            // the callback, so the stored value reflects the field's text at completion time.
            this.DataManager.DataAccess.CallProcedure(this.DataManager.SessionId, "Set_MultiUsers_Notification_Email_Address",
                new List<Param>
                {
                    new Param("MultiUserId", this.DataManager.MultiUser.MultiUserId),
                    new Param("Email_Address", this._emailEntry.Entry.Text.AsEmail())
                },
            (ar) =>
            {
                try
                {
                    var result = this.DataManager.DataAccess.GetObject<JObject>(ar);
                    // A null reply leaves the page open and MultiUser unchanged, and shows no
                    // message.
                    if (result == null)
                        return;

                    this.DataManager.MultiUser.NotificationEmail = this._emailEntry.Entry.Text.AsEmail();

                    Hide();
                }
                catch (Exception ex)
                {
                    // An exception while reading the reply or updating MultiUser goes to
                    // GenericFaultHandling, and the page stays open.
                    this.DataManager.GenericFaultHandling(ex);
                }
            });
        }

        void Hide()
        {
            // Hide is reached from both the tap command and the data-access callback, so it posts
            // its work to the main thread.
            Device.BeginInvokeOnMainThread(() =>
            {
                this.Navigation.PopModalAsync();
                // PopModalAsync is not awaited, so the forced callback runs as soon as the pop
                // starts rather than after it finishes.
                if (this.Forced)
                {
                    this._forcedCallback.Invoke();
                }
            });
        }
    }
}
