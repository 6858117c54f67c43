/*
 * Loads the signed-in user's event course names through a chain of asynchronous stored-procedure
 * calls, shows them as a searchable list, and lets a manager approve or decline pending bookings
 * in a second tab. Each completion handler stores its result in a field and issues the next
 * request. The chain runs from generic config to event details, event config, bookings and course
 * names, then to the events and pending bookings, then to course-name documents, and ends in
 * drawing the list. The drawing and tab methods share the lists these handlers fill. Submitting
 * approvals starts a second chain that handles one pending booking per round trip until its work
 * list is empty.
 */
using System;
using System.Collections.Generic;

using Xamarin.Forms;


using System.Linq;

using Bravatec.Xamarin.Forms;
using Xamarin.Forms.Maps;
using FFImageLoading.Forms;
using Plugin.Permissions;
using Plugin.Permissions.Abstractions;
using Bravatec.Xamarin.Forms.Menu;

namespace Bravatec.Xamarin.Shell
{
    /// <summary>
    /// Page holding the whole events screen. All server work goes through
    /// DataManager.DataAccess.CallProcedure, and UI changes made from completion callbacks are
    /// posted with Device.BeginInvokeOnMainThread.
    /// </summary>
    public class Events : MenuContainerPage
    {
        /// <summary>
        /// Shared session, user and options source for every call and colour on this page; set once
        /// in the constructor.
        /// </summary>
        DataManager DataManager;
        private Entry e_Search;
        private Frame f_SearchBorder;
        private ActivityIndicator ai_Loading;
        /// <summary>
        /// Of these labels, lbl_NoEvents is created in the constructor, lbl_MyEvents and
        /// lbl_PendingApproval only when the tabs are built, and lbl_Past and lbl_Future are not
        /// assigned here.
        /// </summary>
        private Label lbl_NoEvents, 
            lbl_Past, lbl_Future, 
            lbl_MyEvents, lbl_PendingApproval;

        private ListView lv_List;
        private StackLayout sl_EventList;

        private Grid g_PastBtn, g_EventsBtn, 
            g_PendingBtn, g_FutureBtn,
            g_Body;
        /// <summary>
        /// Sits in the same grid cell as the list, beneath it, so hiding lv_List reveals the
        /// pending-approval rows.
        /// </summary>
        private ScrollView sv_PendingApprovals = new ScrollView { Padding = 0, Margin = 0 };

        private StackLayout sl_PendingApprovals = new StackLayout { Padding = 5, Spacing = 0 };
        private BackgroundButton btn_Submit;


        /// <summary>
        /// Documents for the course names; this list only grows, because each Get_Documents result
        /// is appended.
        /// </summary>
        private List<Documents> l_EventCourseNamesDocs = new List<Documents>();

        internal List<EventConfig> l_CurrentEventConfig = new List<EventConfig>();
        internal List<EventCourseNames> l_CurrentEventNames = new List<EventCourseNames>();

        /// <summary>
        /// Event rows from Get_Event_Details; DrawPendingApprovals looks up course name and date
        /// here for each pending booking.
        /// </summary>
        private List<Events_View> l_EventDetails = new List<Events_View>();

        internal List<EventBooking> l_CurrentEventBooking = new List<EventBooking>();

        /// <summary>
        /// Rebuilt on every DrawEvents call and used as the ListView's ItemsSource.
        /// </summary>
        internal List<EventCourseNameListItem> l_ItemstoDraw;

        /// <summary>
        /// Both lists are split from the same GetEventBookingPending result: bookings where the
        /// user is the booker, and bookings where the user is the manager.
        /// </summary>
        internal List<EventPendingBooking> l_CurrentPendingBookings = new List<EventPendingBooking>(), l_ManagerPendingBookings = new List<EventPendingBooking>();
        internal bool b_PendingMulti;
        internal bool b_PendingMultiBookingForm;
        internal bool b_PendingMultiBookingFormBookStaff;

        /// <summary>
        /// Events gathered across all GetEvents pages, or from the single unpaged call; AddRange
        /// keeps adding to it rather than replacing it.
        /// </summary>
        internal List<Events_View> l_EventsMulti = new List<Events_View>();

        /// <summary>
        /// True when any multi-level config entry with key 681 has the value "1". It switches the
        /// load to the unpaged, date-ranged GetEvents path and the de-duplicated name list.
        /// </summary>
        private bool b_ShowEventsWithoutDate;

        /// <summary>
        /// Names chosen for display. CreateNewEventList fills it, and in the dateless mode
        /// DrawEvents copies it back over l_CurrentEventNames.
        /// </summary>
        public List<EventCourseNames> l_DrawCurrentEventNames = new List<EventCourseNames>();


        /// <summary>
        /// Both stay null unless the dateless mode finds config key 852; null start and end are
        /// passed to GetEvents as they are.
        /// </summary>
        DateTime? dt_Start;
        DateTime? dt_End;

        /// <summary>
        /// Last colour handed out by AlternatingRowColour; resetting it sets which colour the next
        /// row gets.
        /// </summary>
        private Color c_AlternatingRowColour;
        Color AlternatingRowColour
        {
            // Each read flips the stored colour and returns the new value. If the field holds
            // Background2, the next read gives Background1, then Background2, and so on. If both
            // option colours are equal, every read returns that one colour.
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

        /// <summary>
        /// GetEvents page size and the 1-based page to ask for next; a full page of 1000 triggers
        /// another request.
        /// </summary>
        int i_PageSize = 1000;
        int i_CurrentPage = 1;

        /// <summary>
        /// Builds the page layout and starts the data chain. For application id 1078 it shows only
        /// two resource images and starts no requests.
        /// </summary>
        public Events(DataManager dataManager) : base(false)
        {
            DataManager = dataManager;

            // Count(...) > 0 means any matching entry turns the flag on, whatever other entries
            // hold.
            b_ShowEventsWithoutDate = dataManager.MultiUser.GenericConfigMultiLevel.Count(w => w.Generic_Configuration_Key_Id == 681 && w.Value == "1") > 0;

            // A configured title under the key "Events" wins; otherwise the literal "Events" is
            // used.
            Title = DataManager.Options.PageTitles != null && DataManager.Options.PageTitles.Keys.Contains("Events") ? DataManager.Options.PageTitles["Events"] : "Events";


            // The background image is used only for one branding name; every other branding gets
            // the plain page colour, even when an image is set.
            if (DataManager.Options.BackgroundImage != null
                && DataManager.Options.BrandingName == "Loungers"
                )
            {
                BackgroundImage = DataManager.Options.BackgroundImage;
            }
            else
            {
                BackgroundColor = dataManager.Options.PageBackground;
            }

            // Back button and navigation bar visibility both come from options, so the page can
            // appear without a navigation bar.
            NavigationPage.SetHasBackButton(this, DataManager.Options.ShowNavbarButtons);
            NavigationPage.SetHasNavigationBar(this, DataManager.Options.ShowNavBarMenu);



            // Only this branch creates e_Search, lv_List, ai_Loading, lbl_NoEvents and g_Body.
            // Every later handler uses them, so the 1078 branch must not reach those handlers.
            if (dataManager.Options.ApplicationId != 1078)
            {
                g_Body = new Grid { Padding = 0, RowSpacing = 0 };
                g_Body.RowDefinitions.Add(new RowDefinition { Height = new GridLength(1, GridUnitType.Auto) });
                g_Body.RowDefinitions.Add(new RowDefinition { Height = new GridLength(1, GridUnitType.Star) });

                // The search box starts disabled; DrawEvents enables it once the first list has
                // been drawn.
                e_Search = new Entry
                {
                    BackgroundColor = DataManager.Options.SearchBar,
                    TextColor = DataManager.Options.DarkText,
                    PlaceholderColor = DataManager.Options.PlaceholderTextColour,
                    IsEnabled = false,
                    Placeholder = "Search",
                    VerticalOptions = LayoutOptions.Center,
                    Keyboard = Keyboard.Create(KeyboardFlags.None)
                };

                // Every keystroke logs a search activity with the full current text and redraws
                // the whole list from the already loaded names, with no new server call.
                e_Search.TextChanged += (object sender, TextChangedEventArgs e) =>
                {
                    DataManager.RecordActivity((int)DataManager.ActivityTypes.Search, "Events - Search Text Changed - " + e_Search.Text);
                    DrawEvents();
                };

                f_SearchBorder = new Frame { BackgroundColor = DataManager.Options.SearchBackground, Padding = 10, Content = e_Search, HasShadow = false };
                g_Body.Children.Add(f_SearchBorder, 0, 0);

                // Rows use the ListViewRow template at a fixed 46 height; taps go to
                // Lv_List_ItemTapped.
                lv_List = new ListView { BackgroundColor = Color.White, RowHeight = 46, SeparatorVisibility = SeparatorVisibility.None };
                lv_List.ItemTemplate = new DataTemplate(typeof(ListViewRow));
                lv_List.ItemTapped += Lv_List_ItemTapped;

                // The spinner starts running. The tab tap handlers check IsRunning and ignore taps
                // until DrawEvents stops it.
                ai_Loading = new ActivityIndicator() { IsVisible = true, IsRunning = true, WidthRequest = 30, HeightRequest = 30, HorizontalOptions = LayoutOptions.Center, VerticalOptions = LayoutOptions.Center };


                lbl_NoEvents = new Label() { Text = "No Events", IsVisible = false, FontSize = 16, TextColor = DataManager.Options.DarkText, HorizontalOptions = LayoutOptions.Center, VerticalOptions = LayoutOptions.Center };


                // List, spinner and empty label share row 1 and overlap, and only one is meant to
                // be visible at a time.
                g_Body.Children.Add(lv_List, 0, 1);
                g_Body.Children.Add(ai_Loading, 0, 1);
                g_Body.Children.Add(lbl_NoEvents, 0, 1);

                // First link of the load chain: reads config key 317 for the master site;
                // GetPendingEventsCompleted continues from here.
                DataManager.DataAccess.CallProcedure(DataManager.SessionId, "GetGenericConfig",
                        new List<Param>
                        {
                new Param("Parent_Id", DataManager.MultiUser.MultiId),
                new Param("Table_Id", 1), // Master Site
                                new Param("Key_Id",317) // Enable Pending Approvals
                        }, GetPendingEventsCompleted);


                Content = g_Body;
            }
            else
            {
                // Alternate layout for application 1078: a background image with a second image
                // over it, each swapped for a tablet-specific resource on tablets.
                Grid g_Background = new Grid { Margin = 0, Padding = 0 };

                Title = "Course Bookings";

                Image img_Background = new Image { Aspect = Aspect.AspectFill, Margin = 0, Source = ImageSource.FromResource("Bravatec.Xamarin.Shell.Images.background1.png") };
                if (Device.Idiom == TargetIdiom.Tablet)
                {
                    img_Background.Source = ImageSource.FromResource("Bravatec.Xamarin.Shell.Images.background2.png");
                }

                Grid g_ComingSoon = new Grid { Margin = 0, Padding = 0 };

                Image img_ComingSoon = new Image
                {
                    Aspect = Aspect.AspectFit, Margin = 0, VerticalOptions = LayoutOptions.CenterAndExpand, HorizontalOptions = LayoutOptions.CenterAndExpand,
                    Source = ImageSource.FromResource("Bravatec.Xamarin.Shell.Images.coming_soon1.png")
                };
                if (Device.Idiom == TargetIdiom.Tablet)
                {
                    img_ComingSoon.Source = ImageSource.FromResource("Bravatec.Xamarin.Shell.Images.coming_soon2.png");
                }

                g_Background.Children.Add(img_Background, 0, 0);
                g_Background.Children.Add(g_ComingSoon, 0, 0);
                g_ComingSoon.Children.Add(img_ComingSoon, 0, 0);

                Content = g_Background;
            }
        }

        private void AddMapPin(EventCourseNames ev_local)
        {
        }

        /// <summary>
        /// Takes the 317 config result, then requests event details. Inside that callback it issues
        /// GetEventConfig before setting the pending-mode flags from the config value.
        /// </summary>
        private void GetPendingEventsCompleted(IAsyncResult result)
        {
            List<Generic_Configuration> l_Config = DataManager.DataAccess.GetList<Generic_Configuration>(result);

            // The config list is captured by the lambda, so the flag logic below runs only after
            // Get_Event_Details returns.
            DataManager.DataAccess.CallProcedure(DataManager.SessionId, "Get_Event_Details",
                new List<Param>
                {
                    new Param("MultiId", DataManager.MultiUser.MultiId)
                }, (ar) =>
                  {
                      // Replaces the details list wholesale, unlike l_EventsMulti, which is
                      // appended to.
                      l_EventDetails = DataManager.DataAccess.GetList<Events_View>(ar);

                      // The rest of the chain starts here, so the flags set below are assigned
                      // after this request has been issued.
                      DataManager.DataAccess.CallProcedure(DataManager.SessionId, "GetEventConfig",
                          new List<Param>
                          {
                             new Param("MultiUserId", DataManager.MultiUser.MultiUserId)
                          }, GetEventConfigCompleted);


                      // Only the first entry with key 317 is read. Its value is compared
                      // case-insensitively against three fixed phrases, and any other value leaves
                      // all flags false.
                      if (l_Config.Count(c => c.Generic_Configuration_Key_Id == 317) > 0)
                      {
                          if (l_Config.FirstOrDefault(f => f.Generic_Configuration_Key_Id == 317).Value.ToLower() == "pending system only")
                          {
                              b_PendingMulti = true;
                          }
                          else if (l_Config.FirstOrDefault(f => f.Generic_Configuration_Key_Id == 317).Value.ToLower() == "pending system with booking form and book staff button")
                          {
                              // The phrase for the booking form with a staff button sets the
                              // staff-button flag only when the user has descendants; users
                              // without descendants get the plain booking-form flag.
                              if (DataManager.MultiUser.HasDescendants)
                              {
                                  b_PendingMultiBookingFormBookStaff = true;
                              }
                              else
                              {
                                  b_PendingMultiBookingForm = true;
                              }
                          }
                          else if (l_Config.FirstOrDefault(f => f.Generic_Configuration_Key_Id == 317).Value.ToLower() == "pending system with booking form")
                          {
                              b_PendingMultiBookingForm = true;
                          }
                      }
                  });

        }

        /// <summary>
        /// Stores the event config and requests the user's bookings. Any exception goes to
        /// GenericFaultHandling, and no further request is issued from this step.
        /// </summary>
        private void GetEventConfigCompleted(IAsyncResult result)
        {
            try
            {
                l_CurrentEventConfig = DataManager.DataAccess.GetList<EventConfig>(result);

                DataManager.DataAccess.CallProcedure(DataManager.SessionId, "GetEventBookings",
                    new List<Param>
                    {
                    new Param("MultiUserId", DataManager.MultiUser.MultiUserId)
                    }, GetEventBookingCompleted);
            }
            catch (Exception ex)
            {
                DataManager.GenericFaultHandling(ex);
            }
        }

        /// <summary>
        /// Stores the user's bookings and requests course names. It asks for future-only names (1)
        /// unless the dateless mode is on (0).
        /// </summary>
        private void GetEventBookingCompleted(IAsyncResult result)
        {
            try
            {
                l_CurrentEventBooking = DataManager.DataAccess.GetList<EventBooking>(result);

                DataManager.DataAccess.CallProcedure(DataManager.SessionId, "GetEventCourseNames",
                new List<Param>
                {
                new Param("MultiUserId", DataManager.MultiUser.MultiUserId),
                new Param("FutureOnly", b_ShowEventsWithoutDate ? 0 : 1)
                }, GetEventNamesCompleted);
            }
            catch (Exception ex)
            {
                DataManager.GenericFaultHandling(ex);
            }
        }

        /// <summary>
        /// Stores course names. In the dateless mode it also requests all events in one unpaged
        /// call, and in every case it requests pending bookings. These two requests are issued
        /// without waiting on each other.
        /// </summary>
        private void GetEventNamesCompleted(IAsyncResult result)
        {
            try
            {
                l_CurrentEventNames = DataManager.DataAccess.GetList<EventCourseNames>(result);


                if(b_ShowEventsWithoutDate)
                {

                    // The last config entry with key 852 wins when several are present.
                    Generic_Configuration gc_Config_YearsToLookAhead = DataManager.MultiUser.GenericConfigMultiLevel.LastOrDefault(l => l.Generic_Configuration_Key_Id == 852);

                    if (gc_Config_YearsToLookAhead != null) // default behaviour if nothing configured for Id:852
                    {
                        // Start date is today at midnight from the device clock.
                        dt_Start = DateTime.Now.Date;

                        int i_YearsAheadToLookFor = 0;
                        // A value that does not parse leaves the count at 0, and with 0 or less no
                        // end date is set, so the range is open-ended. For example, "30" gives an
                        // end date 30 days after today.
                        int.TryParse(gc_Config_YearsToLookAhead.Value, out i_YearsAheadToLookFor);

                        if (i_YearsAheadToLookFor > 0)
                        {
                            dt_End = ((DateTime)dt_Start).AddDays(i_YearsAheadToLookFor);
                        }
                    }

                    // This GetEvents call has no paging parameters, and GetUndatedEventsCompleted
                    // handles its single result.
                    DataManager.DataAccess.CallProcedure(DataManager.SessionId, "GetEvents",
                new List<Param>
                {
                    new Param("MultiUserId", DataManager.MultiUser.MultiUserId),
                     new Param("EventDate_Start","datetime", dt_Start),
                             new Param("EventDate_End","datetime", dt_End)
                }, GetUndatedEventsCompleted);

                }

                // Runs in both modes; its handler builds the tabs and, outside the dateless mode,
                // starts the paged event load.
                DataManager.DataAccess.CallProcedure(DataManager.SessionId, "GetEventBookingPending",
                                new List<Param>
                                {
                new Param("MultiUserId", DataManager.MultiUser.MultiUserId)
                                }, GetPendingEventBookingsCompleted);
            }
            catch (Exception ex)
            {
                DataManager.GenericFaultHandling(ex);
            }
        }

        /// <summary>
        /// Chooses which course names to draw. In the dateless mode it keeps the names of events
        /// that have no date and are known names, or that are dated after now, with one entry per
        /// description. Otherwise it copies all names. Both paths then fetch documents.
        /// </summary>
        private void CreateNewEventList()
        {
            if (b_ShowEventsWithoutDate)
            {

                // Ids of the fetched names, used to check that an undated event refers to a known
                // name before looking it up.
                List<int> l_idList = l_CurrentEventNames.Select(s => s.EventCourseNamesId).ToList();

                l_DrawCurrentEventNames.Clear();

                foreach (var ev in l_EventsMulti)
                {
                    if (!ev.EventDate.HasValue && l_idList.Contains(ev.EventCourseNamesId))
                    {
                        EventCourseNames ecn = l_CurrentEventNames.First(f => f.EventCourseNamesId == ev.EventCourseNamesId);

                        // De-duplication is by Description, not by id. Two names with different
                        // ids but the same description show as one entry, the first one met in
                        // l_EventsMulti order.
                        if (l_DrawCurrentEventNames.Count(c => c.Description == ecn.Description) == 0)
                        {
                            l_DrawCurrentEventNames.Add(ecn);
                        }
                    }
                    else if (ev.EventDate.HasValue && ev.EventDate > DateTime.Now)
                    {
                        EventCourseNames ecn = l_CurrentEventNames.First(f => f.EventCourseNamesId == ev.EventCourseNamesId);

                        if (l_DrawCurrentEventNames.Count(c => c.Description == ecn.Description) == 0)
                        {
                            l_DrawCurrentEventNames.Add(ecn);
                        }
                    }
                }
            }
            else
            {
                // ToList makes a new list, so later changes to l_DrawCurrentEventNames do not
                // touch l_CurrentEventNames.
                l_DrawCurrentEventNames= l_CurrentEventNames.ToList();
            }

            // The document request covers l_CurrentEventNames, not just the names chosen above.
            GetDocuments();
        }


        /// <summary>
        /// Splits pending bookings by role. On the main thread it adds the two-tab header when the
        /// user manages at least one pending booking, then starts the paged event load outside the
        /// dateless mode.
        /// </summary>
        private void GetPendingEventBookingsCompleted(IAsyncResult result)
        {
            try
            {
                List<EventPendingBooking> l_Pendings = DataManager.DataAccess.GetList<EventPendingBooking>(result);

                // A booking can land in both lists when the user is both booker and manager.
                l_CurrentPendingBookings = l_Pendings.Where(w => w.MultiUserId == DataManager.MultiUser.MultiUserId).ToList();
                l_ManagerPendingBookings = l_Pendings.Where(w => w.ManagerMultiUserId == DataManager.MultiUser.MultiUserId).ToList();

                Device.BeginInvokeOnMainThread(() =>
                {
                    // With no bookings to manage, the body keeps its two rows and no tab or submit
                    // controls exist; SwitchTab can then never run.
                    if (l_ManagerPendingBookings.Count > 0)
                    {
                        Grid g_Tabs = new Grid { RowSpacing = 0, ColumnSpacing = 0, BackgroundColor = DataManager.Options.PageBackground };

                        if (DataManager.Options.MenuBackgroundImage != null)
                        {
                            // The menu image spans columns 0-1 and rows 0-4 of the tab grid,
                            // behind both tab buttons.
                            g_Tabs.Children.Add(new Image { Source = DataManager.Options.MenuBackgroundImage, Aspect = Aspect.AspectFill }, 0, 2, 0, 5);
                        }

                        g_Tabs.RowDefinitions.Add(new RowDefinition { Height = new GridLength(50, GridUnitType.Absolute) });
                        g_Tabs.RowDefinitions.Add(new RowDefinition { Height = new GridLength(1, GridUnitType.Auto) });
                        g_Tabs.RowDefinitions.Add(new RowDefinition { Height = new GridLength(1, GridUnitType.Auto) });
                        g_Tabs.RowDefinitions.Add(new RowDefinition { Height = new GridLength(1, GridUnitType.Star) });
                        g_Tabs.RowDefinitions.Add(new RowDefinition { Height = new GridLength(1, GridUnitType.Star) });




                        // "My Events" starts selected, so SwitchTab's MyEvents branch does nothing
                        // until the pending tab has been chosen once.
                        g_EventsBtn = new Grid { BackgroundColor = DataManager.Options.SelectedTabBackground };

                        lbl_MyEvents = new Label { Text = "My Events", TextColor = DataManager.Options.SelectedTabText, FontSize = 15, HorizontalOptions = LayoutOptions.Center, VerticalOptions = LayoutOptions.Center };

                        g_EventsBtn.Children.Add(lbl_MyEvents);

                        g_EventsBtn.GestureRecognizers.Add(new TapGestureRecognizer
                        {
                            Command = new Command(() =>
                            {
                                // Taps are ignored while the spinner runs, so tabs cannot switch
                                // before the list has been drawn.
                                if (!ai_Loading.IsRunning)
                                {
                                    SwitchTab(Tab.MyEvents);
                                }
                            })
                        });

                        g_Tabs.Children.Add(g_EventsBtn, 0, 0);


                        g_PendingBtn = new Grid { BackgroundColor = DataManager.Options.TabBackground };

                        lbl_PendingApproval = new Label { Text = "Pending Approval", TextColor = DataManager.Options.TabText, FontSize = 15, HorizontalOptions = LayoutOptions.Center, VerticalOptions = LayoutOptions.Center };

                        g_PendingBtn.Children.Add(lbl_PendingApproval);

                        g_PendingBtn.GestureRecognizers.Add(new TapGestureRecognizer
                        {
                            Command = new Command(() =>
                            {
                                if (!ai_Loading.IsRunning)
                                {
                                    SwitchTab(Tab.PendingApproval);
                                }
                            })
                        });

                        g_Tabs.Children.Add(g_PendingBtn, 1, 0);


                        // Inserting a row before the list row moves the list's row index from 1 to
                        // 2 in the definitions, but children keep their old Grid.Row value, so
                        // they are removed and re-added below.
                        g_Body.RowDefinitions.Insert(1, new RowDefinition { Height = new GridLength(50, GridUnitType.Absolute) });

                        g_Body.Children.Add(g_Tabs, 0, 1);



                        // Without the remove-and-re-add, the list, spinner and label would stay in
                        // row 1 and overlap the new tab bar.
                        g_Body.Children.Remove(lv_List);
                        g_Body.Children.Remove(ai_Loading);
                        g_Body.Children.Remove(lbl_NoEvents);

                        // The scroll view is added before lv_List in the same cell, so the list is
                        // drawn over it until SwitchTab hides the list.
                        sv_PendingApprovals.Content = sl_PendingApprovals;
                        g_Body.Children.Add(sv_PendingApprovals, 0, 2);

                        g_Body.Children.Add(lv_List, 0, 2);
                        g_Body.Children.Add(ai_Loading, 0, 2);
                        g_Body.Children.Add(lbl_NoEvents, 0, 2);
                    }

                    // Paging restarts at page 1 for the load triggered here.
                    i_CurrentPage = 1;

                    // In the dateless mode the unpaged GetEvents from GetEventNamesCompleted
                    // already loads the events, so no paged request starts here.
                    if (!b_ShowEventsWithoutDate)
                    {
                        LoopThroughGetEventsPaged();
                    }
                });
            }
            catch (Exception ex)
            {
                DataManager.GenericFaultHandling(ex);
            }
        }

        /// <summary>
        /// Collects one page of events. A page of exactly i_PageSize requests the next page. For
        /// example, 2500 events arrive as pages of 1000, 1000 and 500, and the short page ends the
        /// loop. The unpaged call in the undated path has its own handler.
        /// </summary>
        private void GetAllMultiEventsCompleted(IAsyncResult result)
        {
            var l_result = DataManager.DataAccess.GetList<Events_View>(result);

            l_EventsMulti.AddRange(l_result);

            // The page counter moves forward before any next request, so LoopThroughGetEventsPaged
            // always asks for the following page.
            i_CurrentPage++;
            if (l_result.Count == i_PageSize)
            {
                LoopThroughGetEventsPaged();
            }
            else
            {
                // A short or empty page ends the loop. The dateless mode still needs the name
                // selection before documents are fetched, and the other mode goes straight to
                // documents.
                if (b_ShowEventsWithoutDate)
                {
                    CreateNewEventList();
                }
                else
                {
                    GetDocuments();
                }
            }
        }

        /// <summary>
        /// Handles the one unpaged GetEvents call of the dateless mode: appends all returned events
        /// and builds the name list from them.
        /// </summary>
        private void GetUndatedEventsCompleted(IAsyncResult result)
        {
            l_EventsMulti.AddRange(DataManager.DataAccess.GetList<Events_View>(result));

            CreateNewEventList();
        }

        /// <summary>
        /// Requests page i_CurrentPage of size i_PageSize with the current date range;
        /// GetAllMultiEventsCompleted decides whether to call this again.
        /// </summary>
        private void LoopThroughGetEventsPaged()
        {
            DataManager.DataAccess.CallProcedure(DataManager.SessionId, "GetEvents",
                new List<Param>
                {
                    new Param("MultiUserId", DataManager.MultiUser.MultiUserId),
                     new Param("CurrentPage", i_CurrentPage),
                     new Param("PageSize", i_PageSize),
                     new Param("EventDate_Start","datetime", dt_Start),
                             new Param("EventDate_End","datetime", dt_End)
                }, GetAllMultiEventsCompleted);}

            /// <summary>
            /// Fetches the documents attached to the course names, or, when there are no names,
            /// stops the spinner and shows "No Events" without drawing the list.
            /// </summary>
            private void GetDocuments()
        {
            if (l_CurrentEventNames.Count > 0)
            {
                DataManager.DataAccess.CallProcedure(DataManager.SessionId, "Get_Documents",
                new List<Param>
                {
            new Param("MultiUserId", -1),
            new Param("DocumentType", "EventCourseName"),
            new Param("IdList", "idlist", l_CurrentEventNames.Select(s => (object)s.EventCourseNamesId).ToArray())
        }, GetEventCourseNameDocuments);
            }
            else
            {
                // In this branch the search box stays disabled and no list is drawn, because
                // DrawEvents is never reached.
                Device.BeginInvokeOnMainThread(() =>
                {
                    ai_Loading.IsRunning = false;
                    ai_Loading.IsVisible = false;
                    lbl_NoEvents.IsVisible = true;
                });
            }
        }

        /// <summary>
        /// Documents add to any fetched before. The list is drawn whether or not any came back.
        /// Errors here are reported and the list is drawn without new documents.
        /// </summary>
        private void GetEventCourseNameDocuments(IAsyncResult result)
        {
            try
            {
                List<Documents> l_Dox = DataManager.DataAccess.GetList<Documents>(result);

                if (l_Dox != null && l_Dox.Count > 0)
                {
                    l_EventCourseNamesDocs.AddRange(l_Dox);
                }
                Device.BeginInvokeOnMainThread(() =>
                {
                    DrawEvents();
                });
            }
            catch (Exception ex)
            {
                DataManager.GenericFaultHandling(ex);
                Device.BeginInvokeOnMainThread(() =>
                {
                    DrawEvents();
                });
            }
        }

        /// <summary>
        /// Rebuilds the whole list from the loaded names, filtered by the search text and ordered.
        /// Rows with documents get a document icon whose tap opens the document, or asks which one
        /// when there are several. Callers run it on the main thread, from the documents callback
        /// or from search text changes.
        /// </summary>
        private void DrawEvents()
        {
            ai_Loading.IsRunning = false;
            ai_Loading.IsVisible = false;

            // Enabling the search box here means its TextChanged handler, which calls this method
            // again, only fires after the first draw.
            e_Search.IsEnabled = true;
            lbl_NoEvents.IsVisible = false;


            string s_Search = "";
            if (e_Search.Text != null) s_Search = e_Search.Text;

            if (b_ShowEventsWithoutDate)
            {
                // In the dateless mode the displayed set is always what CreateNewEventList chose,
                // taken again on each redraw.
                l_CurrentEventNames = l_DrawCurrentEventNames.ToList(); // reset
            }

            // Starting at Background2 makes the first row read Background1, so row colours start
            // the same on every redraw.
            c_AlternatingRowColour = DataManager.Options.AlternatingRowBackground2;

            l_ItemstoDraw = new List<EventCourseNameListItem>();

            foreach(var s in l_CurrentEventNames)
            {
                // Names without a display order get 999, so they sort after names with a lower
                // order and then alphabetically among themselves. This sets the value on the
                // shared objects, so it stays set after this call.
                if(!s.DisplayOrder.HasValue)
                {
                    s.DisplayOrder = 999;
                }
            }

            // Case-insensitive substring match on Description; an empty search text matches every
            // name. Rows are ordered by DisplayOrder, then by Description.
            foreach (var ecn in l_CurrentEventNames.Where(w => w.Description.ToLower().Contains(s_Search.ToLower())).OrderBy(o=>o.DisplayOrder).ThenBy(t=>t.Description))
            {
                EventCourseNameListItem itemToAdd = new EventCourseNameListItem() {
                    TextColour = DataManager.Options.DarkText,
                    BackgroundColour = AlternatingRowColour,
                    CourseType = StringExtentions.ConvertUnicode(ecn.CourseType),
                    Description = StringExtentions.ConvertUnicode(ecn.Description),
                    EventCourseNamesId = ecn.EventCourseNamesId,
                    ExternalReference = ecn.ExternalReference,
                    MultiId = ecn.MultiId,                    
                    What_To_Expect = StringExtentions.ConvertUnicode(ecn.What_To_Expect)
            };


                // One branding name adds a dark-grey divider to each row; others leave
                // DividerColour unset.
                if(DataManager.Options.BrandingName =="Loungers")
                {
                    itemToAdd.DividerColour = DataManager.Options.DarkGrey;
                }

                l_ItemstoDraw.Add(itemToAdd);

                // A recognizer is made for every row, but it is attached only to the icon's
                // BoxView, so rows without documents have nothing to tap.
                TapGestureRecognizer tgr_Item = new TapGestureRecognizer();

                // The icon appears only when at least one loaded document has ItemId equal to this
                // name's id.
                if (l_EventCourseNamesDocs != null
                    && l_EventCourseNamesDocs.Count(c => c.ItemId == ecn.EventCourseNamesId) > 0)
                {
                    Grid g_Image = new Grid
                    {
                        Margin = new Thickness(0, 0, 5, 0),
                        RowDefinitions = { new RowDefinition { Height = new GridLength(38) } },
                        ColumnDefinitions = { new ColumnDefinition { Width = new GridLength(38) } },
                        VerticalOptions = LayoutOptions.Center,
                        Children = {
                                new CachedImageExtended { Source = ImageSource.FromResource("Bravatec.Xamarin.Shell.Images.menu_trainingrecord_grey.png"), HorizontalOptions = LayoutOptions.Center, VerticalOptions = LayoutOptions.Center, DownsampleToViewSize = true, HeightRequest = 30 }
                            }
                    };

                    // The transparent BoxView covers the icon and carries the name id in ClassId,
                    // which the tap handler reads back to find the documents.
                    BoxView bv_Link = new BoxView { ClassId = ecn.EventCourseNamesId.ToString(), BackgroundColor= Color.Transparent, HorizontalOptions = LayoutOptions.CenterAndExpand, VerticalOptions = LayoutOptions.CenterAndExpand };
                    g_Image.Children.Add(bv_Link);
                    bv_Link.GestureRecognizers.Add(tgr_Item);

                    itemToAdd.RightIcon = g_Image;
                }

                // The handler finds documents by comparing each ItemId as a string with the
                // sender's ClassId. With more than one document it shows an action sheet;
                // otherwise it opens the first document directly.
                tgr_Item.Tapped += async (object sender, EventArgs e) =>
                {
                    BoxView bv_Sender = (BoxView)sender;

                    List<Documents> l_Docs = l_EventCourseNamesDocs.Where(w => w.ItemId.ToString() == bv_Sender.ClassId).ToList();

                    if (l_Docs != null
                    && l_Docs.Count > 1)
                    {
                        Dictionary<int, Documents> dict_Docs = new Dictionary<int, Documents>();

                        List<string> l_buttons = new List<string>();

                        int j = 0;
                        foreach (var l in l_Docs)
                        {
                            // Everything after the first dot is treated as the extension,
                            // lower-cased: "notes.pdf" gives "pdf", while "a.b.pdf" gives "b.pdf"
                            // and falls to the default label.
                            string extension = l.FileName.ToLower();

                            if (extension.Contains("."))
                            {
                                extension = extension.Substring(extension.IndexOf(".") + 1);
                            }

                            // Numbering starts at 1 and follows the documents' order, so the
                            // labels read "1). ...", "2). ..." and the dictionary keys match those
                            // numbers.
                            j++;
                            switch (extension)
                            {
                                case "doc":
                                case "docx":
                                    l_buttons.Add(j + "). Word Document");
                                    dict_Docs.Add(j, l);

                                    break;
                                case "bmp":
                                case "image":
                                case "jpg":
                                case "jpeg":
                                case "png":
                                case "gif":
                                    l_buttons.Add(j + "). Image");
                                    dict_Docs.Add(j, l);

                                    break;
                                case "pdf":
                                    l_buttons.Add(j + "). PDF Document");
                                    dict_Docs.Add(j, l);

                                    break;
                                case "ppt":
                                case "pptx":
                                    l_buttons.Add(j + "). Powerpoint Document");
                                    dict_Docs.Add(j, l);

                                    break;
                                case "rtf":
                                case "txt":
                                    l_buttons.Add(j + "). Text File");
                                    dict_Docs.Add(j, l);

                                    break;
                                case "wmv":
                                case "mp4":
                                    l_buttons.Add(j + "). Video");
                                    dict_Docs.Add(j, l);

                                    break;
                                case "xls":
                                case "xlsx":
                                    l_buttons.Add(j + "). Excel Document");
                                    dict_Docs.Add(j, l);

                                    break;
                                case "audio":
                                case "wma":
                                case "mp3":
                                case "wav":
                                    l_buttons.Add(j + "). Audio");
                                    dict_Docs.Add(j, l);

                                    break;
                                default:
                                    l_buttons.Add(j + "). Document");
                                    dict_Docs.Add(j, l);

                                    break;
                            }
                        }

                        string[] s_Array = l_buttons.ToArray();

                        var action = await DisplayActionSheet("Choose", "Cancel", null, s_Array);

                        switch (action)
                        {
                            // Cancel, or dismissing the sheet (null), opens nothing.
                            case "Cancel":
                            case null:
                                break;
                            default:
                                // The selected document is found by the number the chosen
                                // label starts with, matched against the dictionary keys.
                                var s_Number = action.Substring(0, action.IndexOf(")."));

                                // FirstOrDefault on a dictionary returns a default pair with a
                                // null Value when no key matches, so the null check skips opening.
                                var dict_Open = dict_Docs.FirstOrDefault(f => f.Key.ToString() == s_Number);
                                if (dict_Open.Value != null)
                                {
                                    Documents doc = dict_Open.Value;

                                    await Navigation.PushModalAsync(new ViewDocument(this.DataManager, doc));
                                }
                                break;
                        }
                    }
                    else
                    {
                        // Reached with exactly one document; the icon only exists when at least
                        // one document matched.
                        await Navigation.PushModalAsync(new ViewDocument(this.DataManager, l_Docs[0]));
                    }
                };
            }

            // Assigning a new list replaces all rows at once; the list is not updated item by
            // item.
            lv_List.ItemsSource = l_ItemstoDraw;

            if (l_ItemstoDraw.Count == 0)
            {
                lbl_NoEvents.IsVisible = true;
            }
        }

        /// <summary>
        /// Fills the pending tab with one row per managed booking whose event is dated today or
        /// later, each with Approve and Decline toggles. It then adds a hidden Submit button in
        /// body row 3, which SwitchTab has just created.
        /// </summary>
        private void DrawPendingApprovals()
        {
            foreach (var epb in l_ManagerPendingBookings)
            {
                // "Later than yesterday" on whole dates means today or later. For today 10 March,
                // an event on 10 March is kept and one on 9 March is skipped. Bookings with no
                // matching dated event get no row.
                Events_View ev = l_EventDetails.FirstOrDefault(f => f.EventCourseId == epb.EventCourseId && f.EventDate.HasValue && f.EventDate.Value.Date > DateTime.Now.Date.AddDays(-1));

                if (ev != null)
                {
                    // Clearing both dates each time the tab is drawn means choices made on an
                    // earlier visit are dropped, and Submit starts hidden.
                    epb.ManagerApprovedDate = null;
                    epb.ManagerRejectedDate = null;

                    // Each row takes the next alternating colour from the shared getter, which
                    // carries on from wherever the last draw left it.
                    var g = new Grid { Padding = 5, BackgroundColor = AlternatingRowColour };

                    g.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
                    g.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(80, GridUnitType.Absolute) });
                    g.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(80, GridUnitType.Absolute) });


                    g.Children.Add(new Label
                    {
                        Text = epb.EmployeeFirstname + " " + epb.EmployeeSurname + " - " + ev.CourseName + " (" + ev.EventDate.Value.ToString("dd/MM/yy") + ")",
                        TextColor = DataManager.Options.DarkText,
                        FontSize = 15,
                        HorizontalOptions = LayoutOptions.Start,
                        VerticalOptions = LayoutOptions.Center,
                        HorizontalTextAlignment = TextAlignment.Start
                    },
                    0, 0);

                    // Both buttons store "MultiUserId-Id" in ClassId; the click handlers split it
                    // at the first hyphen to find the booking again.
                    BackgroundButton btn_Approve = new BackgroundButton
                    {
                        ClassId = epb.MultiUserId + "-" + epb.Id,
                        FontSize = 9,
                        Text = "Approve",
                        BackgroundColor = DataManager.Options.LightGrey,
                        TextColor = DataManager.Options.MainButtonText,
                        BorderRadius = DataManager.Options.MainButtonBorders,
                        Margin = 5
                    };
                    g.Children.Add(btn_Approve, 1, 0);

                    BackgroundButton btn_Decline = new BackgroundButton
                    {
                        ClassId = epb.MultiUserId + "-" + epb.Id,
                        FontSize = 9,
                        Text = "Decline",
                        BackgroundColor = DataManager.Options.LightGrey,
                        TextColor = DataManager.Options.MainButtonText,
                        BorderRadius = DataManager.Options.MainButtonBorders,
                        Margin = 5
                    };

                    // Approve toggles: a grey Approve is marked, Decline is reset to grey, and the
                    // approved date is set with the rejected date cleared. A marked Approve is
                    // unmarked and its date cleared. Button colour is the only record of the on
                    // state.
                    btn_Approve.Clicked += (sender, e) =>
                    {
                        Button btn_Sender = (Button)sender;

                        // For ClassId "42-7", s_muid is "42" and s_CourseId is "7", which is
                        // compared with the booking's Id.
                        string s_muid = btn_Sender.ClassId.Substring(0, btn_Sender.ClassId.IndexOf("-"));
                        string s_CourseId = btn_Sender.ClassId.Substring(btn_Sender.ClassId.IndexOf("-") + 1);

                        EventPendingBooking epb_ToChange = l_ManagerPendingBookings.FirstOrDefault(f => f.Id.ToString() == s_CourseId && f.MultiUserId.ToString() == s_muid);

                        if (btn_Approve.BackgroundColor == DataManager.Options.LightGrey)
                        {
                            btn_Approve.BackgroundColor = Color.FromHex("a0d369");
                            btn_Decline.BackgroundColor = DataManager.Options.LightGrey;

                            epb_ToChange.ManagerApprovedDate = DateTime.Now;
                            epb_ToChange.ManagerRejectedDate = null;
                        }
                        else
                        {
                            btn_Approve.BackgroundColor = DataManager.Options.LightGrey;

                            epb_ToChange.ManagerApprovedDate = null;
                        }

                        // Submit is visible only while at least one managed booking has an
                        // approval or rejection date.
                        btn_Submit.IsVisible = l_ManagerPendingBookings.Where(w => w.ManagerApprovedDate != null || w.ManagerRejectedDate != null).Any();
                    };

                    // Decline mirrors Approve: marking it clears the approval and sets the
                    // rejected date, and unmarking it clears only the rejected date.
                    btn_Decline.Clicked += (sender, e) =>
                    {
                        Button btn_Sender = (Button)sender;

                        string s_muid = btn_Sender.ClassId.Substring(0, btn_Sender.ClassId.IndexOf("-"));
                        string s_CourseId = btn_Sender.ClassId.Substring(btn_Sender.ClassId.IndexOf("-") + 1);

                        EventPendingBooking epb_ToChange = l_ManagerPendingBookings.FirstOrDefault(f => f.Id.ToString() == s_CourseId && f.MultiUserId.ToString() == s_muid);

                        if (btn_Decline.BackgroundColor == DataManager.Options.LightGrey)
                        {
                            btn_Approve.BackgroundColor = DataManager.Options.LightGrey;
                            btn_Decline.BackgroundColor = Color.FromHex("ec5463");

                            epb_ToChange.ManagerRejectedDate = DateTime.Now;
                            epb_ToChange.ManagerApprovedDate = null;
                        }
                        else
                        {
                            btn_Decline.BackgroundColor = DataManager.Options.LightGrey;

                            epb_ToChange.ManagerRejectedDate = null;
                        }

                        btn_Submit.IsVisible = l_ManagerPendingBookings.Where(w => w.ManagerApprovedDate!=null || w.ManagerRejectedDate!=null).Any();
                    };

                    g.Children.Add(btn_Decline, 2, 0);

                    sl_PendingApprovals.Children.Add(g);
                }
            }

            // When no booking qualified, a single message label fills the tab instead of rows.
            if (sl_PendingApprovals.Children.Count == 0)
            {
                sl_PendingApprovals.Children.Add(new Label { Text = "No Events to be Approved", TextColor = DataManager.Options.DarkText, FontSize = 15, HorizontalOptions = LayoutOptions.Center, VerticalOptions = LayoutOptions.Center, Margin = new Thickness(5, 15, 5, 0) });
            }

            // A new Submit button is built on every draw. SwitchTab removes the old one from the
            // body when returning to My Events.
            btn_Submit = new BackgroundButton
            {
                FontFamily = DataManager.Options.TextFamily,
                FontSize = DataManager.Options.LargeTextSize,
                FontAttributes = FontAttributes.Bold,
                Text = "Submit",
                IsVisible = false,
                BackgroundColor = DataManager.Options.MainButtonBackground,
                TextColor = DataManager.Options.MainButtonText,
                BorderRadius = DataManager.Options.MainButtonBorders,
                HeightRequest = 50,
                Margin = 5
            };
            // Row 3 is the 60-high row SwitchTab adds just before calling this method.
            g_Body.Children.Add(btn_Submit, 0, 3);

            btn_Submit.Clicked += Btn_Submit_Clicked;
        }

        /// <summary>
        /// Disables Submit, shows the spinner, and starts saving every managed booking that has a
        /// decision. The list built here is the work queue that the save chain consumes from the
        /// front.
        /// </summary>
        private void Btn_Submit_Clicked(object sender, EventArgs e)
        {
            btn_Submit.IsEnabled = false;

            // Bookings with neither date set are left out, so toggles switched back off are not
            // sent.
            l_PendingsToSave = l_ManagerPendingBookings.Where(w => w.ManagerApprovedDate != null || w.ManagerRejectedDate != null).ToList();

            ai_Loading.IsVisible = true;
            ai_Loading.IsRunning = true;

            if (l_PendingsToSave.Count > 0)
            {
                SavePendingEvents(l_PendingsToSave);
            }
            else
            {
                DisplayAlert("Warning", "No " + DataManager.Options.EventLabelText + " to be actioned at present", "OK");
            }
        }

        /// <summary>
        /// Work queue for the save chain: element 0 is always the booking being processed, and each
        /// round removes it before the next SavePendingEvents call.
        /// </summary>
        private List<EventPendingBooking> l_PendingsToSave = new List<EventPendingBooking>();

        /// <summary>
        /// Saves the first queued booking's decision with InsertUpdateEventBookingPending, and
        /// SubmitPendingEventCompleted continues from there. An empty queue ends the chain with a
        /// success alert and pops this page.
        /// </summary>
        private void SavePendingEvents(List<EventPendingBooking> l_ToSave)
        {
            if (l_ToSave.Count > 0)
            {
                DateTime? dt_Approved = null;
                DateTime? dt_Declined = null;

                // Only the decision actually made is sent; the other date goes as null. The toggle
                // handlers never leave both set.
                if (l_ToSave[0].ManagerApprovedDate != null)
                {
                    dt_Approved = l_ToSave[0].ManagerApprovedDate;
                }

                if (l_ToSave[0].ManagerRejectedDate != null)
                {
                    dt_Declined = l_ToSave[0].ManagerRejectedDate;
                }

                // The current user is recorded as the deciding manager.
                DataManager.DataAccess.CallProcedure(DataManager.SessionId, "InsertUpdateEventBookingPending",
                   new List<Param>
                   {
                           new Param("Id", l_ToSave[0].Id),
                           new Param("MultiUserId", l_ToSave[0].MultiUserId),
                           new Param("EventCourseId", l_ToSave[0].EventCourseId),
                           new Param("ManagerMultiUserId", DataManager.MultiUser.MultiUserId),
                           new Param("ManagerApprovedDate", "datetime", dt_Approved),
                           new Param("ManagerRejectedDate", "datetime", dt_Declined)

                   }, SubmitPendingEventCompleted);
            }
            else
            {
                // The success alert and navigation run on the main thread because this branch is
                // reached from a server callback.
                Device.BeginInvokeOnMainThread(async () =>
                {
                    await DisplayAlert("Success", "Your Pending Events have been actioned", "OK");

                    await Navigation.PopAsync();
                });
            }
        }

        /// <summary>
        /// After each save it decides the follow-up for the head of the queue. Every path,
        /// including a save that returns no id, ends by removing the head and calling
        /// SavePendingEvents, so the queue shrinks by one per round. For example, with one approval
        /// and one decline queued, the approval goes through save, booking, message and mail, then
        /// the decline is only saved, then the empty queue shows the success alert.
        /// </summary>
        private void SubmitPendingEventCompleted(IAsyncResult result)
        {
            List<IdObj> l_newIds = DataManager.DataAccess.GetList<IdObj>(result);


            // An empty id result skips the booking and the notifications for this item, but the
            // chain still moves on.
            if (l_newIds != null && l_newIds.Count > 0)
            {
                // Only approvals create an actual booking and notify the organiser; declines are
                // only saved.
                if (l_PendingsToSave[0].ManagerApprovedDate != null)
                {

                    // Creates the booking for the employee, with the current user as creator and
                    // the device's current time as booking and create date.
                    DataManager.DataAccess.CallProcedure(DataManager.SessionId, "Create_EventBooking",
            new List<Param>
            {
                    new Param("EventBookingId", 0),
                    new Param("EventCourseId", l_PendingsToSave[0].EventCourseId),
                    new Param("MultiUserId", l_PendingsToSave[0].MultiUserId),
                    new Param("BookingDate","datetime", DateTime.Now),
                    new Param("CreateId", DataManager.MultiUser.MultiUserId),
                    new Param("CreateDate","datetime", DateTime.Now),
                    new Param("ExternalReference", null),
                    new Param("NotAttendingReason",null)
            }, (res) =>
            {
                List<CreateEventBookingResult> l_Result = DataManager.DataAccess.GetList<CreateEventBookingResult>(res);

                        // The event is found in l_EventsMulti by EventCourseId to build the
                        // message text.
                        var ev = l_EventsMulti.FirstOrDefault(f => f.EventCourseId == l_PendingsToSave[0].EventCourseId);

                        // Subject is the course name followed by "(ID:n)". The body names the
                        // manager, the employee, the event label, venue, date in long form and
                        // organiser.
                        string s_Subject = StringExtentions.ConvertUnicode(ev.CourseName) + " (ID:" + ev.EventCourseId + ")";
                        string s_body = l_PendingsToSave[0].ManagerFirstname + " " + l_PendingsToSave[0].ManagerSurname + " has approved " + l_PendingsToSave[0].EmployeeFirstname + " " + l_PendingsToSave[0].EmployeeSurname + " to go on the following " + this.DataManager.Options.EventLabelText + "...\n\n" + StringExtentions.ConvertUnicode(ev.CourseName) + " (EventId: " + ev.EventCourseId + ")\nat " + ev.VenueName + "\non " + ev.EventDate.Value.ToString("d MMMM yyyy") + "\nwith " + ev.Organiser;

                        // With no organiser the item is only removed and the chain continues; no
                        // message or mail is sent.
                        if (ev.EventOrganiser != null)
                        {
                            DataManager.DataAccess.CallProcedure(DataManager.SessionId, "SendMessage",
                                    new List<Param>
                                    {
                    new Param("FromMultiUserId", DataManager.MultiUser.MultiUserId),
                    new Param("ToMultiUserId", ev.EventOrganiser.Value),
                    new Param("Title", s_Subject),
                    new Param("Body", s_body),
                    new Param("MessageLink","")
                                    }, (ar2) =>
                                    {
                                        DataManager.DataAccess.GetObject<Bravatec.Xamarin.Forms.StringResult>(ar2);

                                        // The in-app message goes first. The organiser's user
                                        // record is fetched only after it completes, to find an
                                        // email address.
                                        DataManager.DataAccess.CallProcedure(DataManager.SessionId, "GetMultiUser",
                   new List<Param>
                   {
                           new Param("MultiUserId", ev.EventOrganiser.Value)

                   }, (ar3) =>
                   {
                       List<MultiUser> l_Users = DataManager.DataAccess.GetList<MultiUser>(ar3);

                       // Mail is sent only when exactly one user comes back and that user has a
                       // non-blank email address; otherwise the item is finished without email.
                       if (l_Users.Count == 1)
                       {
                           MultiUser mu_Organiser = l_Users[0];

                           if (mu_Organiser != null && !string.IsNullOrWhiteSpace(mu_Organiser.Email))
                           {
                               // Sent through mail profile 1 as plain text with the same subject
                               // and body as the in-app message.
                               this.DataManager.DataAccess.CallProcedure(this.DataManager.SessionId, "Send_Mail",
                                             new List<Param>
                                             {
                                new Param("Profile_Id",1), // default profile
                                new Param("To_Addresses", mu_Organiser.Email),
                                new Param("Subject", s_Subject),
                                new Param("Body", s_body),
                                new Param("Create_Id", this.DataManager.MultiUser.MultiUserId),
                                new Param("Is_Body_Html", false)
                                             }, (ar) =>
                                             {
                                    this.DataManager.DataAccess.GetObject<Bravatec.Xamarin.Forms.StringResult>(ar);

                                    // all email settings complete, remove item, save to server, continue

                                    l_PendingsToSave.RemoveAt(0);

                                    SavePendingEvents(l_PendingsToSave);
                               }); // Send_Mail
                           }
                           else
                           {
                               // all config is complete, but user has no email!
                               // remove item, save to server, no emailing, continue

                               l_PendingsToSave.RemoveAt(0);

                               SavePendingEvents(l_PendingsToSave);
                           }
                       }
                       else
                       {
                                                    // no email to be sent, item can be removed and save back to server

                                                    l_PendingsToSave.RemoveAt(0);

                           SavePendingEvents(l_PendingsToSave);
                       }

                   }); // GetMultiUser

                                       }); // SendMessage
                        }
                        else
                        {
                            l_PendingsToSave.RemoveAt(0);

                            SavePendingEvents(l_PendingsToSave);
                        }
            });
                }
                else
                {
                    // A saved decline, with no approval date, ends here.
                    l_PendingsToSave.RemoveAt(0);

                    SavePendingEvents(l_PendingsToSave);
                }
            }
            else
            {
                // no email to be sent, item can be removed and save back to server

                l_PendingsToSave.RemoveAt(0);

                SavePendingEvents(l_PendingsToSave);
            }
        }

        /// <summary>
        /// Clears the selection so the same row can be tapped again. It then opens the dates page
        /// when the first loaded event for the tapped name has a date, or the details page for that
        /// event when it has none.
        /// </summary>
        private void Lv_List_ItemTapped(object sender, ItemTappedEventArgs e)
        {
            ((ListView)sender).SelectedItem = null;

            // The as-cast gives null when the tapped item is not an EventCourseNames.
            EventCourseNames ecn = e.Item as EventCourseNames;

            Events_View ev=  l_EventsMulti.FirstOrDefault(w => w.EventCourseNamesId == ecn.EventCourseNamesId);

            // Only the first event with this name id decides which page opens.
            if (ev.EventDate != null)
            {
                Navigation.PushAsync(new EventDates(DataManager, this, ecn, null));
            }
            else
            {
                
                Navigation.PushAsync(new EventDetails(DataManager, this, ecn, ev));
            }
        }



        /// <summary>
        /// The two tabs shown when the user manages pending bookings.
        /// </summary>
        enum Tab
        {
            MyEvents, PendingApproval
        }

        /// <summary>
        /// Switches the selected tab's colours, toggles the list's visibility, and adds or removes
        /// body row 3 with its Submit button. Each branch does nothing when its tab is already
        /// selected, which keeps the row add and remove paired.
        /// </summary>
        private void SwitchTab(Tab TabToSwitchTo)
        {
            switch (TabToSwitchTo)
            {
                case Tab.MyEvents:
                    if (g_EventsBtn.BackgroundColor != DataManager.Options.SelectedTabBackground)
                    {
                        g_EventsBtn.BackgroundColor = DataManager.Options.SelectedTabBackground;
                        lbl_MyEvents.TextColor = DataManager.Options.SelectedTabText;

                        g_PendingBtn.BackgroundColor = DataManager.Options.TabBackground;
                        lbl_PendingApproval.TextColor = DataManager.Options.TabText;

                        lv_List.IsVisible = true;

                        // Clearing the rows here is what lets DrawPendingApprovals rebuild them
                        // from scratch on the next visit.
                        sl_PendingApprovals.Children.Clear();

                        g_Body.Children.Remove(btn_Submit);
                        // Removes the Submit row added when the pending tab was selected,
                        // returning the body to its three rows.
                        g_Body.RowDefinitions.RemoveAt(3);
                    }
                    break;
                case Tab.PendingApproval:

                    if (g_PendingBtn.BackgroundColor != DataManager.Options.SelectedTabBackground)
                    {
                        g_PendingBtn.BackgroundColor = DataManager.Options.SelectedTabBackground;
                        lbl_PendingApproval.TextColor = DataManager.Options.SelectedTabText;

                        g_EventsBtn.BackgroundColor = DataManager.Options.TabBackground;
                        lbl_MyEvents.TextColor = DataManager.Options.TabText;

                        lv_List.IsVisible = false;

                        // The row is added before DrawPendingApprovals, which places Submit in row
                        // 3.
                        g_Body.RowDefinitions.Add(new RowDefinition { Height = new GridLength(60, GridUnitType.Absolute) });

                        DrawPendingApprovals();
                    }
                    break;
            }
        }
    }
}
