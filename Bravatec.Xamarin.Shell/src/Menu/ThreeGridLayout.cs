/*
 * Builds a scrollable three-column menu of equal-width tiles, with a fixed logo header, a fixed
 * footer of logos and version text, and a log-out button below the tiles. The constructor sets
 * layout properties inherited from BaseMenuData, then calls CreateThreeGridMenu once per feature.
 * That method filters tiles by the configured list, takes the next palette colour through
 * NextColor and hands the tile to CreateTileContent to build its visuals. Because NextColor
 * advances shared state, tile colours depend on the order of those calls and on which tiles pass
 * the filter. Visibility delegates are stored on each tile rather than run during construction.
 */
using System;
using Xamarin.Forms;
using Bravatec.Xamarin.Forms;
using Bravatec.Xamarin.Forms.Data;
using System.Collections.Generic;
using Bravatec.Xamarin.Forms.Menu;
using System.Linq;
using Bravatec.Xamarin.Forms.Data.Synchronise;

namespace Bravatec.Xamarin.Shell.Menu
{
	public class ThreeGridLayout : BaseMenuData
	{
		

		/// <summary>
		/// Index of the next palette entry for NextColor, shared by every tile built for this
		/// layout instance.
		/// </summary>
		int currentColor = 0;

		/// <summary>
		/// Returns palette colours in turn and wraps to the first once the index reaches the
		/// palette length. With three colours, successive calls read indexes 0, 1, 2, 0, 1. The
		/// post-increment returns the current entry before advancing.
		/// </summary>
		public Color NextColor {
			get {

				if (currentColor >= this.ColorPalette.Count()) {
					currentColor = 0;
				}
					return this.ColorPalette[currentColor++];
			}
		}
			
		public  ThreeGridLayout (Options options, bool sidebar = false) : base (options)
		{
            // The palette is replaced only when the options supply one; otherwise the inherited
            // palette stays in use.
            if (options.ColorPalette != null)
            {
                this.ColorPalette = options.ColorPalette;
            }      
			Margin = 0;
			Padding = 5;

			ColumnSpacing = 5;
			RowSpacing = 5;
			CanScroll = true;

			BackgroundColor = Color.FromHex("#FFFFFF");
            if (options.MenuBackgroundImage != null)
            {
                this.BackgroundImage = options.MenuBackgroundImage;
            }

			// Create row and column definitions.

			Columns = new ColumnDefinitionCollection {
				new ColumnDefinition { Width = new GridLength (1, GridUnitType.Star) },
				new ColumnDefinition { Width = new GridLength (1, GridUnitType.Star) },
				new ColumnDefinition { Width = new GridLength (1, GridUnitType.Star) }
			};

			// Each tile row sizes to its content, while the three star columns split the width
			// equally.
			this.RowTemplate = new RowDefinition { Height = new GridLength (1, GridUnitType.Auto) };
			this.Actions = new Dictionary<String, Action> ();

			this.Actions.Add ("login", Logout);

			// Add elements.

			var tiles = new List<MenuTile> ();
			// The third argument is the tile's generic config key. Tiles written with the
			// RegularGenericConfig test get their enum value only when that flag is false, and
			// null otherwise, while the other tiles always carry a key. The fifth argument is
			// stored, not called here: IsMulitUser is passed as a method group and the lambdas
			// read DataManager.MultiUser only when invoked. Tiles without a fifth argument get
			// null.
			tiles.Add (CreateThreeGridMenu (this, "Courses", this.Options.MenuCourses, !this.Options.RegularGenericConfig ? (int)GenericKeys.MyCourses : (int?)null));
			tiles.Add (CreateThreeGridMenu (this, "Messages", this.Options.MenuMessages, !this.Options.RegularGenericConfig ? (int)GenericKeys.Messages : (int?)null, IsMulitUser));
			tiles.Add (CreateThreeGridMenu (this, "Stats", this.Options.MenuStats, !this.Options.RegularGenericConfig ? (int)GenericKeys.Statistics : (int?)null));
			tiles.Add (CreateThreeGridMenu (this, "Events", this.Options.MenuEvents, (int?)GenericKeys.Events, IsMulitUser));
			tiles.Add (CreateThreeGridMenu (this, "Site Stats", this.Options.MenuSites, (int?)GenericKeys.SiteStatistics, () => IsMulitUser() &&  DataManager.MultiUser.HasSiteDescendants));
			tiles.Add (CreateThreeGridMenu (this, "Bookshelf", this.Options.MenuBookshelf, !this.Options.RegularGenericConfig ? (int)GenericKeys.MyBookshelf : (int?)null, IsMulitUser));
			tiles.Add (CreateThreeGridMenu (this, "News", this.Options.MenuNews, !this.Options.RegularGenericConfig ? (int)GenericKeys.News : (int?)null, IsMulitUser));
			tiles.Add (CreateThreeGridMenu (this, "Training Record", this.Options.MenuTraining, !this.Options.RegularGenericConfig ? (int)GenericKeys.TrainingRecord : (int?)null, IsMulitUser));
			tiles.Add (CreateThreeGridMenu (this, "Videos", this.Options.MenuVideos, !this.Options.RegularGenericConfig ? (int)GenericKeys.Videos : (int?)null, IsMulitUser));
			tiles.Add (CreateThreeGridMenu (this, "Social Learning", this.Options.MenuSocial, (int?)GenericKeys.SocialLearning, IsMulitUser));
			tiles.Add (CreateThreeGridMenu (this, "Incidents", this.Options.MenuIncidents, (int?)GenericKeys.Incidents, () => IsMulitUser() && DataManager.MultiUser.ShowIncidentsButton));
			tiles.Add (CreateThreeGridMenu (this, "Authorisations", this.Options.MenuAuthorisations, !this.Options.RegularGenericConfig ? (int)GenericKeys.Authorisations : (int?)null, () => IsMulitUser() &&  DataManager.MultiUser.ShowAuthorisationsButton));
			tiles.Add (CreateThreeGridMenu (this, "Certificates", this.Options.MenuCerts, !this.Options.RegularGenericConfig ? (int)GenericKeys.Certificates : (int?)null, () => IsMulitUser() && (!DataManager.MultiUser.ManagerOnlyCerts || DataManager.MultiUser.HasDescendants)));
			tiles.Add (CreateThreeGridMenu (this, "Appraisals", this.Options.MenuAppraisals, (int?)GenericKeys.Appraisals, () => IsMulitUser() &&  DataManager.MultiUser.ShowAppraisalsButton));
			tiles.Add (CreateThreeGridMenu (this, "Dashboard", this.Options.MenuDashboard, (int?)GenericKeys.Dashboard, IsMulitUser));
			tiles.Add (CreateThreeGridMenu (this, "Emotions", this.Options.MenuEmotions, (int?)GenericKeys.Emotions, IsMulitUser));
			tiles.Add (CreateThreeGridMenu (this, "Surveys", this.Options.MenuSurvey, (int?)GenericKeys.Surveys, () => IsMulitUser() &&  DataManager.MultiUser.ShowSurveysButton));
			tiles.Add (CreateThreeGridMenu (this, "Rotas", this.Options.MenuRotas, (int?)GenericKeys.Rota, IsMulitUser));
			tiles.Add (CreateThreeGridMenu (this, "Task Sheet", this.Options.MenuTaskSheet, (int?)GenericKeys.TaskSheet, IsMulitUser));
			tiles.Add (CreateThreeGridMenu (this, "User Profile", this.Options.MenuUserProfile, !this.Options.RegularGenericConfig ? (int)GenericKeys.UserProfile : (int?)null));
			tiles.Add (CreateThreeGridMenu (this, "Reward Card", this.Options.MenuRewardCard, (int?)GenericKeys.RewardCard, IsMulitUser));
			tiles.Add (CreateThreeGridMenu (this, "Career Pathway", this.Options.MenuCareerPathway, (int?)GenericKeys.CareerPathway, IsMulitUser));
			tiles.Add (CreateThreeGridMenu (this, "Landara Coming Soon", this.Options.MenuAuthorisations, 489, IsMulitUser));
			tiles.Add (CreateThreeGridMenu (this, "Miles", options.MenuAuthorisations, 809, IsMulitUser));
			tiles.Add (CreateThreeGridMenu (this, "Trainer", this.Options.MenuEventTrainer, (int?)GenericKeys.MyEvents, () => IsMulitUser() && this.DataManager.MultiUser.ShowEventTrainerButton));
			// Every call's result is kept, including the invisible placeholders returned for
			// filtered names, so Tiles has one entry per call above.
			this.Tiles = tiles;

			// Header.
			this.HasHeader = true;
			this.FixedHeader = true;
			this.HeaderRow = new RowDefinition{ Height = this.Options.LoginHeaderRow};


            // On iOS with this option, the three children share one cell. The first BoxView paints
            // the whole header in the status-bar colour, while the second box and the logo start
            // 20 units lower, leaving a 20-unit strip of that colour at the top.
            if (options.IOSStatusBarBackgroundMenu && Device.RuntimePlatform == Device.iOS)
            {
                this.Header = new Grid
                {
                    BackgroundColor = this.Options.MainMenuBackground,
                    Children =
                    {
                        new BoxView { BackgroundColor = options.iOSStatusBarBackgroundColor },
                        new BoxView { BackgroundColor = options.MainMenuBackground, Margin = new Thickness (0, 20, 0, 0) },
                        new Image { Source = this.Options.MenuHeaderLogo, Aspect = Aspect.AspectFit, Margin= new Thickness (0, 20, 0, 0)}
                    }
                };
            }
            else
            {
                this.Header = new Grid
                {
                    BackgroundColor = this.Options.MainMenuBackground,
                    Children =
                    {
                        new Image { Source = this.Options.MenuHeaderLogo, Aspect = Aspect.AspectFit }
                    }
                };

            }


			this.HasTileFooter = true;
			this.TileFooterRow = new RowDefinition { Height = new GridLength (this.Options.LogoutButtonRowHeight) };
			this.TileFooter = new BackgroundButton {
				BackgroundColor=Color.Pink,
				BorderRadius = this.Options.MainButtonBorders,
				BorderWidth = this.Options.MainButtonBorderWidth,
				BorderColor = this.Options.MainButtonBorderColor,
				TextColor=this.Options.MainButtonText,
				FontFamily = this.Options.TextFamily,
				FontSize = this.Options.LargeTextSize,
				FontAttributes = FontAttributes.Bold,
				Text= "Sign out"
			};

			this.HasFooter = true;
			this.FixedFooter = true;
			this.FooterRow = new RowDefinition { Height = new GridLength(1, GridUnitType.Auto) };


			// Three fixed rows: a 1-unit separator line, 50 units for the logo image and 20 units
			// for the version text, 71 units in all. The footer row is Auto, so it takes this
			// height.
			Grid footerGrid = new Grid () {
				RowSpacing = 0,
				Padding = 0,
				BackgroundColor=this.Options.FooterBannerBackground,
				RowDefinitions = {
					new RowDefinition { Height = new GridLength(1, GridUnitType.Absolute) }, //separator
					new RowDefinition { Height = new GridLength(50, GridUnitType.Absolute) }, //logos, buttons
					new RowDefinition { Height = new GridLength(20, GridUnitType.Absolute) }, //version numnber
				},
			};

			footerGrid.Children.Add (new BoxView () { BackgroundColor = this.Options.FooterBackground, HeightRequest=1}, 0, 0);
			footerGrid.Children.Add (new Image { Source = this.Options.FooterLogos, HorizontalOptions=LayoutOptions.Center, VerticalOptions=LayoutOptions.End, Aspect=Aspect.AspectFit}, 0, 1);
			// Row 2 holds both a background box and the version label; the label is added after
			// the box, so it draws on top.
			footerGrid.Children.Add (new BoxView () { BackgroundColor = this.Options.FooterBackground }, 0, 2);

			// The three leading spaces indent the version text from the left edge.
			footerGrid.Children.Add (new Label{Text = "   "+this.Options.VersionLabelText, TextColor = this.Options.LightText, FontSize=10, 
				HorizontalOptions=LayoutOptions.Start, VerticalOptions=LayoutOptions.Center}, 0, 2);

			// This label is not placed in the grid here; it is handed, together with the grid, to
			// DisplayNameInFooter once rendering completes.
			var nameLabel = new Label { TextColor = this.Options.LightText, FontSize=10, 
				HorizontalOptions=LayoutOptions.End, VerticalOptions=LayoutOptions.Center};
		
			this.Footer = footerGrid;


			// These assignments replace the row and button set above. The 40-unit row and this Log
			// Out button are what the layout keeps, and the Clicked handler below is attached to
			// this button.
			this.HasTileFooter = true;
			this.TileFooterRow = new RowDefinition { Height = new GridLength(40, GridUnitType.Absolute) };
			// Only iOS gets the configured font family; Android and Windows Phone receive null and
			// fall back to the default font.
			this.TileFooter = new BackgroundButton {
				BackgroundColor=this.Options.MainButtonBackground,
				BorderRadius = this.Options.MainButtonBorders,
				FontFamily = Device.OnPlatform<String>(
					Android: null,
					iOS: this.Options.TextFamily,
					WinPhone: null),
				TextColor=this.Options.MainButtonText,
				FontSize = this.Options.LargeTextSize,
				FontAttributes = FontAttributes.Bold,
				Text= "Log Out"
			};



            // Runs after the menu finishes rendering, when the footer grid and name label both
            // exist, and passes them to DisplayNameInFooter.
            this.RenderCompleteEventHandlers = new List <EventHandler<MenuEventArgs> >() { 
                (sender, e) => {

                    DisplayNameInFooter (footerGrid, nameLabel);

                }
            };


			((BackgroundButton)TileFooter).Clicked += (sender, e) => {
				// Clicking the footer button asks the data manager to log out, passing this
				// layout.
				this.DataManager.Logout(this);
			};

            // Only when the sidebar flag is set does the layout expose the base class's navigation
            // items as sidebar data.
            if (sidebar)
            {
                //create menu data for MENU
                this.SidebarData = new MenuSidebarData
                {
                    Items = this._menuNavigationItems
                };

            }


		
		}

		/// <summary>
		/// Returns an invisible, empty tile when IncludedMenuTiles is non-empty and lacks tileName.
		/// A null or empty list lets every tile through.
		/// </summary>
		static public MenuTile CreateThreeGridMenu(ThreeGridLayout layout, String tileName, ImageSource icon, int? genericConfigKey = null, BooleanDelegate visibilityAction = null, bool showTile = true)
		{
			if (layout.Options.IncludedMenuTiles != null && layout.Options.IncludedMenuTiles.Count > 0 && !layout.Options.IncludedMenuTiles.Contains (tileName)) {
				return new MenuTile{ IsVisible = false };
			}

			// The colour is taken only after the filter check, so a filtered-out tile does not
			// shift the colours of later tiles.
			var color = layout.NextColor;

			// The visibility delegate, which may be null, is stored under the "visibility" key,
			// and each tile spans one column and one row.
			var tile = new MenuTile {
				IsButton = true,
				GenericConfigKey = genericConfigKey,
				Actions = new Dictionary <string, BooleanDelegate>{ { "visibility", visibilityAction  } },
				IsVisible = showTile,
				Token = tileName,
				ButtonClickEvents = GenerateButtonClicks (tileName, layout),
				CanScroll = false,
				Width = 1,
				Height = 1
			};

			// The label uses PageTitles[tileName] when that key exists, else tileName, while Token
			// and ClassId keep tileName. For example, PageTitles mapping "Stats" to "My Stats"
			// shows "My Stats" but keeps the token "Stats".
			tile.Content = CreateTileContent (tile, layout.Options.PageTitles != null && layout.Options.PageTitles.Keys.Contains (tileName) ? layout.Options.PageTitles[tileName] : tileName, tileName, icon, layout.Options, color);

			return tile;
		}

		static void AddNavgiationBarButton(ThreeGridLayout layout, string tileName, MenuTile tile)
		{
		}

		/// <summary>
		/// Builds a tile's visuals as a two-row grid inside a 90-unit-high wrapper. A coloured,
		/// disabled button spans both rows as the background, with the icon in the upper star row
		/// and the title label in the lower auto row.
		/// </summary>
		static public Grid CreateTileContent(MenuTile tile, String tileName, string id, ImageSource icon, Options options, Color color)
		{

			var imageGrid = new Grid () {
				HorizontalOptions = LayoutOptions.Center,
				VerticalOptions = LayoutOptions.Center,
				WidthRequest = 65,
				HeightRequest = 65,
				Children = {
					new Image { Source = icon, 
						HorizontalOptions = LayoutOptions.Center, 
						Aspect=Aspect.AspectFit,
						WidthRequest = 45,
						HeightRequest = 45,
						Margin = new Thickness (2.5, 5, 2.5, 0),
					}
				}
			};


			var greyGrid = new Grid () {
				Padding = 0,
				Margin = 0,
				RowDefinitions = {
		        	new RowDefinition { Height = new GridLength (1, GridUnitType.Star) },
					new RowDefinition { Height = new GridLength (1, GridUnitType.Auto) },
				}
			};


			// Disabled, so it serves only as a coloured, bordered backdrop and does not raise
			// clicks itself.
			var colorView = new Button () {
				BackgroundColor = color,
				ClassId = "colorView",
				BorderRadius = options.ThreegridButtonBorderRadius,
				FontFamily = options.TextFamily,
				Margin = new Thickness(0,0,0,0),
				BorderColor = options.ThreegridButtonBorderColor,
				BorderWidth = options.ThreegridButtonBorderWidth,
				IsEnabled = false,
				HorizontalOptions = LayoutOptions.FillAndExpand,
				VerticalOptions = LayoutOptions.FillAndExpand
			};

			colorView.PropertyChanged += (sender, e) => {
			};

			// Added with left 0, right 1, top 0, bottom 2, so it covers column 0 across both rows.
			// It goes in first so the icon and label added next draw over it.
			greyGrid.Children.Add (colorView, 0, 1, 0, 2);
			greyGrid.Children.Add (imageGrid, 0, 0);
			// tileName here is the display title, while id, the raw tile name, goes into ClassId.
			greyGrid.Children.Add (new Label () { 
				Text = tileName.Format(options.MenuTileTextType), ClassId = id, HorizontalOptions = LayoutOptions.Center, HorizontalTextAlignment = TextAlignment.Center, FontSize = options.MenuTextSize, TextColor = options.MenuButtonText, 
				FontFamily = options.TextFamily, VerticalOptions = LayoutOptions.Center, VerticalTextAlignment = TextAlignment.Center,
				Margin = new Thickness (2.5, 0, 2.5, 4)
			}, 0, 1);



			var gridSpace = new Grid () {
				HeightRequest = 90,
				BackgroundColor = options.ThreeGridPaddingGridBG,
				Padding = new Thickness (0),
				ColumnSpacing = 5,
				RowSpacing = 0,
				Children =
                {
					greyGrid
				}
			};






			// The notification bubble shares the icon's cell, aligned to its top-right corner 7.5
			// units down, so it overlays the 65-unit icon area.
			var bubble = AddGenericNotificationBubble(options, tile);
			bubble.Margin = new Thickness (0, 7.5, 0, 0);
			bubble.HorizontalOptions = LayoutOptions.End;
			bubble.VerticalOptions = LayoutOptions.Start;
			imageGrid.Children.Add (bubble, 0, 0);
		   
			gridSpace.Opacity = 1;



            return gridSpace;
		}
	}
}
