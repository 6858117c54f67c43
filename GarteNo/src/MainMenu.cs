/*
 * Builds a branded main menu page: a scrolling two-column grid of eight image tiles, a logo header
 * and a fixed footer with a sign-out button and version text. The constructor reads the static
 * BrandName to pick tile artwork and footer colours, then builds each tile through CreateMenuTile,
 * which calls CreateTileContent for the visuals and wires the tile's click to MainMenuButtonClick.
 * MainMenuButtonClick matches the lower-cased tile name and opens an external address, for some
 * tiles only after an asynchronous request returns a single sign-on value. Tiles with certain
 * names also get a notification bubble from AddNotificationBubbleView, placed by
 * SetRightSideContent. Once rendering completes, the footer grid and a name label are passed to
 * DisplayNameInFooter.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Bravatec.Xamarin.Forms;
using Bravatec.Xamarin.Forms.Menu;
using Bravatec.Xamarin.Shell;
using Bravatec.Xamarin.Shell.Menu;
using Xamarin.Forms;
using ImageCircle.Forms.Plugin.Abstractions;
using Options = Bravatec.Xamarin.Shell.Options;
using DataManager = Bravatec.Xamarin.Shell.DataManager;

namespace GarteNo
{
	public class MainMenu : BaseMenuData
	{
		public PathwayGroup pg_CurrentGroup;
		public List<PathwayItem> pathwayItems = new List<PathwayItem>();
		public List<string> l_ActionTypes = new List<string>();
		/// <summary>
		/// Static, so one value is shared by every MainMenu instance; the constructor reads it, so
		/// it must be set before the menu is built, and any value without a matching case,
		/// including the initial empty string, falls to the default branding.
		/// </summary>
		public static string BrandName = "";

		/// <summary>
		/// Reads both the options parameter and this.Options, and assigns a new PageTitles
		/// dictionary to the passed options, so any titles already in that dictionary are dropped.
		/// </summary>
		public MainMenu(Options options) : base(options)
		{
			#region Set MainMenu properties
			this.Margin = 0;
			this.Padding = 15;
			this.ColumnSpacing = 15;
			this.RowSpacing = 15;
			this.CanScroll = true;
			// Two equal star columns split the width in half, and RowTemplate gives each tile row
			// a fixed height of 120 units.
			this.Columns = new ColumnDefinitionCollection {
				new ColumnDefinition { Width = new GridLength (1, GridUnitType.Star) },
				new ColumnDefinition { Width = new GridLength (1, GridUnitType.Star) }};
			this.HasNavigationBar = false;
			this.RowTemplate = new RowDefinition { Height = new GridLength(120, GridUnitType.Absolute) };

			#endregion

			#region Set button Actions
			this.Actions = new Dictionary<string, Action>();
			// Only the "login" key is registered, and it is bound to the inherited Logout method.
			this.Actions.Add("login", Logout);
			#endregion

			#region Tiles & Tile Content

			string portfolioImage = "";
			string plansImage = "";
			string bksbImage = "";

			// Brands without a case, including an empty BrandName, use the Star images; ELSANEX
			// reuses the HIT artwork.
			switch (MainMenu.BrandName)
			{
				case("HIT"):
					portfolioImage = "GarteNo.Images.HIT.hit_StarPortfolio.png";
					plansImage = "GarteNo.Images.my_plans_red.png";
					bksbImage = "GarteNo.Images.BKSB_Red.png";
					break;
				case("BRADETEC"):
					portfolioImage = "GarteNo.Images.BRADETEC.bradetec_StarPortfolio.png";
					plansImage = "GarteNo.Images.my_plans_blue.png";
					bksbImage = "GarteNo.Images.BKSB_Blue.png";
					break;
				case("ELSANEX"):
					portfolioImage = "GarteNo.Images.HIT.hit_StarPortfolio.png";
					plansImage = "GarteNo.Images.my_plans_red.png";
					bksbImage = "GarteNo.Images.BKSB_Red.png";
					break;
				case("SeldeRix"):
					portfolioImage = "GarteNo.Images.SeldeRix.stars portfolio.png";
					plansImage = "GarteNo.Images.SeldeRix.my_plans.png";
					bksbImage = "GarteNo.Images.SeldeRix.BKSB.png";
					break;
				default:
					portfolioImage = "GarteNo.Images.Star.star_portfolio.png";
					plansImage = "GarteNo.Images.Star.my_plans.png";
					bksbImage = "GarteNo.Images.Star.BKSB.png";
					break;
			}

			// List order sets tile order on screen; each name is the visible label, the tile Token
			// and the key MainMenuButtonClick matches in lower case, so renaming "My Plans" here
			// also requires changing its "my plans" case there.
			var tiles = new List<MenuTile>
			{
				CreateMenuTile("Star Portfolio", ImageSource.FromResource(portfolioImage)),
				CreateMenuTile("Messages", options.MenuMessages),
				CreateMenuTile("Library", options.MenuBookshelf),
				CreateMenuTile("News", options.MenuNews),
				CreateMenuTile("My Courses", options.MenuCourses),
				CreateMenuTile("My Plans", ImageSource.FromResource(plansImage)),
				CreateMenuTile("BKSB", ImageSource.FromResource(bksbImage)),
				CreateMenuTile("Social Media", options.MenuFacebook)
			};

			this.Tiles = tiles;

			#endregion

			#region Set Navigation Bar properties
			// Maps the page key "Bookshelf" to the displayed title "Library", matching the Library
			// tile's label.
			options.PageTitles = new Dictionary<string, string>
			{
				{ "Bookshelf", "Library" }
			};
			#endregion

			#region Screen Completion Actions
			this.RenderOnCreation = true;

			this.PreRenderEventHandlers = new List<EventHandler<MenuEventArgs>>
			{
				(sender, data) =>
				{

				}
			};

			#endregion

			#region Header
			this.HasHeader = true;
			this.FixedHeader = false;
			this.HeaderRow = new RowDefinition { Height = new GridLength(150, GridUnitType.Absolute) };
			// The header row is 150 units tall, and the 25-unit margin on every side leaves the
			// logo about 100 units of height, scaled with AspectFit.
			this.Header = new Grid
			{
				BackgroundColor = Color.Transparent,
				Children =
				{
					new Image
					{
						Source = this.Options.MenuHeaderLogo,
						Margin = new Thickness(25,25,25,25),
						Aspect = Aspect.AspectFit
					}
				}
			};
			#endregion

			#region Tile Footers
			this.HasTileFooter = false;
			#endregion

			#region Page Footer
			this.HasPageFooter = true;
			this.ShowPageFooterOnMenu = false;
			#endregion

			#region Footer
			this.HasFooter = true;
			this.FixedFooter = true;
			this.FooterRow = new RowDefinition { Height = new GridLength(1, GridUnitType.Auto) };
			// Three footer rows: a 1-unit coloured rule, the 50-unit sign-out button, and a
			// 20-unit strip for the version text.
			var footerGrid = new Grid
			{
				RowSpacing = 0,
				Padding = 0,
				BackgroundColor = Color.White
			};
			footerGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
			footerGrid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(1, GridUnitType.Absolute) });
			footerGrid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(50, GridUnitType.Absolute) });
			footerGrid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(20, GridUnitType.Absolute) });

			var logOutButton = new Button
			{
				VerticalOptions = LayoutOptions.Fill,
				HorizontalOptions=LayoutOptions.Fill,
				TextColor = Color.White,
				BorderRadius = 0,
				Text = "Sign Out"
			};

			// Signing out hands this page to DataManager.Logout, the same call the tile footer
			// button makes.
			logOutButton.Clicked += (sender, e) => {
				DataManager.Logout(this);
			};

			var topBox = new BoxView(){ HeightRequest = 1, BackgroundColor = Color.White };
			footerGrid.Children.Add(topBox,0,0);
			footerGrid.Children.Add(logOutButton, 0, 1);

			// Brand colours are applied after the button and line are created, so they override
			// the defaults above; ELSANEX and SeldeRix set a background colour instead of an
			// image.
			switch (MainMenu.BrandName)
			{
				case "HIT":
					logOutButton.BackgroundColor = Color.FromHex("E20613");
					topBox.BackgroundColor = Color.FromHex("AE060F");
					BackgroundImage = ImageSource.FromResource("GarteNo.Images.Red_BG.png");
					break;
				case "BRADETEC":
					logOutButton.BackgroundColor = Color.FromHex("00A3B4");
					topBox.BackgroundColor = Color.FromHex("067883");
					BackgroundImage = ImageSource.FromResource("GarteNo.Images.Blue_BG.png");
					break;
				case "ELSANEX":
					logOutButton.BackgroundColor = Color.FromHex("BE1522");
					topBox.BackgroundColor = Color.FromHex("ffffff");
					BackgroundColor = Color.FromHex("BE1522");
					break;
				case "SeldeRix":	
					logOutButton.BackgroundColor = Color.FromHex("CEC671");
					topBox.BackgroundColor = Color.FromHex("CEC671");
					BackgroundColor = Color.FromHex("9B9E20");
					break;
				default:
					logOutButton.BackgroundColor = Color.FromHex("C9176F");
					topBox.BackgroundColor = Color.FromHex("C9176F");
					BackgroundColor = Color.FromHex("A51C71");
					break;
			}
			// The black strip is added to row 2 before the version label, so the label is drawn on
			// top of it.
			footerGrid.Children.Add(new BoxView { BackgroundColor = Color.Black }, 0, 2);

			footerGrid.Children.Add(
				new Label
				{
					Text = "   " + this.Options.VersionLabelText,
					TextColor = Options.LightText,
					FontSize = 10,
					HorizontalOptions = LayoutOptions.Start,
					VerticalOptions = LayoutOptions.Center
				}, 
				0, 
				2);
			
			// Not placed in the grid here; it is passed with footerGrid to DisplayNameInFooter
			// after rendering completes.
			var nameLabel = new Label
			{
				TextColor = Options.LightText,
				FontSize = 10,
				HorizontalOptions = LayoutOptions.End,
				VerticalOptions = LayoutOptions.Center
			};

			this.Footer = footerGrid;
			#endregion

			// Tile Footer
			#region Tile Footer

			this.HasTileFooter = false;
			this.TileFooterRow = new RowDefinition { Height = new GridLength(40, GridUnitType.Absolute) };

			// FontFamily is set only on iOS; Android and WinPhone get null and fall back to the
			// platform default font.
			this.TileFooter = new BackgroundButton
			{
				BorderRadius = this.Options.MainButtonBorders,
				FontFamily = Device.OnPlatform<string>(
					iOS: this.Options.TextFamily,
					Android: null,
					WinPhone: null),
				FontSize = this.Options.LargeTextSize,
				Text = "Log Out",
				BackgroundColor = this.Options.MainButtonBackground,
				TextColor = this.Options.MainButtonText,
				FontAttributes = FontAttributes.Bold
			};
			((Button)this.TileFooter).Clicked += (object sender, EventArgs e) => DataManager.Logout(this);
			#endregion

			#region Screen Title
			this.Title = "MENU";
			this.HideNavigationTitles = true;
			#endregion

			// Runs after the menu has rendered, which is why footerGrid and nameLabel are captured
			// in this closure instead of being finished during construction.
			this.RenderCompleteEventHandlers = new List<EventHandler<MenuEventArgs>>
			{
				(sender, e) =>
				{
					DisplayNameInFooter(footerGrid, nameLabel);
				}
			};
		}

		/// <summary>
		/// tileName is captured by the click handler, so each tile passes its own name to
		/// MainMenuButtonClick; Width and Height of 1 make the tile take a single grid cell.
		/// </summary>
		public MenuTile CreateMenuTile(string tileName, ImageSource tileImageSrc)
		{
			MenuTile menuTile = new MenuTile
			{
				Content = CreateTileContent(tileName, tileImageSrc),
				IsButton = true,
				IsVisible = true,
				Token = tileName,
				ButtonClickEvents = new List<EventHandler>
				{
					(object sender, EventArgs e) =>
					{
						MainMenuButtonClick(tileName);
					}
				},
				CanScroll = true,
				Width = 1,
				Height = 1
			};

			// Matching is exact and case-sensitive, so only a tile named "LEARN" or "NEWS" gets a
			// bubble, and only "LEARN" counts notifications across all users.
			if (tileName == "LEARN" || tileName == "NEWS")
			{
				SetRightSideContent(
					(Grid)menuTile.Content,
					AddNotificationBubbleView(this.Options, menuTile, (tileName == "LEARN")));
			}

			return menuTile;
		}

		/// <summary>
		/// Returns a white grid 70 units tall with one column: an auto-height row holding the
		/// 80-wide image and a star row holding the grey label below it.
		/// </summary>
		public Grid CreateTileContent(string tileName, ImageSource tileImageSrc)
		{
			var tileGrid = new Grid { HeightRequest = 70, BackgroundColor = Color.White };
			tileGrid.Padding = new Thickness(10, 0, 10, 0);

			tileGrid.ColumnSpacing = 0;
			tileGrid.RowSpacing = 0;

			tileGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
			tileGrid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(1, GridUnitType.Auto) });
			tileGrid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(1, GridUnitType.Star) });


			Image tileImage = new Image
			{
				Source = tileImageSrc,
				Margin = new Thickness(0, 5, 0, 0),
				WidthRequest = 80,
				VerticalOptions = LayoutOptions.Center,
				HorizontalOptions = LayoutOptions.Center,
				Aspect = Aspect.AspectFit
			};

			Label tileLabel = new Label
			{
				Text = tileName,
				HorizontalOptions = LayoutOptions.Center,
				HorizontalTextAlignment = TextAlignment.Center,
				FontSize = 15,
				TextColor = Color.FromHex("666666"),
				VerticalOptions = LayoutOptions.Center,
				VerticalTextAlignment = TextAlignment.Center,
				FontFamily = this.Options.TextFamily,
				Margin = new Thickness(0, 0, 0, 5)
			};

			tileGrid.Children.Add(tileImage, 0, 0);
			tileGrid.Children.Add(tileLabel, 0, 1);

			return tileGrid;
		}

		/// <summary>
		/// Creates an empty 40 by 40 bubble grid, stores it on the tile, and sets the tile's
		/// UpdateNotification callback, which fills or clears that grid whenever it is invoked with
		/// a list of bubbles.
		/// </summary>
		private View AddNotificationBubbleView(Options options, MenuTile tile, bool countOfAll)
		{
			// Notification View
			int bubbleRadius = 40;
			var notificationGrid = new Grid
			{
				ColumnDefinitions =
				{
                	new ColumnDefinition { Width = new GridLength (bubbleRadius, GridUnitType.Absolute) },
				},
				RowDefinitions =
				{
                	new RowDefinition { Height = new GridLength (bubbleRadius, GridUnitType.Absolute) }
				},
				VerticalOptions = LayoutOptions.Center,
				HorizontalOptions = LayoutOptions.Center,
			};

			// Notification Count Label
			var label = new Label
			{
				VerticalTextAlignment = TextAlignment.Center,
				HorizontalTextAlignment = TextAlignment.Center,
				VerticalOptions = LayoutOptions.Center,
				HorizontalOptions = LayoutOptions.Center,
				FontSize = 20,
				TextColor = Color.FromHex("DA1A36")
			};

			// Notification Circle
			var circleBG = new CircleImage
			{
				HeightRequest = bubbleRadius,
				WidthRequest = bubbleRadius,
				BackgroundColor = Color.Transparent,
				Aspect = Aspect.AspectFill,
				BorderColor = Color.Transparent,
				FillColor = Color.White,
				BorderThickness = 0,
				HorizontalOptions = LayoutOptions.Center
			};

			// Notification Button
			var notificationCountButton = new Button
			{
				HeightRequest = options.NotificationSize,
				WidthRequest = options.NotificationSize,
				TextColor = options.NotificationTextColor,
				BackgroundColor = options.NotificationBackgroundColor,
				FontSize = options.NotificationTextSize,
				BorderRadius = options.NotificationBorderRadius,
				Opacity = options.NotificationOpacity
			};

			tile.DisplayNotifications = true;
			tile.NotificationView = notificationGrid;
			// With countOfAll set, the incoming list is replaced by the multi-user bubbles minus
			// any whose description contains "Messages"; the device badge shows that total, and
			// "News" bubbles are then also removed for the tile count. Example: Messages 2, News
			// 3, Tasks 4 gives a badge of 7 and a tile count of 4.
			tile.UpdateNotification = bubbles =>
			{
				#region Multi-User

				if (countOfAll)
				{
					// Leave messages out of the badge count
					bubbles = new List<NotificationBubble>(DataManager.MultiUser.NotificationBubbles.Where(d => d.Description.Contains("Messages") == false).ToList());
					BaseMenuData.IDevice.SetNotificationBadgeCount(BaseMenuData.TotalNotifications(bubbles));
					bubbles.RemoveAll(d => d.Description.Contains("News") || d.Description.Contains("Messages"));

				}
				#endregion

				var notificationCount = BaseMenuData.TotalNotifications(bubbles);
				// The count is computed first, and all changes to the grid's children are posted
				// to the main thread.
				Device.BeginInvokeOnMainThread(() =>
				{
					// A count of zero removes the circle and number so the bubble disappears; any
					// other count adds them back into the single cell, with the label above the
					// circle.
					if (notificationCount == 0)
					{
						notificationGrid.Children.Remove(circleBG);
						notificationGrid.Children.Remove(label);
					}
					else
					{
						notificationCountButton.FontSize = notificationCountButton.FontSize - (notificationCount < 100 ? 0 : 1);

						notificationGrid.Children.Add(circleBG, 0, 0);
						notificationGrid.Children.Add(label, 0, 0);
						// Counts below 100 show as the number, for example 42 shows "42", while
						// 100 or more shows "99+".
						label.Text = notificationCount < 100 ? notificationCount.ToString() : "99+";
					}
				});
			};

			return tile.NotificationView;
		}

		/// <summary>
		/// With a non-null view and a single-column grid, the column becomes 3 star plus a new
		/// 1-star column, so the right column takes a quarter of the width; existing children are
		/// set to span both columns before the new view is added to column 1, row 0.
		/// </summary>
		private Grid SetRightSideContent(Grid grid, View rightSideContent)
		{
			if (rightSideContent != null)
			{
				if (grid.ColumnDefinitions.Count == 1)
				{
					grid.ColumnDefinitions[0] = new ColumnDefinition { Width = new GridLength(3, GridUnitType.Star) };
					grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
				}

				foreach (View child in grid.Children)
				{
					Grid.SetColumnSpan(child, 2);
				}

				// Added after the span loop, so this view stays in the right column only and sits
				// over the right quarter of the image row.
				grid.Children.Add(rightSideContent, 1, 0);
			}

			return grid;
		}

		/// <summary>
		/// Routes tile clicks on the main thread by comparing lower-cased names, so "My Plans" and
		/// "my plans" both match; names without a case do nothing.
		/// </summary>
		private void MainMenuButtonClick(string tileName)
		{
			Device.BeginInvokeOnMainThread(() =>
			{
				switch (tileName.ToLower())
				{
					case ("my plans"):
						// Sends a GET to BaseUri plus MyPlansSSOUri; the callback reads the
						// returned string value, appends it as the SSO query parameter, and opens
						// the page on the main thread. Any exception inside the callback is caught
						// and ignored, so a failed request simply opens nothing.
						DataManager.DataAccess.GetObject<StringResult>(
							DataManager.DataAccess.BeginGetRequest<StringResult>(BaseUri, MyPlansSSOUri, null, result =>
							{
								try
								{
									string s_SsoGuid = DataManager.DataAccess.GetObject<StringResult>(result).Value;
									Device.BeginInvokeOnMainThread(() => { 
										Device.OpenUri(new Uri("https://portal.example/myplans.aspx?SSO=" + s_SsoGuid));
									});
								}
								catch (Exception)
								{
								}

							}), CancellationToken);
						break;

					case ("star portfolio"):
						// Same request pattern as My Plans, using IlpSSOUri; the returned value
						// becomes the Sso parameter of the evidence address.
						DataManager.DataAccess.GetObject<StringResult>(
							DataManager.DataAccess.BeginGetRequest<StringResult>(BaseUri, IlpSSOUri, null, result =>
							{
								try
								{
									string s_SsoGuid = DataManager.DataAccess.GetObject<StringResult>(result).Value;
									Device.BeginInvokeOnMainThread(() => { 
										Device.OpenUri(new Uri("https://evidence.example?Sso=" + s_SsoGuid));
									});
								}
								catch (Exception)
								{
								}

							}), CancellationToken);
						break;

					case ("my courses"):
						// Uses MyPlansSSONoGoalUri, and reads the same result value twice, so both
						// Sso and SSO_Client_Guid receive the identical string.
						DataManager.DataAccess.GetObject<StringResult>(DataManager.DataAccess.BeginGetRequest<StringResult>(BaseUri, MyPlansSSONoGoalUri, null, result =>
						{
							try
							{
								string s_SsoGuid = DataManager.DataAccess.GetObject<StringResult>(result).Value;
								string ssoPathwayClientKey = DataManager.DataAccess.GetObject<StringResult>(result).Value;
								Device.BeginInvokeOnMainThread(() => {
									Device.OpenUri(new Uri("https://portal.example/MyCourses.aspx?Sso=" + s_SsoGuid + "&MobileMode=True&SSO_Client_Guid=" + ssoPathwayClientKey));
								});
							}
							catch (Exception)
							{
							}

						}) ,CancellationToken);
						break;
					
					case ("library"):
						// The host name comes from DataManager.GetGardnerUrl for the current
						// multi-user school institution, and "/mobile-access" is appended to it.
						string s_GardnerUrl = DataManager.GetGardnerUrl(
							DataManager.MultiUser.School.Institution);
						Device.OpenUri(new Uri("https://" + s_GardnerUrl + "/mobile-access"));
						break;
						
					case ("social media"):
						Device.OpenUri(new Uri("https://www.facebook.com/StarPortfolio"));
						break;

					case "messages":
						Device.OpenUri(new Uri("https://portal.example/Messages.aspx"));
						break;
					case "news":
						Device.OpenUri(new Uri("https://portal.example/ViewNews.aspx"));
						break;

					case "bksb":
						Device.BeginInvokeOnMainThread(() => {
							Device.OpenUri(new Uri("https://assessment.example/bksbLive2/Login.aspx?OrgID=sampleorg"));
						});
						break;
				}
			});
		}

		private bool IsMultiUser()
		{
			// True whenever a multi-user session object exists on DataManager.
			return DataManager.MultiUser != null;
		}
	}
}
