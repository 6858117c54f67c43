using System;
using System.Collections.Generic;
using System.Linq;
using Bravatec.Xamarin.Forms;
using Bravatec.Xamarin.Forms.Menu;
using Xamarin.Forms;

namespace Bravatec.Xamarin.Shell
{
    /// <summary>
    /// The page where a pathway group's authorisation is signed off: the group, the person and the
    /// status of the assign, and the button that authorises it.
    /// </summary>
    public class AuthoriseUser : MenuContainerPage
    {
        #region Fields

        private DataManager DataManager;
        private int i_AssignId;
        private PathwayAction pa_PathwayAction;

        /// <summary>
        /// The assign to authorise, as the pathway group holds it (null when the group holds none).
        /// </summary>
        public AuthorisationsAssign_View pa_PathwayAssign;

        /// <summary>
        /// The pathway group being authorised.
        /// </summary>
        public PathwayGroup pg_PathwayGroup;

        private Label lbl_Group, lbl_User, lbl_Status;
        private Button btn_Authorise;

        #endregion

        #region Constructor

        /// <summary>
        /// The page for the assign AssignId of the pathway page; the caller sets pg_PathwayGroup
        /// (and pa_PathwayAssign) before it shows.
        /// </summary>
        public AuthoriseUser(PathwayAction pathwayAction, int AssignId) : base(false)
        {
            DataManager = (DataManager)Bravatec.Xamarin.Forms.Menu.Menu.DataManager;
            i_AssignId = AssignId;
            pa_PathwayAction = pathwayAction;
            Title = "Authorise";

            BackgroundColor = DataManager.Options.PageBackground;

            NavigationPage.SetHasBackButton(this, DataManager.Options.ShowNavbarButtons);
            NavigationPage.SetHasNavigationBar(this, DataManager.Options.ShowNavBarMenu);

            lbl_Group = new Label { FontSize = DataManager.Options.LargeTextSize, TextColor = DataManager.Options.DarkText, HorizontalOptions = LayoutOptions.Center };
            lbl_User = new Label { FontSize = 14, TextColor = DataManager.Options.DarkText, HorizontalOptions = LayoutOptions.Center };
            lbl_Status = new Label { FontSize = 11, TextColor = DataManager.Options.DarkText, HorizontalOptions = LayoutOptions.Center };
            btn_Authorise = new Button { Text = "Authorise", BackgroundColor = DataManager.Options.ButtonBackground, TextColor = DataManager.Options.ButtonText, BorderRadius = 0, HeightRequest = 40 };
            btn_Authorise.Clicked += AuthoriseClicked;

            Content = new StackLayout
            {
                Padding = 20,
                Spacing = 10,
                Children = { lbl_Group, lbl_User, lbl_Status, btn_Authorise }
            };
        }

        #endregion

        #region Authorising

        /// <summary>
        /// The assign: the group's, else the user's assign with the page's id.
        /// </summary>
        private AuthorisationsAssign_View Assign
        {
            get { return pa_PathwayAssign ?? DataManager.l_UserAssigns.FirstOrDefault(f => f.Id == i_AssignId); }
        }

        /// <summary>
        /// Shows the group and the assign the caller set.
        /// </summary>
        protected override void OnAppearing()
        {
            base.OnAppearing();

            lbl_Group.Text = pg_PathwayGroup?.Description;
            lbl_User.Text = ((Assign?.Forename ?? Assign?.Firstname) + " " + Assign?.Surname).Trim();
            lbl_Status.Text = Assign?.Status;
        }

        /// <summary>
        /// Authorises the assign, then redraws the pathway page's authorisations and goes back.
        /// </summary>
        private void AuthoriseClicked(object sender, EventArgs e)
        {
            btn_Authorise.IsEnabled = false;
            DataManager.DataAccess.CallProcedure(DataManager.SessionId, "Authorise_Pathway_Group", new List<Param>
            {
                new Param("Id", i_AssignId),
                new Param("MultiUserId", DataManager.MultiUser.MultiUserId)
            }, ar =>
            {
                try
                {
                    DataManager.DataAccess.GetObject<StringResult>(ar);
                    Device.BeginInvokeOnMainThread(() =>
                    {
                        if (Assign != null)
                        {
                            Assign.Status = "Authorised";
                        }
                        // The pathway page draws the user's assigns, a copy of the group's.
                        DataManager.l_UserAssigns.Where(w => w.Id == i_AssignId).ToList().ForEach(f => f.Status = "Authorised");
                        pa_PathwayAction.DrawAuthorisations();
                        Navigation.PopAsync();
                    });
                }
                catch (Exception ex)
                {
                    Device.BeginInvokeOnMainThread(() => btn_Authorise.IsEnabled = true);
                    DataManager.GenericFaultHandling(ex);
                }
            });
        }

        #endregion
    }
}
