/*
 * Builds a page for one member of staff: a title row with their name over a scrolling stack, with
 * a "No Authorisations" label laid over the same area. The constructor takes the assigns already
 * loaded in DataManager.l_DescendantAssigns that belong to this person and hands them to a single
 * DrawUserAuthsList added into the stack. That view also receives the stack it sits in, the two
 * labels and the parent page, so these fields must be created before it is built, as the
 * constructor orders them.
 */
using System.Collections.Generic;
using System.Linq;
using Bravatec.Xamarin.Forms;
using Bravatec.Xamarin.Forms.Menu;
using Xamarin.Forms;

namespace Bravatec.Xamarin.Shell
{
    /// <summary>
    /// A member of staff's authorisations as their manager sees them: at the root the groups, inside
    /// a group its authorisations with their status.
    /// </summary>
    public class StaffAuthorisations : MenuContainerPage
    {
        #region Fields

        /// <summary>
        /// The session passed in, read for the display options and for the loaded assigns the page
        /// filters.
        /// </summary>
        private DataManager DataManager;

        /// <summary>
        /// Both labels are handed to DrawUserAuthsList; the message label starts hidden.
        /// </summary>
        private Label lbl_NoAuthorisationsMsg, lbl_Name;
        /// <summary>
        /// The vertical stack inside the scroll view, which is both the parent of the
        /// DrawUserAuthsList and one of its arguments.
        /// </summary>
        private StackLayout sl_Authorisations;

        #endregion

        #region Constructor

        /// <summary>
        /// Shows the group s_ParentGroup ("Root" for the top groups) of the authorisations that
        /// the staff list loaded for the member of staff aav_Staff.
        /// </summary>
        public StaffAuthorisations(DataManager dataManager, AuthorisationsAssign_View aav_Staff, AuthorisationsPage ParentPage, string s_ParentGroup) : base(false)
        {
            DataManager = dataManager;
            // The title is the first name and surname joined by one space, and lbl_Name repeats it
            // in the page's title row.
            Title = aav_Staff.Firstname + " " + aav_Staff.Surname;

            BackgroundColor = DataManager.Options.PageBackground;
            Padding = 0;

            // A background image is set only when the options supply one; otherwise the page
            // background colour alone shows.
            if (DataManager.Options.BackgroundImage != null)
            {
                BackgroundImage = DataManager.Options.BackgroundImage;
            }

            NavigationPage.SetHasBackButton(this, DataManager.Options.ShowNavbarButtons);
            NavigationPage.SetHasNavigationBar(this, DataManager.Options.ShowNavBarMenu);

            var g_MainGrid = new Grid { RowSpacing = 0, ColumnSpacing = 0, Padding = 0, BackgroundColor = DataManager.Options.PageBackground };
            // Row 0 sizes to the title grid and row 1 takes all remaining height.
            g_MainGrid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(1, GridUnitType.Auto) }); // Title row
            g_MainGrid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(1, GridUnitType.Star) });

            var g_Title = new Grid { HeightRequest = 20, Padding = new Thickness(5, 10, 5, 10), HorizontalOptions = LayoutOptions.FillAndExpand, VerticalOptions = LayoutOptions.Center };
            lbl_Name = new Label { Text = Title, FontSize = 14, TextColor = DataManager.Options.DarkText, HorizontalOptions = LayoutOptions.Center, VerticalOptions = LayoutOptions.Center };
            g_Title.Children.Add(lbl_Name, 0, 0);
            // Added without a row or column, the title grid goes into cell 0,0.
            g_MainGrid.Children.Add(g_Title);

            sl_Authorisations = new StackLayout { Orientation = StackOrientation.Vertical, Spacing = 3 };
            g_MainGrid.Children.Add(new ScrollView { Content = sl_Authorisations, Padding = new Thickness(0, 1) }, 0, 1);

            lbl_NoAuthorisationsMsg = new Label { Text = "No Authorisations", IsVisible = false, FontSize = 16, TextColor = DataManager.Options.DarkText, HorizontalOptions = LayoutOptions.Center, VerticalOptions = LayoutOptions.Center };
            // The message label shares row 1 with the scroll view, so when made visible it sits
            // centred over the list area.
            g_MainGrid.Children.Add(lbl_NoAuthorisationsMsg, 0, 1);

            Content = g_MainGrid;

            // The rows are the staff list's assigns of this person.
            List<AuthorisationsAssign_View> l_StaffAssigns = DataManager.l_DescendantAssigns.Where(w => w.MultiUserId == aav_Staff.MultiUserId).ToList();
            // The same group name is passed for two parameters, with an empty dependency list and
            // two nulls.
            sl_Authorisations.Children.Add(new DrawUserAuthsList(DataManager, l_StaffAssigns, s_ParentGroup, s_ParentGroup, sl_Authorisations, lbl_NoAuthorisationsMsg, lbl_Name, null, null, ParentPage, new List<Generic_Dependency>()));
        }

        #endregion
    }
}
