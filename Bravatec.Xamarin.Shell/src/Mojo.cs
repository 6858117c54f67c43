/*
 * Loads the user's appraisal assignments when the page opens, keeps those whose AppraisalTerm is
 * "Mojo" in l_Mojos, and only then enables the three buttons. Each button calls Open with its
 * kind, which filters l_Mojos by the user's MultiUserId: as employee for the personal list, and as
 * manager of someone else for the staff list. For a new Mojo it offers one entry per appraisal
 * found in l_Mojos and opens the staff search for the one chosen.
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
    /// The "Mojo" page: the user's Mojo appraisals (assignments whose AppraisalTerm is "Mojo"),
    /// opened by kind: "My Mojo" (Personal) and "Staff Mojo" (Staff) list them in MojoView, and
    /// "New Mojo" (Create) picks a Mojo and a member of staff to assign it to (MojoSearchUser).
    /// </summary>
    public class Mojo : MenuContainerPage
    {
        #region Fields
        private DataManager DataManager;
        private ActivityIndicator ai_Loading;
        private StackLayout sl_Buttons;
        /// <summary>
        /// Empty until GetMojosCompleted replaces it; Open reads it, and the buttons that call Open
        /// stay disabled until then.
        /// </summary>
        private List<AppraisalAssignView> l_Mojos = new List<AppraisalAssignView>();
        #endregion

        #region Constructor
        /// <summary>
        /// Builds the page and loads the user's Mojo assignments; the buttons work once they are in.
        /// </summary>
        public Mojo(DataManager dataManager) : base(false)
        {
            DataManager = dataManager;

            Title = DataManager.Options.PageTitles != null && DataManager.Options.PageTitles.Keys.Contains("Mojo") ? DataManager.Options.PageTitles["Mojo"] : "Mojo";
            BackgroundColor = DataManager.Options.PageBackground;

            NavigationPage.SetHasBackButton(this, DataManager.Options.ShowNavbarButtons);
            NavigationPage.SetHasNavigationBar(this, DataManager.Options.ShowNavBarMenu);

            // Disabling the stack disables the buttons inside it, so none can open a list from the
            // still-empty l_Mojos; GetMojosCompleted enables it.
            sl_Buttons = new StackLayout { Padding = new Thickness(30, 30, 30, 0), Spacing = 20, IsEnabled = false };
            sl_Buttons.Children.Add(CreateButton("My Mojo", MojoType.Personal, DataManager.Options.MyMojo));
            sl_Buttons.Children.Add(CreateButton("Staff Mojo", MojoType.Staff, null));
            sl_Buttons.Children.Add(CreateButton("New Mojo", MojoType.Create, null));

            ai_Loading = new ActivityIndicator { IsVisible = true, IsRunning = true, WidthRequest = 30, HeightRequest = 30, HorizontalOptions = LayoutOptions.Center };
            sl_Buttons.Children.Add(ai_Loading);

            Content = new ScrollView { Content = sl_Buttons };

            DataManager.DataAccess.CallProcedure(DataManager.SessionId, "GetAppraisalAssignView", new List<Param>
            {
                new Param("MultiUserId", DataManager.MultiUser.MultiUserId),
                new Param("HtmlIntro", 1)
            }, GetMojosCompleted);
        }
        #endregion

        #region Layout
        /// <summary>
        /// The colours are fixed here rather than read from Options, and only the image comes from
        /// the caller; just "My Mojo" gets one (Options.MyMojo). Each button's handler keeps its
        /// own mt_Type.
        /// </summary>
        private Button CreateButton(string s_Text, MojoType mt_Type, ImageSource is_Image)
        {
            Button btn_Mojo = new Button
            {
                Text = s_Text,
                ImageSource = is_Image,
                HeightRequest = 65,
                CornerRadius = 1,
                BorderWidth = 1,
                BackgroundColor = Color.FromHex("ffffff"),
                BorderColor = Color.FromHex("3874CE"),
                TextColor = Color.FromHex("3874CE")
            };
            btn_Mojo.Clicked += (sender, e) => Open(mt_Type);

            return btn_Mojo;
        }
        #endregion

        #region Loading
        private void GetMojosCompleted(IAsyncResult result)
        {
            try
            {
                // Only rows whose AppraisalTerm is exactly "Mojo" are kept; the comparison is
                // case-sensitive, so "mojo" would be dropped.
                l_Mojos = DataManager.DataAccess.GetList<AppraisalAssignView>(result).Where(w => w.AppraisalTerm == "Mojo").ToList();

                Device.BeginInvokeOnMainThread(() =>
                {
                    ai_Loading.IsVisible = false;
                    ai_Loading.IsRunning = false;
                    sl_Buttons.IsEnabled = true;
                });
            }
            catch (Exception ex)
            {
                // On failure nothing is posted back, so the loader keeps running and the buttons
                // stay disabled.
                DataManager.GenericFaultHandling(ex);
            }
        }
        #endregion

        #region Opening
        /// <summary>
        /// Opens the user's own Mojos, their staff's, or the assigning of a new one.
        /// </summary>
        private async void Open(MojoType mt_Type)
        {
            int i_Me = DataManager.MultiUser.MultiUserId;

            switch (mt_Type)
            {
                case MojoType.Personal:
                    await Navigation.PushAsync(new MojoView(DataManager, l_Mojos.Where(w => w.EmployeeMultiUserId == i_Me).ToList(), true));
                    break;

                case MojoType.Staff:
                    // Rows where users manage themselves are left out, so such a row shows under
                    // My Mojo only. For example, with the user's id 7, a row with manager 7 and
                    // employee 12 is a staff Mojo, and one with manager 7 and employee 7 is not.
                    await Navigation.PushAsync(new MojoView(DataManager, l_Mojos.Where(w => w.ManagerMultiUserId == i_Me && w.EmployeeMultiUserId != i_Me).ToList(), true));
                    break;

                case MojoType.Create:
                    // The Mojos to choose from are those the user's assignments name, one per
                    // appraisal.
                    List<AppraisalAssignView> l_Kinds = l_Mojos.GroupBy(g => g.AppraisalId).Select(s => s.First()).ToList();
                    // With no Mojo assignments loaded there is nothing to offer, so the action
                    // sheet is not shown.
                    if (l_Kinds.Count == 0)
                    {
                        await DisplayAlert("Notice", "There are no Mojos to assign.", "Close");
                        return;
                    }

                    string s_Chosen = await DisplayActionSheet("Choose a Mojo", "Cancel", null, l_Kinds.Select(s => s.Title).ToArray());
                    // The action sheet returns the text of the button tapped. Cancel or a dismiss
                    // gives a text that normally matches no title, so nothing opens. When two
                    // appraisals share a title, the first one is used.
                    AppraisalAssignView aav_Kind = l_Kinds.FirstOrDefault(f => f.Title == s_Chosen);
                    if (aav_Kind != null)
                    {
                        await Navigation.PushAsync(new MojoSearchUser(DataManager, aav_Kind.Title, aav_Kind.AppraisalId, false));
                    }
                    break;
            }
        }
        #endregion
    }
}
