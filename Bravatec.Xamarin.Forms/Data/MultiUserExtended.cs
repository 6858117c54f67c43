using System.Collections.Generic;

namespace Bravatec.Xamarin.Forms
{
    /// <summary>
    /// The signed-in company user: the user row plus what the sign-in gathers about them (position,
    /// configuration, features, notification counts).
    /// </summary>
    public class MultiUserExtended : MultiUser
    {
        #region Position and hierarchy

        /// <summary>Description of the user's position.</summary>
        public string Position { get; set; }

        /// <summary>True when the user has staff below them.</summary>
        public bool HasDescendants { get; set; }

        /// <summary>True when the user has sites below them.</summary>
        public bool HasSiteDescendants { get; set; }

        /// <summary>The event trainer the user is, if any.</summary>
        public int? EventTrainerId { get; set; }

        #endregion

        #region Configuration

        /// <summary>Company-level configuration values.</summary>
        public List<Generic_Configuration> GenericConfigMultiLevel { get; set; }

        /// <summary>Position-level configuration values.</summary>
        public List<Generic_Configuration> GenericConfigPosition { get; set; }

        /// <summary>True when only managers see online certificates.</summary>
        public bool ManagerOnlyCerts { get; set; }

        #endregion

        #region Features

        /// <summary>Shows the appraisals button.</summary>
        public bool ShowAppraisalsButton { get; set; }

        /// <summary>Shows the staff appraisals button.</summary>
        public bool ShowStaffAppraisalsButton { get; set; }

        /// <summary>Shows the authorisations button.</summary>
        public bool ShowAuthorisationsButton { get; set; }

        /// <summary>Shows the event trainer button.</summary>
        public bool ShowEventTrainerButton { get; set; }

        /// <summary>Shows the incidents button.</summary>
        public bool ShowIncidentsButton { get; set; }

        /// <summary>Shows the surveys button.</summary>
        public bool ShowSurveysButton { get; set; }

        /// <summary>True when the user reviews social learning posts.</summary>
        public bool IsSocialLearningReviewer { get; set; }

        #endregion

        #region Notifications

        /// <summary>Counts shown on the menu tiles.</summary>
        public List<NotificationBubble> NotificationBubbles { get; set; }

        /// <summary>Address notifications are sent to.</summary>
        public string NotificationEmail { get; set; }

        #endregion

        #region Pathway data

        /// <summary>The user's authorisation groups.</summary>
        public List<AuthorisationGroups> AuthorisationGroups { get; set; }

        /// <summary>The resources the user has viewed.</summary>
        public List<GetMultiUserResourcesViewedResult> GetMultiUserResourcesViewed { get; set; }

        /// <summary>The company's course products.</summary>
        public List<ProductsUsed> GetProductsUsed { get; set; }

        #endregion
    }
}
