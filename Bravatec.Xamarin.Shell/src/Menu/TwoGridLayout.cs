/*
 * Builds a scrolling two-column tile menu with a fixed header holding a centred logo, a tile per
 * feature, a log-out button under the tiles and a fixed footer banner with logos and a version
 * label. The constructor sets all of this on the base menu data. Tiles come either from a
 * caller-supplied list or from a default list built through CreateTwoGridMenuTile. That method
 * filters by Options.IncludedMenuTiles and hands each tile's visuals to CreateTileContent. Most
 * default tiles carry visibility delegates built on IsMulitUser, so DataManager.MultiUser is read
 * only once it is known to be non-null.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Bravatec.Xamarin.Forms;
using Bravatec.Xamarin.Forms.Menu;
using Xamarin.Forms;

namespace Bravatec.Xamarin.Shell.Menu
{
    public class TwoGridLayout: BaseMenuData
    {
        /// <summary>
        /// Index of the palette entry NextColor returns next; starts at the first colour and
        /// advances on every read.
        /// </summary>
        private int currentColor = 0;
        /// <summary>
        /// Cycles through ColorPalette endlessly: with three colours, successive reads return
        /// entries 0, 1, 2, then 0 again.
        /// </summary>
        public Color NextColor
        {
            get
            {
                // The reset is checked before indexing, so the index wraps to 0 as soon as it
                // passes the last entry, even if the palette has become shorter since the previous
                // read.
                if (currentColor  >= this.ColorPalette.Count())
                {
                    currentColor = 0;
                }

                // Post-increment returns the current entry and leaves the index pointing at the
                // one to use next.
                return ColorPalette[currentColor++];
            }
        }

        /// <summary>
        /// When customTiles is given it replaces the whole default tile list; the header, footer
        /// and grid settings below are applied either way.
        /// </summary>
        public TwoGridLayout(Options options, List<MenuTile> customTiles = null): base(options)
        {
            this.Margin = 0;
            this.Padding = 5;
            this.ColumnSpacing = 5;
            this.RowSpacing = 5;
            this.CanScroll = true;

            this.BackgroundColor = Color.FromHex("#FFFFFF");

            // Overrides the background image only when one is configured, leaving whatever the
            // base constructor set otherwise.
            if (this.Options.MenuBackgroundImage != null)
            {
                this.BackgroundImage = this.Options.MenuBackgroundImage;
            }

            // Two equal star-sized columns split the available width evenly.
            this.Columns = new ColumnDefinitionCollection
            {
                new ColumnDefinition{ Width = new GridLength(1, GridUnitType.Star)},
                new ColumnDefinition{ Width = new GridLength(1, GridUnitType.Star)},
            };

            // Rows built from this template size to their content; default tile content requests a
            // height of 70.
            this.RowTemplate = new RowDefinition { Height = new GridLength(1, GridUnitType.Auto) };

            this.Actions = new Dictionary<string, Action>();
            this.Actions.Add("login", this.Logout);

            if (customTiles != null)
            {
                this.Tiles = customTiles;
            }
            else
            {
                // When RegularGenericConfig is true, tiles written with the conditional pass a
                // null generic config key, while Events, Site Stats, Social Learning and the other
                // tiles given an unconditional key always keep theirs. Tiles passed IsMulitUser,
                // or a delegate built on it, get a visibility rule that is false whenever
                // DataManager.MultiUser is null.
                var tileList = new List<MenuTile>
                {
                    CreateTwoGridMenuTile(this, "Courses", this.Options.MenuCourses, this.Options.RegularGenericConfig? null : (int?) GenericKeys.MyCourses),
                    CreateTwoGridMenuTile(this, "Messages", this.Options.MenuMessages, this.Options.RegularGenericConfig? null : (int?) GenericKeys.Messages, IsMulitUser),
                    CreateTwoGridMenuTile(this, "Stats", this.Options.MenuStats, this.Options.RegularGenericConfig ? null : (int?)GenericKeys.Statistics),
                    CreateTwoGridMenuTile(this, "Events", this.Options.MenuEvents, (int?) GenericKeys.Events, IsMulitUser),
                    CreateTwoGridMenuTile(this, "Site Stats", this.Options.MenuSites, (int?) GenericKeys.SiteStatistics,
                        delegate
                        {
                            // IsMulitUser runs first, so short-circuit evaluation dereferences
                            // MultiUser only when it is non-null; every delegate below uses the
                            // same pattern.
                            return IsMulitUser() && this.DataManager.MultiUser.HasSiteDescendants;
                        },
                        delegate
                        {
                            // This second delegate is the configOverride action and repeats the
                            // visibility test.
                            return IsMulitUser() && this.DataManager.MultiUser.HasSiteDescendants;
                        }),
                    CreateTwoGridMenuTile(this, "Bookshelf", this.Options.MenuBookshelf, this.Options.RegularGenericConfig? null : (int?) GenericKeys.MyBookshelf, IsMulitUser),
                    CreateTwoGridMenuTile(this, "News", this.Options.MenuNews, this.Options.RegularGenericConfig? null : (int?) GenericKeys.News, IsMulitUser),
                    CreateTwoGridMenuTile(this, "Training Record", this.Options.MenuTraining, this.Options.RegularGenericConfig ? null : (int?)GenericKeys.TrainingRecord, IsMulitUser),
                    CreateTwoGridMenuTile(this, "Videos", this.Options.MenuVideos, this.Options.RegularGenericConfig ? null : (int?)GenericKeys.Videos, IsMulitUser),
                    CreateTwoGridMenuTile(this, "Social Learning", this.Options.MenuSocial, (int?) GenericKeys.SocialLearning, IsMulitUser),
                    CreateTwoGridMenuTile(this, "Incidents", this.Options.MenuIncidents, (int?) GenericKeys.Incidents,
                        delegate
                        {
                            return IsMulitUser() && this.DataManager.MultiUser.ShowIncidentsButton;
                        },
                        delegate
                        {
                            return IsMulitUser() && this.DataManager.MultiUser.ShowIncidentsButton;
                        }),
                    CreateTwoGridMenuTile(this, "Authorisations", this.Options.MenuAuthorisations,
                        (int?) GenericKeys.Authorisations,
                        delegate
                        {
                            return IsMulitUser() && this.DataManager.MultiUser.ShowAuthorisationsButton;
                        },
                        delegate
                        {
                            return IsMulitUser() && this.DataManager.MultiUser.ShowAuthorisationsButton;
                        }),
                    CreateTwoGridMenuTile(this, "Certificates", this.Options.MenuCerts, this.Options.RegularGenericConfig ? null : (int?)GenericKeys.Certificates, IsMulitUser),
                    CreateTwoGridMenuTile(this, "Appraisals", this.Options.MenuAppraisals, (int?) GenericKeys.Appraisals,
                        delegate { return IsMulitUser() && this.DataManager.MultiUser.ShowAppraisalsButton; }),
                    CreateTwoGridMenuTile(this, "Dashboard", this.Options.MenuDashboard, (int?) GenericKeys.Dashboard, IsMulitUser),
                    CreateTwoGridMenuTile(this, "Emotions", this.Options.MenuEmotions, (int?) GenericKeys.Emotions, IsMulitUser),
                    CreateTwoGridMenuTile(this, "Surveys", this.Options.MenuSurvey, (int?) GenericKeys.Surveys,
                        delegate { return IsMulitUser() && this.DataManager.MultiUser.ShowSurveysButton; }, delegate { return IsMulitUser() && this.DataManager.MultiUser.ShowSurveysButton; }),
                    CreateTwoGridMenuTile(this, "Rotas", this.Options.MenuRotas, (int?) GenericKeys.Rota, IsMulitUser),
                    CreateTwoGridMenuTile(this, "Task Sheet", this.Options.MenuTaskSheet, (int?) GenericKeys.TaskSheet, IsMulitUser),
                    CreateTwoGridMenuTile(this, "User Profile", this.Options.MenuUserProfile, this.Options.RegularGenericConfig ? null : (int?)GenericKeys.UserProfile),
                    CreateTwoGridMenuTile(this, "Reward Card", this.Options.MenuRewardCard, (int?) GenericKeys.RewardCard, IsMulitUser),
                    CreateTwoGridMenuTile(this, "Career Pathway", this.Options.MenuCareerPathway, (int?) GenericKeys.CareerPathway, IsMulitUser),
                    CreateTwoGridMenuTile(this, "Trainer", this.Options.MenuEventTrainer, (int?) GenericKeys.MyEvents,
                        delegate { return IsMulitUser() && this.DataManager.MultiUser.ShowEventTrainerButton; })
                };

                this.Tiles = tileList;
            }
            
            // Row at top of grid housing the logo
            this.HasNavigationBar = true;
            this.HasHeader = true;
            this.FixedHeader = true;
            // The header row height comes straight from Options.LoginHeaderRow.
            this.HeaderRow = new RowDefinition
            {
                Height = this.Options.LoginHeaderRow
            };
            var headerGrid = new Grid()
            {
                BackgroundColor = this.Options.MainMenuBackground,
            };

            // AspectFit keeps the logo's proportions inside whatever height the header row gives
            // it.
            headerGrid.Children.Add(new Image()
            {
                Source = this.Options.MenuHeaderLogo,
                Aspect = Aspect.AspectFit,
                VerticalOptions = LayoutOptions.Center,
                HorizontalOptions = LayoutOptions.Center,
            });
            
            // Add Header
            this.Header = headerGrid;

            // Row at the bottom housing logout button
            this.HasTileFooter = true;
            this.TileFooterRow = new RowDefinition
            {
                Height = new GridLength(this.Options.LogoutButtonRowHeight),
            };

            var logoutButton = new BackgroundButton
            {
                BackgroundColor = this.Options.LogOutBackgroundColor,
                TextColor = this.Options.MainButtonText,
                FontAttributes = FontAttributes.Bold,
                BorderRadius = this.Options.MainButtonBorders,
                BorderWidth = this.Options.MainButtonBorderWidth,
                BorderColor = this.Options.MainButtonBorderColor,
                FontFamily = this.Options.TextFamily,
                FontSize = this.Options.LargeTextSize,
                Text = "Sign out",
            };
            
            this.TileFooter = logoutButton;

            // Footer banner
            this.HasFooter = true;
            this.FixedFooter = true;
            this.FooterRow = new RowDefinition
            {
                Height = new GridLength(1, GridUnitType.Auto),
            };
            
            // The three rows stack a 1-unit divider line, a 50-unit row for the footer logos and a
            // 20-unit row for the version text.
            var footerGrid = new Grid
            {
                Padding = 0,
                RowSpacing = 0,
                BackgroundColor = this.Options.FooterBannerBackground,
                RowDefinitions = new RowDefinitionCollection
                {
                    new RowDefinition {Height = new GridLength(1)},
                    new RowDefinition{Height = new GridLength(50)},
                    new RowDefinition{Height = new GridLength(20)},
                }
            };

            // A thin divider in row 0 separates the banner from the content above.
            footerGrid.Children.Add(new BoxView{ BackgroundColor = this.Options.FooterBackground, HeightRequest = 1}, 0, 0);
            
            // VerticalOptions End keeps the logos at the bottom of row 1, against the version row
            // below.
            footerGrid.Children.Add(new Image
            {
                Source = this.Options.FooterLogos,
                HorizontalOptions = LayoutOptions.Center,
                Aspect = Aspect.AspectFit,
                VerticalOptions = LayoutOptions.End,
            }, 0,1);

            // The background box and the version label share row 2; the box is added first, so the
            // label is drawn over it.
            footerGrid.Children.Add(new BoxView{ BackgroundColor = this.Options.FooterBackground}, 0, 2);
            // The three leading spaces in the text indent the version from the left edge of the
            // row.
            footerGrid.Children.Add(new Label
            {
                Text = $"   {this.Options.VersionLabelText}",
                TextColor = this.Options.LightText,
                FontSize = 10,
                HorizontalOptions = LayoutOptions.Start,
                VerticalOptions = LayoutOptions.Center,
            },0, 2);

            // This label is not placed in the footer here; it is handed, with the footer grid, to
            // DisplayNameInFooter once rendering completes.
            var nameLabel = new Label
            {
                TextColor = this.Options.LightText,
                FontSize = 10,
                HorizontalOptions = LayoutOptions.End,
                VerticalOptions = LayoutOptions.Center,
            };
            
            this.Footer = footerGrid;

            this.HasTileFooter = true;
            this.TileFooterRow = new RowDefinition
            {
                Height = new GridLength(40),
            };

            var footerLogoutButton = new BackgroundButton
            {
                BackgroundColor = this.Options.MainButtonBackground,
                TextColor = this.Options.MainButtonText,
                FontAttributes = FontAttributes.Bold,
                BorderRadius = this.Options.MainButtonBorders,
                FontFamily = this.Options.TextFamily,
                FontSize = this.Options.LargeTextSize,
                Text = "Log Out",
            };

            this.TileFooter = footerLogoutButton;
            // Clicking asks DataManager to log out, passing this layout as the caller.
            footerLogoutButton.Clicked += (sender, e) =>
            {
                this.DataManager.Logout(this);
            };

            // Deferred until render completes; the handler uses the footer grid and name label
            // captured from this constructor.
            this.RenderCompleteEventHandlers = new List<EventHandler<MenuEventArgs>>() {
                (sender, e) =>
                {
                    DisplayNameInFooter(footerGrid, nameLabel);
                }
            };
        }

        /// <summary>
        /// Builds one default tile. It returns a hidden, otherwise empty tile when
        /// IncludedMenuTiles is non-empty and does not list tileName; a null or empty list includes
        /// every tile. The two delegates are stored under the keys visibility and configOverride
        /// and may be null.
        /// </summary>
        public static MenuTile CreateTwoGridMenuTile(TwoGridLayout layout, string tileName, ImageSource icon, int? genericConfigKey = null, BooleanDelegate visibilityAction = null, BooleanDelegate configOverrideAction = null, int? positionConfigKey = null)
        {
            // The match is on the tile name exactly as passed, for example "Site Stats", not on
            // any PageTitles override.
            if (layout.Options.IncludedMenuTiles != null &&
                layout.Options.IncludedMenuTiles.Count > 0 &&
                !layout.Options.IncludedMenuTiles.Contains(tileName))
            {
                return new MenuTile
                {
                    IsVisible = false
                };
            }

            var tile = new MenuTile
            {
                IsButton = true,
                GenericConfigKey = genericConfigKey,
                PositionConfigKey = positionConfigKey,
                Actions = new Dictionary<string, BooleanDelegate> { { "visibility", visibilityAction }, { "configOverride", configOverrideAction } }
            };
            tile.IsVisible = true;
            tile.Token = tileName;
            tile.ButtonClickEvents = GenerateButtonClicks(tileName, layout);
            tile.CanScroll = true;
            tile.Width = 1;
            tile.Height = 1;

            // The displayed text is PageTitles[tileName] when that key exists, otherwise the tile
            // name itself; Token keeps the original name either way.
            tile.Content = CreateTileContent(
                    tile, layout.Options.PageTitles != null && layout.Options.PageTitles.Keys.Contains(tileName) ? layout.Options.PageTitles[tileName] : tileName, icon, layout.Options);
           
            return tile;
        }
        
        /// <summary>
        /// Builds a tile's visuals: a 70-high grid in the menu button colour holding an Auto-width
        /// icon column and a star-width text column, with a notification bubble laid over the icon.
        /// </summary>
        public static Grid CreateTileContent(MenuTile tile, string tileName, ImageSource icon, Options options)
        {
            var tileTextLabel = new Label
            {
                Text = tileName.Format(options.MenuTileTextType),
                HorizontalOptions = LayoutOptions.Start,
                FontSize = options.MenuTextSize,
                TextColor = options.MenuButtonText,
                FontFamily = options.TextFamily,
                VerticalOptions = LayoutOptions.Center,
                VerticalTextAlignment = TextAlignment.Center
            };

            // A fixed 50-wide cell gives the 30x30 icon room and leaves space for the bubble at
            // its right edge.
            var imageStackLayout = new Grid
            {
                WidthRequest = 50
            };

            imageStackLayout.Children.Add(new Image
            {
                Source = icon,
                Aspect = Aspect.AspectFit,
                WidthRequest = 30,
                HeightRequest = 30,
                VerticalOptions = LayoutOptions.Center,
                HorizontalOptions = LayoutOptions.Center,
            }, 0, 0);

            var innerContentGrid = new Grid
            {
                ColumnDefinitions = new ColumnDefinitionCollection
                {
                    new ColumnDefinition{ Width = new GridLength(1, GridUnitType.Auto)},
                    new ColumnDefinition{ Width = new GridLength(1, GridUnitType.Star)},
                }
            };

            // The Auto column takes the 50 requested by imageStackLayout, and the label in the
            // star column fills the rest.
            innerContentGrid.Children.Add(imageStackLayout, 0, 0);
            innerContentGrid.Children.Add(tileTextLabel, 1, 0);
            
            var outerContentGrid = new Grid
            {
                HeightRequest = 70,
                Padding = new Thickness(10, 0, 10, 5),
                RowSpacing = 0,
                ColumnSpacing = 5,
                BackgroundColor = options.MenuButtonBackground,
            };

            outerContentGrid.Children.Add(innerContentGrid);
            
            // The bubble goes into the icon's own cell after the image, so it is drawn on top;
            // End/Start alignment and the 7.5 top margin pin it to the upper right of the icon
            // area.
            var notificationBubble = AddGenericNotificationBubble(options, tile);
            notificationBubble.Margin = new Thickness(0, 7.5, 0, 0);
            notificationBubble.HorizontalOptions = LayoutOptions.End;
            notificationBubble.VerticalOptions = LayoutOptions.Start;
            imageStackLayout.Children.Add(notificationBubble, 0, 0);

            return outerContentGrid;
        }

        #region Menu Item Conditional Methods

        /// <summary>
        /// True when DataManager has a MultiUser. It is the whole visibility rule, or its first
        /// check, for 20 of the 23 default tiles.
        /// </summary>
        public bool IsMulitUser()
        {
            return this.DataManager.MultiUser != null;
        }

        #endregion
    }
}
