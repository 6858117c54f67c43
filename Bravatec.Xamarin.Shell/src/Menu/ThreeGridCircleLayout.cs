/*
 * Builds a tile menu whose tiles are coloured circles with an icon and label, laid out in three
 * equal columns (five on tablets). The constructor sets the base menu's layout, header, logout
 * footer button and a fixed footer. It then creates each tile through CreateNewWaveLayoutTile,
 * which draws a colour from NextColor in creation order and appends a matching entry to
 * _menuNavigationItems. That list becomes the sidebar when sidebar is true. CreateTileContent
 * builds each tile's view: a disabled round button used as a coloured disc, an icon over it, a
 * label and a notification bubble.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Xamarin.Forms;
using Bravatec.Xamarin.Forms;
using Bravatec.Xamarin.Forms.Menu;

namespace Bravatec.Xamarin.Shell.Menu
{
    public class ThreeGridCircleLayout : BaseMenuData
    {
		/// <summary>
		/// Index into ColorPalette of the colour NextColor returns next; shared by all tiles built
		/// for this layout.
		/// </summary>
		private int currentColor = 0;

		/// <summary>
		/// Hands out palette colours in turn and wraps around, so with four colours successive
		/// reads give indexes 0, 1, 2, 3, then 0 again.
		/// </summary>
		public Color NextColor
		{
			get
			{
				// The reset happens before the read, so the index stays in range even if
				// ColorPalette is later replaced by a shorter palette.
				if(currentColor >= ColorPalette.Count())
				{
					currentColor = 0;
				}
				
				return ColorPalette[currentColor++];
			}
		}
		
        /// <summary>
        /// When sidebar is true, the navigation items gathered while the tiles are built are also
        /// shown as a sidebar.
        /// </summary>
        public ThreeGridCircleLayout(Options options, bool sidebar = false)
            : base(options)
        {
			// When options supply no palette, the palette from the base class is kept.
			if(options.ColorPalette != null)
			{
				ColorPalette = options.ColorPalette;
			}

			Margin = 0;
			Padding = 5;
			ColumnSpacing = 5;
			RowSpacing =5;
			CanScroll = true;
			BackgroundColor = Color.FromHex("#FFFFFF");

			if(options.MenuBackgroundImage != null)
			{
				BackgroundImage = options.MenuBackgroundImage;
			}

			Columns = new ColumnDefinitionCollection
			{
				new ColumnDefinition{
					Width = new GridLength(1, GridUnitType.Star)
				},
				new ColumnDefinition{
					Width = new GridLength(1, GridUnitType.Star)
				},
				new ColumnDefinition{
					Width = new GridLength(1, GridUnitType.Star)
				}

			};

			// Tablets get two more star columns, five in all, so the same tiles flow into fewer,
			// wider rows.
			if(Device.Idiom == TargetIdiom.Tablet)
			{
				Columns.AddRange(new ColumnDefinitionCollection
				{
					new ColumnDefinition{
						Width = new GridLength(1, GridUnitType.Star)
					},
					new ColumnDefinition{
						Width = new GridLength(1, GridUnitType.Star)
					}

				});
			}

			// Auto height lets each row this template builds size itself to the circle and label
			// inside it.
			RowTemplate = new RowDefinition
			{
				Height = new GridLength(1, GridUnitType.Auto)
			};



			// ACTION GENERATION - Maps Data Manager action names to functional actions
			Actions = new Dictionary<string, Action>();
			// The dictionary is newly created here, so "login", bound to Logout, is its only entry
			// after construction.
			Actions.Add("login", Logout);




			// Generate standard menu tiles

			List<MenuTile> tiles = new List<MenuTile>
			{
				CreateNewWaveLayoutTile(this, "Courses", Options.MenuCourses,genericConfigKey:Options.RegularGenericConfig?null:(int?)GenericKeys.MyCourses),
				CreateNewWaveLayoutTile(this,"Messages", Options.MenuMessages,genericConfigKey:Options.RegularGenericConfig?null:(int?)GenericKeys.Messages,visibilityAction:IsMulitUser),
				CreateNewWaveLayoutTile(this,   "Stats",Options.MenuStats,genericConfigKey:Options.RegularGenericConfig?null:(int?)GenericKeys.Statistics),
				CreateNewWaveLayoutTile(this,   "Events",Options.MenuEvents,genericConfigKey:(int?)GenericKeys.Events,visibilityAction:IsMulitUser),
				CreateNewWaveLayoutTile(this, "Site Stats", Options.MenuSites, genericConfigKey: (int?)GenericKeys.SiteStatistics, visibilityAction: () => IsMulitUser() && DataManager.MultiUser.HasSiteDescendants),
				CreateNewWaveLayoutTile(this,   "Bookshelf",Options.MenuBookshelf,genericConfigKey:Options.RegularGenericConfig?null:(int?)GenericKeys.MyBookshelf,visibilityAction:IsMulitUser),
				CreateNewWaveLayoutTile(this,   "News",Options.MenuNews,genericConfigKey:Options.RegularGenericConfig?null:(int?)GenericKeys.News,visibilityAction:IsMulitUser),
				CreateNewWaveLayoutTile(this,   "Training Record",Options.MenuTraining,genericConfigKey:Options.RegularGenericConfig?null:(int?)GenericKeys.TrainingRecord,visibilityAction:IsMulitUser),
				CreateNewWaveLayoutTile(this,   "Videos",Options.MenuVideos,genericConfigKey:Options.RegularGenericConfig?null:(int?)GenericKeys.Videos,visibilityAction:IsMulitUser),
				CreateNewWaveLayoutTile(this,   "Social Learning",Options.MenuSocial,genericConfigKey:(int?)GenericKeys.SocialLearning,visibilityAction:IsMulitUser),
				CreateNewWaveLayoutTile(this, "Incidents", Options.MenuIncidents, genericConfigKey: (int?)GenericKeys.Incidents, visibilityAction: () => IsMulitUser() && DataManager.MultiUser.ShowIncidentsButton),
				CreateNewWaveLayoutTile(this,   "Authorisations",Options.MenuAuthorisations,genericConfigKey:Options.RegularGenericConfig?null:(int?)GenericKeys.Authorisations,visibilityAction:() => IsMulitUser() && DataManager.MultiUser.ShowAuthorisationsButton),
				CreateNewWaveLayoutTile(this, "Certificates", Options.MenuCerts, genericConfigKey: Options.RegularGenericConfig?null:(int?)GenericKeys.Certificates, visibilityAction: () => IsMulitUser() && (!DataManager.MultiUser.ManagerOnlyCerts || DataManager.MultiUser.HasDescendants)),
				CreateNewWaveLayoutTile(this, "Appraisals", Options.MenuAppraisals, genericConfigKey: (int?)GenericKeys.Appraisals, visibilityAction: () => IsMulitUser() && DataManager.MultiUser.ShowAppraisalsButton),
				CreateNewWaveLayoutTile(this,   "Dashboard",Options.MenuDashboard,genericConfigKey:(int?)GenericKeys.Dashboard,visibilityAction:IsMulitUser),
				CreateNewWaveLayoutTile(this,   "Emotions",Options.MenuEmotions,genericConfigKey:(int?)GenericKeys.Emotions,visibilityAction:IsMulitUser),
				CreateNewWaveLayoutTile(this, "Surveys", Options.MenuSurvey, genericConfigKey: (int?)GenericKeys.Surveys, visibilityAction: () => IsMulitUser() && DataManager.MultiUser.ShowSurveysButton),
				CreateNewWaveLayoutTile(this,   "Rotas",Options.MenuRotas,genericConfigKey:(int?)GenericKeys.Rota,visibilityAction:IsMulitUser),
				CreateNewWaveLayoutTile(this,   "Task Sheet",Options.MenuTaskSheet,genericConfigKey:(int?)GenericKeys.TaskSheet,visibilityAction:IsMulitUser),
				CreateNewWaveLayoutTile(this,   "User Profile",Options.MenuUserProfile,genericConfigKey:Options.RegularGenericConfig?null:(int?)GenericKeys.UserProfile),
				CreateNewWaveLayoutTile(this,   "Reward Card",Options.MenuRewardCard,genericConfigKey:(int?)GenericKeys.RewardCard,visibilityAction:IsMulitUser),
				CreateNewWaveLayoutTile(this,   "Career Pathway",Options.MenuCareerPathway,genericConfigKey:(int?)GenericKeys.CareerPathway,visibilityAction:IsMulitUser),
				CreateNewWaveLayoutTile(this,   "Miles",options.MenuAuthorisations,genericConfigKey:(int?)809,visibilityAction:IsMulitUser),
				CreateNewWaveLayoutTile(this, "Trainer", Options.MenuEventTrainer, genericConfigKey: (int?)GenericKeys.MyEvents, visibilityAction: () => IsMulitUser() && DataManager.MultiUser.ShowEventTrainerButton)
			};


			// The list order fixes which palette colour each tile gets and the order of sidebar
			// items. Tiles excluded by IncludedMenuTiles stay in the list as invisible
			// placeholders. Where RegularGenericConfig is true, several tiles pass a null config
			// key instead of their GenericKeys value.
			Tiles = tiles;

            HasHeader = true;
            FixedHeader = true;
            HeaderRow = options.MenuHeaderRow;

			// The iOS-only header paints a status bar strip. The first BoxView fills the whole
			// grid, and the second box and logo start 20 units down, so only the top 20 units show
			// the status bar colour.
			if (options.IOSStatusBarBackgroundMenu && Device.RuntimePlatform == "iOS")
			{
				Header = new Grid
				{
					BackgroundColor = Options.MainMenuBackground,
					Children = {
						new BoxView
						{
							BackgroundColor = options.iOSStatusBarBackgroundColor,
						},
						new BoxView
						{
							BackgroundColor = options.MainMenuBackground,
							Margin = new Thickness(0,20,0,0)
						},
						new Image
						{
							Source = Options.MenuHeaderLogo,
							Aspect = Aspect.AspectFit,
							Margin = new Thickness(0,20,0,0)
						}
					}
				};
			}
			else
			{
				// Without the iOS status bar option, the header is just the logo on the main menu
				// background.
				Header = new Grid
				{
					BackgroundColor = Options.MainMenuBackground,
					Children = {
						new Image
						{
							Source = Options.MenuHeaderLogo,
							Aspect = Aspect.AspectFit
						}
					}
				};
			}


			// Adds a footer to the menu.  This will be the logout button
			HasTileFooter = options.ShowLogoutButtonOnMenu;
			// The logout row has a fixed height taken from LogoutButtonRowHeight, converted to
			// double for GridLength.
			TileFooterRow = new RowDefinition{
                Height = new GridLength((double)Options.LogoutButtonRowHeight, GridUnitType.Absolute)
            };
            // This button is only shown when ShowLogoutButtonOnMenu set HasTileFooter; its click
            // handler is attached further down.
            TileFooter = new BackgroundButton
			{
                BorderRadius = Options.MainButtonBorders,
                BorderWidth = Options.MainButtonBorderWidth,
                BorderColor = Options.MainButtonBorderColor,
                FontFamily = Options.TextFamily,
                FontSize = Options.LargeTextSize,
				BackgroundColor = Options.LogOutBackgroundColor,
                TextColor = Options.MainButtonText,
                FontAttributes = FontAttributes.Bold,

                Text = "Log out"
			};


            // Toggles that the tile has a footer
            HasFooter = true;
            // Unlike the tile footer, this bottom footer is always present and fixed.
            FixedFooter = true;
            FooterRow = new RowDefinition
            {
                Height = new GridLength(1, GridUnitType.Auto)
            };

			// Row heights are 1, 50 and 20. They hold a one-unit divider line, the footer logos,
			// and a bottom strip where the version label sits over a BoxView in the same cell
			// (column 0, row 2).
			var footerGrid = new Grid
			{
				RowSpacing = 0,
				Padding = 0,
				BackgroundColor = Options.PageBackground,
				RowDefinitions =
                {
                    new RowDefinition {Height = new GridLength(1,GridUnitType.Absolute)},
                    new RowDefinition {Height = new GridLength(50,GridUnitType.Absolute)},
                    new RowDefinition {Height = new GridLength(20,GridUnitType.Absolute)}
                },
                Children =
                {
                    {new BoxView{BackgroundColor = Options.FooterBackground, HeightRequest = 1}, 0,0},
                    {new Image{Source = Options.FooterLogos, HorizontalOptions = LayoutOptions.Center, Aspect =Aspect.AspectFill,VerticalOptions = LayoutOptions.End}, 0,1},
                    {new BoxView{BackgroundColor = Options.FooterBackground}, 0,2},
					{new Label{Text = "   "+Options.VersionLabelText, TextColor = Options.LightText, FontSize = 10, HorizontalOptions = LayoutOptions.Start, VerticalOptions = LayoutOptions.Center }, 0,2}
                }
			};

			
			

			// This label is not placed in footerGrid here. It is passed, together with footerGrid,
			// to DisplayNameInFooter each time rendering completes.
			Label nameLabel = new Label
            {
                TextColor = Options.LightText,

                FontSize = 10,
                HorizontalOptions = LayoutOptions.End,
                VerticalOptions = LayoutOptions.Center,
			};

            // Apply the built header and footer to the menu
            Footer = footerGrid;


            // Setup the logout button within the tile footer
            ((Button)TileFooter).Clicked += (object sender, EventArgs e) =>
            {
                // The layout passes itself so DataManager knows which menu is logging out.
                DataManager.Logout(this);
            };


            // Subscribes on render events.  Used currently to show the current username at the bottom of the menu page
            RenderCompleteEventHandlers = new List<EventHandler<MenuEventArgs>>()
            {
                (sender,e) =>
                {
                    // Runs after every completed render, not only the first.
                    DisplayNameInFooter(footerGrid,nameLabel);
                }
            };

			// This must follow the tile list, because each CreateNewWaveLayoutTile call has just
			// added its item to _menuNavigationItems.
			if (sidebar)
			{
				SidebarData = new MenuSidebarData
				{
					Items = _menuNavigationItems
				};
			}
		}


        /// <summary>
        /// Builds one button tile. It filters by IncludedMenuTiles, takes the next palette colour,
        /// builds the tile content and registers a sidebar item. The visibility delegate is stored
        /// under the "visibility" key, and a null delegate is stored as is.
        /// </summary>
        public static MenuTile CreateNewWaveLayoutTile(ThreeGridCircleLayout layout, string tileName, ImageSource icon, int? genericConfigKey = null, BooleanDelegate visibilityAction = null, bool showTile = true, int sizeX = 1, int sizeY = 1)
		{

			// A null or empty IncludedMenuTiles includes every tile; otherwise the exact tile name
			// must be listed. With ["Courses","News"], "Stats" returns a bare invisible tile that
			// takes no colour, has no token or content and gets no sidebar entry.
			if(layout.Options.IncludedMenuTiles != null 
			   && layout.Options.IncludedMenuTiles.Count > 0
			   && !(layout.Options.IncludedMenuTiles.Contains(tileName)))
			{
				// If element is not included in the menu then it is made invisible and returned
				return new MenuTile
				{
					IsVisible = false
				};
			}


			// Generates a new color from the color palette given the to the layout
			Color color = layout.NextColor;

			// Token holds the raw tile name, and GenerateButtonClicks builds this tile's click
			// handling from that name and the layout.
			MenuTile tile = new MenuTile
			{
				// Passes the config id
				GenericConfigKey = genericConfigKey,

				// Configures action passing delegates which allow content to govern its own visibility and navigation
                Actions = new Dictionary<string, BooleanDelegate> { 
					{"visibility",visibilityAction} , 
				},

				// Sets visibility to true, default
				IsVisible = showTile,

				// Sets the token, used for distinguishing the tiles
				Token = tileName,

				// Sets the tiles as buttons
				IsButton = true,

				ButtonClickEvents = GenerateButtonClicks(tileName, layout),

				// Sets scrolling for tile content 
				CanScroll = false,

				Width = sizeX,
				Height = sizeY
			};

			// The displayed title comes from PageTitles when it has the tile name as a key,
			// otherwise the name itself. The id passed alongside stays the raw tile name.
			tile.Content = CreateTileContent(tile, (layout.Options.PageTitles != null && layout.Options.PageTitles.Keys.Contains(tileName)) ? layout.Options.PageTitles[tileName] : tileName, color, tileName, icon, layout.Options);


			// Generates an entry in the menu navigation menu
			AddNavgiationBarButton(layout, tileName, tile);

			// The tile's size in grid cells comes from sizeX and sizeY, both 1 by default.
			return tile;
		}

		/// <summary>
		/// The sidebar item reuses the tile's ButtonClickEvents, so tapping it acts like tapping
		/// the tile.
		/// </summary>
		private static void AddNavgiationBarButton(ThreeGridCircleLayout layout, string tileName, MenuTile tile)
		{
			// Generate the navigation buttons that wll appear at the top right
			layout._menuNavigationItems.Add(new MenuSidebarItem
			{
				Title = tileName.Format(layout.Options.MenuTileTextType),
				ButtonClickEvents = tile.ButtonClickEvents,
				Token = tileName,
				DividerRow = new GridLength(2, GridUnitType.Absolute)
			});
		}

        /// <summary>
        /// Wraps a three-row grid (icon circle, label, 10-unit spacer) in an outer grid with no
        /// margin, and returns the outer grid.
        /// </summary>
        public static Grid CreateTileContent(MenuTile tile, string tileName, Color color, string id, ImageSource icon, Options options)
        {
            var content = new Grid
            {
                Margin = 0
            };

            // The two Auto rows size to the circle and the label; the absolute third row keeps a
            // fixed 10-unit gap below.
            var grid = new Grid
            {
                
                Margin = 5,
                
                RowDefinitions =
                {
                    new RowDefinition { Height = new GridLength(1, GridUnitType.Auto) },
                    new RowDefinition { Height = new GridLength(1, GridUnitType.Auto) },
                    new RowDefinition { Height = new GridLength(10, GridUnitType.Absolute) },
                },
                ColumnDefinitions =
                {
                    new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) },
                }
            };

            // Centred without expanding, so the grid's width comes from its content and the circle
            // sizing below follows it.
            var imageGrid = new Grid
            {
                HorizontalOptions = new LayoutOptions(LayoutAlignment.Center, false)
            };




			// A disabled Button serves only as a coloured disc. At 80 by 80 with border radius 40,
			// it starts as a circle.
			var circle = new Button
			{
				BackgroundColor = color,
				ClassId = "colorView",
				HeightRequest = 80,
				WidthRequest = 80,
				BorderRadius = 40,
				IsEnabled=false,
				FontFamily = options.TextFamily,
				
			};

            // Each property change on the circle reruns this handler. It waits until imageGrid has
            // a positive width, then squares imageGrid and the circle to that width.
            circle.PropertyChanged += (sender, e) =>
            {
				// Only perform width/height matching if width is > 0 and the change has not been made previously (6mar2018)
				if(imageGrid.Width <= 0 || circle.ClassId == "changed")
				{
					// Returns while imageGrid is not yet laid out, or when ClassId is "changed".
					return;
				}


                // One column and one row, both equal to the width, make imageGrid a square cell.
                imageGrid.ColumnDefinitions = new ColumnDefinitionCollection { new ColumnDefinition { Width = imageGrid.Width } };
                imageGrid.RowDefinitions = new RowDefinitionCollection { new RowDefinition { Height = imageGrid.Width, } };

                // Both sides get the same width, so the circle stays round as the tile width
                // changes.
                circle.WidthRequest = imageGrid.Width;
                circle.HeightRequest = imageGrid.Width;

                // The cast applies to Width before the division, so a width of 121.6 becomes 121
                // and then a radius of 60.
                circle.BorderRadius = (int)imageGrid.Width / 2;
            };


			// The circle is added first so it sits beneath the icon.
			imageGrid.Children.Add(circle);


            var image = new Image
            {
                Source = icon,
                Aspect = Aspect.AspectFit,
                HorizontalOptions = LayoutOptions.Center,
                VerticalOptions = LayoutOptions.Center
            };

            // Added after the circle in the same cell, so the icon draws on top and stays centred.
            imageGrid.Children.Add(image);
            

            // The circle and icon stack occupies row 0 of the tile grid.
            grid.Children.Add(imageGrid, 0, 0);


            // The label's ClassId is the raw tile name, while its text is the display title
            // formatted with MenuTileTextType.
            grid.Children.Add(new Label
            {
                Text = tileName.Format(options.MenuTileTextType),
                ClassId = id,
                HorizontalTextAlignment = TextAlignment.Center,
                VerticalOptions = LayoutOptions.Center,
                HorizontalOptions = LayoutOptions.Center,
                TextColor = options.MenuButtonText,
                FontSize = options.MenuTextSize,
                FontFamily = options.TextFamily
            }, 0, 1);


            // Only the inner grid is placed in the outer content grid.
            content.Children.Add(grid);


			// The notification bubble is added last into imageGrid's cell 0,0, so it draws above
			// both the circle and the icon.
			imageGrid.Children.Add(AddGenericNotificationBubble(options, tile), 0, 0);

   
			
            // The caller stores this as the tile's Content.
            return content;
        }
    }
}
