using System.Collections.Generic;
using System.Linq;
using Bravatec.Xamarin.Forms;
using Xamarin.Forms;

namespace Bravatec.Xamarin.Shell
{
    /// <summary>
    /// Swipeable pages: the user's own authorisations first, then the staff list when the user
    /// has descendants and is an authorisation admin.
    /// </summary>
    public class AuthorisationsPage : CarouselPage
    {
        #region Fields

        private DataManager DataManager;

        /// <summary>
        /// The pages of the carousel; the nav buttons switch between them.
        /// </summary>
        public enum AuthorisationsPages { UserAuthorisations, StaffAuthorisations }

        /// <summary>
        /// The group whose list was showing when a group row was opened; a page that shows again
        /// redraws this group.
        /// </summary>
        public string s_AuthParent = "Root";

        /// <summary>
        /// The criteria links of the user's authorisations (Get_HIT_Criteria_Links).
        /// </summary>
        public List<GenericLink> l_AuthEvidence = new List<GenericLink>();

        /// <summary>
        /// The authorisations that need evidence uploaded (Get_Evidence_Required_Auths).
        /// </summary>
        public List<Generic_Configuration> l_ResourceNeedUpload = new List<Generic_Configuration>();

        double d_DeviceWidth;

        internal UserAuthorisations p_UserAuths;
        internal StaffAuthorisationsList p_StaffAuths;

        #endregion

        #region Constructor

        /// <summary>
        /// Builds the user page, and the staff page when the user may authorise staff.
        /// </summary>
        public AuthorisationsPage(DataManager dataManager) : base()
        {
            DataManager = dataManager;

            BackgroundColor = DataManager.Options.PageBackground;

            Title = (DataManager.Options.PageTitles != null && DataManager.Options.PageTitles.Keys.Contains("Authorisations")) ?
                                    DataManager.Options.PageTitles["Authorisations"] : "Authorisations";

            if (DataManager.Options.BackgroundImage != null)
            {
                BackgroundImage = DataManager.Options.BackgroundImage;
            }

            p_UserAuths = new UserAuthorisations(DataManager, this, "Root", Title);
            Children.Add(p_UserAuths);

            // The same condition as the staff tab of AuthorisationsNavButtons.
            if (DataManager.MultiUser != null && DataManager.MultiUser.HasDescendants && DataManager.MultiUser.AuthorisationAdmin.HasValue &&
                DataManager.MultiUser.AuthorisationAdmin.Value == 1)
            {
                p_StaffAuths = new StaffAuthorisationsList(DataManager, this);
                Children.Add(p_StaffAuths);
            }

            NavigationPage.SetHasBackButton(this, DataManager.Options.ShowNavbarButtons);
            NavigationPage.SetHasNavigationBar(this, DataManager.Options.ShowNavBarMenu);
        }

        #endregion

        #region Pages

        /// <summary>
        /// Keeps the latest width so SwitchPage can scroll the nav buttons without a new size pass.
        /// </summary>
        protected override void OnSizeAllocated(double width, double height)
        {
            base.OnSizeAllocated(width, height);
            d_DeviceWidth = width;

            p_UserAuths?.ScrollNavButtonIntoView(d_DeviceWidth);
            p_StaffAuths?.ScrollNavButtonIntoView(d_DeviceWidth);
        }

        /// <summary>
        /// Shows the given page of the carousel (on the main thread, as nav buttons call it).
        /// </summary>
        public void SwitchPage(AuthorisationsPages NewPage)
        {
            Device.BeginInvokeOnMainThread(() =>
            {
                switch (NewPage)
                {
                    case AuthorisationsPages.UserAuthorisations:
                        CurrentPage = p_UserAuths;
                        p_UserAuths.ScrollNavButtonIntoView(d_DeviceWidth);
                        break;
                    case AuthorisationsPages.StaffAuthorisations:
                        CurrentPage = p_StaffAuths;
                        p_StaffAuths.ScrollNavButtonIntoView(d_DeviceWidth);
                        break;
                }
            });
        }

        #endregion
    }
}
