/*
 * Builds the folder view of a pathway page. For each pathway item, it tests the item's Action text
 * and its category, group and parent ids, then picks a drawing routine that builds Xamarin.Forms
 * grids and stack layouts and adds them to PathwayView, PathwayHeader or shared grid fields. The
 * CheckDependency overrides send an item either into SetupActionIcon or into
 * LoopThroughDependencies, depending on whether a Generic_Dependency row targets it. Course and
 * resource tap handlers share the _isNavigating flag, check membership or a configuration row,
 * then either walk the item's dependency rows or launch directly. b_CalledDependencies,
 * i_RemainAdd and AssignController are state shared between these calls, so the order of calls
 * matters.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Xamarin.Forms;
using ImageCircle.Forms.Plugin.Abstractions;
using Bravatec.Xamarin;
using SlideOverKit;
using Bravatec.Xamarin.Forms;
using Bravatec.Xamarin.Forms.Menu;

namespace Bravatec.Xamarin.Shell
{
	public partial class PathwayAction : MenuContainerPage
	{
        #region Action Icons
        /// <summary>
        /// Dispatches one item on its lowercased Action, so Action must not be null. Each action
        /// family has two tests. The nested one also needs Category_Id to equal
        /// i_PathwayCategoryId. The flat one only needs the group and parent to match the current
        /// folder. An item in the current category therefore passes both. For example, a "Resource"
        /// item in the current folder and category runs DrawResources and then DrawResource. Blocks
        /// are not exclusive: an Action containing both "authorisations" and "authorisationgroup"
        /// enters all four authorisation blocks in the order written.
        /// </summary>
        void SetupActionIcon(PathwayCarousel pc, PathwayItem pi)
        {
            //Need these to help display
            if (pi.Action.ToLower() == "resource category")
            {
                // Category test first, then group; the parent test inside narrows to items
                // directly under the folder that pc currently shows.
                if (pi.Category_Id == i_PathwayCategoryId && pi.Pathway_Group_Id == pc.pf_CurrentFolder.Pathway_Group_Id)
                {
                    if (pi.Parent_Id == pc.pf_CurrentFolder.Id)
                    {
                        DrawResources(pi);
                    }
                }
            }
            // Flat test without the category check; DrawResource rebuilds the g_FolderIcon field
            // for this item.
            if (pi.Action.ToLower() == "resource category" && pi.Pathway_Group_Id == pc.pf_CurrentFolder.Pathway_Group_Id && pi.Parent_Id == pc.pf_CurrentFolder.Id)
            {
                DrawResource(pi);
            }

            // Exact matches after lowercasing, so "Resource" and "Resource Non Mandatory" qualify
            // but a longer text such as "Resources" does not.
            if (new[] { "resource", "resource non mandatory" }.Contains(pi.Action.ToLower()))
            {
                if (pi.Category_Id == i_PathwayCategoryId && pi.Pathway_Group_Id == pc.pf_CurrentFolder.Pathway_Group_Id)
                {
                    if (pi.Parent_Id == pc.pf_CurrentFolder.Id)
                    {
                        DrawResources(pi);
                    }
                }
            }
            // Same flat test as for "resource category", giving resource items the same
            // g_FolderIcon header.
            if (new[] { "resource", "resource non mandatory" }.Contains(pi.Action.ToLower()) && pi.Pathway_Group_Id == pc.pf_CurrentFolder.Pathway_Group_Id && pi.Parent_Id == pc.pf_CurrentFolder.Id)
            {
                DrawResource(pi);
            }


            //Custom Elearning: need these to help display
            if (pi.Action.ToLower().Contains("elearning") && pi.Category_Id == i_PathwayCategoryId && pi.Pathway_Group_Id == pc.pf_CurrentFolder.Pathway_Group_Id && pi.Parent_Id == pc.pf_CurrentFolder.Id)
            {
                // Collects one id per valid course as text: CustomCourseId for customised courses,
                // ProductId for the rest (a null Is_Customised counts as not customised).
                List<string> l_Ids = DataManager.l_ValidCourses.Where(w => (w.Is_Customised ?? false)).Select(s => s.CustomCourseId.ToString()).ToList();
                l_Ids.AddRange(DataManager.l_ValidCourses.Where(w => !(w.Is_Customised ?? false)).Select(s => s.ProductId.ToString()));
                // Each course contributed one of its own ids, so this count is above zero exactly
                // when l_ValidCourses has at least one entry.
                if (DataManager.l_ValidCourses.Where(w => l_Ids.Contains(w.ProductId.ToString()) || l_Ids.Contains(w.CustomCourseId.ToString())).Count() > 0)
                {
                    // Runs before DrawElearningCourse in this block, using the page group's
                    // Pathway_Group_Id rather than the item's.
                    f_DataManager.Instance.GetMultiUseCoursesViewed(pg_PathwayGroup.Pathway_Group_Id);
                }

                // Both tests repeat the enclosing condition, so DrawElearningCourse always runs
                // once this block is entered.
                if (pi.Pathway_Group_Id == pc.pf_CurrentFolder.Pathway_Group_Id)
                {
                    if (pi.Parent_Id == pc.pf_CurrentFolder.Id)
                    {
                        DrawElearningCourse(pi);
                    }
                }
            }
            // Must stay after the block above: DrawElearningCourse may set i_RemainAdd, and
            // DrawCourse reads it to decide on the callout.
            if (pi.Action.ToLower().Contains("elearning") && pi.Pathway_Group_Id == pc.pf_CurrentFolder.Pathway_Group_Id && pi.Parent_Id == pc.pf_CurrentFolder.Id)
            {
                DrawCourse(pi);
            }

            // success criteria handler, need these to help display   
            if (pi.Action.ToLower().Contains("authorisations"))
            {
                if (pi.Category_Id == i_PathwayCategoryId && pi.Pathway_Group_Id == pc.pf_CurrentFolder.Pathway_Group_Id)
                {
                    if (pi.Parent_Id == pc.pf_CurrentFolder.Id)
                    {                        
                        // A fresh controller replaces AssignController each time; DrawReviews
                        // reads AssignController.grid and its "QB" content holder, so this
                        // assignment has to come first.
                        AssignController =  (new AuthorisationsAssignController_f(this, false, null, false)).SetupAssignController();                       
                        if (pi.Action.ToLower().Contains("authorisationgroup")) 
                        {
                           // An Action that also names an authorisation group has
                           // OnAuthorisationGroupChanged detached from this new controller's
                           // ddlCourses; the authorisationgroup block below creates another
                           // controller and attaches it there.
                           AssignController.ddlCourses.SelectedIndexChanged -= AssignController.OnAuthorisationGroupChanged;                           
                        }
                        // Reviews are only drawn on the dependency-driven pass; before that this
                        // block only replaces the controller.
                        if (b_CalledDependencies)
                        {                            
                            DrawReviews(pi);
                        }
                    }
                }
            }

            // Flat test; DrawReview tests the Action text again and can draw both a group and a
            // stack for one item.
            if (pi.Action.ToLower().Contains("authorisations") && pi.Pathway_Group_Id == pc.pf_CurrentFolder.Pathway_Group_Id && pi.Parent_Id == pc.pf_CurrentFolder.Id)
            {             
                if (b_CalledDependencies)
                {                    
                    DrawReview(pi);
                }
            }

            //Authorisation Groups            
            if (pi.Action.ToLower().Contains("authorisationgroup"))
            {
                if (pi.Category_Id == i_PathwayCategoryId && pi.Pathway_Group_Id == pc.pf_CurrentFolder.Pathway_Group_Id)
                {
                    if (pi.Parent_Id == pc.pf_CurrentFolder.Id)
                    {                        
                        // Replaces AssignController again; DrawAuthorisationGroups places this
                        // controller's ddlCourses in its row, so the selection handler attached
                        // next is the one that fires there.
                        AssignController = (new AuthorisationsAssignController_f(this, false, null, false)).SetupAssignController();
                        AssignController.ddlCourses.SelectedIndexChanged += AssignController.OnAuthorisationGroupChanged;
                        if (b_CalledDependencies)
                        {
                            DrawAuthorisationGroups(pi);
                            
                        }
                        else
                        {
                            // Before dependencies have been called, the controller draws the group
                            // authorisations itself instead of this page drawing them.
                            AssignController.DrawGroupAuthorisations();
                        }
                    }
                }
            }

            if (pi.Action.ToLower().Contains("authorisationgroup") && pi.Pathway_Group_Id == pc.pf_CurrentFolder.Pathway_Group_Id && pi.Parent_Id == pc.pf_CurrentFolder.Id)
            {                              
                if (b_CalledDependencies)
                {                    
                    DrawAuthorisationGroup(pi);
                }
            }
        }
#endregion
#region Draw Courses/Resources

        /// <summary>
        /// Draws the Folder View for courses
        /// </summary>
        /// <param name="pi"></param>
        void DrawElearningCourse(PathwayItem pi)
        {
            // Only exact "elearning" or "custom elearning" draw here, although SetupActionIcon
            // admits any Action containing "elearning". The grid is left in the gr_FolderIcon
            // field; this method does not add it to a view.
            if (new[] { "elearning", "custom elearning" }.Contains(pi.Action.ToLower()))
            {
                //Course Icon
                gr_FolderIcon = new Grid();
                gr_FolderIcon.HorizontalOptions = LayoutOptions.Start;


                // Column 0 is a fixed 35 units for the icon and column 1 uses the shared category
                // icon size for the status label; there is one row of that same size.
                gr_FolderIcon.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(35, GridUnitType.Absolute) });
                gr_FolderIcon.ColumnDefinitions.Add(new ColumnDefinition { Width = f_DataManager.d_PathwayCategoryIconSize });

                gr_FolderIcon.RowDefinitions.Add(new RowDefinition { Height = f_DataManager.d_PathwayCategoryIconSize });

                Image img_Delta = new Image { HeightRequest = 25, WidthRequest = 25, HorizontalOptions = LayoutOptions.Start };
                Image img_Tick = new Image { HeightRequest = 25, WidthRequest = 25, HorizontalOptions = LayoutOptions.Start };
                // Matches the viewed record by the text of its ProductId against Action_Data; no
                // match means the course counts as not started.
                GetMultiUserCoursesViewedResult cv = DataManager.MultiUser.GetMultiUserCoursesViewed.FirstOrDefault(c => c.ProductId.ToString() == pi.Action_Data);
                if (cv != null)
                {
                    img_Delta.Source = ImageSource.FromResource("Resources.StartCourse.png");
                    img_Tick.Source = ImageSource.FromResource("Resources.Tick.png");
                    // The threshold is 50: 49 percent gets the first text color and also updates
                    // i_RemainAdd, while 50 or more gets the second color and leaves i_RemainAdd
                    // as it was.
                    if (cv.PercentComplete < 50)
                    {
                        // Copies the percentage into the shared i_RemainAdd through its text; if
                        // that text is not a whole number, TryParse fails and i_RemainAdd becomes
                        // 0. DrawCourse later reads this value.
                        Int32.TryParse(cv.PercentComplete.ToString(), out i_RemainAdd);
                        gr_FolderIcon.Children.Add(new Label { Text = cv.PercentComplete.ToString() + "% Complete", TextColor = Color.FromHex("#f26522"), HeightRequest = 25, WidthRequest = 100, FontSize = 11 },1,0);
                    }
                    else
                    {
                        gr_FolderIcon.Children.Add(new Label { Text = cv.PercentComplete.ToString() + "% Complete", TextColor = Color.FromHex("#004990"), HeightRequest = 25, WidthRequest = 100, FontSize = 11 },1,0);
                    }
                }
                else
                {
                    // An unstarted course shows the item's own icon file, loaded as an embedded
                    // resource under the "Resources." prefix.
                    img_Delta.Source = ImageSource.FromResource("Resources." + pi.Action_Icon_Filename);
                    gr_FolderIcon.Children.Add(new Label { Text = "Not Started", TextColor = Color.FromHex("#c72320"), HeightRequest = 25, WidthRequest = 100, FontSize = 11 },1,0);
                }

                gr_FolderIcon.Children.Add(img_Delta,0,0);

                if (cv != null)
                {
                    // The tick goes in column 2 only when a viewed record exists.
                    gr_FolderIcon.Children.Add(img_Tick, 2, 0);
                }
            }
            
        }

        /// <summary>
        /// Draws the Launch Course A Course Icon
        /// </summary>
        /// <param name="pi"></param>
        void DrawCourse(PathwayItem pi)
        {
            // vp and pu start null; vp is resolved from Action with a case-sensitive comparison,
            // so only "Elearning" and "Custom Elearning" set it.
            ValidProduct vp = null;
            ProductsUsed pu = null;
            if (pi.Action == "Elearning")
            {
                int i;
                // Numeric Action_Data is compared to ProductId as a number; any other text is
                // compared against ProductId's text, which can still match.
                if (Int32.TryParse(pi.Action_Data, out i))
                {
                    vp = f_DataManager.Instance.DataManager.l_ValidCourses.FirstOrDefault(f => f.ProductId == i);
                }
                else
                {
                    vp = f_DataManager.Instance.DataManager.l_ValidCourses.FirstOrDefault(f => f.ProductId.ToString() == pi.Action_Data);
                }
            }
            else if (pi.Action == "Custom Elearning")
            {
                int i;
                // Custom courses are matched only on a numeric Action_Data; otherwise vp stays
                // null.
                if (Int32.TryParse(pi.Action_Data, out i))
                {
                    vp = f_DataManager.Instance.DataManager.l_ValidCourses.FirstOrDefault(f => f.CustomCourseId == i);
                }
            }
            // A partial course (1 to 49 percent, as left by DrawElearningCourse) turns on
            // b_CalloutSeen, and nothing in this method turns it off again.
            if (i_RemainAdd > 0 && i_RemainAdd < 50)
            {
                b_CalloutSeen = true;
            }
            // The callout is shown at most once per group id: the id is recorded in
            // i_Pathway_Group_Id_Calledout straight after showing it. It also needs no action
            // tapped yet, isCallOut set and a group status of exactly "Assigned".
            if (!i_Pathway_Group_Id_Calledout.Contains(pi.Pathway_Group_Id) && b_CalloutSeen && !a_ActionTapped && isCallOut && pg_PathwayGroup.GroupStatus == "Assigned")
            {                                                
                // The arrow is anchored to g_Course inside TopFrame, pointing from the top.
                Implementation.Shell.ShowCalloutArrow(this.TopFrame, g_Course, "You may start the course by tapping on the icon", 140, 0, Color.FromHex("#004990"), 350, 300, CalloutArrowOrientation.Top);
                i_Pathway_Group_Id_Calledout.Add(pi.Pathway_Group_Id);
            }
            
            // btn_LaunchCourse is a shared field replaced on every call; OpenCourseItem reads that
            // field, so it must be assigned before the call at the end of this method.
            btn_LaunchCourse = new Button { HeightRequest = 30, BorderColor = Color.Gray, BorderRadius = 1, BackgroundColor = Color.Silver, Text = "Launch " + pi.Data_Name, TextColor = Color.Black, FontSize = 10 };
            
            btn_LaunchCourse.Clicked += (send, e) =>
            {
                // Non-members can launch only if a configuration row with key 746 holds "1";
                // otherwise an alert is shown and nothing else changes.
                if (!pg_PathwayGroup.Is_Member)
                {
                    if (DataManager.MultiUser.GenericConfigMultiLevel.Count(c => c.Generic_Configuration_Key_Id == 746 && c.Value == "1") == 0)
                    {
                        DisplayAlert("Warning!", "You must be assigned this section before accessing this course", "OK");
                        return;
                    }
                }
               
                // _isNavigating blocks repeat launches and is not cleared in this handler. Setting
                // a_ActionTapped also stops the callout from showing on later draws.
                if (!_isNavigating)
                {
                    _isNavigating = true;
                    b_CalloutSeen = true;
                    a_ActionTapped = true;
                    btn_LaunchCourse.Opacity = 0.5;
                    btn_LaunchCourse.FadeTo(1, 250, null);
                    g_Course.Opacity = .5;
                    g_Course.FadeTo(1, 250, null);

                    // Finds the pathway item for vp by Action and Action_Data, so vp must have
                    // been resolved and a matching item must exist when the button is clicked.
                    PathwayItem pi_Dep = DataManager.l_PathwayItems.FirstOrDefault(f => (f.Action == "Elearning" && f.Action_Data == vp.ProductId.ToString()) ||
                                                                                (f.Action == "Custom Elearning" && f.Action_Data == vp.CustomCourseId.ToString()));
                    // Dependency rows are taken from l_DependencyItems by the found item's Id.
                    List<Generic_Dependency> gd_Dep = l_DependencyItems.Where(w => w.Object_Id == pi_Dep.Id).ToList();

                    //If a dependency exists, then call that dependency
                    if (gd_Dep.Count(c => c.Dependency_Generic_Configuration_Table_Id == 88) > 0)
                    {
                        // Any row with configuration table id 88 sends the launch through
                        // LoopThroughDependencies as a "Course"; with none, the course launches
                        // straight away.
                        LoopThroughDependencies(gd_Dep, "Course", vp, pu, null, null);
                    }
                    //Otherwise launch the course
                    else
                    {
                        LaunchCourse(pu,vp);
                    }
                }
            };

            //If this course already exists then do something different
            List<ProductsUsed> l_pu = DataManager.MultiUser.GetProductsUsed.Where(f => vp != null && f.ProductId == vp.ProductId && f.CustomCourseId == vp.CustomCourseId).ToList();

            // The click handler captures pu as a variable, so a later click sees this value rather
            // than the null it held when the handler was attached.
            pu = l_pu.FirstOrDefault();

            // The card from OpenCourseItem is appended to PathwayView in draw order.
            this.PathwayView.Children.Add(OpenCourseItem(pi, vp, pu));

        }
#endregion
#region Folder Display Stuff

        /// <summary>
        /// Used On Click Event to Launch the Course    : Course Folder Entry
        /// </summary>
        /// <param name="pi"></param>
        /// <param name="vp"></param>
        /// <param name="pu"></param>
        /// <returns></returns>
        Grid OpenCourseItem(PathwayItem pi, ValidProduct vp, ProductsUsed pu)
        {
            // g is the returned card; g_Btn holds the launch button and the tap recognizer.
            Grid g = new Grid();
            Grid g_Btn = new Grid();

            g_Btn.HorizontalOptions = LayoutOptions.Start;
            g_Btn.VerticalOptions = LayoutOptions.Start;
            g_Btn.RowDefinitions.Add(new RowDefinition { Height = f_DataManager.Instance.d_PathwayCategoryIconSize });
            // Uses the btn_LaunchCourse field that DrawCourse set just before calling here.
            g_Btn.Children.Add(btn_LaunchCourse, 0, 0);
            g_Btn.ColumnSpacing = 0;
            g_Btn.RowSpacing = 10;

            var g_BtnTapped = new TapGestureRecognizer();
            // The same launch flow as the button click, but this tap checks configuration key 620
            // instead of 746 for non-members.
            g_BtnTapped.Tapped += (x, y) =>
            {
                if (!_isNavigating)
                {
                    if (!pg_PathwayGroup.Is_Member)
                    {
                        if (DataManager.MultiUser.GenericConfigMultiLevel.Count(c => c.Generic_Configuration_Key_Id == 620 && c.Value == "1") == 0)
                        {
                            DisplayAlert("Warning!", "You must be assigned this section before accessing this course", "OK");
                            return;
                        }
                    }

                    // Set only after the membership check passes, so a rejected tap leaves
                    // navigation free.
                    _isNavigating = true;
                    g_Btn.Opacity = .5;
                    g_Btn.FadeTo(1, 250, null);
                    g.Opacity = .5;
                    g.FadeTo(1, 250, null);

                    // Looks up the pathway item from pu's ids, so pu must be non-null for this
                    // tap.
                    PathwayItem pi_Dep = DataManager.l_PathwayItems.FirstOrDefault(f => (f.Action == "Elearning" && f.Action_Data == pu.ProductId.ToString()) ||
                                                                                (f.Action == "Custom Elearning" && f.Action_Data == pu.CustomCourseId.ToString()));
                    List<Generic_Dependency> gd_Dep = l_DependencyItems.Where(w => w.Object_Id == pi_Dep.Id).ToList();

                    //If a dependency exists, then call that dependency
                    if (gd_Dep.Count(c => c.Dependency_Generic_Configuration_Table_Id == 88) > 0)
                    {
                        LoopThroughDependencies(gd_Dep, "Course", vp, pu, null, null);
                    }
                    //Otherwise launch the course
                    else
                    {
                        LaunchCourse(pu,vp);
                    }
                }
            };
            g_Btn.GestureRecognizers.Add(g_BtnTapped);

            // A 15-unit icon column and a second column of the shared icon size; the single row
            // uses the same size.
            g.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(15, GridUnitType.Absolute) });
            g.ColumnDefinitions.Add(new ColumnDefinition { Width = f_DataManager.d_PathwayCategoryIconSize });
            g.RowSpacing = 0;
            g.ColumnSpacing = 5;

            g.RowDefinitions.Add(new RowDefinition { Height = f_DataManager.d_PathwayCategoryIconSize });
            g.VerticalOptions = LayoutOptions.Start;

            Image img_Delta = new Image { HeightRequest = 25, WidthRequest = 25, HorizontalOptions = LayoutOptions.Start };
            Image img_Tick = new Image { HeightRequest = 25, WidthRequest = 25, HorizontalOptions = LayoutOptions.Start };            
            

            // A ProductsUsed record means the course is started; the label uses
            // Course_Complete_Percentage with the same 50-percent color split as
            // DrawElearningCourse.
            if (pu != null)
            {
                img_Delta.Source = ImageSource.FromResource("Resources.StartCourse.png");
                img_Tick.Source = ImageSource.FromResource("Resources.Tick.png");

                if (pu.Course_Complete_Percentage < 50)
                {
                    g.Children.Add(new Label { Text = pu.Course_Complete_Percentage.ToString() + "% Complete", TextColor = Color.FromHex("#f26522"), HeightRequest = 25, WidthRequest = 100, FontSize = 11 }, 1, 0);
                }
                else
                {
                    g.Children.Add(new Label { Text = pu.Course_Complete_Percentage.ToString() + "% Complete", TextColor = Color.FromHex("#004990"), HeightRequest = 25, WidthRequest = 100, FontSize = 11 }, 1, 0);
                }
            }
            else
            {
                // With no usage record, the item's own icon and a "Not Started" label are shown.
                img_Delta.Source = ImageSource.FromResource("Resources." + pi.Action_Icon_Filename);
                g.Children.Add(new Label { Text = "Not Started", TextColor = Color.FromHex("#c72320"), HeightRequest = 25, WidthRequest = 100, FontSize = 11 }, 1, 0);
            }

            g.Children.Add(img_Delta, 0, 0);          


            g.HorizontalOptions = LayoutOptions.Start;
            return g;
        }

        /// <summary>
        /// Draws the Authorisation Group Icon and Drom Down Thing
        /// </summary>
        /// <param name="pi"></param>
        void DrawAuthorisationGroups(PathwayItem pi)
        {
            // The first call moves the controller from Unstarted to Home and gives it an empty
            // BuildWindow list; later calls leave both as they are.
            if (AssignController.WindowState == AssignWindowStateEnum.Unstarted)
            {
                AssignController.WindowState = AssignWindowStateEnum.Home;
                AssignController.BuildWindow = new List<Window>();
            }                       

            // Layout record for this row, with id 0 and type "authorisation group"; widthRequest
            // is width minus 40, so 200 becomes 160.
            Incr_Details incr = new Incr_Details();
            incr.id = 0;
            incr.type = "authorisation group";
            incr.review_initial_left = 0;
            incr.review_initial_top = 0;
            incr.review_initial_width = 200;
            incr.review_initial_height = 35;
            incr.review_initial_widthRequest = incr.review_initial_width - 40;

            // The grid is bound to the item, and the title below reads Data_Name back through that
            // binding context.
            Grid grid = new Grid();
            grid.HorizontalOptions = LayoutOptions.StartAndExpand;
            grid.Padding = new Thickness(0, 5, 0, 5);
            grid.BindingContext = pi;
            
            var titleLabel = new Label { Text = ((PathwayItem)grid.BindingContext).Data_Name, TextColor = Color.FromHex("#004990") };

            var actionImage = new Image { HeightRequest = 25, WidthRequest = 25, Source = ImageSource.FromResource("Resources.Authorisation.png") };
            var statusImage = new Image { HeightRequest = 25, WidthRequest = 25, Source = ImageSource.FromResource("Resources.ClipBoard.png") };

            // Five columns: action image (37), status image (35), a 5-unit gap, the stretching
            // drop-down, and a closing 35; the title goes in row 1 across all five.
            grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(37, GridUnitType.Absolute) });
            grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(35, GridUnitType.Absolute) });
            grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(5, GridUnitType.Absolute) });
            grid.ColumnDefinitions.Add(new ColumnDefinition { });
            grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(35, GridUnitType.Absolute) });

            grid.Children.Add(actionImage, 0, 0);
            grid.Children.Add(statusImage, 1, 0);
            grid.Children.Add(AssignController.ddlCourses, 3, 0);
            grid.Children.Add(titleLabel, 0, 1);
            Grid.SetColumnSpan(titleLabel, 5);

            var ta = new TapGestureRecognizer();
            // Tapping the action image runs the same OnAuthorisationGroupChanged handler that
            // SetupActionIcon attaches to the drop-down's selection.
            ta.Tapped += AssignController.OnAuthorisationGroupChanged;
            actionImage.GestureRecognizers.Add(ta);
            var status = new TapGestureRecognizer();
            status.Tapped += AssignController.OnAuthorisationGroupStatusTapped;
            statusImage.GestureRecognizers.Add(status);

            // Only top and type are set here; a later scan of PathwayView may replace this record
            // with the one of an existing row.
            Incr_Details parent_incr = new Incr_Details();
            parent_incr.review_initial_top = 0;           
            parent_incr.type = "authorisation group";

            // -99 is kept when Action_Data is empty or no assignment row has an
            // AuthorisationGroupId whose text equals it.
            int Nested_AssignmentId = -99;
            if (pi.Action_Data != null && pi.Action_Data.Length > 0)
            {
                AuthorisationsAssign_View a = DataManager.MultiUser.AuthorisationsAssign.FirstOrDefault(w => w.AuthorisationGroupId.ToString() == pi.Action_Data);
                if (a != null)
                {
                    Nested_AssignmentId = a.AuthorisationAssignId;
                }
            }

            // The Everyone case shows the plain and unassigned images and passes true to
            // SetAssignValue; any other value shows the assigned images and passes false.
            if (AssignController.FormHelper.d_AssignToEveryoneGroups[Nested_AssignmentId] == "Everyone")
            {
                actionImage.Source = ImageSource.FromResource("Resources.Authorisation.png");
                statusImage.Source = ImageSource.FromResource("Resources.UnAssigned.png");
                AssignController.FormHelper.SetAssignValue("authorisation group", Nested_AssignmentId.ToString(), true);
            }
            else
            {
                actionImage.Source = ImageSource.FromResource("Resources.Assigned.png");
                statusImage.Source = ImageSource.FromResource("Resources.ClipBoard.png");
                AssignController.FormHelper.SetAssignValue("authorisation group", Nested_AssignmentId.ToString(), false);
            }
           

            #region Deal with Nested Auth Groups
            //Need to correctly attact the right authorisations to the right (nested) auth groups
            List<AssignDetail> l_AssignDetails = new List<AssignDetail>();
            // Both ids start at -99 and are only replaced when a matching assignment row is found
            // below.
            int parent_assign_detail_id = -99;
            int parent_assign_detail_authignass_id = -99;
            
            AuthorisationsAssign_View parent_aav;
            string parent_AuthGroup = "";
            
            // With a "$parent$" marker (any case), the marker is stripped and the row for the
            // remaining id is found. Its ParentGroupId becomes parent_AuthGroup. For example,
            // "$PARENT$12" looks up group "12" and takes that row's ParentGroupId. Without the
            // marker, Action_Data itself is the group id.
            if (pi.Action_Data != null && pi.Action_Data.ToLower().Contains("$parent$"))
            {
                string id = pi.Action_Data.ToLower().Replace("$parent$", "");
                parent_aav = DataManager.MultiUser.AuthorisationsAssign.FirstOrDefault(w => w.AuthorisationGroupId.ToString() == id);
                // If no row matches, parent_AuthGroup becomes null through the null-conditional
                // operator.
                parent_AuthGroup = parent_aav?.ParentGroupId.ToString();
            }
            else
            {
                parent_AuthGroup = pi.Action_Data;
                parent_aav = DataManager.MultiUser.AuthorisationsAssign.FirstOrDefault(w => w.AuthorisationGroupId.ToString() == parent_AuthGroup);
            }
            // A matching row supplies the assignment id and its authorisation id; a null
            // authorisation id becomes -99.
            if (parent_aav != null)
            {
                parent_assign_detail_id = parent_aav.AuthorisationAssignId;
                parent_assign_detail_authignass_id = parent_aav.AuthorisationAssignAuthorisationId ?? -99;
            }
            #endregion

            // A positive id means an assignment row was found; otherwise the else branch at the
            // end draws the group's own content holder.
            if (parent_assign_detail_id > 0)
            {                               
                // If some group names parent_AuthGroup as its parent, a separate controller in
                // "GroupEntry" mode is built from the assignment id. A "Parent_Chain" list is
                // added to the StackLayout that holds its drop-down.
                if (DataManager.MultiUser.AuthorisationGroups.Count(w => w.ParentGroupId.ToString() == parent_AuthGroup) > 0)
                { 
                    var controller_stack = new AuthorisationsAssignController_f(parent_assign_detail_id.ToString(), null, "GroupEntry", null).SetupAssignController();
                    var list = new DrawUserAuthsList(DataManager, DataManager.MultiUser.AuthorisationsAssign, 
                                                     "Parent_Chain", "authorisation group", controller_stack, null, 
                                                     parent_assign_detail_id, null, null, null, 
                                                     DataManager.MultiUser.DependenciesView.Select(d => d.GenericDependencies).ToList());                    

                    ((StackLayout)controller_stack.ddlCourses.Parent).Children.Add(list.slist);

                    // The stack is bound to parent_incr so that later scans of PathwayView can
                    // find it by its Incr_Details.
                    StackLayout s = new StackLayout();
                    s.BindingContext = parent_incr;
                    s.Children.Add(grid);
                    s.Children.Add(((StackLayout)controller_stack.ddlCourses.Parent));
                   
                    this.PathwayView.Children.Add(s);
                }
                else
                {
                    // Searches the rows already drawn for an Incr_Details whose id equals the
                    // assignment id and whose type contains "group"; when several match, the last
                    // one wins.
                    foreach (View p in PathwayView.Children)
                    {
                        Incr_Details p_incr = p.BindingContext as Incr_Details;
                        if (p_incr != null && p_incr.id == parent_assign_detail_id && p_incr.type != null && p_incr.type.ToLower().Contains("group"))
                        {
                            parent_incr = p_incr;                                                      
                        }
                    }
                    // Takes the first group whose parent is the assignment's authorisation id, or
                    // whose own id text equals parent_AuthGroup.
                    AuthorisationGroups ag = DataManager.MultiUser.AuthorisationGroups.FirstOrDefault(w => w.ParentGroupId == parent_assign_detail_authignass_id ||                                                                                                           
                                                                                                          w.AuthorisationGroupId.ToString() == parent_AuthGroup);
                    if (ag != null)
                    {
                        // Changes the type on parent_incr; when it came from the scan above, this
                        // also changes the record of that row already in PathwayView.
                        parent_incr.type = "authorisation";
                        Incr_Details child_incr = new Incr_Details();
                        child_incr.type = "authorisation group"; //The reason why we are doing this is because if someone launches from here, it still thinks it is the parent. As a result we need it to jsut call the child
                        // The child record carries the matched group's id, with height 35 and
                        // widthRequest equal to the parent width minus 40.
                        child_incr.id = Convert.ToInt32(ag.AuthorisationGroupId);
                        child_incr.review_initial_left = parent_incr.review_initial_left;
                        child_incr.review_initial_top = 0;
                        child_incr.review_initial_width = parent_incr.review_initial_width;
                        child_incr.review_initial_height = 35;
                        child_incr.review_initial_widthRequest = child_incr.review_initial_width - 40;

                        StackLayout s = new StackLayout();
                        s.BindingContext = parent_incr;
                        s.Children.Add(grid);

                        // NestedAssignDetailId must be set before CreateDependency, which draws
                        // the child into stack s.
                        AssignController.v_FormHelper.NestedAssignDetailId = parent_incr.id;
                        Control ctl = AssignController.CreateDependency(child_incr, s, new List<global::Xamarin.Forms.View>());
                        this.PathwayView.Children.Add(s);
                    }
                    else
                    {
                        //One last chance to see if it is a parent group with the $parent$
                        if (DataManager.MultiUser.AuthorisationGroups.Count(w => w.ParentGroupId.ToString() == pi.Action_Data) > 0)
                        {
                            // Last fallback: Action_Data itself is used as the parent group id for
                            // both the group check and the new controller.
                            var controller_stack = new AuthorisationsAssignController_f(pi.Action_Data, null, "GroupEntry", null).SetupAssignController();
                            var list = new DrawUserAuthsList(DataManager, DataManager.MultiUser.AuthorisationsAssign,
                                                             "Parent_Chain", "authorisation group", controller_stack, null,
                                                             parent_assign_detail_id, null, null, null,
                                                             DataManager.MultiUser.DependenciesView.Select(d => d.GenericDependencies).ToList());                            

                            ((StackLayout)controller_stack.ddlCourses.Parent).Children.Add(list.slist);

                            StackLayout s = new StackLayout();
                            s.BindingContext = parent_incr;
                            s.Children.Add(grid);
                            s.Children.Add(((StackLayout)controller_stack.ddlCourses.Parent));

                            this.PathwayView.Children.Add(s);
                        }
                    }
                }
            }
            else
            {
                // Here the group must exist for Action_Data, and sl_ContentHolders must hold a
                // wrapper under its id, or the lookups below fail.
                AuthorisationGroups ag = DataManager.MultiUser.AuthorisationGroups.FirstOrDefault(w => w.AuthorisationGroupId.ToString() == pi.Action_Data);
                
                SlideViewWrapper svw_List = AssignController.v_FormHelper.sl_ContentHolders[ag.AuthorisationGroupId.ToString()];

                StackLayout s = new StackLayout();
                // Bound to incr, so this row has id 0 and type "authorisation group".
                s.BindingContext = incr;
                s.Children.Add(grid);
                s.Children.Add(svw_List.View);

                this.PathwayView.Children.Add(s);
            }
        }
#endregion
#region AppraisalListHandler

        /// <summary>
        /// Stacks the controller's grid over its "QB" content holder, so AssignController must
        /// already be set by SetupActionIcon.
        /// </summary>
        void DrawReviews(PathwayItem pi)
        {
            SlideViewWrapper svw_List_QB = AssignController.sl_ContentHolders["QB"];
            StackLayout s = new StackLayout();
            s.Children.Add(AssignController.grid);
            s.Children.Add(svw_List_QB.View);

            this.PathwayView.Children.Add(s);
        }

        /// <summary>
        /// Draws the Review on the Pathway
        /// </summary>
        /// <param name="pi"></param>
        void DrawReview(PathwayItem pi)
        {
            // Both tests run, so an Action containing both words draws a group and a stack.
            if (pi.Action.ToLower().Contains("authorisationgroup"))
            {
                DrawAuthorisationGroup(pi);                
            }
            if (pi.Action.ToLower().Contains("authorisations"))
            {
                DrawAuthorisationStack(pi);                
            }
        }        

        #endregion
#region Dependency Handler Calls            
        /// <summary>
        /// Used as the High Level Call to Draw The Folder Contents and also to stop errors    : Dependency Handler
        /// </summary>
        /// <param name="pc"></param>
        /// <param name="pi"></param>
        /// <returns></returns>
        bool ProcessDependenciesSetupFolder(PathwayCarousel pc, PathwayItem pi)
        {
            // Returns false when it has drawn the item and true when dependencies still have to be
            // called, which is the inverse of b_CalledDependencies.
            if (b_CalledDependencies)  //If the dependencies have been called then draw the folder derivitive
            {                
                SetupActionIcon(pc,pi);
                return false;
            }
            else
            {
                return true;
            }
        }

        /// <summary>
        /// Checks whether a dependency of type Authorisation Group passes the dependency check
        /// </summary>
        /// <param name="gd"></param>
        /// <param name="pi"></param>
        /// <param name="grid"></param>
        /// <returns></returns>
        public override bool CheckDependency_AuthorisationGroup(Generic_Dependency gd, PathwayItem pi, Grid grid)
        {
            //If Dependency is a TASK Object
            if (gd != null && gd.Dependency_Generic_Configuration_Table_Id == 116 && gd.Object_Id == pi.Id)
            {
                // A dependency row with table id 116 that targets this item draws it straight
                // away; the grid argument is not used.
                SetupActionIcon(pc, pi);
                return true;
            }
            //If no dependencies exist this gets called
            else if (gd == null && pi.Category_Id == i_PathwayCategoryId && pi.Pathway_Group_Id == pc.pf_CurrentFolder.Pathway_Group_Id && pi.Parent_Id == pc.pf_CurrentFolder.Id)
            {
                // With no dependency row, the item is drawn only if it is in the current category
                // and directly under the current folder.
                SetupActionIcon(pc, pi);
                return true;
            }
            else
            {
                return false;
            }
        }

        /// <summary>
        /// Checks whether a dependency of type resource passes the dependency check
        /// </summary>
        /// <param name="gd"></param>
        /// <param name="pi"></param>
        /// <param name="grid"></param>
        /// <returns></returns>
        public override bool CheckDependency_Resource(Generic_Dependency gd, PathwayItem pi, Grid grid)
        {
            // Table id 85 is the resource case; matching rows go to ResourceItemsHome with the
            // caller's grid.
            if (gd != null && gd.Dependency_Generic_Configuration_Table_Id == 85 && gd.Object_Id == pi.Id)
            {
                ResourceItemsHome(pi,grid);
                return true;
            }            
            else if (gd == null && pi.Category_Id == i_PathwayCategoryId && pi.Pathway_Group_Id == pg_PathwayGroup.Pathway_Group_Id && pi.Parent_Id == null)
            {
                ResourceItemsHome(pi,grid);
                return true;
            }
            else
            {
                return false;
            }
        }

        /// <summary>
        /// Checks whether a dependency passes a dependency check type folder
        /// </summary>
        /// <param name="gd"></param>
        /// <param name="pi"></param>
        /// <param name="grid"></param>
        /// <returns></returns>
        public override bool CheckDependency_Folder(Generic_Dependency gd, PathwayItem pi, Grid grid)
        {
            if (gd != null && gd.Dependency_Generic_Configuration_Table_Id == 112 && gd.Object_Id == pi.Id)
            {
                // Sorted by SortOrder so that LastOrDefault passes the highest one, or null when
                // there are no valid courses.
                List<ValidProduct> l_ValidModules = DataManager.l_ValidCourses.OrderBy(o => o.SortOrder).ToList();
                
                PathwayView.Spacing = 0;

                // Walks every dependency row of this item as a "Module", with PathwayView spacing
                // set to 0 first.
                LoopThroughDependencies(l_DependencyItems.Where(w => w.Object_Id == pi.Id).ToList(), "Module", l_ValidModules.LastOrDefault(), null, null, null);

                return true;
            }
            else if (gd == null && pi.Category_Id == i_PathwayCategoryId && pi.Pathway_Group_Id == pc.pf_CurrentFolder.Pathway_Group_Id && pi.Parent_Id == pc.pf_CurrentFolder.Id)
            {
                SetupActionIcon(pc, pi);
                return true;
            }
            else
            {
                return false;
            }
        }

        /// <summary>
        /// Checks whether a dependency of action_data is a course passes the dependency check
        /// </summary>
        /// <param name="gd"></param>
        /// <param name="pi"></param>
        /// <param name="grid"></param>
        /// <returns></returns>
        public override bool CheckDependency_Elearning(Generic_Dependency gd, PathwayItem pi, Grid grid)
        {
            // Uses the same table id 112 as the folder check, but walks the rows as a "Course".
            if (gd != null && gd.Dependency_Generic_Configuration_Table_Id == 112 && gd.Object_Id == pi.Id)
            {
                List<ValidProduct> l_ValidModules = DataManager.l_ValidCourses.OrderBy(o => o.SortOrder).ToList();

                PathwayView.Spacing = 0;
                LoopThroughDependencies(l_DependencyItems.Where(w => w.Object_Id == pi.Id).ToList(), "Course", l_ValidModules.LastOrDefault(), null, null, null);

                return true;
            }            
            else if (gd == null && pi.Category_Id == i_PathwayCategoryId && pi.Pathway_Group_Id == pc.pf_CurrentFolder.Pathway_Group_Id && pi.Parent_Id == pc.pf_CurrentFolder.Id)
            {
                SetupActionIcon(pc,pi);
                return true;
            }
            else
            {
                return false;
            }
        }
                
#endregion
#region Drawing Folder Stuff

        /// <summary>
        /// Draws the details in the root (folder) icon     : Call on LoopThrough
        /// </summary>
        /// <param name="pi"></param>
        public override void Draw_Folder_Root_Icon(PathwayItem pi, string pi_type = "", string type = "")
        {
            // Maps type to the second argument: "folder" gives "" and anything else, including the
            // default "", gives "event".
            Draw_Folder_Root(pi, type == "folder" ? "" : "event", "", "", "");
        }

        /// <summary>
        /// Sets up the action icon of the item     : Call on LoopThrough
        /// </summary>
        /// <param name="pi"></param>
        public override void ProcessActionIcon(PathwayItem pi, Generic_Dependency gd, string type = "")
        {            
            // On the dependency-driven pass, clears gd_Dependency and moves the item into the
            // current folder's group and parent. The flat tests in SetupActionIcon then pass, and
            // GetResourceItem treats any resource as unread. The category check still applies to
            // the nested tests.
            if (b_CalledDependencies)
            {
                this.gd_Dependency = null;
                pi.Pathway_Group_Id = pc.pf_CurrentFolder.Pathway_Group_Id;
                pi.Parent_Id = pc.pf_CurrentFolder.Id;
            }
            SetupActionIcon(pc, pi);            

        }
#endregion
#region Launching Resources

        /// <summary>
        /// Used On Click Event to Launch the Resource   : Resource Folder Entry
        /// </summary>
        /// <param name="pi"></param>
        /// <param name="gbl"></param>
        /// <returns></returns>
        public override Grid OpenResourceItem(PathwayItem pi, Grid gbl)
        {
            // Same card layout as OpenCourseItem, but it wraps the shared btn_New button.
            Grid g = new Grid();
            Grid g_Btn = new Grid();

            g_Btn.HorizontalOptions = LayoutOptions.Start;
            g_Btn.VerticalOptions = LayoutOptions.Start;
            g_Btn.RowDefinitions.Add(new RowDefinition { Height = f_DataManager.Instance.d_PathwayCategoryIconSize });
            g_Btn.Children.Add(btn_New, 0, 0);
            g_Btn.ColumnSpacing = 0;
            g_Btn.RowSpacing = 10;

            var g_BtnTapped = new TapGestureRecognizer();
            g_BtnTapped.Tapped += (x, y) =>
            {
                if (!_isNavigating)
                {
                    // Unlike the course taps, the flag is set before the membership check and
                    // cleared again on rejection; non-members need configuration key 619 set to
                    // "1".
                    _isNavigating = true;
                    if (!pg_PathwayGroup.Is_Member)
                    {
                        if (DataManager.MultiUser.GenericConfigMultiLevel.Count(c => c.Generic_Configuration_Key_Id == 619 && c.Value == "1") == 0)
                        {
                            DisplayAlert("Warning!", "You must be assigned this section before accessing this resource", "OK");
                            _isNavigating = false;
                            return;
                        }
                    }                    
                    g_Btn.Opacity = .5;
                    g_Btn.FadeTo(1, 250, null);
                    g.Opacity = .5;
                    g.FadeTo(1, 250, null);

                    // Looks for a pathway item with Action exactly "Resource" and the same
                    // Action_Data; one must exist, since its Id is read next.
                    PathwayItem pi_Dep = DataManager.l_PathwayItems.FirstOrDefault(f => f.Action == "Resource" && f.Action_Data == pi.Action_Data);
                    List<Generic_Dependency> gd_Dep = l_DependencyItems.Where(w => w.Object_Id == pi_Dep.Id).ToList();

                    //If a dependency exists, then call that dependency
                    if (gd_Dep.Count(c => c.Dependency_Generic_Configuration_Table_Id == 88) > 0)
                    {
                        // Resources with a table-88 dependency row go through
                        // LoopThroughDependencies with this item and card; others launch with the
                        // item's data, name and id.
                        LoopThroughDependencies(gd_Dep, "Resource", null, null, pi, g);
                    }
                    //Otherwise launch the resource
                    else
                    {
                        LaunchResource(pi.Action_Data, pi.Data_Name, pi.Id.ToString(), g);
                    }
                }
            };
            g_Btn.GestureRecognizers.Add(g_BtnTapped);

            g.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(15, GridUnitType.Absolute) });
            g.ColumnDefinitions.Add(new ColumnDefinition { Width = f_DataManager.d_PathwayCategoryIconSize });
            g.RowSpacing = 0;
            g.ColumnSpacing = 5;

            g.RowDefinitions.Add(new RowDefinition { Height = f_DataManager.d_PathwayCategoryIconSize });
            g.VerticalOptions = LayoutOptions.Start;

            Image img_Delta = new Image { HeightRequest = 25, WidthRequest = 25, HorizontalOptions = LayoutOptions.Start };
            Image img_Tick = new Image { HeightRequest = 25, WidthRequest = 25, HorizontalOptions = LayoutOptions.Start };

            // A viewed record is matched by ResourceId text against Action_Data; if found, a tick
            // goes in column 2 with a "Resource Viewed" label.
            GetMultiUserResourcesViewedResult rv = DataManager.MultiUser.GetMultiUserResourcesViewed.FirstOrDefault(c => c.ResourceId.ToString() == ((String)pi.Action_Data).ToString());

            if (rv != null)
            {
                img_Delta.Source = ImageSource.FromResource("Resources.StartCourse.png");
                img_Tick.Source = ImageSource.FromResource("Resources.Tick.png");

                g.Children.Add(img_Tick, 2, 0);
                g.Children.Add(new Label { Text = "Resource Viewed", TextColor = Color.FromHex("#004990"), HeightRequest = 25, WidthRequest = 100, FontSize = 11 }, 1, 0);               
            }
            else
            {
                img_Delta.Source = ImageSource.FromResource("Resources." + pi.Action_Icon_Filename);
                g.Children.Add(new Label { Text = "Not Started", TextColor = Color.FromHex("#c72320"), HeightRequest = 25, WidthRequest = 100, FontSize = 11 }, 1, 0);
            }

            g.Children.Add(img_Delta, 0, 0);

            g.HorizontalOptions = LayoutOptions.Start;

            return g;
        }
#endregion
#region Drawing Actions

        #region Card Stack (Category and Resources)

        /// <summary>
        /// Draws the Resource header image and label - This case category has not been assigned.
        /// </summary>
        /// <param name="pi"></param>
        void DrawResource(PathwayItem pi)
        {
            // Rebuilds the shared g_FolderIcon as a two-by-two grid of the icon size; only row 0
            // is filled, and this method does not attach it to a view.
            g_FolderIcon = new Grid();
            g_FolderIcon.HorizontalOptions = LayoutOptions.Start;
            g_FolderIcon.RowSpacing = 0;
            g_FolderIcon.ColumnSpacing = 5;

            g_FolderIcon.ColumnDefinitions.Add(new ColumnDefinition { Width = f_DataManager.d_PathwayCategoryIconSize });
            g_FolderIcon.ColumnDefinitions.Add(new ColumnDefinition { Width = f_DataManager.d_PathwayCategoryIconSize });

            g_FolderIcon.RowDefinitions.Add(new RowDefinition { Height = f_DataManager.d_PathwayCategoryIconSize });
            g_FolderIcon.RowDefinitions.Add(new RowDefinition { Height = f_DataManager.d_PathwayCategoryIconSize });

            var img_Icon = new Image { HeightRequest = 25, WidthRequest = 25, HorizontalOptions = LayoutOptions.Start };
            // A key missing from d_ResourceRead yields the default pair, whose Value is 0, so the
            // resource counts as unread.
            int i_IsViewed = 0;

            //Check to see if the user has seen this 
            if (d_ResourceRead.FirstOrDefault(f => f.Key == pi.Action_Data).Value > 0)
            {
                img_Icon.Source = img_Tick_Source;
                i_IsViewed = 1;
            }
            else
            {
                img_Icon.Source = ImageSource.FromResource("Resources." + pi.Action_Icon_Filename);
            }

            // The label text and color follow i_IsViewed: 1 gives the viewed text, 0 gives "Not
            // Started".
            Label lbl = new Label
            {
                FontSize = 11,
                VerticalOptions = LayoutOptions.End,
                Text = i_IsViewed == 1 ? "Resource Viewed .." : "Not Started",
                TextColor = i_IsViewed == 1 ? Color.FromHex("#004990") : Color.FromHex("#c71023")
            };

            g_FolderIcon.Children.Add(img_Icon, 0, 0);
            g_FolderIcon.Children.Add(lbl, 1, 0);
 
        }

        #endregion
#region Dependant Handlers   
        /// <summary>
        /// Draws the Header and Resource card stack - Step Three (End of the Chain)
        /// </summary>
        /// <param name="pi"></param>
        /// <param name="grid"></param>
        public override void ResourceItemsHome(PathwayItem pi, Grid grid)
        {
            // The header is added only if this exact view is not already a child; the check
            // compares references, so it avoids duplicates only when GetResourceHeaderItem returns
            // the same instance for a name.
            View ctl = GetResourceHeaderItem(pi.Data_Name);
            if (!PathwayHeader.Children.Contains(ctl))
            {
                PathwayHeader.Children.Add(ctl);
 
            }
            // GetResourceItem returns the grid passed in, so that grid is what lands in
            // PathwayView.
            View r = GetResourceItem(pi, grid);
            PathwayView.Children.Add(r);
        }
#endregion
#region Calls Resource Item, which then passes it to the next stage
         /// <summary>
        /// Draws the Resource, including the card background image and the small Book icon
        /// </summary>
        /// <param name="pi"></param>
        /// <returns></returns>
        public global::Xamarin.Forms.View GetResourceItem(PathwayItem pi, Grid gbl)
        {
            // While gd_Dependency is null, the filter passes nothing, and the default pair's Value
            // of 0 makes the resource unread; otherwise the value stored under Action_Data is
            // read.
            int res_complete = d_ResourceRead.Where(w => gd_Dependency != null && w.Key == pi.Action_Data).FirstOrDefault().Value; //dictionary key is Object ID

            // btn_Resource is a shared field replaced on each call; its image is given by file
            // name, not as an embedded resource.
            btn_Resource = new Button { WidthRequest = 25, HeightRequest = 25, Image = "StartCourse.png", BackgroundColor = Color.Transparent };

            var g = new Grid();
            g.HorizontalOptions = LayoutOptions.Start;
            g.Padding = new Thickness(0, 5, 0, 5);
            g.Children.Add(btn_Resource, 0, 0);


            // Unread puts the title in row 1 under the button; read puts the tick in column 1 and
            // the title in column 2 on the button's row.
            if (res_complete==0)
            {                
                g.Children.Add(new Label { Text = pi.Data_Name, TextColor = Color.FromHex("#004990") }, 0, 1);
            }
            else
            {
                g.Children.Add(new Label { Text = pi.Data_Name, TextColor = Color.FromHex("#004990") }, 2, 0);
                g.Children.Add(new Image { WidthRequest = 25, HeightRequest = 25, Source = ImageSource.FromResource("Resources.Tick.png") }, 1, 0);
            }

            var g_BtnTapped = new TapGestureRecognizer();
            g_BtnTapped.Tapped += (x, y) =>
            {
                if (!_isNavigating)
                {
                    // Non-members need configuration key 620 set to "1"; a rejected tap leaves
                    // _isNavigating false.
                    if (!pg_PathwayGroup.Is_Member)
                    {
                        if (DataManager.MultiUser.GenericConfigMultiLevel.Count(c => c.Generic_Configuration_Key_Id == 620 && c.Value == "1") == 0)
                        {
                            DisplayAlert("Warning!", "You must be assigned this section before accessing this resource", "OK");
                            return;
                        }
                    }

                    _isNavigating = true;
                    // The matching "Resource" item must exist, since its Id is read straight
                    // after.
                    PathwayItem pi_Dep = DataManager.l_PathwayItems.FirstOrDefault(f => f.Action == "Resource" && f.Action_Data == pi.Action_Data);
                    List<Generic_Dependency> gd_Dep = l_DependencyItems.Where(w => w.Object_Id == pi_Dep.Id).ToList();

                    //If a dependency exists, then call that dependency
                    if (gd_Dep.Count(c => c.Dependency_Generic_Configuration_Table_Id == 88) > 0)
                    {
                        LoopThroughDependencies(gd_Dep, "Resource", null, null, pi, g);
                        
                    }
                    //Otherwise open the resource
                    else
                    {
                        LaunchResource(pi.Action_Data, pi.Data_Name, pi.Id.ToString(), g);
                    }
                }
            };

            // The recognizer goes on the caller's grid, so the whole outer grid is tappable, not
            // just the button.
            gbl.GestureRecognizers.Add(g_BtnTapped);
            // The inner card is placed in row 1 of the caller's grid, and that outer grid is what
            // is returned.
            gbl.Children.Add(g, 0, 1);

            return gbl;
        }
#endregion
#endregion


    }
}
