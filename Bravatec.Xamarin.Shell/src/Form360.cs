/*
 * Builds a three-row menu page for one appraisal, whose tiles open the appraiser list, the form
 * and the results. Each tile is a grid with a coloured background, an icon and a label. A
 * transparent BoxView sits over each tile in the same grid cell and shares the tile's tap
 * recognizer, so a tap anywhere in the row is caught. Which page a tap opens, and with which id
 * and role string, depends on whether the signed-in multi-user id equals the employee's id held in
 * the appraisal assign view. The results tile starts disabled and half-transparent and is only
 * enabled when the appraisal status mentions "Manager". The three private click handlers push the
 * same pages as the taps.
 */
namespace Bravatec.Xamarin.Shell
{
    using System;
    using System.Linq;

    using Bravatec.Xamarin.Forms;
    using Bravatec.Xamarin.Forms.Menu;

    using global::Xamarin.Forms;

    /// <summary>
    /// Defines a page to display a menu for the 360 form.
    /// </summary>
    public class Form360 : MenuContainerPage
    {
        /// <summary>
        /// The <see cref="DataManager"/> instance to be used by the page.
        /// </summary>
        private DataManager DataManager;

        /// <summary>
        /// The employees appraisal assign view.
        /// </summary>
        private AppraisalAssignView aav;

        /// <summary>
        /// The title lookup falls back to the default text when PageTitles is null or lacks the
        /// key. For example, a dictionary mapping "360 Form Menu" to "Feedback" gives the title
        /// "Feedback", and an empty dictionary gives "360 Form Menu".
        /// </summary>
        public Form360(DataManager dataManager, AppraisalAssignView aa_View) : base(false)
        {
            // Set the page title.
            this.Title = "360 Form Menu";

            // Set the pages title to any user defined value:
            // 1. From the user defined page title dictionary if a title exists.
            // 2. Otherwise use the default page title.
            this.Title = dataManager.Options.PageTitles != null && dataManager.Options.PageTitles.Keys.Contains("360 Form Menu") ? dataManager.Options.PageTitles["360 Form Menu"] : "360 Form Menu";

            // Both fields are read later by the navbar settings, the tiles and the tap commands,
            // which read aav when a tap happens rather than when the page is built.
            this.DataManager = dataManager;
            this.aav = aa_View;

            // Show or hide the default navbar button.
            NavigationPage.SetHasBackButton(this, this.DataManager.Options.ShowNavbarButtons);

            // Show or hide the default navbar.
            NavigationPage.SetHasNavigationBar(this, this.DataManager.Options.ShowNavBarMenu);

            // These are the tap overlays, one per tile. The third starts disabled so that the
            // results row ignores taps until the status check below enables it.
            BoxView clickBox = new BoxView { BackgroundColor = Color.Transparent };
            BoxView clickBox2 = new BoxView { BackgroundColor = Color.Transparent };
            BoxView clickBox3 = new BoxView { BackgroundColor = Color.Transparent, IsEnabled = false };

            // The 5-unit padding is applied once around all three tiles, not between them.
            Grid grid = new Grid
            {
                BackgroundColor = this.DataManager.Options.PageBackground,
                Padding = new Thickness(5)
            };

            // Three equal star rows give each tile a third of the usable height. For example, a
            // 600-unit page less 10 units of padding leaves 590, so each row is about 196.7.
            grid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(1, GridUnitType.Star) });
            grid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(1, GridUnitType.Star) });
            grid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(1, GridUnitType.Star) });

            Grid g_AppraisersTile = new Grid();

            // The star weights 0.1, 0.4, 0.4 and 0.1 split the tile width 10%, 40%, 40% and 10%.
            // On a 400-unit width that is 40, 160, 160 and 40, so the icon and label get the two
            // middle columns. The background below spans columns 0 to 4 and rows 0 to 1, with
            // exclusive end indexes, so it covers the whole tile.
            g_AppraisersTile.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(0.1, GridUnitType.Star) });
            g_AppraisersTile.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(0.4, GridUnitType.Star) });
            g_AppraisersTile.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(0.4, GridUnitType.Star) });
            g_AppraisersTile.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(0.1, GridUnitType.Star) });

            // Add navbar background
            g_AppraisersTile.Children.Add(new BoxView { BackgroundColor = this.DataManager.Options.NavBarBackground, HorizontalOptions = LayoutOptions.FillAndExpand, VerticalOptions = LayoutOptions.FillAndExpand }, 0, 4, 0, 1);

            // Add the navbar icon.
            g_AppraisersTile.Children.Add(new Image
            {
                Source = ImageSource.FromResource("Bravatec.Xamarin.Shell.Images.ELROREN_appraisers.png"),
                Aspect = Aspect.AspectFit
            }, 1, 0);

            // Add the navbar page label.
            g_AppraisersTile.Children.Add(new Label
            {
                Text = "Appraiser List",
                TextColor = this.DataManager.Options.TextOnPrimary,
                FontSize = this.DataManager.Options.LargeTextSize,
                HorizontalOptions = LayoutOptions.StartAndExpand,
                VerticalTextAlignment = TextAlignment.Center,
            }, 2, 0);

            // With no row or column given, both go to row 0, column 0. The overlay is added after
            // the tile, so it is drawn above the icon and label.
            grid.Children.Add(g_AppraisersTile);
            grid.Children.Add(clickBox);

            // Add a click event on the grid.
            var clickGuesture = new TapGestureRecognizer
            {
                Command = new Command(x =>
                {
                    // When the viewer is the employee, the list opens with the "Appraisee" role;
                    // anyone else gets "Appraiser". PushAsync is not awaited, so the command
                    // returns before the push completes.
                    if (this.DataManager.MultiUser.MultiUserId == aav.EmployeeMultiUserId)
                    {
                        this.Navigation.PushAsync(new Form360AppraiserList(this.DataManager, aav, "Appraisee"));
                    }
                    else
                    {
                        this.Navigation.PushAsync(new Form360AppraiserList(this.DataManager, aav, "Appraiser"));
                    }
                })
            };

            // The same recognizer is attached to the tile and to its overlay, so a tap on either
            // runs one command.
            g_AppraisersTile.GestureRecognizers.Add(clickGuesture);
            clickBox.GestureRecognizers.Add(clickGuesture);

            Grid g_FormTile = new Grid();

            g_FormTile.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(0.1, GridUnitType.Star) });
            g_FormTile.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(0.4, GridUnitType.Star) });
            g_FormTile.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(0.4, GridUnitType.Star) });
            g_FormTile.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(0.1, GridUnitType.Star) });

            // Add navbar background
            g_FormTile.Children.Add(new BoxView { BackgroundColor = this.DataManager.Options.NavBarBackground, HorizontalOptions = LayoutOptions.FillAndExpand, VerticalOptions = LayoutOptions.FillAndExpand }, 0, 4, 0, 1);

            // Add the navbar icon.
            g_FormTile.Children.Add(new Image
            {
                Source = ImageSource.FromResource("Bravatec.Xamarin.Shell.Images.ELROREN_form.png"),
                Aspect = Aspect.AspectFit
            }, 1, 0);

            // Add the navbar page label.
            g_FormTile.Children.Add(new Label
            {
                Text = "The Form",
                TextColor = this.DataManager.Options.TextOnPrimary,
                FontSize = this.DataManager.Options.LargeTextSize,
                HorizontalOptions = LayoutOptions.StartAndExpand,
                VerticalTextAlignment = TextAlignment.Center,
            }, 2, 0);

            // Row 1 holds the form tile and its overlay, in the same cell so that the overlay
            // stays on top.
            grid.Children.Add(g_FormTile, 0, 1);
            grid.Children.Add(clickBox2, 0, 1);

            // Add a click event on the grid.
            var clickGuesture2 = new TapGestureRecognizer
            {
                Command = new Command(x =>
                {
                    // The employee opens the form with their own id and the "Employee" role. Any
                    // other viewer passes the signed-in user's id with the "Manager" role, not the
                    // employee's id.
                    if (this.DataManager.MultiUser.MultiUserId == aav.EmployeeMultiUserId)
                    {
                        this.Navigation.PushAsync(new AppraisalsContent(this.DataManager, aav.EmployeeMultiUserId, "Employee", aav));
                    }
                    else
                    {
                        this.Navigation.PushAsync(new AppraisalsContent(this.DataManager, this.DataManager.MultiUser.MultiUserId, "Manager", aav));
                    }
                })
            };

            g_FormTile.GestureRecognizers.Add(clickGuesture2);
            clickBox2.GestureRecognizers.Add(clickGuesture2);

            // Results grid

            Grid g_ResultsTile = new Grid { IsEnabled = false };

            // These use the same 10/40/40/10 split as the other two tiles, so icons and labels
            // line up across all rows.
            g_ResultsTile.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(0.1, GridUnitType.Star) });
            g_ResultsTile.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(0.4, GridUnitType.Star) });
            g_ResultsTile.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(0.4, GridUnitType.Star) });
            g_ResultsTile.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(0.1, GridUnitType.Star) });

            // Add navbar background
            g_ResultsTile.Children.Add(new BoxView { BackgroundColor = this.DataManager.Options.NavBarBackground, HorizontalOptions = LayoutOptions.FillAndExpand, VerticalOptions = LayoutOptions.FillAndExpand }, 0, 4, 0, 1);

            // Get the page icon.
            var icon = new Image
            {
                Source = ImageSource.FromResource("Bravatec.Xamarin.Shell.Images.ELROREN_results.png"),
                Aspect = Aspect.AspectFit,
                Opacity = 0.5
            };

            // The icon and the label are kept in variables so that their 0.5 opacity can be raised
            // to 1 once the tile is enabled.
            g_ResultsTile.Children.Add(icon, 1, 0);

            // Get the page label.
            var label = new Label
            {
                Text = "Results",
                TextColor = this.DataManager.Options.TextOnPrimary,
                FontSize = this.DataManager.Options.LargeTextSize,
                HorizontalOptions = LayoutOptions.StartAndExpand,
                VerticalTextAlignment = TextAlignment.Center,
                Opacity = 0.5
            };

            g_ResultsTile.Children.Add(label, 2, 0);

            // string.Contains is an ordinal, case-sensitive substring test, so any status
            // containing "Manager", such as "Awaiting Manager", enables the tile, while "manager"
            // does not.
            if (this.aav.AppraisalStatus.Contains("Manager"))
            {
                g_ResultsTile.IsEnabled = true;
                clickBox3.IsEnabled = true;
                label.Opacity = 1;
                icon.Opacity = 1;
            }

            // Add a click event on the grid.
            var clickGuesture3 = new TapGestureRecognizer
            {
                Command = new Command(x =>
                {
                    // Results always open with the signed-in user's id and the "Results" role,
                    // whoever the viewer is.
                    this.Navigation.PushAsync(new AppraisalsContent(this.DataManager, this.DataManager.MultiUser.MultiUserId, "Results", aav));
                })
            };

            g_ResultsTile.GestureRecognizers.Add(clickGuesture3);
            // The overlay is disabled along with the tile, so results open only at the manager
            // stage.
            clickBox3.GestureRecognizers.Add(clickGuesture3);

            // Row 2 takes the results tile with its overlay added last, so the overlay sits on
            // top.
            grid.Children.Add(g_ResultsTile, 0, 2);
            grid.Children.Add(clickBox3, 0, 2);

            // Set the page.
            this.Content = grid;
        }

        /// <summary>
        /// Always passes the employee's id with the "Employee" role and, unlike the form tile's
        /// tap, does not check who the viewer is.
        /// </summary>
        private void TheForm_Clicked(object sender, System.EventArgs e)
        {
            this.Navigation.PushAsync(new AppraisalsContent(this.DataManager, aav.EmployeeMultiUserId, "Employee", aav));
        }

        /// <summary>
        /// Uses the same viewer-versus-employee test as the appraiser tile's tap to pick
        /// "Appraisee" or "Appraiser".
        /// </summary>
        private void AppButton_Clicked(object sender, System.EventArgs e)
        {
            if (this.DataManager.MultiUser.MultiUserId == aav.EmployeeMultiUserId)
            {
                this.Navigation.PushAsync(new Form360AppraiserList(this.DataManager, aav, "Appraisee"));
            }
            else
            {
                this.Navigation.PushAsync(new Form360AppraiserList(this.DataManager, aav, "Appraiser"));
            }
        }

        /// <summary>
        /// Pushes the same results page as the results tile's tap, with no check of the appraisal
        /// status.
        /// </summary>
        private void Results_Clicked(object sedner, EventArgs e)
        {
            this.Navigation.PushAsync(new AppraisalsContent(this.DataManager, this.DataManager.MultiUser.MultiUserId, "Results", this.aav));
        }
    }
}
