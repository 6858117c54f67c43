/*
 * Shows a page of appraisal assignments, one row each with a completion date, a status and a
 * counterpart's name, and opens a question page when a row is tapped. The constructor copies each
 * AppraisalAssignView into a MojoItem in the Employees collection that the list view is bound to,
 * and puts a three-column header above the list. Rows are built by the template from
 * GetDataTemplate. That template reads the DataManager options and the current user's MultiUserId.
 * On a tap it uses the stored assignment list and the view flag to move on.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Collections.ObjectModel;

using Xamarin.Forms;
using FFImageLoading.Forms;

using Bravatec.Xamarin.Forms;
using Bravatec.Xamarin.Forms.Menu;

namespace Bravatec.Xamarin.Shell
{
    #region MojoView
    public class MojoView : MenuContainerPage 
    {  
        private DataManager DataManager;
        #region AlternatingRowColour
        private Color c_AlternatingRowColour;
        /// <summary>
        /// Each read flips the stored colour between grey F1F1F2 and white and returns the new
        /// value. The first read finds the default colour, which is not grey, so it returns grey;
        /// the second read returns white. Any extra read elsewhere would shift the pattern.
        /// </summary>
        private Color AlternatingRowColour
        {
            get
            {
                if (c_AlternatingRowColour == Color.FromHex("F1F1F2"))
                    c_AlternatingRowColour = Color.White;
                else
                    c_AlternatingRowColour = Color.FromHex("F1F1F2");

                return c_AlternatingRowColour;
            }
        }
        #endregion    
        private bool b_ViewMojo;
        /// <summary>
        /// Bound as the list's ItemsSource; because it is observable, items added after binding
        /// still appear in the list.
        /// </summary>
        private ObservableCollection<Bravatec.Xamarin.Forms.MojoItem> Employees = new ObservableCollection <MojoItem>();
        private List<AppraisalAssignView> l_CurrentAssigns = new List<AppraisalAssignView>();

        #region MojoView
        public MojoView(DataManager dataManager, List<Bravatec.Xamarin.Forms.AppraisalAssignView> AppraisalAssigns, bool ViewMojo) : base(false)
        {
            DataManager = dataManager;
            // Kept so the tap handler can look up the full assignment by id.
            l_CurrentAssigns = AppraisalAssigns;
            b_ViewMojo = ViewMojo;
            if (ViewMojo)
                this.Title = "View Mojo";
            else
                this.Title = "New Mojo";

            #region Layouts
            var layout = new StackLayout
            {
                Spacing = 20
            };
            // Back button and navigation bar visibility both come from DataManager options.
            NavigationPage.SetHasBackButton(this, DataManager.Options.ShowNavbarButtons);
            NavigationPage.SetHasNavigationBar(this, DataManager.Options.ShowNavBarMenu);

            #region List View
            var listView = new ListView();
            // ItemsSource is set before the loop below fills Employees; collection change
            // notifications update the list as items arrive.
            listView.ItemsSource = Employees;
            listView.ItemTemplate = GetDataTemplate();
            listView.SeparatorVisibility = SeparatorVisibility.None;

            //Populate list to display
            foreach (var item in l_CurrentAssigns)
            {
                string MuName = item.Manager;

                // The test covers the whole list, not this item. If the current user is the
                // manager on any assignment, every row shows the employee's name; otherwise every
                // row shows the manager's name.
                if (l_CurrentAssigns.Count(c => c.ManagerMultiUserId == DataManager.MultiUser.MultiUserId) >= 1)
                {
                    MuName = item.Employee;
                }

                // The "d" format gives the current culture's short date, and a null CompleteDate
                // shows "In Progress". The status put in Edited is what the tap handler later
                // matches against.
                Employees.Add(new MojoItem
                {
                    AssignId = item.AppraisalAssignId.ToString(),
                    EmployeeMuId = item.EmployeeMultiUserId.ToString(),
                    DateComplete = (item.CompleteDate.HasValue ? item.CompleteDate.Value.ToString("d") : "In Progress"),
                    Edited = item.AppraisalStatus,
                    MUName = MuName
                });
            }
            #endregion
            #region Control Bar
            var gridTopBar = new Grid { Padding = new Thickness(10, 10, 10, 0), ColumnSpacing = 10 };
            gridTopBar.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
            gridTopBar.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
            gridTopBar.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
            var SiteText = "Manager";

            // This is the same whole-list test as in the loop, so the third header reads "Assigned
            // To" exactly when the rows show employee names.
            if (l_CurrentAssigns.Count(c => c.ManagerMultiUserId == DataManager.MultiUser.MultiUserId) > 0)
            {
                SiteText = "Assigned To";
            }
            // Header labels are two points below the primary text size and use three equal star
            // columns, matching the row grid.
            gridTopBar.Children.Add(new Label { Text = "Date Completed", FontSize = (DataManager.Options.PrimaryTextSize - 2) }, 0, 0);
            gridTopBar.Children.Add(new Label { Text = "Status", FontSize = (DataManager.Options.PrimaryTextSize - 2) }, 1, 0);
            gridTopBar.Children.Add(new Label { Text = SiteText, FontSize = (DataManager.Options.PrimaryTextSize - 2) }, 2, 0);
            #endregion
            #region Using Stacks
            layout.Children.Add(gridTopBar);
            layout.Children.Add(listView);
            #endregion
            #endregion
            #region Content
            Content = layout;
            BackgroundColor = DataManager.Options.PageBackground;
            #endregion
        }
        #endregion
        #region GetDataTemplate
        private DataTemplate GetDataTemplate()
        {
            return new DataTemplate(() =>  
            {               
                // Each use of this template reads AlternatingRowColour once for the grid
                // background, so successive cells built here alternate grey and white.
                var cell = new ViewCell();
                //Layout
                #region Layout
                var grid = new Grid { Padding = new Thickness(10, 0, 10, 0), BackgroundColor = AlternatingRowColour, ColumnSpacing = 10 };
                // ClassId carries the bound AssignId, which the tap handler parses back with
                // Convert.ToInt32 to find the assignment and pass the id on.
                grid.SetBinding(Grid.ClassIdProperty, "AssignId");
                //Declare
                #region Declare
                var lbl_Name = new Label { FontSize = DataManager.Options.SmallTextSize - 2, VerticalOptions = LayoutOptions.Center, TextColor = DataManager.Options.DarkText };
                var lbl_Position = new Label { FontSize = DataManager.Options.SmallTextSize - 2, VerticalOptions = LayoutOptions.Center, TextColor = DataManager.Options.DarkText };
                var lbl_Site = new Label { FontSize = DataManager.Options.SmallTextSize - 2, VerticalOptions = LayoutOptions.Center, TextColor = DataManager.Options.DarkText };
                // This invisible label holds the employee's MultiUserId for the tap handler to
                // compare. It shares the third grid cell with the name label.
                var lbl_MuIdAssign = new Label() { Opacity = 0 };

                lbl_Name.SetBinding(Label.TextProperty, "DateComplete");
                lbl_Position.SetBinding(Label.TextProperty, "Edited");
                lbl_Site.SetBinding(Label.TextProperty, "MUName");
                lbl_MuIdAssign.SetBinding(Label.TextProperty, "EmployeeMuId");
                #endregion
                #region TapGesture
                var TapGesture = new TapGestureRecognizer();
                TapGesture.Tapped += (sender, e) =>
                {
                    // A status containing "Manager" while the current user is the employee, or
                    // containing "Employee" while the current user is not, only shows a warning.
                    // Any other case opens MojoQuestion.
                    if (lbl_Position.Text.Contains("Manager") && lbl_MuIdAssign.Text == DataManager.MultiUser.MultiUserId.ToString())
                    {
                        DisplayAlert("Warning", "This Mojo is currently with your manager", "Back");
                    }
                    else if (lbl_Position.Text.Contains("Employee") && lbl_MuIdAssign.Text != DataManager.MultiUser.MultiUserId.ToString())
                    {
                        DisplayAlert("Warning", "This Mojo is currently with your employee", "Back");
                    }
                    else
                    {
                        // FirstOrDefault yields null when no stored assignment has this id, and
                        // that null is passed on to MojoQuestion as is.
                        var AppraiseAssignment = l_CurrentAssigns.FirstOrDefault(f => f.AppraisalAssignId == Convert.ToInt32(grid.ClassId));
                        // The question page receives the row's date, status and name texts, plus
                        // the view flag given to this page's constructor.
                        Navigation.PushAsync(new MojoQuestion(DataManager, Convert.ToInt32(grid.ClassId), lbl_Name.Text, lbl_Position.Text, lbl_Site.Text, AppraiseAssignment, b_ViewMojo));
                    }
                };
                grid.GestureRecognizers.Add(TapGesture);
                #endregion
                //Column Frame
                #region Column Frame
                grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
                grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
                grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
                // Each row is a single line fixed at 45 units high, split into three equal
                // columns.
                grid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(45, GridUnitType.Absolute) });
                #endregion
                //Content
                #region Content
                grid.Children.Add(lbl_Name, 0, 0);
                grid.Children.Add(lbl_Position, 1, 0);
                grid.Children.Add(lbl_Site, 2, 0);
                // This goes in the same cell as lbl_Site; with zero opacity it takes no visible
                // space.
                grid.Children.Add(lbl_MuIdAssign, 2, 0);
                #endregion
        #endregion
                //View
                #region View
                cell.View = grid;
                return cell;
        #endregion                
            });            
        }
        #endregion             
    }
        #endregion
}
