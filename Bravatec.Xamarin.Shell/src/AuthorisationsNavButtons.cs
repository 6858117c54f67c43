/*
 * Builds the horizontal tab strip for the authorisations page as a one- or two-column grid. It
 * holds a user-authorisations tab and, for users with descendants whose AuthorisationAdmin is 1, a
 * staff-authorisations tab. The tab matching the page passed in gets the selected colours and no
 * tap handler. The other tab fades briefly and asks the page to switch. After construction, the
 * owner can call DelayedScrollIntoView with the screen width so that, on the staff page, the strip
 * scrolls its right end into view once the grid has a laid-out width.
 */
namespace Bravatec.Xamarin.Shell
{
    using System;
    using Bravatec.Xamarin.Forms;
    using global::Xamarin.Forms;

    public class AuthorisationsNavButtons : ScrollView
    {
        /// <summary>
        /// Page this strip was built for; ScrollIntoView reads it again later to decide whether to
        /// scroll.
        /// </summary>
        private AuthorisationsPage.AuthorisationsPages sp_CurrentPage;
        private Grid g_Container;

        /// <summary>
        /// Screen width handed to DelayedScrollIntoView, kept here for the timer callback that runs
        /// later.
        /// </summary>
        private double d_DeviceWidth;

        private AuthorisationsPage s_ParentPage;

        /// <summary>
        /// Laid-out width of the tab grid; in Xamarin.Forms this is -1 until the grid has been laid
        /// out.
        /// </summary>
        internal double AppraisalNavButtonsWidth => g_Container.Width;

        public AuthorisationsNavButtons(DataManager dataManager, AuthorisationsPage AppCarousel,
                                        AuthorisationsPage.AuthorisationsPages CurrentPage)
        {
            s_ParentPage = AppCarousel;
            sp_CurrentPage = CurrentPage;

            Convert.ToInt32(AppCarousel.Width);

            BackgroundColor = dataManager.Options.TabBackground;
            Padding = 0;

            HeightRequest = 50;

            // Horizontal scrolling lets a grid wider than the screen be reached, which
            // ScrollIntoView relies on.
            Orientation = ScrollOrientation.Horizontal;

            // Set up the columns
            var bHideUserAuthorisation = dataManager.MultiUser.MultiId == (int)Enums.Multi.OMS;

            // The grid starts with one star-sized column. A second, equal column is added only
            // when the user has descendants and AuthorisationAdmin holds 1. The same test later
            // decides whether the staff tab gets a label and is placed.
            g_Container = new Grid {HorizontalOptions = LayoutOptions.FillAndExpand, ColumnSpacing = 0};
            g_Container.ColumnDefinitions.Add(new ColumnDefinition {Width = new GridLength(1, GridUnitType.Star)});

            if (dataManager.MultiUser.HasDescendants && dataManager.MultiUser.AuthorisationAdmin.HasValue &&
                dataManager.MultiUser.AuthorisationAdmin.Value == 1)
            {
                g_Container.ColumnDefinitions.Add(new ColumnDefinition {Width = new GridLength(1, GridUnitType.Star)});
            }

            Content = g_Container;

            // CurrentPage is compared with the enum's zero value here, while the staff tab
            // compares with the named StaffAuthorisations member. Whichever test matches gets the
            // selected background and text colours.
            var g_UserAuthorisationsBtn = new Grid
                                      {
                                          Padding         = new Thickness(0),
                                          BackgroundColor = CurrentPage == 0 ? dataManager.Options.SelectedTabBackground : dataManager.Options.TabBackground
                                      };

            var lblUserAuthorisationTitle = new Label
                                            {
                                                XAlign            = TextAlignment.Center,
                                                HorizontalOptions = LayoutOptions.Center,
                                                VerticalOptions   = LayoutOptions.Center,
                                                FontSize          = 15,
                                                TextColor         = CurrentPage == 0 ? dataManager.Options.SelectedTabText : dataManager.Options.TabText,
                                                Text              = "User Authorisations"
                                            };

            // Replaces the text set just above with the UserTitles entry when that dictionary
            // exists and has the key. A missing dictionary or key keeps the default wording.
            lblUserAuthorisationTitle.Text = dataManager.Options.UserTitles != null && dataManager.Options.UserTitles.Keys.Contains("User Authorisations")
                                             ? dataManager.Options.UserTitles["User Authorisations"]
                                             : "User Authorisations";
            g_UserAuthorisationsBtn.Children.Add(lblUserAuthorisationTitle);

            // When MultiId equals the OMS value, the user tab is built but never added, so only
            // the staff tab, if any, is shown.
            if (!bHideUserAuthorisation)
            {
                // Added without coordinates, so it lands in column 0, row 0.
                g_Container.Children.Add(g_UserAuthorisationsBtn);
            }

            // No recognizer goes on the tab for the current page, so tapping the selected tab does
            // nothing.
            if (CurrentPage != 0)
            {
                g_UserAuthorisationsBtn.GestureRecognizers.Add(new TapGestureRecognizer
                                                               {
                                                                   Command = new Command(() =>
                                                                                         {
                                                                                             // Drops to half opacity and starts a 250 ms fade
                                                                                             // back to full without awaiting it, so the page
                                                                                             // switch below is queued while the fade runs.
                                                                                             g_UserAuthorisationsBtn.Opacity = 0.5;
                                                                                             g_UserAuthorisationsBtn.FadeTo(1, 250);
                                                                                             Device.BeginInvokeOnMainThread(() =>
                                                                                                                            {
                                                                                                                                AppCarousel.SwitchPage(AuthorisationsPage.AuthorisationsPages.
                                                                                                                                    UserAuthorisations);
                                                                                                                            });
                                                                                         })
                                                               });
            }

            var g_StaffAuthorisationsBtn = new Grid
                                       {
                                           Padding         = new Thickness(0),
                                           BackgroundColor = CurrentPage == AuthorisationsPage.AuthorisationsPages.StaffAuthorisations ? dataManager.Options.SelectedTabBackground : dataManager.Options.TabBackground
                                       };

            // The staff label is created only for admins with descendants; otherwise the staff
            // grid stays empty and, by the check below, is never placed.
            if (dataManager.MultiUser.HasDescendants && dataManager.MultiUser.AuthorisationAdmin.HasValue &&
                dataManager.MultiUser.AuthorisationAdmin.Value == 1)
            {
                var lblStaffAuthorisationTitle = new Label
                                                 {
                                                     XAlign            = TextAlignment.Center,
                                                     HorizontalOptions = LayoutOptions.Center,
                                                     VerticalOptions   = LayoutOptions.Center,
                                                     FontSize          = 15,
                                                     TextColor         = CurrentPage == AuthorisationsPage.AuthorisationsPages.StaffAuthorisations ? dataManager.Options.SelectedTabText : dataManager.Options.TabText
                                                 };

                lblStaffAuthorisationTitle.Text = dataManager.Options.StaffTitles != null && dataManager.Options.StaffTitles.Keys.Contains("Staff Authorisations")
                                                  ? dataManager.Options.StaffTitles["Staff Authorisations"]
                                                  : "Staff Authorisations";
                g_StaffAuthorisationsBtn.Children.Add(lblStaffAuthorisationTitle);
            }

            if (dataManager.MultiUser.HasDescendants && dataManager.MultiUser.AuthorisationAdmin.HasValue &&
                dataManager.MultiUser.AuthorisationAdmin.Value == 1)
            {
                // With the user tab hidden, Add(view, left, right, top, bottom) spans columns 0 to
                // 1 of row 0, filling both columns. Otherwise the staff tab sits in column 1
                // beside the user tab.
                if (bHideUserAuthorisation)
                {
                    g_Container.Children.Add(g_StaffAuthorisationsBtn, 0, 2, 0, 1);
                }
                else
                {
                    g_Container.Children.Add(g_StaffAuthorisationsBtn, 1, 0);
                }
            }

            // As with the user tab, the recognizer goes only on a tab that is not current. It is
            // attached even when the staff grid was not placed in the container.
            if (CurrentPage != AuthorisationsPage.AuthorisationsPages.StaffAuthorisations)
            {
                g_StaffAuthorisationsBtn.GestureRecognizers.Add(new TapGestureRecognizer
                                                                {
                                                                    Command = new Command(() =>
                                                                                          {
                                                                                              g_StaffAuthorisationsBtn.Opacity = 0.5;
                                                                                              g_StaffAuthorisationsBtn.FadeTo(1, 250);
                                                                                              Device.BeginInvokeOnMainThread(() =>
                                                                                                                             {
                                                                                                                                 AppCarousel.SwitchPage(AuthorisationsPage.AuthorisationsPages.
                                                                                                                                     StaffAuthorisations);
                                                                                                                             });
                                                                                          })
                                                                });
            }
        }

        /// <summary>
        /// Stores the width and runs ScrollIntoView once, half a second later, so g_Container.Width
        /// is read after layout rather than at the time of this call.
        /// </summary>
        internal void DelayedScrollIntoView(double DeviceWidth)
        {
            d_DeviceWidth = DeviceWidth;

            Device.StartTimer(TimeSpan.FromSeconds(0.5d), ScrollIntoView);
        }

        private bool ScrollIntoView()
        {
            // Only the staff page scrolls, since the staff tab is placed after the user tab.
            if (sp_CurrentPage == AuthorisationsPage.AuthorisationsPages.StaffAuthorisations)
            {
                // Scrolls so the grid's right edge meets the screen's. A 600-wide grid on a
                // 400-wide screen gives 200; a 300-wide grid gives -100, which is clamped to 0
                // below.
                var dScrollto = g_Container.Width - d_DeviceWidth;

                if (dScrollto < 0)
                {
                    dScrollto = 0;
                }

                // Animated scroll that is not awaited, so the timer callback returns at once.
                ScrollToAsync(dScrollto, 0, true);
            }

            // Returning false tells Device.StartTimer not to repeat, so each DelayedScrollIntoView
            // call scrolls at most once.
            return false;
        }
    }
}
