/*
 * Builds a two-column tile menu with thin divider lines between the tiles, on top of BaseMenuData.
 * The constructor sets up a three-column grid (two star columns around a one-unit middle column),
 * a fixed header image, a log-out button under the tiles and a fixed footer. It also fills Tiles
 * with a built-in list when no tiles are passed in. Before each render, a handler rebuilds
 * TilesToRender with separator tiles from GenerateSeperator placed between the real tiles. After
 * render, another handler shrinks the separator rows of the menu's inner tile grid to one unit
 * high.
 */
namespace Bravatec.Xamarin.Shell.Menu
{
    using Forms;
    using Forms.Menu;
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using Xamarin = global::Xamarin;
    using Options = Bravatec.Xamarin.Shell.Options;

    public class TwoGridSeperator : BaseMenuData
    {
        /// <summary>
        /// Running position across the tile list; it decides which separators go before each tile.
        /// It is reset at the start of each pre-render pass.
        /// </summary>
        private int _index;

        /// <summary>
        /// A non-null customTiles replaces the built-in list entirely; the built-in tiles are only
        /// created when it is null.
        /// </summary>
        public TwoGridSeperator(Options options, List<MenuTile> customTiles = null) : base(options)
        {
            Margin = 0;
            Padding = 0;
            ColumnSpacing = 0;
            RowSpacing = 0;
            CanScroll = true;
            BackgroundColor = Xamarin.Forms.Color.FromHex("#FFFFFF");
            if (options.MenuBackgroundImage != null)
            {
                BackgroundImage = options.MenuBackgroundImage;
            }
            // The outer star columns hold the tiles and the one-unit middle column holds the
            // vertical separators, so every tile row is tile, separator, tile.
            Columns = new Xamarin.Forms.ColumnDefinitionCollection
            {
                new Xamarin.Forms.ColumnDefinition { Width = new Xamarin.Forms.GridLength(1, Xamarin.Forms.GridUnitType.Star) },
                new Xamarin.Forms.ColumnDefinition { Width = new Xamarin.Forms.GridLength(1, Xamarin.Forms.GridUnitType.Absolute) },
                new Xamarin.Forms.ColumnDefinition { Width = new Xamarin.Forms.GridLength(1, Xamarin.Forms.GridUnitType.Star) },
            };
            RowTemplate = new Xamarin.Forms.RowDefinition { Height = new Xamarin.Forms.GridLength(1, Xamarin.Forms.GridUnitType.Auto) };
            Actions = new Dictionary<string, Action>();
            Actions.Add("login", Logout);  // Add an action hook for the log in button

            //Build tiles
            if (customTiles == null)
            {
                customTiles = new List<MenuTile>();
                // When RegularGenericConfig is set, tiles built with this conditional get a null
                // generic key. Tiles such as Events pass their key unconditionally.
                customTiles.Add(CreateNewMenuTile(this, "Courses", Options.MenuCourses, !Options.RegularGenericConfig ? (int)GenericKeys.MyCourses : (int?)null));

                customTiles.Add(CreateNewMenuTile(this, "Messages", Options.MenuMessages, !Options.RegularGenericConfig ? (int)GenericKeys.Messages : (int?)null, IsMulitUser));
                customTiles.Add(CreateNewMenuTile(this, "Stats", Options.MenuStats, !Options.RegularGenericConfig ? (int)GenericKeys.Statistics : (int?)null));
                customTiles.Add(CreateNewMenuTile(this, "Events", Options.MenuEvents, (int?)GenericKeys.Events, IsMulitUser));
                // Each lambda checks IsMulitUser() first, so && short-circuits before
                // DataManager.MultiUser is dereferenced when it is null. Site Stats, Incidents,
                // Appraisals and Surveys pass the same condition as both the visibility and the
                // configOverride delegate.
                customTiles.Add(CreateNewMenuTile(this, "Site Stats", Options.MenuSites, (int?)GenericKeys.SiteStatistics, () => { return IsMulitUser() && DataManager.MultiUser.HasSiteDescendants; }, () => { return IsMulitUser() && DataManager.MultiUser.HasSiteDescendants; }));
                customTiles.Add(CreateNewMenuTile(this, "Bookshelf", Options.MenuBookshelf, !Options.RegularGenericConfig ? (int)GenericKeys.MyBookshelf : (int?)null, IsMulitUser));
                customTiles.Add(CreateNewMenuTile(this, "News", Options.MenuNews, !Options.RegularGenericConfig ? (int)GenericKeys.News : (int?)null, IsMulitUser));
                customTiles.Add(CreateNewMenuTile(this, "Training Record", Options.MenuTraining, !Options.RegularGenericConfig ? (int)GenericKeys.TrainingRecord : (int?)null, IsMulitUser));
                customTiles.Add(CreateNewMenuTile(this, "Videos", Options.MenuVideos, !Options.RegularGenericConfig ? (int)GenericKeys.Videos : (int?)null, IsMulitUser));
                customTiles.Add(CreateNewMenuTile(this, "Social Learning", Options.MenuSocial, (int?)GenericKeys.SocialLearning, IsMulitUser));
                customTiles.Add(CreateNewMenuTile(this, "Incidents", Options.MenuIncidents, (int?)GenericKeys.Incidents, () => { return IsMulitUser() && DataManager.MultiUser.ShowIncidentsButton; }, () => { return IsMulitUser() && DataManager.MultiUser.ShowIncidentsButton; }));
                // Authorisations and Trainer pass only a visibility delegate, so their
                // configOverride entry is null. Courses, Stats and User Profile pass neither
                // delegate.
                customTiles.Add(CreateNewMenuTile(this, "Authorisations", Options.MenuAuthorisations, (int?)GenericKeys.Authorisations, () => { return IsMulitUser() && DataManager.MultiUser.ShowAuthorisationsButton; }));
                customTiles.Add(CreateNewMenuTile(this, "Certificates", Options.MenuCerts, !Options.RegularGenericConfig ? (int)GenericKeys.Certificates : (int?)null, IsMulitUser));
                customTiles.Add(CreateNewMenuTile(this, "Appraisals", Options.MenuAppraisals, (int?)GenericKeys.Appraisals, () => { return IsMulitUser() && DataManager.MultiUser.ShowAppraisalsButton; }, () => { return IsMulitUser() && DataManager.MultiUser.ShowAppraisalsButton; }));
                customTiles.Add(CreateNewMenuTile(this, "Dashboard", Options.MenuDashboard, (int?)GenericKeys.Dashboard, IsMulitUser));
                customTiles.Add(CreateNewMenuTile(this, "Emotions", Options.MenuEmotions, (int?)GenericKeys.Emotions, IsMulitUser));
                customTiles.Add(CreateNewMenuTile(this, "Surveys", Options.MenuSurvey, (int?)GenericKeys.Surveys, () => { return IsMulitUser() && DataManager.MultiUser.ShowSurveysButton; }, () => { return IsMulitUser() && DataManager.MultiUser.ShowSurveysButton; }));
                customTiles.Add(CreateNewMenuTile(this, "Rotas", Options.MenuRotas, (int?)GenericKeys.Rota, IsMulitUser));
                customTiles.Add(CreateNewMenuTile(this, "Task Sheet", Options.MenuTaskSheet, (int?)GenericKeys.TaskSheet, IsMulitUser));
                customTiles.Add(CreateNewMenuTile(this, "User Profile", Options.MenuUserProfile, !Options.RegularGenericConfig ? (int)GenericKeys.UserProfile : (int?)null));
                customTiles.Add(CreateNewMenuTile(this, "Reward Card", Options.MenuRewardCard, (int?)GenericKeys.RewardCard, IsMulitUser));
                customTiles.Add(CreateNewMenuTile(this, "Career Pathway", Options.MenuCareerPathway, (int?)GenericKeys.CareerPathway, IsMulitUser));
                customTiles.Add(CreateNewMenuTile(this, "Trainer", Options.MenuEventTrainer, (int?)GenericKeys.MyEvents, () => { return IsMulitUser() && DataManager.MultiUser.ShowEventTrainerButton; }));                
            }

            Tiles = customTiles;

            // Pads the visible tiles so that each group of three rendered items fills one row of
            // the three columns. For example, tiles A, B, C become A, V, B, H, H, H, C, V, where V
            // is a vertical separator and H is a horizontal one. With no visible tiles,
            // TilesToRender ends up empty.
            PreRenderEventHandlers = new List<EventHandler<MenuEventArgs>> { (sender, e) =>
                {
                    var tilesToRender = new List<MenuTile>();
                    // _index must restart at zero on every pass, or the odd/even checks below
                    // would follow on from the previous render.
                    _index = 0;
                    // Copied with ToList so the loop reads a fixed snapshot while a new list is
                    // built for TilesToRender.
                    var tiles = e.Menu.MenuData.TilesToRender.ToList();
                    foreach (var tile in tiles)
                    {
                        // An odd index marks the second tile of a pair, so a vertical separator
                        // goes into the middle column before it. Only the first row's separator
                        // (_index == 1) gets a 7.5 top inset.
                        if (_index % 2 != 0)
                        {
                            tilesToRender.Add(GenerateSeperator(Xamarin.Forms.StackOrientation.Vertical, new Xamarin.Forms.Thickness(0,_index == 1 ? 7.5 : 0,0,0)));
                        }

                        // An even index above zero starts a new pair, so a full row of three
                        // horizontal separators goes in first. The outer two are inset by 7.5 at
                        // the left and right ends of the line.
                        if (_index > 0 && _index % 2 == 0)
                        {
                            tilesToRender.Add(GenerateSeperator(Xamarin.Forms.StackOrientation.Horizontal, new Xamarin.Forms.Thickness(7.5, 0, 0, 0)));
                            tilesToRender.Add(GenerateSeperator(Xamarin.Forms.StackOrientation.Horizontal));
                            tilesToRender.Add(GenerateSeperator(Xamarin.Forms.StackOrientation.Horizontal, new Xamarin.Forms.Thickness(0, 0, 7.5, 0)));
                        }

                        tilesToRender.Add(tile);
                        _index++;
                    }

                    // With an odd tile count the last row holds one tile, so a trailing vertical
                    // separator fills its middle column. A single tile (_index == 1) keeps the 7.5
                    // top inset.
                    if (_index % 2 != 0)
                    {
                        tilesToRender.Add(GenerateSeperator(Xamarin.Forms.StackOrientation.Vertical, new Xamarin.Forms.Thickness(0, _index == 1 ? 7.5 : 0, 0, 0)));
                    }
                    TilesToRender = tilesToRender;
                }
            };

            //Calculate header
            HasNavigationBar = false;
            HasHeader = true;
            FixedHeader = true;
            // The header height comes from Options.TwoGridHeaderRow as an absolute GridLength.
            HeaderRow = new Xamarin.Forms.RowDefinition { Height = new Xamarin.Forms.GridLength(Options.TwoGridHeaderRow) };
            Header = new Xamarin.Forms.Image { Source = Options.MenuHeaderLogo, Aspect = Xamarin.Forms.Aspect.AspectFill };

            //Login button
            HasTileFooter = true;
            TileFooterRow = new Xamarin.Forms.RowDefinition { Height = new Xamarin.Forms.GridLength(Options.LogoutButtonRowHeight) };
            TileFooter = new Bravatec.Xamarin.Forms.BackgroundButton
            {
                BorderRadius = Options.MainButtonBorders,
                FontFamily = Options.TextFamily,
                FontSize = Options.LargeTextSize,
                Text = "Sign out",
                BackgroundColor = Options.MainButtonBackground,
                TextColor = Options.MainButtonText,
                FontAttributes = Xamarin.Forms.FontAttributes.Bold,
            };

            //Footer

            HasFooter = true;
            FixedFooter = true;
            FooterRow = new Xamarin.Forms.RowDefinition { Height = new Xamarin.Forms.GridLength(1, Xamarin.Forms.GridUnitType.Auto) };
            // The footer has three stacked rows: a one-unit divider line, a 50-unit logo row, and
            // a 20-unit strip that holds the version text.
            var footerGrid = new Xamarin.Forms.Grid
            {
                Margin = 0,
                Padding = 0,
                RowSpacing = 0,
                BackgroundColor = Options.PageBackground
            };
            footerGrid.RowDefinitions.Add(new Xamarin.Forms.RowDefinition { Height = new Xamarin.Forms.GridLength(1, Xamarin.Forms.GridUnitType.Absolute) });            
            footerGrid.RowDefinitions.Add(new Xamarin.Forms.RowDefinition { Height = new Xamarin.Forms.GridLength(50, Xamarin.Forms.GridUnitType.Absolute) });
            footerGrid.RowDefinitions.Add(new Xamarin.Forms.RowDefinition { Height = new Xamarin.Forms.GridLength(20, Xamarin.Forms.GridUnitType.Absolute) });
            footerGrid.Children.Add(new Xamarin.Forms.BoxView { BackgroundColor = Options.FooterBackground, HeightRequest = 1 }, 0, 0);
            footerGrid.Children.Add(new Xamarin.Forms.Image { Source = Options.FooterLogos, HorizontalOptions = Xamarin.Forms.LayoutOptions.Center, Aspect = Xamarin.Forms.Aspect.AspectFit, VerticalOptions = Xamarin.Forms.LayoutOptions.End }, 0, 1);
            footerGrid.Children.Add(new Xamarin.Forms.BoxView { BackgroundColor = Options.FooterBackground }, 0, 2);
            // The version label shares row 2 with the strip BoxView. It is added after the BoxView
            // so it is drawn on top, and its leading spaces keep it off the left edge.
            footerGrid.Children.Add(new Xamarin.Forms.Label { Text = $"   {Options.VersionLabelText}", TextColor = Options.LightText, FontSize = 10, HorizontalOptions = Xamarin.Forms.LayoutOptions.Start, VerticalOptions = Xamarin.Forms.LayoutOptions.Center }, 0, 2);                
            // Right-aligned in the same style as the version label. It is not placed here but
            // handed with footerGrid to DisplayNameInFooter once rendering completes.
            var nameLabel = new Xamarin.Forms.Label { TextColor = Options.LightText, FontSize = 10, HorizontalOptions = Xamarin.Forms.LayoutOptions.End, VerticalOptions = Xamarin.Forms.LayoutOptions.Center };
            Footer = footerGrid;

            //Login button
            HasTileFooter = true;
            TileFooterRow = new Xamarin.Forms.RowDefinition { Height = new Xamarin.Forms.GridLength(1, Xamarin.Forms.GridUnitType.Auto) };
            // This button takes a 40-unit height and an auto-sized row. The text family is only
            // applied on the first Device.OnPlatform platform, and the others get null.
            TileFooter = new Bravatec.Xamarin.Forms.BackgroundButton
            {
                Margin = new Xamarin.Forms.Thickness(5,10,5,5),
                HeightRequest = 40,
                BorderRadius = Options.MainButtonBorders,
                FontFamily = Xamarin.Forms.Device.OnPlatform(Options.TextFamily,null,null),
                FontSize = Options.LargeTextSize,
                Text = "Log Out",
                BackgroundColor = Options.MainButtonBackground,
                TextColor = Options.MainButtonText,
                FontAttributes = Xamarin.Forms.FontAttributes.Bold,
            };
            ((Xamarin.Forms.Button)TileFooter).Clicked += (sender, e) =>
            {
                // Passes this menu to DataManager.Logout.
                DataManager.Logout(this);
            };
            // Two handlers run after render: the first fills in the name label in the footer, and
            // the second resizes separator rows.
            RenderCompleteEventHandlers = new List<EventHandler<MenuEventArgs>> { (sender, e) => { DisplayNameInFooter(footerGrid, nameLabel); }, (sender, e) => {
                    for (var i = 0; i < e.Menu.tileGridInner.RowDefinitions.Count; i++)
                    {
                        // Odd rows hold the horizontal separators, so each odd row except the last
                        // is set to one unit. For 5 rows, rows 1 and 3 change. For 4 rows, row 1
                        // changes and row 3 (≤ 2 fails) keeps its height.
                        if (i % 2 != 0 && i <= e.Menu.tileGridInner.RowDefinitions.Count - 2)
                        {
                            e.Menu.tileGridInner.RowDefinitions[i] = new Xamarin.Forms.RowDefinition { Height = new Xamarin.Forms.GridLength(1, Xamarin.Forms.GridUnitType.Absolute) };
                        }
                    }
                } };
        }

        /// <summary>
        /// Builds one button tile that fills one grid cell. The visibility and configOverride
        /// delegates may be null and are stored as given under fixed keys.
        /// </summary>
        public static MenuTile CreateNewMenuTile(TwoGridSeperator layout, string tileName, Xamarin.Forms.ImageSource icon, int? genericConfigKey = null, BooleanDelegate visibilityAction = null, BooleanDelegate configOverrideAction = null, int? positionConfigKey = null)
        {
            var retVal = new MenuTile { IsButton = true, GenericConfigKey = genericConfigKey, PositionConfigKey = positionConfigKey };
            retVal.Actions = new Dictionary<string, BooleanDelegate> { { "visibility", visibilityAction }, { "configOverride", configOverrideAction } };
            retVal.IsVisible = true;
            retVal.Token = tileName;
            // Click handling comes from GenerateButtonClicks, which is given the tile name and
            // layout.
            retVal.ButtonClickEvents = GenerateButtonClicks(tileName, layout);
            retVal.CanScroll = true;
            retVal.Width = 1;
            retVal.Height = 1;

            // The tile's config keys are set before its content is built, because
            // CreateTileContent receives the tile itself. A PageTitles entry for tileName changes
            // only the shown label, while Token keeps the raw name. For example, Courses mapped to
            // "My Learning" shows "My Learning" with Token "Courses".
            retVal.Content = CreateTileContent(retVal, layout.Options.PageTitles != null && layout.Options.PageTitles.Keys.Contains(tileName) ? layout.Options.PageTitles[tileName] : tileName, icon, layout.Options);
            return retVal;
        }

        /// <summary>
        /// Builds a non-button tile holding a one-unit line. Horizontal gives a star-width column
        /// and a one-unit row, so the line runs across. Vertical gives a one-unit column and a star
        /// row, so the line runs down.
        /// </summary>
        public static MenuTile GenerateSeperator(Xamarin.Forms.StackOrientation orientation, Xamarin.Forms.Thickness? margin = null)
        {
            var retVal = new Xamarin.Forms.Grid();
            retVal.ColumnDefinitions.Add
            (
                new Xamarin.Forms.ColumnDefinition
                {
                    Width = new Xamarin.Forms.GridLength(1, (orientation == Xamarin.Forms.StackOrientation.Horizontal ? Xamarin.Forms.GridUnitType.Star : Xamarin.Forms.GridUnitType.Absolute))
                }
            );
            retVal.RowDefinitions.Add
            (
                new Xamarin.Forms.RowDefinition
                {
                    Height = new Xamarin.Forms.GridLength(1, (orientation == Xamarin.Forms.StackOrientation.Horizontal ? Xamarin.Forms.GridUnitType.Absolute : Xamarin.Forms.GridUnitType.Star))
                }
            );
            retVal.BackgroundColor = Xamarin.Forms.Color.Transparent;
            // The BoxView fills the grid's only cell, so it takes the line's full size in a fixed
            // colour.
            retVal.Children.Add(new Xamarin.Forms.BoxView { BackgroundColor = Xamarin.Forms.Color.FromHex("333333") });
            // A null margin becomes zero thickness.
            retVal.Margin = margin ?? 0;

            return new MenuTile
            {
                Content = retVal,
                IsButton = false,
                IsVisible = true,
                Width = 1,
            };
        }

        /// <summary>
        /// Builds a 70-unit-high tile body with a 50-unit icon cell and a label. A notification
        /// bubble from AddGenericNotificationBubble is layered over the icon. The tile is passed in
        /// so the bubble can be built for that tile.
        /// </summary>
        public static Xamarin.Forms.Grid CreateTileContent(MenuTile tile, string tileName, Xamarin.Forms.ImageSource icon, Options options)
        {
            // The left margin is 15 and the other sides are 7.5, so tiles sit inset from their
            // cell edges.
            var retVal = new Xamarin.Forms.Grid
            {
                HeightRequest = 70,
                BackgroundColor = options.MenuButtonBackground,
                ColumnSpacing = 5,
                RowSpacing = 0,
                Margin = new Xamarin.Forms.Thickness(15, 7.5, 7.5, 7.5)
            };

            var iconLayout = new Xamarin.Forms.Grid();
            iconLayout.ColumnDefinitions.Add(new Xamarin.Forms.ColumnDefinition { Width = new Xamarin.Forms.GridLength(1, Xamarin.Forms.GridUnitType.Auto) });
            iconLayout.ColumnDefinitions.Add(new Xamarin.Forms.ColumnDefinition { Width = new Xamarin.Forms.GridLength(1, Xamarin.Forms.GridUnitType.Star) });
            
            // The fixed 50-unit width keeps labels aligned across tiles, since the icon column is
            // auto-sized to it.
            var menuGrid = new Xamarin.Forms.Grid { WidthRequest = 50 };
            menuGrid.Children.Add
            (
                new Xamarin.Forms.Image { Source = icon, Aspect = Xamarin.Forms.Aspect.AspectFit, WidthRequest = 30, HeightRequest = 30, VerticalOptions = Xamarin.Forms.LayoutOptions.Center, HorizontalOptions = Xamarin.Forms.LayoutOptions.Center},
                0, 0
            );
            iconLayout.Children.Add(menuGrid, 0, 0);
            iconLayout.Children.Add
            (
                new Xamarin.Forms.Label
                {
                    Text = tileName.Format(options.MenuTileTextType),
                    HorizontalOptions = Xamarin.Forms.LayoutOptions.Start,
                    FontSize = options.MenuTextSize,
                    TextColor = options.MenuButtonText,
                    FontFamily = options.TextFamily,
                    VerticalOptions = Xamarin.Forms.LayoutOptions.Center,
                    VerticalTextAlignment = Xamarin.Forms.TextAlignment.Center
                },
                1, 0
            );        

            retVal.Children.Add(iconLayout);

            //add a generics notification labeel if applicable
            var numberBubble = AddGenericNotificationBubble(options, tile);
            // The bubble is pinned to the top-right of the icon cell with a 5-unit inset.
            numberBubble.Margin = new Xamarin.Forms.Thickness(0, 5, 5, 0);
            numberBubble.HorizontalOptions = Xamarin.Forms.LayoutOptions.End;
            numberBubble.VerticalOptions = Xamarin.Forms.LayoutOptions.Start;
            // The bubble is added after the icon in the same cell, so it is drawn over the icon.
            menuGrid.Children.Add(numberBubble, 0, 0);

            return retVal;
        }

        /// <summary>
        /// True whenever DataManager.MultiUser is non-null. Most tile visibility checks build on
        /// this.
        /// </summary>
        private bool IsMulitUser() { return DataManager.MultiUser != null; }
    }
}
