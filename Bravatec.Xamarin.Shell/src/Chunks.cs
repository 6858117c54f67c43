/*
 * Records attendance for a chosen chunk in several steps. The constructor builds the form with the
 * picker and both buttons disabled and asks the service for the company's events.
 * GetChunksCompleted then fills the picker on the main thread. Picking a chunk resets the
 * attendees to add and reloads its bookings, which sets the attended count. SelectAttendees gets
 * this page itself and works through its public fields. Submit saves one booking per attendee in a
 * chain of callbacks, then reloads the bookings, and ShowLoading keeps the buttons disabled
 * whenever a call is running or no chunk is chosen.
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
    /// The "Chunks" page: records who attended a chunk (a short training session, held as an event
    /// of the company). The user picks the chunk, sees how many are booked on it, adds attendees
    /// from the staff of the chunk's site (SelectAttendees) and submits them as attended bookings.
    /// </summary>
    public class Chunks : MenuContainerPage
    {
        #region Fields
        private DataManager DataManager;
        private PickerExtended p_Chunk;
        private BackgroundButton btn_SelectAttendees, btn_Submit;
        private ActivityIndicator ai_Loading;
        private List<Events_View> l_Chunks = new List<Events_View>();
        /// <summary>
        /// Null until a chunk is picked; ShowLoading reads it to keep both buttons disabled before
        /// then, and the booking calls take its EventCourseId.
        /// </summary>
        private Events_View ev_Chunk;

        /// <summary>The number of attendees: those booked plus those to add.</summary>
        public Entry e_Attended;

        /// <summary>The bookings the chosen chunk already has.</summary>
        public List<EventBooking> l_AllAttendees = new List<EventBooking>();

        /// <summary>The attendees picked on SelectAttendees, saved on Submit.</summary>
        public List<EventBooking> l_AttendeesToAdd = new List<EventBooking>();

        /// <summary>The chosen chunk's external reference: the site whose staff can attend.</summary>
        public string s_ExternalRef;
        #endregion

        #region Constructor
        /// <summary>
        /// Builds the page and loads the company's events to choose the chunk from.
        /// </summary>
        public Chunks(DataManager dataManager) : base(false)
        {
            DataManager = dataManager;

            // Uses the "Chunks" entry of the options' page titles when there is one, else the
            // literal "Chunks".
            Title = DataManager.Options.PageTitles != null && DataManager.Options.PageTitles.Keys.Contains("Chunks") ? DataManager.Options.PageTitles["Chunks"] : "Chunks";
            BackgroundColor = DataManager.Options.PageBackground;

            NavigationPage.SetHasBackButton(this, DataManager.Options.ShowNavbarButtons);
            NavigationPage.SetHasNavigationBar(this, DataManager.Options.ShowNavBarMenu);

            StackLayout sl_Body = new StackLayout { Padding = new Thickness(10, 20, 10, 10), Spacing = 15 };

            sl_Body.Children.Add(new Label { Text = "Chunk:", TextColor = DataManager.Options.DarkText, FontSize = DataManager.Options.SecondaryTextSize });
            // Stays disabled until GetChunksCompleted has added the chunks, so no index can be
            // chosen before l_Chunks is filled.
            p_Chunk = new PickerExtended { Title = "Please select a chunk", TextColor = DataManager.Options.DarkText, IsEnabled = false };
            p_Chunk.SelectedIndexChanged += P_Chunk_SelectedIndexChanged;
            sl_Body.Children.Add(p_Chunk);

            StackLayout sl_Attended = new StackLayout { Orientation = StackOrientation.Horizontal, Spacing = 10 };
            sl_Attended.Children.Add(new Image { Source = ImageSource.FromResource("Bravatec.Xamarin.Shell.Images.Chunks_Attendees_Blue.png"), HeightRequest = 20, WidthRequest = 20, VerticalOptions = LayoutOptions.Center });
            sl_Attended.Children.Add(new Label { Text = "Attended:", TextColor = DataManager.Options.DarkText, FontSize = DataManager.Options.SecondaryTextSize, VerticalOptions = LayoutOptions.Center });
            // Read-only; only GetAttendees writes it, with the bookings count plus the count still
            // to add.
            e_Attended = new Entry { Text = "0", IsReadOnly = true, TextColor = DataManager.Options.DarkText, HorizontalOptions = LayoutOptions.FillAndExpand };
            sl_Attended.Children.Add(e_Attended);
            sl_Body.Children.Add(sl_Attended);

            btn_SelectAttendees = CreateButton("Select Attendees");
            // Passes this page, so the attendee page can reach the public fields: the site
            // reference, the existing bookings and the list to add to.
            btn_SelectAttendees.Clicked += (sender, e) => Navigation.PushAsync(new SelectAttendees(DataManager, this));
            sl_Body.Children.Add(btn_SelectAttendees);

            btn_Submit = CreateButton("Submit");
            btn_Submit.Clicked += Btn_Submit_Clicked;
            sl_Body.Children.Add(btn_Submit);

            // Shown from the start because the chunk list is already loading; GetChunksCompleted
            // hides it.
            ai_Loading = new ActivityIndicator { IsVisible = true, IsRunning = true, WidthRequest = 30, HeightRequest = 30, HorizontalOptions = LayoutOptions.Center };
            sl_Body.Children.Add(ai_Loading);

            Content = new ScrollView { Content = sl_Body };

            // The callback does its UI work through BeginInvokeOnMainThread, since it touches the
            // picker and buttons.
            DataManager.DataAccess.CallProcedure(DataManager.SessionId, "Get_Event_Details", new List<Param>
            {
                new Param("MultiId", DataManager.MultiUser.MultiId)
            }, GetChunksCompleted);
        }

        /// <summary>
        /// Buttons start disabled; only ShowLoading(false) with a chunk chosen enables them.
        /// </summary>
        private BackgroundButton CreateButton(string s_Text)
        {
            return new BackgroundButton
            {
                Text = s_Text,
                IsEnabled = false,
                FontFamily = DataManager.Options.TextFamily,
                FontSize = DataManager.Options.LargeTextSize,
                FontAttributes = FontAttributes.Bold,
                BackgroundColor = DataManager.Options.MainButtonBackground,
                TextColor = DataManager.Options.MainButtonText,
                CornerRadius = DataManager.Options.MainButtonBorders
            };
        }
        #endregion

        #region Loading
        private void GetChunksCompleted(IAsyncResult result)
        {
            try
            {
                // Newest first; events with no date sort last, because a null nullable date orders
                // below any value.
                l_Chunks = DataManager.DataAccess.GetList<Events_View>(result).OrderByDescending(o => o.EventDate).ToList();

                Device.BeginInvokeOnMainThread(() =>
                {
                    // Items are added in l_Chunks order, so a picker index is also an index into
                    // l_Chunks.
                    foreach (Events_View ev in l_Chunks)
                    {
                        p_Chunk.Items.Add(ChunkName(ev));
                    }

                    p_Chunk.IsEnabled = true;
                    ShowLoading(false);
                });
            }
            catch (Exception ex)
            {
                DataManager.GenericFaultHandling(ex);
            }
        }

        private static string ChunkName(Events_View ev)
        {
            // Shows the course name, then " - " and the date as day, short month, year and 24-hour
            // time; an event with no date shows only the name.
            return ev.CourseName.ConvertUnicode() + (ev.EventDate.HasValue ? " - " + ev.EventDate.Value.ToString("d MMM yyyy HH:mm") : "");
        }

        /// <summary>
        /// A new chunk starts with its existing bookings and nobody to add.
        /// </summary>
        private void P_Chunk_SelectedIndexChanged(object sender, EventArgs e)
        {
            // The index is -1 when nothing is selected, and that case has no chunk to index.
            if (p_Chunk.SelectedIndex < 0)
            {
                return;
            }

            ev_Chunk = l_Chunks[p_Chunk.SelectedIndex];
            s_ExternalRef = ev_Chunk.ExternalReference;
            // Cleared before the reload so attendees picked for the previous chunk are neither
            // counted nor saved against this one.
            l_AttendeesToAdd.Clear();
            GetAttendees();
        }

        private void GetAttendees()
        {
            // Also disables both buttons, so neither can be used while the bookings are being
            // replaced.
            ShowLoading(true);

            DataManager.DataAccess.CallProcedure(DataManager.SessionId, "GetEventBookings", new List<Param>
            {
                new Param("EventCourseId", ev_Chunk.EventCourseId)
            }, (result) =>
            {
                try
                {
                    l_AllAttendees = DataManager.DataAccess.GetList<EventBooking>(result);

                    Device.BeginInvokeOnMainThread(() =>
                    {
                        // For example, 5 existing bookings and 0 to add show "5"; after a submit
                        // the new bookings are among the 5 and the list to add is empty.
                        e_Attended.Text = (l_AllAttendees.Count + l_AttendeesToAdd.Count).ToString();
                        ShowLoading(false);
                    });
                }
                catch (Exception ex)
                {
                    DataManager.GenericFaultHandling(ex);
                }
            });
        }

        private void ShowLoading(bool b_Loading)
        {
            ai_Loading.IsVisible = b_Loading;
            ai_Loading.IsRunning = b_Loading;
            // Both buttons need no call running and a chosen chunk.
            btn_SelectAttendees.IsEnabled = !b_Loading && ev_Chunk != null;
            btn_Submit.IsEnabled = !b_Loading && ev_Chunk != null;
        }
        #endregion

        #region Submitting
        private void Btn_Submit_Clicked(object sender, EventArgs e)
        {
            // With no one to add, the user is only told so, and nothing is sent and the loader
            // stays off.
            if (l_AttendeesToAdd.Count == 0)
            {
                DisplayAlert("Notice", "Please select the attendees to add.", "Close");
                return;
            }

            // Disabling the buttons for the whole chain stops a second tap from starting a second
            // chain over the same list.
            ShowLoading(true);
            SaveNextAttendee();
        }

        /// <summary>
        /// Saves the attendees one at a time as attended bookings of the chunk, taking the first of
        /// the list each time; once none are left the chunk's bookings are loaded again.
        /// </summary>
        private void SaveNextAttendee()
        {
            // End of the chain, reached once every attendee is saved; the success alert is awaited
            // before the bookings are reloaded.
            if (l_AttendeesToAdd.Count == 0)
            {
                Device.BeginInvokeOnMainThread(async () =>
                {
                    await DisplayAlert("Success", "The attendees have been saved.", "OK");
                    GetAttendees();
                });
                return;
            }

            // Always saves the first entry; it is removed only after its call succeeds, so the
            // entry at the front is the one in flight.
            DataManager.DataAccess.CallProcedure(DataManager.SessionId, "Create_EventBooking", new List<Param>
            {
                new Param("EventBookingId", 0),
                new Param("EventCourseId", ev_Chunk.EventCourseId),
                new Param("MultiUserId", l_AttendeesToAdd[0].MultiUserId),
                new Param("BookingDate", "datetime", DateTime.Now),
                new Param("AttendanceConfirmed", 1),
                new Param("Attended", 1),
                new Param("CreateId", DataManager.MultiUser.MultiUserId),
                new Param("CreateDate", "datetime", DateTime.Now),
                new Param("ExternalReference", s_ExternalRef),
                new Param("NotAttendingReason", null)
            }, (result) =>
            {
                try
                {
                    DataManager.DataAccess.GetList<CreateEventBookingResult>(result);

                    Device.BeginInvokeOnMainThread(() =>
                    {
                        // Removal and the next call happen on the main thread, one booking at a
                        // time. For example, 3 attendees make 3 calls, then the success alert.
                        l_AttendeesToAdd.RemoveAt(0);
                        SaveNextAttendee();
                    });
                }
                catch (Exception ex)
                {
                    // A failed save ends the chain; the failed attendee and those after it stay in
                    // the list, and the buttons become usable again.
                    Device.BeginInvokeOnMainThread(() => ShowLoading(false));
                    DataManager.GenericFaultHandling(ex);
                }
            });
        }
        #endregion
    }
}
