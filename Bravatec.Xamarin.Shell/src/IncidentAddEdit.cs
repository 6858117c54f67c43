/*
 * Builds and runs a tabbed form for reporting a new incident or editing an existing one for a
 * site. The constructor lays out the tab control and a Save button, plus a Submit button for
 * unsubmitted incidents under one branding. When editing, it first fetches the incident's extra
 * answers, then fills the form on the UI thread through LoadIncident, and Save stays disabled
 * until that finishes. GetIncidentViewFromForm reads the controls back into an Incidents object
 * through small picker and entry helpers that mirror how LoadIncident writes them. The
 * type-of-incident picker decides which panels and incident types appear, and uploaded document
 * ids are tied to the incident one at a time through a callback chain.
 */
using Plugin.Media;
using Plugin.Media.Abstractions;
using PCLStorage;
using Plugin.DownloadManager;
using Plugin.DownloadManager.Abstractions;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Linq;
using Xamarin.Forms;
using Bravatec.Xamarin.Forms;using Bravatec.Xamarin.Forms.Menu;using Bravatec.Xamarin.Forms.Menu.Abstracts;

namespace Bravatec.Xamarin.Shell
{
    public partial class IncidentAddEdit : MenuContainerPage
    {
        /// <summary>
        /// Last colour handed out by AlternatingRowColour. It starts at the type's default value,
        /// and only that getter changes it.
        /// </summary>
        private Color c_AlternatingRowColour;

        /// <summary>
        /// Each read flips the stored colour and returns the new one, so successive reads give
        /// Background1, Background2, Background1 and so on. The first read gives Background2 only
        /// if the stored default already equals Background1. Reading it just to look at it also
        /// moves the alternation on.
        /// </summary>
        Color AlternatingRowColour
        {
            get
            {
                if (c_AlternatingRowColour == this.DataManager.Options.AlternatingRowBackground1)
                {
                    c_AlternatingRowColour = this.DataManager.Options.AlternatingRowBackground2;
                }
                else
                {
                    c_AlternatingRowColour = this.DataManager.Options.AlternatingRowBackground1;
                }

                return c_AlternatingRowColour;
            }
        }

        #region Properties

        /// <summary>
        /// Styling options, the session, the user and data access all come from here. It is
        /// assigned first in the constructor because the following lines read it at once.
        /// </summary>
        private DataManager DataManager;
        private IncidentsList p_ParentPage;

        /// <summary>
        /// The incident being edited, or null for a new report. When it is set,
        /// GetIncidentViewFromForm writes into this same object, and SaveNextIncidentDocument needs
        /// its IncidentId.
        /// </summary>
        private Incidents i_Incident;
        /// <summary>
        /// Documents shown for the incident. UpdateDocumentCompleted sets ItemId on the entry whose
        /// DocumentId has just been tied, so this list matches what was saved.
        /// </summary>
        private List<Documents> l_Docs = new List<Documents>();
        /// <summary>
        /// Working copy of the extra answers, made with ToList from l_OriginalReturnedExtraFields.
        /// Adding or removing entries here leaves the fetched list as it came back.
        /// </summary>
        private List<IncidentExtras> l_IncidentExtraFields = new List<IncidentExtras>();
        private List<IncidentExtras> l_AmendedAndNewFields = new List<IncidentExtras>();
        /// <summary>
        /// Extra answers exactly as GetIncidentExtras returned them, kept beside the working copy.
        /// </summary>
        private List<IncidentExtras> l_OriginalReturnedExtraFields = new List<IncidentExtras>();

     
        /// <summary>
        /// Set only when the user's MultiId matches the value checked in the constructor. It
        /// switches on the larger set of fields in GetIncidentViewFromForm, LoadIncident and the
        /// type-of-incident handler.
        /// </summary>
        private bool b_LoungersIncident; 
        private Site_View s_Site;

        /// <summary>
        /// Makes the notice in OnAppearing show once per page instance rather than each time the
        /// page reappears.
        /// </summary>
        private bool _alerted;

        private string s_UploadFileExtension = "";
        private List<byte> l_BytesToUpload = new List<byte>();
        private int i_TotalBytesToUpload;
        private int i_UploadId;
        private int i_CurrentChunkNo;
        private int i_UploadChunkSize = 46080;
        /// <summary>
        /// Ids of uploaded documents not yet tied to the incident, handled front first.
        /// SaveNextIncidentDocument sends index 0, and UpdateDocumentCompleted removes it only
        /// after the server answers with one row.
        /// </summary>
        private List<int> l_NewUploadedDocIds = new List<int>();

        private Grid g_Container;

        #region Tabs and content
        private SideScrollingTabControl t_Tabs;
        private BackgroundButton btn_Save;
        private BackgroundButton btn_Upload;
        private BackgroundButton btn_Submitted;

        private StackLayout sl_General;
        private StackLayout sl_Description;
        private StackLayout sl_InjuredParty;
        private StackLayout sl_OffendingParty;
        private StackLayout sl_Injuries;
        private StackLayout sl_Witnesses;
        private StackLayout sl_Documents;
        private StackLayout sl_Other;
        private StackLayout sl_ComplaintDetails;
        private StackLayout sl_Guest;
        private StackLayout sl_Pub;
        private StackLayout sl_FollowUp;
        private StackLayout sl_Details;
        private StackLayout sl_VisitDetails;
        private StackLayout sl_DocImages;
        /// <summary>
        /// Spinner and its frame, both created hidden in BuildDocumentsTab.
        /// </summary>
        ActivityIndicator ai_Uploading;
        Frame f_Uploading;
        /// <summary>
        /// Only AddSubmitRow creates this, so it stays null when the Submit row isn't added.
        /// </summary>
        Frame f_SubmittedBtnBorder;

        #endregion Tabs and content

        #region Fields
        private Entry txt_Telephone;
        private Entry txt_TypeOfIncidentOther;
        private Entry txt_IncidentTypeOther;
        private Entry txt_LocationOther;
        private Entry txt_IPName;
        private Entry txt_IPAge;
        private Entry txt_IPRelationshipOther;
        private Entry txt_IPJobTitle;
        private Entry txt_OPName;
        private Entry txt_OPAge;
        private Entry txt_OPRelationshipOther;
        private Entry txt_OPJobTitle;
        private Entry txt_InjuryOccurredOther;
        private Entry txt_BodyPartInjuredOther;
        private Entry txt_TreatmentDetails;
        private Entry txt_InvoiceNo;
        private Entry txt_SimilarMeals;
        private Entry txt_MealsSoldPrevious;
        private Entry txt_MealsSoldFollowing;
        private Entry txt_ForeignBodyOther;
        private Entry txt_GuestName;
        private Entry txt_GuestTelephone;
        private Entry txt_GuestEmail;
        private Entry txt_GuestPartyAdult;
        private Entry txt_GuestPartyChild;
        private Entry txt_GuestIllAdult;
        private Entry txt_GuestIllChild;
        private Entry txt_GuestDuration;
        private Entry txt_ExpectedClosure;
        private Entry txt_FireExpectedClosure;
        private Entry txt_ClosurePremisesOther;
        private Entry txt_IncidentOccurrenceOther;
        private Entry txt_IncidentFireCauseOther;
        private Entry txt_VisitorName;
        private Entry txt_VisitorTelephone;
        private Entry txt_VisitorEmail;
        private Entry txt_VisitOther;
        private Entry txt_KindOfAccidentOther;
        private Entry txt_KindOfAccidentHeight;
        private Entry txt_NatureIssuesOther;
        private Entry txt_BatchCodeUseBy;
        private Entry txt_EatenWhen;
        private Entry txt_CrimeRef;
        private Entry txt_FoodDrinkName;
        private Entry txt_FoodDrinkCode;
        private Entry txt_FoodDrinkQuantity;

        private DatePicker dtp_IncidentDate;
        private DatePicker dtp_GuestVisit;
        private DatePicker dtp_BatchCodeUseBy;
        private DatePicker dtp_FoodDrinkDelivery;

        private TimePicker cbo_IncidentTime;
        private TimePicker tmp_GuestVisit;
        private TimePicker tmp_GuestOnsiteTime;

        public Picker cbo_TypeOfIncident;
        private Picker cbo_IncidentType;
        private Picker cbo_Location;
        private Picker rb_IPSex;
        private Picker cbo_IPRelationship;
        private Picker rb_IPOffWork;
        private Picker rb_OPSex;
        private Picker cbo_OPRelationship;
        private Picker rb_OPOffWork;
        private Picker cbo_InjuryOccurred;
        private Picker cbo_KindOfAccident;
        private Picker acb_BodyPartInjured;
        private Picker cbo_TreatmentGiven;
        private Picker rb_IPUnconscious;
        private Picker rb_IPResuscitation;
        private Picker rb_IPHospital24;
        private Picker rb_Witnesses;
        private Picker cbo_Supplier;
        private Picker cbo_NatureIssues;
        private Picker cbo_SupplierOptions;
        private Picker rb_IncidentCaptured;
        private Picker rb_Photographs;
        private Picker rb_WitnessStatement;
        private Picker rb_RiskAssessment;
        private Picker rb_Samples;
        private Picker rb_SampleAnalysis;
        private Picker rb_Results;
        private Picker rb_EHOLoungers;
        private Picker rb_NSF;
        private Picker rb_SkyGuard;
        private Picker rb_InjurySustained;
        private Picker rb_ReachGuest;
        private Picker rb_Goodwill;
        private Picker rb_GuestTitle;
        private Picker rb_GuestContacted;
        private Picker rb_Related;
        private Picker rb_GuestVisitGP;
        private Picker rb_GPSample;
        private Picker rb_Illness;
        private Picker rb_SimilarMeals;
        private Picker rb_EHO;
        private Picker rb_Hospitalised;
        private Picker rb_MedicalTreatment;
        private Picker cbo_ClosurePremises;
        private Picker cbo_ClosureReason;
        private Picker cbo_Visit;
        private Picker rb_Issues;
        private Picker rb_HygieneScore;
        private Picker cbo_HygieneRating;
        private Picker rb_AnythingInCommon;
        private Picker rb_FoodprepCeased;
        private Picker cbo_ComplaintType;
        private Picker cbo_IncidentOccurrence;
        private Picker cbo_IncidentSecurityType;
        private Picker cbo_FireCause;
        private Picker rb_FireBrigade;
        private Picker rb_PubClosed;
        private Picker rb_Police;
        private Picker cbo_ForeignBodyType;

        private Editor txt_AccidentDescription;
        private Editor txt_ClosureDescription;
        private Editor txt_FireDescription;
        private Editor txt_FoodPoisoningDescription;
        private Editor txt_ComplaintsDescription;
        private Editor txt_IPAddress;
        private Editor txt_OPAddress;
        private Editor txt_WitnessDetails;
        private Editor txt_OtherInformation;
        private Editor txt_Samples;
        private Editor txt_Results;
        private Editor txt_EHO;
        private Editor txt_EHOLoungers;
        private Editor txt_GuestAddress;
        private Editor txt_GuestSymptoms;
        private Editor txt_GPOutcomes;
        private Editor txt_Illness;
        private Editor txt_Hospitalised;
        private Editor txt_MedicalTreatment;
        private Editor txt_IncidentDetail;
        private Editor txt_PremisesOpen;
        private Editor txt_PreventAgain;
        private Editor txt_VisitorDesc;
        private Editor txt_VisitorIssues;
        private Editor txt_FollowUpDescription;
        private Editor txt_IncidentFoodDrinkDescription;
        private Editor txt_ComplaintOthersAffected;
        private Editor txt_AnythingInCommon;
        private Editor txt_SupplierDistributor;
        private Editor txt_FoodMadeInHouse;
        private Editor txt_ForeignBodyComplaint;
        private Editor txt_SecurityDescription;

        private Label lbl_IncidentNo;
        private Label tb_IPJobTitleLabel;
        private Label tb_IPOffWorkLabel;
        private Label tb_OPJobTitleLabel;
        private Label tb_OPOffWorkLabel;
        private Label lbl_InjParty;
        private Label lbl_Age;
        private Label lbl_Sex;
        private Label lbl_Samples;
        private Label lbl_SamplesAnalysis;
        private Label lbl_IncidentDescription;
        private Label lbl_SupplierOptions;
        private Label lbl_Results;
        private Label lbl_EHO;
        private Label lbl_NSF;
        private Label lbl_SkyGuard;
        private Label lbl_EHOLoungers;
        private Label lbl_HygieneScore;
        private Label lbl_HygieneRating;
        private Label lbl_InjurySustained;
        private Label lbl_ComplaintDesc;
        private Label lbl_ComplaintFoodDrinkDesc;
        private Label lbl_ComplaintOthersAffected;
        private Label lbl_TypeOfComplaint;
        private Label lbl_WhenEaten;
        private Label lbl_FoodMadeInHouse;
        private Label lbl_SupplierDistributor;
        private Label lbl_FoodPrepCeased;
        private Label lbl_WherePremises;
        private Label lbl_BatchCode;
        private Label lbl_DeliveryDate;
        private Label lbl_Quantity;

        private ListView lv_DocList;

        private StackLayout sl_Fire;
        private StackLayout sl_FireCause;
        private StackLayout sl_Crime;
        private StackLayout sl_Closure;
        private StackLayout sl_DescType;
        private StackLayout sl_SupplierIssue;
        private StackLayout sl_FoodComplaint;
        private StackLayout sl_ForeignBody;
        #endregion Fields
        #endregion Properties

        #region Methods
        /// <summary>
        /// Constructor, takes an Incidents object as a parameter to populate object, leave as null to to declare a new one
        /// </summary>
        /// <param name="IncidentData">Incident object to load fields from, or null to create one</param>
        public IncidentAddEdit(DataManager dataManager, Site_View Site, IncidentsList ParentPage, Incidents IncidentData = null) : base(false)
        {
            // s_Site is kept because it supplies the MultiUserId for a new incident and for each
            // document record sent by SaveNextIncidentDocument.
            DataManager = dataManager;
            p_ParentPage = ParentPage;
            i_Incident = IncidentData;
            s_Site = Site;
            // The option values decide whether the navigation bar and its back button show on this
            // page.
            NavigationPage.SetHasBackButton(this, this.DataManager.Options.ShowNavbarButtons);
            NavigationPage.SetHasNavigationBar(this, this.DataManager.Options.ShowNavBarMenu);

            if (this.DataManager.Options.BackgroundImage != null)
            {
                this.BackgroundImage =
                    this.DataManager.Options.BackgroundImage;
            }

            // Only this exact MultiId turns on the wider form; any other user gets the common
            // fields only.
            if (this.DataManager.MultiUser.MultiId == 67643)
            {
                b_LoungersIncident = true;
            }

            
            // The title uses the same test, an incident passed or not, that later chooses between
            // fetching extras and enabling Save at once.
            this.Title = i_Incident != null? "Edit Incident": "Report Incident";

            // t_Tabs is created before BuildTabs runs, and FormIsValid later uses it to jump back
            // to the General tab.
            t_Tabs = new SideScrollingTabControl(DataManager, "Incidents - Add Edit - Tab Clicked - ", this);
            BuildTabs(Tabs.General);

            g_Container = new Grid()
            {
                Padding = 0,
                RowSpacing = 5,
                ColumnSpacing = 0,
            };

            // Row 0 takes all spare height for the tabs, and row 1 sizes to the Save button, so
            // the button stays pinned below the tabs.
            g_Container.RowDefinitions.Add(new RowDefinition() {Height = new GridLength(1, GridUnitType.Star)});
            g_Container.RowDefinitions.Add(new RowDefinition() {Height = new GridLength(1, GridUnitType.Auto)});
            g_Container.Children.Add(t_Tabs);

            // Save starts disabled. It is enabled straight away for a new incident, or at the end
            // of LoadIncident when editing, so an incident can't be saved before its values are on
            // the form.
            btn_Save = new BackgroundButton()
            {
                IsEnabled = false,
                FontFamily = this.DataManager.Options.TextFamily,
                FontSize = this.DataManager.Options.LargeTextSize,
                Text = "Save Changes",
                BackgroundColor = this.DataManager.Options.ButtonBackground,
                TextColor = this.DataManager.Options.ButtonText,
                FontAttributes = FontAttributes.Bold,
                BorderRadius = this.DataManager.Options.MainButtonBorders,
            };

            btn_Save.Clicked += btn_Save_Clicked;

            Frame f_Saver = new Frame(){
                HasShadow = false,
                BackgroundColor = this.DataManager.Options.Transparent,
                Padding = new Thickness(3,2)};
            f_Saver.Content = btn_Save;

            // The framed Save button goes in column 0, row 1, the auto-sized row.
            g_Container.Children.Add(f_Saver, 0, 1);


        
            // The Submit row is added only for that branding name and for an existing incident
            // whose Submitted value is still null. It goes into a third row under Save.
            if (this.DataManager.Options.BrandingName == "Loungers" && IncidentData != null && IncidentData.Submitted == null)
            {
                AddSubmitRow(g_Container);
            }

            this.Content = g_Container;

            PreNavigationNotice.Active = true;

            if (i_Incident != null)
            {
                // When editing, the extra answers are fetched first and the form is filled only in
                // the callback, so both extra-answer lists are set before LoadIncident runs.
                this.DataManager.DataAccess.CallProcedure(DataManager.SessionId, "GetIncidentExtras",
                    new List<Param>()
                    {
                        new Param("IncidentId", i_Incident.IncidentId)
                    }, result => {
                        try
                        {
                            l_OriginalReturnedExtraFields =  this.DataManager.DataAccess.GetList<IncidentExtras>(result,
                                true);

                            // The working list starts as a separate list holding the same entries
                            // as the fetched one.
                            l_IncidentExtraFields = l_OriginalReturnedExtraFields.ToList();

                            // Filling the controls is posted to the main thread, because
                            // Xamarin.Forms controls must be changed there and the callback need
                            // not run on it.
                            Device.BeginInvokeOnMainThread(
                                () =>
                                {
                                    LoadIncident(i_Incident);
                                });
                        }
                        catch (Exception e)
                        {
                            // If the fetch or parse fails, it goes to the shared fault handler.
                            // LoadIncident then never runs and Save stays disabled.
                            DataManager.GenericFaultHandling(e);
                        }
                    });
            }
            else
            {
                // A new incident has nothing to load, so Save is usable at once.
                btn_Save.IsEnabled = true;

 
                    // The supplier handler is attached only for a new incident. cbo_Supplier is
                    // dereferenced here, so it has to exist by the time the constructor reaches
                    // this line.
                    cbo_Supplier.SelectedIndexChanged += cbo_Supplier_SelectionChanged;

            }


        }

        /// <summary>
        /// Adds an auto-sized third row holding a Submit button framed like Save. The button raises
        /// the same btn_Save_Clicked handler, so both buttons share one save path. The frame is
        /// placed at row 2, which assumes the constructor's two rows are already there.
        /// </summary>
        void AddSubmitRow(Grid g)
        {
            g.RowDefinitions.Add(new RowDefinition() { Height = new GridLength(1, GridUnitType.Auto) });
            btn_Submitted = new BackgroundButton()
            {
                FontFamily = this.DataManager.Options.TextFamily,
                FontSize = this.DataManager.Options.LargeTextSize,
                Text = "Submit",
                BackgroundColor = this.DataManager.Options.ButtonBackground,
                TextColor = this.DataManager.Options.ButtonText,
                FontAttributes = FontAttributes.Bold,
                BorderRadius = this.DataManager.Options.MainButtonBorders,
            };

            btn_Submitted.Clicked += btn_Save_Clicked;


            f_SubmittedBtnBorder = new Frame(){
                HasShadow = false,
                BackgroundColor = this.DataManager.Options.Transparent,
                Padding = new Thickness(3,2)};
            f_SubmittedBtnBorder.Content = btn_Submitted;
            g.Children.Add(f_SubmittedBtnBorder, 0, 2);
        }



        /// <summary>
        /// Shows the save reminder on the first appearance only. The alert isn't awaited, so the
        /// flag is set straight away and OnAppearing returns while the alert is still open.
        /// </summary>
        protected override void OnAppearing()
        {
            base.OnAppearing();
            if (!_alerted)
            {
                DisplayAlert("Notice", "Please ensure that all changes are saved before navigating back.", "Close");
                _alerted = true;
            }
        }


        #endregion Methods

        #region Form

        /// <summary>
        /// The form can be sent once a type of incident is chosen; with ShowMessages the user is
        /// told so and taken to the General tab.
        /// </summary>
        private bool FormIsValid(bool ShowMessages)
        {
            // Index -1 means nothing is chosen and index 0 is the placeholder entry, so both fail.
            // The selection handler likewise treats only indexes above 0 as a chosen type.
            if (cbo_TypeOfIncident.SelectedIndex < 1)
            {
                if (ShowMessages)
                {
                    t_Tabs.SelectTab("General");
                    DisplayAlert("Required Field", "Please select 'Type of Incident'", "OK");
                }
                return false;
            }

            return true;
        }

        /// <summary>
        /// Builds the incident from the form. An incident being edited keeps its id, site and the
        /// columns the form doesn't show; a new one is made for the site. Pickers give their text
        /// (the Other box's text for "Other (please specify)"), yes/no pickers 1, 0 or null.
        /// </summary>
        private Incidents GetIncidentViewFromForm()
        {
            // With i_Incident set, ?? returns that same object, so the form's values are written
            // straight into the incident this page holds. A new incident gets IncidentId 0 and the
            // site's MultiUserId.
            Incidents i = i_Incident ?? new Incidents() { IncidentId = 0, MultiUserId = s_Site.SiteMultiUserId };

            // General
            i.Telephone = txt_Telephone.Text;
            i.IncidentDate = dtp_IncidentDate.Date;
            // The escaped colon is needed in TimeSpan custom formats. 9:05 a.m. becomes "09:05",
            // which TimeSpan.TryParse in LoadIncident reads back.
            i.IncidentTime = cbo_IncidentTime.Time.ToString(@"hh\:mm");
            // If "Other (please specify)" is chosen but its box is empty, the stored text is
            // "Other (please specify)" itself.
            i.TypeOfIncident = PickerValue(cbo_TypeOfIncident, txt_TypeOfIncidentOther);

            // Description
            i.IncidentType = PickerValue(cbo_IncidentType, txt_IncidentTypeOther);
            i.IncidentLocation = PickerValue(cbo_Location, txt_LocationOther);
            i.IncidentDescription = txt_AccidentDescription.Text;

            // Injured party
            i.InjuredPartyName = txt_IPName.Text;
            i.InjuredPartyAddress = txt_IPAddress.Text;
            // No Other box is passed, so only a listed item's text can come back.
            i.InjuredPartyGender = PickerValue(rb_IPSex, null);
            // An age such as "12a", or an empty box, is stored as null rather than 0.
            i.InjuredPartyAge = EntryNumber(txt_IPAge);
            i.InjuredPartyRelationship = PickerValue(cbo_IPRelationship, txt_IPRelationshipOther);
            i.InjuredPartyJobTitle = txt_IPJobTitle.Text;
            i.InjuredPartyOffWork = YesNoValue(rb_IPOffWork);

            // Offending party
            i.OffendingPartyName = txt_OPName.Text;
            i.OffendingPartyAddress = txt_OPAddress.Text;
            i.OffendingPartyGender = PickerValue(rb_OPSex, null);
            i.OffendingPartyAge = EntryNumber(txt_OPAge);
            i.OffendingPartyRelationship = PickerValue(cbo_OPRelationship, txt_OPRelationshipOther);
            i.OffendingPartyJobTitle = txt_OPJobTitle.Text;
            i.OffendingPartyOffWork = YesNoValue(rb_OPOffWork);

            // Injuries
            i.Injury = PickerValue(cbo_InjuryOccurred, txt_InjuryOccurredOther);
            i.BodyPartInjured = PickerValue(acb_BodyPartInjured, txt_BodyPartInjuredOther);
            i.TreatmentGiven = PickerValue(cbo_TreatmentGiven, null);
            i.TreatmentDetails = txt_TreatmentDetails.Text;
            i.Unconscious = YesNoValue(rb_IPUnconscious);
            i.Rescuscitation = YesNoValue(rb_IPResuscitation);
            i.HospitalOver24H = YesNoValue(rb_IPHospital24);

            // Witnesses and other
            i.Witnesses = YesNoValue(rb_Witnesses);
            i.WitnessDetails = txt_WitnessDetails.Text;
            i.OtherComments = txt_OtherInformation.Text;

            // The remaining properties exist only on the wider form, so for other users they are
            // left untouched. On an edit they keep their loaded values; on a new incident they
            // keep their defaults.
            if (b_LoungersIncident)
            {
                // Description (the Loungers form's own questions)
                i.KindOfAccident = PickerValue(cbo_KindOfAccident, txt_KindOfAccidentOther);
                i.Injured = YesNoValue(rb_InjurySustained);

                // Details
                i.ReasonForClosure = PickerValue(cbo_ClosureReason, null);
                i.ClosureDuration = EntryNumber(txt_ExpectedClosure);
                i.Improvements = txt_PreventAgain.Text;
                i.FireCause = PickerValue(cbo_FireCause, txt_IncidentFireCauseOther);
                i.FireBrigade = YesNoValue(rb_FireBrigade);
                i.PubClosure = YesNoValue(rb_PubClosed);
                i.Police = YesNoValue(rb_Police);
                i.CrimeReference = txt_CrimeRef.Text;

                // Visit details
                i.EOName = txt_VisitorName.Text;
                i.EOTelephone = txt_VisitorTelephone.Text;
                i.EOEmail = txt_VisitorEmail.Text;
                i.EOIssuesRaised = txt_VisitorIssues.Text;
                i.EOReportIssued = YesNoValue(rb_Issues);
                i.EORatingScore = YesNoValue(rb_HygieneScore);
                i.EORatingGiven = PickerValue(cbo_HygieneRating, null);

                // Complaint details
                i.ProductQualityIssue = PickerValue(cbo_NatureIssues, txt_NatureIssuesOther);
                i.FoodSubstance = PickerValue(cbo_ForeignBodyType, txt_ForeignBodyOther);

                // Guest
                i.ProductReachGuest = YesNoValue(rb_ReachGuest);
                i.GoodwillGesture = PickerValue(rb_Goodwill, null);
                i.InjuredPartyTitle = PickerValue(rb_GuestTitle, null);
                i.InjuredPartyTelephone = txt_GuestTelephone.Text;
                i.InjuredPartyEmail = txt_GuestEmail.Text;
                i.GuestContacted = YesNoValue(rb_GuestContacted);
                i.PartyAdults = EntryNumber(txt_GuestPartyAdult);
                i.PartyChildren = EntryNumber(txt_GuestPartyChild);
                i.IllAdults = EntryNumber(txt_GuestIllAdult);
                i.IllChildren = EntryNumber(txt_GuestIllChild);
                i.Symptoms = txt_GuestSymptoms.Text;
                i.GP = YesNoValue(rb_GuestVisitGP);
                i.GPSample = YesNoValue(rb_GPSample);

                // Pub
                i.PubTeamIllness = YesNoValue(rb_Illness);
                i.PubTeamIllnessDesc = txt_Illness.Text;
                i.MealsSold = EntryNumber(txt_SimilarMeals);
                i.EHInvolvement = YesNoValue(rb_EHO);
                i.EHInvolvementDesc = txt_EHO.Text;

                // The follow-up tab answers the witness question for this form.
                FollowUpTabFromForm(i);
                FoodProductTabFromForm(i);
                // This compares the text PickerValue returned. It matches only when that exact
                // list item is chosen, not when a typed Other value is stored.
                if (i.TypeOfIncident == "Food Poisoning/Allergy")
                {
                    LoungersFoodPoisoningDetailsFromForm(i);
                }
            }

            return i;
        }

        /// <summary>
        /// Fills the form from the incident being edited, then its extra answers (Loungers) and
        /// its documents, and lets it be saved.
        /// </summary>
        private void LoadIncident(Incidents i)
        {
            // The setters below leave a control unchanged for a null or unmatched value, so in
            // those cases the control shows whatever this reset leaves.
            ResetAddEditIncidentForm();

            // General; the type of incident is chosen first, as it fills the incident types.
            txt_Telephone.Text = i.Telephone;
            // A null date leaves the picker on the date it already had.
            if (i.IncidentDate.HasValue)
            {
                dtp_IncidentDate.Date = i.IncidentDate.Value;
            }
            TimeSpan ts_Time;
            // "14:05" parses to 14 h 5 min. A null or unparseable time leaves the time picker
            // unchanged.
            if (TimeSpan.TryParse(i.IncidentTime, out ts_Time))
            {
                cbo_IncidentTime.Time = ts_Time;
            }
            // Selecting the type refills cbo_IncidentType and resets it to index 0. Moving this
            // below the incident type line would wipe the loaded incident type.
            SelectPickerValue(cbo_TypeOfIncident, txt_TypeOfIncidentOther, i.TypeOfIncident);

            // Description
            SelectPickerValue(cbo_IncidentType, txt_IncidentTypeOther, i.IncidentType);
            SelectPickerValue(cbo_Location, txt_LocationOther, i.IncidentLocation);
            txt_AccidentDescription.Text = i.IncidentDescription;

            // Injured party
            txt_IPName.Text = i.InjuredPartyName;
            txt_IPAddress.Text = i.InjuredPartyAddress;
            SelectPickerValue(rb_IPSex, null, i.InjuredPartyGender);
            // A null number shows as an empty box rather than "0", and EntryNumber turns an empty
            // box back into null on save.
            txt_IPAge.Text = i.InjuredPartyAge.HasValue ? i.InjuredPartyAge.Value.ToString() : "";
            SelectPickerValue(cbo_IPRelationship, txt_IPRelationshipOther, i.InjuredPartyRelationship);
            txt_IPJobTitle.Text = i.InjuredPartyJobTitle;
            // SelectYesNo sets index 1 for 1 and index 2 for 0, and leaves the picker alone for
            // null.
            SelectYesNo(rb_IPOffWork, i.InjuredPartyOffWork);

            // Offending party
            txt_OPName.Text = i.OffendingPartyName;
            txt_OPAddress.Text = i.OffendingPartyAddress;
            SelectPickerValue(rb_OPSex, null, i.OffendingPartyGender);
            txt_OPAge.Text = i.OffendingPartyAge.HasValue ? i.OffendingPartyAge.Value.ToString() : "";
            SelectPickerValue(cbo_OPRelationship, txt_OPRelationshipOther, i.OffendingPartyRelationship);
            txt_OPJobTitle.Text = i.OffendingPartyJobTitle;
            SelectYesNo(rb_OPOffWork, i.OffendingPartyOffWork);

            // Injuries
            SelectPickerValue(cbo_InjuryOccurred, txt_InjuryOccurredOther, i.Injury);
            SelectPickerValue(acb_BodyPartInjured, txt_BodyPartInjuredOther, i.BodyPartInjured);
            SelectPickerValue(cbo_TreatmentGiven, null, i.TreatmentGiven);
            txt_TreatmentDetails.Text = i.TreatmentDetails;
            SelectYesNo(rb_IPUnconscious, i.Unconscious);
            SelectYesNo(rb_IPResuscitation, i.Rescuscitation);
            SelectYesNo(rb_IPHospital24, i.HospitalOver24H);

            // Witnesses and other
            SelectYesNo(rb_Witnesses, i.Witnesses);
            txt_WitnessDetails.Text = i.WitnessDetails;
            txt_OtherInformation.Text = i.OtherComments;

            if (b_LoungersIncident)
            {
                // Description (the Loungers form's own questions)
                SelectPickerValue(cbo_KindOfAccident, txt_KindOfAccidentOther, i.KindOfAccident);
                SelectYesNo(rb_InjurySustained, i.Injured);

                // Details
                SelectPickerValue(cbo_ClosureReason, null, i.ReasonForClosure);
                txt_ExpectedClosure.Text = i.ClosureDuration.HasValue ? i.ClosureDuration.Value.ToString() : "";
                txt_PreventAgain.Text = i.Improvements;
                SelectPickerValue(cbo_FireCause, txt_IncidentFireCauseOther, i.FireCause);
                SelectYesNo(rb_FireBrigade, i.FireBrigade);
                SelectYesNo(rb_PubClosed, i.PubClosure);
                SelectYesNo(rb_Police, i.Police);
                txt_CrimeRef.Text = i.CrimeReference;

                // Visit details
                txt_VisitorName.Text = i.EOName;
                txt_VisitorTelephone.Text = i.EOTelephone;
                txt_VisitorEmail.Text = i.EOEmail;
                txt_VisitorIssues.Text = i.EOIssuesRaised;
                SelectYesNo(rb_Issues, i.EOReportIssued);
                SelectYesNo(rb_HygieneScore, i.EORatingScore);
                SelectPickerValue(cbo_HygieneRating, null, i.EORatingGiven);

                // Complaint details
                SelectPickerValue(cbo_NatureIssues, txt_NatureIssuesOther, i.ProductQualityIssue);
                SelectPickerValue(cbo_ForeignBodyType, txt_ForeignBodyOther, i.FoodSubstance);
                txt_FoodDrinkName.Text = i.ProductName;
                txt_FoodDrinkCode.Text = i.ProductCode;
                txt_BatchCodeUseBy.Text = i.ProductBatchCode;
                txt_FoodDrinkQuantity.Text = i.ProductQuantityAffected;
                // ProductDistributor feeds two controls. The supplier picker is selected only if
                // the value is one of its items, as no Other box is passed; the free-text box
                // always gets the value.
                SelectPickerValue(cbo_SupplierOptions, null, i.ProductDistributor);
                txt_SupplierDistributor.Text = i.ProductDistributor;
                if (i.ProductUseByDate.HasValue)
                {
                    dtp_BatchCodeUseBy.Date = i.ProductUseByDate.Value;
                }
                if (i.ProductDeliveryDate.HasValue)
                {
                    dtp_FoodDrinkDelivery.Date = i.ProductDeliveryDate.Value;
                }

                // Guest
                SelectYesNo(rb_ReachGuest, i.ProductReachGuest);
                SelectPickerValue(rb_Goodwill, null, i.GoodwillGesture);
                SelectPickerValue(rb_GuestTitle, null, i.InjuredPartyTitle);
                txt_GuestTelephone.Text = i.InjuredPartyTelephone;
                txt_GuestEmail.Text = i.InjuredPartyEmail;
                SelectYesNo(rb_GuestContacted, i.GuestContacted);
                txt_GuestPartyAdult.Text = i.PartyAdults.HasValue ? i.PartyAdults.Value.ToString() : "";
                txt_GuestPartyChild.Text = i.PartyChildren.HasValue ? i.PartyChildren.Value.ToString() : "";
                txt_GuestIllAdult.Text = i.IllAdults.HasValue ? i.IllAdults.Value.ToString() : "";
                txt_GuestIllChild.Text = i.IllChildren.HasValue ? i.IllChildren.Value.ToString() : "";
                txt_GuestSymptoms.Text = i.Symptoms;
                SelectYesNo(rb_GuestVisitGP, i.GP);
                SelectYesNo(rb_GPSample, i.GPSample);

                // Pub
                SelectYesNo(rb_Illness, i.PubTeamIllness);
                txt_Illness.Text = i.PubTeamIllnessDesc;
                txt_SimilarMeals.Text = i.MealsSold.HasValue ? i.MealsSold.Value.ToString() : "";
                SelectYesNo(rb_EHO, i.EHInvolvement);
                txt_EHO.Text = i.EHInvolvementDesc;

                // Follow-up
                SelectYesNo(rb_IncidentCaptured, i.CCTVRetained);
                SelectYesNo(rb_SkyGuard, i.AlarmActivated);
                SelectYesNo(rb_Photographs, i.PhotoProof);
                // The witness-statement picker is loaded from Witnesses, the same value
                // rb_Witnesses shows above.
                SelectYesNo(rb_WitnessStatement, i.Witnesses);
                SelectYesNo(rb_RiskAssessment, i.RiskAssessment);
                txt_FollowUpDescription.Text = i.FuturePrevention;

                // Extra answers are applied after the main fields, from the lists the constructor
                // set before calling LoadIncident.
                LoadIncidentExtraFields();
            }

            GetDocs();

            // Save is enabled as the last step, once every control above has been set.
            btn_Save.IsEnabled = true;
        }

        /// <summary>
        /// Ties the first uploaded document that waits in l_NewUploadedDocIds to the incident and
        /// makes it active, saving its record again (InsertDocument with its DocumentId);
        /// UpdateDocumentCompleted takes it off the list and calls back here, so documents are
        /// tied one at a time until the list is empty.
        /// </summary>
        private void SaveNextIncidentDocument()
        {
            // An empty list ends the chain without a call. Each call sends only the first id, and
            // i_Incident must be set for its IncidentId.
            if (l_NewUploadedDocIds.Count > 0)
            {
                DataManager.DataAccess.CallProcedure(DataManager.SessionId, "InsertDocument", new List<Param>()
                {
                    new Param("DocumentId", l_NewUploadedDocIds[0]),
                    new Param("MultiUserId", s_Site.SiteMultiUserId),
                    new Param("DocumentType", "Incident"),
                    new Param("CreateId", DataManager.MultiUser.MultiUserId),
                    new Param("ItemId", i_Incident.IncidentId),
                    new Param("Active", 1)
                }, UpdateDocumentCompleted);
            }
        }

        /// <summary>
        /// The chain moves on only when exactly one row comes back, as for the extra answers.
        /// </summary>
        private void UpdateDocumentCompleted(IAsyncResult result)
        {
            try
            {
                var returnList = DataManager.DataAccess.GetList<IdObj>(result);
                // Any other row count leaves the id at the front and stops the chain, so later ids
                // stay untied until SaveNextIncidentDocument is called again. A thrown error stops
                // it the same way.
                if (returnList.Count == 1)
                {
                    // The local document, if it is listed, gets the incident id so l_Docs matches
                    // what was saved.
                    Documents d_Tied = l_Docs.FirstOrDefault(f => f.DocumentId == l_NewUploadedDocIds[0]);
                    if (d_Tied != null)
                    {
                        d_Tied.ItemId = i_Incident.IncidentId;
                    }
                    // Removing the id before the next call is what moves the chain on. Calling
                    // first would send the same id again.
                    l_NewUploadedDocIds.RemoveAt(0);
                    SaveNextIncidentDocument();
                }
            }
            catch (Exception ex)
            {
                DataManager.GenericFaultHandling(ex);
            }
        }

        #endregion

        #region Tabs

        /// <summary>
        /// The upload button, the photo strip and the list of the other documents; DrawDocs fills
        /// the strip and the list.
        /// </summary>
        private void BuildDocumentsTab()
        {
            // Clearing first means a rebuild replaces the children instead of adding a second set,
            // and the fields below then point at the new controls.
            sl_Documents.Children.Clear();

            btn_Upload = new BackgroundButton()
            {
                FontFamily = DataManager.Options.TextFamily,
                FontSize = DataManager.Options.LargeTextSize,
                Text = "Upload Image",
                BackgroundColor = DataManager.Options.ButtonBackground,
                TextColor = DataManager.Options.ButtonText,
                FontAttributes = FontAttributes.Bold,
                BorderRadius = DataManager.Options.MainButtonBorders
            };
            btn_Upload.Clicked += Image_Upload_Button_Clicked;
            sl_Documents.Children.Add(btn_Upload);

            AddSpacer(sl_Documents);

            // Shown while an image uploads.
            ai_Uploading = new ActivityIndicator()
            {
                IsVisible = false,
                IsRunning = false,
                WidthRequest = 30,
                HeightRequest = 30,
                HorizontalOptions = LayoutOptions.Center,
                VerticalOptions = LayoutOptions.Center
            };
            // Both the frame and its spinner start hidden, so showing the spinner also needs the
            // frame made visible.
            f_Uploading = new Frame()
            {
                IsVisible = false,
                HasShadow = false,
                BackgroundColor = DataManager.Options.Transparent,
                Padding = 0,
                Content = ai_Uploading
            };
            sl_Documents.Children.Add(f_Uploading);

            sl_DocImages = new StackLayout()
            {
                Orientation = StackOrientation.Vertical,
                Spacing = 5
            };
            sl_Documents.Children.Add(sl_DocImages);

            lv_DocList = new ListView()
            {
                BackgroundColor = DataManager.Options.PageBackground,
                RowHeight = 40,
                SeparatorVisibility = SeparatorVisibility.None,
                ItemTemplate = new DataTemplate(typeof(ListViewRow))
            };
            sl_Documents.Children.Add(lv_DocList);
        }

        /// <summary>
        /// Rebuilds the Other tab with a label and an auto-sizing editor. The editor is stored in
        /// txt_OtherInformation, which GetIncidentViewFromForm and LoadIncident read and write, so
        /// this has to run before either.
        /// </summary>
        private void BuildOtherTab()
        {
            sl_Other.Children.Clear();

            sl_Other.Children.Add(new Label() { Text = "Other information:", FontSize = DataManager.Options.SmallTextSize, TextColor = DataManager.Options.DarkText });
            // The font size is a fixed 16 here, while the label uses the options' small size. The
            // keyboard capitalises sentences.
            txt_OtherInformation = new EditorAutoHeight() { FontSize = 16, BackgroundColor = DataManager.Options.InputBackgroundColor, TextColor = DataManager.Options.InputTextColor, Keyboard = Keyboard.Create(KeyboardFlags.CapitalizeSentence) };
            sl_Other.Children.Add(txt_OtherInformation);
        }

        /// <summary>
        /// Shows the Other box for "Other (please specify)", and lists the incident types once a
        /// type of incident is chosen (going back to "-- Please Select --" disables the incident
        /// type picker). A chosen type shows the other tabs' panels, which are built hidden (the
        /// tabs can't be opened before), and on the Loungers form sets the description, details
        /// and complaint fields for it.
        /// </summary>
        void cbo_TypeOfIncident_SelectionChanged(object sender, EventArgs e)
        {
            // Index -1 (nothing chosen) would fail when indexing Items, so that state is skipped.
            if (cbo_TypeOfIncident.SelectedIndex != -1)
            {
                string s_option = cbo_TypeOfIncident.Items[cbo_TypeOfIncident.SelectedIndex];

                if (txt_TypeOfIncidentOther != null)
                {
                    // The box shows only for the Other item and hides again for any other choice.
                    txt_TypeOfIncidentOther.IsVisible = s_option == "Other (please specify)";
                }

                // The Description tab is built after the General tab, so the first selection,
                // made while General is built, finds no incident type picker yet.
                if (cbo_IncidentType != null)
                {
                    // Rebuilding from scratch drops any chosen incident type. When only the
                    // placeholder is left, because the type went back to index 0, the picker is
                    // also disabled below.
                    cbo_IncidentType.Items.Clear();
                    cbo_IncidentType.Items.Add("-- Please Select --");
                    if (cbo_TypeOfIncident.SelectedIndex > 0)
                    {
                        // Accident/Incident and Near Miss set the injury question, which only the
                        // Loungers form has.
                        if (b_LoungersIncident)
                        {
                            cbo_IncidentType.Items.Add("Accident/Incident");
                            cbo_IncidentType.Items.Add("Near Miss");
                        }
                        // On the wider form the list is placeholder, Accident/Incident, Near Miss,
                        // Fell from height, Other, which is five items; otherwise it has three.
                        cbo_IncidentType.Items.Add("Fell from height (specify height)");
                        cbo_IncidentType.Items.Add("Other (please specify)");
                    }
                    cbo_IncidentType.SelectedIndex = 0;
                    cbo_IncidentType.IsEnabled = cbo_TypeOfIncident.SelectedIndex > 0;
                }

                if (cbo_TypeOfIncident.SelectedIndex > 0)
                {
                    // Panels are only ever shown here. Going back to the placeholder doesn't hide
                    // them again.
                    foreach (StackLayout sl_Panel in new[] { sl_Description, sl_Details, sl_VisitDetails, sl_InjuredParty, sl_OffendingParty, sl_Injuries, sl_Witnesses, sl_ComplaintDetails, sl_Guest, sl_Pub, sl_FollowUp, sl_Documents, sl_Other })
                    {
                        sl_Panel.IsVisible = true;
                    }

                    // The description, details and complaint sections are those of the
                    // Loungers form and its types of incident.
                    if (b_LoungersIncident)
                    {
                        // The checks run in order and the first match wins, so an option holding
                        // both "Accident" and "Fire" maps to Accident. "Fire" must start the
                        // option, while the others may appear anywhere in it. An option matching
                        // none passes an empty string on.
                        string s_IncidentType = "";
                        if (s_option.Contains("Accident"))
                        {
                            s_IncidentType = "Accident";
                        }
                        else if (s_option.StartsWith("Fire"))
                        {
                            s_IncidentType = "Fire";
                        }
                        else if (s_option.Contains("Security"))
                        {
                            s_IncidentType = "Security";
                        }
                        else if (s_option.Contains("Closure"))
                        {
                            s_IncidentType = "Closure";
                        }
                        else if (s_option.Contains("Supplier"))
                        {
                            s_IncidentType = "Supplier";
                        }
                        else if (s_option.Contains("Foreign Body"))
                        {
                            s_IncidentType = "Foreign Body";
                        }
                        else if (s_option.Contains("Food Poisoning"))
                        {
                            s_IncidentType = "Food Poisoning";
                        }

                        // All three get the same derived key, so the description, details and
                        // complaint sections are switched together.
                        TurnOnDescriptionFields(s_IncidentType);
                        TurnOnDetailsFields(s_IncidentType);
                        TurnOnComplaintDetails(s_IncidentType);
                    }
                }
            }
        }

        #endregion

        #region Form helpers

        /// <summary>
        /// The picker's text, or the Other box's text when "Other (please specify)" is chosen and
        /// filled in; null while nothing is chosen.
        /// </summary>
        private string PickerValue(Picker p_Picker, Entry txt_Other)
        {
            // Both -1 and the placeholder at 0 give null, so an unanswered picker clears the
            // property.
            if (p_Picker.SelectedIndex < 1)
            {
                return null;
            }

            string s_Value = p_Picker.Items[p_Picker.SelectedIndex];
            // With no Other box (as for gender) or a blank one, the item text is returned. For
            // example, Other chosen with "Stairs" typed gives "Stairs".
            if (s_Value == "Other (please specify)" && txt_Other != null && !String.IsNullOrWhiteSpace(txt_Other.Text))
            {
                return txt_Other.Text;
            }

            return s_Value;
        }

        /// <summary>
        /// Selects the item holding the value; a value the list doesn't hold is put in the Other
        /// box, with "Other (please specify)" chosen.
        /// </summary>
        private void SelectPickerValue(Picker p_Picker, Entry txt_Other, string s_Value)
        {
            // A null or blank value leaves the picker as it is.
            if (String.IsNullOrWhiteSpace(s_Value))
            {
                return;
            }

            if (p_Picker.Items.Contains(s_Value))
            {
                p_Picker.SelectedIndex = p_Picker.Items.IndexOf(s_Value);
            }
            else if (txt_Other != null && p_Picker.Items.Contains("Other (please specify)"))
            {
                p_Picker.SelectedIndex = p_Picker.Items.IndexOf("Other (please specify)");
                txt_Other.Text = s_Value;
            }
        }

        /// <summary>
        /// Yes/no pickers hold "Yes" at index 1 and "No" at index 2: 1, 0, or null when
        /// unanswered.
        /// </summary>
        private int? YesNoValue(Picker p_Picker)
        {
            // Index 0 (the placeholder), -1 and any index above 2 all give null.
            if (p_Picker.SelectedIndex == 1)
            {
                return 1;
            }
            if (p_Picker.SelectedIndex == 2)
            {
                return 0;
            }
            return null;
        }

        private void SelectYesNo(Picker p_Picker, int? i_Value)
        {
            // Values other than 1 and 0, null included, leave the picker where it is. This
            // reverses YesNoValue only for answered questions.
            if (i_Value == 1)
            {
                p_Picker.SelectedIndex = 1;
            }
            else if (i_Value == 0)
            {
                p_Picker.SelectedIndex = 2;
            }
        }

        /// <summary>
        /// A whole number typed into the entry, or null when it holds none.
        /// </summary>
        private int? EntryNumber(Entry txt_Entry)
        {
            int i_Value;
            // "42" gives 42 and "-3" gives -3. An empty box, null, "4.5" or a value past int range
            // such as "3000000000" give null, because int.TryParse returns false for them.
            if (int.TryParse(txt_Entry.Text, out i_Value))
            {
                return i_Value;
            }
            return null;
        }

        #endregion
    }
}
