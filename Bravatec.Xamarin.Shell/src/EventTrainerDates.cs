/*
 * Shows the signed-in trainer's events on a page with three tabs: past dates, today's dates and
 * upcoming dates. The constructor builds a header of three tappable cells above a list, then
 * fetches events in one call covering the configured past and future day windows. The completion
 * callback keeps only events whose trainer id matches the current user and draws today's view on
 * the main thread. Each tab tap restyles the three headers and redraws from the cached
 * l_AllEventDates without fetching again. Rows are EventTrainerDateListItem copies that carry row
 * colours, and tapping one opens EventRegister for that event.
 */
using Bravatec.Xamarin.Forms;
using Bravatec.Xamarin.Forms.Menu;
using System;
using System.Collections.Generic;
using System.Linq;
using Xamarin.Forms;

namespace Bravatec.Xamarin.Shell
{
    public class EventTrainerDates : MenuContainerPage
    {
        private DataManager DataManager;
        private Events_View eventsview;
        private ActivityIndicator ai_Loading;
        /// <summary>
        /// g_Last7Days, g_Current and g_Next7Days are the tappable header cells; in tabbed mode
        /// their background colours also record which tab is selected.
        /// </summary>
        private Grid g_Last7Days, g_Current, g_Next7Days, g_Body;
        private Label lbl_EventName, lbl_Last7, lbl_Next7, lbl_Current;
        private ListView lv_Dates;
        private Events p_parentpage;
        private EventDetails p_evenntdetails;
        private DateTime dt_past, dt_future;
        /// <summary>
        /// l_AllEventDatestoDraw is rebuilt on every DrawDates call and becomes the list's
        /// ItemsSource.
        /// </summary>
        private List<EventTrainerDateListItem> l_AllEventDatestoDraw, l_FutureEventDatestoDraw;
        private List<Events_View> l_Filtered = new List<Events_View>();
        /// <summary>
        /// Holds the fetch result after the trainer filter; every tab draws from this list, so
        /// switching tabs never fetches again.
        /// </summary>
        internal List<Events_View> l_AllEventDates = new List<Events_View>();
        /// <summary>
        /// Last colour handed out by AlternatingRowColour; DrawDates resets it before each redraw.
        /// </summary>
        private Color c_AlternatingRowColour;
        /// <summary>
        /// Set from ShowUnTabbedCarousel; when true, header backgrounds stay fixed and only label
        /// text colours mark the selected tab.
        /// </summary>
        private bool b_UnTabbed;

        /// <summary>
        /// Identifies header tabs for SwitchFilterTab; DrawDates itself takes the string keys
        /// "Last", "Current" and "Next" instead of these values.
        /// </summary>
        private enum Tab
        {
            Last7Days = 0,
            Current = 1,
            Next7Days = 2
        }

        Tab t_CurrentTab = Tab.Current;

        /// <summary>
        /// Sent with GetEvents as the paging arguments, so only the first page of up to 1000 events
        /// is requested.
        /// </summary>
        int i_PageSize = 1000;
        int i_CurrentPage = 1;

        /// <summary>
        /// Flips between the two configured row backgrounds on every read, so reading it once per
        /// row stripes the list. Example: after DrawDates resets the field to Background2, rows 1,
        /// 2 and 3 get Background1, Background2 and Background1.
        /// </summary>
        private Color AlternatingRowColour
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

        /// <summary>
        /// Builds a header row of three equal columns above the list row, then starts the fetch.
        /// The spinner keeps running until DrawDates stops it in the callback, and the tap handlers
        /// ignore taps until then.
        /// </summary>
        public EventTrainerDates(DataManager dataManager) : base(false)
        {
            DataManager = dataManager;

            // Seeding the field with Background2 makes the first read of AlternatingRowColour
            // return Background1.
            c_AlternatingRowColour = DataManager.Options.AlternatingRowBackground2;

            Title = DataManager.Options.EventLabelText + " Dates";

            if (DataManager.Options.BackgroundImage != null)
            {
                BackgroundColor = Color.White;
            }

            NavigationPage.SetHasBackButton(this, DataManager.Options.ShowNavbarButtons);
            NavigationPage.SetHasNavigationBar(this, DataManager.Options.ShowNavBarMenu);

            BackgroundColor = DataManager.Options.PageBackground;

            g_Body = new Grid { RowSpacing = 0, ColumnSpacing = 0 };
            // Row 0 is a fixed 50-unit header; row 1 takes the remaining height for the list and
            // the two views laid over it.
            g_Body.RowDefinitions.Add(new RowDefinition { Height = new GridLength(50) });
            g_Body.RowDefinitions.Add(new RowDefinition { Height = new GridLength(1, GridUnitType.Star) });

            var g_FilterHeader = new Grid { ColumnSpacing = 0, RowSpacing = 0 };
            g_FilterHeader.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
            g_FilterHeader.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
            g_FilterHeader.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });

            b_UnTabbed = dataManager.Options.ShowUnTabbedCarousel;

            g_Last7Days = new Grid { BackgroundColor = b_UnTabbed ? dataManager.Options.UnTabbedCarouselBGColor : DataManager.Options.TabBackground };
            lbl_Last7 = new Label
            {
                Text = "Last " + dataManager.Options.EventTrainerPastDays + " Days",
                TextColor = b_UnTabbed ? dataManager.Options.UnTabbedCarouselTextColor : DataManager.Options.SelectedTabText,
                FontSize = 15,
                HorizontalOptions = LayoutOptions.Center,
                VerticalOptions = LayoutOptions.Center,
                FontAttributes = dataManager.Options.ShowUnTabbedCarousel ? FontAttributes.Bold : FontAttributes.None
            };
            g_Last7Days.Children.Add(lbl_Last7);
            // The lambda reads ai_Loading at tap time, after the constructor has assigned it. It
            // ignores taps while the spinner runs, so no tab can redraw before the data arrives.
            g_Last7Days.GestureRecognizers.Add(new TapGestureRecognizer
            {
                Command = new Command(() =>
                {
                    if (!ai_Loading.IsRunning)
                    {
                        SwitchFilterTab(Tab.Last7Days);
                    }
                })
            });
            g_FilterHeader.Children.Add(g_Last7Days);

            // Current starts out styled as selected, matching the DrawDates("Current") call made
            // once loading finishes.
            g_Current = new Grid { BackgroundColor = b_UnTabbed ? dataManager.Options.UnTabbedCarouselBGColor : DataManager.Options.SelectedTabBackground };
            lbl_Current = new Label
            {
                Text = "Current",
                TextColor = b_UnTabbed ? dataManager.Options.UnTabbedCarouselSelectedTextColor : DataManager.Options.SelectedTabText,
                FontSize = 15,
                HorizontalOptions = LayoutOptions.Center,
                VerticalOptions = LayoutOptions.Center,
                FontAttributes = dataManager.Options.ShowUnTabbedCarousel ? FontAttributes.Bold : FontAttributes.None
            };
            g_Current.Children.Add(lbl_Current);
            g_Current.GestureRecognizers.Add(new TapGestureRecognizer
            {
                Command = new Command(() =>
                {
                    if (!ai_Loading.IsRunning)
                    {
                        SwitchFilterTab(Tab.Current);
                    }
                })
            });
            // Children.Add(view, column, row) places this cell in column 1 of the header; the
            // first cell was added without coordinates and so sits in column 0.
            g_FilterHeader.Children.Add(g_Current, 1, 0);

            g_Next7Days = new Grid { BackgroundColor = b_UnTabbed ? dataManager.Options.UnTabbedCarouselBGColor : DataManager.Options.TabBackground };
            lbl_Next7 = new Label
            {
                Text = "Next " + DataManager.Options.EventTrainerFutureDays + " Days",
                TextColor = b_UnTabbed ? dataManager.Options.UnTabbedCarouselTextColor : DataManager.Options.SelectedTabText,
                FontSize = 15,
                HorizontalOptions = LayoutOptions.Center,
                VerticalOptions = LayoutOptions.Center,
                FontAttributes = dataManager.Options.ShowUnTabbedCarousel ? FontAttributes.Bold : FontAttributes.None
            };
            g_Next7Days.Children.Add(lbl_Next7);
            g_Next7Days.GestureRecognizers.Add(new TapGestureRecognizer
            {
                Command = new Command(() =>
                {
                    if (!ai_Loading.IsRunning)
                    {
                        SwitchFilterTab(Tab.Next7Days);
                    }
                })
            });
            g_FilterHeader.Children.Add(g_Next7Days, 2, 0);

            g_Body.Children.Add(g_FilterHeader);

            lv_Dates = new ListView { RowHeight = 50, BackgroundColor = Color.White, SeparatorVisibility = SeparatorVisibility.None };

            if (DataManager.Options.BackgroundImage != null)
            {
                lv_Dates.BackgroundColor = Color.White;
            }

            // ListViewDate renders each EventTrainerDateListItem inside a fixed 50-unit row.
            lv_Dates.ItemTemplate = new DataTemplate(typeof(ListViewDate));
            lv_Dates.ItemTapped += lv_Dates_ItemTapped;
            g_Body.Children.Add(lv_Dates, 0, 1);

            // Shares row 1 with the list; DrawDates sets it to "No dates" when nothing is drawn
            // and blanks it otherwise.
            lbl_EventName = new Label
            {
                Margin=20,
                HorizontalOptions = LayoutOptions.Center,
                VerticalOptions = LayoutOptions.Center,
                TextColor = DataManager.Options.DarkText
            };

            g_Body.Children.Add(lbl_EventName, 0, 1);

            // Added last to row 1, so it draws above the list and the label while loading.
            ai_Loading = new ActivityIndicator { IsVisible = true, IsRunning = true, WidthRequest = 30, HeightRequest = 30, HorizontalOptions = LayoutOptions.Center, VerticalOptions = LayoutOptions.Center };
            g_Body.Children.Add(ai_Loading, 0, 1);



            Content = g_Body;

            // Called after Content is set, so the callback draws into the finished layout.
            GetEvents();
        }

        #region Event Methods

        /// <summary>
        /// Requests events from now minus EventTrainerPastDays to now plus EventTrainerFutureDays,
        /// and both ends keep the current time of day. Example: at 14:00 on the 10th, with 7 past
        /// and 7 future days, the window runs from 14:00 on the 3rd to 14:00 on the 17th. The
        /// result arrives through GetTrainerEventsCompleted.
        /// </summary>
        private void GetEvents()
        {
            DataManager.DataAccess.CallProcedure(DataManager.SessionId, "GetEvents", new List<Param> {
                new Param ("MultiUserId", DataManager.MultiUser.MultiUserId),
                new Param ("CurrentPage", i_CurrentPage),
                new Param ("PageSize", i_PageSize),
                new Param ("EventDate_Start", "datetime", DateTime.Now.AddDays(-DataManager.Options.EventTrainerPastDays)),
                new Param ("EventDate_End", "datetime", DateTime.Now.AddDays(DataManager.Options.EventTrainerFutureDays)),
            },
            GetTrainerEventsCompleted);
        }

        /// <summary>
        /// Parses the result, keeps the current trainer's events, then hands drawing to the main
        /// thread, because ListView and Label changes must happen there. If parsing or filtering
        /// throws, GenericFaultHandling receives the error and DrawDates is not reached. The
        /// spinner then keeps running and header taps stay ignored.
        /// </summary>
        private void GetTrainerEventsCompleted(IAsyncResult result)
        {
            try
            {
                l_AllEventDates = DataManager.DataAccess.GetList<Events_View>(result, true, null);

                // Show only events allocated to the current trainer
                l_AllEventDates = l_AllEventDates.Where(w => w.EventTrainerId == DataManager.MultiUser.EventTrainerId).ToList();

                // Exceptions thrown later inside the posted DrawDates call fall outside this try
                // block.
                Device.BeginInvokeOnMainThread(() =>
                {
                    DrawDates("Current");
                });
            }
            catch (Exception efail)
            {
                DataManager.GenericFaultHandling(efail);
            }
        }

        #endregion

        #region Drawing Methods

        /// <summary>
        /// Draws the events on the screen, filtering by the passed in parameter
        /// </summary>
        private void DrawDates(string Filter)
        {
            // Stopping the spinner here is what re-enables the header tap handlers.
            ai_Loading.IsRunning = false;
            ai_Loading.IsVisible = false;
            // Resetting the field means every redraw starts striping with Background1, whatever
            // colour the previous tab ended on.
            c_AlternatingRowColour = DataManager.Options.AlternatingRowBackground2;

            l_AllEventDatestoDraw = new List<EventTrainerDateListItem>();

            // Each branch keeps only events that have a date. "Current" takes today's calendar
            // date and "Next" takes later dates in ascending order. "Last" takes earlier dates
            // with the newest first. Only the date part is compared, so an event at 08:00 today
            // still counts as Current after it has passed. Any other string leaves l_Filtered
            // holding the previous filter's result.
            switch (Filter)
            {
                case "Current":
                    l_Filtered =
                        (from w
                            in l_AllEventDates where w.EventDate != null && ((DateTime)w.EventDate).Date == DateTime.Now.Date
                            orderby w.EventDate
                            select w).ToList<Events_View>();
                    break;

                case "Next":
                    l_Filtered =
                        (from w
                            in l_AllEventDates where w.EventDate != null && ((DateTime)w.EventDate).Date > DateTime.Now.Date
                         orderby w.EventDate
                         select w).ToList<Events_View>();
                    break;

                case "Last":
                    l_Filtered =
                        (from w
                            in l_AllEventDates where w.EventDate != null && ((DateTime)w.EventDate).Date < DateTime.Now.Date
                         orderby w.EventDate descending
                         select w).ToList<Events_View>();
                    break;
            }

            // Copies each event into a list item so row colours can be attached.
            // AlternatingRowColour is read exactly once per item, which is what makes the colours
            // alternate.
            foreach (var item in l_Filtered)
            {
                EventTrainerDateListItem eli = new EventTrainerDateListItem
                {
                    TextColour = DataManager.Options.DarkText,
                    BackgroundColour = AlternatingRowColour,
                    Address1 = item.Address1,
                    Address2 = item.Address2,
                    Address3 = item.Address3,
                    Agenda = item.Agenda,
                    Attendees = item.Attendees,
                    Cancelled = item.Cancelled,
                    County = item.County,
                    CourseName = item.CourseName,
                    CourseType = item.CourseType,
                    EventCost = item.EventCost,
                    EventCourseActive = item.EventCourseActive,
                    EventCourseId = item.EventCourseId,
                    EventCourseNamesId = item.EventCourseNamesId,
                    EventDate = item.EventDate,
                    EventEndDate=item.EventEndDate,
                    EventOrganiser=item.EventOrganiser,
                    EventTrainerId=item.EventTrainerId,
                    EventVenueId=item.EventVenueId,
                    ExternalReference=item.ExternalReference,
                    InviteOnly=item.InviteOnly,
                    MaxAttendees = item.MaxAttendees,
                    MinAttendees = item.MinAttendees,
                    MultiId = item.MultiId,
                    Organiser = item.Organiser,
                    Postcode = item.Postcode,
                    TotalBookings = item.TotalBookings,
                    Town = item.Town,
                    Trainer = item.Trainer,
                    VenueName = item.VenueName,

                };

                l_AllEventDatestoDraw.Add(eli);
            }

            lv_Dates.ItemsSource = l_AllEventDatestoDraw;

            if (l_AllEventDatestoDraw.Count == 0)
            {
                lbl_EventName.Text = "No dates";
            }
            else
            {
                lbl_EventName.Text = "";
            }
        }

        /// <summary>
        /// Switches the filter tab.
        /// </summary>
        /// <param name="MapTabToSwitchTo">Map tab to switch to.</param>
        private void SwitchFilterTab(Tab MapTabToSwitchTo)
        {
            // Each case restyles all three headers. In tabbed mode the backgrounds swap between
            // SelectedTabBackground and TabBackground; in untabbed mode only label colours change.
            // The guard proceeds in two cases: in untabbed mode when the tapped label still shows
            // the unselected carousel colour, or when the tapped cell's background is not
            // SelectedTabBackground. Otherwise the tap does nothing.
            switch (MapTabToSwitchTo)
            {
                case Tab.Current:
                    if (
                        (b_UnTabbed && lbl_Current.TextColor == DataManager.Options.UnTabbedCarouselTextColor)
                        ||
                        g_Current.BackgroundColor != DataManager.Options.SelectedTabBackground
                    )
                    {
                        if (!b_UnTabbed)
                        {
                            g_Current.BackgroundColor = DataManager.Options.SelectedTabBackground;
                        }
                        lbl_Current.TextColor = b_UnTabbed ? DataManager.Options.UnTabbedCarouselSelectedTextColor : DataManager.Options.SelectedTabText;

                        if (!b_UnTabbed)
                        {
                            g_Next7Days.BackgroundColor = DataManager.Options.TabBackground;
                        }
                        lbl_Next7.TextColor = b_UnTabbed ? DataManager.Options.UnTabbedCarouselTextColor : DataManager.Options.TabText;

                        if (!b_UnTabbed)
                        {
                            g_Last7Days.BackgroundColor = DataManager.Options.TabBackground;
                        }
                        lbl_Last7.TextColor = b_UnTabbed ? DataManager.Options.UnTabbedCarouselTextColor : DataManager.Options.TabText;

                        DrawDates("Current");
                    }
                    break;


                // Last7Days maps to the "Last" filter, which lists every fetched date before today
                // rather than a fixed seven days. The real span comes from EventTrainerPastDays in
                // the fetch window.
                case Tab.Last7Days:
                    if (
                        (b_UnTabbed && lbl_Last7.TextColor == DataManager.Options.UnTabbedCarouselTextColor)
                        ||
                        g_Last7Days.BackgroundColor != DataManager.Options.SelectedTabBackground
                    )
                    {
                        if (!b_UnTabbed)
                        {
                            g_Current.BackgroundColor = DataManager.Options.TabBackground;
                        }
                        lbl_Current.TextColor = b_UnTabbed ? DataManager.Options.UnTabbedCarouselTextColor : DataManager.Options.TabText;

                        if (!b_UnTabbed)
                        {
                            g_Next7Days.BackgroundColor = DataManager.Options.TabBackground;
                        }
                        lbl_Next7.TextColor = b_UnTabbed ? DataManager.Options.UnTabbedCarouselTextColor : DataManager.Options.TabText;

                        if (!b_UnTabbed)
                        {
                            g_Last7Days.BackgroundColor = DataManager.Options.SelectedTabBackground;
                        }
                        lbl_Last7.TextColor = b_UnTabbed ? DataManager.Options.UnTabbedCarouselSelectedTextColor : DataManager.Options.SelectedTabText;
                        DrawDates("Last");
                    }
                    break;


                // Next7Days maps to "Next", which covers every fetched date after today, up to the
                // EventTrainerFutureDays limit applied when fetching.
                case Tab.Next7Days:
                    if (
                        (b_UnTabbed && lbl_Next7.TextColor == DataManager.Options.UnTabbedCarouselTextColor)
                        ||
                        g_Next7Days.BackgroundColor != DataManager.Options.SelectedTabBackground
                    )
                    {
                        if (!b_UnTabbed)
                        {
                            g_Current.BackgroundColor = DataManager.Options.TabBackground;
                        }
                        lbl_Current.TextColor = b_UnTabbed ? DataManager.Options.UnTabbedCarouselTextColor : DataManager.Options.TabText;

                        if (!b_UnTabbed)
                        {
                            g_Next7Days.BackgroundColor = DataManager.Options.SelectedTabBackground;
                        }
                        lbl_Next7.TextColor = b_UnTabbed ? DataManager.Options.UnTabbedCarouselSelectedTextColor : DataManager.Options.SelectedTabText;

                        if (!b_UnTabbed)
                        {
                            g_Last7Days.BackgroundColor = DataManager.Options.TabBackground;
                        }
                        lbl_Last7.TextColor = b_UnTabbed ? DataManager.Options.UnTabbedCarouselTextColor : DataManager.Options.TabText;

                        DrawDates("Next");
                    }
                    break;
            }
        }

        #endregion

        #region Event Handlers

        /// <summary>
        /// Clearing SelectedItem removes the selection highlight from the tapped row. Items are
        /// EventTrainerDateListItem, which derives from Events_View, so the as cast yields the
        /// tapped event passed to EventRegister.
        /// </summary>
        private void lv_Dates_ItemTapped(object sender, ItemTappedEventArgs e)
        {
            ((ListView)sender).SelectedItem = null;
            Events_View evt = e.Item as Events_View;
            Navigation.PushAsync(new EventRegister(DataManager, evt));
        }
        #endregion
    }


    /// <summary>
    /// Extends the Events_view object to include properties specific to this page
    /// </summary>
    public class EventTrainerDateListItem : Events_View
    {
        public string Location { get { return EventLocation.ToString() ; } }
        /// <summary>
        /// Builds the text from the day name, day number, month name and year, and passes both
        /// names through ShortenDayMonthText. EventDate.Value throws when EventDate is null, but
        /// DrawDates only copies events whose EventDate is set.
        /// </summary>
        public string Day { get { return Bravatec.Xamarin.Forms.HelperMethods.ShortenDayMonthText(EventDate.Value.DayOfWeek.ToString()) + " " + EventDate.Value.Day + " " + Bravatec.Xamarin.Forms.HelperMethods.ShortenDayMonthText(EventDate.Value.ToString("MMMM")) + " " + EventDate.Value.Year; } }
        /// <summary>
        /// Joins Town and the start time in 12-hour form. Under an English culture, an event at
        /// 14:30 shows as the town followed by " - 02:30 PM".
        /// </summary>
        public string StartDate { get { return Town + " - " + EventDate.Value.ToString("hh:mm tt"); } }
        public DateTime? Date { get { return EventDate; } }

        /// <summary>
        /// DrawDates sets TextColour and BackgroundColour on each item; CurrentEventStatus and
        /// DividerColour are left unset there.
        /// </summary>
        public ImageSource CurrentEventStatus { get; set; }
        public Color TextColour { get; set; }
        public Color BackgroundColour { get; set; }
        public Color DividerColour { get; set; }
        /// <summary>
        /// Always returns a zero-width absolute GridLength.
        /// </summary>
        public GridLength Spacing { get { return new GridLength(0, GridUnitType.Absolute); } }
    }
}
