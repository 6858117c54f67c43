/*
 * Builds a page for creating or editing a generic task: a grid with an edit list view on top and
 * one button underneath. Clicking the button reads the title, description, points and optional
 * start and end dates from the list view by field name and checks them. It then calls the
 * "Create_Generic_Task" procedure with those values plus the status fields from taskEditData. Its
 * callback either leaves the page on the main thread or shows the error and re-enables the button.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Bravatec.Xamarin.Forms;
using Bravatec.Xamarin.Forms.Menu;
using Xamarin.Forms;

namespace Bravatec.Xamarin.Shell {
    public class TaskSheetEditPage : MenuContainerPage {
        public TaskSheet TaskSheet;

        public List<TaskSheetEditDataItem> TaskSheetEditData;

        /// <summary>
        /// Two data managers are in play: the DataManager argument supplies the navigation-bar
        /// options and DataAccess, while colours, session id and user ids come from
        /// taskSheet.DataManager.
        /// </summary>
        public TaskSheetEditPage(TaskSheet taskSheet, List<TaskSheetEditDataItem> taskSheetEditData, DataManager DataManager, TaskEditData taskEditData = null) : base(false)
        {
            TaskSheet = taskSheet;

            TaskSheetEditData = taskSheetEditData;

            Grid grid;
            {
                // With no taskEditData, a record with every field null is used. Its null Id keeps
                // the button labelled "Create", and the parent id is then taken from the sheet's
                // own task.
                taskEditData = (taskEditData == null) ? (new TaskEditData {
                    Id = null,
                    Verify_Id = null,
                    Verify_Date = null,
                    Completed = null,
                    Completed_Date = null
                }) : taskEditData;

                // The first row takes all height the fixed 50-unit second row leaves, so the list
                // view fills the page above the button.
                grid = new Grid {
                    Padding = new Thickness(0, 5, 0, 0),
                    RowDefinitions = {
                        new RowDefinition {Height = new GridLength(1, GridUnitType.Star)},
                        new RowDefinition {Height = new GridLength(50, GridUnitType.Absolute)}
                    },
                    ColumnDefinitions = {
                        new ColumnDefinition {Width = new GridLength(1, GridUnitType.Star)}
                    },
                    BackgroundColor = taskSheet.DataManager.Options.PageBackground
                };

                NavigationPage.SetHasBackButton(this, DataManager.Options.ShowNavbarButtons);
                NavigationPage.SetHasNavigationBar(this, DataManager.Options.ShowNavBarMenu);

                var editView = new TaskSheetEditListView(taskSheetEditData);
                grid.Children.Add(editView, 0, 0);

                var saveCreateButton = new Button {
                    Text = "Create",
                    TextColor = taskSheet.DataManager.Options.ButtonText,
                    BackgroundColor = taskSheet.DataManager.Options.ButtonBackground,
                    BorderRadius = 0,
                    Margin = new Thickness(5,5)
                };

                // Each exit path below re-enables the button, except a successful save, which
                // leaves the page instead.
                saveCreateButton.Clicked += async (sender, e) => {
                    var multiCategoryName = (string)editView.GetDataFromViewByName("Category Title");
                    // A blank title is rejected before the button is disabled, so this return
                    // needs no re-enable.
                    if (string.IsNullOrWhiteSpace(multiCategoryName))
                    {
                        await DisplayAlert("Notice", "You must specify a title!", "Close");
                        return;
                    }
                    // The button stays disabled while the procedure call is pending, so a second
                    // click cannot send a duplicate create.
                    saveCreateButton.IsEnabled = false;
                    var multiCategoryDesc = (string) editView.GetDataFromViewByName("Description");
                    int points;
                    // Points fall back to 0 when the field value is not a string or does not parse
                    // as an int. For example, "abc" gives 0 here, but the long.Parse check below
                    // then throws and shows the parsing error.
                    if (!(editView.GetDataFromViewByName("Points") is string && int.TryParse(editView.GetDataFromViewByName("Points").ToString(), out points)))
                    {
                        points = 0;
                    }
                    try
                    {
                        // This catches numbers too large for an int that are still valid longs.
                        // For example, "3000000000" fails int.TryParse, leaving points at 0, but
                        // parses as a long above int.MaxValue and is reported. A null field or a
                        // value beyond long range throws and lands in the catch.
                        if (long.Parse(editView.GetDataFromViewByName("Points").ToString()) > int.MaxValue)
                        {
                            await DisplayAlert("Error", "Points cannot be assigned over "+int.MaxValue+"!", "Close");
                            saveCreateButton.IsEnabled = true;
                            return;
                        }
                    }
                    catch
                    {
                        await DisplayAlert("Error", "Error parsing points, please check the entry field!", "Close");
                        saveCreateButton.IsEnabled = true;
                        return;
                    }

                    // The sheet's task id becomes the parent only when the sheet has a task and
                    // the record is new (null Id). Otherwise parentId is null, and the call falls
                    // back to taskEditData.ParentId.
                    var parentId = TaskSheet.TaskSheetData.Task != null ? taskEditData.Id == null ? TaskSheet.TaskSheetData.Task.Id : null : null;

                    // Dates are read and checked only when both views exist. If either is absent,
                    // both dates stay null and are sent as null.
                    var dateView = editView.GetViewByName("Start date");
                    var locationView = editView.GetViewByName("End date");
                    DateTime? multiStartDate = null;
                    DateTime? multiEndDate = null;
                    if (dateView != null && locationView != null)
                    {
                        multiStartDate = (DateTime?) dateView.ReturnData;
                        multiEndDate = (DateTime?) locationView.ReturnData;

                        if (multiStartDate == null || multiEndDate == null)
                        {
                            await DisplayAlert("Error", "Please select a start and end date!", "Close");
                            saveCreateButton.IsEnabled = true;
                            return;
                        }

                        // An end equal to the start is rejected too, because the tick comparison
                        // uses <=.
                        if (multiEndDate.Value.Ticks <= multiStartDate.Value.Ticks)
                        {
                            await DisplayAlert("Error", "You cannot add a task that ends before or on the start date!", "Close");
                            saveCreateButton.IsEnabled = true;
                            return;
                        }
                    }

                    // Create task
                    DataManager.DataAccess.CallProcedure(
                        TaskSheet.DataManager.SessionId,
                        "Create_Generic_Task", 
                        new List<Param> {
                            new Param("MultiId", TaskSheet.DataManager.MultiUser.MultiId),
                            new Param("Parent_Id", parentId ?? taskEditData.ParentId),
                            new Param("Title", multiCategoryName),
                            new Param("Description", multiCategoryDesc),
                            new Param("Start_Date", "datetime", multiStartDate),
                            new Param("End_Date", "datetime", multiEndDate),
                            new Param("Points", points),
                            new Param("Completed", taskEditData.Completed),
                            new Param("Completed_Date", "datetime", taskEditData.Completed_Date),
                            new Param("Verify_Id", taskEditData.Verify_Id),
                            new Param("Verify_Date", "datetime", taskEditData.Verify_Date),
                            new Param("Amend_Id", TaskSheet.DataManager.MultiUser.MultiUserId),
                            new Param("Id", taskEditData.Id)  // NULL = CREATE task only, NOT NULL = Edit task
                        },
                        (result) => {
                            // The result is run through GetObject and then discarded. Any
                            // exception it throws sends control to the catch, which reports the
                            // save as failed.
                            try
                            {
                                DataManager.DataAccess.GetObject<CreateTaskSheetTaskReturn>(result);
                                // On Windows the whole navigation stack is replaced by a new
                                // NavigationPage rooted at the menu instance, rather than popped.
                                if (Device.OS == TargetPlatform.Windows)
                                {
                                    Device.BeginInvokeOnMainThread(async () => {
                                        await DisplayAlert("Notice", "Task has been " + (saveCreateButton.Text == "Edit" ? "edited" : "created") + " successfully!\nPlease click 'Close' to be returned to the main menu.", "Close");
                                        Application.Current.MainPage = new NavigationPage(Forms.Menu.Menu.Instance);
                                    });
                                }
                                else
                                {
                                    Device.BeginInvokeOnMainThread(async () => {
                                        foreach (var item in Navigation.NavigationStack)
                                        {
                                            // GetData is called on every TaskSheet page still in
                                            // the navigation stack before this page is left.
                                            if (item is TaskSheet) ((TaskSheet) item).GetData();
                                        }

                                        // The button label serves as the create/edit flag. It was
                                        // set to "Edit" after this handler was attached, which
                                        // still works because Text is read only when the callback
                                        // runs.
                                        if (saveCreateButton.Text == "Edit")
                                        {
                                            await DisplayAlert("Notice", "Task has been edited successfully. Please click 'Close' to be returned to the main menu.", "Close");

                                            // An edit returns to the root page, while a create
                                            // (below) pops only this page, back to the screen that
                                            // opened it.
                                            await Navigation.PopToRootAsync();
                                        }
                                        else
                                        {
                                            await DisplayAlert("Notice", "Task created successfully, please click 'Continue' to be returned to the the previous screen.", "Continue");

                                            await Navigation.PopAsync();
                                        }
                                    });
                                }
                            }
                            catch (Exception ex)
                            {
                                Device.BeginInvokeOnMainThread(async () => {
                                    // The full exception text, including its stack trace, is
                                    // appended to the message shown to the user.
                                    await DisplayAlert("Error", "There was an error while creating/saving. Please try again later.\n\nDetailed error report:" + ex, "Close");
                                    saveCreateButton.IsEnabled = true;
                                });
                            }
                        }
                    );
                };

                // The label is chosen from the same Id that the procedure call sends, so the
                // button text and the save mode stay in step.
                if (taskEditData.Id != null)
                {
                    saveCreateButton.Text = "Edit";
                }

                grid.Children.Add(saveCreateButton, 0, 1);
            }

            // Content is assigned only after the grid and both of its children are complete.
            Content = grid;
        }
    }
}
