using System;

namespace Bravatec.Xamarin.Forms
{
    /// <summary>
    /// An incident report.
    /// </summary>
    public class Incidents
    {
        #region Record

        /// <summary>Incident id.</summary>
        public int IncidentId { get; set; }

        /// <summary>The site user the incident is reported against.</summary>
        public int? MultiUserId { get; set; }

        /// <summary>Region.</summary>
        public string Region { get; set; }

        /// <summary>Create id.</summary>
        public int CreateId { get; set; }

        /// <summary>Create date.</summary>
        public DateTime? CreateDate { get; set; }

        /// <summary>Entered by.</summary>
        public string EnteredBy { get; set; }

        /// <summary>Entered by position.</summary>
        public string EnteredByPosition { get; set; }

        /// <summary>Set once the incident is submitted.</summary>
        public int? Submitted { get; set; }

        /// <summary>Sensitive.</summary>
        public int? Sensitive { get; set; }

        /// <summary>Resolved.</summary>
        public int? Resolved { get; set; }

        /// <summary>All to notify.</summary>
        public string AllToNotify { get; set; }
        #endregion

        #region The incident

        /// <summary>Incident date.</summary>
        public DateTime? IncidentDate { get; set; }

        /// <summary>Incident time.</summary>
        public string IncidentTime { get; set; }

        /// <summary>Incident location.</summary>
        public string IncidentLocation { get; set; }

        /// <summary>Incident type.</summary>
        public string IncidentType { get; set; }

        /// <summary>Type of incident.</summary>
        public string TypeOfIncident { get; set; }

        /// <summary>Incident description.</summary>
        public string IncidentDescription { get; set; }

        /// <summary>Kind of accident.</summary>
        public string KindOfAccident { get; set; }

        /// <summary>Wet dry.</summary>
        public string WetDry { get; set; }

        /// <summary>Lighting.</summary>
        public string Lighting { get; set; }

        /// <summary>Telephone.</summary>
        public string Telephone { get; set; }

        /// <summary>Other comments.</summary>
        public string OtherComments { get; set; }

        /// <summary>Alarm activated.</summary>
        public int? AlarmActivated { get; set; }

        /// <summary>CCTV retained.</summary>
        public int? CCTVRetained { get; set; }

        /// <summary>Photo proof.</summary>
        public int? PhotoProof { get; set; }

        /// <summary>Risk assessment.</summary>
        public int? RiskAssessment { get; set; }

        /// <summary>Witnesses.</summary>
        public int? Witnesses { get; set; }

        /// <summary>Witness details.</summary>
        public string WitnessDetails { get; set; }

        /// <summary>Future prevention.</summary>
        public string FuturePrevention { get; set; }
        #endregion

        #region Injured party

        /// <summary>Injured party title.</summary>
        public string InjuredPartyTitle { get; set; }

        /// <summary>Injured party name.</summary>
        public string InjuredPartyName { get; set; }

        /// <summary>Injured party address.</summary>
        public string InjuredPartyAddress { get; set; }

        /// <summary>Injured party gender.</summary>
        public string InjuredPartyGender { get; set; }

        /// <summary>Injured party age.</summary>
        public int? InjuredPartyAge { get; set; }

        /// <summary>Injured party DOB.</summary>
        public DateTime? InjuredPartyDOB { get; set; }

        /// <summary>Injured party relationship.</summary>
        public string InjuredPartyRelationship { get; set; }

        /// <summary>Injured party job title.</summary>
        public string InjuredPartyJobTitle { get; set; }

        /// <summary>Injured party telephone.</summary>
        public string InjuredPartyTelephone { get; set; }

        /// <summary>Injured party email.</summary>
        public string InjuredPartyEmail { get; set; }

        /// <summary>Injured party off work.</summary>
        public int? InjuredPartyOffWork { get; set; }

        /// <summary>Injured.</summary>
        public int? Injured { get; set; }

        /// <summary>Injury.</summary>
        public string Injury { get; set; }

        /// <summary>Body part injured.</summary>
        public string BodyPartInjured { get; set; }

        /// <summary>Treatment given.</summary>
        public string TreatmentGiven { get; set; }

        /// <summary>Treatment details.</summary>
        public string TreatmentDetails { get; set; }

        /// <summary>Unconscious.</summary>
        public int? Unconscious { get; set; }

        /// <summary>Rescuscitation.</summary>
        public int? Rescuscitation { get; set; }

        /// <summary>Ambulance.</summary>
        public int? Ambulance { get; set; }

        /// <summary>Direct to hospital.</summary>
        public int? DirectToHospital { get; set; }

        /// <summary>Hospital over24 h.</summary>
        public int? HospitalOver24H { get; set; }

        /// <summary>Off work seven days.</summary>
        public int? OffWorkSevenDays { get; set; }
        #endregion

        #region Offending party

        /// <summary>Offending party name.</summary>
        public string OffendingPartyName { get; set; }

        /// <summary>Offending party address.</summary>
        public string OffendingPartyAddress { get; set; }

        /// <summary>Offending party gender.</summary>
        public string OffendingPartyGender { get; set; }

        /// <summary>Offending party age.</summary>
        public int? OffendingPartyAge { get; set; }

        /// <summary>Offending party relationship.</summary>
        public string OffendingPartyRelationship { get; set; }

        /// <summary>Offending party job title.</summary>
        public string OffendingPartyJobTitle { get; set; }

        /// <summary>Offending party off work.</summary>
        public int? OffendingPartyOffWork { get; set; }

        /// <summary>Weapon.</summary>
        public int? Weapon { get; set; }

        /// <summary>Machines.</summary>
        public string Machines { get; set; }
        #endregion

        #region Reporting and follow-up

        /// <summary>Riddor reportable.</summary>
        public int? RiddorReportable { get; set; }

        /// <summary>Reported to authorities.</summary>
        public int? ReportedToAuthorities { get; set; }

        /// <summary>Reported by.</summary>
        public string ReportedBy { get; set; }

        /// <summary>HSE incident number.</summary>
        public string HSEIncidentNumber { get; set; }

        /// <summary>Date reported.</summary>
        public DateTime? DateReported { get; set; }

        /// <summary>Claim.</summary>
        public int? Claim { get; set; }

        /// <summary>Excess of claim.</summary>
        public decimal? ExcessOfClaim { get; set; }

        /// <summary>Paid by client.</summary>
        public int? PaidByClient { get; set; }

        /// <summary>Estimated loss.</summary>
        public decimal? EstimatedLoss { get; set; }

        /// <summary>Fire brigade.</summary>
        public int? FireBrigade { get; set; }

        /// <summary>Fire cause.</summary>
        public string FireCause { get; set; }

        /// <summary>Police.</summary>
        public int? Police { get; set; }

        /// <summary>Crime reference.</summary>
        public string CrimeReference { get; set; }

        /// <summary>Escalated.</summary>
        public int? Escalated { get; set; }

        /// <summary>Escalated name.</summary>
        public string EscalatedName { get; set; }

        /// <summary>Support centre notes.</summary>
        public string SupportCentreNotes { get; set; }

        /// <summary>No further action date.</summary>
        public DateTime? NoFurtherActionDate { get; set; }

        /// <summary>No further action user id.</summary>
        public int? NoFurtherActionUserId { get; set; }

        /// <summary>Pub closure.</summary>
        public int? PubClosure { get; set; }

        /// <summary>Reason for closure.</summary>
        public string ReasonForClosure { get; set; }

        /// <summary>Closure duration.</summary>
        public int? ClosureDuration { get; set; }

        /// <summary>Improvements.</summary>
        public string Improvements { get; set; }

        /// <summary>Goodwill gesture.</summary>
        public string GoodwillGesture { get; set; }

        /// <summary>Guest complaint ref no.</summary>
        public string GuestComplaintRefNo { get; set; }

        /// <summary>Guest contacted.</summary>
        public int? GuestContacted { get; set; }

        /// <summary>BDM.</summary>
        public string BDM { get; set; }

        /// <summary>BDM notified.</summary>
        public int? BDMNotified { get; set; }

        /// <summary>OM.</summary>
        public string OM { get; set; }

        /// <summary>OD.</summary>
        public string OD { get; set; }

        /// <summary>FHSM.</summary>
        public string FHSM { get; set; }
        #endregion

        #region Enforcement officer

        /// <summary>EO name.</summary>
        public string EOName { get; set; }

        /// <summary>EO telephone.</summary>
        public string EOTelephone { get; set; }

        /// <summary>EO email.</summary>
        public string EOEmail { get; set; }

        /// <summary>EO issues raised.</summary>
        public string EOIssuesRaised { get; set; }

        /// <summary>EO report issued.</summary>
        public int? EOReportIssued { get; set; }

        /// <summary>EO rating score.</summary>
        public int? EORatingScore { get; set; }

        /// <summary>EO rating given.</summary>
        public string EORatingGiven { get; set; }

        /// <summary>EH involvement.</summary>
        public int? EHInvolvement { get; set; }

        /// <summary>EH involvement desc.</summary>
        public string EHInvolvementDesc { get; set; }
        #endregion

        #region Food and drink

        /// <summary>Product name.</summary>
        public string ProductName { get; set; }

        /// <summary>Product code.</summary>
        public string ProductCode { get; set; }

        /// <summary>Product distributor.</summary>
        public string ProductDistributor { get; set; }

        /// <summary>Product batch code.</summary>
        public string ProductBatchCode { get; set; }

        /// <summary>Product use by date.</summary>
        public DateTime? ProductUseByDate { get; set; }

        /// <summary>Product delivery date.</summary>
        public DateTime? ProductDeliveryDate { get; set; }

        /// <summary>Product quantity affected.</summary>
        public string ProductQuantityAffected { get; set; }

        /// <summary>Product quality issue.</summary>
        public string ProductQualityIssue { get; set; }

        /// <summary>Product reach guest.</summary>
        public int? ProductReachGuest { get; set; }

        /// <summary>Supplier response received.</summary>
        public int? SupplierResponseReceived { get; set; }

        /// <summary>Pub notified date.</summary>
        public DateTime? PubNotifiedDate { get; set; }

        /// <summary>Food substance.</summary>
        public string FoodSubstance { get; set; }

        /// <summary>Party adults.</summary>
        public int? PartyAdults { get; set; }

        /// <summary>Party children.</summary>
        public int? PartyChildren { get; set; }

        /// <summary>Ill adults.</summary>
        public int? IllAdults { get; set; }

        /// <summary>Ill children.</summary>
        public int? IllChildren { get; set; }

        /// <summary>Symptoms.</summary>
        public string Symptoms { get; set; }

        /// <summary>GP.</summary>
        public int? GP { get; set; }

        /// <summary>GP sample.</summary>
        public int? GPSample { get; set; }

        /// <summary>Pub team illness.</summary>
        public int? PubTeamIllness { get; set; }

        /// <summary>Pub team illness desc.</summary>
        public string PubTeamIllnessDesc { get; set; }

        /// <summary>Meals sold.</summary>
        public int? MealsSold { get; set; }

        #endregion
    }
}
