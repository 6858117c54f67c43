/*
 * Shows the bookings for one event course and records attendance or pass/fail results for them.
 * The constructor uses the event's date to pick a mode: a past event opens on the Outcome tab, a
 * future event is read-only with a single "Attendees" tab, and today's event (or one with no date)
 * opens on Register with both tabs. Data loads through a chain of callbacks: bookings first, then
 * not-attending reasons, then user names, after which DrawPage builds the rows on the main thread
 * and stops the spinner. Radio-image taps and reason choices change the EventBooking objects in
 * memory and send the whole booking back through Create_EventBooking. Tab taps are ignored while
 * the spinner is running.
 */
using Bravatec.Xamarin.Forms;
using Bravatec.Xamarin.Forms.Menu;
using ImageCircle.Forms.Plugin.Abstractions;
using System;
using System.Collections.Generic;
using System.Linq;
using Xamarin.Forms;

namespace Bravatec.Xamarin.Shell
{
    public class EventRegister : MenuContainerPage
    {
        /// <summary>
        /// Chooses which list SwitchFilterTab draws. Register shows attended and not-attended
        /// choices for every booking. Outcome shows pass and fail choices only for bookings marked
        /// as attended.
        /// </summary>
        enum Tab
        {
            Register = 0,
            Outcome
        }
        #region Vars
        DataManager DataManager;
        Events_View eventsview;

        ActivityIndicator ai_Loading;

        Grid g_Register;
        Grid g_Body;
        Grid g_Outcome;
        /// <summary>
        /// Holds the last colour handed out by AlternatingRowColour, so each read can return the
        /// other of the two option colours.
        /// </summary>
        Color c_AlternatingRowColour;

        /// <summary>
        /// Holds the bookings returned by GetEventBookings. These are the objects the radio taps
        /// and pickers change and that UpdateEventBooking saves. DrawPage's filtered copy holds the
        /// same objects, so setting Firstname there also changes them here.
        /// </summary>
        List<EventBooking> l_CurrentEventBooking = new List<EventBooking>();
        /// <summary>
        /// Holds the users returned by GetMultiUsers. DrawPage matches them to bookings by
        /// MultiUserId to get each display name.
        /// </summary>
        List<MultiUser> l_BookingNames = new List<MultiUser>();
        /// <summary>
        /// Holds the raw rows from GetGenericConfig. Only their Value strings are used, copied into
        /// l_NotAttendingReasons.
        /// </summary>
        List<Generic_Configuration> l_NotAttendingReasonsConfig = new List<Generic_Configuration>();
        /// <summary>
        /// Holds the reason strings in sorted order. Every not-attending picker that DrawPage
        /// builds gets these as its items.
        /// </summary>
        List<string> l_NotAttendingReasons = new List<string>();

        StackLayout sl_Names = new StackLayout();

        Label lbl_Register;
        Label lbl_Outcome;

        Tab t_CurrentTab = Tab.Register;

        /// <summary>
        /// b_OutcomeTab is true only for an event dated before today, and b_ReadOnly only for one
        /// dated after today. An event dated today, or with no date, leaves both false.
        /// </summary>
        bool b_OutcomeTab;
        bool b_ReadOnly;

        /// <summary>
        /// One recognizer is shared by every radio image. Its handler tells images apart by the
        /// sender's ClassId, so a single subscription covers all rows, including rows rebuilt on a
        /// later draw.
        /// </summary>
        TapGestureRecognizer tap_RadioButtons = new TapGestureRecognizer();
        /// <summary>
        /// Alternating Row Colour
        /// </summary>
        Color AlternatingRowColour
        {
            // Each read flips the stored colour, so reads alternate between the two options. The
            // constructor seeds Background2, so the first read returns Background1, the second
            // Background2, the third Background1 again. If both option colours are equal, every
            // read returns that colour.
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
        public EventRegister(DataManager dataManager, Events_View ev) : base(false)
        {
            DataManager = dataManager;
            eventsview = ev;

            // Only the date parts are compared, so the time of day does not matter. An event
            // yesterday sets b_OutcomeTab; an event tomorrow sets b_ReadOnly; an event today sets
            // neither.
            b_OutcomeTab = eventsview.EventDate.HasValue && eventsview.EventDate.Value.Date < DateTime.Now.Date ? true : false;
            b_ReadOnly = eventsview.EventDate.HasValue && eventsview.EventDate.Value.Date > DateTime.Now.Date ? true : false;
          
            if (b_OutcomeTab) { t_CurrentTab = Tab.Outcome; }

            // Seeding Background2 makes the first AlternatingRowColour read return Background1.
            c_AlternatingRowColour = DataManager.Options.AlternatingRowBackground2;

            // The title is the course name followed by the day and month, each two digits and
            // separated by a slash. With no event date, only the name and a trailing space remain.
            Title = $"{ev.CourseName} {(ev.EventDate.HasValue ? ev.EventDate.Value.ToString("dd/MM") : "")}";

            if (DataManager.Options.BackgroundImage != null)
            {
                BackgroundColor = Color.White;
            }
            // Whether the back button and the navigation bar show comes from the options.
            NavigationPage.SetHasBackButton(this, DataManager.Options.ShowNavbarButtons);
            NavigationPage.SetHasNavigationBar(this, DataManager.Options.ShowNavBarMenu);

            BackgroundColor = DataManager.Options.PageBackground;
            g_Body = new Grid
            {
                RowSpacing = 0,
                ColumnSpacing = 0
            };

            // Row 0 is a fixed 50-unit strip for the tab headers. Row 1 takes the remaining height
            // for the scrolling list and the spinner.
            g_Body.RowDefinitions.Add(new RowDefinition { Height = new GridLength(50, GridUnitType.Absolute) });
            g_Body.RowDefinitions.Add(new RowDefinition { Height = new GridLength(1, GridUnitType.Star) });

            Grid g_Filter = new Grid
            {
                ColumnSpacing = 0,
                RowSpacing = 0,
            };
            if (dataManager.Options.ShowUnTabbedCarousel)
                g_Filter.BackgroundColor = dataManager.Options.UnTabbedCarouselBGColor;

            g_Filter.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
            // The second column exists only when the page is editable, so read-only pages have a
            // single full-width header.
            if (!b_ReadOnly)
            {
                g_Filter.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
            }

            // In untabbed carousel mode the header backgrounds are transparent and only the text
            // colour marks the selected tab. Otherwise the background colour marks it. Register
            // starts selected unless the event is already past.
            g_Register = new Grid
            {
                BackgroundColor = dataManager.Options.ShowUnTabbedCarousel ? Color.Transparent 
                : b_OutcomeTab ? DataManager.Options.TabBackground : DataManager.Options.SelectedTabBackground
            };
            lbl_Register = new Label
            {
                Text = b_ReadOnly ? "Attendees" : "Register",
                TextColor = dataManager.Options.ShowUnTabbedCarousel ? 
                    b_OutcomeTab ?
                    dataManager.Options.UnTabbedCarouselTextColor : 
                    dataManager.Options.UnTabbedCarouselSelectedTextColor : 
                    b_OutcomeTab ? DataManager.Options.TabText : DataManager.Options.SelectedTabText,
                FontSize = 15,
                HorizontalOptions = LayoutOptions.Center,
                VerticalOptions = LayoutOptions.Center,
                FontAttributes = dataManager.Options.ShowUnTabbedCarousel ? FontAttributes.Bold : FontAttributes.None
            };
            g_Register.Children.Add(lbl_Register);
            g_Register.GestureRecognizers.Add(new TapGestureRecognizer
            {
                Command = new Command(() =>
                {
                    // Taps are ignored until the spinner stops, which happens once loading ends or
                    // DrawPage finishes, so a tab cannot redraw while the data is still arriving.
                    if (!ai_Loading.IsRunning) { SwitchFilterTab(Tab.Register); }
                })
            });

            g_Filter.Children.Add(g_Register);

            if (!b_ReadOnly)
            {
                // g_Outcome and lbl_Outcome are created only here, so on read-only pages they stay
                // unset and there is no Outcome tab to tap.
                g_Outcome = new Grid
                {
                    BackgroundColor = dataManager.Options.ShowUnTabbedCarousel ? Color.Transparent 
                    : b_OutcomeTab ? DataManager.Options.SelectedTabBackground : DataManager.Options.TabBackground
                };
                lbl_Outcome = new Label
                {
                    Text = "Outcome",
                    TextColor = dataManager.Options.ShowUnTabbedCarousel? 
                    b_OutcomeTab ? dataManager.Options.UnTabbedCarouselSelectedTextColor : dataManager.Options.UnTabbedCarouselTextColor : 
                    b_OutcomeTab ? DataManager.Options.SelectedTabText : DataManager.Options.TabText,
                    FontSize = 15,
                    HorizontalOptions = LayoutOptions.Center,
                    VerticalOptions = LayoutOptions.Center,
                    FontAttributes = dataManager.Options.ShowUnTabbedCarousel ? FontAttributes.Bold : FontAttributes.None
                };
                g_Outcome.Children.Add(lbl_Outcome);
                g_Outcome.GestureRecognizers.Add(new TapGestureRecognizer
                {
                    Command = new Command(() =>
                    {
                        if (!ai_Loading.IsRunning) { SwitchFilterTab(Tab.Outcome); }
                    })
                });

                // The Outcome header goes in column 1, row 0, beside Register.
                g_Filter.Children.Add(g_Outcome, 1, 0);
            }

            g_Body.Children.Add(g_Filter);

            ScrollView content = new ScrollView();
            sl_Names = new StackLayout();
            content.Content = sl_Names;

            g_Body.Children.Add(content, 0, 1);

            ai_Loading = new ActivityIndicator
            {
                IsVisible = true,
                IsRunning = true,
                WidthRequest = 30,
                HeightRequest = 30,
                HorizontalOptions = LayoutOptions.Center,
                VerticalOptions = LayoutOptions.Center,
            };
            // The spinner shares row 1 with the scroll view, so it appears over the list area
            // until loading ends.
            g_Body.Children.Add(ai_Loading, 0, 1);

            Content = g_Body;

            // Starts the loading chain; the page shows only the spinner until its callbacks
            // finish.
            GetBookings();
        }
        private void GetBookings()
        {
            // Asks GetEventBookings for the bookings of this course. GetBookingsCompleted receives
            // the result, and the later steps start from there.
            DataManager.DataAccess.CallProcedure(DataManager.SessionId,
             "GetEventBookings",
             new List<Param>
            {
                    new Param("EventCourseId",eventsview.EventCourseId),
            },
            GetBookingsCompleted);
        }
        /// <summary>
        /// An empty result shows "No Attendees", stops the spinner and ends the chain, so reasons
        /// and names are never fetched. Any other result moves on to GetNotAttendingReasons.
        /// Exceptions go to GenericFaultHandling.
        /// </summary>
        private void GetBookingsCompleted(IAsyncResult result)
        {
            try
            {

                l_CurrentEventBooking = DataManager.DataAccess.GetList<EventBooking>(result);
                if (l_CurrentEventBooking.Count == 0)
                {
                    // UI changes from this callback are wrapped in Device.BeginInvokeOnMainThread
                    // so they run on the main thread.
                    Device.BeginInvokeOnMainThread(() =>
                    {
                        sl_Names.Children.Clear();
                        sl_Names.Children.Add(
                        new Label
                        {
                            HorizontalOptions = LayoutOptions.Center,
                            VerticalOptions = LayoutOptions.Center,
                            TextColor = DataManager.Options.DarkText,
                            FontFamily = DataManager.Options.TextFamily,
                            FontAttributes = FontAttributes.Italic,
                            FontSize = 16,
                            Text = "No Attendees",
                            Margin = new Thickness(0, 40, 0, 0)
                        });

                        ai_Loading.IsRunning = false;
                        ai_Loading.IsVisible = false;
                    });
                    return;
                }
                else { GetNotAttendingReasons(); }
         
            }
            catch (Exception ex)
            {
                DataManager.GenericFaultHandling(ex);
            }
        }
        /// <summary>
        /// Fetches the list of not-attending reasons using fixed Parent_Id, Table_Id and Key_Id
        /// values. The callback fills the reason list and then calls GetMultiUserNames, so the
        /// pickers DrawPage builds already have their items.
        /// </summary>
        private void GetNotAttendingReasons()
        {
            DataManager.DataAccess.CallProcedure(DataManager.SessionId,
                "GetGenericConfig",
                           new List<Param>
                          {
                               new Param("Parent_Id",0),
                               new Param("Table_Id",107),
                               new Param("Key_Id",768)
                          },
                           ar =>
                           {
                               l_NotAttendingReasonsConfig = DataManager.DataAccess.GetList<Generic_Configuration>(ar);
                               // Values are sorted before they are added, so every picker lists
                               // the reasons in the same sorted order.
                               foreach (Generic_Configuration gc in l_NotAttendingReasonsConfig.OrderBy(o => o.Value))
                               {
                                   l_NotAttendingReasons.Add(gc.Value);
                               }

                               GetMultiUserNames();
                           });
        }
        /// <summary>
        /// Requests active users under the current user's MultiId, passing the booked MultiUserIds
        /// as an "idlist" parameter. The callback stores them and draws the starting tab on the
        /// main thread.
        /// </summary>
        private void GetMultiUserNames()
        {
            try
            {
                DataManager.DataAccess.CallProcedure(DataManager.SessionId,
                "GetMultiUsers",
                             new List<Param>
                            {
                        new Param("MultiId",DataManager.MultiUser.MultiId),
                        new Param("Active", 1),
                        new Param("MultiUserIds", "idlist", l_CurrentEventBooking.Select(s => (object)s.MultiUserId).ToArray())
                            },
                             ar =>
                             {
                                 l_BookingNames = DataManager.DataAccess.GetList<MultiUser>(ar);
                                 Device.BeginInvokeOnMainThread(() =>
                                 {

                                     // Draws the same tab the constructor marked as selected, so
                                     // the header colours and the list agree.
                                     if (b_OutcomeTab)
                                         DrawPage("Outcome");
                                     else
                                         DrawPage("Register");                                   

                                     // This callback runs once for the page, so the handler is
                                     // attached once. A second subscription would run the handler
                                     // twice for each tap and toggle the booking twice.
                                     tap_RadioButtons.Tapped += Tap_RadioButtons_Tapped;


                                 });
                             });
            }
            catch (Exception ex)
            {
                DataManager.GenericFaultHandling(ex);
            }
        }
        /// <summary>
        /// Acts only when the target tab is not already selected, judged from the current colours:
        /// the label text colour in carousel mode, the header background otherwise. It swaps the
        /// two headers' colours and redraws. Tapping the tab that is already selected does nothing.
        /// </summary>
        private void SwitchFilterTab(Tab MapTabToSwitchTo)
        {
            switch (MapTabToSwitchTo)
            {
                case Tab.Register:
                    if ((DataManager.Options.ShowUnTabbedCarousel && lbl_Register.TextColor == DataManager.Options.UnTabbedCarouselTextColor) ||
                        (!DataManager.Options.ShowUnTabbedCarousel && g_Register.BackgroundColor != DataManager.Options.SelectedTabBackground))
                    {
                        g_Register.BackgroundColor = DataManager.Options.ShowUnTabbedCarousel? Color.Transparent : DataManager.Options.SelectedTabBackground;
                        lbl_Register.TextColor = DataManager.Options.ShowUnTabbedCarousel ?
                            DataManager.Options.UnTabbedCarouselSelectedTextColor : DataManager.Options.SelectedTabText;
                        g_Outcome.BackgroundColor = DataManager.Options.ShowUnTabbedCarousel ? Color.Transparent : DataManager.Options.TabBackground;
                        lbl_Outcome.TextColor = DataManager.Options.ShowUnTabbedCarousel ?
                            DataManager.Options.UnTabbedCarouselTextColor : DataManager.Options.TabText;

                        // With no bookings, the "No Attendees" message stays and only the header
                        // colours change.
                        if (l_CurrentEventBooking.Count > 0)
                        {
                            DrawPage("Register");
                        }
                    }
                    break;
                case Tab.Outcome:
                    if ((DataManager.Options.ShowUnTabbedCarousel && lbl_Outcome.TextColor == DataManager.Options.UnTabbedCarouselTextColor) ||
                        (!DataManager.Options.ShowUnTabbedCarousel && g_Outcome.BackgroundColor != DataManager.Options.SelectedTabBackground))
                    {
                        g_Outcome.BackgroundColor = DataManager.Options.ShowUnTabbedCarousel ? Color.Transparent : DataManager.Options.SelectedTabBackground;
                        lbl_Outcome.TextColor = DataManager.Options.ShowUnTabbedCarousel ? 
                            DataManager.Options.UnTabbedCarouselSelectedTextColor : DataManager.Options.SelectedTabText;
                        g_Register.BackgroundColor = DataManager.Options.ShowUnTabbedCarousel ? Color.Transparent : DataManager.Options.TabBackground;
                        lbl_Register.TextColor = DataManager.Options.ShowUnTabbedCarousel ? 
                            DataManager.Options.UnTabbedCarouselTextColor : DataManager.Options.TabText;

                        if (l_CurrentEventBooking.Count > 0)
                        {
                            DrawPage("Outcome");
                        }
                    }
                    break;
            }
        }
        /// <summary>
        /// Rebuilds the whole list: "Register" draws the attendance view, and any other term draws
        /// the outcome view. An optional header row holds the column captions. Each booking with a
        /// name gets a name row; on editable pages it also gets a second row for the reason picker.
        /// A divider closes each booking's rows.
        /// </summary>
        private void DrawPage(string Term)
        {
            bool b_Register = Term == "Register" ? true : false;

            sl_Names.Children.Clear();
            Grid g = new Grid
            {
                RowSpacing = 20,
                ColumnSpacing = 10,
                Margin = new Thickness(10, 10, 10, 0),
            };
            // Column 0 stretches for the name, and columns 1 and 2 size to the two radio images
            // and their captions.
            g.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
            g.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Auto) });
            g.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Auto) });
            // Row 0 is always added for the captions, even on read-only pages where it stays
            // empty.
            g.RowDefinitions.Add(new RowDefinition { Height = new GridLength(1, GridUnitType.Auto) });

            if (!b_ReadOnly)
            {
               
                g.Children.Add(new Label
                {
                    HorizontalOptions = LayoutOptions.Center,
                    VerticalOptions = LayoutOptions.Center,
                    TextColor = DataManager.Options.DarkText,
                    FontFamily = DataManager.Options.TextFamily,
                    FontAttributes = FontAttributes.Italic,
                    FontSize = 14,
                    Text = b_Register ? "Attended" : "Pass"
                }, 1, 0);
                g.Children.Add(new Label
                {
                    HorizontalOptions = LayoutOptions.Center,
                    VerticalOptions = LayoutOptions.Center,
                    TextColor = DataManager.Options.DarkText,
                    FontFamily = DataManager.Options.TextFamily,
                    FontAttributes = FontAttributes.Italic,
                    HorizontalTextAlignment = TextAlignment.Center,
                    FontSize = 14,
                    Text = b_Register ? "Not\rAttended" : "Fail"
                }, 2, 0);
            }
            // The list is copied so the Outcome filter does not shrink l_CurrentEventBooking. The
            // booking objects inside are shared.
            List<EventBooking> l_EventBooking = l_CurrentEventBooking.ToList();

            if (!b_Register)
            {
                // The Outcome view keeps only bookings with Attended equal to 1. For bookings with
                // Attended 1, 0 and null, only the first is drawn.
                l_EventBooking = l_EventBooking.Where(w => w.Attended.HasValue && w.Attended == 1).ToList();
            }

            // Copies the matched user's first name onto each booking so the next loop can sort by
            // it. A booking with no matching user keeps whatever Firstname it already had.
            foreach (EventBooking eb in l_EventBooking)
            {

                MultiUser res = l_BookingNames.FirstOrDefault(f => f.MultiUserId == eb.MultiUserId);
                if (res != null)
                {
                    eb.Firstname = res.Firstname;
                }
            }
            // Rows follow first-name order. Bookings whose Firstname is still null are skipped, so
            // a booking with no matched name and no earlier name gets no row.
            foreach (EventBooking eb in l_EventBooking.OrderBy(o => o.Firstname))
            {
                if (eb.Firstname != null)
                {
                    MultiUser res = l_BookingNames.FirstOrDefault(f => f.MultiUserId == eb.MultiUserId);
                    // Adds the booking's name row. Every control for this row is placed at
                    // RowDefinitions.Count - 1, the index of the row just added.
                    g.RowDefinitions.Add(new RowDefinition { Height = new GridLength(1, GridUnitType.Auto) });
                    g.Children.Add(new Label
                    {
                        HorizontalOptions = LayoutOptions.Start,
                        VerticalOptions = LayoutOptions.Center,
                        TextColor = DataManager.Options.DarkText,
                        FontFamily = DataManager.Options.TextFamily,
                        FontSize = 16,
                        Text = res != null ? $"{res.Firstname} {res.Surname}" : "",
                        Margin = new Thickness(0, 0, 0, b_ReadOnly ? 10 : 0)
                    }, 0, g.RowDefinitions.Count - 1);

                    if (!b_ReadOnly)
                    {
                        #region Attended
                        // ClassId is the action and the booking id joined by '-', for example
                        // "Attended-42" or "Pass-42". Tap_RadioButtons_Tapped splits it at the '-'
                        // to find the action and the booking, and the opposite image is found by
                        // the shared "-42" ending.
                        Image img_RB_Register_Att = new Image
                        {
                            ClassId = b_Register ? "Attended-" + eb.EventBookingId : "Pass-" + eb.EventBookingId,
                            HorizontalOptions = LayoutOptions.Center,
                            WidthRequest = 22,
                            HeightRequest = 22,
                            VerticalOptions = LayoutOptions.Center,
                            Margin = new Thickness(0, 0, 0, 0),
                            Source = ImageSource.FromResource("Bravatec.Xamarin.Shell.Images.radio.png"),
                        };
                        // Both images of every row use the one shared recognizer.
                        img_RB_Register_Att.GestureRecognizers.Add(tap_RadioButtons);
                        g.Children.Add(img_RB_Register_Att, 1, g.RowDefinitions.Count - 1);
                        #endregion
                        #region Not Attended
                        Image img_RB_Register_NATT = new Image
                        {
                            ClassId = b_Register ? "Not Attended-" + eb.EventBookingId : "Fail-" + eb.EventBookingId,
                            HorizontalOptions = LayoutOptions.Center,
                            WidthRequest = 22,
                            HeightRequest = 22,
                            VerticalOptions = LayoutOptions.Center,
                            Margin = new Thickness(0, 0, 0, 0),
                            Source = ImageSource.FromResource("Bravatec.Xamarin.Shell.Images.radio.png"),
                        };
                        g.Children.Add(img_RB_Register_NATT, 2, g.RowDefinitions.Count - 1);
                        img_RB_Register_NATT.GestureRecognizers.Add(tap_RadioButtons);

                        // Sets the starting selection. In Register, Attended 1 selects the first
                        // image, 0 selects the second, and null selects neither. In Outcome,
                        // Passed 1 selects the first image; otherwise Failed 1 selects the second.
                        if (b_Register)
                        {
                            if (eb.Attended.HasValue)
                            {
                                if (eb.Attended == 1) { img_RB_Register_Att.Source = ImageSource.FromResource("Bravatec.Xamarin.Shell.Images.radioSel.png"); }
                                if (eb.Attended == 0) { img_RB_Register_NATT.Source = ImageSource.FromResource("Bravatec.Xamarin.Shell.Images.radioSel.png"); }
                            }
                        }
                        else
                        {
                            if (eb.Passed.HasValue && eb.Passed == 1) { img_RB_Register_Att.Source = ImageSource.FromResource("Bravatec.Xamarin.Shell.Images.radioSel.png"); }
                            else if (eb.Failed.HasValue && eb.Failed == 1) { img_RB_Register_NATT.Source = ImageSource.FromResource("Bravatec.Xamarin.Shell.Images.radioSel.png"); }
                        }
                        #endregion
                        #region Not Attended Reasoning
                        // A second row is added under the name row for the picker, so each
                        // editable booking uses two rows and the next booking starts below them.
                        g.RowDefinitions.Add(new RowDefinition { Height = new GridLength(1, GridUnitType.Auto) });

                        // The picker's ClassId is the bare booking id, which the tap handler uses
                        // to find it. It starts hidden and is shown only for bookings marked not
                        // attended in the Register view.
                        PickerExtended pe_NotAttending = new PickerExtended
                        {
                            ClassId = eb.EventBookingId.ToString(),
                            IsVisible = false,
                            HorizontalOptions = LayoutOptions.FillAndExpand,
                            VerticalOptions = LayoutOptions.Center,
                            TextColor = DataManager.Options.DarkText,

                            Margin = new Thickness(0, 0, 0, 10),
                            HeightRequest = 40,
                            Title = "Please give a Reason"
                        };
                        pe_NotAttending.PlaceholderTextColor = DataManager.Options.DarkText;

                        if (eb.Attended.HasValue && eb.Attended == 0 && b_Register)
                        {
                            pe_NotAttending.IsVisible = true;
                            // The saved reason is shown as the picker's title, so the earlier
                            // choice is visible while SelectedIndex stays -1.
                            pe_NotAttending.Title = eb.NotAttendingReason;
                        }

                        // Spans columns 0 to 2 (the end index 3 is exclusive) in the picker row
                        // alone.
                        g.Children.Add(pe_NotAttending, 0, 3, g.RowDefinitions.Count - 1, g.RowDefinitions.Count);

                        foreach (string st in l_NotAttendingReasons)
                        {
                            pe_NotAttending.Items.Add(st);
                        }

                        // Choosing a reason copies it onto the booking, sets CancelledDate to now
                        // and saves the booking. When the tap handler clears the picker the index
                        // becomes -1, and that change is skipped so nothing is saved for it.
                        pe_NotAttending.SelectedIndexChanged += (sender, e) =>
                        {
                            PickerExtended pe_Reasons = (PickerExtended)sender;

                            if (pe_NotAttending.SelectedIndex != -1)
                            {
                                string sl_NAreason = pe_NotAttending.Items[pe_NotAttending.SelectedIndex].ToString();
                                EventBooking eb_NotAttended = l_CurrentEventBooking.FirstOrDefault(f => f.EventBookingId.ToString() == pe_Reasons.ClassId);

                                eb_NotAttended.NotAttendingReason = sl_NAreason;
                                eb_NotAttended.CancelledDate = DateTime.Now;

                                UpdateEventBooking(eb_NotAttended);
                            }
                        };
                        #endregion
                    }
                    #region Horizontal Divider View
                    // The divider spans all three columns of the booking's last row and sits at
                    // its bottom edge: under the picker row on editable pages, under the name row
                    // on read-only ones.
                    g.Children.Add(
                         new BoxView
                         {
                             HeightRequest = 1,
                             HorizontalOptions = LayoutOptions.FillAndExpand,
                             VerticalOptions = LayoutOptions.End,
                             BackgroundColor = DataManager.Options.LightGrey
                         }, 0, 3, g.RowDefinitions.Count - 1
                        , g.RowDefinitions.Count);
                    #endregion
                }
            }
            // The grid is added even when no booking row was drawn, so the caption row still shows
            // above the message below.
            sl_Names.Children.Add(g);

            // This happens in the Outcome view when no booking has Attended equal to 1. The
            // Register view is drawn only when bookings exist.
            if (l_EventBooking.Count == 0)
            {
                sl_Names.Children.Add(new Label
                {
                    HorizontalOptions = LayoutOptions.Center,
                    VerticalOptions = LayoutOptions.Center,
                    TextColor = DataManager.Options.DarkText,
                    FontFamily = DataManager.Options.TextFamily,
                    FontAttributes = FontAttributes.Italic,
                    FontSize = 16,
                    Text = "No Confirmed Attendees",
                    Margin = new Thickness(0, 40, 0, 0)
                });
            }

            // Stopping the spinner here also makes the tab headers respond to taps again.
            ai_Loading.IsRunning = false;
            ai_Loading.IsVisible = false;
        }

        /// <summary>
        /// Toggles the tapped choice for a booking and saves it. Tapping a choice that is already
        /// selected clears it to null. Tapping the other choice sets it and deselects the opposite
        /// image. Part 0 of the ClassId names the choice and part 1 is the booking id, compared as
        /// a string.
        /// </summary>
        private void Tap_RadioButtons_Tapped(object sender, EventArgs e)
        {
            Image img_Sender = (Image)sender;
            string[] s_Names = img_Sender.ClassId.Split(new char[] { '-' }, StringSplitOptions.RemoveEmptyEntries).ToArray();
            EventBooking eb_Booking = l_CurrentEventBooking.FirstOrDefault(f => f.EventBookingId.ToString() == s_Names[1]);
            if (eb_Booking != null)
            {

                // The parent is DrawPage's grid, which also holds the other image and the picker
                // for this booking.
                Grid g_Parent = (Grid)img_Sender.Parent;
                // Finds the other radio image of the same booking by matching the booking id
                // that ends its ClassId and excluding the sender. This relies on both images
                // sitting in the sender's parent grid.
                Image img_Opposite = (Image)g_Parent.Children.First(f => f.GetType().ToString().EndsWith("Image") && f.ClassId.EndsWith("-" + s_Names[1]) && f.ClassId != img_Sender.ClassId);
                // Finds the booking's picker by its bare id. The Outcome view builds pickers as
                // well, only hidden, so this lookup also runs on Outcome taps.
                PickerExtended pe_NotAttendingReason = (PickerExtended)g_Parent.Children.First(f => f.GetType().ToString().EndsWith("PickerExtended") && f.ClassId == s_Names[1]);
             
                switch (s_Names[0])
                {
                    case "Attended":
                        if (eb_Booking.Attended.HasValue && eb_Booking.Attended.Value == 1)
                        {
                            eb_Booking.Attended = null;
                            img_Sender.Source = ImageSource.FromResource("Bravatec.Xamarin.Shell.Images.radio.png");
                        }
                        else
                        {
                            // Marking a booking attended removes any cancellation date and reason,
                            // and hides and clears its picker.
                            eb_Booking.Attended = 1;
                            eb_Booking.CancelledDate = null;
                            eb_Booking.NotAttendingReason = null;
                            img_Sender.Source = ImageSource.FromResource("Bravatec.Xamarin.Shell.Images.radioSel.png");
                            img_Opposite.Source = ImageSource.FromResource("Bravatec.Xamarin.Shell.Images.radio.png");
                            pe_NotAttendingReason.IsVisible = false;
                            pe_NotAttendingReason.SelectedItem = null;
                        }
                      
                        break;
                    // This ClassId prefix contains a space, not a '-', so the split still gives
                    // two parts.
                    case "Not Attended":
                        if (eb_Booking.Attended.HasValue && eb_Booking.Attended.Value == 0)
                        {
                            eb_Booking.Attended = null;
                            img_Sender.Source = ImageSource.FromResource("Bravatec.Xamarin.Shell.Images.radio.png");
                            pe_NotAttendingReason.IsVisible = false;
                            pe_NotAttendingReason.SelectedItem = null;
                        }
                        else
                        {
                            // Marking a booking not attended only reveals the picker. The reason
                            // and CancelledDate are saved later, when a reason is picked.
                            eb_Booking.Attended = 0;
                            img_Sender.Source = ImageSource.FromResource("Bravatec.Xamarin.Shell.Images.radioSel.png");
                            img_Opposite.Source = ImageSource.FromResource("Bravatec.Xamarin.Shell.Images.radio.png");

                            pe_NotAttendingReason.IsVisible = true;


                        }
                        break;
                    case "Pass":
                        if (eb_Booking.Passed.HasValue && eb_Booking.Passed.Value == 1)
                        {
                            eb_Booking.Passed = null;
                            img_Sender.Source = ImageSource.FromResource("Bravatec.Xamarin.Shell.Images.radio.png");
                        }
                        else
                        {
                            // Choosing Pass sets Failed to 0 rather than null, so the pair reads
                            // Passed 1, Failed 0. Fail does the reverse.
                            eb_Booking.Passed = 1;
                            eb_Booking.Failed = 0;
                            img_Sender.Source = ImageSource.FromResource("Bravatec.Xamarin.Shell.Images.radioSel.png");
                            img_Opposite.Source = ImageSource.FromResource("Bravatec.Xamarin.Shell.Images.radio.png");
                        }
                        break;
                    case "Fail":
                        if (eb_Booking.Failed.HasValue && eb_Booking.Failed.Value == 1)
                        {
                            eb_Booking.Failed = null;
                            img_Sender.Source = ImageSource.FromResource("Bravatec.Xamarin.Shell.Images.radio.png");
                        }
                        else
                        {
                            eb_Booking.Failed = 1;
                            eb_Booking.Passed = 0;
                            img_Sender.Source = ImageSource.FromResource("Bravatec.Xamarin.Shell.Images.radioSel.png");
                            img_Opposite.Source = ImageSource.FromResource("Bravatec.Xamarin.Shell.Images.radio.png");
                        }
                        break;
                }

                // Every tap, including one that clears a choice, sends the whole booking to be
                // saved.
                UpdateEventBooking(eb_Booking);
            }
        }

        /// <summary>
        /// Sends every field of the booking to Create_EventBooking, with EventBookingId included
        /// and the three dates sent as "datetime" parameters. The page does not change when the
        /// call completes.
        /// </summary>
        private void UpdateEventBooking(EventBooking eb_Update)
        {
            DataManager.DataAccess.CallProcedure(
                DataManager.SessionId,
                "Create_EventBooking",
                new List<Param>
                {
                        new Param("EventBookingId",eb_Update.EventBookingId),
                        new Param("EventCourseId",eb_Update.EventCourseId),
                        new Param("MultiUserId",eb_Update.MultiUserId),
                        new Param("BookingDate","datetime",eb_Update.BookingDate),
                        new Param("Attended",eb_Update.Attended),
                        new Param("Passed",eb_Update.Passed),
                        new Param("Failed",eb_Update.Failed),
                        new Param("CreateId",eb_Update.CreateId),
                        new Param("CreateDate","datetime",eb_Update.CreateDate),
                        new Param("AttendanceConfirmed",eb_Update.AttendanceConfirmed),
                        new Param("ExternalReference",eb_Update.ExternalReference),
                        new Param("NotAttendingReason",eb_Update.NotAttendingReason),
                        new Param("CertificateIssued",eb_Update.CertificateIssued),
                        new Param("CancelledDate","datetime",eb_Update.CancelledDate)
                },
                ar =>
                {
                    // The result list is read to finish the call, but its value is not used.
                    DataManager.DataAccess.GetList<CreateEventBookingResult>(ar);
                });
        }
    }
}
