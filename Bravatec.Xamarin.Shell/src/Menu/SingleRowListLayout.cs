/*
 * Builds a one-column, scrolling menu of tiles from an Options object, with a logo header, a
 * log-out tile footer and a full-width footer banner. The tile list is either the caller's list or
 * a fixed set made by CreateMenuTile, whose contents CreateTileContent builds. Many tiles'
 * visibility delegates call IsMulitUser, so they follow whatever DataManager.MultiUser holds when
 * they are evaluated. The constructor also registers two handlers. The pre-render handler sorts
 * tiles missing from TilesToRender into the shared coming-soon list or strips their tokens from
 * LandingDataPages[1], and may insert a Coming Soon tile. The render-complete handler passes the
 * footer and a name label to DisplayNameInFooter.
 */
using Bravatec.Xamarin.Forms;
using Bravatec.Xamarin.Forms.Menu;
using System;
using System.Collections.Generic;
using System.Linq;
using Xamarin.Forms;


namespace Bravatec.Xamarin.Shell.Menu
{
    public class SingleRowListLayout : BaseMenuData
    {
        /// <summary>
        /// The constructor only assigns layout settings, tiles and handlers, and relies on the base
        /// constructor having stored options so that the Options property is usable throughout.
        /// </summary>
        public SingleRowListLayout(Options options, List<MenuTile> customTiles = null) : base(options)
        {
            #region Grid
            Margin = 0;
            Padding = 5;
            ColumnSpacing = 5;
            RowSpacing = 5;
            CanScroll = true;
            BackgroundColor = Color.FromHex("#FFFFFF");

            // BackgroundImage is only assigned when one is supplied, so without it the menu keeps
            // whatever the base gives plus the white background colour set above.
            if (options.MenuBackgroundImage != null) { BackgroundImage = options.MenuBackgroundImage; }

            // A single star column makes every tile take the full menu width, giving one tile per
            // row.
            Columns = new ColumnDefinitionCollection()
            {
                new ColumnDefinition
                {
                    Width = new GridLength(1, GridUnitType.Star)
                }
            };

            //Has menubar?
            HasNavigationBar = true;

            //Generating tile row template
            RowTemplate = new RowDefinition
            {
                Height = new GridLength(1, GridUnitType.Auto)
            };
            #endregion

            #region Menu Actions
            Actions = new Dictionary<string, Action>();
            //The first here needs to be the value of the delegate token parameter
            //The second here is the action to run
            Actions.Add("login", Logout);
            #endregion

            #region Table Tiles
            //Generate tiles based on options list or if tiles list has items!
            if(customTiles != null)
            {
                // The caller's list is used as is, so the IncludedMenuTiles filter in
                // CreateMenuTile only applies if the caller built those tiles with it.
                Tiles = customTiles;
            }
            else
            {
                //Generate tiles completely based on whether the user is logged in and has the packages. 
                List<MenuTile> l_tiles = new List<MenuTile>();

                // When RegularGenericConfig is true the key is null, and the pre-render handler
                // needs a non-null key before a tile can go to the coming-soon list. So an
                // unrendered Courses tile then only has its token removed from the landing list.
                l_tiles.Add(CreateMenuTile(this, "Courses", Options.MenuCourses, genericConfigKey: Options.RegularGenericConfig ? null : (int?)GenericKeys.MyCourses, visibilityAction: null));
                l_tiles.Add(CreateMenuTile(this, "Messages", Options.MenuMessages, genericConfigKey: Options.RegularGenericConfig ? null : (int?)GenericKeys.Messages, visibilityAction: () => IsMulitUser()));
                l_tiles.Add(CreateMenuTile(this, "Stats", Options.MenuStats, genericConfigKey: Options.RegularGenericConfig ? null : (int?)GenericKeys.Statistics, visibilityAction: null));
                // Events, Site Stats, Social Learning and the other tiles that cast the key
                // directly get a generic config key whatever RegularGenericConfig says.
                l_tiles.Add(CreateMenuTile(this, "Events", Options.MenuEvents, genericConfigKey: (int?)GenericKeys.Events, visibilityAction: () => IsMulitUser()));
                // The && short-circuits, so HasSiteDescendants is only read after IsMulitUser
                // confirms MultiUser is non-null. The same predicate is stored as both the
                // visibility and configOverride delegates.
                l_tiles.Add(CreateMenuTile(this, "Site Stats", Options.MenuSites, genericConfigKey: (int?)GenericKeys.SiteStatistics, visibilityAction: () => (IsMulitUser() && DataManager.MultiUser.HasSiteDescendants), configOverrideAction: () => (IsMulitUser() && DataManager.MultiUser.HasSiteDescendants)));
                l_tiles.Add(CreateMenuTile(this, "Bookshelf", Options.MenuBookshelf, genericConfigKey: Options.RegularGenericConfig ? null : (int?)GenericKeys.MyBookshelf, visibilityAction: () => IsMulitUser()));
                l_tiles.Add(CreateMenuTile(this, "News", Options.MenuNews, genericConfigKey: Options.RegularGenericConfig ? null : (int?)GenericKeys.News, visibilityAction: () => IsMulitUser()));
                l_tiles.Add(CreateMenuTile(this, "Training Record", Options.MenuTraining, genericConfigKey: Options.RegularGenericConfig ? null : (int?)GenericKeys.TrainingRecord, visibilityAction: () => IsMulitUser()));
                l_tiles.Add(CreateMenuTile(this, "Videos", Options.MenuVideos, genericConfigKey: Options.RegularGenericConfig ? null : (int?)GenericKeys.Videos, visibilityAction: () => IsMulitUser()));
                l_tiles.Add(CreateMenuTile(this, "Social Learning", Options.MenuSocial, genericConfigKey: (int?)GenericKeys.SocialLearning, visibilityAction: () => IsMulitUser()));
                l_tiles.Add(CreateMenuTile(this, "Incidents", Options.MenuIncidents, genericConfigKey: (int?)GenericKeys.Incidents, visibilityAction: () => (IsMulitUser() && DataManager.MultiUser.ShowIncidentsButton), configOverrideAction: () => (IsMulitUser() && DataManager.MultiUser.ShowIncidentsButton)));
                l_tiles.Add(CreateMenuTile(this, "Authorisations", Options.MenuAuthorisations, genericConfigKey: (int?)GenericKeys.Authorisations, visibilityAction: () => (IsMulitUser() && DataManager.MultiUser.ShowAuthorisationsButton), configOverrideAction: () => (IsMulitUser() && DataManager.MultiUser.ShowAuthorisationsButton)));
                l_tiles.Add(CreateMenuTile(this, "Certificates", Options.MenuCerts, genericConfigKey: Options.RegularGenericConfig ? null : (int?)GenericKeys.Certificates, visibilityAction: () => IsMulitUser()));
                // Unlike Incidents or Surveys, Appraisals gets only a visibility delegate, so its
                // configOverride entry holds null.
                l_tiles.Add(CreateMenuTile(this, "Appraisals", Options.MenuAppraisals, genericConfigKey: (int?)GenericKeys.Appraisals, visibilityAction: () => (IsMulitUser() && DataManager.MultiUser.ShowAppraisalsButton)));
                l_tiles.Add(CreateMenuTile(this, "Dashboard", Options.MenuDashboard, genericConfigKey: (int?)GenericKeys.Dashboard, visibilityAction: () => IsMulitUser()));
                l_tiles.Add(CreateMenuTile(this, "Emotions", Options.MenuEmotions, genericConfigKey: (int?)GenericKeys.Emotions, visibilityAction: () => IsMulitUser()));
                l_tiles.Add(CreateMenuTile(this, "Surveys", Options.MenuSurvey, genericConfigKey: (int?)GenericKeys.Surveys, visibilityAction: () => (IsMulitUser() && DataManager.MultiUser.ShowSurveysButton), configOverrideAction: () => (IsMulitUser() && DataManager.MultiUser.ShowSurveysButton)));
                l_tiles.Add(CreateMenuTile(this, "Rotas", Options.MenuRotas, genericConfigKey: (int?)GenericKeys.Rota, visibilityAction: () => IsMulitUser()));
                l_tiles.Add(CreateMenuTile(this, "Task Sheet", Options.MenuTaskSheet, genericConfigKey: (int?)GenericKeys.TaskSheet, visibilityAction: () => IsMulitUser()));
                l_tiles.Add(CreateMenuTile(this, "User Profile", Options.MenuUserProfile, genericConfigKey: Options.RegularGenericConfig ? null : (int?)GenericKeys.UserProfile, visibilityAction: null));
                l_tiles.Add(CreateMenuTile(this, "Reward Card", Options.MenuRewardCard, genericConfigKey: (int?)GenericKeys.RewardCard, visibilityAction: () => IsMulitUser()));
                l_tiles.Add(CreateMenuTile(this, "Career Pathway", Options.MenuCareerPathway, genericConfigKey: (int?)GenericKeys.CareerPathway, visibilityAction: () => IsMulitUser()));
                // The Trainer tile is keyed on GenericKeys.MyEvents rather than
                // GenericKeys.Events, so the two tiles read separate config rows.
                l_tiles.Add(CreateMenuTile(this, "Trainer", Options.MenuEventTrainer, genericConfigKey: (int?)GenericKeys.MyEvents, visibilityAction: () => (IsMulitUser() && DataManager.MultiUser.ShowEventTrainerButton)));

                Tiles = l_tiles;
            }
            #endregion

            //Sorts the tiles that are not rendered into the coming soon list or removes them from the landing data.
            PreRenderEventHandlers = new List<EventHandler<MenuEventArgs>>() { (sender, e) => {

                /*
                 How this works : 

                    First we find the tiles that are not rendered.
                    A tile may have a generic config key (ie. the number e.g. 430 is a row in Generic_Configuration).

                    If the user has a coming soon configuration for that key, the tile is added to the coming soon list.
                    Otherwise the tile name is removed from the landing data on the options.
                    This is used in the blank page on the other end as a list from which to iterate through Packages_In_Category and create
                    the correct packages. 

                    Rendered tiles are removed from the landing data as well.
                 */
                foreach (var t_mt in e.Menu.MenuData.Tiles)
                {
                    // Tiles are matched to the rendered set by Token alone, so a zero count means
                    // no rendered tile shares this tile's token.
                    if(e.Menu.MenuData.TilesToRender.Count(c => c.Token == t_mt.Token) == 0)
                    {
                        // The null checks come before the lookup so that MultiUser is not
                        // dereferenced when absent. For example, the Events tile goes to the
                        // coming-soon list only if some GenericConfigMultiLevel row has its key id
                        // and the exact value "Coming Soon".
                        if (t_mt.GenericConfigKey != null && DataManager.MultiUser != null && (DataManager.MultiUser.GenericConfigMultiLevel.Count(c => c.Generic_Configuration_Key_Id == t_mt.GenericConfigKey.Value && c.Value == "Coming Soon") > 0))
                        {
                            //If the user doesn't contain a generic config but the generic config exists in db, the menu tile is being configured to be added to the list as coming soon. 
                            DataManager.Options.l_MenuTilesComingSoon.Add(t_mt);
                        }
                        else
                        {
                            // Any token beginning with "Incident", such as "Incidents", also
                            // removes the "Accidents & Incidents" entry, because that landing item
                            // does not match the tile's token.
                            if (t_mt.Token != null && t_mt.Token.StartsWith("Incident"))
                            {
                                // Both removals index LandingDataPages[1], so Options must hold at
                                // least two landing pages or this handler throws.
                                options.LandingDataPages[1].ListItems.Remove("Accidents & Incidents");
                            }

                            options.LandingDataPages[1].ListItems.Remove(t_mt.Token);
                        }
                    }
                    else
                    {
                        //Remove the button from the package list. 
                        options.LandingDataPages[1].ListItems.Remove(t_mt.Token);
                    }
                }

                #region Coming Soon tile
                // With MultiUser null the ?. yields a null count, and null > 0 is false, so no
                // Coming Soon tile is added. Otherwise a row needs table id 1, a Parent_Id equal
                // to the user's MultiId and the value "Coming Soon".
                if (DataManager.MultiUser?.GenericConfigMultiLevel.Count(c => (c.Generic_Configuration_Table_Id == 1 && (c.Parent_Id == DataManager.MultiUser?.MultiId) && c.Value == "Coming Soon")) > 0)
                {
                    // This tile has no generic config key and only a null visibility entry in
                    // Actions, so the sorting loop above never sends it to the coming-soon list.
                    var comingSoonTile = new MenuTile()
                    {
                        IsButton = true,
                        IsVisible = true,
                        Actions = new Dictionary<string, Bravatec.Xamarin.Forms.BooleanDelegate> { { "visibility", null } },
                        Token = "Coming Soon",
                        ButtonClickEvents = GenerateButtonClicks("Coming Soon", this),
                        CanScroll = true,
                        Width = 1,
                        Height = 1,
                    };
                    // Passing the name "Coming Soon" switches CreateTileContent to its coming-soon
                    // styling, and the null icon is fine because the icon column is left out in
                    // that mode.
                    comingSoonTile.Content = CreateTileContent(comingSoonTile, "Coming Soon", null, Options);

                    // Inserting at index 1 places the tile second among the rendered tiles, and it
                    // needs TilesToRender to hold at least one tile or Insert throws.
                    TilesToRender.Insert(1, comingSoonTile);
                }
#endregion


            } };
                                                            


            #region Menu header

            //Is there a static header that is not rendered with the tiles?
            //Good option to place the page title or section title in
            HasHeader = true;

            //Does the menu grid header span the entire area above the menu
            //or does it have the width of a menu tile?
            FixedHeader = true;

            // The header row height comes straight from Options.LoginHeaderRow.
            HeaderRow = new RowDefinition
            {
                Height = Options.LoginHeaderRow
            };

            // The header is a grid holding just the centred, aspect-fit logo on the main menu
            // background.
            var header = new Grid
            {
                BackgroundColor = Options.MainMenuBackground,
                Children =
                {
                    new Image
                    {
                        Source = Options.MenuHeaderLogo,
                        Aspect = Aspect.AspectFit,
                        VerticalOptions = LayoutOptions.Center,
                        HorizontalOptions = LayoutOptions.Center,
                    }
                }
            };

            //This grid can be any size
            Header = header;

            //Tile footers are tiles beneath the footer on the menu.
            //They may exist within the width of the menu or across the full width of it.
            //Useful for action buttons - signout, log out etc.
            HasTileFooter = true;
            // This tile footer row and the Sign out button below are replaced later in the
            // constructor by a 60-unit row and a Log Out button.
            TileFooterRow = new RowDefinition
            {
                Height = new GridLength(Options.LogoutButtonRowHeight, GridUnitType.Absolute)
            };
            TileFooter = new BackgroundButton
            {
                BackgroundColor = Options.MainButtonBackground,
                BorderRadius = Options.MainButtonBorders,
                TextColor = Options.MainButtonText,
                FontAttributes = FontAttributes.Bold,
                FontFamily = Options.TextFamily,
                FontSize = Options.LargeTextSize,
                Text = "Sign out",
            };
            #endregion

            #region Menu footer
            //Footer grids spans the whole screen not the menu

            //Any footers?
            HasFooter = true;

            //Does the menu footer span the entire area height the menu space
            //or does it have the height of a menu tile?
            FixedFooter = true;

            // The Auto footer row sizes to footerGrid, whose three absolute rows add up to 1 + 50
            // + 20 = 71 units with zero row spacing.
            FooterRow = new RowDefinition { Height = new GridLength(1, GridUnitType.Auto)};

            // Row 0 is a one-unit divider line, row 1 holds the footer logos, and row 2 is a
            // 20-unit strip. The version label sits above the row-2 BoxView because it is added
            // later.
            var footerGrid = new Grid
            {
                Padding = 0,
                RowSpacing = 0,
                BackgroundColor = Options.FooterBannerBackground,
                RowDefinitions =
                {
                    new RowDefinition
                    {
                        Height = new GridLength(1, GridUnitType.Absolute)
                    },
                    new RowDefinition
                    {
                        Height = new GridLength(50, GridUnitType.Absolute)
                    },
                    new RowDefinition
                    {
                        Height = new GridLength(20, GridUnitType.Absolute)
                    }
                },
                Children =
                {
                    {new BoxView
                    {
                        BackgroundColor = Options.FooterBackground,
                        HeightRequest = 1
                    },0,0},
                    {new Image
                    {
                        Source = Options.FooterLogos,
                        HorizontalOptions = LayoutOptions.Center,
                        Aspect = Aspect.AspectFit,
                        VerticalOptions = LayoutOptions.Center,
                    }, 0,1},
                    {new BoxView
                    {
                        BackgroundColor = Options.FooterBackground
                    }, 0,2},
                    {new Label
                    {
                        // The three leading spaces pad the version text away from the left edge,
                        // since the label is start-aligned and the grid has no padding.
                        Text = "   " + Options.VersionLabelText,
                        TextColor = Options.LightText,
                        FontSize = 10,
                        HorizontalOptions = LayoutOptions.Start,
                        VerticalOptions = LayoutOptions.Center,

                    }, 0,2 }
                }
            };


            // nameLabel is not placed in footerGrid here; both are handed to DisplayNameInFooter
            // when rendering completes.
            var nameLabel = new Label
            {
                TextColor = Options.LightText,
                FontSize = 10,
                HorizontalOptions = LayoutOptions.End,
                VerticalOptions = LayoutOptions.Center
            };

            //By ref as this grid can be any size!
            Footer = footerGrid;

            HasTileFooter = true;
            // These assignments are the ones in effect, so the menu ends up with the 60-unit Log
            // Out footer rather than the earlier Sign out button.
            TileFooterRow = new RowDefinition
            {
                Height = new GridLength(60, GridUnitType.Absolute)
            };

            // The grey Log Out button is wired just below to call DataManager.Logout with this
            // layout. That wiring goes through a cast to Button, so it relies on BackgroundButton
            // being a Button.
            TileFooter = new BackgroundButton
            {
                HeightRequest = 60,
                BorderRadius = Options.MainButtonBorders,
                BorderColor = Color.FromHex("CBCBCB"),
                BorderWidth = 1,
                FontFamily = Options.TextFamily,
                FontSize = Options.LargeTextSize,
                Text = "Log Out",
                BackgroundColor = Color.FromHex("E6E6E6"),
                TextColor = Options.MenuButtonText,
                FontAttributes = FontAttributes.None
            };
            (TileFooter as Button).Clicked += (sender, e) => DataManager.Logout(this);

            // This runs after the menu has rendered, when the footer grid exists in the layout and
            // can take the name label.
            RenderCompleteEventHandlers = new List<EventHandler<MenuEventArgs>>() { (sender, e) => {
                DisplayNameInFooter(footerGrid, nameLabel);
            } };
            
            #endregion
        }

        #region Menu Tile Generation

        /// <summary>
        /// A null or empty IncludedMenuTiles keeps every tile; otherwise a name missing from it
        /// gets a bare invisible tile with no token, actions or content. For example, with
        /// IncludedMenuTiles holding "Courses" and "News", the "Stats" call returns that blank
        /// tile. Actions always carries both the visibility and configOverride keys, even when the
        /// delegate is null. The constructor's calls never pass positionConfigKey, so it stays null
        /// for them.
        /// </summary>
        public static MenuTile CreateMenuTile
            (SingleRowListLayout layout, 
            string tileName, 
            ImageSource icon, 
            int? genericConfigKey = null, 
            Bravatec.Xamarin.Forms.BooleanDelegate visibilityAction = null, 
            Bravatec.Xamarin.Forms.BooleanDelegate configOverrideAction = null,
            int? positionConfigKey = null)
        { 
            //Check if included
            if (layout.Options.IncludedMenuTiles != null && layout.Options.IncludedMenuTiles.Count > 0 && !layout.Options.IncludedMenuTiles.Contains(tileName))
            {
                return new MenuTile { IsVisible = false };
            }

            //Tiles are full content based views. String or image views are easy, but custom content can be whatever you want.
            var tile = new MenuTile
            {
                IsButton = true,
                GenericConfigKey = genericConfigKey,
                PositionConfigKey= positionConfigKey,
                Actions = new Dictionary<string, Bravatec.Xamarin.Forms.BooleanDelegate>{{"visibility", visibilityAction }, {"configOverride", configOverrideAction } },
                IsVisible = true,
                Token = tileName,
                ButtonClickEvents = GenerateButtonClicks(tileName, layout),
                CanScroll = true,
                Width = 1,
                Height = 1
            };
             // PageTitles only changes the displayed text. If PageTitles maps "Stats" to
             // "Statistics", the label reads Statistics but the Token stays "Stats" for rendering
             // matches and landing-list removal.
             tile.Content = CreateTileContent(tile, (layout.Options.PageTitles == null || !layout.Options.PageTitles.Keys.Contains(tileName)) ? tileName : layout.Options.PageTitles[tileName], icon, layout.Options);

            return tile;
        }

        

        /// <summary>
        /// Coming-soon mode is chosen by the display name, so any tile whose shown title is exactly
        /// "Coming Soon" gets the centred bold style. The content stacks a 70-unit bordered Button
        /// as the backdrop under an inner grid holding the icon and label.
        /// </summary>
        public static Grid CreateTileContent(MenuTile tile, string tileName, ImageSource icon, Options options)
        {
            var comingSoon = tileName == "Coming Soon";

            var grid = new Grid
            {
                HeightRequest = 70,
                Padding = new Thickness(0),
                ColumnSpacing = 5,
                RowSpacing = 0,
                Children =
                {
                    new Button
                    {
                        // The coming-soon tile uses the main button colour and other tiles use the
                        // menu button colour, which sets it apart in the list.
                        BackgroundColor = comingSoon ? options.MainButtonBackground : options.MenuButtonBackground,
                        HeightRequest = 70,
                        Margin = 0,
                        BorderRadius = 4,
                        BorderWidth = 1,
                        BorderColor = Color.FromHex("DDDDDD")
                    }
                }
            };

            // The Auto first column sizes to the 65-unit icon wrapper, and the star column gives
            // the label the remaining width.
            var inner = new Grid
            {
                ColumnDefinitions =
                {
                    new ColumnDefinition
                    {
                        Width = new GridLength(1, GridUnitType.Auto)
                    },
                    new ColumnDefinition
                    {
                        Width = new GridLength(1, GridUnitType.Star)
                    }
                }
            };

            // The wrapper is wider than the 50-unit icon, which leaves room beside it and a cell
            // for the notification bubble added at the end.
            var wrap = new Grid
            {
                WidthRequest = 65,
                Children =
                    {
                        {new Image
                        {
                            Source = icon,
                            Aspect = Aspect.AspectFit,
                            WidthRequest = 50,
                            HeightRequest = 50,
                            VerticalOptions = LayoutOptions.Center,
                            HorizontalOptions = LayoutOptions.Center,
                        }, 0,0}
                    }
            };

            // Coming-soon tiles leave out the icon column, so their label is the only visible
            // content.
            if (!comingSoon)
            {
                inner.Children.Add(wrap, 0, 0);
            }

            var label = new Label
            {
                Text = tileName.Format(options.MenuTileTextType),
                HorizontalOptions = comingSoon ? LayoutOptions.Center : LayoutOptions.Start,
                FontSize = comingSoon ? options.MenuTextSize + 6 : options.MenuTextSize,
                FontAttributes = comingSoon ? FontAttributes.Bold : FontAttributes.None,
                TextColor = comingSoon ? Color.White : options.MenuButtonText,
                FontFamily = options.TextFamily,
                VerticalOptions = LayoutOptions.Center,
                VerticalTextAlignment = TextAlignment.Center
            };

            if (!comingSoon)
            {
                inner.Children.Add(label, 1, 0);
            }
            else
            {
                // This overload takes left, right, top and bottom, so column 0 to 2 and row 0 to 1
                // span both columns. That lets the centred coming-soon label sit in the middle of
                // the whole tile.
                inner.Children.Add(label, 0, 2, 0, 1);
            }

            grid.Children.Add(inner);

            // The bubble is pinned with a 7.5-unit top margin to the top right of the icon
            // wrapper. For a coming-soon tile the wrapper was never added to inner, so the bubble
            // is not shown.
            var notify = AddGenericNotificationBubble(options, tile);
            notify.Margin = new Thickness(0, 7.5, 0, 0);
            notify.HorizontalOptions = LayoutOptions.End;
            notify.VerticalOptions = LayoutOptions.Start;
            wrap.Children.Add(notify, 0, 0);

            return grid;
        }
        #endregion



        #region Menu Behaviors

        /// <summary>
        /// Function to detect whether there is a lm (multi user extended) object in existence. 
        /// </summary>
        /// <returns></returns>
        public bool IsMulitUser()
        {
            // The check is re-run on each call, so the tile delegates that use it reflect
            // MultiUser at evaluation time rather than at construction.
            return DataManager.MultiUser != null;
        }

#endregion
    }
}
