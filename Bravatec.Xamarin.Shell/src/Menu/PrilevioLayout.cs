/*
 * Builds a two-column scrolling menu of coloured tiles, each showing an icon and a label, with a
 * logo header, a footer holding logos and version text, and a Log Out button beneath the tiles.
 * The constructor either takes caller-supplied tiles or builds the default set through
 * CreatePrilevioLayoutTile. That method filters by the options' included-tile list, draws the next
 * colour from the cycling NextColor palette and hands drawing to CreateTileContent. Most default
 * tiles carry delegates that check DataManager.MultiUser, and the footer name label is handed over
 * only when the render-complete handler runs.
 */
using Bravatec.Xamarin.Forms;
using Bravatec.Xamarin.Forms.Menu;
using Bravatec.Xamarin.Shell.Menu;
using System;
using System.Collections.Generic;
using System.Linq;
using Xamarin.Forms;

namespace Bravatec.Xamarin.Shell.Menu
{
    public class PrilevioLayout : BaseMenuData
    {
        /// <summary>
        /// Index of the palette entry that NextColor returns next; it persists across reads, so
        /// tiles created one after another get consecutive colours.
        /// </summary>
        int currentColor = 0;

        /// <summary>
        /// Returns colours in a repeating cycle: with a three-entry palette, successive reads give
        /// entries 0, 1 and 2, then the index resets and gives 0 again. The palette needs at least
        /// one entry, since index 0 is read after the reset.
        /// </summary>
        public Color NextColor { get {
                if (currentColor >= ColorPalette.Count())
                    currentColor = 0;
                return ColorPalette[currentColor++];
            }
        }

        /// <summary>
        /// A non-null options.ColorPalette replaces the palette before any tile draws a colour. A
        /// non-null customTiles replaces the whole default list; otherwise the defaults are built
        /// in the order listed, which also fixes the order in which they receive colours.
        /// </summary>
        public PrilevioLayout(Options options, List<MenuTile> customTiles = null) : base(options)
        {
            // Set default background
            if (options.ColorPalette != null) ColorPalette = options.ColorPalette;
            Title = "Menu";
            CanScroll = true;
            BackgroundColor = Color.FromHex("#FFFFFF");
            if (options.MenuBackgroundImage != null) BackgroundImage = options.MenuBackgroundImage;
            // Two equal star-width columns share the width and every tile row is a fixed 150 units
            // high; with 1×1 tiles each row holds two tiles.
            Columns = new ColumnDefinitionCollection() { new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) }, new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) } };
            RowTemplate = new RowDefinition { Height = new GridLength(150, GridUnitType.Absolute) };

            // Setup button actions
            Actions = new Dictionary<string, System.Action>();
            Actions.Add("login", Logout);

            if (customTiles != null)
                Tiles = customTiles;
            else
            {
                List<MenuTile> tiles = new List<MenuTile>();

                // Define the tiles that will appear in the menu
                tiles.Add(CreatePrilevioLayoutTile(this, "Courses", Options.MenuCourses, Options.RegularGenericConfig ? null : (int?)GenericKeys.MyCourses, null, null));
                // After the icon come the generic config key, the visibility delegate and the
                // config-override delegate. The key is null for this and several other tiles when
                // RegularGenericConfig is set, while tiles such as Events keep theirs regardless.
                // The two delegates are stored on the tile under "visibility" and
                // "configOverride".
                tiles.Add(CreatePrilevioLayoutTile(this, "Messages", Options.MenuMessages, Options.RegularGenericConfig ? null : (int?)GenericKeys.Messages, IsMulitUser, null));
                tiles.Add(CreatePrilevioLayoutTile(this, "Stats", Options.MenuStats, Options.RegularGenericConfig ? null : (int?)GenericKeys.Statistics, null, null));
                tiles.Add(CreatePrilevioLayoutTile(this, "Events", Options.MenuEvents, (int?)GenericKeys.Events, IsMulitUser, null));
                // Both delegates test IsMulitUser first, and && short-circuits, so
                // HasSiteDescendants is only read when DataManager.MultiUser is non-null.
                tiles.Add(CreatePrilevioLayoutTile(this, "Site Stats", Options.MenuSites, (int?)GenericKeys.SiteStatistics, () => { return IsMulitUser() && DataManager.MultiUser.HasSiteDescendants; }, () => { return IsMulitUser() && DataManager.MultiUser.HasSiteDescendants; }));
                tiles.Add(CreatePrilevioLayoutTile(this, "Bookshelf", Options.MenuBookshelf, Options.RegularGenericConfig ? null : (int?)GenericKeys.MyBookshelf, IsMulitUser, null));
                tiles.Add(CreatePrilevioLayoutTile(this, "News", Options.MenuNews, Options.RegularGenericConfig ? null : (int?)GenericKeys.News, IsMulitUser, null));
                tiles.Add(CreatePrilevioLayoutTile(this, "Training Record", Options.MenuTraining, Options.RegularGenericConfig ? null : (int?)GenericKeys.TrainingRecord, IsMulitUser, null));
                tiles.Add(CreatePrilevioLayoutTile(this, "Videos", Options.MenuVideos, Options.RegularGenericConfig ? null : (int?)GenericKeys.Videos, IsMulitUser, null));
                tiles.Add(CreatePrilevioLayoutTile(this, "Social Learning", Options.MenuSocial, (int?)GenericKeys.SocialLearning, IsMulitUser, null));
                tiles.Add(CreatePrilevioLayoutTile(this, "Incidents", Options.MenuIncidents, (int?)GenericKeys.Incidents, () => { return IsMulitUser() && DataManager.MultiUser.ShowIncidentsButton; }, () => { return IsMulitUser() && DataManager.MultiUser.ShowIncidentsButton; }));
                tiles.Add(CreatePrilevioLayoutTile(this, "Authorisations", Options.MenuAuthorisations, (int?)GenericKeys.Authorisations, () => { return IsMulitUser() && DataManager.MultiUser.ShowAuthorisationsButton; }, () => { return IsMulitUser() && DataManager.MultiUser.ShowAuthorisationsButton; }));
                tiles.Add(CreatePrilevioLayoutTile(this, "Certificates", Options.MenuCerts, Options.RegularGenericConfig ? null : (int?)GenericKeys.Certificates, IsMulitUser, null));
                // Unlike Incidents, Authorisations and Surveys, Appraisals passes its combined
                // check only as the visibility delegate, leaving configOverride null.
                tiles.Add(CreatePrilevioLayoutTile(this, "Appraisals", Options.MenuAppraisals, (int?)GenericKeys.Appraisals, () => { return IsMulitUser() && DataManager.MultiUser.ShowAppraisalsButton; }, null));
                tiles.Add(CreatePrilevioLayoutTile(this, "Dashboard", Options.MenuDashboard, (int?)GenericKeys.Dashboard, IsMulitUser, null));
                tiles.Add(CreatePrilevioLayoutTile(this, "Emotions", Options.MenuEmotions, (int?)GenericKeys.Emotions, IsMulitUser, null));
                tiles.Add(CreatePrilevioLayoutTile(this, "Surveys", Options.MenuSurvey, (int?)GenericKeys.Surveys, () => { return IsMulitUser() && DataManager.MultiUser.ShowSurveysButton; }, () => { return IsMulitUser() && DataManager.MultiUser.ShowSurveysButton; }));
                tiles.Add(CreatePrilevioLayoutTile(this, "Rotas", Options.MenuRotas, (int?)GenericKeys.Rota, IsMulitUser, null));
                tiles.Add(CreatePrilevioLayoutTile(this, "Task Sheet", Options.MenuTaskSheet, (int?)GenericKeys.TaskSheet, IsMulitUser, null));
                tiles.Add(CreatePrilevioLayoutTile(this, "User Profile", Options.MenuUserProfile, Options.RegularGenericConfig ? null : (int?)GenericKeys.UserProfile, null, null));
                tiles.Add(CreatePrilevioLayoutTile(this, "Reward Card", Options.MenuRewardCard, (int?)GenericKeys.RewardCard, IsMulitUser, null));
                tiles.Add(CreatePrilevioLayoutTile(this, "Career Pathway", Options.MenuCareerPathway, (int?)GenericKeys.CareerPathway, IsMulitUser, null));

                Tiles = tiles;
            }

            // Setup nav bar
            HasNavigationBar = true;

            // Set the menu header
            HasHeader = false;
            FixedHeader = true;
            HeaderRow = Options.MenuHeaderRow;
            Header = new Grid
            {
                BackgroundColor = Options.MainMenuBackground,
                Children =
                    {
                        new Image
                        {
                            Source = Options.MenuHeaderLogo,
                            Aspect = Aspect.AspectFit,
                            VerticalOptions = LayoutOptions.Center,
                            HorizontalOptions = LayoutOptions.Center
                        }
                    }
            };

            // Set the menu footer (not logout button)
            HasTileFooter = true;
            TileFooterRow = new RowDefinition { Height = new GridLength(Options.LogoutButtonRowHeight, GridUnitType.Absolute) };
            TileFooter = new BackgroundButton
            {
                BorderRadius = Options.MainButtonBorders,
                BorderWidth = Options.MainButtonBorderWidth,
                BorderColor = Options.MainButtonBorderColor,
                BackgroundColor = Options.LogOutBackgroundColor,
                TextColor = Options.MainButtonText,
                FontFamily = Options.TextFamily,
                FontSize = Options.LargeTextSize,
                FontAttributes = FontAttributes.Bold,
                Text = "Sign out",
            };

            // Set the menu footer
            HasFooter = true;
            FixedFooter = true;
            // Auto height lets this row size to footerGrid's fixed rows with no padding or
            // spacing: 1 + 50 + 20 = 71 units.
            FooterRow = new RowDefinition { Height = new GridLength(1, GridUnitType.Auto) };
            // Three rows: a 1-unit separator line, a 50-unit strip for the footer logos and a
            // 20-unit strip that holds the start-aligned version text.
            var footerGrid = new Grid { Padding = 0, RowSpacing = 0, BackgroundColor = Options.FooterBannerBackground };
            footerGrid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(1, GridUnitType.Absolute) });
            footerGrid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(50, GridUnitType.Absolute) });
            footerGrid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(20, GridUnitType.Absolute) });
            footerGrid.Children.Add(new BoxView { BackgroundColor = Options.FooterBackground, HeightRequest = 1 }, 0, 0);
            footerGrid.Children.Add(new Image { Source = Options.FooterLogos, HorizontalOptions = LayoutOptions.Center, Aspect = Aspect.AspectFit, VerticalOptions = LayoutOptions.End }, 0, 1);
            // Row 2 gets a coloured BoxView and then the version label on top of it; the label's
            // three leading spaces indent it from the left edge.
            footerGrid.Children.Add(new BoxView { BackgroundColor = Options.FooterBackground }, 0, 2);
            // Display version text in footer
            footerGrid.Children.Add(new Label
            {
                Text = $"   {Options.VersionLabelText}",
                TextColor = Options.LightText,
                FontSize = 10,
                HorizontalOptions = LayoutOptions.Start,
                VerticalOptions = LayoutOptions.Center,
            }, 0, 2);

            // Right-aligned, 10-point label that is not added to footerGrid here; instead it is
            // passed, together with the grid, to DisplayNameInFooter in the handler below.
            Label nameLabel = new Label
            {
                TextColor = Options.LightText,
                FontSize = 10,
                HorizontalOptions = LayoutOptions.End,
                VerticalOptions = LayoutOptions.Center,
            };

            Footer = footerGrid;

            // Set the logout button
            HasTileFooter = true;
            TileFooterRow = new RowDefinition { Height = new GridLength(40, GridUnitType.Absolute) };
            TileFooter = new BackgroundButton
            {
                BorderRadius = Options.MainButtonBorders,
                BackgroundColor = Options.MainButtonBackground,
                TextColor = Options.MainButtonText,
                FontFamily = Options.TextFamily,
                FontSize = Options.LargeTextSize,
                FontAttributes = FontAttributes.Bold,
                Text = "Log Out",
            };
            ((Button)TileFooter).Clicked += (sender, e) =>
            {
                DataManager.Logout(this);
            };

            // Display name of user in footer
            RenderCompleteEventHandlers = new List<EventHandler<MenuEventArgs>>()
            {
                (s,e) => {
                    // The lambda closes over footerGrid and nameLabel, so it works on the same
                    // grid that was assigned to Footer in this constructor.
                    DisplayNameInFooter(footerGrid, nameLabel);
                }
            };
        }

        /// <summary>
        /// Returns an invisible, empty MenuTile when IncludedMenuTiles is non-empty and lacks
        /// tileName; a null or empty list includes every tile. For example, with IncludedMenuTiles
        /// = {"Courses", "News"}, "Messages" gets a hidden placeholder. Because that return comes
        /// before NextColor is read, Courses and News receive palette entries 0 and 1 with no gap.
        /// </summary>
        public static MenuTile CreatePrilevioLayoutTile(PrilevioLayout layout, string tileName, ImageSource icon, int? genericConfigKey = null, BooleanDelegate visibilityAction = null, BooleanDelegate configOverrideAction = null, int? positionConfigKey = null)
        {
            if (layout.Options.IncludedMenuTiles != null && layout.Options.IncludedMenuTiles.Count > 0 && !layout.Options.IncludedMenuTiles.Contains(tileName))
                return new MenuTile { IsVisible = false };

            Color c = layout.NextColor;

            // Create title tile with background colour
            MenuTile tile = new MenuTile()
            {
                IsButton = true,
                GenericConfigKey = genericConfigKey,
                Actions = new Dictionary<string, BooleanDelegate>() { { "visibility", visibilityAction }, { "configOverride", configOverrideAction } },
                PositionConfigKey = positionConfigKey,
                IsVisible = true
            };
            // Token keeps the tile's own name, the same one used by GenerateButtonClicks and the
            // IncludedMenuTiles filter, while the label shown may differ.
            tile.Token = tileName;
            tile.ButtonClickEvents = BaseMenuData.GenerateButtonClicks(tileName, layout);

            tile.CanScroll = true;
            tile.Width = 1; // 1 wide
            tile.Height = 1; // 1 high

            // A PageTitles entry keyed by tileName supplies the label text, otherwise the tile
            // name is used; for example, PageTitles["Stats"] = "My Stats" labels that tile "My
            // Stats" before formatting.
            tile.Content = CreateTileContent(tile, layout.Options.PageTitles != null && layout.Options.PageTitles.Keys.Contains(tileName) ? layout.Options.PageTitles[tileName] : tileName, c, icon, layout.Options);

            return tile;
        }

        /// <summary>
        /// Wraps a padded grid in a container coloured with the given colour; the grid's star row
        /// holds the icon and its 20-unit bottom row holds the label, and a notification bubble is
        /// overlaid on the icon area.
        /// </summary>
        public static Grid CreateTileContent(MenuTile tile, string tileName, Color color, ImageSource icon, Options options)
        {
            Grid tileContainer = new Grid()
            {
                BackgroundColor = color,
                Children =
                {

                }
            };

            Grid content = new Grid()
            {
                Padding = 5,
                RowDefinitions =
                {
                    new RowDefinition{ Height = new GridLength(1, GridUnitType.Star)},
                    new RowDefinition{ Height = new GridLength(20, GridUnitType.Absolute)}
                },
            };

            // This 100-unit-wide holder anchors the bubble to the icon's top-right corner rather
            // than to the edge of the whole tile.
            Grid tileIcon = new Grid() { WidthRequest = 100 };
            tileIcon.Children.Add(
                new Image()
                {
                    Source = icon,
                    Aspect = Aspect.AspectFit, 
                    WidthRequest = 100, 
                    HeightRequest = 100, 
                    VerticalOptions = LayoutOptions.Center, 
                    HorizontalOptions = LayoutOptions.Center
                }  
            );

            // Added without a position, so it lands in row 0, column 0, the star-height row above
            // the label.
            content.Children.Add(tileIcon);

            content.Children.Add(new Label()
            {
                Text = tileName.Format(options.MenuTileTextType),
                HorizontalOptions = LayoutOptions.Center,
                FontSize = options.MenuTextSize,
                TextColor = options.MenuButtonText,
                FontFamily = options.TextFamily,
                VerticalOptions = LayoutOptions.Center,
                VerticalTextAlignment = TextAlignment.Center
            }, 0, 1);

            tileContainer.Children.Add(content);

            // Create the notification view
            var notificationView = BaseMenuData.AddGenericNotificationBubble(options, tile);

            // Set layout and position of notification view
            notificationView.Margin = new Thickness(0, 7.5, 0, 0);
            notificationView.HorizontalOptions = LayoutOptions.End;
            notificationView.VerticalOptions = LayoutOptions.Start;
            // Added after the image, so within the grid it draws over the icon; the 7.5-unit top
            // margin drops it slightly below the holder's top edge.
            tileIcon.Children.Add(notificationView,0,0);

            return tileContainer;
        }

        /// <summary>
        /// True once DataManager.MultiUser holds a value; used directly as a visibility delegate
        /// and as the guard inside the combined delegates.
        /// </summary>
        public bool IsMulitUser() { return DataManager.MultiUser != null; }
    }
}
