/*
 * Builds a scrolling form page for adding or editing one training record: description, start and
 * end dates, outcome, supplier, department, location, comments and a save button, all stacked
 * vertically. The constructor creates every control and keeps the input controls in fields. When
 * it is given a positive record id, it then asks the data access layer to run the
 * "GetTrainingRecord" procedure asynchronously, with GetTrainingRecordCompleted as the callback.
 * That callback takes the first returned record and copies its values into the stored controls on
 * the main thread. The load request is made only after every control exists, so the callback never
 * writes into a null field.
 */
using Bravatec.Xamarin.Forms;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using Xamarin.Forms;
using Bravatec.Xamarin.Forms.Menu;

namespace Bravatec.Xamarin.Shell
{
    /// <summary>
    /// Page whose appearance comes from the shared DataManager options and whose edit mode is
    /// chosen by the record id passed to the constructor.
    /// </summary>
    public class TrainingRecordAddEdit : MenuContainerPage
    {        
        /// <summary>
        /// Shared manager that supplies colours, navigation options, the session id, data access
        /// and fault handling. It is assigned before anything else in the constructor because every
        /// later step reads from it.
        /// </summary>
        private DataManager DataManager;

        /// <summary>
        /// The input controls are fields rather than locals so that GetTrainingRecordCompleted can
        /// fill them after the asynchronous load. Each stays null until the constructor builds it.
        /// </summary>
        Entry e_Description = null;        
        Entry e_Outcome = null;
        Entry e_Supplier = null;
        Entry e_Department = null;
        Entry e_Location = null;
        DatePicker dp_StartDate = null;
        DatePicker dp_EndDate = null;
        Editor e_Comments = null;
        Button btn_Save = null;

        /// <summary>
        /// TrainingRecordId defaults to 0, which means add mode: the title reads "Add Training
        /// Record" and nothing is loaded. Any positive id switches the page to edit mode and
        /// triggers a fetch of that record.
        /// </summary>
        public TrainingRecordAddEdit(DataManager dataManager, int MultiUserId, string Name, string Position, int TrainingRecordId = 0)
            : base(false)
        {
            #region " Standard Settings "
            DataManager = dataManager;
            BackgroundColor = DataManager.Options.PageBackground;
            Padding = 0;
            // For example, an id of 7 gives "Edit Training Record", while 0 or a negative id gives
            // "Add Training Record".
            Title = (TrainingRecordId > 0 ? "Edit" : "Add") + " Training Record";

            // When the navigation bar menu option is on, the bar is shown but its back button is
            // hidden. When the option is off, the whole bar is hidden.
            if (DataManager.Options.ShowNavBarMenu == true) { NavigationPage.SetHasBackButton(this, false); }
            NavigationPage.SetHasNavigationBar(this, DataManager.Options.ShowNavBarMenu);
            #endregion
            #region " Declare Page "

            // -------------- STACK (VERTICAL) ---------------- //
            StackLayout stack_main = new StackLayout() { BackgroundColor = DataManager.Options.PageBackground, Padding = new Thickness(15), Orientation = StackOrientation.Vertical, Spacing = 5 };

            // USER NAME
            if (!string.IsNullOrWhiteSpace(Name))
            {
                // The name header is added only when Name has visible characters.
                stack_main.Children.Add(new Label() { Text = Name, FontSize = 16, TextColor = DataManager.Options.DarkText, HorizontalOptions = LayoutOptions.Center, LineBreakMode = LineBreakMode.TailTruncation, FontAttributes = FontAttributes.None });
            }

            // POSITION
            if (!string.IsNullOrWhiteSpace(Position))
            {
                // Whether this label is added depends on the Position argument, but whether it is
                // visible depends on DataManager.MultiUser.Position. It therefore shows only when
                // both are non-blank.
                stack_main.Children.Add(new Label() { Text = Position, IsVisible = !string.IsNullOrWhiteSpace(DataManager.MultiUser.Position), FontSize = 14, TextColor = DataManager.Options.DarkText, HorizontalOptions = LayoutOptions.Center, LineBreakMode = LineBreakMode.TailTruncation, FontAttributes = FontAttributes.Bold });
            }

            // Two 5-unit transparent spacers around a 1-unit dark grey line separate the header
            // from the form fields.
            stack_main.Children.Add(new BoxView() { HeightRequest = 5, BackgroundColor = DataManager.Options.Transparent });
            stack_main.Children.Add(new BoxView() { HeightRequest = 1, BackgroundColor = DataManager.Options.DarkGrey });
            stack_main.Children.Add(new BoxView() { HeightRequest = 5, BackgroundColor = DataManager.Options.Transparent });

            // Label built from spans so the leading asterisk can be larger (20) and the example
            // hint smaller (10) than the field name (13). Only description, start date, end date
            // and outcome carry the asterisk.
            stack_main.Children.Add(new Label() { TextColor = DataManager.Options.DarkText, FormattedText = new FormattedString() { Spans =
            {
                new Span { Text = "*", FontSize = 20 },
                new Span { Text = "Description ", FontSize = 13 },
                new Span { Text = "(e.g. 'NCPLH')", FontSize = 10 },
                new Span { Text = ": ", FontSize = 13 }
            }
            } });

            // Text entries use the SearchBar option colour as their background so they stand out
            // from the page background.
            e_Description = new Entry() { BackgroundColor = DataManager.Options.SearchBar, TextColor = DataManager.Options.DarkText, Placeholder = "Description", Keyboard = Keyboard.Default };
            stack_main.Children.Add(e_Description);

            stack_main.Children.Add(new BoxView() { HeightRequest = 5, BackgroundColor = DataManager.Options.Transparent });

            stack_main.Children.Add(new Label() { TextColor = DataManager.Options.DarkText, FormattedText = new FormattedString() { Spans =
            {
                new Span { Text = "*", FontSize = 20 },
                new Span { Text = "Start Date:", FontSize = 13 }
            }
            } });
            // Day/month/year picker that starts on today's date and cannot be set later than
            // today. The extended picker can be stored in a DatePicker field because it derives
            // from DatePicker.
            dp_StartDate = new Bravatec.Xamarin.Forms.DatePickerExtended() { Format = "dd/MM/yyyy", Date = DateTime.Now.Date, MaximumDate = DateTime.Now.Date };
            stack_main.Children.Add(dp_StartDate);

            stack_main.Children.Add(new BoxView() { HeightRequest = 5, BackgroundColor = DataManager.Options.Transparent });

            stack_main.Children.Add(new Label() { TextColor = DataManager.Options.DarkText, FormattedText = new FormattedString() { Spans =
            {
                new Span { Text = "*", FontSize = 20 },
                new Span { Text = "End Date:", FontSize = 13 }
            }
            } });
            // End date picker with the same format, starting value and today limit as the start
            // date picker.
            dp_EndDate = new Bravatec.Xamarin.Forms.DatePickerExtended() { Format = "dd/MM/yyyy", Date = DateTime.Now.Date, MaximumDate = DateTime.Now.Date };
            stack_main.Children.Add(dp_EndDate);

            stack_main.Children.Add(new BoxView() { HeightRequest = 5, BackgroundColor = DataManager.Options.Transparent });

            stack_main.Children.Add(new Label() { TextColor = DataManager.Options.DarkText, FormattedText = new FormattedString() { Spans =
            {
                new Span { Text = "*", FontSize = 20 },
                new Span { Text = "Outcome ", FontSize = 13 },
                new Span { Text = "(e.g. 'Pass')", FontSize = 10 },
                new Span { Text = ": ", FontSize = 13 }
            }
            } });

            // Outcome entry, styled the same way as the description entry.
            e_Outcome = new Entry() { BackgroundColor = DataManager.Options.SearchBar, TextColor = DataManager.Options.DarkText, Placeholder = "Outcome", Keyboard = Keyboard.Default };
            stack_main.Children.Add(e_Outcome);

            stack_main.Children.Add(new BoxView() { HeightRequest = 5, BackgroundColor = DataManager.Options.Transparent });

            stack_main.Children.Add(new Label() { TextColor = DataManager.Options.DarkText, FormattedText = new FormattedString() { Spans =
            {
                new Span { Text = "Supplier ", FontSize = 13 },
                new Span { Text = "(e.g. 'BRAVATEC Training')", FontSize = 10 },
                new Span { Text = ": ", FontSize = 13 }
            }
            } });

            // Supplier, department and location entries below follow the same pattern but have no
            // asterisk on their labels.
            e_Supplier = new Entry() { BackgroundColor = DataManager.Options.SearchBar, TextColor = DataManager.Options.DarkText, Placeholder = "Supplier", Keyboard = Keyboard.Default };
            stack_main.Children.Add(e_Supplier);

            stack_main.Children.Add(new BoxView() { HeightRequest = 5, BackgroundColor = DataManager.Options.Transparent });

            stack_main.Children.Add(new Label() { TextColor = DataManager.Options.DarkText, FormattedText = new FormattedString() { Spans =
            {
                new Span { Text = "Department ", FontSize = 13 },
                new Span { Text = "(e.g. 'Accounts')", FontSize = 10 },
                new Span { Text = ": ", FontSize = 13 }
            }
            } });

            e_Department = new Entry() { BackgroundColor = DataManager.Options.SearchBar, TextColor = DataManager.Options.DarkText, Placeholder = "Department", Keyboard = Keyboard.Default };
            stack_main.Children.Add(e_Department);

            stack_main.Children.Add(new BoxView() { HeightRequest = 5, BackgroundColor = DataManager.Options.Transparent });

            stack_main.Children.Add(new Label() { TextColor = DataManager.Options.DarkText, FormattedText = new FormattedString() { Spans =
            {
                new Span { Text = "Location ", FontSize = 13 },
                new Span { Text = "(e.g. 'Liverpool')", FontSize = 10 },
                new Span { Text = ": ", FontSize = 13 }
            }
            } });

            e_Location = new Entry() { BackgroundColor = DataManager.Options.SearchBar, TextColor = DataManager.Options.DarkText, Placeholder = "Location", Keyboard = Keyboard.Default };
            stack_main.Children.Add(e_Location);

            stack_main.Children.Add(new BoxView() { HeightRequest = 5, BackgroundColor = DataManager.Options.Transparent });

            stack_main.Children.Add(new Label() { TextColor = DataManager.Options.DarkText, Text = "Comments:", FontSize = 13 });
            // Multi-line comments box with a fixed height of 70, a plain keyboard and its own
            // background option colour.
            e_Comments = new Editor() { HeightRequest = 70, Keyboard = Keyboard.Plain };
            e_Comments.BackgroundColor = DataManager.Options.iOSEditorBackground;
            stack_main.Children.Add(e_Comments);

            stack_main.Children.Add(new BoxView() { HeightRequest = 5, BackgroundColor = DataManager.Options.Transparent });

            // Bold save button with square corners (BorderRadius 0), coloured from the button
            // options.
            btn_Save = new Button()
            {
                Text = "Save",
                BackgroundColor = DataManager.Options.ButtonBackground,
                TextColor = DataManager.Options.ButtonText,
                FontSize = 20,
                FontAttributes = FontAttributes.Bold,
                BorderRadius = 0
            };
            stack_main.Children.Add(btn_Save);

            // ----- WRAP ROOT LAYOUT -----
            ScrollView sv_ScrollView = new ScrollView() { Content = stack_main, Padding = 0 };

            // ----- SET PAGE CONTENT -----
            Content = sv_ScrollView;

            #endregion

            // -- Load Appropriate Data -- //
            if (TrainingRecordId > 0)
            {
                // Asynchronous request: the constructor returns at once and the page first shows
                // empty fields. The callback fills them later. This request comes last, so every
                // control field is already assigned when the callback runs.
                DataManager.DataAccess.CallProcedure(DataManager.SessionId, "GetTrainingRecord",
                    new List<Param>() { new Param("TrainingRecordId", TrainingRecordId) },
                    GetTrainingRecordCompleted);
            }
        }

        /// <summary>
        /// Callback for the load. It deserialises the result into a list of TrainingRecord and uses
        /// element 0. An empty list throws here, so the catch below handles it and the fields keep
        /// their defaults.
        /// </summary>
        private void GetTrainingRecordCompleted(IAsyncResult result)
        {
            try
            {
                // Get serialised class from asynch result and use cast to get your typed result.
                Bravatec.Xamarin.Forms.TrainingRecord tr = DataManager.DataAccess.GetList<Bravatec.Xamarin.Forms.TrainingRecord>(result, true, null)[0];

                // The control updates are posted to the main thread because the callback may
                // arrive on another thread, and UI controls must be changed on the main thread.
                Device.BeginInvokeOnMainThread(() =>
                {
                    e_Description.Text = tr.Description;
                    dp_StartDate.Date = tr.StartDate;
                    dp_EndDate.Date = tr.EndDate;
                    e_Outcome.Text = tr.Outcome;
                    e_Supplier.Text = tr.Supplier;
                    e_Department.Text = tr.Department;
                    e_Location.Text = tr.Location;
                    // Comments are copied last, completing the mapping of each record property
                    // onto the control built for it in the constructor.
                    e_Comments.Text = tr.Comments;
                });
            }
            catch (Exception ex)
            {
                // Covers only failures in reading the result. The posted UI update runs later,
                // outside this try block.
                DataManager.GenericFaultHandling(ex);
            }
        }
    }
}
// ----- END OF FILE -----
