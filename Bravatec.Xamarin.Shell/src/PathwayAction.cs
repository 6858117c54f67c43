/*
 * Builds one page of a pathway carousel: a tab strip of the group's actions at the top and, below
 * it, a scrolling list for the single action the page was created for, with a spinner over the
 * list while it loads. The constructor lays out the grid and hands the page's items to DrawAction,
 * which either draws at once or fetches data through DataManager.DataAccess and draws in the
 * callback. Course rows combine three shared DataManager lists: pathway items for order and text,
 * valid products for status, and products used for launch details. A tap on a row walks the item's
 * dependencies one by one before launching the course. The completion flags set while drawing are
 * what later unlock dependent items, and OnAppearing reruns the group completion check once a draw
 * has finished.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Xamarin.Forms;
using Bravatec.Xamarin.Forms;
using FFImageLoading;
using FFImageLoading.Forms;

namespace Bravatec.Xamarin.Shell
{
	public partial class PathwayAction:Bravatec.Xamarin.Forms.Menu.MenuContainerPage { 
		#region Fields

		/// <summary>
		/// The products of the pathway, as DrawElearning last gathered them.
		/// </summary>
		List<ValidProduct> products;

		/// <summary>
		/// Every item of the group that the carousel shows; CongratsPage checks that all of them
		/// are complete.
		/// </summary>
		List<PathwayItem> l_ItemsComplete = new List<PathwayItem>();

		/// <summary>
		/// The course names the user may book, looked up when an event row is tapped.
		/// </summary>
		List<EventCourseNames> l_EventCourseNames = new List<EventCourseNames>();

		/// <summary>
		/// The user's event bookings; EventDates reads them to show each date's status.
		/// </summary>
		internal List<EventBooking> l_CurrentEventBooking = new List<EventBooking>();

		/// <summary>
		/// Set while the products used are being fetched, so a second tap does not fetch them again.
		/// </summary>
		bool b_GettingProds;

		Label lbl_NA, lbl_Authorise, lbl_NoAuthorisationsMsg;

		#endregion

		#region Constructor

		/// <summary>
		/// One page of a pathway carousel: the items of one action of the group (courses,
		/// resources, events, authorisations, appraisals, surveys, links …) under the carousel's
		/// tabs. The first page the carousel adds is the one it scrolls the tabs of.
		/// </summary>
		public PathwayAction(DataManager dataManager, object ParentPage, string Action, PathwayGroup pg, List<PathwayItem> l_AllItemsInGroup, bool b_FirstPage, int PathwayCategoryId, bool CategoriseItems) : base(false)
		{
			// DataManager supplies the options, session, shared lists and data access for every
			// later step, so it must be set first; the options are read just below.
			DataManager = dataManager;
			p_ParentPage = ParentPage;
			pg_PathwayGroup = pg;
			i_PathwayCategoryId = PathwayCategoryId;
			// This holds the same list the caller passed, not a copy, so it sees any later change
			// made to that list.
			l_ItemsComplete = l_AllItemsInGroup;
			// The tabs mark the page whose ClassId is their action, so it is set before they are
			// built.
			ClassId = Action;

			BackgroundColor = DataManager.Options.PageBackground;
			Padding = 0;
			// Both navigation bar settings come from the app options, so every pathway page shares
			// one navigation style.
			NavigationPage.SetHasBackButton(this, DataManager.Options.ShowNavbarButtons);
			NavigationPage.SetHasNavigationBar(this, DataManager.Options.ShowNavBarMenu);

			Grid g_Main = new Grid
			{
				RowSpacing = 0,
				ColumnSpacing = 0,
				Padding = 0
			};
			// Row 0 sizes to the tab strip, or to nothing when the page has no carousel parent.
			// Row 1 takes the remaining height for the list.
			g_Main.RowDefinitions.Add(new RowDefinition { Height = new GridLength(1, GridUnitType.Auto) });
			g_Main.RowDefinitions.Add(new RowDefinition { Height = new GridLength(1, GridUnitType.Star) });

			// Only a carousel parent gets tabs. With any other parent, row 0 stays empty and the
			// scroll view becomes the grid's first child.
			if (p_ParentPage is PathwayCarousel)
			{
				// GroupBy keeps first-seen order. Items with actions Elearning, Survey, Elearning
				// give two tabs, Elearning then Survey, each built from the first item of its
				// group.
				PathwayCarousel pc = (PathwayCarousel)p_ParentPage;
				// One tab per page, grouped the way the carousel groups the items into pages.
				List<PathwayItem> l_Tabs = CategoriseItems
					? l_AllItemsInGroup.GroupBy(g => g.CategoryAction).Select(s => s.First()).ToList()
					: l_AllItemsInGroup.GroupBy(g => g.AlternativeAction).Select(s => s.First()).ToList();
				// The tabs stay Children[0] of the grid, where ScrollNavButtonIntoView looks for
				// them.
				g_Main.Children.Add(new PathwayTerms(DataManager, l_Tabs, pc, this, pc.s_ActionType), 0, 0);
				if (b_FirstPage)
				{
					// The carousel keeps this page so the tabs can be scrolled later; later pages
					// leave it unchanged.
					pc.p_ActionType = this;
				}
			}

			sl_List = new StackLayout
			{
				Orientation = StackOrientation.Vertical,
				Spacing = 0
			};
			// The list scrolls on its own beneath the fixed tab strip.
			g_Main.Children.Add(new ScrollView { Content = sl_List, Orientation = ScrollOrientation.Vertical }, 0, 1);

			ai_Loading = new ActivityIndicator
			{
				IsVisible = true,
				IsRunning = true,
				WidthRequest = 30,
				HeightRequest = 30,
				HorizontalOptions = LayoutOptions.Center,
				VerticalOptions = LayoutOptions.Center
			};
			// The spinner shares row 1 with the scroll view and sits over it; DrawElearning hides
			// it at the end of its draw.
			g_Main.Children.Add(ai_Loading, 0, 1);

			Content = g_Main;

			// Only items whose AlternativeAction equals this page's action are passed, even when
			// the tabs were grouped by CategoryAction.
			DrawAction(Action, l_AllItemsInGroup.Where(w => w.AlternativeAction == Action).ToList());
		}

		#endregion

		#region Page

		/// <summary>
		/// Draws the list of the page's action. Appraisals, surveys and events are fetched first
		/// and drawn when they arrive; any action without a list of its own gets the generic list.
		/// </summary>
		void DrawAction(string s_Action, List<PathwayItem> l_PageItems)
		{
			// Appraisal and survey items hold the appraisal or survey id in Action_Data.
			List<string> l_Ids = l_PageItems.Select(s => s.Action_Data).ToList();

			// Each case either draws now or starts a server call whose callback stores the data on
			// DataManager and then draws.
			switch (s_Action)
			{
				case "Elearning":
					// The rows are built from the products used, which are fetched once.
					if (DataManager.l_ProductsUsed.Count == 0 && !b_GettingProds)
					{
						// The flag is set before the call so a draw started while the fetch runs
						// does not start another; both the success path and the fault path clear
						// it.
						b_GettingProds = true;
						DataManager.DataAccess.GetData("GetProductsUsed", new List<Param> { new Param("Session", DataManager.SessionId) },
							ar =>
							{
								try
								{
									// The result is stored on DataManager, so a later draw finds a
									// non-empty list and draws at once. An empty result leaves the
									// count at zero, and the next draw fetches again.
									DataManager.l_ProductsUsed = DataManager.DataAccess.GetList<ProductsUsed>(ar);
									// The flag and the drawing are moved onto the UI thread from
									// the data callback.
									Device.BeginInvokeOnMainThread(() =>
									{
										b_GettingProds = false;
										DrawElearning();
									});
								}
								catch (Exception ex)
								{
									b_GettingProds = false;
									DataManager.GenericFaultHandling(ex);
								}
							});
					}
					else
					{
						// Reached when the products are already loaded, or while a fetch is still
						// running; in that case the rows are drawn from the list as it stands.
						DrawElearning();
					}
					break;
				case "Resource":
					// Both bookshelf cases share one method, and only its first flag tells a
					// category page from a plain resource page.
					DrawBookshelf(false, false);
					break;
				case "Resource Category":
					DrawBookshelf(true, false);
					break;
				case "Event":
					// Events need two calls in a row: bookings first, then course names, with each
					// completion starting the next step.
					DataManager.DataAccess.CallProcedure(DataManager.SessionId, "GetEventBookings", new List<Param> { new Param("MultiUserId", DataManager.MultiUser.MultiUserId) },
						GetEventBookingsCompleted);
					break;
				case "Authorisations":
					DrawAuthorisations();
					break;
				case "Appraisals":
					DataManager.DataAccess.CallProcedure(DataManager.SessionId, "GetAppraisalAssignView", new List<Param>
						{
							new Param("MultiUserId", DataManager.MultiUser.MultiUserId),
							new Param("HtmlIntro", 1)
						},
						result =>
						{
							try
							{
								DataManager.l_UserAppraisalAssigns = DataManager.DataAccess.GetList<AppraisalAssignView>(result);
								// Only appraisals whose AppraisalId, as text, is one of the page
								// items' Action_Data are drawn; the full list stays on
								// DataManager.
								DrawUserAppraisals(DataManager.l_UserAppraisalAssigns.Where(w => l_Ids.Contains(w.AppraisalId.ToString())).ToList());
							}
							catch (Exception ex)
							{
								DataManager.GenericFaultHandling(ex);
							}
						});
					break;
				case "Survey":
					// SurveyId is sent as null, and the returned statuses are then narrowed
					// locally to the page's survey ids.
					DataManager.DataAccess.CallProcedure(DataManager.SessionId, "Get_Generic_SurveyStatus", new List<Param>
						{
							new Param("SurveyId", null),
							new Param("MultiUserId", DataManager.MultiUser.MultiUserId)
						},
						result =>
						{
							try
							{
								DataManager.l_CurrentSurveys = DataManager.DataAccess.GetList<SurveyList>(result);
								DrawSurveyList(DataManager.l_CurrentSurveys.Where(w => l_Ids.Contains(w.SurveyId.ToString())).ToList());
							}
							catch (Exception ex)
							{
								DataManager.GenericFaultHandling(ex);
							}
						});
					break;
				case "External Links":
					// External links go to DrawEvidence with the action name rather than with the
					// page items.
					DrawEvidence(s_Action);
					break;
				default:
					// Any action without its own case falls back to the generic list of the page
					// items.
					DrawGenericList(l_PageItems);
					break;
			}
		}

		/// <summary>
		/// The bookings are kept for EventDates; the course names the user may book come next.
		/// </summary>
		void GetEventBookingsCompleted(IAsyncResult result)
		{
			try
			{
				// The bookings are stored on the page before the next call starts, so they are in
				// place by the time the event list is drawn.
				l_CurrentEventBooking = DataManager.DataAccess.GetList<EventBooking>(result);

				DataManager.DataAccess.CallProcedure(DataManager.SessionId, "GetEventCourseNames", new List<Param>
					{
						new Param("MultiUserId", DataManager.MultiUser.MultiUserId),
						new Param("FutureOnly", 1)
					},
					GetEventCourseNamesCompleted);
			}
			catch (Exception ex)
			{
				DataManager.GenericFaultHandling(ex);
			}
		}

		void GetEventCourseNamesCompleted(IAsyncResult result)
		{
			try
			{
				// This replaces the list as a whole, and an event row tap looks courses up in it.
				l_EventCourseNames = DataManager.DataAccess.GetList<EventCourseNames>(result);

				// The event list is drawn on the UI thread because this code runs inside the data
				// callback.
				Device.BeginInvokeOnMainThread(DrawEventList);
			}
			catch (Exception ex)
			{
				DataManager.GenericFaultHandling(ex);
			}
		}

		/// <summary>
		/// Each time a drawn page shows again (back from a course, resource or event), the group
		/// is checked for completion.
		/// </summary>
		protected override void OnAppearing()
		{
			base.OnAppearing();

			// Pageloaded stays false until a draw finishes, and DrawElearning sets it last. The
			// first appearance, while data may still be loading, therefore skips the check.
			if (Pageloaded)
			{
				CongratsPage();
			}
		}

		/// <summary>
		/// The cast assumes Content is the grid built in the constructor.
		/// </summary>
		internal void ScrollNavButtonIntoView(double deviceWidth)
		{
			// Only a page of a carousel has the tabs as the grid's first child.
			if (((Grid)Content).Children[0] is PathwayTerms)
			{
				((PathwayTerms)((Grid)Content).Children[0]).DelayedScrollIntoView(deviceWidth);
			}
		}

		#endregion

		/// <summary>
		/// Rebuilds the course list from scratch. A product missing from the ordered pathway items,
		/// the valid products or the products used is left out.
		/// </summary>
		void DrawElearning()
		{
			sl_List.Children.Clear();
			// The list starts hidden and fades in over 250 ms once every row is built.
			sl_List.Opacity = 0;
			PathwayCarousel pc;
			pc=(PathwayCarousel)p_ParentPage;
			products = new List<ValidProduct>();
			List<string> l_Ids=new List<string>();
			// A positive category id limits the order to that category's items; otherwise the
			// uncategorised items (id 0) are used.
			if(i_PathwayCategoryId>0)
			{l_Ids =DataManager.l_PathwayItems.Where(o => o.PathwayCategoryId == i_PathwayCategoryId).OrderBy(o => o.Order_Index).Select(s => s.Action_Data).ToList();

			}
			else{
				l_Ids =DataManager.l_PathwayItems.Where(o => o.PathwayCategoryId == 0).OrderBy(o => o.Order_Index).Select(s => s.Action_Data).ToList();
			}
			int iOrder=0;
			foreach(ValidProduct vupdate in DataManager.l_PathwayValidProducts)
			{
				// Orders are reset on the shared list first, so a product ordered by an earlier
				// draw for another category does not appear here.
				vupdate.Order=0;
			}
			// Ids are matched as text: to ProductId when CustomCourseId is 0, and to
			// CustomCourseId otherwise. For example, ids 12, 99, 7 with valid products 7 and 12
			// give product 12 Order 1 and product 7 Order 2; 99 matches nothing and uses no
			// number. An id listed twice keeps the later number.
			foreach(string id in l_Ids)
			{ 
				ValidProduct vp = DataManager.l_PathwayValidProducts.FirstOrDefault(f => (f.CustomCourseId == 0 && f.ProductId.ToString() == id) || (f.CustomCourseId > 0 && f.CustomCourseId.ToString() == id));
				if(vp!=null)
				{
					iOrder++;
					vp.Order=iOrder;
				}
			}
			// Only products given a non-zero Order are drawn, and they are drawn in that order.
			products.AddRange(DataManager.l_PathwayValidProducts.Where(o=>o.Order!=0).OrderBy(o => o.Order));
			foreach (ValidProduct vp in products.Where(w => w.Order != 0).OrderBy(o => o.Order))
			{
				// A product with no products-used entry gets no row at all, even when it has an
				// order.
				ProductsUsed pu = DataManager.l_ProductsUsed.FirstOrDefault(f => f.ProductId == vp.ProductId && f.CustomCourseId == vp.CustomCourseId);
				string s_Description = "";
				// The matching pathway item supplies the row text and the completion flag. If the
				// id match fails, the item whose Description equals the course title is used
				// instead.
				PathwayItem pi = DataManager.l_PathwayItems.FirstOrDefault(f => (f.CustomCourseId == 0 && f.Action_Data == vp.ProductId.ToString()) || (f.CustomCourseId > 0 && f.Action_Data == vp.CustomCourseId.ToString()));
				if (pi == null)
				{
					pi = DataManager.l_PathwayItems.FirstOrDefault(f => pu != null && f.Description == pu.Title);
				}
				if (pi != null)
				{
					s_Description = pi.Description;
				}
				if (pu != null)
				{
					// Each row is 60 high, split into a 59 content row and a 1 row below. The
					// columns are the 60-wide image, the title, and the 60-wide status button.
					Grid g = new Grid
					{
						HeightRequest = 60,
						Padding = 0,
						ColumnSpacing = 5,
						RowSpacing = 0,
						BackgroundColor = DataManager.Options.AlternatingRowBackground2
					};
					g.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(60, GridUnitType.Absolute) });
					g.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
					g.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(60, GridUnitType.Absolute) });
					g.RowDefinitions.Add(new RowDefinition { Height = new GridLength(59, GridUnitType.Absolute) });
					g.RowDefinitions.Add(new RowDefinition { Height = new GridLength(1, GridUnitType.Absolute) });
					// Windows uses the plain Image; other platforms use the caching image, which
					// also downsamples. Custom courses show ImageUrl and standard courses show
					// IconUrl.
					if (Device.OS == TargetPlatform.Windows)
					{
						g.Children.Add(new Image()
						{
							Source = HelperMethods.GetUrl((pu.CustomCourseId>0 ? pu.ImageUrl : pu.IconUrl)),
							WidthRequest = 100,
							HeightRequest = 10.2
						});
					}
					else
					{
						g.Children.Add(new CachedImage()
						{
							Source = HelperMethods.GetUrl((pu.CustomCourseId>0 ? pu.ImageUrl : pu.IconUrl)),
							WidthRequest = 100,
							DownsampleWidth = 100,
							HeightRequest = 10.2,
							DownsampleHeight = 100
						});
					}
					// The pathway item's description is preferred, and an empty one falls back to
					// the course title.
					g.Children.Add(new global::Xamarin.Forms.Label { Text = s_Description != ""?s_Description: pu.Title, TextColor = DataManager.Options.DarkText, HorizontalOptions = LayoutOptions.Start, VerticalOptions = LayoutOptions.Center, FontSize = 14 }, 1, 0);
					// The button's ClassId joins the product and custom course ids, such as "12-0"
					// for product 12 with no custom course.
					Grid g_Btn = new Grid
					{
						ClassId=vp.ProductId+"-"+vp.CustomCourseId,
						Padding = 0,
						ColumnSpacing = 0,
						RowSpacing = 0,
						BackgroundColor = Color.Transparent
					};
					// Without bespoke icons, built-in embedded images are used with a text
					// caption; with them, the images come from the options and the caption shows
					// only a percentage.
					if(!DataManager.Options.BespokeCourseStatusIcons)
					{
						g_Btn.RowDefinitions.Add(new RowDefinition { Height = new GridLength(1, GridUnitType.Star) });
						g_Btn.RowDefinitions.Add(new RowDefinition { Height = new GridLength(25, GridUnitType.Absolute) });
						string s_Image = "StartCourseIcon.png";
						string s_Text = "Start";
						// Any status not listed, including none at all, keeps the Start icon and
						// text.
						switch (vp.CurrentStatus)
						{
							case "Complete":
							case "Pass":
								s_Image = "tick2.png";
								s_Text = "Pass";
								// Marking the item complete here is what lets items that depend on
								// it unlock in LoopThroughDependencies. That works only for rows
								// drawn before the dependent item is tapped. A row whose product
								// matched no pathway item has none to mark.
								if (pi != null)
									pi.ItemComplete = true;
								break;
							case "Fail":
								s_Image = "FailedCourseIcon.png";
								s_Text = "Fail";
								break;
							case "Part Complete":
							case "Incomplete":
								s_Image = "ResumeCourseIcon10.png";
								// The percentage picks a resume image in steps of ten, and each
								// upper bound is inclusive. Values from 0 to 20 keep the 10 image,
								// 45 gives 40, 90 gives 80, and anything above 90 gives 90.
								if (vp.PercentageComplete > 20 && vp.PercentageComplete <= 30)
								{
									s_Image = "ResumeCourseIcon20.png";
								}
								if (vp.PercentageComplete > 30 && vp.PercentageComplete <= 40)
								{
									s_Image = "ResumeCourseIcon30.png";
								}
								if (vp.PercentageComplete > 40 && vp.PercentageComplete <= 50)
								{
									s_Image = "ResumeCourseIcon40.png";
								}
								if (vp.PercentageComplete > 50 && vp.PercentageComplete <= 60)
								{
									s_Image = "ResumeCourseIcon50.png";
								}
								if (vp.PercentageComplete > 60 && vp.PercentageComplete <= 70)
								{
									s_Image = "ResumeCourseIcon60.png";
								}
								if (vp.PercentageComplete > 70 && vp.PercentageComplete <= 80)
								{
									s_Image = "ResumeCourseIcon70.png";
								}
								if (vp.PercentageComplete > 80 && vp.PercentageComplete <= 90)
								{
									s_Image = "ResumeCourseIcon80.png";
								}
								if (vp.PercentageComplete > 90)
								{
									s_Image = "ResumeCourseIcon90.png";
								}
								s_Text = "Resume";
								break;
						}
						g_Btn.Children.Add(new global::Xamarin.Forms.Image
						{
							WidthRequest = 24,
							HeightRequest = 24,
							Aspect = Aspect.Fill,
							Source = ImageSource.FromResource("Bravatec.Xamarin.Shell.Images." + s_Image),
							HorizontalOptions = LayoutOptions.Center,
							VerticalOptions = LayoutOptions.End
						});
						g_Btn.Children.Add(new Label { Text = s_Text, TextColor = DataManager.Options.DarkText, FontSize = 12, HorizontalOptions = LayoutOptions.Center, VerticalOptions = LayoutOptions.Center }, 0, 1);
					}
					else
					{
						g_Btn.RowDefinitions.Add(new RowDefinition { Height = new GridLength(1, GridUnitType.Star) });
						// Bespoke icon names come whole from the options, except the resume icon.
						// That one is a prefix with the step number and ".png" added, so 45% gives
						// the prefix plus "40.png".
						string s_Image = DataManager.Options.CourseStartIcon;
						switch (vp.CurrentStatus)
						{
							case "Complete":
							case "Pass":
								s_Image = DataManager.Options.CourseCompleteIcon;
								// This is the same completion marking as the built-in branch, so
								// dependencies unlock whichever icon set is used.
								if (pi != null)
									pi.ItemComplete = true;
								break;
							case "Fail":
								s_Image = DataManager.Options.CourseFailedIcon;
								break;
							case "Part Complete":
							case "Incomplete":
								s_Image = DataManager.Options.CourseResumeIcon+"10.png";
								if (vp.PercentageComplete > 20 && vp.PercentageComplete <= 30)
								{
									s_Image = DataManager.Options.CourseResumeIcon + "20.png";
								}
								if (vp.PercentageComplete > 30 && vp.PercentageComplete <= 40)
								{
									s_Image = DataManager.Options.CourseResumeIcon + "30.png";
								}
								if (vp.PercentageComplete > 40 && vp.PercentageComplete <= 50)
								{
									s_Image = DataManager.Options.CourseResumeIcon + "40.png";
								}
								if (vp.PercentageComplete > 50 && vp.PercentageComplete <= 60)
								{
									s_Image = DataManager.Options.CourseResumeIcon + "50.png";
								}
								if (vp.PercentageComplete > 60 && vp.PercentageComplete <= 70)
								{
									s_Image = DataManager.Options.CourseResumeIcon + "60.png";
								}
								if (vp.PercentageComplete > 70 && vp.PercentageComplete <= 80)
								{
									s_Image = DataManager.Options.CourseResumeIcon + "70.png";
								}
								if (vp.PercentageComplete > 80 && vp.PercentageComplete <= 90)
								{
									s_Image = DataManager.Options.CourseResumeIcon + "80.png";
								}
								if (vp.PercentageComplete > 90)
								{
									s_Image = DataManager.Options.CourseResumeIcon + "90.png";
								}
								break;
						}
						// Progress statuses get a larger 40 image and a caption such as "45%";
						// other statuses get a 24 image and an empty caption.
						bool b_Progress = new string[] { "Part Complete", "Incomplete" }.Contains(vp.CurrentStatus) ? true : false;

						g_Btn.Children.Add(new global::Xamarin.Forms.Image
						{
							WidthRequest = b_Progress ? 40 : 24,
							HeightRequest = b_Progress ? 40 : 24,
							Aspect = Aspect.Fill,
							Source = s_Image,
							HorizontalOptions = LayoutOptions.Center,
							VerticalOptions = LayoutOptions.Center
						});
						g_Btn.Children.Add(new Label { Text = new string[] { "Part Complete", "Incomplete" }.Contains(vp.CurrentStatus) ? vp.PercentageComplete + "%" : "", TextColor = DataManager.Options.DarkText, FontSize = 12, HorizontalOptions = LayoutOptions.Center, VerticalOptions = LayoutOptions.Center });
					}
					// One recognizer serves both the whole row and its button, so a tap on either
					// starts the same launch.
					TapGestureRecognizer pf = new TapGestureRecognizer
					{
						Command = new Command((sender) =>
						{
							// _isNavigating stops repeated taps from launching twice; the Locked
							// alert and the unavailable-course alert clear it.
							if (!_isNavigating)
							{
								_isNavigating = true;
								// A row whose product matched no pathway item has no dependencies.
								List<Generic_Dependency> gd = DataManager.l_PathwayDependencies.Where(w => w.Item_Type == "PathwayItem" && pi != null && w.Item_Id == pi.Id).ToList();
								// The dependency list is a fresh list from ToList, so
								// LoopThroughDependencies may empty it without touching
								// DataManager's list.
								LoopThroughDependencies(gd, "Course", vp,pu , pi, g);
							}
						})
					};
					g_Btn.GestureRecognizers.Add(pf);
					pf.NumberOfTapsRequired = 1;
				    g.Children.Add(g_Btn, 2, 0);
					g.GestureRecognizers.Add(pf);
					sl_List.Children.Add(g);
					sl_List.Children.Add(new BoxView { HeightRequest = .75, BackgroundColor = DataManager.Options.LightGrey, HorizontalOptions = LayoutOptions.FillAndExpand });
				}
			}
			// When no rows were drawn, a single message label takes the list's place.
			if (sl_List.Children.Count == 0)
			{
				sl_List.Children.Add(new global::Xamarin.Forms.Label { Margin = new Thickness(0, 10), Text = "No courses assigned at present", FontSize = 11, TextColor = DataManager.Options.PathwayTextColour, HorizontalOptions = LayoutOptions.Center, VerticalOptions = LayoutOptions.Center });
			}
			ai_Loading.IsRunning = false;
			ai_Loading.IsVisible = false;
			sl_List.FadeTo(1, 250);
			// Marks the page as drawn so that later OnAppearing calls run the completion check.
			Pageloaded = true;
		}
		/// <summary>
		/// Checks the dependencies one at a time, recursing after dropping each one that is met.
		/// The first unmet one stops the walk with a Locked alert, and an empty list runs the
		/// action for s_ItemType. For example, with two dependencies where only the first is
		/// complete, one recursion happens and then the alert names the second item.
		/// </summary>
		void LoopThroughDependencies(List<Generic_Dependency> l_DependentOnItems,string s_ItemType,ValidProduct vp,ProductsUsed pu,PathwayItem pi,Grid g)
		{
			if (l_DependentOnItems.Count > 0)
			{
				// Dependency_Value holds a pathway item Id. A value with no matching item gives
				// null, which counts as met.
				PathwayItem pf_dependentItem = DataManager.l_PathwayItems.FirstOrDefault(f => f.Id == l_DependentOnItems[0].Dependency_Value);
				if(pf_dependentItem?.AlternativeAction.ToLower()=="elearning")
				{
					// An elearning dependency whose course matches no valid product is set to
					// null, so it counts as met and does not lock the item.
					int iCount= DataManager.l_PathwayValidProducts.Where(c => (c.CustomCourseId == 0 && c.ProductId.ToString() == pf_dependentItem.Action_Data.ToString()) || (c.ProductId == 0 && c.CustomCourseId.ToString() == pf_dependentItem.Action_Data)).Count();
					if (iCount==0)
						pf_dependentItem = null;
				}
				if (pf_dependentItem != null && !pf_dependentItem.ItemComplete)
				{
					
					_isNavigating = false;
					Application.Current.MainPage.DisplayAlert("Locked", "This item is dependent on you completing the " + pf_dependentItem.Description + " element", "OK");
				}
				else
				{
					l_DependentOnItems.RemoveAt(0);
					LoopThroughDependencies(l_DependentOnItems,s_ItemType,vp,pu,pi,g);
				}
			}
			else
			{
				// Only Course and Resource have an action; any other type ends here without one.
				switch (s_ItemType)
				{
					case "Course":
						LaunchCourse(pu, vp);
						break;
					case "Resource":
						OpenResourceItem(pi,g);
						break;
				}
			} 
		}
		void LaunchCourse(ProductsUsed pu,ValidProduct vp)
		{ 
			// The HTML5 launch is tried first and needs the course to be enabled. SCORM is used
			// only when that fails and a launch URL is present, and the last argument tells
			// CheckConnectionBeforeLaunch which of the two it is.
			if (pu.HTML5Live == 1 && pu.Enabled == true)
			{
				CheckConnectionBeforeLaunch(vp.ProductId, pu.CustomCourseId, pu.Title, false);

			}
			else if (!string.IsNullOrWhiteSpace(pu.ScormLaunchUrl))
			{
				CheckConnectionBeforeLaunch(vp.ProductId, pu.CustomCourseId, pu.Title, true);

			}
			else
			{
				// A course with neither launch path is logged as an attempted launch before the
				// user is told.
				DataManager.RecordActivity((int)DataManager.ActivityTypes.ButtonNavigation, "Courses - Attempted Launch ProductId:" + pu.ProductId.ToString());

				_isNavigating = false;
				// A blank DisabledTitle or DisabledReason falls back to the default text.
				DisplayAlert(string.IsNullOrWhiteSpace(pu.DisabledTitle) ? "This course is not yet available on this platform." : pu.DisabledTitle, string.IsNullOrWhiteSpace(pu.DisabledReason) ? "You need to take this course on a Silverlight enabled computer." : pu.DisabledReason, "OK");
			}
		} 
	}
}
