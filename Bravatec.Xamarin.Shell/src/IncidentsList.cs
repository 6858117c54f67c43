/*
 * Shows one site's incidents as a three-tab list (last 30 days, last 6 months, all) with a search
 * box and a button for reporting a new incident. The constructor builds the layout and starts an
 * asynchronous "GetIncidents" procedure call. Its callback stores the rows in l_Incidents and
 * marshals DrawIncidentsList onto the UI thread. DrawIncidentsList then rebuilds the list rows
 * from that cached list, the current tab filter and the search text. Tab taps, search edits and
 * the initial load all end in that same redraw, and a tapped row opens the add/edit page.
 */
using Bravatec.Xamarin.Forms;
using System;
using System.Collections.Generic;
using System.Linq;
using Bravatec.Xamarin.Forms.Menu;
using Xamarin.Forms;

namespace Bravatec.Xamarin.Shell
{
    /// <summary>
    /// A page that lists a site's incidents; the incidents are loaded once per refresh, and every
    /// later filtering, searching and colouring pass works on the in-memory copy.
    /// </summary>
    public class IncidentsList : MenuContainerPage
    {
        #region Properties

        /// <summary>
        /// Supplies the theme colours, page titles, activity logging and data access that every
        /// part of this page reads.
        /// </summary>
        DataManager DataManager;
        /// <summary>
        /// The site whose incidents are listed; its MultiUserId is the only parameter sent to the
        /// stored procedure, and it is handed to every add/edit page opened from here.
        /// </summary>
        private Site_View s_Site;
        private Entry e_Search;
        private ListView lv_List;
        Label lbl_NoResults, lbl_NoItems;
        private ActivityIndicator ai_Loading;
        /// <summary>
        /// Cached result of the last successful fetch; it starts empty so that a redraw before data
        /// arrives produces an empty list rather than a null reference.
        /// </summary>
        private List<Incidents> l_Incidents = new List<Incidents>();
        /// <summary>
        /// Colour handed out for the previous row; DrawIncidentsList resets it to background 2
        /// before each rebuild so that the first row always gets background 1.
        /// </summary>
        private Color c_AlternatingRowColour;
        /// <summary>
        /// Reading this property has a side effect: each read flips between the two alternating
        /// backgrounds and returns the new value. Read once per row, it gives row colours 1, 2, 1,
        /// 2, and so on; reading it twice for one row would break the stripe pattern.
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
        /// The active tab; it defaults to Last30Days, the first enum member, which matches the tab
        /// the constructor paints as selected.
        /// </summary>
        Filter f_Filter;
        /// <summary>
        /// Date windows for the three tabs; DrawIncidentsList maps each value to a date predicate.
        /// </summary>
        enum Filter
        {
            Last30Days,
            Last6Months,
            All
        }
        /// <summary>
        /// Tab containers; their BackgroundColor doubles as the record of which tab is selected,
        /// and SwitchTab checks it.
        /// </summary>
        Grid g_Last30DaysBtn;
        Grid g_Last6MonthsBtn;
        Grid g_AllBtn;
        Label lbl_Last30Days,
            lbl_Last6Months,
            lbl_All;
        BackgroundButton btn_AddIncident;

        #endregion

        #region Constructors
        /// <summary>
        /// Builds a five-row grid: the tabs, the site name, the search bar, the list area and the
        /// report button. It then requests the incidents, so the list area shows a spinner until
        /// the callback draws the rows.
        /// </summary>
        public IncidentsList(DataManager dataManager, Site_View Site) : base(false)
        {
            this.DataManager = dataManager;
            s_Site = Site;
            BackgroundColor = this.DataManager.Options.PageBackground;
            c_AlternatingRowColour = this.DataManager.Options.AlternatingRowBackground2;
            // Uses a configured "Incidents" title when the PageTitles dictionary exists and has
            // that key, and falls back to the literal text otherwise.
            Title = DataManager.Options.PageTitles != null && DataManager.Options.PageTitles.Keys.Contains("Incidents") ? this.DataManager.Options.PageTitles["Incidents"] : "Incidents";
            if (this.DataManager.Options.BackgroundImage != null)
            {
                BackgroundImage = this.DataManager.Options.BackgroundImage;
            }
            NavigationPage.SetHasBackButton(this, this.DataManager.Options.ShowNavbarButtons);
            NavigationPage.SetHasNavigationBar(this, this.DataManager.Options.ShowNavBarMenu);

            // Zero padding and spacing keep the three tab cells flush so that their backgrounds
            // form one continuous bar.
            Grid grid = new Grid()
            {
                Padding = 0,
                RowSpacing = 0,
                ColumnSpacing = 0
            };
            // Three equal star-width columns; the tabs take one each and every other row spans all
            // three.
            grid.ColumnDefinitions.Add(new ColumnDefinition());
            grid.ColumnDefinitions.Add(new ColumnDefinition());
            grid.ColumnDefinitions.Add(new ColumnDefinition());
            // Row heights: a fixed 50 for the tabs, auto for the site name and search bar, star
            // for the list so it takes the leftover space, and auto for the button.
            grid.RowDefinitions.Add(new RowDefinition() { Height = new GridLength(50) });
            grid.RowDefinitions.Add(new RowDefinition() { Height = new GridLength(1, GridUnitType.Auto) });
            grid.RowDefinitions.Add(new RowDefinition() { Height = new GridLength(1, GridUnitType.Auto) });
            grid.RowDefinitions.Add(new RowDefinition() { Height = new GridLength(1, GridUnitType.Star) });
            grid.RowDefinitions.Add(new RowDefinition() { Height = new GridLength(1, GridUnitType.Auto) });

            #region Tabs

            // The first tab starts in selected colours and the other two in normal ones, in step
            // with the default value of f_Filter.
            g_Last30DaysBtn = new Grid()
            {
                BackgroundColor = this.DataManager.Options.SelectedTabBackground
            };
            lbl_Last30Days = new Label()
            {
                Text = "Last 30 Days",
                TextColor = this.DataManager.Options.SelectedTabText,
                FontSize = 15,
                HorizontalOptions = LayoutOptions.Center,
                VerticalOptions = LayoutOptions.Center
            };
            g_Last30DaysBtn.Children.Add(lbl_Last30Days);
            // The tap gesture on the whole cell grid makes the full tab area clickable, not just
            // the label text.
            g_Last30DaysBtn.GestureRecognizers.Add(new TapGestureRecognizer()
            {
                Command = new Command(this.OnLast30DaysTapped)
            });
            // Added without coordinates, so it lands in column 0, row 0.
            grid.Children.Add(g_Last30DaysBtn);

            g_Last6MonthsBtn = new Grid()
            {
                BackgroundColor = this.DataManager.Options.TabBackground
            };
            lbl_Last6Months = new Label()
            {
                Text = "Last 6 Months",
                TextColor = this.DataManager.Options.TabText,
                FontSize = 15,
                HorizontalOptions = LayoutOptions.Center,
                VerticalOptions = LayoutOptions.Center
            };
            g_Last6MonthsBtn.Children.Add(lbl_Last6Months);
            g_Last6MonthsBtn.GestureRecognizers.Add(new TapGestureRecognizer()
            {
                Command = new Command(this.OnLast6MonthsTapped)
            });
            // The Add overload takes left, right, top and bottom with exclusive ends, so (1, 2, 0,
            // 1) is column 1, row 0.
            grid.Children.Add(g_Last6MonthsBtn, 1, 2, 0, 1);

            g_AllBtn = new Grid()
            {
                BackgroundColor = this.DataManager.Options.TabBackground
            };
            lbl_All = new Label()
            {
                Text = "All",
                TextColor = this.DataManager.Options.TabText,
                FontSize = 15,
                HorizontalOptions = LayoutOptions.Center,
                VerticalOptions = LayoutOptions.Center
            };
            g_AllBtn.Children.Add(lbl_All);
            g_AllBtn.GestureRecognizers.Add(new TapGestureRecognizer()
            {
                Command = new Command(this.OnAllTapped)
            });
            grid.Children.Add(g_AllBtn, 2, 3, 0, 1);
            #endregion

            #region Site Name
            Label lbl_SiteName = new Label()
            {
                Text = s_Site.SiteName,
                FontSize = 16,
                TextColor = this.DataManager.Options.DarkText,
                HorizontalOptions = LayoutOptions.Center,
                LineBreakMode = LineBreakMode.WordWrap,
                FontAttributes = FontAttributes.None
            };
            Frame f_SiteName = new Frame()
            {
                Content = lbl_SiteName,
                Padding = new Thickness(5, 15, 5, 5),
                BackgroundColor = this.DataManager.Options.Transparent,
                HasShadow = false
            };
            // (0, 3, 1, 2) spans all three columns in row 1.
            grid.Children.Add(f_SiteName, 0, 3, 1, 2);

            #endregion

            #region Search
            // A background box is added to row 2 before the search frame; it sits behind the frame
            // and supplies the bar colour around the padded entry.
            grid.Children.Add(new BoxView() { BackgroundColor = this.DataManager.Options.SearchBackground }, 0, 3, 2, 3);

            // The entry stays disabled until the first DrawIncidentsList, so no search can run
            // before data is loaded. KeyboardFlags.None turns off capitalisation, spellcheck and
            // suggestions.
            e_Search = new Entry()
            {
                BackgroundColor = this.DataManager.Options.SearchBar,
                TextColor = this.DataManager.Options.DarkText,
                IsEnabled = false,
                Placeholder = "Search",
                VerticalOptions = LayoutOptions.Center,
                Keyboard = Keyboard.Create(KeyboardFlags.None)
            };
            // Every keystroke triggers a full rebuild of the list from the cached incidents; no
            // new server call is made.
            e_Search.TextChanged += OnSearchTextChanged;
            Frame f_Search = new Frame()
            {
                HasShadow = false,
                BackgroundColor = DataManager.Options.Transparent,
                Padding = 10,
                Content = e_Search
            };
            grid.Children.Add(f_Search, 0, 3, 2, 3);
            #endregion

            #region List
            // The list, the two empty-state labels and the spinner all share grid row 3.
            // DrawIncidentsList picks which overlay shows by toggling their visibility.
            lv_List = new ListView()
            {
                BackgroundColor = DataManager.Options.PageBackground,
                RowHeight = 40,
                SeparatorVisibility = SeparatorVisibility.None
            };

            // Android rows get 50 units of height instead of 40.
            if (Device.OS == TargetPlatform.Android)
            {
                lv_List.RowHeight = 50;
            }
            // Each item is rendered by a ListViewRow cell created from the type.
            lv_List.ItemTemplate = new DataTemplate(typeof(ListViewRow));
            lv_List.ItemTapped += ItemClicked;
            grid.Children.Add(lv_List, 0, 3, 3, 4);

            // Shown only when the tab has incidents but the search text matches none of them.
            lbl_NoResults = new Label()
            {
                IsVisible = false,
                Text = "No search results",
                TextColor = this.DataManager.Options.DarkText,
                HorizontalOptions = LayoutOptions.Center,
                VerticalOptions = LayoutOptions.Center,
                FontSize = 14
            };
            grid.Children.Add(lbl_NoResults, 0, 3, 3, 4);

            // Shown only when the current tab's date window itself contains no incidents, whatever
            // the search text.
            lbl_NoItems = new Label()
            {
                IsVisible = false,
                Text = "No incidents",
                TextColor = this.DataManager.Options.DarkText,
                HorizontalOptions = LayoutOptions.Center,
                VerticalOptions = LayoutOptions.Center,
                FontSize = 14
            };
            grid.Children.Add(lbl_NoItems, 0, 3, 3, 4);

            // Starts visible and running. Its IsRunning flag also serves as the "still loading"
            // guard that the tab tap handlers check.
            ai_Loading = new ActivityIndicator()
            {
                IsVisible = true,
                IsRunning = true,
                WidthRequest = 30,
                HeightRequest = 30,
                HorizontalOptions = LayoutOptions.Center,
                VerticalOptions = LayoutOptions.Center
            };
            grid.Children.Add(ai_Loading, 0, 3, 3, 4);
            #endregion

            #region Button
            btn_AddIncident = new BackgroundButton()
            {
                BackgroundColor = this.DataManager.Options.ButtonBackground,
                TextColor = this.DataManager.Options.ButtonText,
                FontFamily = this.DataManager.Options.TextFamily,
                FontSize = this.DataManager.Options.LargeTextSize,
                FontAttributes = FontAttributes.Bold,
                BorderRadius = this.DataManager.Options.MainButtonBorders,
                Text = "Report Incident"
            };
            // Opening the add page goes through OnAddIncidentClicked, which also guards against
            // double taps.
            btn_AddIncident.Clicked += OnAddIncidentClicked;

            Frame f_AddIncident = new Frame()
            {
                BackgroundColor = this.DataManager.Options.Transparent,
                HasShadow = false,
                Padding = 3,
                Content = btn_AddIncident
            };

            grid.Children.Add(f_AddIncident, 0, 3, 4, 5);
            #endregion

            // Runs before Content is assigned. That is harmless, because the completion callback
            // draws through BeginInvokeOnMainThread.
            RefreshIncidents();
            Content = grid;
        }
        #endregion

        #region Methods
        #region Control Events

        /// <summary>
        /// Tab taps are ignored while the spinner still runs, so the filter cannot be switched
        /// before the first load finishes. The same guard applies in the two handlers below.
        /// </summary>
        private void OnLast30DaysTapped()
        {
            if (!ai_Loading.IsRunning)
            {
                SwitchTab(Filter.Last30Days);
            }
        }

        private void OnLast6MonthsTapped()
        {
            if (!ai_Loading.IsRunning)
            {
                SwitchTab(Filter.Last6Months);
            }
        }

        private void OnAllTapped()
        {
            if (!ai_Loading.IsRunning)
            {
                SwitchTab(Filter.All);
            }
        }

        /// <summary>
        /// Logs the current search text and redraws. The cached incidents are filtered again each
        /// time; nothing is re-fetched.
        /// </summary>
        private void OnSearchTextChanged(object sender, TextChangedEventArgs e)
        {
            DataManager.RecordActivity((int)CustomActivity.Search, "Incidents - Incident List - Search Text Changed - " + e_Search.Text);
            DrawIncidentsList();
        }

        /// <summary>
        /// Disables the button while the add/edit page is pushed, so a quick second tap cannot push
        /// two pages. The button is enabled again once the push has completed.
        /// </summary>
        private async void OnAddIncidentClicked(object sender, EventArgs e)
        {
            DataManager.RecordActivity((int)CustomActivity.Touch, "Incidents - Report Incident Button");
            btn_AddIncident.IsEnabled = false;
            // Passes this page to the add/edit page along with the manager and site.
            await Navigation.PushAsync(new IncidentAddEdit(this.DataManager, s_Site, this));
            btn_AddIncident.IsEnabled = true;
        }
        #endregion

        /// <summary>
        /// Internal so that other classes in the assembly can request a reload. It does not show
        /// the spinner again, so on reloads the tabs stay usable and the old rows stay visible
        /// until the new data is drawn.
        /// </summary>
        internal void RefreshIncidents()
        {
            // An asynchronous procedure call keyed by the site's MultiUserId.
            // GetIncidentsCompleted is the callback that receives the IAsyncResult.
            DataManager.DataAccess.CallProcedure(DataManager.SessionId, "GetIncidents", new List<Param>()
            {
                new Param("MultiUserId", s_Site.SiteMultiUserId)
            }, GetIncidentsCompleted);
        }

        /// <summary>
        /// Completion callback for the procedure call. It stores the parsed rows and schedules a
        /// redraw on the UI thread.
        /// </summary>
        private void GetIncidentsCompleted(IAsyncResult result)
        {
            try
            {
                // Replaces the cache wholesale. If this throws, the previous cache is kept and no
                // redraw is scheduled, so on a first load the spinner keeps running.
                l_Incidents = DataManager.DataAccess.GetList<Incidents>(result, true);

                // UI controls may only be touched on the main thread, and this callback may arrive
                // on another thread, so the redraw is posted there.
                Device.BeginInvokeOnMainThread(DrawIncidentsList);
            }
            catch (Exception ex)
            {
                // Any failure while parsing or scheduling goes to the shared fault handler instead
                // of escaping the callback.
                DataManager.GenericFaultHandling(ex);
            }
        }

        /// <summary>
        /// Rebuilds the whole ItemsSource. It applies the tab's date filter, then the search text,
        /// sorts by creation date (newest first), maps each incident to a coloured row item, and
        /// finally chooses the empty-state label.
        /// </summary>
        private void DrawIncidentsList()
        {
            // Resets the stripe state so that every rebuild starts on background 1, whatever the
            // previous rebuild ended on.
            c_AlternatingRowColour = DataManager.Options.AlternatingRowBackground2;
            // Hiding and stopping the spinner here also lifts the tab-tap guard, because the
            // handlers check IsRunning.
            ai_Loading.IsVisible = false;
            ai_Loading.IsRunning = false;
            // The first draw enables searching, and later draws keep it enabled.
            e_Search.IsEnabled = true;
            lbl_NoResults.IsVisible = false;
            lbl_NoItems.IsVisible = false;

            List<ListViewItemIncident> lv_ListItems = new List<ListViewItemIncident>();

            // The term is lowercased and trimmed, and blank input becomes "". Contains("") is true
            // for any string, so an empty term lets every incident through.
            string s_SearchTerm = !string.IsNullOrWhiteSpace(e_Search.Text) ? e_Search.Text.ToLower().Trim() : "";

            List<Incidents> l_Current = new List<Incidents>();
            // Example: with today at midnight as T, Last30Days keeps incidents dated at or after T
            // minus 30 days. Incidents without a date are kept only by the All tab.
            if (f_Filter == Filter.Last30Days)
            {
                // DateTime.Now.Date is evaluated for each element. The HasValue check drops
                // incidents with no date before the comparison.
                l_Current = l_Incidents.Where((Incidents w) => w.IncidentDate.HasValue && w.IncidentDate >= DateTime.Now.Date.AddDays(-30)).ToList();
            }
            else if (f_Filter == Filter.Last6Months)
            {
                l_Current = l_Incidents.Where((Incidents w) => w.IncidentDate.HasValue && w.IncidentDate >= DateTime.Now.Date.AddMonths(-6)).ToList();
            }
            else if (f_Filter == Filter.All)
            {
                // ToList copies the cache, so the later filtering never changes l_Incidents.
                l_Current = l_Incidents.ToList();
            }

            // An incident matches if the term appears in its id as text, or in its lowercased
            // description or injured party name. Blank fields are skipped. The match runs before
            // sorting, and the rows are coloured in sorted order.
            foreach (Incidents incident in l_Current.Where((Incidents w) => w.IncidentId.ToString().Contains(s_SearchTerm)
                                || (!string.IsNullOrWhiteSpace(w.IncidentDescription) && w.IncidentDescription.ToLower().Contains(s_SearchTerm))
                                || (!string.IsNullOrWhiteSpace(w.InjuredPartyName) && w.InjuredPartyName.ToLower().Contains(s_SearchTerm))
                    ).OrderByDescending((Incidents o) => o.CreateDate))
            {
                // Copies every field of the incident into a row item. The stripe colour comes from
                // AlternatingRowColour, which is read exactly once per row to keep the
                // alternation.
                ListViewItemIncident lv_Inc = new ListViewItemIncident()
                {
                    TextColour = DataManager.Options.DarkText,
                    BackgroundColour = AlternatingRowColour,
                    AlarmActivated = incident.AlarmActivated,
                    AllToNotify = incident.AllToNotify,
                    Ambulance = incident.Ambulance,
                    BDM = incident.BDM,
                    BDMNotified = incident.BDMNotified,
                    BodyPartInjured = incident.BodyPartInjured,
                    CCTVRetained = incident.CCTVRetained,
                    Claim = incident.Claim,
                    ClosureDuration = incident.ClosureDuration,
                    CreateDate = incident.CreateDate,
                    CreateId = incident.CreateId,
                    CrimeReference = incident.CrimeReference,
                    DateReported = incident.DateReported,
                    DirectToHospital = incident.DirectToHospital,
                    EHInvolvement = incident.EHInvolvement,
                    EHInvolvementDesc = incident.EHInvolvementDesc,
                    EOEmail = incident.EOEmail,
                    EOIssuesRaised = incident.EOIssuesRaised,
                    EOName = incident.EOName,
                    EORatingGiven = incident.EORatingGiven,
                    EORatingScore = incident.EORatingScore,
                    EOReportIssued = incident.EOReportIssued,
                    EOTelephone = incident.EOTelephone,
                    Escalated = incident.Escalated,
                    EscalatedName = incident.EscalatedName,
                    EstimatedLoss = incident.EstimatedLoss,
                    ExcessOfClaim = incident.ExcessOfClaim,
                    FHSM = incident.FHSM,
                    FireBrigade = incident.FireBrigade,
                    FireCause = incident.FireCause,
                    FoodSubstance = incident.FoodSubstance,
                    FuturePrevention = incident.FuturePrevention,
                    GoodwillGesture = incident.GoodwillGesture,
                    GP = incident.GP,
                    GPSample = incident.GPSample,
                    GuestComplaintRefNo = incident.GuestComplaintRefNo,
                    GuestContacted = incident.GuestContacted,
                    HospitalOver24H = incident.HospitalOver24H,
                    HSEIncidentNumber = incident.HSEIncidentNumber,
                    IllAdults = incident.IllAdults,
                    IllChildren = incident.IllChildren,
                    Improvements = incident.Improvements,
                    IncidentDate = incident.IncidentDate,
                    IncidentDescription = incident.IncidentDescription,
                    IncidentId = incident.IncidentId,
                    IncidentLocation = incident.IncidentLocation,
                    IncidentTime = incident.IncidentTime,
                    IncidentType = incident.IncidentType,
                    Injured = incident.Injured,
                    InjuredPartyAddress = incident.InjuredPartyAddress,
                    InjuredPartyAge = incident.InjuredPartyAge,
                    InjuredPartyDOB = incident.InjuredPartyDOB,
                    InjuredPartyEmail = incident.InjuredPartyEmail,
                    InjuredPartyGender = incident.InjuredPartyGender,
                    InjuredPartyJobTitle = incident.InjuredPartyJobTitle,
                    InjuredPartyName = incident.InjuredPartyName,
                    InjuredPartyOffWork = incident.InjuredPartyOffWork,
                    InjuredPartyRelationship = incident.InjuredPartyRelationship,
                    InjuredPartyTelephone = incident.InjuredPartyTelephone,
                    InjuredPartyTitle = incident.InjuredPartyTitle,
                    Injury = incident.Injury,
                    KindOfAccident = incident.KindOfAccident,
                    Lighting = incident.Lighting,
                    Machines = incident.Machines,
                    MealsSold = incident.MealsSold,
                    MultiUserId = incident.MultiUserId,
                    NoFurtherActionDate = incident.NoFurtherActionDate,
                    NoFurtherActionUserId = incident.NoFurtherActionUserId,
                    OD = incident.OD,
                    OffendingPartyAddress = incident.OffendingPartyAddress,
                    OffendingPartyAge = incident.OffendingPartyAge,
                    OffendingPartyGender = incident.OffendingPartyGender,
                    OffendingPartyJobTitle = incident.OffendingPartyJobTitle,
                    OffendingPartyName = incident.OffendingPartyName,
                    OffendingPartyOffWork = incident.OffendingPartyOffWork,
                    OffendingPartyRelationship = incident.OffendingPartyRelationship,
                    OffWorkSevenDays = incident.OffWorkSevenDays,
                    OM = incident.OM,
                    OtherComments = incident.OtherComments,
                    PaidByClient = incident.PaidByClient,
                    PartyAdults = incident.PartyAdults,
                    PartyChildren = incident.PartyChildren,
                    PhotoProof = incident.PhotoProof,
                    Police = incident.Police,
                    ProductBatchCode = incident.ProductBatchCode,
                    ProductCode = incident.ProductCode,
                    ProductDeliveryDate = incident.ProductDeliveryDate,
                    ProductDistributor = incident.ProductDistributor,
                    ProductName = incident.ProductName,
                    ProductQualityIssue = incident.ProductQualityIssue,
                    ProductQuantityAffected = incident.ProductQuantityAffected,
                    ProductReachGuest = incident.ProductReachGuest,
                    ProductUseByDate = incident.ProductUseByDate,
                    PubClosure = incident.PubClosure,
                    PubNotifiedDate = incident.PubNotifiedDate,
                    PubTeamIllness = incident.PubTeamIllness,
                    PubTeamIllnessDesc = incident.PubTeamIllnessDesc,
                    ReasonForClosure = incident.ReasonForClosure,
                    Region = incident.Region,
                    ReportedBy = incident.ReportedBy,
                    ReportedToAuthorities = incident.ReportedToAuthorities,
                    Rescuscitation = incident.Rescuscitation,
                    Resolved = incident.Resolved,
                    RiddorReportable = incident.RiddorReportable,
                    RiskAssessment = incident.RiskAssessment,
                    Sensitive = incident.Sensitive,
                    Submitted = incident.Submitted,
                    SupplierResponseReceived = incident.SupplierResponseReceived,
                    SupportCentreNotes = incident.SupportCentreNotes,
                    Symptoms = incident.Symptoms,
                    Telephone = incident.Telephone,
                    TreatmentDetails = incident.TreatmentDetails,
                    TreatmentGiven = incident.TreatmentGiven,
                    TypeOfIncident = incident.TypeOfIncident,
                    Unconscious = incident.Unconscious,
                    Weapon = incident.Weapon,
                    WetDry = incident.WetDry,
                    WitnessDetails = incident.WitnessDetails,
                    Witnesses = incident.Witnesses,
                    EnteredBy = incident.EnteredBy,
                    EnteredByPosition = incident.EnteredByPosition
                };
                // Only for one specific branding name does the row get a dark grey divider colour.
                if (DataManager.Options.BrandingName == "Loungers")
                {
                    lv_Inc.DividerColour = DataManager.Options.DarkGrey;
                }
                // The title is the incident id, followed by " - " and the description if one
                // exists, or else the injured party name.
                lv_Inc.TitleText = incident.IncidentId.ToString();
                if (!string.IsNullOrWhiteSpace(incident.IncidentDescription))
                {
                    // These are verbatim strings, so they match the literal backslash-u escape
                    // text for carriage return and line feed. The combined pair is replaced first
                    // so that it becomes one space, not two.
                    lv_Inc.TitleText += " - " + incident.IncidentDescription.Replace(@"\u000d\u000a", " ").Replace(@"\u000d", " ").Replace(@"\u000a", " ");
                }
                else if (!string.IsNullOrWhiteSpace(incident.InjuredPartyName))
                {
                    lv_Inc.TitleText += " - " + incident.InjuredPartyName;
                }
                // The title goes through DecodeEncodedNonAsciiCharacters only after the line-break
                // escapes have already been turned into spaces.
                lv_Inc.TitleText = lv_Inc.TitleText.DecodeEncodedNonAsciiCharacters();
                // The second line is the incident date in day/month/year format; it is empty when
                // the incident has no date.
                lv_Inc.DescriptionText = incident.IncidentDate.HasValue ? incident.IncidentDate.Value.ToString("dd/MM/yyyy") : "";

                lv_ListItems.Add(lv_Inc);
            }
            // A new list is assigned on every draw, so the ListView always rebinds to a fresh set
            // of rows.
            lv_List.ItemsSource = lv_ListItems;

            // l_Current counts incidents before searching and lv_ListItems counts them after. So
            // an empty tab shows "No incidents", while a non-empty tab with no matches shows "No
            // search results".
            if (l_Current.Count() == 0)
            {
                lbl_NoItems.IsVisible = true;
            }
            else if (lv_ListItems.Count == 0)
            {
                lbl_NoResults.IsVisible = true;
            }
        }

        /// <summary>
        /// Stores the filter, restyles the tabs only if the chosen tab is not already selected, and
        /// always redraws. Re-tapping the active tab therefore redraws but neither logs nor
        /// recolours.
        /// </summary>
        private void SwitchTab(Filter SelectedFilter)
        {
            // The filter is set before the redraw at the end, which reads f_Filter.
            f_Filter = SelectedFilter;
            switch (SelectedFilter)
            {
                case Filter.Last30Days:
                    // The selected background colour is the only record of which tab is active. If
                    // it already shows selected, the log entry and restyle are skipped. The other
                    // two cases follow the same pattern.
                    if (g_Last30DaysBtn.BackgroundColor != DataManager.Options.SelectedTabBackground)
                    {
                        DataManager.RecordActivity((int)CustomActivity.Touch, "Incidents - Incident List - Last 30 Days Tab Selected");
                        g_Last30DaysBtn.BackgroundColor = DataManager.Options.SelectedTabBackground;
                        lbl_Last30Days.TextColor = DataManager.Options.SelectedTabText;

                        g_Last6MonthsBtn.BackgroundColor = DataManager.Options.TabBackground;
                        lbl_Last6Months.TextColor = DataManager.Options.TabText;

                        g_AllBtn.BackgroundColor = DataManager.Options.TabBackground;
                        lbl_All.TextColor = DataManager.Options.TabText;
                    }
                    break;
                case Filter.Last6Months:
                    if (g_Last6MonthsBtn.BackgroundColor != DataManager.Options.SelectedTabBackground)
                    {
                        DataManager.RecordActivity((int)CustomActivity.Touch, "Incidents - Incident List - Last 6 Months Tab Selected");
                        g_Last6MonthsBtn.BackgroundColor = DataManager.Options.SelectedTabBackground;
                        lbl_Last6Months.TextColor = DataManager.Options.SelectedTabText;

                        g_Last30DaysBtn.BackgroundColor = DataManager.Options.TabBackground;
                        lbl_Last30Days.TextColor = DataManager.Options.TabText;

                        g_AllBtn.BackgroundColor = DataManager.Options.TabBackground;
                        lbl_All.TextColor = DataManager.Options.TabText;
                    }
                    break;
                case Filter.All:
                    if (g_AllBtn.BackgroundColor != DataManager.Options.SelectedTabBackground)
                    {
                        DataManager.RecordActivity((int)CustomActivity.Touch, "Incidents - Incident List - All Tab Selected");
                        g_AllBtn.BackgroundColor = DataManager.Options.SelectedTabBackground;
                        lbl_All.TextColor = DataManager.Options.SelectedTabText;

                        g_Last6MonthsBtn.BackgroundColor = DataManager.Options.TabBackground;
                        lbl_Last6Months.TextColor = DataManager.Options.TabText;

                        g_Last30DaysBtn.BackgroundColor = DataManager.Options.TabBackground;
                        lbl_Last30Days.TextColor = DataManager.Options.TabText;
                    }
                    break;
            }
            // Runs in every case, so the list always reflects the newly chosen filter.
            DrawIncidentsList();
        }

        /// <summary>
        /// Row tap handler: it clears the selection, logs the tapped id and opens the add/edit page
        /// for that incident.
        /// </summary>
        private void ItemClicked(object sender, ItemTappedEventArgs e)
        {
            // Clearing SelectedItem removes the row highlight, so the same row can be tapped again
            // later.
            Incidents selectedItem = e.Item as Incidents;
            ((ListView)sender).SelectedItem = null;

            DataManager.RecordActivity((int)CustomActivity.Touch, "Incidents - Incidet List - Selected IncidentId:" + selectedItem.IncidentId.ToString());

            // Opens the add/edit page with the selected item as the incident to edit. The push is
            // not awaited.
            Navigation.PushAsync(new IncidentAddEdit(this.DataManager, s_Site, this, selectedItem));
        }

        #endregion
    }
}
