/*
 * A page that lists the coming dates of one event course and shows them as pins on a map, with two
 * tabs to switch between list and map. The constructor builds the layout and starts a server call.
 * Its reply fills l_AllEventDates, and DrawDates then runs on the main thread: it filters the
 * dates into l_Filtered, builds the list rows with a booking-status icon taken from the parent
 * page's bookings, and calls GetPosition. GetPosition and PopulatePins geocode each date's
 * postcode and pass each located date to SetUpPins, which adds a pin whose tap offers directions
 * or an EventDetails page. These steps share l_Filtered, the map's pins and the
 * lbl_MapStatus.ClassId flag, and the tabs do nothing until the dates are drawn.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Plugin.Geolocator;
using Plugin.Geolocator.Abstractions;
using Xamarin.Forms;
using Xamarin.Forms.Maps;
using Position = Xamarin.Forms.Maps.Position;

namespace Bravatec.Xamarin.Shell
{
	/// <summary>
	/// The parent is an Events or a PathwayAction page, and that parent's booking lists are read
	/// when each row's status is worked out.
	/// </summary>
	public class EventDates : Bravatec.Xamarin.Forms.Menu.MenuContainerPage
	{
		#region Globals
		DataManager DataManager;

		/// <summary>
		/// Holds the dates from today onward, inside the configured day range, in date order.
		/// DrawDates writes it; PopulatePins and the pin tap handler read it, so list rows and pins
		/// come from the same set.
		/// </summary>
		List<Bravatec.Xamarin.Forms.Events_View> l_Filtered = new List<Bravatec.Xamarin.Forms.Events_View>();

		Bravatec.Xamarin.Forms.Events_View eventsview;
		Bravatec.Xamarin.Forms.EventCourseNames ecn;
		Bravatec.Xamarin.Forms.Events_View ev_local;

		//UI Items
		ActivityIndicator ai_Loading;
		ActivityIndicator MapIndicator;

		Grid g_EventMapView;
		Grid g_EventListView;
		Grid g_Map;
		Grid g_Body;

		Label lbl_Past;
		Label lbl_Future;
		Label lbl_EventName;
		Label lbl_List;
		Label lbl_Map;
		Label lbl_MapStatus;
		Label lbl_EventTime;

		ListView lv_Dates;

		Events p_parentpage;
		PathwayAction p_AlternativeParent;
		EventDetails p_evenntdetails;

		/// <summary>
		/// Every date the server returned for the course, past ones included. Each reply replaces
		/// it whole.
		/// </summary>
		internal List<Bravatec.Xamarin.Forms.Events_View> l_AllEventDates = new List<Bravatec.Xamarin.Forms.Events_View>();
		DateTime dt_past;
		DateTime dt_future;

		Frame f_NoDates;
		List<EventDateListItem> l_AllEventDatestoDraw;
		List<EventDateListItem> l_FutureEventDatestoDraw;

		MapTab t_CurrentTab = MapTab.List;
		enum MapTab
		{
			Map,
			List
		}

		Bravatec.Xamarin.Forms.Location l_location;
		Map m_Map;
		private static Plugin.Geolocator.Abstractions.Position UserPosition { get; set; }
		IGeolocator locator;
		DateTimeOffset timestamp;
		double l_UserLatitude;
		double l_UserLongitude;
		Color c_AlternatingRowColour;
		/// <summary>
		/// Set once the map has been centred, on the user or on the first geocoded venue, so later
		/// pins do not recentre it.
		/// </summary>
		bool b_MovedMap;

		/// <summary>
		/// The user's booking state for one date. In DrawDates only Attended, Attending, Awaiting,
		/// Declined and Cancelled give a row an icon.
		/// </summary>
		enum Event_Status
		{
			NoBooking,
			Awaiting,
			Attending,
			Declined,
			Cancelled,
			Attended,
			Passed,
			Failed
		}

		/// <summary>
		/// Switches between the two configured backgrounds on every read and returns the new value,
		/// so reading it once per row stripes the list. Starting from AlternatingRowBackground2,
		/// the rows get Background1, Background2, Background1 and so on.
		/// </summary>
		Color AlternatingRowColour
		{
			get
			{
				if (c_AlternatingRowColour == DataManager.Options.AlternatingRowBackground1)
				{
					c_AlternatingRowColour = DataManager.Options.AlternatingRowBackground2;
				}
				else
				{
					c_AlternatingRowColour = DataManager.Options.AlternatingRowBackground1;
				}
				return c_AlternatingRowColour;
			}
		}
		#endregion

		public EventDates(DataManager dataManager, object parentpage, Bravatec.Xamarin.Forms.EventCourseNames course, EventDetails eventdetails) : base(false)
		{
			DataManager = dataManager;

			// Seeds the toggle so the first read of AlternatingRowColour returns
			// AlternatingRowBackground1.
			c_AlternatingRowColour = DataManager.Options.AlternatingRowBackground2;

			ecn = course;
			p_evenntdetails = eventdetails;

			Title = DataManager.Options.EventLabelText + " Dates";

			if (DataManager.Options.BackgroundImage != null)
			{
				BackgroundColor = Color.White;
			}

			NavigationPage.SetHasBackButton(this, DataManager.Options.ShowNavbarButtons);
			NavigationPage.SetHasNavigationBar(this, DataManager.Options.ShowNavBarMenu);

			BackgroundColor = DataManager.Options.PageBackground;

			// parentpage must be an Events or a PathwayAction. Any other object makes the cast
			// below throw, and the status lookup relies on exactly one of the two fields being
			// set.
			if (parentpage is Events)
			{
				p_parentpage = (Events)parentpage;
			}
			else
			{
				p_AlternativeParent = (PathwayAction)parentpage;
			}


			#region Body

			g_Body = new Grid()
			{
				RowSpacing = 0,
				ColumnSpacing = 0
			};

			g_Body.RowDefinitions.Add(new RowDefinition { Height = new GridLength(50) });  //Nav Bar
			g_Body.RowDefinitions.Add(new RowDefinition { Height = new GridLength(1, GridUnitType.Auto) });  //lbl_EventName
			g_Body.RowDefinitions.Add(new RowDefinition { Height = new GridLength(1, GridUnitType.Star) });  //Body

			#region Toolbar

			Grid g_NavBarBody = new Grid() { ColumnSpacing = 0, RowSpacing = 0 };
			g_NavBarBody.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });  //List Button
			g_NavBarBody.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });  //Map Button

			#region Left Button - List View

			g_EventListView = new Grid() {BackgroundColor = DataManager.Options.SelectedTabBackground };

			lbl_List = new Label()
			{
				Text = "List View",
				TextColor = DataManager.Options.SelectedTabText,
				FontSize = 15,
				HorizontalOptions = LayoutOptions.Center,
				VerticalOptions = LayoutOptions.Center,
			};

			g_EventListView.Children.Add(lbl_List);
			// Taps are ignored while ai_Loading runs, which lasts until DrawDates has drawn the
			// dates, so neither tab can be chosen before l_Filtered is filled.
			g_EventListView.GestureRecognizers.Add(new TapGestureRecognizer { Command = new Command(() => { if (!ai_Loading.IsRunning) { SwitchMapTab(MapTab.List); } }) });
			g_NavBarBody.Children.Add(g_EventListView, 0, 0);

			#endregion

			#region Right Button - Map View

			g_EventMapView = new Grid() {BackgroundColor = DataManager.Options.TabBackground };

			lbl_Map = new Label()
			{
				Text = "Map View",
				TextColor = DataManager.Options.TabText,
				FontSize = 15,
				HorizontalOptions = LayoutOptions.Center,
				VerticalOptions = LayoutOptions.Center,
			};

			g_EventMapView.Children.Add(lbl_Map);
			g_EventMapView.GestureRecognizers.Add(new TapGestureRecognizer { Command = new Command(() => { if (!ai_Loading.IsRunning) { SwitchMapTab(MapTab.Map); } }) });
			g_NavBarBody.Children.Add(g_EventMapView, 1, 0);

			#endregion


			// Shown on the Map tab while the map is not marked unavailable. It shares body row 2
			// with the list and the status label, and later with the map.
			MapIndicator = new ActivityIndicator()
			{
				HorizontalOptions = LayoutOptions.Center,
				VerticalOptions = LayoutOptions.Center,
				IsVisible = false,
				WidthRequest = 30,
				HeightRequest = 30,
				IsRunning = true
			};

			// Its ClassId doubles as a flag. PopulatePins sets it to "unavailable" when every
			// geocode reply has come back and no pin exists, and SetUpPins clears it when a pin is
			// set up.
			lbl_MapStatus = new Label()
			{
				Text = "Map Unavailable",
				TextColor = Color.Black,
				HorizontalOptions = LayoutOptions.Center,
				VerticalOptions = LayoutOptions.Center,
				IsVisible = false
			};

			g_Body.Children.Add(MapIndicator, 0, 2);
			g_Body.Children.Add(lbl_MapStatus, 0, 2);

			g_Body.Children.Add(g_NavBarBody, 0, 0);

			#endregion

			#region Event Name

			StackLayout sl_EventName = new StackLayout() { Spacing = 0, Orientation = StackOrientation.Horizontal };

			lbl_EventName = new Label()
			{
				Margin = 20,
				HorizontalOptions = LayoutOptions.Center,
				VerticalOptions = LayoutOptions.Center,
				TextColor = DataManager.Options.DarkText
			};

			if (Device.OS == TargetPlatform.Windows)
			{
				lbl_EventName.FontSize = 15;
			}

			g_Body.Children.Add(lbl_EventName, 0, 1);
			#endregion

			#region Full List of Meeting and Course Dates
			lv_Dates = new ListView() { BackgroundColor = Color.FromHex("#FFF"), SeparatorVisibility = SeparatorVisibility.None, RowHeight = 50 };

			if (DataManager.Options.BackgroundImage != null)
			{
				lv_Dates.BackgroundColor = Color.White;
			}


			lv_Dates.ItemTemplate = new DataTemplate(typeof(Bravatec.Xamarin.Forms.ListViewDate));

			lv_Dates.ItemTapped += lv_Dates_ItemTapped;
			g_Body.Children.Add(lv_Dates, 0, 2);

			#endregion

			#region Event Status Indicator

			// Visible and spinning from the start, and added after the list so it is drawn over it
			// until DrawDates stops it.
			ai_Loading = new ActivityIndicator()
			{
				IsVisible = true,
				IsRunning = true,
				WidthRequest = 30,
				HeightRequest = 30,
				HorizontalOptions = LayoutOptions.Center,
				VerticalOptions = LayoutOptions.Center
			};

			g_Body.Children.Add(ai_Loading, 0, 2);

			#endregion

			#region Map

			// Not placed on the page here: SetUpPins adds g_Map to body row 2. Until then the Map
			// tab shows only the spinner or the status label.
			g_Map = new Grid();

			m_Map = new Map()
			{
				VerticalOptions = LayoutOptions.FillAndExpand,
				HorizontalOptions = LayoutOptions.FillAndExpand,
				MapType = MapType.Street,
				HasScrollEnabled = true,
				HasZoomEnabled = true
			};

			g_Map.Children.Add(m_Map, 0, 0);
			m_Map.IsShowingUser = true;
			g_Map.IsVisible = false;

			#endregion

			Content = g_Body;
			#endregion

			// DesiredAccuracy is in metres for this plugin. Only GetPosition uses the locator.
			locator = CrossGeolocator.Current;
			locator.DesiredAccuracy = 5;

			// The load starts from the constructor and is not awaited; the reply arrives through
			// GetEventByCourseNameIdCompleted.
			GetEventsByCourseNameId();
		}

		void GetEventsByCourseNameId()
		{
			// FutureOnly is passed as 0, so the reply may hold past dates; DrawDates itself drops
			// any date before today.
			DataManager.DataAccess.CallProcedure(DataManager.SessionId, "GetEventsByCourseNameId", new List<Forms.Param>()
			{
				new Forms.Param("MultiId", ((Forms.MultiUser)DataManager.MultiUser).MultiId),
				new Forms.Param("EventCourseNameId", ecn.EventCourseNamesId),
				new Forms.Param("FutureOnly", 0)
			}, new AsyncCallback(GetEventByCourseNameIdCompleted));
		}

		/// <summary>
		/// Completion callback of the procedure call. The list is read here, and the drawing is
		/// queued on the main thread because it touches views. If reading fails, the fault handler
		/// runs and DrawDates never does, so the loading spinner keeps running and the tabs stay
		/// locked.
		/// </summary>
		void GetEventByCourseNameIdCompleted(IAsyncResult result)
		{
			try
			{
				l_AllEventDates = DataManager.DataAccess.GetList<Bravatec.Xamarin.Forms.Events_View>(result, true);

				Device.BeginInvokeOnMainThread(() =>
				{
					DrawDates();
				});
			}
			catch (Exception ex)
			{
				DataManager.GenericFaultHandling(ex);
			}
		}

		void DrawDates()
		{
			ai_Loading.IsRunning = false;
			ai_Loading.IsVisible = false;

			// Reset before each draw so a redraw starts on the same stripe as the first draw.
			c_AlternatingRowColour = DataManager.Options.AlternatingRowBackground2;

			l_AllEventDatestoDraw = new List<EventDateListItem>();

			// EventDate is nullable, so a date with no value fails the lifted comparison and is
			// dropped. Comparing with today's midnight keeps dates from earlier today, which still
			// get no icon below because they are not later than now.
			l_Filtered = l_AllEventDates
			   .Where(w => w.EventDate >= (DateTime?)DateTime.Now.Date)
			   .OrderBy(o => o.EventDate)
			   .ToList();

			// Configuration key 852 holds a day count. When several levels define it, the last
			// matching entry wins.
			Bravatec.Xamarin.Forms.Generic_Configuration gc_Range = DataManager.MultiUser.GenericConfigMultiLevel.LastOrDefault(c => c.Generic_Configuration_Key_Id == 852);

			if (gc_Range != null)
			{
				// The upper bound is midnight of the last day. With a Value of 30, a date at 10:00
				// thirty days ahead is excluded, while one at 23:00 the day before is kept. A
				// Value that is not an integer makes Convert.ToInt32 throw here.
				l_Filtered = l_Filtered
					.Where(w => w.EventDate <= (DateTime?)DateTime.Now.Date.AddDays(Convert.ToInt32(gc_Range.Value)))
					.ToList();
			}

			foreach (Bravatec.Xamarin.Forms.Events_View ev in l_Filtered)
			{
				ImageSource src = null;
				Event_Status l_status = CalculateEventStatus(ev.EventCourseId);
				// Only dates still ahead of now get an icon. Passed, Failed and NoBooking leave
				// src null, so those rows show none.
				if (ev.EventDate > DateTime.Now)
				{
					if (l_status == Event_Status.Attended)
					{
						src = ImageSource.FromResource("Bravatec.Xamarin.Shell.Images.EventStatus_green.png");
					}

					if (l_status == Event_Status.Awaiting)
					{
						src = ImageSource.FromResource("Bravatec.Xamarin.Shell.Images.EventStatus_orange.png");
					}

					if (l_status == Event_Status.Attending)
					{
						src = ImageSource.FromResource("Bravatec.Xamarin.Shell.Images.EventStatus_green.png");
					}

					if (l_status == Event_Status.Declined || l_status == Event_Status.Cancelled)
					{
						src = ImageSource.FromResource("Bravatec.Xamarin.Shell.Images.EventStatus_red.png");
					}
				}
				// BackgroundColour reads the toggling property, so each new item takes the next
				// stripe colour.
				EventDateListItem item = new EventDateListItem
				{
					TextColour = DataManager.Options.DarkText,
					BackgroundColour = AlternatingRowColour,

					// Event Date Properties
					Address1 = ev.Address1,
					Address2 = ev.Address2,
					Address3 = ev.Address3,
					Agenda = ev.Agenda,
					Attendees = ev.Attendees,
					Cancelled = ev.Cancelled,
					County = ev.County,
					CourseName = ev.CourseName,
					CourseType = ev.CourseType,
					EventCost = ev.EventCost,
					EventCourseActive = ev.EventCourseActive,
					EventCourseId = ev.EventCourseId,
					EventCourseNamesId = ev.EventCourseNamesId,
					EventDate = ev.EventDate,
					EventEndDate = ev.EventEndDate,
					EventOrganiser = ev.EventOrganiser,
					EventTrainerId = ev.EventTrainerId,
					EventVenueId = ev.EventVenueId,
					ExternalReference = ev.ExternalReference,
					InviteOnly = ev.InviteOnly,
					MaxAttendees = ev.MaxAttendees,
					MinAttendees = ev.MinAttendees,
					MultiId = ev.MultiId,
					Organiser = ev.Organiser,
					Postcode = ev.Postcode,
					TotalBookings = ev.TotalBookings,
					Town = ev.Town,
					Trainer = ev.Trainer,
					VenueName = ev.VenueName,
					CurrentEventStatus = src
				};

				if (DataManager.Options.BrandingName == "Loungers")
				{
					item.DividerColour = DataManager.Options.DarkGrey;
				}

				l_AllEventDatestoDraw.Add(item);
			}

			lv_Dates.ItemsSource = l_AllEventDatestoDraw;

			// With nothing to show, the label says so and the page title changes from the dates
			// title to the course description.
			if (l_AllEventDatestoDraw.Count == 0)
			{
				lbl_EventName.Text = "No dates";

				Title = ecn.Description.ToString();
			}
			else
			{
				lbl_EventName.Text = ecn.Description;
			}

			// The map is filled from l_Filtered right after the list is built, whichever tab is
			// showing.
			GetPosition();
		}

		/// <summary>
		/// Checks run in order and the first match wins. A booking with BookingDate set and neither
		/// Attended nor AttendanceConfirmed is Awaiting even if it also has a NotAttendingReason.
		/// Passed or Failed is reached only when no earlier test matched, and a booking that
		/// matches no test is NoBooking.
		/// </summary>
		Event_Status CalculateEventStatus(int EventCourseId)
		{
			Bravatec.Xamarin.Forms.EventBooking currentEvent = p_parentpage != null ? p_parentpage.l_CurrentEventBooking.FirstOrDefault(f => f.EventCourseId == EventCourseId) : p_AlternativeParent.l_CurrentEventBooking.FirstOrDefault(f => f.EventCourseId == EventCourseId);
			// Pending bookings are read only with an Events parent. With a PathwayAction parent
			// the null-conditional gives null, so only confirmed bookings count. A confirmed
			// booking is always checked before a pending one.
			Bravatec.Xamarin.Forms.EventPendingBooking currentPendingEvent = p_parentpage?.l_CurrentPendingBookings.FirstOrDefault(f => f.EventCourseId == EventCourseId);

			if (currentEvent != null)
			{
				if (currentEvent.BookingDate.HasValue && !currentEvent.Attended.HasValue && !currentEvent.AttendanceConfirmed.HasValue)
				{
					return Event_Status.Awaiting;
				}
				else if (currentEvent.AttendanceConfirmed.HasValue && currentEvent.AttendanceConfirmed.Value == 1 && !currentEvent.Attended.HasValue)
				{
					return Event_Status.Attending;
				}
				else if (currentEvent.Attended.HasValue && currentEvent.Attended.Value == 1)
				{
					return Event_Status.Attended;
				}
				else if (!string.IsNullOrWhiteSpace(currentEvent.NotAttendingReason))
				{
					return Event_Status.Declined;
				}
				else if (currentEvent.Passed.HasValue && currentEvent.Passed == 1)
				{
					return Event_Status.Passed;
				}
				else if (currentEvent.Failed.HasValue && currentEvent.Failed == 1)
				{
					return Event_Status.Failed;
				}
				else if (currentEvent.AttendanceConfirmed.HasValue && currentEvent.CancelledDate.HasValue)
				{
					return Event_Status.Cancelled;
				}

				return Event_Status.NoBooking;
			}
			else if (currentPendingEvent != null)
			{
				// Both approvals give Attending and either rejection gives Declined. Anything
				// else, such as one approval alone, is still Awaiting.
				if (currentPendingEvent.ManagerApprovedDate.HasValue && currentPendingEvent.OrganiserApprovedDate.HasValue)
				{
					return Event_Status.Attending;
				}
				else if (currentPendingEvent.ManagerRejectedDate.HasValue || currentPendingEvent.OrganiserRejectedDate.HasValue)
				{
					return Event_Status.Declined;
				}
				else
				{
					return Event_Status.Awaiting;
				}
			}

			return Event_Status.NoBooking;
		}


		/// <summary>
		/// Acts only when the chosen tab is not already highlighted; the tab background records
		/// which tab is selected.
		/// </summary>
		void SwitchMapTab(MapTab MapTabToSwitchTo)
		{
			switch (MapTabToSwitchTo)
			{
				case MapTab.Map:
					if (g_EventMapView.BackgroundColor != DataManager.Options.SelectedTabBackground)
					{
						g_EventMapView.BackgroundColor = DataManager.Options.SelectedTabBackground;
						lbl_Map.TextColor = DataManager.Options.SelectedTabText;
						g_EventListView.BackgroundColor = DataManager.Options.TabBackground;
						lbl_List.TextColor = DataManager.Options.TabText;
						lv_Dates.IsVisible = false;
						// The status label and the spinner exclude each other: ClassId
						// "unavailable" shows the label, and any other value shows the spinner.
						lbl_MapStatus.IsVisible = lbl_MapStatus.ClassId == "unavailable";
						MapIndicator.IsVisible = lbl_MapStatus.ClassId != "unavailable";
						g_Map.IsVisible = true;
					}
					break;
				case MapTab.List:
					if (g_EventListView.BackgroundColor != DataManager.Options.SelectedTabBackground)
					{
						g_EventListView.BackgroundColor = DataManager.Options.SelectedTabBackground;
						lbl_List.TextColor = DataManager.Options.SelectedTabText;
						g_EventMapView.BackgroundColor = DataManager.Options.TabBackground;
						lbl_Map.TextColor = DataManager.Options.TabText;
						lv_Dates.IsVisible = true;
						g_Map.IsVisible = false;
						MapIndicator.IsVisible = false;
					}
					break;
			}
		}

		#region GetUserPosition
		/// <summary>
		/// UserPosition is static, so a fix from an earlier visit is reused. Pins are placed
		/// straight away from that cached value and the position is then refreshed for next time.
		/// Without a cached value the page waits up to 10 seconds for a fix before placing pins.
		/// A failure, including a timeout, is swallowed; without a position the pins are then
		/// placed without it.
		/// </summary>
		async void GetPosition()
		{
			try
			{
				// With geolocation off, the pins are placed at once. The map is then centred on
				// the first geocoded venue, unless a position from an earlier visit is cached.
				if (!locator.IsGeolocationEnabled)
				{
					//Not Locating
					PopulatePins();
					return;
				}
				else
				{
					bool cachedPosition = true;

					if (UserPosition == null)
					{
						// The argument is a timeout in milliseconds. This await holds back the
						// pins until a fix arrives or the call fails.
						UserPosition = await locator.GetPositionAsync(10000);
						cachedPosition = false;
					}

					PopulatePins();

					if (!cachedPosition)
					{
						return;
					}

					// This refresh only updates the cached value; the pins were already placed
					// using the older fix.
					UserPosition = await locator.GetPositionAsync(10000);
				}
			}
			catch (Exception ex)
			{
				ex.ToString();
				// A first position that times out or is refused leaves the pins to be placed
				// without it, as when geolocation is off.
				if (UserPosition == null)
					PopulatePins();
			}
		}
		#endregion

		/// <summary>
		/// Sends one geocode request per date in l_Filtered. Each reply is handled on its own, so
		/// pins appear in whatever order the replies arrive.
		/// </summary>
		void PopulatePins()
		{
			//Map is populated while GPS is determining... Move once GPS is found

			if (!b_MovedMap && UserPosition != null)
			{
				// The move onto the user waits 250 ms, and returning false makes the timer fire
				// only once.
				Device.StartTimer(TimeSpan.FromMilliseconds(250), () =>
					{
						m_Map.MoveToRegion(MapSpan.FromCenterAndRadius(new Position(UserPosition.Latitude, UserPosition.Longitude), Distance.FromMeters(1000)));
						b_MovedMap = true;
						return false;
					});
			}

			// Counts the replies still outstanding. Each callback decrements it first, even one
			// that then throws, so it reaches zero with the last reply. With an empty l_Filtered
			// no request is sent and the count is never decremented.
			int filterCount = l_Filtered.Count();

			foreach (var ev in l_Filtered)
			{
				ev_local = ev;
				DataManager.DataAccess.GetData("GeocodePostcode", new List<Forms.Param>()
				{
					new Forms.Param("Session", DataManager.SessionId),
					new Forms.Param("Postcode", ev.Postcode)
				},
				delegate (IAsyncResult result)
				{
					try
					{
						filterCount--;
						Bravatec.Xamarin.Forms.Location l_location = DataManager.DataAccess.GetObject<Bravatec.Xamarin.Forms.Location>(result);

						if (l_location != null)
						{
							// A location whose three coordinates are all zero counts as not found
							// and gives no pin.
							if (l_location.Latitude != 0 || l_location.Longitude != 0 || l_location.Altitude != 0)
							{
								Device.BeginInvokeOnMainThread(() =>
								{
									// The first venue found centres the map only when no user
									// position is known; otherwise the timer above does the
									// centring.
									if (!b_MovedMap && UserPosition == null)
									{
										m_Map.MoveToRegion(MapSpan.FromCenterAndRadius(new Position(l_location.Latitude, l_location.Longitude), Distance.FromMeters(1000)));
										b_MovedMap = true;
									}
									// The location is stored on the date itself so SetUpPins and
									// the Directions option can read its coordinates.
									ev.EventLocation = l_location;
									SetUpPins(ev);
								});
							}
						}

						// Pins are added later on the main thread, so the pins are counted there,
						// after those queued by the replies that arrived before this one.
						if(filterCount == 0)
						{
							Device.BeginInvokeOnMainThread(() =>
							{
								// If any pin exists the map is left as it is; otherwise the Map
								// tab switches from the spinner to the unavailable label.
								if (m_Map.Pins.Count > 0) return;
								lbl_MapStatus.IsVisible = true;
								lbl_MapStatus.ClassId = "unavailable";
								MapIndicator.IsVisible = false;
							});
						}

					}
					catch (Exception ex)
					{
						DataManager.GenericFaultHandling(ex);
					}
				});
			}
		}


		void SetUpPins(Bravatec.Xamarin.Forms.Events_View eventView)
		{
			// The label is the venue name, a blank line, then the date in the full date, short
			// time pattern.
			string pinLabel = eventView.VenueName + "\n\n" + eventView.EventDate.Value.ToString("f");

			Pin eventLocation = new Pin()
			{
				Position = new Position(eventView.EventLocation.Latitude, eventView.EventLocation.Longitude),
				Label = pinLabel
			};
			// eventView is captured and may be replaced by the date picked from the first action
			// sheet, so the later options act on the picked date.
			eventLocation.Clicked += async (sender, e) =>
			{
				if (Device.OS != TargetPlatform.iOS && Device.OS != TargetPlatform.Android)
				{
					await DisplayAlert("Notice", "Directions are currently not supported on your platform.", "Close");
				}
				else
				{
					// Dates at the same venue come from l_Filtered, so only dates in the shown
					// range are offered, earliest first.
					var refVenueDates = l_Filtered.Where(w => w.EventVenueId == eventView.EventVenueId).OrderBy(o => o.EventDate).ToList();

					if (refVenueDates.Count > 1)
					{
						Dictionary<string, Bravatec.Xamarin.Forms.Events_View> dActionSheet = new Dictionary<string, Bravatec.Xamarin.Forms.Events_View>();

						foreach (Bravatec.Xamarin.Forms.Events_View venue in refVenueDates)
						{
							string eventHeader = (venue.InviteOnly.HasValue && venue.InviteOnly == 1) ? "* " : "";
							// Each key is the long date, with "* " in front for invite-only dates.
							// The time is added only when two dates at this venue fall on the same
							// day: sessions at 09:00 and 14:00 get keys ending " - 09:00" and " -
							// 14:00", in the device culture's format.
							eventHeader += venue.EventDate.Value.ToString("D") + ((refVenueDates.Count(v => v.EventDate.Value.ToString("D") == venue.EventDate.Value.ToString("D")) > 1) ? (" - " + venue.EventDate.Value.ToString("t")) : "");
							// If a key is already present, for example two sessions at the same
							// time on one day, the earlier entry is kept and the later one is
							// dropped.
							if (!dActionSheet.ContainsKey(eventHeader))
							{
								//Add the Future Event Date to the Action Sheet
								dActionSheet.Add(eventHeader, venue);
							}
						}


						//Action Sheet Options
						string selectedOption = await DisplayActionSheet("Choose a date for the " + DataManager.Options.EventLabelText, "Cancel", null, dActionSheet.Keys.ToList().ToArray());

						// A dismissed sheet returns null and Cancel returns its own text. Either
						// one ends the tap with no further sheet.
						if (!string.IsNullOrWhiteSpace(selectedOption) && selectedOption != "Cancel")
						{
							eventView = dActionSheet[selectedOption];
							dActionSheet = null;
						}
						else
						{
							return;
						}
					}

					string actionSheetOption = await DisplayActionSheet(eventView.EventDate.Value.ToString("f") + " - " + eventView.VenueName, "Cancel", null, "Directions", "Request Place");

					if (!string.IsNullOrWhiteSpace(actionSheetOption))
					{
						// Matching is on the lower-cased button text, so these case labels must
						// match the buttons passed above.
						switch (actionSheetOption.ToLower())
						{
							case "directions":
								string navigationAppUrl = "";

								if (Device.OS == TargetPlatform.iOS)
								{
									navigationAppUrl = "https://maps.apple.com/?daddr=";
								}
								else if (Device.OS == TargetPlatform.Android)
								{
									navigationAppUrl = "https://maps.google.com/?daddr=";
								}

								if (!string.IsNullOrWhiteSpace(navigationAppUrl))
								{
									// The destination is sent as latitude,longitude from the
									// geocoded location, not as the address or postcode.
									Device.OpenUri(new Uri(navigationAppUrl + eventView.EventLocation.Latitude + "," + eventView.EventLocation.Longitude));
								}
								else
								{
									await DisplayAlert("Notice", "Directions are currently not supported on your platform.", "Close");
								}
								break;
							case "request place":

								// p_parentpage is null when this page was opened from a
								// PathwayAction, and that null is passed on.
								await Navigation.PushAsync(new EventDetails(DataManager, p_parentpage, ecn, eventView));
								break;
							default:
								break;
						}
					}
				}
			};
			if (!m_Map.Pins.Any(arg => arg.Position == eventLocation.Position && eventLocation.Label == pinLabel)) m_Map.Pins.Add(eventLocation);
			// Puts the map grid in body row 2, over the list and the indicators, so the Map tab
			// has a map to show once a pin exists.
			g_Body.Children.Add(g_Map, 0, 2);
			// Clearing the flag keeps the unavailable label off when the Map tab is next chosen.
			lbl_MapStatus.ClassId = "";
		}

		/// <summary>
		/// Clears the selection so the row does not stay highlighted, then opens EventDetails for
		/// the tapped row with the same course and parent.
		/// </summary>
		void lv_Dates_ItemTapped(object sender, ItemTappedEventArgs e)
		{
			((ListView)sender).SelectedItem = null;

			Bravatec.Xamarin.Forms.Events_View eventsview = e.Item as Bravatec.Xamarin.Forms.Events_View;
			base.Navigation.PushAsync(new EventDetails(DataManager, p_parentpage, ecn, eventsview));
		}
	}
}
