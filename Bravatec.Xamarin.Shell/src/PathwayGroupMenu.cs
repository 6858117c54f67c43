/*
 * Builds a two-column tile menu listing a pathway's groups, under a fixed header with a back arrow
 * and the pathway description. When the menu appears, it fetches generic dependencies for every
 * group, stores them on the shared DataManager and only then builds the tiles and lays out the
 * menu. Tapping a tile dims and disables the current page. It then loads the pathway's items and
 * categories into the DataManager through nested callbacks. Finally it opens a category menu, a
 * carousel (after loading extra data for each action type) or a folder menu. The pages opened next
 * read the lists this class writes to the DataManager.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Bravatec.Xamarin.Forms.Menu;
using ImageCircle.Forms.Plugin.Abstractions;
using Xamarin.Forms;
using SlideOverKit;
using FFImageLoading.Forms;
using Bravatec.Xamarin.Forms;
using Object_Type_Id = Bravatec.Xamarin.Forms.Object_Type_Id;
using Param = Bravatec.Xamarin.Forms.Param;

namespace Bravatec.Xamarin.Shell
{
	public class PathwayGroupMenu : MenuData
	{
		/// <summary>
		/// Returns the top of the main page's navigation stack. It falls back to the main page
		/// itself when that stack is null or empty, and returns null when there is no main page or
		/// it has no Navigation.
		/// </summary>
		public static Page CurrentPage
		{
			get
			{
				var currentPage = Application.Current.MainPage;

				if (currentPage == null || currentPage.Navigation == null)
				{
					return null;
				}

				if (currentPage.Navigation.NavigationStack == null ||
					currentPage.Navigation.NavigationStack.Count == 0)
				{
					return currentPage;
				}

				return currentPage.Navigation.NavigationStack.LastOrDefault();
			}
		}
		public DataManager dm;
		Bravatec.Xamarin.Forms.Menu.Menu _currentMenu;
		/// <summary>
		/// The pathway whose Id is sent to Get_Pathway_Item and Get_Pathway_Category on every tile
		/// tap.
		/// </summary>
		GetPathwayResult gpr_Current;
		/// <summary>
		/// Holds one action name per group of the pathway's items and is rebuilt on each tile tap.
		/// The carousel path waits until one count per entry has been reached, and the folder path
		/// passes the list on to PathwayFolderMenu.
		/// </summary>
		public List<string> l_ActionTypes;
		ActivityIndicator ai_Loader;
		/// <summary>
		/// Replaced with the GetEventConfig result whenever an "Event" action type is loaded.
		/// </summary>
		List<Bravatec.Xamarin.Forms.EventConfig> l_CurrentEventConfig;
		/// <summary>
		/// Header grid shared with CreateTiles, which adds a third row holding a message when no
		/// tiles are produced.
		/// </summary>
		Grid g_BackNav;

		public PathwayGroupMenu (DataManager dataManager, GetPathwayResult pathway, List<PathwayGroup> l_Groups)
		{
			l_ActionTypes = new List<string> ();
			ai_Loader = new ActivityIndicator () {HeightRequest = 25, WidthRequest = 25, IsRunning = true, IsVisible = false, HorizontalOptions = LayoutOptions.Center, VerticalOptions = LayoutOptions.Center};
		
			l_CurrentEventConfig = new List<EventConfig> ();

			dm = dataManager;
			gpr_Current = pathway;
	
			Title = "";
			HasNavigationBar = false;
	
			HasFooter = false;
			BackgroundColor = dm.Options.PathwayBackgroundColor;


			// One row is needed for every two groups, with the half rounded up. For example, 5
			// groups gives 2.5, which rounds away from zero to 3 rows; 4 groups gives 2 rows; 0
			// groups gives none.
			decimal iTiles = Math.Round((decimal)(l_Groups.Count) / 2, 0, MidpointRounding.AwayFromZero);

			Columns.Add (new ColumnDefinition (){Width = new GridLength (1, GridUnitType.Star)});
			Columns.Add (new ColumnDefinition (){Width = new GridLength (1, GridUnitType.Star)});

			for (decimal i = 0; i < iTiles;i++) {
				Rows.Add (new RowDefinition (){Height = new GridLength (1, GridUnitType.Star)});
			}

			// The rows declared above are star-sized, while this template carries the absolute
			// tile height taken from the options.
			RowTemplate = new RowDefinition (){ Height = new GridLength (dataManager.Options.PathwayGroupTemplateHeight, GridUnitType.Absolute) };

			Margin = 0;
			Padding = 10;
			ColumnSpacing = 10;
			RowSpacing = 10;

			// Tiles are assigned only in CreateTiles, which runs from the appear handler once the
			// dependency call has returned.
			RenderOnCreation = false;

			if (dataManager.Options.PathwayBackgroundImage != null) {
				BackgroundImage = dataManager.Options.PathwayBackgroundImage;
			}

			g_BackNav = new Grid (){ HeightRequest = 100 };
			g_BackNav.RowDefinitions.Add (new RowDefinition (){ Height = new GridLength (3, GridUnitType.Star) });
			g_BackNav.RowDefinitions.Add (new RowDefinition (){ Height = new GridLength (2, GridUnitType.Star) });
		
			// The tap gesture is attached to a transparent box laid over the arrow and the
			// "Pathways" label, so the whole area pops the page.
			var gest = new TapGestureRecognizer ();

			g_BackNav.Children.Add (new Image (){ Source = dataManager.Options.PathwayBackArrow, HorizontalOptions = LayoutOptions.Start, 
				VerticalOptions = LayoutOptions.Start, Margin = new Thickness (5, 5) });
			g_BackNav.Children.Add (new Label (){ Text = "Pathways", Margin = new Thickness (25, 10), FontSize = dataManager.Options.SmallTextSize, TextColor = dataManager.Options.PathwayBackNavColour, HorizontalOptions = LayoutOptions.Start, VerticalOptions = LayoutOptions.Start}); 

			g_BackNav.Children.Add (new BoxView () {BackgroundColor = Color.Transparent, HeightRequest = 50, WidthRequest = 90, HorizontalOptions = LayoutOptions.Start, 
				GestureRecognizers = { gest}});
			g_BackNav.Children.Add (new Image() {Source = dataManager.Options.PathwayIcon, HorizontalOptions = LayoutOptions.Fill, HeightRequest = 100,
				VerticalOptions = LayoutOptions.CenterAndExpand, Aspect = Aspect.AspectFit, Margin = new Thickness(100, 15,100,0)});
			// The description label goes to row 1; the children added before it default to row 0.
			g_BackNav.Children.Add (new Label (){ Text = pathway.Description, Margin = new Thickness (25, 0), FontSize = dataManager.Options.LargeTextSize + 4,
				TextColor = dataManager.Options.PathwayBackNavColour, HorizontalOptions = LayoutOptions.Center, VerticalOptions = LayoutOptions.Center, FontFamily = dataManager.Options.TextFamily}, 0, 1); 

			gest.Tapped += (sender, e) => {
				Application.Current.MainPage.Navigation.PopAsync();
			};


			HasHeader = true;
			// A height of 100 matches the header grid's HeightRequest; CreateTiles raises it to
			// 200 when it adds the empty-state row.
			HeaderRow = new RowDefinition (){Height = 100};
			FixedHeader = true;
			Header = g_BackNav;

			// Runs each time the menu appears: it records the menu instance for CreateTiles, then
			// sends every group id with the same fixed type id as one list parameter.
			AppearEventHandlers.Add (async (sender, e) => {
				_currentMenu = e.Menu;
				Object_Type_Id[] o = new Object_Type_Id[l_Groups.Count];

				for(int i = 0; i < l_Groups.Count; i++)
				{
					o[i] = new Object_Type_Id(){Object_Id = l_Groups[i].Group_Id, Type_Id = 88};
				}

				var res = await dm.DataAccess.CallProcedureAsync (dm.SessionId, "Get_Generic_Dependency", new List<Param> {
					new Param ("Id", null),
					new Param ("Object_Type_Id_List", "Object_Type_Id_List", o.ToArray ())
				});
				// The dependencies are kept for the pathway pages, which check an item's
				// dependencies before it opens.
				dm.l_PathwayDependencies = dm.DataAccess.GetList<Generic_Dependency> (res, true);

				// Runs after the await, so the tiles are built only after the dependencies have
				// been stored.
				CreateTiles (l_Groups);
			});
		}

		void CreateTiles(List<PathwayGroup> l_Groups)
		{
			// Without a menu from the appear handler there is nothing to lay the tiles into.
			if (_currentMenu == null) {
				return;
			}

			var l_Tiles = new List<MenuTile> ();

			foreach (var p in l_Groups) {
				// A group is left out only when some multi-level config entry with key 509 has the
				// value "1" and the user is not a member. In every other case it gets a tile, and
				// CreateTileContent dims the tiles of groups the user is not a member of.
				if (!(dm.MultiUser.GenericConfigMultiLevel.Count(t => t.Generic_Configuration_Key_Id == 509 && t.Value == "1") > 0 && !p.Is_Member))
				{
					l_Tiles.Add(LayoutTile(this, p, p.Is_Member));
				}
			}
				
			Tiles = l_Tiles;

			// When no tile is produced, the header grows to 200 and a third star row receives a
			// message in row 2.
			if (l_Tiles.Count == 0) {
				HeaderRow = new RowDefinition (){Height = 200};

				g_BackNav.RowDefinitions.Add (new RowDefinition (){ Height = new GridLength (2, GridUnitType.Star) });
				g_BackNav.Children.Add (new Label (){ Text = "No groups have been assigned", Margin = new Thickness (25, 0), FontSize = 20,
					TextColor = dm.Options.PathwayBackNavColour, HorizontalOptions = LayoutOptions.Center, VerticalOptions = LayoutOptions.Center, FontFamily = dm.Options.TextFamily}, 0, 2); 
			}

			// MenuData is assigned before SetupPage and CreateMenuLayout so that both work from
			// this instance and its new Tiles.
			_currentMenu.MenuData = this;
			MenuContainerPage.SetupPage (_currentMenu, dm.Options, this, dm);
			_currentMenu.CreateMenuLayout ();
		}



		/// <summary>
		/// Builds one button tile keyed by the group description, with its click handler and its
		/// visual content.
		/// </summary>
		public MenuTile LayoutTile(PathwayGroupMenu layout, PathwayGroup tileName, bool IsMember)
		{
			var color = Color.White;
			var resourceTile = new MenuTile {
				IsButton = true,
				Token = tileName.Description,
				ButtonClickEvents = GenerateButtonClicks (tileName, layout),
				CanScroll = false,
				IsVisible = true
			}; 

			resourceTile.Content = CreateTileContent (resourceTile, tileName, color, tileName.Description, IsMember, dm.Options);
			return resourceTile;
		}

		public List<EventHandler> GenerateButtonClicks(PathwayGroup tileName, PathwayGroupMenu layout)
		{
			// Returns a list holding a single handler; all the work is dispatched to the main
			// thread because it touches the current page.
			return new List<EventHandler>() { (sender, e) =>
				{
					Device.BeginInvokeOnMainThread(() =>
						{
							// The page's IsEnabled flag guards against repeated taps. The first
							// tap disables the page and dims it to 0.7, and later taps do nothing
							// until a branch below restores it.
							if (CurrentPage.IsEnabled)
							{
								dm.RecordActivity (34, "Menu Button - " + tileName.Description);
								CurrentPage.IsEnabled = false;
								CurrentPage.Opacity = 0.7;
								dm.DataAccess.CallProcedure(dm.SessionId, "Get_Pathway_Item", new List<Param>
									{
										new Param("Pathway_Id", gpr_Current.Id)
									}, (res3) =>
									{
										try
										{
											// The shared item list is cleared and then replaced
											// with this pathway's items.
											dm.l_PathwayItems.Clear();
											dm.l_PathwayItems = dm.DataAccess.GetList<PathwayItem> (res3, true, null);

											foreach (PathwayItem pathwayItem in dm.l_PathwayItems)
											{
												// AlternativeAction defaults to the item's own
												// action; the switch maps five actions onto the
												// group names the later code expects.
												pathwayItem.AlternativeAction = pathwayItem.Action;

												switch (pathwayItem.Action) {
												case "Custom Elearning":
													pathwayItem.AlternativeAction = "Elearning";
													break;
												case "AuthorisationGroups":
													pathwayItem.AlternativeAction = "Authorisations";
													break;
												case "Resource Non Mandatory":
													pathwayItem.AlternativeAction = "Resource";
													break;
												case "Label":
													pathwayItem.AlternativeAction = "Read Only";
													break;
												case "NavigateNewWindowWithSSO":
													pathwayItem.AlternativeAction = "External Links";
													break;
												}
											}

											// Gives one entry per AlternativeAction. It is the key
											// when some item's Action equals it, otherwise the
											// first item's Action. For example, only "Custom
											// Elearning" items yield "Custom Elearning", while a
											// mix of "Elearning" and "Custom Elearning" yields
											// "Elearning".
											l_ActionTypes = (from g in dm.l_PathwayItems
												group g by g.AlternativeAction into s
												select s.Any (a => a.Action == s.Key) ? s.Key : s.First ().Action).ToList ();

											dm.DataAccess.CallProcedure(dm.SessionId, "Get_Pathway_Category", new List<Param>
												{
													new Param("Pathway_Id", gpr_Current.Id)
												}, (res5) =>
												{
													try
													{
														dm.l_PathwayCategories = dm.DataAccess.GetList<PathwayCategory> (res5, true, null);

														Device.BeginInvokeOnMainThread (() => {
															// Exactly one folder for the tapped group leads to
															// the category menu or the carousel; zero or several
															// folders lead to the folder menu.
															var folderCount = dm.l_PathwayFolders.Count(c => c.Pathway_Group_Id == tileName.Pathway_Group_Id);
															if(folderCount == 1)
															{
																var page = dm.l_PathwayFolders.First(c => c.Pathway_Group_Id == tileName.Pathway_Group_Id);
																// Keeps only items that sit directly under the group
																// (their Parent_Id equals the group id) and have a
																// category.
																var pi = dm.l_PathwayItems.Where(w => w.Pathway_Group_Id == tileName.Pathway_Group_Id && w.Parent_Id == tileName.Pathway_Group_Id && w.Category_Id != null).ToList();



																if(pi.Count > 0)
																{
																	// Reduces the items to their distinct category ids,
																	// which select the categories passed to the category
																	// menu.
																	var l_PCIds = (from g in pi
																		group g by g.Category_Id into s
																		select s.First ().Category_Id.Value ).ToList ();
											
																	var pathwayCategoryList = dm.l_PathwayCategories.Where(w=>l_PCIds.Contains(w.Id)).ToList();	

																	CurrentPage.IsEnabled = true;
																	CurrentPage.Opacity = 1.0;

																	Application.Current.MainPage.Navigation.PushAsync(new Forms.Menu.Menu((MenuData)new PathwayCategoryMenu(dm, pathwayCategoryList, page, tileName), dm));
																}
																else
																{
																	// i_TypesCalled counts the action types whose data
																	// has arrived or which need none. The timer below
																	// waits until it equals the number of entries in
																	// l_ActionTypes.
																	bool b_GettingProds = false;
																	int i_TypesCalled = 0;

																	foreach(string t in l_ActionTypes)
																	{
																		switch(t)
																		{
																		case "Resource":
																			dm.DataAccess.CallProcedure(dm.SessionId, "GetMultiUserResourcesViewed", new List<Param>
																				{
																					new Param("MultiUserId", dm.MultiUser.MultiUserId)
																				}, (res) =>
																				{
																					dm.l_ResourceIdsViewed = dm.DataAccess.GetList<GetMultiUserResourcesViewedResult>(res, true, null);
																					i_TypesCalled++;
																				});
																			break;
																		case "Resource Category":
																			dm.DataAccess.CallProcedure(dm.SessionId, "GetMultiUserResourcesViewed", new List<Param>
																				{
																					new Param("MultiUserId", dm.MultiUser.MultiUserId)
																				}, (res) =>
																				{
																					dm.l_ResourceIdsViewed = dm.DataAccess.GetList<GetMultiUserResourcesViewedResult>(res, true, null);
																					i_TypesCalled++;
																				});
																			break;
																		case "Elearning":
																		case "Custom Elearning":
																			// Products are fetched only when the shared list is
																			// null, or empty with no fetch already running. When
																			// the list already holds entries, the type is
																			// counted at once.
																			if(dm.l_PathwayValidProducts == null || (dm.l_PathwayValidProducts.Count == 0 && !b_GettingProds))
																			{
																				if(dm.l_PathwayValidProducts == null) { dm.l_PathwayValidProducts = new List<ValidProduct>(); }
																				b_GettingProds = true;
																				dm.DataAccess.CallProcedure(dm.SessionId, "GetMultiUserValidProducts", new List<Param>
																					{
																						new Param("MultiUserId", dm.MultiUser.MultiUserId),
																						new Param("TreatPreviousGenerationPassesAsCurrentGenerationPasses", true)
																					}, (result2) =>
																					{
																						// Each ProductId is added once, with CustomCourseId
																						// 0. The percentage is rounded with Math.Round's
																						// default to-even rule, so 66.5 becomes 66 and 67.5
																						// becomes 68.
																						foreach(MultiUsersValidUsers_Employees_View vp in dm.DataAccess.GetList<MultiUsersValidUsers_Employees_View>(result2, true, null))
																						{
																							if(dm.l_PathwayValidProducts.Count(c=>c.ProductId == vp.ProductId) == 0)
																							{
																								dm.l_PathwayValidProducts.Add(new ValidProduct()
																									{
																										ProductId = vp.ProductId,
																										CustomCourseId = 0,
																										CurrentStatus = vp.CurrentStatus,
																										PercentageComplete = int.Parse(Math.Round(vp.PercentageComplete, 0).ToString())
																									});
																							}
																						}

																						// Custom courses are requested only after the
																						// products have been merged, so "Elearning" is
																						// counted once, after both calls.
																						dm.DataAccess.CallProcedure(dm.SessionId, "GetMultiUsersValidCustomCourses", new List<Param>
																							{
																								new Param("MultiUserId", dm.MultiUser.MultiUserId)
																							}, (ar) =>
																							{
																								b_GettingProds = false;

																								foreach(MultiUsersValidCustomCourses_View vp in dm.DataAccess.GetList<MultiUsersValidCustomCourses_View>(ar, true, null))
																								{
																									// Each custom course is added once, with ProductId
																									// 0; a missing percentage is treated as 0.
																									if(dm.l_PathwayValidProducts.Count(c=>c.CustomCourseId == vp.CustomCoursesId) == 0)
																									{
																										dm.l_PathwayValidProducts.Add(new ValidProduct()
																											{
																												ProductId = 0,
																												CustomCourseId = vp.CustomCoursesId,
																												CurrentStatus = vp.CurrentStatus,
																												PercentageComplete = int.Parse(Math.Round(vp.PercentageComplete.HasValue ? vp.PercentageComplete.Value : 0, 0).ToString())
																											});
																									}
																								}

																								i_TypesCalled++;
																							});
																					});
																			}
																			else
																			{
																				i_TypesCalled++;
																			}
																			break;
																		case "Event":
																			// Events need two calls in sequence, and the type is
																			// counted only when the second one returns.
																			dm.DataAccess.CallProcedure(dm.SessionId, "GetEventConfig", new List<Param>
																				{
																					new Param("MultiUserId", dm.MultiUser.MultiUserId)
																				}, (res) =>
																				{
																					l_CurrentEventConfig = dm.DataAccess.GetList<Bravatec.Xamarin.Forms.EventConfig>(res, true, null);

																					dm.DataAccess.CallProcedure(dm.SessionId, "GetMultiUserEventsPassed", new List<Param>
																						{
																							new Param("MultiUserId", dm.MultiUser.MultiUserId)
																						}, (res2) =>
																						{
																							dm.l_EventCourseNamesPassed = dm.DataAccess.GetList<CreateEventCoursesNamesResult>(res2, true, null);
																							i_TypesCalled++;
																						});
																				});
																			break;
																		case "Authorisations":
																			dm.DataAccess.CallProcedure(dm.SessionId, "GetAuthorisationAssignViews", new List<Param>
																				{
																					new Param("MultiUserId", dm.MultiUser.MultiUserId)
																				}, (res) =>
																				{
																					dm.l_UserAssigns = dm.DataAccess.GetList<Bravatec.Xamarin.Forms.AuthorisationsAssign_View>(res, true, null);
																					i_TypesCalled++;
																				});
																			break;
																		// These action types need no extra data, so each is
																		// counted immediately.
																		case "Appraisals":
																			i_TypesCalled++;
																			break;
																		case "AuthorisationGroups":
																			i_TypesCalled++;
																			break;
																		case "Label":
																			i_TypesCalled++;
																			break;
																		case "Resource Non Mandatory":
																			i_TypesCalled++;
																			break;
																		case "Navigate":
																			i_TypesCalled++;
																			break;
																		case "Navigate New Window":
																		case "NavigateNewWindowWithSSO":
																			i_TypesCalled++;
																			break;
																		case "Generic Survey":
																			i_TypesCalled++;
																			break;
																		default: break;
																		}
																	}

																	// Polls every half second, returning true to keep
																	// polling while counts are outstanding. Once every
																	// type is counted, it restores the page, pushes the
																	// carousel and returns false to stop the timer.
																	Device.StartTimer(TimeSpan.FromSeconds(0.5), (() =>
																			{
																				if(i_TypesCalled < l_ActionTypes.Count)
																				{
																					return true;
																				}

																				Page p = null;

																				p = new PathwayCarousel(dm, page, tileName);

																				CurrentPage.IsEnabled = true;
																				CurrentPage.Opacity = 1.0;

																				Application.Current.MainPage.Navigation.PushAsync(p);

																				return false;
																			}));
																}
															}
															else
															{
																// The page is restored before the push, because this
																// branch has no further loading to wait for.
																CurrentPage.IsEnabled = true;
																CurrentPage.Opacity = 1.0;

																// A top-level folder is passed on only when the
																// group has exactly one of them; otherwise the
																// folder menu receives null.
																var pfs = dm.l_PathwayFolders.Where(c => c.Pathway_Group_Id == tileName.Pathway_Group_Id && c.Parent_Id == null).ToList ();
																PathwayFolder pf = null;

																if(pfs.Count == 1)
																{
																	pf = pfs[0];
																}

																Application.Current.MainPage.Navigation.PushAsync(new Forms.Menu.Menu((MenuData)new PathwayFolderMenu(dm, l_ActionTypes, tileName, pf), dm));
																dm.RecordActivity(EventHub.ButtonClickId, "Menu Button - Pathway Folder");
															}

														});
													}
													catch
													{
														// If reading the categories fails, the page is
														// re-enabled so the user can tap again.
														Device.BeginInvokeOnMainThread(() =>
															{
																CurrentPage.IsEnabled = true;
																CurrentPage.Opacity = 1.0;
															});
													}
												});
										}
										catch
										{
											// If reading or grouping the items fails, the page is
											// re-enabled so the user can tap again.
											Device.BeginInvokeOnMainThread(() =>
												{
													CurrentPage.IsEnabled = true;
													CurrentPage.Opacity = 1.0;
												});
										}
									});
							}
						});
				}
			};
		}

		/// <summary>
		/// Builds a grid of two rows in a 6:3 ratio. A background spans both rows, the icon sits in
		/// row 0 and the upper-cased name sits in row 1, all wrapped in a frame.
		/// </summary>
		public Frame CreateTileContent(MenuTile tile, PathwayGroup tileName, Color color, string id, bool IsMember, Options options)
		{
			Grid g = new Grid
			{
				Margin = 0,
				BackgroundColor = options.MainPathwayBGColor,
				RowSpacing = 0
			};

			g.RowDefinitions.Add(new RowDefinition { Height = new GridLength(6, GridUnitType.Star) });
			g.RowDefinitions.Add(new RowDefinition { Height = new GridLength(3, GridUnitType.Star) });
			g.ColumnDefinitions.Add(new ColumnDefinition{Width = new GridLength(1, GridUnitType.Star)});

			if (options.PathwayFolderIconBackground != null)
			{
				// Add(view, left, right, top, bottom) spans column 0 across rows 0 and 1.
				g.Children.Add(new CachedImage() 
				{ 
					Source = options.PathwayFolderIconBackground,
					HeightRequest = options.PathwayGroupTemplateHeight,
					WidthRequest = options.PathwayGroupTemplateHeight,
					HorizontalOptions = LayoutOptions.Center,
					VerticalOptions = LayoutOptions.Center,
					Aspect = Aspect.Fill
				}, 0, 1, 0, 2);
			}
			else
			{
				// Without a background image, a disabled transparent button fills the same span
				// instead.
				Button colView = new Button
				{
					BackgroundColor = Color.Transparent,
					ClassId = "colorView",
					BorderRadius = 0,
					IsEnabled = false,
					HorizontalOptions = LayoutOptions.CenterAndExpand,
					VerticalOptions = LayoutOptions.CenterAndExpand,
					FontFamily = options.TextFamily
				};

				g.Children.Add(colView, 0, 1, 0, 2);
			}

			PathwayIcon pi = null;

			// The configured tile icon wins. Otherwise the icon comes from the group's top-level
			// folder, and it stays null when that folder or its icon is not found.
			if(options.PathwayGroupTileIcon == null)
			{
				var pf = dm.l_PathwayFolders.FirstOrDefault(f => f.Pathway_Group_Id == tileName.Pathway_Group_Id && f.Parent_Id == null);
				pi = dm.l_PathwayIcons.FirstOrDefault(f => f.Id == pf?.Icon_Id);
			}

			var imgIconURI = new CachedImage
			{
				HeightRequest = options.PathwayGroupTemplateHeight,
				WidthRequest = options.PathwayGroupTemplateHeight,
				HorizontalOptions = LayoutOptions.Center,
				VerticalOptions = LayoutOptions.Center,
				Source = options.PathwayGroupTileIcon != null ? options.PathwayGroupTileIcon : pi?.CDN_Address
			};

			g.Children.Add(imgIconURI);

			if (!IsMember)
			{
				// The tiles of groups the user is not a member of are drawn at half opacity.
				g.Opacity = 0.5;
			}

			// The label shows the description with the branding name removed and upper-cased,
			// placed in row 1.
			g.Children.Add(new Label{Text = tileName.Description.Replace(options.BrandingName,"").ToUpper(), ClassId = id, HorizontalTextAlignment = TextAlignment.Center, VerticalTextAlignment = TextAlignment.Center, VerticalOptions = LayoutOptions.Center, HorizontalOptions = LayoutOptions.Center, TextColor = options.DarkText, Margin = new Thickness(2, 5,2,0), FontSize = options.PrimaryTextSize, FontFamily = options.TextFamily, LineBreakMode = LineBreakMode.WordWrap}, 0, 1);

			Frame fr = new Frame{Padding = 0, Margin = 6, HasShadow = dm.Options.PathwayGroupMenuTileShadow, BackgroundColor = Color.FromHex("FAFAFA"), Content = g };

			return fr;
		}

		public void NavigatePage(Page page)
		{
			// Pushes the page on the main thread after trimming the stack above the root. Each
			// PopAsync removes the current top page, with one pop issued per page before
			// MenuInstance. For example, root, A, MenuInstance, B gives one pop for A, which
			// removes B, then a break, leaving root, A, MenuInstance, page.
			Device.BeginInvokeOnMainThread(() => {
				if(page == null){ return; }

				var items = CurrentPage.Navigation.NavigationStack.ToList();

				if(items.Count > 1)
				{
					items.RemoveAt(0);
					foreach(var i in items)
					{
						if(MenuInstance != null && i == MenuInstance){ break; }

						i.Navigation.PopAsync(false);
					}
				}

				CurrentPage.Navigation.PushAsync(page, true);
			});
		}
	}
}
