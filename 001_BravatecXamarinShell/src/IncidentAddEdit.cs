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
        private Color c_AlternatingRowColour;

        /// <summary>
        /// Each read flips between the two option colours, so reading it twice for one row skips a
        /// colour; read it exactly once per row. The first read returns AlternatingRowBackground1,
        /// because the default colour matches neither option unless an option equals the default.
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

        private DataManager DataManager;
        private IncidentsList p_ParentPage;

        private Incidents i_Incident;
        private List<Documents> l_Docs = new List<Documents>();
        private List<IncidentExtras> l_IncidentExtraFields = new List<IncidentExtras>();
        private List<IncidentExtras> l_AmendedAndNewFields = new List<IncidentExtras>();
        private List<IncidentExtras> l_OriginalReturnedExtraFields = new List<IncidentExtras>();

     
        private bool b_LoungersIncident; 
        private Site_View s_Site;

        private bool _alerted;

        private string s_UploadFileExtension = "";
        private List<byte> l_BytesToUpload = new List<byte>();
        private int i_TotalBytesToUpload;
        private int i_UploadId;
        private int i_CurrentChunkNo;
        private int i_UploadChunkSize = 46080;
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
        ActivityIndicator ai_Uploading;
        Frame f_Uploading;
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
            DataManager = dataManager;
            p_ParentPage = ParentPage;
            i_Incident = IncidentData;
            s_Site = Site;
            NavigationPage.SetHasBackButton(this, this.DataManager.Options.ShowNavbarButtons);
            NavigationPage.SetHasNavigationBar(this, this.DataManager.Options.ShowNavBarMenu);

            if (this.DataManager.Options.BackgroundImage != null)
            {
                this.BackgroundImage =
                    this.DataManager.Options.BackgroundImage;
            }

            // Only this MultiId sets the loungers flag. Branding is checked separately below for
            // the Submit row, so the two can disagree.
            if (this.DataManager.MultiUser.MultiId == 67643)
            {
                b_LoungersIncident = true;
            }

            
            // A null incident means a new report; the title, the Submit row and the extras load
            // all branch on this same null test.
            this.Title = i_Incident != null? "Edit Incident": "Report Incident";

            t_Tabs = new SideScrollingTabControl(DataManager, "Incidents - Add Edit - Tab Clicked - ", this);
            // The tabs are built before the grid so that controls such as cbo_Supplier exist by
            // the time the new-incident branch below hooks their events.
            BuildTabs(Tabs.General);

            g_Container = new Grid()
            {
                Padding = 0,
                RowSpacing = 5,
                ColumnSpacing = 0,
            };

            // Row 0 takes all spare height for the tabs, and row 1 sizes to the Save button.
            // AddSubmitRow appends row 2 after these, so these two rows must be added first.
            g_Container.RowDefinitions.Add(new RowDefinition() {Height = new GridLength(1, GridUnitType.Star)});
            g_Container.RowDefinitions.Add(new RowDefinition() {Height = new GridLength(1, GridUnitType.Auto)});
            g_Container.Children.Add(t_Tabs);

            // Save starts disabled so an existing incident can't be saved before its extra fields
            // arrive and LoadIncident has filled the form. A new incident enables it at once
            // below.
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

            g_Container.Children.Add(f_Saver, 0, 1);


        
            // Submit is offered only on this branding, only when editing, and only while the
            // incident has no Submitted value. New reports and already-submitted ones get just
            // Save.
            if (this.DataManager.Options.BrandingName == "Loungers" && IncidentData != null && IncidentData.Submitted == null)
            {
                AddSubmitRow(g_Container);
            }

            this.Content = g_Container;

            // This turns on the pre-navigation notice for this page, next to the one-time alert
            // shown in OnAppearing.
            PreNavigationNotice.Active = true;

            if (i_Incident != null)
            {
                // The extras load asynchronously and the callback may run off the UI thread.
                // LoadIncident is therefore marshalled to the main thread, and the form stays
                // unpopulated until then.
                this.DataManager.DataAccess.CallProcedure(DataManager.SessionId, "GetIncidentExtras",
                    new List<Param>()
                    {
                        new Param("IncidentId", i_Incident.IncidentId)
                    }, result => {
                        try
                        {
                            // The server list is kept as returned. l_IncidentExtraFields is a
                            // separate list holding the same items, so adding or removing entries
                            // in one doesn't change the other, but changes to a shared item show
                            // in both.
                            l_OriginalReturnedExtraFields =  this.DataManager.DataAccess.GetList<IncidentExtras>(result,
                                true);

                            l_IncidentExtraFields = l_OriginalReturnedExtraFields.ToList();

                            Device.BeginInvokeOnMainThread(
                                () =>
                                {
                                    LoadIncident(i_Incident);
                                });
                        }
                        catch (Exception e)
                        {
                            // On failure LoadIncident never runs, so the fields stay empty and
                            // Save stays disabled for an existing incident.
                            DataManager.GenericFaultHandling(e);
                        }
                    });
            }
            else
            {
                btn_Save.IsEnabled = true;

 
                    // Only new incidents hook the supplier change here. For an existing incident,
                    // setting the supplier during loading doesn't raise the handler from this
                    // line.
                    cbo_Supplier.SelectedIndexChanged += cbo_Supplier_SelectionChanged;

            }


        }

        /// <summary>
        /// This adds a third auto-height row and puts Submit in it, so it must run after the two
        /// base rows exist.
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

            // Submit shares the Save handler. That handler has to tell the two apart by sender if
            // submitting differs from saving.
            btn_Submitted.Clicked += btn_Save_Clicked;


            f_SubmittedBtnBorder = new Frame(){
                HasShadow = false,
                BackgroundColor = this.DataManager.Options.Transparent,
                Padding = new Thickness(3,2)};
            f_SubmittedBtnBorder.Content = btn_Submitted;
            g.Children.Add(f_SubmittedBtnBorder, 0, 2);
        }



        protected override void OnAppearing()
        {
            base.OnAppearing();
            // The alert shows once per page instance, because OnAppearing also fires when
            // returning from pushed pages such as a photo picker. DisplayAlert isn't awaited, so
            // OnAppearing returns while the alert is still open.
            if (!_alerted)
            {
                DisplayAlert("Notice", "Please ensure that all changes are saved before navigating back.", "Close");
                _alerted = true;
            }
        }


        #endregion Methods
    }
}
