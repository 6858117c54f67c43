/*
 * Shows either a page of supplied HTML text, when no event details are given, or a form that lets
 * the current user request or make a booking on the given event. The pending type picks the mode.
 * Mode 0 offers the event's site managers, or its HO managers when there are none, in a picker.
 * Mode 1 searches users on the server as the user types, and mode 2 filters a list of the user's
 * descendants loaded when the page opens. Typing starts a polling timer that waits for the text to
 * settle before searching, and a pick or a tap stores the chosen person and enables Submit. Submit
 * creates a pending request (modes 0 and 1) or a confirmed booking (mode 2), and the completion
 * handler sends an in-app message, maybe an email, then alerts and pops to the navigation root on
 * the main thread.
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
    /// The page is built entirely in the constructor; everything after that runs through the event
    /// handlers and server callbacks wired up there, which share the fields below.
    /// </summary>
    public class GenericPopUp : MenuContainerPage
    {
        private DataManager DataManager;
        private EventDetails ed_Parent;
        private Picker p_LineManager;
        /// <summary>
        /// Manager chosen in the picker, resolved from the displayed name; a default pair (null
        /// Value, Key 0) means no valid manager is picked.
        /// </summary>
        private KeyValuePair<int, string> kvp_Manager;
        /// <summary>
        /// Id/name pairs for each manager added to the picker, in the same order as the picker
        /// items after the placeholder at index 0.
        /// </summary>
        private List<KeyValuePair<int, string>> l_ManagerIds = new List<KeyValuePair<int, string>>();
        private BackgroundButton btn_Submit;
        private BackgroundButton btn_Cancel;
        private Entry e_Search;
        /// <summary>
        /// Text seen at the last timer tick; compared with the entry text to tell whether the user
        /// is still typing.
        /// </summary>
        private string s_SearchTerm = "";
        /// <summary>
        /// Set while a search timer is ticking, so further keystrokes do not start a second timer.
        /// </summary>
        private bool b_SearchTimerRunning;
        /// <summary>
        /// Time of the last detected text change; the search fires once this is more than half a
        /// second old.
        /// </summary>
        private DateTime dt_SearchTime = DateTime.Now;
        /// <summary>
        /// Set while a search is in progress (a server call in mode 1), so a settled term does not
        /// start another search on top of it.
        /// </summary>
        private bool b_SearchQueryRunning;
        private ActivityIndicator ai_Loading;
        private Label lbl_LineManagerName;
        private ListView lv_List;
        /// <summary>
        /// In mode 2 this holds the descendants loaded when the page opens and is filtered locally;
        /// in mode 1 it is replaced by each server search result.
        /// </summary>
        private List<MultiUserSummary> l_Users = new List<MultiUserSummary>();
        /// <summary>
        /// Rows currently shown by the local filter, de-duplicated by user id.
        /// </summary>
        private List<MultiUserSummary> l_DrawUsers = new List<MultiUserSummary>();
        /// <summary>
        /// Bookings already on the event, used in mode 2 to refuse booking the same user twice.
        /// </summary>
        private List<EventBooking> l_ExistingBookings = new List<EventBooking>();
        /// <summary>
        /// 0 = pick a manager from the event's lists, 1 = search managers on the server, 2 = book a
        /// member of staff from the descendants list; any other value builds only the labels and
        /// buttons and leaves Submit disabled.
        /// </summary>
        private int i_PendingType;
        /// <summary>
        /// Person tapped in the list: the booked user in mode 2, and in mode 1 the manager who
        /// receives the request and message, taking precedence over kvp_Manager.
        /// </summary>
        private MultiUserSummary mus_StaffDescendant;
        /// <summary>
        /// Last colour handed out by AlternatingRowColour.
        /// </summary>
        private Color c_AlternatingRowColour;

        /// <summary>
        /// A null ed_P turns the page into a plain HTML viewer of s_Text; otherwise s_Text is
        /// unused and the booking form is built for ed_P's event, in the mode given by i_PType.
        /// </summary>
        public GenericPopUp(DataManager dataManager, EventDetails ed_P, string s_Title, string s_Text, int i_PType = 0) : base(false)
        {
            DataManager = dataManager;
            ed_Parent = ed_P;
            i_PendingType = i_PType;

            Title = s_Title;
            BackgroundColor = DataManager.Options.PageBackground;
            if (DataManager.Options.BackgroundImage != null)
            {
                BackgroundImage = DataManager.Options.BackgroundImage;
            }
            NavigationPage.SetHasNavigationBar(this, DataManager.Options.ShowNavBarMenu);
            NavigationPage.SetHasBackButton(this, DataManager.Options.ShowNavbarButtons);

            Grid grid = new Grid()
            {
                BackgroundColor = DataManager.Options.PageBackground
            };
            Grid priorEvent = new Grid()
            {
                Padding = new Thickness(5, 10),
            };

            // With no event, the text is wrapped into an HTML document and shown in a web view
            // that fills a single star row.
            if (ed_P == null)
            {
                priorEvent.RowDefinitions.Add(new RowDefinition() { Height = new GridLength(1, GridUnitType.Star) });
                // Android and Windows get a web view with a fixed 500 height request; other
                // platforms use the auto-height variant so the view sizes itself to its content.
                if (Device.OS == TargetPlatform.Android || Device.OS == TargetPlatform.Windows)
                {
                    // One branding name gets a white backing behind the web view.
                    if (DataManager.Options.BrandingName == "Loungers")
                    {
                        priorEvent.BackgroundColor = Color.White;
                    }
                    MyWebView myWebView_FalseCourse = new MyWebView()
                    {
                        HorizontalOptions = LayoutOptions.CenterAndExpand,
                        VerticalOptions = LayoutOptions.CenterAndExpand,
                        Source = new HtmlWebViewSource()
                        {
                            Html = "<html><head><style type=\"text/css\">html, body { background:" + Color.White + "; }</style></head><body>" + s_Text + "</body></html>"
                        },
                        HeightRequest = 500
                    };
                    // On Windows the fixed-height view is also stretched to fill its cell in both
                    // directions.
                    if (Device.OS == TargetPlatform.Windows)
                    {
                        myWebView_FalseCourse.HorizontalOptions = LayoutOptions.FillAndExpand;
                        myWebView_FalseCourse.VerticalOptions = LayoutOptions.FillAndExpand;
                    }
                    priorEvent.Children.Add(myWebView_FalseCourse);
                }
                else
                {
                    MyWebViewAutoHeight myWebView_FalseCourse = new MyWebViewAutoHeight()
                    {
                        Source = new HtmlWebViewSource()
                        {
                            Html = "<html><head><style type=\"text/css\">html, body { background:" + Color.White + "; }</style></head><body>" + s_Text + "</body></html>"
                        }
                    };
                    priorEvent.Children.Add(myWebView_FalseCourse);
                }
            }
            else
            {
                // An auto row lets the outer grid size to the form instead of stretching as in the
                // HTML case.
                priorEvent.RowDefinitions.Add(new RowDefinition() { Height = new GridLength(1, GridUnitType.Auto) });

                // Four rows: a 40-unit page label, a star row for the chosen-person label, an auto
                // row for the picker or the search entry, list and spinner, and a 50-unit row for
                // the buttons.
                Grid actualEvent = new Grid() { RowSpacing = 10, VerticalOptions = LayoutOptions.FillAndExpand };
                actualEvent.RowDefinitions.Add(new RowDefinition() { Height = new GridLength(40, GridUnitType.Absolute) });
                actualEvent.RowDefinitions.Add(new RowDefinition() { Height = new GridLength(1, GridUnitType.Star) });
                actualEvent.RowDefinitions.Add(new RowDefinition() { Height = new GridLength(1, GridUnitType.Auto) });
                actualEvent.RowDefinitions.Add(new RowDefinition() { Height = new GridLength(50, GridUnitType.Absolute) });

                // Submit starts disabled and is enabled only by a valid picker choice or a list
                // tap.
                btn_Submit = new BackgroundButton()
                {
                    IsEnabled = false,
                    FontFamily = DataManager.Options.TextFamily,
                    FontSize = DataManager.Options.LargeTextSize,
                    FontAttributes = FontAttributes.Bold,
                    Text = "Submit",
                    BackgroundColor = DataManager.Options.MainButtonBackground,
                    TextColor = DataManager.Options.MainButtonText,
                    BorderRadius = DataManager.Options.MainButtonBorders
                };
                btn_Cancel = new BackgroundButton()
                {
                    FontFamily = DataManager.Options.TextFamily,
                    FontSize = DataManager.Options.LargeTextSize,
                    FontAttributes = FontAttributes.Bold,
                    Text = "Cancel",
                    BackgroundColor = DataManager.Options.MainButtonBackground,
                    TextColor = DataManager.Options.MainButtonText,
                    BorderRadius = DataManager.Options.MainButtonBorders
                };

                // Mode 2 asks for a staff member; the other modes ask for a line manager.
                string s_PageLabel = "Please select your line manager:";
                if (i_PendingType == 2) { s_PageLabel = "Please select a member of staff:"; }
                actualEvent.Children.Add(new Label()
                {
                    Text = s_PageLabel,
                    TextColor = dataManager.Options.DarkText,
                    FontSize = 18,
                    HorizontalOptions = LayoutOptions.Center,
                    VerticalOptions = LayoutOptions.Center
                });

                // The mode 1 and 2 labels end with ": ", and Lv_List_ItemTapped relies on that
                // trailing space when it cuts the label back before adding a name; mode 0 has no
                // list, so its label is never cut.
                string s_ManagerLabel = "* Line Manager Name:";
                if (i_PendingType == 1) { s_ManagerLabel = "* Line Manager: "; }
                if (i_PendingType == 2) { s_ManagerLabel = "* Staff Member: "; }
                lbl_LineManagerName = new Label()
                {
                    Text = s_ManagerLabel,
                    TextColor = dataManager.Options.DarkText,
                    FontSize = 18,
                    HorizontalOptions = LayoutOptions.Start,
                    VerticalOptions = LayoutOptions.Center
                };
                actualEvent.Children.Add(lbl_LineManagerName, 0, 1);

                p_LineManager = new Picker()
                {
                    BackgroundColor = Color.FromHex("F2F2F3"),
                    HeightRequest = 40,
                    VerticalOptions = LayoutOptions.Start,
                    TextColor = DataManager.Options.DarkText
                };
                // Index 0 is a placeholder, so picker item i (i ≥ 1) matches l_ManagerIds[i - 1];
                // the handler, though, looks managers up by name, not by index.
                p_LineManager.Items.Add("-- Please Select --");
                p_LineManager.SelectedIndexChanged += P_LineManager_SelectedIndexChanged;
                // Mode 0 fills the picker from the site managers and falls back to the HO managers
                // only when there are no site managers at all; with neither, a notice replaces the
                // picker.
                if (i_PendingType == 0)
                {
                    if (ed_P.l_SiteManagers.Count > 0)
                    {
                        foreach (MultiUser MU in ed_P.l_SiteManagers)
                        {
                            l_ManagerIds.Add(new KeyValuePair<int, string>(MU.MultiUserId, MU.Firstname + " " + MU.Surname));
                            p_LineManager.Items.Add(MU.Firstname + " " + MU.Surname);
                        }
                        // Selecting the placeholder raises SelectedIndexChanged; no manager has
                        // that name, so the handler leaves Submit disabled.
                        p_LineManager.SelectedIndex = 0;
                        actualEvent.Children.Add(p_LineManager, 0, 2);
                    }
                    else if (ed_P.l_HOManagers.Count > 0)
                    {
                        foreach (MultiUser MU in ed_P.l_HOManagers)
                        {
                            l_ManagerIds.Add(new KeyValuePair<int, string>(MU.MultiUserId, MU.Firstname + " " + MU.Surname));
                            p_LineManager.Items.Add(MU.Firstname + " " + MU.Surname);
                        }
                        p_LineManager.SelectedIndex = 0;
                        actualEvent.Children.Add(p_LineManager, 0, 2);
                    }
                    else
                    {
                        // No picker is shown on this path, so nothing later can enable Submit.
                        btn_Submit.IsEnabled = false;
                        actualEvent.Children.Add(new Label()
                        {
                            Text = "No Manager is available",
                            TextColor = dataManager.Options.DarkText,
                            FontSize = 16,
                            FontAttributes = FontAttributes.Italic,
                            HorizontalOptions = LayoutOptions.Center,
                            VerticalOptions = LayoutOptions.Center
                        }, 0, 2);
                    }
                }
                else if (i_PendingType == 1 || i_PendingType == 2)
                {
                    // Modes 1 and 2 share a search entry, a result list and a spinner, all placed
                    // in the same grid cell; the list's 50-unit top margin keeps it below the
                    // entry, and the spinner is centred over both.
                    e_Search = new Entry() {
                        BackgroundColor = DataManager.Options.SearchBar,
                        TextColor = DataManager.Options.DarkText,
                        Placeholder = i_PendingType == 2 ? "Search Staff" : "Search Manager",
                        VerticalOptions = LayoutOptions.Start,
                        Keyboard = Keyboard.Create(KeyboardFlags.None),
                        Margin = new Thickness(0, 10, 0, 0)
                    };
                    // Keystrokes only start the polling timer and SearchTimer does the debouncing,
                    // so a burst of typing starts one timer, not one per key.
                    e_Search.TextChanged += (sender, e) =>
                    {
                        if (!b_SearchTimerRunning)
                        {
                            b_SearchTimerRunning = true;
                            // Ticks every 0.1 seconds until SearchTimer returns false.
                            Device.StartTimer(TimeSpan.FromSeconds(0.1), SearchTimer);
                        }
                    };
                    actualEvent.Children.Add(e_Search, 0, 2);

                    lv_List = new ListView()
                    {
                        Margin = new Thickness(0, 50, 0, 0),
                        RowHeight = 50,
                        BackgroundColor = DataManager.Options.Transparent,
                        SeparatorVisibility = SeparatorVisibility.None
                    };
                    lv_List.ItemTemplate = new DataTemplate(typeof(ListViewRow));
                    lv_List.ItemTapped += Lv_List_ItemTapped;
                    actualEvent.Children.Add(lv_List, 0, 2);

                    ai_Loading = new ActivityIndicator()
                    {
                        IsVisible = false,
                        IsRunning = false,
                        WidthRequest = 30,
                        HeightRequest = 30,
                        HorizontalOptions = LayoutOptions.Center,
                        VerticalOptions = LayoutOptions.Center
                    };
                    actualEvent.Children.Add(ai_Loading, 0, 2);

                    // Mode 2 loads the current user's descendants, then the event's existing
                    // bookings; the bookings call is made only inside the first callback, so
                    // bookings arrive after the list. Until the descendants arrive, l_Users is
                    // empty and local searches match nothing.
                    if (i_PendingType == 2)
                    {
                        dataManager.DataAccess.CallProcedure(
                            dataManager.SessionId,
                            "GetDescendants",
                            new List<Param>()
                            {
                                new Param("MultiId", dataManager.MultiUser.MultiId),
                                new Param("MultiUserId", dataManager.MultiUser.MultiUserId)
                            },
                            ar =>
                            {
                                l_Users = dataManager.DataAccess.GetList<MultiUserSummary>(ar);
                                dataManager.DataAccess.CallProcedure(
                                    dataManager.SessionId,
                                    "GetEventBookings",
                                    new List<Param>()
                                    {
                                        new Param("EventCourseId", ed_P.ev.EventCourseId)
                                    },
                                    ar2 =>
                                    {
                                        l_ExistingBookings = dataManager.DataAccess.GetList<EventBooking>(ar2);
                                    }
                                );
                            }
                        );
                    }
                }

                // Two equal columns: Submit on the left, Cancel on the right.
                Grid sendGrid = new Grid()
                {
                    HeightRequest = 40
                };
                sendGrid.ColumnDefinitions.Add(new ColumnDefinition() { Width = new GridLength(1, GridUnitType.Star) });
                sendGrid.ColumnDefinitions.Add(new ColumnDefinition() { Width = new GridLength(1, GridUnitType.Star) });
                sendGrid.Children.Add(btn_Submit);
                sendGrid.Children.Add(btn_Cancel, 1, 0);

                // Both buttons are disabled first so a second tap cannot send a duplicate request;
                // the alert paths below re-enable Cancel, and the completion handlers re-enable
                // both when the server call fails.
                btn_Submit.Clicked += (sender, e) =>
                {
                    btn_Submit.IsEnabled = false;
                    btn_Cancel.IsEnabled = false;
                    if (i_PendingType == 2) // Is staff booking?
                    {
                        // Capacity uses the counts held in the event details passed in. Both must
                        // have values and the maximum must exceed the bookings: a maximum of 10
                        // with 10 bookings is reported as full, and a missing count is also
                        // reported as full.
                        if (ed_P.ev.MaxAttendees.HasValue && ed_P.ev.TotalBookings.HasValue && ed_P.ev.MaxAttendees.Value > ed_P.ev.TotalBookings.Value)
                        {
                            // The chosen person must not already appear among the bookings loaded
                            // when the page opened.
                            if (l_ExistingBookings != null && l_ExistingBookings.Count(c => c.MultiUserId == mus_StaffDescendant.MultiUserId) == 0)
                            {
                                if (mus_StaffDescendant != null)
                                {
                                    // Id 0 with AttendanceConfirmed 1 creates a confirmed booking
                                    // for the chosen staff member, recorded as made by the current
                                    // user at the current time.
                                    DataManager.DataAccess.CallProcedure(
                                        DataManager.SessionId,
                                        "Create_EventBooking",
                                        new List<Param>()
                                        {
                                            new Param("EventBookingId", 0),
                                            new Param("EventCourseId", ed_Parent.ev.EventCourseId),
                                            new Param("MultiUserId", mus_StaffDescendant.MultiUserId),
                                            new Param("BookingDate", "datetime", DateTime.Now),
                                            new Param("CreateId", dataManager.MultiUser.MultiUserId),
                                            new Param("CreateDate", "datetime", DateTime.Now),
                                            new Param("AttendanceConfirmed", 1),
                                            new Param("ExternalReference", null),
                                            new Param("NotAttendingReason", null)
                                        },
                                        SubmitEventCompleted
                                    );
                                }
                            }
                            else
                            {
                                DisplayAlert("Double Booked", "This user has already been booked on this course", "OK");
                                btn_Cancel.IsEnabled = true;
                            }
                        }
                        else
                        {
                            DisplayAlert("Fully Booked", "This course is fully booked", "OK");
                            btn_Cancel.IsEnabled = true;
                        }
                    }
                    else // Pending booking
                    {
                        // Records a request by the current user; the manager is the person tapped
                        // in the search list if there is one, otherwise the picker's choice.
                        DataManager.DataAccess.CallProcedure(
                            DataManager.SessionId,
                            "InsertUpdateEventBookingPending",
                            new List<Param>()
                            {
                                new Param("Id", 0),
                                new Param("MultiUserId", DataManager.MultiUser.MultiUserId),
                                new Param("EventCourseId", ed_Parent.ev.EventCourseId),
                                new Param("ManagerMultiUserId", mus_StaffDescendant != null ? mus_StaffDescendant.MultiUserId : kvp_Manager.Key)
                            },
                            SubmitPendingEventCompleted
                        );
                    }
                };
                // Cancel pops only this page, while the success paths pop to the root.
                btn_Cancel.Clicked += (sender, e) =>
                {
                    Navigation.PopAsync();
                };

                actualEvent.Children.Add(sendGrid, 0, 3);

                priorEvent.Children.Add(actualEvent);
            }

            grid.Children.Add(priorEvent);

            Content = grid;
        }

        /// <summary>
        /// Timer callback that drives the debounce: returning true keeps it ticking, and returning
        /// false stops it after clearing b_SearchTimerRunning so the next keystroke can start a new
        /// timer. After the last keystroke, one tick notices the change and stamps the time; later
        /// ticks see no change, and the first tick more than 0.5 seconds after the stamp runs the
        /// search, about 0.6 seconds after typing stops.
        /// </summary>
        private bool SearchTimer()
        {
            if (e_Search.Text != s_SearchTerm)
            {
                s_SearchTerm = e_Search.Text;
                dt_SearchTime = DateTime.Now;

                return true;
            }
            else
            {
                // The text is stable; until half a second has passed, control falls through and
                // the timer keeps ticking.
                if ((DateTime.Now - dt_SearchTime).TotalSeconds > 0.5)
                {
                    // An empty term clears the results without searching.
                    if (s_SearchTerm == "")
                    {
                        l_DrawUsers.Clear();
                        lv_List.ItemsSource = null;
                    }
                    else if (!b_SearchQueryRunning)
                    {
                        // Reached only when no search is running; if one is running, this block is
                        // skipped but the timer still stops below, so the settled term waits for
                        // the next keystroke.
                        b_SearchQueryRunning = true;
                        // Dims the list and shows the spinner until the results are in.
                        lv_List.Opacity = 0.5;
                        ai_Loading.IsVisible = true;
                        ai_Loading.IsRunning = true;
                        // Mode 1 with at least three characters queries the server for active
                        // users in the same multi who have descendants; the spinner and running
                        // flag are cleared later, in SearchMultiUsersCompleted.
                        if (i_PendingType == 1 && s_SearchTerm.Length > 2)
                        {
                            DataManager.DataAccess.CallProcedure(
                                DataManager.SessionId,
                                "Search_MultiUsers_Summary",
                                new List<Param>() {
                                new Param("SearchTerm", e_Search.Text),
                                new Param("ActiveOnly", 1),
                                new Param("MultiId", DataManager.MultiUser.MultiId),
                                new Param("HasDescendants", 1)
                                },
                                (result) => SearchMultiUsersCompleted(result)
                            );
                        }
                        else
                        {
                            // Otherwise the search is local: mode 2 filters l_Users, and mode 1
                            // lands here only with one or two characters, which just empties the
                            // list.
                            l_DrawUsers.Clear();
                            if (s_SearchTerm.Length > 2)
                            {
                                // Case-insensitive substring match on first name or surname,
                                // ordered by surname then first name; "an" is too short to search,
                                // while "ann" matches any name containing those letters in any
                                // case.
                                foreach (MultiUserSummary mus in l_Users.Where(w => w.Firstname.ToLower().Contains(s_SearchTerm.ToLower()) || w.Surname.ToLower().Contains(s_SearchTerm.ToLower())).OrderBy(o => o.Surname).ThenBy(t => t.Firstname))
                                {
                                    // The colour is taken before the duplicate check, so a skipped
                                    // duplicate still advances the alternation.
                                    Color c_Row = AlternatingRowColour;
                                    ListViewUser lvu_New = new ListViewUser()
                                    {
                                        MultiUserId = mus.MultiUserId,
                                        MultiId = mus.MultiId,
                                        Title = mus.Title,
                                        Firstname = mus.Firstname,
                                        Surname = mus.Surname,
                                        PositionId = mus.PositionId,
                                        Position = mus.Position,
                                        SiteId = mus.SiteId,
                                        SiteName = mus.SiteName,
                                        TextColour = DataManager.Options.DarkText,
                                        BackgroundColour = c_Row
                                    };
                                    // Skips a user id that is already drawn, so l_Users entries
                                    // sharing an id show only once.
                                    if (l_DrawUsers.Count(c => c.MultiUserId == mus.MultiUserId) == 0)
                                    {
                                        l_DrawUsers.Add(lvu_New);
                                    }
                                }
                                // Entries with an empty first name are hidden; the filter is a
                                // deferred query over l_DrawUsers, evaluated when the list reads
                                // it.
                                lv_List.ItemsSource = l_DrawUsers.Where(w => w.Firstname != "");
                                lv_List.Opacity = 1;
                            }
                            else
                            {
                                lv_List.ItemsSource = null;
                            }

                            // The local search finishes synchronously, so its running flag and
                            // spinner are reset here rather than in a callback.
                            b_SearchQueryRunning = false;
                            ai_Loading.IsVisible = false;
                            ai_Loading.IsRunning = false;
                        }
                    }
                    b_SearchTimerRunning = false;

                    return false;
                }
            }

            return true;
        }

        /// <summary>
        /// Server callback for the mode 1 search. The reply is parsed on the callback's thread,
        /// then l_Users and the list are rebuilt on the main thread, leaving out the current user
        /// so they cannot pick themselves. Rows are ordered by surname then first name, with
        /// alternating colours. Opacity, spinner and running flag are reset whether or not a list
        /// came back, which lets the next settled term search again.
        /// </summary>
        private void SearchMultiUsersCompleted(IAsyncResult result)
        {
            List<MultiUserSummary> l_MultiUserSearch = DataManager.DataAccess.GetList<MultiUserSummary>(result);

            Device.BeginInvokeOnMainThread(() =>
            {
                l_Users.Clear();
                if (l_MultiUserSearch != null)
                {
                    foreach (MultiUserSummary mus in l_MultiUserSearch.Where(w => w.MultiUserId != DataManager.MultiUser.MultiUserId).OrderBy(o => o.Surname).ThenBy(t => t.Firstname))
                    {
                        Color c_Row = AlternatingRowColour;
                        ListViewUser lvu_New = new ListViewUser()
                        {
                            MultiUserId = mus.MultiUserId,
                            MultiId = mus.MultiId,
                            Title = mus.Title,
                            Firstname = mus.Firstname,
                            Surname = mus.Surname,
                            PositionId = mus.PositionId,
                            Position = mus.Position,
                            SiteId = mus.SiteId,
                            SiteName = mus.SiteName,
                            TextColour = DataManager.Options.DarkText,
                            BackgroundColour = c_Row
                        };
                        l_Users.Add(lvu_New);
                    }
                    // Same empty-first-name filter as the local path.
                    lv_List.ItemsSource = l_Users.Where(w => w.Firstname != "");
                }
                lv_List.Opacity = 1;

                ai_Loading.IsVisible = false;
                ai_Loading.IsRunning = false;
                b_SearchQueryRunning = false;
            });
        }

        /// <summary>
        /// Completion of the pending-request insert. A non-empty id list counts as success and
        /// leads to the message, the alert and the pop to root; any other outcome re-enables both
        /// buttons and shows a retry alert.
        /// </summary>
        private void SubmitPendingEventCompleted(IAsyncResult result)
        {
            List<IdObj> l_Result = null;
            // An error reply throws; it is handled as no result, so the error alert shows and the
            // buttons come back.
            try
            {
                l_Result = DataManager.DataAccess.GetList<IdObj>(result);
            }
            catch { }
            if (l_Result != null && l_Result.Count > 0)
            {
                Device.BeginInvokeOnMainThread(() =>
                {
                    // A course named "First Aid" with event course id 42 gives the subject "First
                    // Aid (ID:42)"; ConvertUnicode is applied to the course name in both subject
                    // and body.
                    string s_Subject = ed_Parent.ev.CourseName.ConvertUnicode() + " (ID:" + ed_Parent.ev.EventCourseId + ")";
                    // The body lists the requester's name, the course and its id, the venue, the
                    // event date as day, full month name and four-digit year, and the organiser;
                    // the event must carry a date, since its Value is read.
                    string s_body =
                        DataManager.MultiUser.Firstname + " " + DataManager.MultiUser.Surname + " has requested to go on the following " + DataManager.Options.EventLabelText + "...\n\n" +
                        ed_Parent.ev.CourseName.ConvertUnicode() + " (EventId: " + ed_Parent.ev.EventCourseId + ")\nat " + ed_Parent.ev.VenueName +
                        "\non " + ed_Parent.ev.EventDate.Value.ToString("d MMMM yyyy") +
                        "\nwith " + ed_Parent.ev.Organiser;
                    
                    // The message is sent to the picked manager (found by search, or chosen
                    // from the list). The email then goes only to a manager found in the event's
                    // site or HO manager lists who has a non-blank address. Otherwise the email is
                    // skipped, but the success alert is still shown.
                    DataManager.DataAccess.CallProcedure(
                        DataManager.SessionId,
                        "SendMessage",
                        new List<Param>() {
                            new Param("FromMultiUserId", DataManager.MultiUser.MultiUserId),
                            new Param("ToMultiUserId", mus_StaffDescendant != null ? mus_StaffDescendant.MultiUserId : kvp_Manager.Key),
                            new Param("Title", s_Subject),
                            new Param("Body", s_body),
                            new Param("MessageLink", "")
                        },
                        ar2 =>
                        {
                            MultiUser mU = ed_Parent.l_SiteManagers.FirstOrDefault(f => f.MultiUserId == kvp_Manager.Key);
                            if (mU == null) { mU = ed_Parent.l_HOManagers.FirstOrDefault(f => f.MultiUserId == kvp_Manager.Key); }
                            if (mU != null && !string.IsNullOrWhiteSpace(mU.Email))
                            {
                                DataManager.DataAccess.CallProcedure(
                                    DataManager.SessionId,
                                    "Send_Mail",
                                    new List<Param>()
                                    {
                                        new Param("Profile_Id", 1),
                                        new Param("To_Addresses", mU.Email),
                                        new Param("Subject", s_Subject),
                                        new Param("Body", s_body),
                                        new Param("Create_Id", DataManager.MultiUser.MultiUserId),
                                        new Param("Is_Body_Html", false)
                                    },
                                    ar =>
                                    {
                                        // The mail reply is read but not used, and nothing waits
                                        // on it.
                                        DataManager.DataAccess.GetObject<StringResult>(ar);
                                    }
                                );
                            }
                            
                            // The alert and navigation run on the main thread, and the pop waits
                            // until the alert is dismissed.
                            Device.BeginInvokeOnMainThread(async () =>
                            {
                                await DisplayAlert("Request sent", "Your request has gone to your line manager", "OK");
                                await Navigation.PopToRootAsync();
                            });
                        }
                    );
                });
            }
            else
            {
                Device.BeginInvokeOnMainThread(() =>
                {
                    btn_Submit.IsEnabled = true;
                    btn_Cancel.IsEnabled = true;
                    
                    DisplayAlert("Oops", "Something went wrong. Please try again", "OK");
                });
            }
        }

        /// <summary>
        /// Completion of the mode 2 booking insert. It follows the same steps as
        /// SubmitPendingEventCompleted, with a parse error also treated as failure, but uses an
        /// approval subject and body.
        /// </summary>
        private void SubmitEventCompleted(IAsyncResult result)
        {
            List<CreateEventBookingResult> l_Result = null;
            try
            {
                l_Result = DataManager.DataAccess.GetList<CreateEventBookingResult>(result);
            }
            catch { }
            if (l_Result != null && l_Result.Count > 0)
            {
                Device.BeginInvokeOnMainThread(() =>
                {
                    // With an event label text of "Course" and a course named "First Aid", the
                    // subject reads "Course Booking - First Aid".
                    string s_Subject = DataManager.Options.EventLabelText + " Booking - " + ed_Parent.ev.CourseName.ConvertUnicode();
                    string s_body =
                        DataManager.MultiUser.Firstname + " " + DataManager.MultiUser.Surname + " has approved you to go on the following " + DataManager.Options.EventLabelText + "...\n\n" + ed_Parent.ev.CourseName.ConvertUnicode() +
                        " (EventId: " + ed_Parent.ev.EventCourseId + ")\nat " + ed_Parent.ev.VenueName +
                        "\non " + ed_Parent.ev.EventDate.Value.ToString("d MMMM yyyy") +
                        "\nwith " + ed_Parent.ev.Organiser;

                    // The in-app message goes to the booked staff member; the email recipient is
                    // looked up as in the pending path, from kvp_Manager's key in the event's
                    // manager lists.
                    DataManager.DataAccess.CallProcedure(
                        DataManager.SessionId,
                        "SendMessage",
                        new List<Param>() {
                            new Param("FromMultiUserId", DataManager.MultiUser.MultiUserId),
                            new Param("ToMultiUserId", mus_StaffDescendant != null ? mus_StaffDescendant.MultiUserId : kvp_Manager.Key),
                            new Param("Title", s_Subject),
                            new Param("Body", s_body),
                            new Param("MessageLink", "")
                        },
                        ar =>
                        {
                            MultiUser mU = ed_Parent.l_SiteManagers.FirstOrDefault(f => f.MultiUserId == kvp_Manager.Key);
                            if (mU == null) { mU = ed_Parent.l_HOManagers.FirstOrDefault(f => f.MultiUserId == kvp_Manager.Key); }
                            if (mU != null && !string.IsNullOrWhiteSpace(mU.Email))
                            {
                                DataManager.DataAccess.CallProcedure(
                                    DataManager.SessionId,
                                    "Send_Mail",
                                    new List<Param>()
                                    {
                                        new Param("Profile_Id", 1),
                                        new Param("To_Addresses", mU.Email),
                                        new Param("Subject", s_Subject),
                                        new Param("Body", s_body),
                                        new Param("Create_Id", DataManager.MultiUser.MultiUserId),
                                        new Param("Is_Body_Html", false)
                                    },
                                    ar2 =>
                                    {
                                        DataManager.DataAccess.GetObject<StringResult>(ar2);
                                    }
                                );
                            }
                            
                            Device.BeginInvokeOnMainThread(async () =>
                            {
                                // On success the page pops to the root; on failure, below, both
                                // buttons come back so the user can retry.
                                await DisplayAlert("Request sent", "This booking has been made, and the staff member has been notified", "OK");
                                await Navigation.PopToRootAsync();
                            });
                        }
                    );
                });
            }
            else
            {
                Device.BeginInvokeOnMainThread(() =>
                {
                    btn_Submit.IsEnabled = true;
                    btn_Cancel.IsEnabled = true;
                    
                    DisplayAlert("Oops", "Something went wrong. Please try again", "OK");
                });
            }
        }

        /// <summary>
        /// Maps the picked text back to an id by name: the first l_ManagerIds entry with that exact
        /// name wins, so two managers with the same full name both resolve to the first one's id.
        /// The placeholder matches nothing, and the resulting default pair's null Value disables
        /// Submit.
        /// </summary>
        private void P_LineManager_SelectedIndexChanged(object sender, EventArgs e)
        {
            string s_Manager = p_LineManager.Items[p_LineManager.SelectedIndex];
            kvp_Manager = l_ManagerIds.FirstOrDefault(f => f.Value == s_Manager);
            if (kvp_Manager.Value != null)
            {
                btn_Submit.IsEnabled = true;
            }
            else
            {
                btn_Submit.IsEnabled = false;
            }
        }

        /// <summary>
        /// Rows are ListViewUser objects stored in MultiUserSummary lists, so they pass this check.
        /// </summary>
        private void Lv_List_ItemTapped(object sender, ItemTappedEventArgs e)
        {
            if (e.Item is MultiUserSummary)
            {
                mus_StaffDescendant = e.Item as MultiUserSummary;
                // Keeps the label through the colon plus one more character, then appends the
                // name. In "* Staff Member: " the colon sits at index 14, so the first 16
                // characters are kept and any name from an earlier tap is replaced.
                lbl_LineManagerName.Text = lbl_LineManagerName.Text.Substring(0, lbl_LineManagerName.Text.IndexOf(":") + 2);
                lbl_LineManagerName.Text += mus_StaffDescendant.Firstname + " " + mus_StaffDescendant.Surname;
                // When first name and surname together (not counting the space) exceed 18
                // characters, the font drops to 16: a 9-letter first name with a 10-letter surname
                // gives 19.
                if (mus_StaffDescendant.Firstname.Length + mus_StaffDescendant.Surname.Length > 18) { lbl_LineManagerName.FontSize = 16; }
                else { lbl_LineManagerName.FontSize = 18; }
                btn_Submit.IsEnabled = true;
            }
            else
            {
                btn_Submit.IsEnabled = false;
            }
        }

        /// <summary>
        /// Each read flips between the two configured row colours and returns the new one, so rows
        /// alternate in the order they are built. The state carries over between searches, so a new
        /// result list may start on either colour.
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
    }
}
