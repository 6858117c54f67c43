/*
 * Shows one event date's details and draws the user's booking options once the service replies.
 * The constructor lays out the fixed details, then starts GetBooking, which stores the user's
 * booking in eb_Booking. When the parent Events page has any pending-approval setting on,
 * GetManagers runs next and fills the two manager lists. DrawBooking then runs on the main thread
 * and picks a single state to show: booked, pending, full or open. A Request Place tap goes to a
 * GenericPopUp when pending approvals are on, and otherwise books the user directly after a
 * confirmation.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Bravatec.Xamarin.Forms;
using Bravatec.Xamarin.Forms.Menu;
using Xamarin.Forms;

namespace Bravatec.Xamarin.Shell
{
    /// <summary>
    /// Page showing one event date: course, date, venue, trainer, organiser, cost, places and
    /// agenda, with its documents and what to expect. Below them it shows the user's booking and
    /// the way to get a place: cancel a booking (EventCancel), book directly, or, when the company
    /// uses pending approvals, ask a manager through GenericPopUp (and book staff when allowed).
    /// </summary>
    public class EventDetails : MenuContainerPage
    {
        #region Fields
        private DataManager DataManager;
        private Events p_ParentPage;
        private EventCourseNames ecn;
        /// <summary>
        /// Stays null until GetBooking's callback runs, and also when the user has no booking on
        /// this date; DrawBooking reads null as not booked.
        /// </summary>
        private EventBooking eb_Booking;
        /// <summary>
        /// Stays empty until DrawBooking clears it and fills it, so the fixed details show while
        /// the service calls are still running.
        /// </summary>
        private StackLayout sl_Booking;
        private ActivityIndicator ai_Loading;

        /// <summary>The event date shown.</summary>
        public Events_View ev;

        /// <summary>The managers at the user's site a pending request can go to.</summary>
        public List<MultiUser> l_SiteManagers = new List<MultiUser>();

        /// <summary>The head-office managers a pending request goes to when the site has none.</summary>
        public List<MultiUser> l_HOManagers = new List<MultiUser>();
        #endregion

        #region Constructor
        /// <summary>
        /// Builds the page for an event date of a course; parentPage is the Events page it came
        /// from (null from a pathway), whose pending-approval settings and pending requests apply.
        /// </summary>
        public EventDetails(DataManager dataManager, Events parentPage, EventCourseNames course, Events_View eventView) : base(false)
        {
            DataManager = dataManager;
            p_ParentPage = parentPage;
            ecn = course;
            ev = eventView;

            Title = DataManager.Options.EventLabelText + " Details";
            BackgroundColor = DataManager.Options.PageBackground;

            NavigationPage.SetHasBackButton(this, DataManager.Options.ShowNavbarButtons);
            NavigationPage.SetHasNavigationBar(this, DataManager.Options.ShowNavBarMenu);

            StackLayout sl_Body = new StackLayout { Padding = new Thickness(10, 15, 10, 10), Spacing = 8 };

            sl_Body.Children.Add(new Label { Text = ev.CourseName.ConvertUnicode(), FontSize = DataManager.Options.LargeTextSize + 4, FontAttributes = FontAttributes.Bold, TextColor = DataManager.Options.DarkText, HorizontalTextAlignment = TextAlignment.Center });

            AddDetail(sl_Body, "Date", DateText());
            // Only the address parts that are not blank are joined. For example, VenueName "Hall"
            // and Town "Leeds" with the rest blank gives "Hall, Leeds". If every part is blank the
            // string is empty, and AddDetail leaves the Venue heading out.
            AddDetail(sl_Body, "Venue", string.Join(", ", new[] { ev.VenueName, ev.Address1, ev.Address2, ev.Address3, ev.Town, ev.County, ev.Postcode }.Where(w => !string.IsNullOrWhiteSpace(w))));
            AddDetail(sl_Body, "Trainer", ev.Trainer);
            AddDetail(sl_Body, "Organiser", ev.Organiser);
            AddDetail(sl_Body, "Cost", ev.EventCost.HasValue ? ev.EventCost.Value.ToString("0.00") : null);
            // Free places are floored at zero, and a null TotalBookings counts as 0. For example,
            // MaxAttendees 20 with TotalBookings 23 gives "0 of 20 available". With no
            // MaxAttendees the Places detail is left out.
            AddDetail(sl_Body, "Places", ev.MaxAttendees.HasValue ? Math.Max(0, ev.MaxAttendees.Value - (ev.TotalBookings ?? 0)) + " of " + ev.MaxAttendees.Value + " available" : null);
            AddDetail(sl_Body, "Agenda", ev.Agenda.ConvertUnicode());

            // ecn can be null, so the button appears only when a course is known and its text is
            // not blank.
            if (ecn != null && !string.IsNullOrWhiteSpace(ecn.What_To_Expect))
            {
                BackgroundButton btn_WhatToExpect = CreateButton("What to Expect");
                btn_WhatToExpect.Clicked += (sender, e) => Navigation.PushAsync(new GenericPopUp(DataManager, null, "What to Expect", ecn.What_To_Expect));
                sl_Body.Children.Add(btn_WhatToExpect);
            }

            BackgroundButton btn_Documents = CreateButton("Documents");
            btn_Documents.Clicked += (sender, e) => Navigation.PushAsync(new EventDocuments(DataManager, ev));
            sl_Body.Children.Add(btn_Documents);

            sl_Booking = new StackLayout { Spacing = 8, Margin = new Thickness(0, 10, 0, 0) };
            sl_Body.Children.Add(sl_Booking);

            // Keeps spinning until DrawBooking hides it.
            ai_Loading = new ActivityIndicator { IsVisible = true, IsRunning = true, WidthRequest = 30, HeightRequest = 30, HorizontalOptions = LayoutOptions.Center };
            sl_Body.Children.Add(ai_Loading);

            Content = new ScrollView { Content = sl_Body };

            // Runs last, after sl_Booking and ai_Loading are assigned, because the callbacks'
            // DrawBooking uses both.
            GetBooking();
        }
        #endregion

        #region Layout
        /// <summary>
        /// The date and time, with the end time (or end date when it ends on another day).
        /// </summary>
        private string DateText()
        {
            // With no start date the end date is ignored as well.
            if (!ev.EventDate.HasValue)
            {
                return "To be confirmed";
            }

            string s_Date = ev.EventDate.Value.ToString("dddd d MMMM yyyy, HH:mm");
            if (ev.EventEndDate.HasValue)
            {
                // An end on the same day adds only the time, as in ", 09:00 - 17:00". An end on
                // another day repeats the full date format after the dash.
                s_Date += " - " + ev.EventEndDate.Value.ToString(ev.EventEndDate.Value.Date == ev.EventDate.Value.Date ? "HH:mm" : "dddd d MMMM yyyy, HH:mm");
            }

            return s_Date;
        }

        /// <summary>
        /// Adds a heading and its text; a detail with no text is left out.
        /// </summary>
        private void AddDetail(StackLayout sl_Parent, string s_Heading, string s_Text)
        {
            // A null or whitespace text drops the heading too, so optional fields disappear rather
            // than showing an empty heading.
            if (string.IsNullOrWhiteSpace(s_Text))
            {
                return;
            }

            sl_Parent.Children.Add(new Label { Text = s_Heading + ":", FontSize = DataManager.Options.SecondaryTextSize, FontAttributes = FontAttributes.Bold, TextColor = DataManager.Options.DarkText });
            sl_Parent.Children.Add(new Label { Text = s_Text, FontSize = DataManager.Options.SecondaryTextSize, TextColor = DataManager.Options.DarkText });
        }

        private BackgroundButton CreateButton(string s_Text)
        {
            return new BackgroundButton
            {
                Text = s_Text,
                FontFamily = DataManager.Options.TextFamily,
                FontSize = DataManager.Options.LargeTextSize,
                FontAttributes = FontAttributes.Bold,
                BackgroundColor = DataManager.Options.MainButtonBackground,
                TextColor = DataManager.Options.MainButtonText,
                CornerRadius = DataManager.Options.MainButtonBorders
            };
        }

        private void AddBookingText(string s_Text)
        {
            sl_Booking.Children.Add(new Label { Text = s_Text, FontSize = DataManager.Options.SecondaryTextSize, FontAttributes = FontAttributes.Italic, TextColor = DataManager.Options.DarkText, HorizontalTextAlignment = TextAlignment.Center });
        }
        #endregion

        #region Loading
        /// <summary>
        /// Loads the user's booking on this date, then (with pending approvals on) the managers a
        /// request can go to, then draws the booking part.
        /// </summary>
        private void GetBooking()
        {
            DataManager.DataAccess.CallProcedure(DataManager.SessionId, "GetEventBookings", new List<Param>
            {
                new Param("EventCourseId", ev.EventCourseId),
                new Param("MultiUserId", DataManager.MultiUser.MultiUserId)
            }, (result) =>
            {
                try
                {
                    // GetEventBookings is filtered to the current user. FirstOrDefault leaves
                    // eb_Booking null when no row matches.
                    eb_Booking = DataManager.DataAccess.GetList<EventBooking>(result).FirstOrDefault(f => f.MultiUserId == DataManager.MultiUser.MultiUserId);

                    // Any of the three pending settings needs the manager lists first. A null
                    // parent, as from a pathway, draws straight away.
                    if (p_ParentPage != null && (p_ParentPage.b_PendingMulti || p_ParentPage.b_PendingMultiBookingForm || p_ParentPage.b_PendingMultiBookingFormBookStaff))
                    {
                        GetManagers();
                    }
                    else
                    {
                        // The service callback can run off the UI thread, so drawing is marshalled
                        // to the main thread.
                        Device.BeginInvokeOnMainThread(DrawBooking);
                    }
                }
                catch (Exception ex)
                {
                    // On an exception the fault handler gets it and DrawBooking is not called.
                    DataManager.GenericFaultHandling(ex);
                }
            });
        }

        /// <summary>
        /// The managers are the company's active admins: those at the user's site, and those with
        /// no site (head office).
        /// </summary>
        private void GetManagers()
        {
            DataManager.DataAccess.CallProcedure(DataManager.SessionId, "GetMultiUsers", new List<Param>
            {
                new Param("MultiId", DataManager.MultiUser.MultiId),
                new Param("Active", 1)
            }, (result) =>
            {
                try
                {
                    // Only active admins of the user's company are kept, and the user is excluded
                    // even if they are an admin.
                    List<MultiUser> l_Managers = DataManager.DataAccess.GetList<MultiUser>(result)
                        .Where(w => w.Admin == 1 && w.MultiUserId != DataManager.MultiUser.MultiUserId).ToList();

                    // A site manager needs a non-zero SiteId equal to the user's. An admin with a
                    // different non-zero SiteId lands in neither list.
                    l_SiteManagers = l_Managers.Where(w => w.SiteId.HasValue && w.SiteId != 0 && w.SiteId == DataManager.MultiUser.SiteId).ToList();
                    // A null or 0 SiteId counts as head office.
                    l_HOManagers = l_Managers.Where(w => !w.SiteId.HasValue || w.SiteId == 0).ToList();

                    // Both lists are assigned before drawing, so they are filled by the time any
                    // button that opens a GenericPopUp exists.
                    Device.BeginInvokeOnMainThread(DrawBooking);
                }
                catch (Exception ex)
                {
                    DataManager.GenericFaultHandling(ex);
                }
            });
        }

        private void DrawBooking()
        {
            ai_Loading.IsVisible = false;
            ai_Loading.IsRunning = false;
            // Clearing first means a repeated call replaces the booking part instead of adding to
            // it.
            sl_Booking.Children.Clear();

            int i_Me = DataManager.MultiUser.MultiUserId;
            // A booking counts only if it is not cancelled and has no not-attending reason. A
            // cancelled booking falls through to the other states.
            bool b_Booked = eb_Booking != null && !eb_Booking.CancelledDate.HasValue && string.IsNullOrWhiteSpace(eb_Booking.NotAttendingReason);
            // Pending means a request for this date by this user that neither the manager nor the
            // organiser has rejected. Without a parent page it is never pending.
            bool b_Pending = p_ParentPage != null && p_ParentPage.l_CurrentPendingBookings.Any(a => a.EventCourseId == ev.EventCourseId && a.MultiUserId == i_Me && !a.ManagerRejectedDate.HasValue && !a.OrganiserRejectedDate.HasValue);
            // The date is full when bookings reach the maximum, for example 20 of 20. A null total
            // counts as 0, and with no MaxAttendees the date is never full.
            bool b_Full = ev.MaxAttendees.HasValue && (ev.TotalBookings ?? 0) >= ev.MaxAttendees.Value;

            // The checks run in order, so a booking outranks a pending request, and both outrank a
            // full date. Only when none apply is Request Place offered.
            if (b_Booked)
            {
                AddBookingText("You are booked on this " + DataManager.Options.EventLabelText + ".");

                BackgroundButton btn_Cancel = CreateButton("Cancel Booking");
                btn_Cancel.Clicked += (sender, e) => Navigation.PushAsync(new EventCancel(DataManager, ev));
                sl_Booking.Children.Add(btn_Cancel);
            }
            else if (b_Pending)
            {
                AddBookingText("Your request for a place is awaiting approval.");
            }
            else if (b_Full)
            {
                AddBookingText("This " + DataManager.Options.EventLabelText + " is fully booked.");
            }
            else
            {
                BackgroundButton btn_Request = CreateButton("Request Place");
                btn_Request.Clicked += Btn_Request_Clicked;
                sl_Booking.Children.Add(btn_Request);
            }

            // Book Staff is added whatever the user's own booking state is, including booked or
            // full.
            if (p_ParentPage != null && p_ParentPage.b_PendingMultiBookingFormBookStaff)
            {
                BackgroundButton btn_BookStaff = CreateButton("Book Staff");
                // Type 2 passes this page to the popup, like the type 0 and 1 requests do.
                btn_BookStaff.Clicked += (sender, e) => Navigation.PushAsync(new GenericPopUp(DataManager, this, "Book Staff", null, 2));
                sl_Booking.Children.Add(btn_BookStaff);
            }
        }
        #endregion

        #region Booking
        /// <summary>
        /// "Pending system only" asks one of the event's managers (GenericPopUp type 0); the
        /// booking-form settings search for the line manager (type 1); without pending approvals
        /// the user is booked directly.
        /// </summary>
        private async void Btn_Request_Clicked(object sender, EventArgs e)
        {
            // b_PendingMulti is tested first, so it decides the popup type when several settings
            // are on.
            if (p_ParentPage != null && p_ParentPage.b_PendingMulti)
            {
                await Navigation.PushAsync(new GenericPopUp(DataManager, this, "Request Place", null, 0));
            }
            else if (p_ParentPage != null && (p_ParentPage.b_PendingMultiBookingForm || p_ParentPage.b_PendingMultiBookingFormBookStaff))
            {
                await Navigation.PushAsync(new GenericPopUp(DataManager, this, "Request Place", null, 1));
            }
            else if (await DisplayAlert("Request Place", "Would you like to book a place on this " + DataManager.Options.EventLabelText + "?", "Yes", "No"))
            {
                ((Button)sender).IsEnabled = false;

                DataManager.DataAccess.CallProcedure(DataManager.SessionId, "Create_EventBooking", new List<Param>
                {
                    new Param("EventBookingId", 0),
                    new Param("EventCourseId", ev.EventCourseId),
                    new Param("MultiUserId", DataManager.MultiUser.MultiUserId),
                    new Param("BookingDate", "datetime", DateTime.Now),
                    new Param("CreateId", DataManager.MultiUser.MultiUserId),
                    new Param("CreateDate", "datetime", DateTime.Now),
                    new Param("ExternalReference", null),
                    new Param("NotAttendingReason", null)
                }, BookingCompleted);
            }
        }

        private void BookingCompleted(IAsyncResult result)
        {
            try
            {
                // The result is read only so that a service fault throws into the catch; its value
                // is not used.
                DataManager.DataAccess.GetList<CreateEventBookingResult>(result);

                Device.BeginInvokeOnMainThread(async () =>
                {
                    await DisplayAlert("Booked", "You have been booked on this " + DataManager.Options.EventLabelText + ".", "OK");
                    // After the alert is closed, the navigation stack returns to its root page.
                    await Navigation.PopToRootAsync();
                });
            }
            catch (Exception ex)
            {
                // On failure no Booked alert is shown and the page stays open.
                DataManager.GenericFaultHandling(ex);
            }
        }
        #endregion
    }
}
