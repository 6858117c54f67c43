/*
 * Shows one level of a task tree held as a flat list whose rows point to their parent through
 * Parent_Id. The constructor only builds the list, empty message, spinner and add button; GetData
 * must then be called to run Get_Generic_Task, and its callback stores every task and, on the main
 * thread, builds rows for the children of this level's task (the top entries when there is none).
 * Children, Leaves and Status derive each row's points and bar shares from that list. Tapping a
 * category or task pushes a new TaskSheet one level deeper; at any other level an action sheet
 * offers editing or toggling completion, and SetCompleted saves the change and reloads every
 * TaskSheet on the navigation stack.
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
    /// One level of the company's task sheet: the categories, the tasks of a category or the
    /// sub-tasks of a task (TaskSheetData.Level, under TaskSheetData.Task). Each row shows its
    /// points and how much of it is complete; tapping a category or task opens the level below,
    /// tapping a sub-task edits it or marks it complete. The bottom button adds an entry at this
    /// level through TaskSheetEditPage.
    /// </summary>
    public class TaskSheet : MenuContainerPage
    {
        #region Enums
        /// <summary>
        /// Which share a row's bar shows first.
        /// </summary>
        public enum DrawMode
        {
            /// <summary>As Complete.</summary>
            Default,
            /// <summary>The not-started share first.</summary>
            NotStarted,
            /// <summary>The in-progress share first.</summary>
            InProgress,
            /// <summary>The complete share first.</summary>
            Complete
        }
        #endregion

        #region Fields
        /// <summary>
        /// The list, the empty message and the spinner all share grid row 0 and overlap there.
        /// </summary>
        private ListView lv_Tasks;
        private Label lbl_NoTasks;
        private ActivityIndicator ai_Loading;
        /// <summary>
        /// Every task returned for the company, replaced on each load; Children and Leaves search
        /// it by Parent_Id.
        /// </summary>
        private List<TaskSheetTask> l_AllTasks = new List<TaskSheetTask>();
        /// <summary>
        /// The colour last handed out by AlternatingRowColour, reset before each rebuild of the
        /// rows.
        /// </summary>
        private Color c_AlternatingRowColour;
        #endregion

        #region Properties
        /// <summary>The colour of complete work.</summary>
        public static Color CompleteColor { get; } = Color.FromHex("8CC152");

        /// <summary>The colour of work in progress.</summary>
        public static Color InProgressColor { get; } = Color.FromHex("F6BB42");

        /// <summary>The colour of work not started.</summary>
        public static Color NotStartedColor { get; } = Color.FromHex("CCD1D9");

        /// <summary>The session.</summary>
        public DataManager DataManager { get; }

        /// <summary>What this level shows: its level, parent task, rows and bottom button.</summary>
        public TaskSheetData TaskSheetData { get; }

        /// <summary>
        /// Each read flips between the two row colours, so read it once per row.
        /// </summary>
        private Color AlternatingRowColour
        {
            get
            {
                // With the field reset to Background2, the first read gives Background1, the
                // second Background2, and so on; if both options hold the same colour every row
                // gets it.
                if (c_AlternatingRowColour == DataManager.Options.AlternatingRowBackground1)
                {
                    c_AlternatingRowColour = DataManager.Options.AlternatingRowBackground2;
                }
                else
                {
                    c_AlternatingRowColour = DataManager.Options.AlternatingRowBackground1;
                }

                return c_AlternatingRowColour;
            }
        }
        #endregion

        #region Constructor
        /// <summary>
        /// Builds the level's page; GetData loads its rows.
        /// </summary>
        public TaskSheet(DataManager dataManager, TaskSheetData taskSheetData) : base(false)
        {
            DataManager = dataManager;
            TaskSheetData = taskSheetData;

            if (TaskSheetData.Task != null)
            {
                // A level under a task is titled with that task's converted title.
                Title = TaskSheetData.Task.Title.ConvertUnicode();
            }
            else
            {
                // The top level uses the "Task Sheet" entry of PageTitles when the dictionary
                // exists and has that key, else the literal text.
                Title = DataManager.Options.PageTitles != null && DataManager.Options.PageTitles.Keys.Contains("Task Sheet") ? DataManager.Options.PageTitles["Task Sheet"] : "Task Sheet";
            }

            BackgroundColor = DataManager.Options.PageBackground;

            NavigationPage.SetHasBackButton(this, DataManager.Options.ShowNavbarButtons);
            NavigationPage.SetHasNavigationBar(this, DataManager.Options.ShowNavBarMenu);

            Grid g_Body = new Grid { RowSpacing = 0 };
            g_Body.RowDefinitions.Add(new RowDefinition { Height = new GridLength(1, GridUnitType.Star) });
            // The bottom row is a fixed 60 units high for the add button.
            g_Body.RowDefinitions.Add(new RowDefinition { Height = new GridLength(60, GridUnitType.Absolute) });

            lv_Tasks = new ListView { HasUnevenRows = true, SeparatorVisibility = SeparatorVisibility.None, BackgroundColor = DataManager.Options.PageBackground };
            // Each row's cell is created from ListViewTaskSheetViewCell.
            lv_Tasks.ItemTemplate = new DataTemplate(typeof(ListViewTaskSheetViewCell));
            lv_Tasks.ItemTapped += Lv_Tasks_ItemTapped;
            g_Body.Children.Add(lv_Tasks, 0, 0);

            lbl_NoTasks = new Label { Text = "There is nothing here yet.", IsVisible = false, FontSize = 16, TextColor = DataManager.Options.DarkText, HorizontalOptions = LayoutOptions.Center, VerticalOptions = LayoutOptions.Center };
            g_Body.Children.Add(lbl_NoTasks, 0, 0);

            ai_Loading = new ActivityIndicator { IsVisible = true, IsRunning = true, WidthRequest = 30, HeightRequest = 30, HorizontalOptions = LayoutOptions.Center, VerticalOptions = LayoutOptions.Center };
            // The spinner starts visible and running, so it shows until the first load completes.
            g_Body.Children.Add(ai_Loading, 0, 0);

            BackgroundButton btn_Add = new BackgroundButton
            {
                Text = TaskSheetData.BottomButtonText,
                ImageSource = TaskSheetData.BottomButtonImage,
                Margin = 5,
                FontFamily = DataManager.Options.TextFamily,
                FontSize = DataManager.Options.LargeTextSize,
                FontAttributes = FontAttributes.Bold,
                BackgroundColor = DataManager.Options.MainButtonBackground,
                TextColor = DataManager.Options.MainButtonText,
                CornerRadius = DataManager.Options.MainButtonBorders
            };
            // EditItems(null) fills the fields with empty text, zero points and default dates;
            // unlike editing, no TaskEditData is passed.
            btn_Add.Clicked += (sender, e) => Navigation.PushAsync(new TaskSheetEditPage(this, EditItems(null), DataManager));
            g_Body.Children.Add(btn_Add, 0, 1);

            Content = g_Body;
        }
        #endregion

        #region Loading
        /// <summary>
        /// Loads the company's tasks and shows the rows of this level.
        /// </summary>
        public void GetData()
        {
            // Shown again here because SetCompleted reloads pages that have already finished
            // loading once.
            ai_Loading.IsVisible = true;
            ai_Loading.IsRunning = true;

            // Only the company's MultiId is sent, so all tasks come back and the level is chosen
            // locally; GetDataCompleted runs when the call returns.
            DataManager.DataAccess.CallProcedure(DataManager.SessionId, "Get_Generic_Task", new List<Param>
            {
                new Param("MultiId", DataManager.MultiUser.MultiId)
            }, GetDataCompleted);
        }

        private void GetDataCompleted(IAsyncResult result)
        {
            try
            {
                // The list is read in the callback, before the UI work is sent to the main thread.
                l_AllTasks = DataManager.DataAccess.GetList<TaskSheetTask>(result);

                Device.BeginInvokeOnMainThread(() =>
                {
                    // Reset so every rebuild starts its rows on Background1.
                    c_AlternatingRowColour = DataManager.Options.AlternatingRowBackground2;
                    // At the top level there is no task, so Children(null) picks the tasks whose
                    // Parent_Id is null.
                    int? i_ParentId = TaskSheetData.Task?.Id;
                    // The rows are stored on TaskSheetData as well as shown, replacing any rows
                    // from an earlier load.
                    TaskSheetData.Items = Children(i_ParentId).Select(CreateItem).ToList();

                    lv_Tasks.ItemsSource = TaskSheetData.Items;
                    lbl_NoTasks.IsVisible = TaskSheetData.Items.Count == 0;
                    ai_Loading.IsVisible = false;
                    ai_Loading.IsRunning = false;
                });
            }
            catch (Exception ex)
            {
                // Failures in reading the result are passed to the shared fault handler.
                DataManager.GenericFaultHandling(ex);
            }
        }

        private List<TaskSheetTask> Children(int? i_ParentId)
        {
            // Rows sort by start date, with Id breaking ties so the order is stable across loads.
            return l_AllTasks.Where(w => w.Parent_Id == i_ParentId).OrderBy(o => o.Start_Date).ThenBy(t => t.Id).ToList();
        }

        /// <summary>
        /// The tasks a task's points come from: itself when it has nothing under it, otherwise the
        /// tasks at the bottom of its branch.
        /// </summary>
        private List<TaskSheetTask> Leaves(TaskSheetTask t_Task)
        {
            // Recurses down the branch, relying on Parent_Id links forming a tree.
            List<TaskSheetTask> l_Children = Children(t_Task.Id);
            // For a category holding task T1 with no children and task T2 with sub-tasks S1 and
            // S2, the result is T1, S1, S2.
            return l_Children.Count == 0 ? new List<TaskSheetTask> { t_Task } : l_Children.SelectMany(Leaves).ToList();
        }

        /// <summary>
        /// A row: its points are those of the tasks at the bottom of its branch, and its bar splits
        /// the entries directly under it into complete, part complete and not started.
        /// </summary>
        private TaskSheetListViewItem CreateItem(TaskSheetTask t_Task)
        {
            // Points come from the bottom of the branch, while the bar below uses one status per
            // direct child.
            List<TaskSheetTask> l_Leaves = Leaves(t_Task);
            List<TaskSheetTask> l_Children = Children(t_Task.Id);
            // A task with children gets one status per child, each worked out from that child's
            // own leaves; a childless task gets one status, its own, so the list is never empty
            // and the divisions below never divide by zero.
            List<string> l_Statuses = (l_Children.Count == 0 ? new List<TaskSheetTask> { t_Task } : l_Children).Select(s => Status(Leaves(s))).ToList();

            TaskSheetListViewItem tsi_Item = new TaskSheetListViewItem
            {
                TaskData = t_Task,
                RowTopText = t_Task.Title,
                RowBottomText = t_Task.Description,
                TextColour = DataManager.Options.DarkText,
                BackgroundColour = AlternatingRowColour,
                DividerColour = DataManager.Options.LightGrey,
                Status = Status(l_Leaves),
                MaxPoints = l_Leaves.Sum(s => s.Points ?? 0),
                CurrentPoints = l_Leaves.Where(w => w.Completed == true).Sum(s => s.Points ?? 0),
                CompletePercentage = (double)l_Statuses.Count(c => c == "Complete") / l_Statuses.Count,
                InProgressPercentage = (double)l_Statuses.Count(c => c == "Part Complete") / l_Statuses.Count,
                NotStartedPercentage = (double)l_Statuses.Count(c => c == null) / l_Statuses.Count
            };
            // Every row is drawn in Default mode.
            tsi_Item.Mode = DrawMode.Default;

            return tsi_Item;
        }

        /// <summary>
        /// "Complete" when every task is complete, "Part Complete" when some are, else null.
        /// </summary>
        private static string Status(List<TaskSheetTask> l_Tasks)
        {
            int i_Complete = l_Tasks.Count(c => c.Completed == true);
            // With 3 tasks: 3 complete gives "Complete", 1 or 2 gives "Part Complete", 0 gives
            // null. Completed counts only when it is true, so null reads as not complete.
            return i_Complete == l_Tasks.Count ? "Complete" : i_Complete > 0 ? "Part Complete" : null;
        }
        #endregion

        #region Navigation
        private async void Lv_Tasks_ItemTapped(object sender, ItemTappedEventArgs e)
        {
            ((ListView)sender).SelectedItem = null;
            // Clears the selection first so the tapped row does not stay highlighted.
            TaskSheetListViewItem tsi_Item = (TaskSheetListViewItem)e.Item;

            // Categories and tasks open the level below; every other level falls through to the
            // action sheet.
            if (TaskSheetData.Level == TaskLevel.Category || TaskSheetData.Level == TaskLevel.Task)
            {
                // A category opens its tasks with "Add Task"; a task opens its sub-tasks with "Add
                // Sub-task". No bottom button image is set for these levels.
                bool b_Tasks = TaskSheetData.Level == TaskLevel.Category;
                TaskSheet ts_Next = new TaskSheet(DataManager, new TaskSheetData
                {
                    Level = b_Tasks ? TaskLevel.Task : TaskLevel.SubTask,
                    BottomButtonText = b_Tasks ? "Add Task" : "Add Sub-task",
                    Task = tsi_Item.TaskData,
                    ParentData = tsi_Item
                });
                // The load starts before the push, and the new page shows its spinner until the
                // callback fills it.
                ts_Next.GetData();
                await Navigation.PushAsync(ts_Next);
                return;
            }

            TaskSheetTask t_Task = tsi_Item.TaskData;
            // The label shows the opposite of the current state and is compared with the chosen
            // action below.
            string s_Complete = t_Task.Completed == true ? "Mark Not Complete" : "Mark Complete";
            // Choosing Cancel or dismissing the sheet matches neither branch, so nothing happens.
            string s_Action = await DisplayActionSheet(t_Task.Title.ConvertUnicode(), "Cancel", null, "Edit", s_Complete);

            if (s_Action == "Edit")
            {
                // The edit page receives the task's Id, parent and completion and verification
                // fields alongside the editable fields.
                await Navigation.PushAsync(new TaskSheetEditPage(this, EditItems(t_Task), DataManager, new TaskEditData
                {
                    Id = t_Task.Id,
                    ParentId = t_Task.Parent_Id,
                    Completed = t_Task.Completed,
                    Completed_Date = t_Task.Completed_Date,
                    Verify_Id = t_Task.Verify_Id,
                    Verify_Date = t_Task.Verify_Date
                }));
            }
            else if (s_Action == s_Complete)
            {
                // Completion flips; a task whose Completed is null becomes complete.
                SetCompleted(t_Task, t_Task.Completed != true);
            }
        }

        /// <summary>
        /// The fields TaskSheetEditPage reads, filled from the task when one is edited. Categories
        /// have no dates.
        /// </summary>
        private List<TaskSheetEditDataItem> EditItems(TaskSheetTask t_Task)
        {
            // The first field is titled "Category Title" at every level. A new entry starts with
            // empty text and 0 points.
            List<TaskSheetEditDataItem> l_Items = new List<TaskSheetEditDataItem>
            {
                EditItem("Category Title", TaskSheetEditDataItem.ControlType.Text, t_Task?.Title ?? ""),
                EditItem("Description", TaskSheetEditDataItem.ControlType.Text, t_Task?.Description ?? ""),
                EditItem("Points", TaskSheetEditDataItem.ControlType.Number, t_Task?.Points ?? 0)
            };

            // Date fields appear below the category level; a new entry defaults to today and one
            // week from today.
            if (TaskSheetData.Level != TaskLevel.Category)
            {
                l_Items.Add(EditItem("Start date", TaskSheetEditDataItem.ControlType.Date, t_Task?.Start_Date ?? DateTime.Today));
                l_Items.Add(EditItem("End date", TaskSheetEditDataItem.ControlType.Date, t_Task?.End_Date ?? DateTime.Today.AddDays(7)));
            }

            return l_Items;
        }

        private TaskSheetEditDataItem EditItem(string s_Title, TaskSheetEditDataItem.ControlType ct_Type, object o_Value)
        {
            return new TaskSheetEditDataItem
            {
                Title = s_Title,
                Type = ct_Type,
                ControlData = o_Value,
                TitleTextColor = DataManager.Options.DarkText,
                TypeControlTextColor = DataManager.Options.InputTextColor,
                TypeControlBackgroundColor = DataManager.Options.InputBackgroundColor
            };
        }

        /// <summary>
        /// Saves the sub-task as complete (now) or not complete, then reloads every task sheet
        /// level on the navigation stack.
        /// </summary>
        private void SetCompleted(TaskSheetTask t_Task, bool b_Completed)
        {
            // The task is sent back to Create_Generic_Task with its Id, repeating its stored
            // values and changing only Completed and Completed_Date; Amend_Id records the current
            // user.
            DataManager.DataAccess.CallProcedure(DataManager.SessionId, "Create_Generic_Task", new List<Param>
            {
                new Param("MultiId", DataManager.MultiUser.MultiId),
                new Param("Parent_Id", t_Task.Parent_Id),
                new Param("Title", t_Task.Title),
                new Param("Description", t_Task.Description),
                new Param("Start_Date", "datetime", t_Task.Start_Date),
                new Param("End_Date", "datetime", t_Task.End_Date),
                new Param("Points", t_Task.Points),
                new Param("Completed", b_Completed),
                new Param("Completed_Date", "datetime", b_Completed ? (DateTime?)DateTime.Now : null),
                new Param("Verify_Id", t_Task.Verify_Id),
                new Param("Verify_Date", "datetime", t_Task.Verify_Date),
                new Param("Amend_Id", DataManager.MultiUser.MultiUserId),
                new Param("Id", t_Task.Id)
            }, (result) =>
            {
                try
                {
                    // The returned object is read but not used.
                    DataManager.DataAccess.GetObject<CreateTaskSheetTaskReturn>(result);

                    Device.BeginInvokeOnMainThread(() =>
                    {
                        // Every TaskSheet on the stack reloads, so parent levels recompute their
                        // points and bars from the changed leaf; each GetData starts its own call.
                        foreach (Page p_Page in Navigation.NavigationStack)
                        {
                            (p_Page as TaskSheet)?.GetData();
                        }
                    });
                }
                catch (Exception ex)
                {
                    DataManager.GenericFaultHandling(ex);
                }
            });
        }
        #endregion
    }
}
