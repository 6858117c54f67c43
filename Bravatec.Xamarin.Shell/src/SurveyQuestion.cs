/*
 * Builds one page of a survey and moves the survey on to its next question. The constructor reads
 * the question's type id and its parameter string, builds the controls for every answer type, and
 * places the one for this type into the answer row of a page grid. The answer controls call
 * AllowSubmit, which turns the right-hand button into an enabled "Submit". That button, or Save
 * and Quit, runs Btn_Submit_Clicked: it reads the answer, appends dependent questions, chooses the
 * next question by skip rule or display order, pushes the next page and stores the answer through
 * SubmitAnswer. The parent SurveyInfo holds the state that all pages share (question number,
 * question lists, answer list), and the server lookups return through callbacks that a timer polls
 * for.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Xamarin.Forms;
using Bravatec.Xamarin.Forms;
using Bravatec.Xamarin.Forms.Menu;

namespace Bravatec.Xamarin.Shell
{
	public class SurveyQuestion : MenuContainerPage
    {
        #region Private Variables
        /// <summary>
        /// Shared application services used throughout: Options supplies every colour, font and
        /// size; DataAccess, SessionId and MultiUser drive the server calls and the user id sent
        /// with answers.
        /// </summary>
        private DataManager DataManager;

        /// <summary>
        /// Survey state shared by all question pages; this page reads and changes its
        /// i_questionnumber, l_AnswerableQuestions, l_SurveySectionsToDraw and l_SurveyAnswers, so
        /// navigation between pages depends on these staying in step.
        /// </summary>
        SurveyInfo ss_parent;
		/// <summary>
		/// The question on this page. For type 19 the constructor replaces it with a copy holding
		/// the resolved type id, so every later read of sq sees that resolved type.
		/// </summary>
		SurveyQuestionList sq;
        /// <summary>
        /// The two buttons for type 5; Answer1 sets b_TrueYes to true and Answer2 sets it to false,
        /// and the submitted text is derived from that flag.
        /// </summary>
        Button btn_Answer1;
        Button btn_Answer2;
        /// <summary>
        /// The five rating buttons all share Rating_Clicked, which highlights only the tapped one.
        /// </summary>
        Button btn_Rating1;
        Button btn_Rating2;
        Button btn_Rating3;
        Button btn_Rating4;
        Button btn_Rating5;
        /// <summary>
        /// Free text editor, used for types 1 and 11 and for any type id not handled by its own
        /// case.
        /// </summary>
        Editor e_freetype;
        /// <summary>
        /// Numeric entry for type 6; its text is submitted as typed.
        /// </summary>
        Entry e_NumberFreeType;
        Surveys surveys;
        SurveyList sl_survey;
        /// <summary>
        /// Two-column bar whose column widths UpdateProgressBar sets as star proportions of done
        /// and outstanding questions.
        /// </summary>
        Grid progressGrid;
        /// <summary>
        /// Holds one Grid per choice for types 2, 3 and 12; ResetMCQ walks its children to clear
        /// the highlight.
        /// </summary>
        StackLayout sl_MCQ;
        Button btn_Next;
        Button btn_Back;
        /// <summary>
        /// Its Text doubles as page state: "Submit" once an answer has been given, "Next" while a
        /// non-mandatory question has no answer; Btn_Submit_Clicked and OnBackButtonPressed both
        /// branch on this text.
        /// </summary>
        Button btn_Submit;
        Button btn_SaveQuit;
        /// <summary>
        /// Kept as a field so Btn_Submit_Clicked can read the chosen date for type 7.
        /// </summary>
        DatePickerExtended dp_datePicker;
		/// <summary>
		/// Slider for types 8 and 9; its range comes from the first two parameter entries.
		/// </summary>
		Slider s_scale;
        /// <summary>
        /// Drop-down for type 4, filled by a timer once any pending lookup has finished.
        /// </summary>
        PickerExtended p_DropDown;

        /// <summary>
        /// True only for type 3, where a tap toggles a choice instead of replacing the single
        /// selection.
        /// </summary>
        bool b_MultiSelect;
        /// <summary>
        /// Slider value rounded to a whole number on every change; it is what types 8 and 9 submit.
        /// </summary>
        double d_SliderValue;
        /// <summary>
        /// Raw parameter string of the question, split into l_Answer by the constructor.
        /// </summary>
        String s_Answer;
        /// <summary>
        /// Slider bounds parsed from the parameters; for type 9 the minimum falls back to 0 when it
        /// is not below the maximum.
        /// </summary>
        int i_Slider_Min;
        int i_Slider_Max;
        /// <summary>
        /// Number of choices a type 3 question accepts: the number after "Max:" when given,
        /// otherwise the number of choices.
        /// </summary>
        int i_MCQ_NumberOfAnswersAllowed;
        /// <summary>
        /// Count of currently selected type 3 choices; it rises and falls together with
        /// l_MCQ_Answers.
        /// </summary>
        int i_MCQ_NumberOfAnswersSelected = 0;
        bool b_Answered;
        /// <summary>
        /// When true, Submit is enabled only when exactly i_MCQ_NumberOfAnswersAllowed choices are
        /// selected; when false, any selection of one or more is enough.
        /// </summary>
        bool b_NumberedSelection;
        /// <summary>
        /// Selected drop-down index, where -1 means nothing has been picked.
        /// </summary>
        int i_DropDownSelectedAnswer;
        /// <summary>
        /// Which of the two type 5 buttons is chosen; it starts false, so an untouched question
        /// reads as No or False.
        /// </summary>
        bool b_TrueYes = false;
        /// <summary>
        /// Text of the tapped choice label for types 2 and 12, so it holds the displayed part of a
        /// "~" entry rather than the whole entry.
        /// </summary>
        string SingleSelectedAnswer = "";
        /// <summary>
        /// The answer string built by Btn_Submit_Clicked; SubmitAnswer sends it, and it is matched
        /// against dependency values to pick the next question.
        /// </summary>
        string SubmittedAnswer = "";
        /// <summary>
        /// Copied from the parent's question number at construction and used for the title and the
        /// progress bar; later changes to the parent's number do not update it.
        /// </summary>
        int i_DisplayedQuestionNumber = 0;
        /// <summary>
        /// Section of the shown question; only its Order is displayed.
        /// </summary>
        SurveySectionList s_ssl;
        /// <summary>
        /// Selected type 3 choices in the order they were tapped; choosing "A" then "C" submits
        /// "A;C;".
        /// </summary>
        public List<String> l_MCQ_Answers = new List<string>();

        /// <summary>
        /// Skip rules for this question: one entry for each question whose Dependancy_Id is this
        /// question's Id, pairing the answer that unlocks it with its id.
        /// </summary>
        List<SkippedAnswers> l_SkippedAnswers = new List<SkippedAnswers>();

        /// <summary>
        /// For type 9, maps a whole slider value to the text shown instead of the number.
        /// </summary>
        List<KeyValuePair<int, string>> kvp_RatingDescriptions = new List<KeyValuePair<int, string>>();

        /// <summary>
        /// Section of this question, compared with the next question's section to decide whether a
        /// section intro page is pushed first.
        /// </summary>
        int CurrentSectionId = 0;

        /// <summary>
        /// Each read flips the stored colour between the two alternating background options and
        /// returns the new one, so reading it changes state; the first read gives
        /// AlternatingRowBackground1 whenever that differs from the field's starting value.
        /// </summary>
        Color AlternatingRowColour
        {
            get
            {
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
        Color c_AlternatingRowColour;
        /// <summary>
        /// A single recognizer shared by the transparent overlay of every choice; the tap handler
        /// finds the matching label through the sender's parent Grid.
        /// </summary>
        TapGestureRecognizer tap_MutliChoice = new TapGestureRecognizer();

        /// <summary>
        /// Answers already saved, used to prefill free text and updated by SubmitAnswer; the same
        /// list object is passed on to the next question page.
        /// </summary>
        List<SurveyAnswers> l_ExistingAnswers = new List<SurveyAnswers>();

        /// <summary>
        /// Id sent as AmendId, CreateId and Submit_Id whenever DataManager.MultiUser is null.
        /// </summary>
        int i_GuestUser = 1145975;

        #endregion

        #region Constructor

        /// <summary>
        /// Builds the whole page in one pass. parent.i_questionnumber must already hold this
        /// question's number, because the title and the progress bar read it here. For type 19 the
        /// constructor may start a server lookup whose callback fills the drop-down later.
        /// </summary>
        public SurveyQuestion(DataManager dataManager, SurveyInfo parent, SurveyQuestionList question, Surveys s_survey, SurveyList sl, SurveySectionList ssl, List<SurveyAnswers> l_Ex_Answers)
            : base(false)
        {
            DataManager = dataManager;
            ss_parent = parent;
            
            // Set current Question to displayed one
            sq = question;
            surveys = s_survey;
            sl_survey = sl;
            s_ssl = ssl;
            l_ExistingAnswers = l_Ex_Answers;
            // Read before the type 19 copy below, which keeps the same SectionId anyway.
            CurrentSectionId = sq.SectionId;
            // The parameter string is split further down, in a different way for type 19 than for
            // the other types.
            s_Answer = sq.QuestionParameters;

            // Used for the title and progress bar; it is not read back from the parent afterwards.
            i_DisplayedQuestionNumber = parent.i_questionnumber;

            NavigationPage.SetHasNavigationBar(this, false);
            NavigationPage.SetHasBackButton(this, false);
            if (DataManager.Options.BackgroundImage != null)
            {
                BackgroundImage = DataManager.Options.BackgroundImage;
            }

            NavigationPage.SetHasBackButton(this, false);

            // With the parent's number at 3 and 10 questions to draw, the title reads "Survey
            // Question - 3/10".
            Title = "Survey Question - " + i_DisplayedQuestionNumber.ToString() + "/" + parent.l_SurveyQuestionToDraw.Count;
         
            // Adds an 18-unit top margin on iOS when the iOSStatusBar option is set, so the page
            // clears the status bar.
            var survey_QuestionPage = new Grid()
            {                
                Padding = 10,       
                RowSpacing = 0,
                BackgroundColor = Color.White,
                Margin = (Device.RuntimePlatform == "iOS" && dataManager.Options.iOSStatusBar) ? new Thickness(0, 18, 0, 0) : 0
            };

            // Row indexes used by the Add calls below: 0 progress, 1 section label, 2 question
            // text, 3 information, 4 answer content, 5 Back and Submit, 6 spacer, 7 Save and Quit.
            survey_QuestionPage.RowDefinitions.Add(new RowDefinition { Height = new GridLength(50, GridUnitType.Absolute) });          // Progress Bar
            survey_QuestionPage.RowDefinitions.Add(new RowDefinition { Height = new GridLength(1, GridUnitType.Auto) });               // Question Text
            survey_QuestionPage.RowDefinitions.Add(new RowDefinition { Height = new GridLength(1, GridUnitType.Auto) });              // Question Description           
            survey_QuestionPage.RowDefinitions.Add(new RowDefinition { Height = new GridLength(1, GridUnitType.Auto) });              // Question Description Text            
            survey_QuestionPage.RowDefinitions.Add(new RowDefinition { Height = new GridLength(1, GridUnitType.Star) });             // Any Display Content            
            survey_QuestionPage.RowDefinitions.Add(new RowDefinition { Height = new GridLength(40, GridUnitType.Absolute) });        // Submit Buttons
            survey_QuestionPage.RowDefinitions.Add(new RowDefinition { Height = new GridLength(5, GridUnitType.Absolute) });         // spacer
            survey_QuestionPage.RowDefinitions.Add(new RowDefinition { Height = new GridLength(40, GridUnitType.Absolute) });        // Save and Quit Button
                       

            // Stacks the "Progress" caption above the bar.
            var pg = new Grid();
            pg.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
            pg.RowDefinitions.Add(new RowDefinition { Height = new GridLength(1, GridUnitType.Auto) });
            pg.RowDefinitions.Add(new RowDefinition { Height = new GridLength(1, GridUnitType.Star) });

            var progressLabel = new Label
            {
                TextColor = DataManager.Options.DarkText,
                Text = "Progress",
                HorizontalTextAlignment = TextAlignment.Center,
                VerticalTextAlignment = TextAlignment.Center,
                HorizontalOptions = LayoutOptions.Center,
                VerticalOptions = LayoutOptions.Center
            };

            // The first column starts with zero width; UpdateProgressBar replaces both columns at
            // the end of the constructor.
            progressGrid = new Grid()
            {
                ColumnDefinitions =
                            {
                                new ColumnDefinition {Width = new GridLength(0, GridUnitType.Absolute)},
                                new ColumnDefinition {Width = new GridLength(1, GridUnitType.Star)}
                            },
                RowDefinitions =
                                {
                                    new RowDefinition {Height = new GridLength(1, GridUnitType.Star)}
                                },
                Padding = new Thickness(5, 2.5)
            };
            progressGrid.RowSpacing = 0;
            progressGrid.ColumnSpacing = 0;

            pg.Children.Add(progressLabel, 0, 0);
            pg.Children.Add(progressGrid, 0, 1);

            survey_QuestionPage.Children.Add(pg, 0, 0);

            // The black box spans both columns, and the two coloured boxes sit on top of it with
            // 1-unit margins, so black shows as a frame. The left box leaves its right edge open
            // and the right box its left edge, so the two fill areas meet without a line between
            // them.
            var progressBorder = new BoxView
            {
                BackgroundColor = Color.Black                
            };
            var progressComplete = new BoxView
            {
                BackgroundColor = DataManager.Options.ProgressBarCompleteColor,
                Margin = new Thickness(1, 1, 0, 1)
            };
            var progressNotComplete = new BoxView()
            {
                BackgroundColor = DataManager.Options.ProgressBarNotCompleteColor,
                Margin = new Thickness(0, 1, 1, 1)
            };
            progressGrid.Children.Add(progressBorder, 0, 0);
            Grid.SetColumnSpan(progressBorder, 2);
            progressGrid.Children.Add(progressComplete, 0, 0);
            progressGrid.Children.Add(progressNotComplete, 1, 0);

            // For a section with Order 2 and a question with QuestionOrder 4 this reads "Section 2
            // Question 4".
            var lbl_Section = new Label
            {
                Text = "Section " + s_ssl.Order + " Question " + sq.QuestionOrder,
                TextColor = DataManager.Options.DarkText
            };

            var fr_Section = new Frame
            {
                Content = lbl_Section,
                Padding = new Thickness(10, 10, 10, 0),
                HasShadow = false,
                BackgroundColor = Color.Transparent
            };
            survey_QuestionPage.Children.Add(fr_Section, 0, 1);

            // The question text passes through ConvertUnicode before display, as the drop-down
            // items do.
            var lbl_Text = new Label
            {
                Text = sq.QuestionDescription.ConvertUnicode(),
                TextColor = DataManager.Options.DarkText
            };

            var fr_Text = new Frame
            {
                Content = lbl_Text,
                Padding = new Thickness(10, 10, 10, 0),
                HasShadow = false,
                BackgroundColor = Color.Transparent
            };
            survey_QuestionPage.Children.Add(fr_Text, 0, 2);

            var lbl_Description = new Label
            {
                Text = sq.Information,
                TextColor = DataManager.Options.DarkText
            };

            var fr_Description = new Frame
            {
                Content = lbl_Description,
                HasShadow = false,
                Padding = new Thickness(10, 10, 10, 20),
                BackgroundColor = Color.Transparent
            };

            survey_QuestionPage.Children.Add(fr_Description, 0, 3);

            // Scroll view that receives the content for the choice, drop-down, two-button, date
            // and slider types; the editor and number types are added straight to row 4 instead.
            ScrollView sv = new ScrollView();
            

            // Create Controls

            #region Question Types
            sl_MCQ = new StackLayout { Orientation = StackOrientation.Vertical };                      

            // Yes No Controls
            btn_Answer1 = new Button()
            {                
                HeightRequest = (Device.OS == TargetPlatform.iOS) ? 40 : 50, 
                FontFamily = DataManager.Options.TextFamily,
                FontSize = DataManager.Options.LargeTextSize, 
                BackgroundColor = Color.White, 
                TextColor = DataManager.Options.SurveyButtonBackground,
                BorderRadius = 0,                
                BorderWidth = 2,
                BorderColor = DataManager.Options.SurveyButtonBackground                                
            };
            // Second button of the two-choice pair, placed in the right column beside btn_Answer1.
            btn_Answer2 = new Button()
            {
                HeightRequest = (Device.OS == TargetPlatform.iOS) ? 40 : 46, 
                FontFamily = DataManager.Options.TextFamily,
                FontSize = DataManager.Options.LargeTextSize, 
                BackgroundColor = Color.White, 
                TextColor = DataManager.Options.SurveyButtonBackground,
                BorderRadius = 0,                
                BorderWidth = 2,
                BorderColor = DataManager.Options.SurveyButtonBackground
            };

            // Both handlers also call AllowSubmit, so picking either answer enables the Submit
            // button.
            btn_Answer1.Clicked += TrueYes_Clicked;
            btn_Answer2.Clicked += FalseNo_Clicked;

            // Two equal columns holding the pair side by side; this grid becomes the scroll
            // content for type 5.
            Grid grd_truefalse = new Grid() {VerticalOptions = LayoutOptions.End, Padding = new Thickness(0,0,0,10)};
            grd_truefalse.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
            grd_truefalse.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
            grd_truefalse.Children.Add(btn_Answer1, 0, 0);
            grd_truefalse.Children.Add(btn_Answer2, 1, 0);

            // The instance is an EditorAutoHeight, kept in a field typed as Editor.
            e_freetype = new EditorAutoHeight
            {                
                TextColor = DataManager.Options.DarkText,
                BackgroundColor = DataManager.Options.iOSEditorBackground,
                Keyboard = Keyboard.Default,
            };

            // On every change the Submit button is enabled on the main thread, and then the length
            // cap is enforced when the parameters mention "Max".
            e_freetype.TextChanged += (object sender, TextChangedEventArgs e) =>
            {
                Device.BeginInvokeOnMainThread(AllowSubmit);

                // Max Characters checking                
                if (!string.IsNullOrWhiteSpace(sq.QuestionParameters) && sq.QuestionParameters.Contains("Max"))
                {
                    // Example: parameters "Max:200;" split on ':' into ["Max", "200;"], and the
                    // last character of the second entry is cut off, leaving "200".
                    var s_StubParams = sq.QuestionParameters.Split(new char[] { ':' }, StringSplitOptions.RemoveEmptyEntries).ToList();
                    if (s_StubParams.Count > 1)
                    {
                        // get rid of the extra ; on the end
                        if (s_StubParams[1].Length > 1)
                        {
                            int i_MaxValue = 0;
                            // A value that does not parse leaves i_MaxValue at 0, and no cap is
                            // applied.
                            int.TryParse(s_StubParams[1].Substring(0, (s_StubParams[1].Length - 1)), out i_MaxValue);
                            if (i_MaxValue > 0)
                            {
                                // Setting Text to the cut string raises TextChanged again; that
                                // second pass finds the length equal to the cap and does nothing,
                                // so the warning shows once for each overflow.
                                if (e_freetype.Text.Length > i_MaxValue)
                                {
                                    e_freetype.Text = e_freetype.Text.Substring(0, i_MaxValue);
                                    DisplayAlert("Warning!", "You have hit the max character length", "OK");
                                }
                            }
                        }
                    }
                }
            };

            // Numeric entry for type 6. A change also enables Submit when the text is cleared; in
            // that case the blank check in Btn_Submit_Clicked stops the submit.
            e_NumberFreeType = new Entry
            {
                TextColor = DataManager.Options.DarkText,
                BackgroundColor = DataManager.Options.iOSEditorBackground,
                Keyboard = Keyboard.Numeric,
                HeightRequest = 40,
                VerticalOptions = LayoutOptions.Start                                
            };
            e_NumberFreeType.TextChanged += (object sender, TextChangedEventArgs e) =>
            {
                Device.BeginInvokeOnMainThread(AllowSubmit);
            };

            // Slider Control
            StackLayout sl_scale = new StackLayout { Orientation = StackOrientation.Vertical, VerticalOptions = LayoutOptions.Center, Padding = 20};
			// The label shows the current slider value, or for type 9 its description.
			var lbl_scale = new Label {Text = "Slide to select value", 
				VerticalTextAlignment=TextAlignment.Center, 
				HorizontalTextAlignment = TextAlignment.Center,
				FontSize = DataManager.Options.SecondaryTextSize,
				TextColor = DataManager.Options.DarkText};
			// Minimum and Maximum are set by the type 8 and type 9 cases.
			s_scale = new Slider ();
            s_scale.Value = 0;
			// Each move rounds the value, updates the label and enables Submit, all posted to the
			// main thread.
			s_scale.ValueChanged += (object sender, ValueChangedEventArgs e) => {
                Device.BeginInvokeOnMainThread(() => {
					// Math.Round rounds midpoints to the even number by default: 2.5 becomes 2 and
					// 3.5 becomes 4.
					d_SliderValue = Math.Round(s_scale.Value);
                    // Example: for type 9, a rounded value of 3 with a "3:Good" entry shows
                    // "Good", and a value without an entry shows the number.
                    if (sq.QuestionTypeId == 9)
                    {
                        // FirstOrDefault on a list of KeyValuePair returns a default pair whose
                        // Value is null when no key matches, which is what the null test below
                        // detects.
                        var i_Discription = kvp_RatingDescriptions.FirstOrDefault(f => f.Key == d_SliderValue);
                        if (i_Discription.Value != null)
                        {
                            lbl_scale.Text = i_Discription.Value;
                        }
                        else
                        {
                            lbl_scale.Text = d_SliderValue.ToString();
                        }
                    }
                    else
                    {
                        lbl_scale.Text = d_SliderValue.ToString();
                    }
					AllowSubmit();
                });
			};
            sl_scale.Children.Add(lbl_scale);
            sl_scale.Children.Add(s_scale);

            // Drop Down Control
            p_DropDown = new PickerExtended();
            p_DropDown.HeightRequest = 40;
            p_DropDown.Title = "Select";
            // Android gets the survey button colour as the picker background.
            if (Device.OS == TargetPlatform.Android)
            {
                p_DropDown.BackgroundColor = DataManager.Options.SurveyButtonBackground;
            }            

            // Always create a StackLayout this is because Android sometimes sets the content directly to the control which makes the dropdown fill the screen
            StackLayout sl_drop = new StackLayout();  

            List<String> l_DropDownAnswers = new List<String>();
            // Any change of selection enables Submit, posted to the main thread.
            p_DropDown.SelectedIndexChanged += (object sender, EventArgs e) =>
            {
                Device.BeginInvokeOnMainThread(() => {
                    AllowSubmit();
                });                
            };

            // Five equal columns, one per rating button.
            var grd_MultipleChoice = new Grid()
            {
                Padding = 20, 
                ColumnSpacing = 5,
                VerticalOptions = LayoutOptions.End               
            };
            grd_MultipleChoice.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
            grd_MultipleChoice.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
            grd_MultipleChoice.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
            grd_MultipleChoice.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
            grd_MultipleChoice.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });

            grd_MultipleChoice.RowDefinitions.Add(new RowDefinition { Height = new GridLength(50, GridUnitType.Absolute) });

            // Rating buttons 1 to 5 all start in the unselected style: white background with
            // coloured text and border.
            btn_Rating1 = new Button()
            {
                Text = "1",                
                BorderWidth = 2,
                BackgroundColor = Color.White,
                TextColor = DataManager.Options.SurveyButtonBackground,
                BorderColor = DataManager.Options.SurveyButtonBackground
            };
            btn_Rating2 = new Button()
            {
                Text = "2",
                BorderWidth = 2,
                BackgroundColor = Color.White,
                TextColor = DataManager.Options.SurveyButtonBackground,
                BorderColor = DataManager.Options.SurveyButtonBackground
            };
            btn_Rating3 = new Button()
            {
                Text = "3",
                BorderWidth = 2,
                BackgroundColor = Color.White,
                TextColor = DataManager.Options.SurveyButtonBackground,
                BorderColor = DataManager.Options.SurveyButtonBackground
            };
            btn_Rating4 = new Button()
            {
                Text = "4",
                BorderWidth = 2,
                BackgroundColor = Color.White,
                TextColor = DataManager.Options.SurveyButtonBackground,
                BorderColor = DataManager.Options.SurveyButtonBackground
            };
            btn_Rating5 = new Button()
            {
                Text = "5",
                BorderWidth = 2,
                BackgroundColor = Color.White,
                TextColor = DataManager.Options.SurveyButtonBackground,
                BorderColor = DataManager.Options.SurveyButtonBackground
            };

            // A single handler for all five: it clears every button and then highlights the
            // sender.
            btn_Rating1.Clicked += Rating_Clicked;
            btn_Rating2.Clicked += Rating_Clicked;
            btn_Rating3.Clicked += Rating_Clicked;
            btn_Rating4.Clicked += Rating_Clicked;
            btn_Rating5.Clicked += Rating_Clicked;
            
            grd_MultipleChoice.Children.Add(btn_Rating1, 0, 0);
            grd_MultipleChoice.Children.Add(btn_Rating2, 1, 0);
            grd_MultipleChoice.Children.Add(btn_Rating3, 2, 0);
            grd_MultipleChoice.Children.Add(btn_Rating4, 3, 0);
            grd_MultipleChoice.Children.Add(btn_Rating5, 4, 0);

            // Holds the date picker and becomes the scroll content for type 7.
            var g_Picker = new Grid()
            {
                Padding = 10,
                VerticalOptions = LayoutOptions.Start
            };

            // Adds a second row and a sixth star column after the five buttons are placed, so each
            // button takes one sixth of the width.
            grd_MultipleChoice.RowDefinitions.Add(new RowDefinition { Height = new GridLength(50, GridUnitType.Absolute) });                
            grd_MultipleChoice.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });

            var dp_DatePicker = new DatePickerExtended
            {
                VerticalOptions = LayoutOptions.Center,
                HorizontalOptions = LayoutOptions.FillAndExpand,
            };

            // Shows the full month name, a two-digit day and a four-digit year; the submitted text
            // uses "MMMM dd, yyyy", which adds a comma after the day.
            dp_DatePicker.Format = "MMMM dd yyyy";
            // Stored in the field so Btn_Submit_Clicked can read the date.
            dp_datePicker = dp_DatePicker;

            if (Device.OS == TargetPlatform.Android)
                dp_DatePicker.BackgroundColor = DataManager.Options.ButtonBackground;
            
            g_Picker.Children.Add(dp_DatePicker, 0, 0);

            dp_DatePicker.DateSelected += (object sender, DateChangedEventArgs e) => {
            };
            #endregion  // Question Types

            // Starts as "Next" only when Mandatory is exactly the string "False"; any other value,
            // null included, starts as "Submit".
            btn_Submit = new Button()
            {
                BorderRadius = 0,
                BorderWidth = 2,
                FontFamily = DataManager.Options.TextFamily,
                FontSize = DataManager.Options.SecondaryTextSize,
                Text = sq.Mandatory == "False" ? "Next" : "Submit", 
                BackgroundColor = DataManager.Options.MainButtonBackground, TextColor = DataManager.Options.MainButtonText,
                HeightRequest = (Device.OS == TargetPlatform.iOS) ? 40 : 46,
                BorderColor = Color.Transparent
            };

            // A mandatory question starts with Submit unavailable until AllowSubmit runs: disabled
            // elsewhere, hidden on Windows. Btn_Submit_Clicked, AllowSubmit and CancelSubmit all
            // use the same platform split.
            if (Device.OS != TargetPlatform.Windows)
            {
                if (btn_Submit.Text != "Next")
                    btn_Submit.IsEnabled = false;
            }
            else
            {
                if (btn_Submit.Text != "Next")
                    btn_Submit.IsVisible = false;
            }            
                
            btn_Submit.Clicked += Btn_Submit_Clicked; 
            
            btn_Back = new Button()
            {
                BorderRadius = 0,     
                BorderWidth = 2,
                FontFamily = DataManager.Options.TextFamily,
                FontSize = DataManager.Options.SecondaryTextSize,
                Text = "Back", 
                BackgroundColor = DataManager.Options.MainButtonBackground, 
                TextColor = DataManager.Options.MainButtonText, 
                HeightRequest = (Device.OS == TargetPlatform.iOS) ? 40 : 46,
                BorderColor = Color.Transparent
            };
            // Back lowers the parent's question number and pops this page; it saves no answer.
            btn_Back.Clicked += Btn_Back_Clicked;

            // Back sits on the left and Submit on the right, in row 5 of the page grid.
            var grd_NextBack = new Grid() { };
            grd_NextBack.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
            grd_NextBack.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });

            grd_NextBack.Children.Add(btn_Back, 0, 0);
            grd_NextBack.Children.Add(btn_Submit, 1, 0);

            survey_QuestionPage.Children.Add(grd_NextBack, 0, 5);
                        

            if (sq.QuestionTypeId != 1 || sq.QuestionTypeId != 4 || sq.QuestionTypeId != 6)
            {
                survey_QuestionPage.Children.Add(sv, 0, 4);
            }

            // Save and Quit goes in row 7, below the spacer row.
            var btn_SaveAndQuit = new Button
            {
                BorderRadius=0,     
                BorderWidth = 2,
                FontFamily = DataManager.Options.TextFamily,
                FontSize = DataManager.Options.SecondaryTextSize,
                Text = "Save and Quit",
                BackgroundColor = DataManager.Options.MainButtonBackground,
                TextColor = DataManager.Options.MainButtonText,
                HeightRequest = (Device.OS == TargetPlatform.iOS) ? 40 : 46,
                BorderColor = Color.Transparent
            };

            survey_QuestionPage.Children.Add(btn_SaveAndQuit, 0, 7);
            btn_SaveQuit = btn_SaveAndQuit;
            
            // After confirmation, the submit logic runs with a null sender, so its sender checks
            // skip pushing the next question page; its guards still apply, so a disabled Submit
            // stores nothing. The page then returns to the menu.
            btn_SaveAndQuit.Clicked += async delegate
            {
                bool b_Answer = await DisplayAlert("Save and Quit", "This will save your progress and quit to the main menu, click ok to proceed or cancel to stay on the survey", "OK", "CANCEL");
                if (b_Answer)
                {
                    Btn_Submit_Clicked(null, null);
                    
                    // If Windows, we can't use Navigation.PopToRootAsync
                    if (Device.OS == TargetPlatform.Windows)
                    {
                        // The menu instance becomes the root of a new navigation stack.
                        Application.Current.MainPage = new NavigationPage(Bravatec.Xamarin.Forms.Menu.Menu.Instance);
                    }
                    else
                    {
                        // Returns to the root page of the current navigation stack.
                        await this.Navigation.PopToRootAsync();
                    }
                }
            };          
           
            
            // True while a type 19 lookup is pending and cleared by its callback; the type 4 timer
            // polls it. For other types it stays false, so the drop-down fills on the first tick.
            bool b_ParamsCalling = false;            
            SubmittedAnswer = "";
            // The choice strings. The lookup callbacks clear and refill this same list object,
            // which is how the timer sees their results.
            List<string> l_Answer = new List<string>();
            // Any Special Parameters
            if (sq.QuestionTypeId != 19)
            {                
                // Example: "Red;Green;Blue;" gives three choices, because empty entries are
                // dropped and the trailing ';' adds none.
                l_Answer = s_Answer.Split(new char[] { ';' }, StringSplitOptions.RemoveEmptyEntries).ToList();
            }
            else
            {                
                // Example: "4:GetSites;" splits to ["4","GetSites"]. The first entry becomes the
                // real QuestionTypeId of this page's own copy of the question, so the survey's
                // question stays type 19 and runs its lookup again when asked again. The last
                // entry names the lookup to run.
                var l_Params = s_Answer.Split(new char[] { ':', ';' }, StringSplitOptions.RemoveEmptyEntries).ToList();
                string s_ParamsName = l_Params.Last();

                sq = Newtonsoft.Json.Linq.JObject.FromObject(sq).ToObject<SurveyQuestionList>();
                // Convert.ToInt32 throws a FormatException when the first entry is not a number.
                sq.QuestionTypeId = Convert.ToInt32((l_Params.First()));

                b_ParamsCalling = true;

                // For a lookup name not listed, no call is made and b_ParamsCalling stays true.
                switch (s_ParamsName)
                {
                    case "GetSites":                        
                        // Fetches the sites for the current multi id, stores them in
                        // DataManager.l_Sites, and replaces the choices with the site names sorted
                        // by name.
                        DataManager.DataAccess.CallProcedure(DataManager.SessionId, "GetSites", new List<Param>
                        {
                            new Param("MultiId", DataManager.MultiUser.MultiId)
                        },
                        result =>
                        {
                            DataManager.l_Sites = DataManager.DataAccess.GetList<Site_View>(result, true, null);
                            l_Answer.Clear();
                            foreach (Site_View sv_Site in DataManager.l_Sites.OrderBy(o => o.SiteName))
                            {
                                l_Answer.Add(sv_Site.SiteName);
                            }
                            // The flag is cleared only after the list is refilled, so the timer
                            // reads a complete list.
                            b_ParamsCalling = false;
                        });
                        break;
                    case "GetMultiUsers":                        
                        // Fetches the active users at the current site and lists them as first
                        // name and surname, sorted by first name.
                        DataManager.DataAccess.CallProcedure(DataManager.SessionId, "GetMultiUsers", new List<Param>
                        {
                            new Param("MultiId", DataManager.MultiUser.MultiId),
                            new Param("Active", 1),
                            new Param("SiteId", DataManager.MultiUser.SiteId)
                        },
                        result =>
                        {
                            List<MultiUser> l_MultiUsers = DataManager.DataAccess.GetList<MultiUser>(result, true, null);                            
                            l_Answer.Clear();
                            foreach (MultiUser l_User in l_MultiUsers.OrderBy(o => o.Firstname))
                            {
                                l_Answer.Add(l_User.Firstname + " " + l_User.Surname);                                
                            }
                            b_ParamsCalling = false;
                        });
                        break;
                    case "GetPositionsUsedAtMulti":                        
                        // Fetches the active positions and lists their descriptions in sorted
                        // order.
                        DataManager.DataAccess.CallProcedure(DataManager.SessionId, "GetPositionsUsedAtMulti", new List<Param>
                        {
                            new Param("MultiId", DataManager.MultiUser.MultiId),
                            new Param("Active", 1)
                        },
                        result =>
                        {                            
                            List<Position> l_Positions = DataManager.DataAccess.GetList<Position>(result, true, null);                            
                            l_Answer.Clear();
                            foreach (Position p_pos in l_Positions.OrderBy(o => o.Description))
                            {
                                l_Answer.Add(p_pos.Description);
                            }
                            b_ParamsCalling = false;
                        });
                        break;
                    default: break;
                }
            }


            // Load in all the questions that have been skipped to later on determine where the next question in the shown will be
            l_SkippedAnswers.Clear();

            // Example: if question 7 has Dependancy_Id 5 and Dependancy_Value "Yes", the page for
            // question 5 gets the rule {QuestionId 5, ChosenAnswer "Yes", SkippedQuestionId 7}. No
            // rules are gathered when the resolved type is 12.
            if (sq.QuestionTypeId != 12)
            {
                // The loop variable hides the field sq, so the page's own question is reached as
                // this.sq inside the loop.
                foreach (SurveyQuestionList sq in parent.l_SurveyQuestionToDraw)
                {
                    if (sq.Dependancy_Id.HasValue)
                    {
                        if (sq.Dependancy_Id == this.sq.Id)
                        {
                            l_SkippedAnswers.Add(
                                new SkippedAnswers
                                {
                                    QuestionId = sq.Dependancy_Id.Value,
                                    ChosenAnswer = sq.Dependancy_Value,
                                    SkippedQuestionId = sq.Id
                                });
                        }
                    }
                }
            }
           

            // Update Information if answered beforehand
            SurveyAnswers sa_Answer = null;
            // Takes the most recent saved answer for this assignment and question; only the free
            // text cases below use it to prefill.
            if (l_ExistingAnswers != null)
            {                
                sa_Answer = l_ExistingAnswers.LastOrDefault(l => l.SurveyAssignId == sl_survey.SurveyAssignId && l.SurveyQuestionId == sq.Id);
            }

            // Draw the question type
            switch (sq.QuestionTypeId)
            {                
                // Free text goes straight into row 4, prefilled from an earlier answer when one
                // exists.
                case 1:
                case 11:
                    survey_QuestionPage.Children.Add(e_freetype, 0, 4);
                    if (sa_Answer != null)
                        e_freetype.Text = sa_Answer.Answer;
                    break;

                // Each choice is a Grid with padding 2 whose background shows as a border, holding
                // a label and a transparent BoxView on top that receives the taps.
                case 2:
                case 12:
                foreach (string s_answer in l_Answer)
                    {
                        var grd_MCQ = new Grid { BackgroundColor = DataManager.Options.SurveyButtonBackground, RowSpacing = 0, ColumnSpacing = 0, Padding = 2 };
                        var btn_temp = new Label
                        {
                            FontFamily = DataManager.Options.TextFamily,
                            FontSize = DataManager.Options.LargeTextSize,
                            BackgroundColor = Color.White,
                            TextColor = DataManager.Options.SurveyButtonBackground,
                            Text = s_answer,
                            HorizontalOptions = LayoutOptions.FillAndExpand,
                            VerticalOptions = LayoutOptions.FillAndExpand,
                            HorizontalTextAlignment = TextAlignment.Center,                                        
                            VerticalTextAlignment = TextAlignment.Center
                        };

                        var s_gesture = new BoxView { BackgroundColor = Color.Transparent };

                        grd_MCQ.Children.Add(btn_temp);
                        grd_MCQ.Children.Add(s_gesture);
                        s_gesture.GestureRecognizers.Add(tap_MutliChoice);

                        sl_MCQ.Children.Add(grd_MCQ);
                        // An entry such as "Agree~5" shows "Agree" for type 2 and "5" for type 12;
                        // the shown text is what a tap records as the answer.
                        if (s_answer.Contains("~"))
                        {
                            if (sq.QuestionTypeId == 12)
                            {
                                btn_temp.Text = s_answer.Substring(s_answer.IndexOf("~")+1);
                            }
                            else
                            {
                                btn_temp.Text = s_answer.Substring(0, s_answer.IndexOf("~"));
                            }
                        }
                    }
                    // Subscribed once after the loop; because the recognizer is shared, this one
                    // subscription serves every choice.
                    tap_MutliChoice.Tapped += Tap_MutliChoice_Tapped;
                    sv.Content = sl_MCQ;
                    break;

                // Example: "Max:2;A;B;C;" allows exactly two of A, B and C; "A;B;C;" allows up to
                // three and needs at least one. An empty parameter list makes l_Answer[0] throw.
                case 3:                    
                    // Set up information if it already exists 
                    if (l_Answer[0].Contains("Max"))
                    {
                        // int.Parse throws when the text after the last ':' is not a number.
                        i_MCQ_NumberOfAnswersAllowed = int.Parse(l_Answer[0].Split(new char[] { ':' }, StringSplitOptions.RemoveEmptyEntries).Last());
                        // Remove deletes the first entry equal to that text, which is the "Max"
                        // entry at index 0.
                        l_Answer.Remove(l_Answer[0]);
                        b_NumberedSelection = true;
                    }
                    else
                    {
                        i_MCQ_NumberOfAnswersAllowed = l_Answer.Count;
                        b_NumberedSelection = false;
                    }

                    foreach (string s_answer in l_Answer)
                    {
                        var grd_MCQ = new Grid { BackgroundColor = DataManager.Options.SurveyButtonBackground, RowSpacing=0, ColumnSpacing = 0, Padding = 2 };
                        var l_temp = new Label()
                        {
                            FontFamily = DataManager.Options.TextFamily,
                            FontSize = DataManager.Options.LargeTextSize,
                            BackgroundColor = Color.White,
                            TextColor = DataManager.Options.SurveyButtonBackground,
                            Text = s_answer,
                            HorizontalOptions = LayoutOptions.FillAndExpand,
                            VerticalOptions = LayoutOptions.FillAndExpand,
                            HorizontalTextAlignment = TextAlignment.Center,
                            VerticalTextAlignment = TextAlignment.Center
                        };

                        var s_gesture = new BoxView {BackgroundColor = Color.Transparent};

                        grd_MCQ.Children.Add(l_temp);
                        grd_MCQ.Children.Add(s_gesture);
                        s_gesture.GestureRecognizers.Add(tap_MutliChoice);

                        sl_MCQ.Children.Add(grd_MCQ);
                        // Type 3 always shows the text before "~".
                        if (s_answer.Contains("~"))
                        {
                            l_temp.Text = s_answer.Substring(0, s_answer.IndexOf("~"));
                        }
                    }
                    // b_MultiSelect is set here, so the shared tap handler toggles choices only
                    // for type 3.
                    tap_MutliChoice.Tapped += Tap_MutliChoice_Tapped;
                    sv.Content = sl_MCQ;
                    b_MultiSelect = true;
                    break;

                // Every half second the timer checks whether a lookup is still pending. Once it is
                // not, the items are added, the picker is placed and false is returned to stop the
                // timer; returning true schedules another tick.
                case 4:
                    Device.StartTimer(TimeSpan.FromSeconds(0.5), () =>
                    {
                        if (!b_ParamsCalling)
                        {
                            foreach (string answer in l_Answer)
                            {
                                if (answer.Contains("~"))
                                {
                                    // Only the text before "~" is shown, run through
                                    // ConvertUnicode; Submit reads the item text, so that shown
                                    // text is the stored answer.
                                    p_DropDown.Items.Add(answer.Substring(0, answer.IndexOf("~")).ConvertUnicode());
                                }
                                else
                                {
                                    p_DropDown.Items.Add(answer.ConvertUnicode());
                                }
                            }

                            sl_drop.Children.Add(p_DropDown);
                            sv.Content = sl_drop;
                            return false;
                        }
                        return true;
                    });
                    break;

                // The first two entries give the button labels: the text after the last ':' is
                // kept and then cut at "~", so "1:Yes~Y;2:No~N;" gives "Yes" and "No". Submit maps
                // a "yes" first label to Yes or No, and anything else to True or False.
                case 5:
                    btn_Answer1.Text = l_Answer[0].Split(new char[] { ':' }, StringSplitOptions.RemoveEmptyEntries).Last();
                    if (btn_Answer1.Text.Contains("~"))
                    {
                        btn_Answer1.Text = btn_Answer1.Text.Substring(0, btn_Answer1.Text.IndexOf("~"));
                    }
                    btn_Answer2.Text = l_Answer[1].Split(new char[] { ':' }, StringSplitOptions.RemoveEmptyEntries).Last();
                    if (btn_Answer2.Text.Contains("~"))
                    {
                        btn_Answer2.Text = btn_Answer2.Text.Substring(0, btn_Answer2.Text.IndexOf("~"));
                    }
                    sv.Content = grd_truefalse;
                    break;

                case 6:
                    survey_QuestionPage.Children.Add(e_NumberFreeType, 0, 4);
                    break;

                // A date picker always holds a date, so Submit is enabled at once.
                case 7:
                    AllowSubmit();
                    sv.Content = g_Picker;
                    break;

				// Example: "Min:1;Max:10;" gives a range of 1 to 10; the text after the last ':'
				// of each entry is parsed.
				case 8:
					i_Slider_Min = int.Parse (l_Answer [0].Split (new char[] { ':' }, StringSplitOptions.RemoveEmptyEntries).Last ());
					i_Slider_Max = int.Parse (l_Answer [1].Split (new char[] { ':' }, StringSplitOptions.RemoveEmptyEntries).Last ());
					// Maximum is set before Minimum because Slider rejects a Minimum that is not
					// below the current Maximum, which defaults to 1.
					s_scale.Maximum = i_Slider_Max;
					s_scale.Minimum = i_Slider_Min;
					sv.Content = sl_scale;
					break;

                // Example: "Max:5;Min:1;1:Poor;5:Great;" gives a range of 1 to 5 with labels Poor
                // at 1 and Great at 5.
                case 9:
                    // If the Max is before the min (Backwards)                    
                    i_Slider_Min = int.Parse(l_Answer[1].Split(new char[] { ':' }, StringSplitOptions.RemoveEmptyEntries).Last());
                    i_Slider_Max = int.Parse(l_Answer[0].Split(new char[] { ':' }, StringSplitOptions.RemoveEmptyEntries).Last());

                    s_scale.Maximum = i_Slider_Max;
                    if (i_Slider_Min < i_Slider_Max)
                    {
                        s_scale.Minimum = i_Slider_Min;
                    }
                    else
                    {
                        s_scale.Minimum = 0;
                    }
                    sv.Content = sl_scale;

                    foreach (string s_answer in l_Answer)
                    {
                        // Entries equal in text to either bound entry are skipped.
                        if (s_answer != l_Answer[0] && s_answer != l_Answer[1])
                        {
                            int i_Val = 0;
                            // Only the first character is parsed, so keys run from 1 to 9; an
                            // entry starting "10" is read as key 1, and key 0 is dropped by the
                            // check below.
                            int.TryParse(s_answer.Substring(0, 1), out i_Val);
                            if (i_Val > 0)
                            {
                                string s_Vals = s_answer.Split(new char[] { ':' }, StringSplitOptions.RemoveEmptyEntries).Last();
                                kvp_RatingDescriptions.Add(new KeyValuePair<int, string>(i_Val, s_Vals));
                            }
                        }
                    }
                    break;     
                           

                // Any other type shows the free text editor, and Submit reads the editor for it as
                // well.
                default:                    
                    survey_QuestionPage.Children.Add(e_freetype, 0, 4);
                    break;
            }

            Content = survey_QuestionPage;

            // At the end, because this should be the current position
            UpdateProgressBar();
        }

        #endregion

        #region Methods

        /// <summary>
        /// Done and outstanding questions become star weights: question 3 of 10 gives columns 3*
        /// and 7*, so 30% of the bar is filled. Question 0 gives the first column zero width, and
        /// with nothing outstanding the second column shrinks to one unit.
        /// </summary>
        private void UpdateProgressBar()
        {
            var outstanding = ss_parent.l_SurveyQuestionToDraw.Count - i_DisplayedQuestionNumber;
            progressGrid.ColumnDefinitions[0] = new ColumnDefinition
            {
                Width = new GridLength(i_DisplayedQuestionNumber, i_DisplayedQuestionNumber == 0 ? GridUnitType.Absolute : GridUnitType.Star)
            };
            if (outstanding == 0)
            {
                progressGrid.ColumnDefinitions[1] = new ColumnDefinition
                {
                    Width = new GridLength(1, GridUnitType.Absolute)
                };
            }
            else
            {
                progressGrid.ColumnDefinitions[1] = new ColumnDefinition
                {
                    Width = new GridLength(outstanding, GridUnitType.Star)
                };
            }
        }

        /// <summary>
        /// Lowering the parent's number before popping keeps it in line with the page that
        /// reappears.
        /// </summary>
        void Btn_Back_Clicked(object sender, EventArgs e)
        {
            ss_parent.i_questionnumber--;
            Navigation.PopAsync();
        }

        void SetUpBackNav()
        {
        }

        /// <summary>
        /// Builds SubmittedAnswer from the control for the question type, appends the questions
        /// that depend on that answer, and then navigates. It follows a matching skip rule, or else
        /// goes to the next answerable question by DisplayOrder, or else completes the survey. In
        /// each case it stores the answer through SubmitAnswer.
        /// </summary>
        void Btn_Submit_Clicked(object sender, EventArgs e)
        {            
            // Returns at once while Submit is disabled, or hidden on Windows, so clicks before an
            // answer is given have no effect.
            if (Device.OS != TargetPlatform.Windows)
            {
                // Guard - if the Submit button isn't enabled then ignore the click
                if (!btn_Submit.IsEnabled) return;
            }
            else
            {
                // Guard - if the Submit button isn't visible for Windows then ignore the click
                if (!btn_Submit.IsVisible) return;
            }            

            if (btn_Submit.Text == "Submit" || btn_Submit.Text == "Next") // Only log if we have something to submit
            {
                switch (this.sq.QuestionTypeId)
                {
                    // Type 11 falls through to the default case, which reads the same editor.
                    case 1:
                        SubmittedAnswer = e_freetype.Text != null ? e_freetype.Text : "";                        
                        break;
                    case 2:
                    case 12:
                        // For types 2 and 12 the answer is the text of the tapped label.
                        SubmittedAnswer = SingleSelectedAnswer != null ? SingleSelectedAnswer : "";
                        break;
                    case 3:
                        // Cleared first, as an answer submitted before a Back is still held.
                        SubmittedAnswer = "";
                        // Example: choices A and C selected give "A;C;".
                        foreach (string s in l_MCQ_Answers)
                        {
                            SubmittedAnswer += s + ";";
                        }
                        break;
                    case 4:
                        // SelectedIndex is -1 when nothing has been picked, which submits an empty
                        // answer.
                        i_DropDownSelectedAnswer = p_DropDown.SelectedIndex;
                        if (i_DropDownSelectedAnswer != -1)
                            SubmittedAnswer = p_DropDown.Items[i_DropDownSelectedAnswer];
                        else
                            SubmittedAnswer = "";                        
                        break;
                    case 5:
                        // The comparison ignores case, so a first label of "YES" also maps to Yes
                        // or No.
                        if (btn_Answer1.Text.ToLower() == "yes")
                            SubmittedAnswer = b_TrueYes == false ? SubmittedAnswer = "No" : "Yes";
                        else
                            SubmittedAnswer = b_TrueYes == false ? SubmittedAnswer = "False" : "True";
                        break;
                    case 6:
                        SubmittedAnswer = e_NumberFreeType.Text != null ? e_NumberFreeType.Text : "";
                        break;
                    case 7:
                        // Stored as text such as the month name, day, comma and year.
                        SubmittedAnswer = dp_datePicker.Date == null ? "" : dp_datePicker.Date.ToString("MMMM dd, yyyy");
                        break;
                    case 8:
                        // The value was already rounded, so it has no fractional digits.
                        SubmittedAnswer = d_SliderValue == null ? "" :  d_SliderValue.ToString();
                        break;
                    case 9:
                        SubmittedAnswer = d_SliderValue == null ? "" : d_SliderValue.ToString();
                        break;
                    default:
                		SubmittedAnswer = e_freetype.Text != null ? e_freetype.Text : "";
                		break;
                }

                // Guard, if submitting answer and blank evil - stop
                if (btn_Submit.Text == "Submit" && SubmittedAnswer == "")
                    return;
            }

            // Find the part the to attach questions onto, there should only be one
            var l_QuestionsToAppend = ss_parent.l_SurveyQuestionToDraw.Where(
                w =>
                    w.Dependancy_Id.HasValue && w.Dependancy_Id.Value == this.sq.Id &&
                    w.Dependancy_Value == SubmittedAnswer).ToList();                       

            // Add the Append Questions in
            ss_parent.l_AnswerableQuestions.AddRange(l_QuestionsToAppend);

            // Are there more questions 
            if (ss_parent.l_SurveyQuestionToDraw.Count > ss_parent.i_questionnumber)
            {
                //Logic for jumping
                //Check to see whether user has received an answer that is used to determine jumping questions and the like
                if (l_SkippedAnswers.Count > 0)
                {
                    // Id of the question the matching skip rule jumps to.
                    int i_Val = 0;
                    // Needs an exact, case-sensitive match between the rule's ChosenAnswer and the
                    // submitted text.
                    var i_SkipQuestion = l_SkippedAnswers.FirstOrDefault(f => f.QuestionId == this.sq.Id && f.ChosenAnswer == SubmittedAnswer);
                    if (i_SkipQuestion != null)
                    {
                        i_Val = i_SkipQuestion.SkippedQuestionId;
                        // The target's Dependancy_Value equals the submitted answer, so the
                        // AddRange above has appended it to l_AnswerableQuestions and First finds
                        // it.
                        var sq_SkipNext = ss_parent.l_AnswerableQuestions.First(f => f.Id == i_Val);
                        // Single throws unless exactly one section has that id.
                        var ssl_Section = ss_parent.l_SurveySectionsToDraw.Single(s => s.Id == sq_SkipNext.SectionId);
                        // The parent's number jumps to the target's DisplayOrder, which must be
                        // set or .Value throws.
                        ss_parent.i_questionnumber = sq_SkipNext.DisplayOrder.Value;
                        
                        // Is there a SurveySectionIntro to draw also?
                        if (ssl_Section != null && !string.IsNullOrWhiteSpace(ssl_Section.Description) && sq_SkipNext.SectionId != CurrentSectionId)
                        {
                            // The intro page is pushed first when the target is in a different
                            // section whose description is not blank; it receives the question to
                            // show after it.
                            this.Navigation.PushAsync(new SurveySectionIntro(this.DataManager, surveys, sl_survey, ssl_Section, sq_SkipNext, ss_parent, false));
                        }
                        else
                        {
                            // A null sender, from Save and Quit, stores the answer without pushing
                            // the next question.
                            if (sender != null)
                            {
                                this.Navigation.PushAsync(new SurveyQuestion(this.DataManager, ss_parent, sq_SkipNext, surveys, sl_survey, ssl_Section, l_ExistingAnswers));
                                // Removes one earlier page from the menu's navigation stack after
                                // the push.
                                ClearNavigationStack();
                            }
                        }
                        // Log answer
                        SubmitAnswer(false);
                        // SubmitAnswer runs while the page push started above is still in
                        // progress, because PushAsync is not awaited.
                        return;
                    }
                }

                // Go to the next question like normal
                // Check to see if there are any questions greater than this one, no more questions, finished
                foreach (SurveyQuestionList sq in ss_parent.l_AnswerableQuestions.Where(w => w.DisplayOrder.HasValue).OrderBy(o => o.DisplayOrder.Value))
                {
                    // If there's more available in the question list, if not you're finished
                    if (sq.DisplayOrder.Value > ss_parent.i_questionnumber)
                    {
                        // The loop picks the first answerable question, by DisplayOrder, that
                        // comes after the parent's number, skipping questions without an order.
                        // Example: with the number at 4 and orders 2, 4, 6 and 9, it picks 6.
                        SurveySectionList ssl_new_section = ss_parent.l_SurveySectionsToDraw.Single(s => s.Id == sq.SectionId);
                        // The parent's number moves to the chosen question before its page is
                        // built, since the constructor reads it.
                        ss_parent.i_questionnumber = sq.DisplayOrder.Value;

                        // Is there a SurveySectionIntro to draw also?
                        if (ssl_new_section != null && !string.IsNullOrWhiteSpace(ssl_new_section.Description) && sq.SectionId != this.CurrentSectionId)
                        {
                            this.Navigation.PushAsync(new SurveySectionIntro(DataManager, surveys, sl_survey, ssl_new_section, sq, ss_parent, false));
                        }
                        else
                        {
                            // A null sender only stores the answer; no next page is pushed.
                            if (sender != null)
                            {
                                // No ClearNavigationStack call follows this push, unlike the skip
                                // path.
                                this.Navigation.PushAsync(new SurveyQuestion(this.DataManager, ss_parent, sq, surveys, sl_survey, ssl_new_section, l_ExistingAnswers));
                            }
                        }
                        // Log answer
                        SubmitAnswer(false);
                        return;
                    }
                }
                // No answerable question comes later, so the survey is complete: the number moves
                // past this question for the progress bar, and SubmitAnswer(true) also marks the
                // assignment submitted.
                ss_parent.i_questionnumber++;
                SubmitAnswer(true);
                if (sender != null)
                {
                    // The completion page is pushed only for a real click, on the main thread, and
                    // then one earlier page is removed from the stack.
                    Device.BeginInvokeOnMainThread(() =>
                    {
                        this.Navigation.PushAsync(new SurveyComplete(DataManager, sl_survey.SurveyId));
                        ClearNavigationStack();
                    });
                }
            }
            else
            {
                // The parent's number already reaches the question count, so the survey completes,
                // including for a null sender.
                ss_parent.i_questionnumber++; // Needed for progress bar
                SubmitAnswer(true);
                Device.BeginInvokeOnMainThread(() =>
                {
                    this.Navigation.PushAsync(new SurveyComplete(DataManager, sl_survey.SurveyId));
                    ClearNavigationStack();
                });               
            }
        }

        /// <summary>
        /// Inserts the answer on the server, and in the callback updates the local answer cache
        /// when at least one id comes back. Completion is requested only after that insert
        /// succeeds, so the final answer's insert has returned before the assignment is submitted.
        /// </summary>
        void SubmitAnswer(Boolean Completed)
        {
            DataManager.DataAccess.CallProcedure(DataManager.SessionId, "Insert_Generic_SurveyAnswer", new List<Param>
            {
                new Param("SurveyAssignId", sl_survey.SurveyAssignId),
                new Param("SurveyQuestionId", sq.Id),
                new Param("Answer", SubmittedAnswer),                                
                new Param("Active", 1),
                new Param("AmendId", DataManager.MultiUser != null ? DataManager.MultiUser.MultiUserId : i_GuestUser)
            },
            result =>
            {
                // An empty result list skips every cache update below.
                var id_results = DataManager.DataAccess.GetList<IdObj>(result, true, null);
                if (id_results.Count > 0)
                {
                    // A first answer for this question and assignment is added to the cache with
                    // the new id; otherwise the existing record is updated.
                    if (l_ExistingAnswers == null || l_ExistingAnswers.Count(c => c.SurveyQuestionId == sq.Id && c.SurveyAssignId == sl_survey.SurveyAssignId) == 0)
                    {                        
                        if (l_ExistingAnswers == null)
                            l_ExistingAnswers = new List<SurveyAnswers>();
                        var i_UserId = DataManager.MultiUser != null ? DataManager.MultiUser.MultiUserId : i_GuestUser;
                        l_ExistingAnswers.Add(
                            new SurveyAnswers
                            {
                                SurveyAssignId = sl_survey.SurveyAssignId,
                                SurveyQuestionId = sq.Id,
                                CreateId = i_UserId,
                                CreateDate = DateTime.Now,
                                Answer = SubmittedAnswer,
                                AmendId = i_UserId,
                                AmendDate = DateTime.Now,
                                Id = id_results[0].Id
                            });
                    }
                    else
                    {                        
                        // Only the most recent matching record gets the new text.
                        var sa_ans = l_ExistingAnswers.LastOrDefault(l => l.SurveyQuestionId == sq.Id && l.SurveyAssignId == sl_survey.SurveyAssignId);
                        if (sa_ans != null)
                        {
                            sa_ans.Answer = SubmittedAnswer;
                        }
                    }
                    // Once an answer is successfully received, inform DB of completion if completed
                    if (Completed)
                    {                        
                        // Marks the whole assignment submitted; SubmitAssignComplete handles the
                        // reply.
                        DataManager.DataAccess.CallProcedure(DataManager.SessionId, "Submit_Generic_SurveyAssign", new List<Param>
                        {
                            new Param("SurveyAssignId", sl_survey.SurveyAssignId),
                            new Param("Submit_Id", DataManager.MultiUser != null ? DataManager.MultiUser.MultiUserId : i_GuestUser)
                        },
                        SubmitAssignComplete);
                    }

                    // An entry is added on every successful insert, so the parent's list can hold
                    // several answers for the same question.
                    this.ss_parent.l_SurveyAnswers.Add(
                        new SurveyAnswers
                        {
                            SurveyAssignId =  sl_survey.SurveyAssignId,
                            SurveyQuestionId = sq.Id,
                            Answer = SubmittedAnswer,
                            Id = id_results[0].Id
                        });
                }
            });
        }

        /// <summary>
        /// Removes one page from the menu's navigation stack: the page at index 2, or the top page
        /// when the stack has fewer than 4 entries. With 5 pages it removes index 2; with 2 pages
        /// it removes index 1. Any exception goes to GenericFaultHandling.
        /// </summary>
        void ClearNavigationStack()
        {
            try
            {
                if (Bravatec.Xamarin.Forms.Menu.Menu.Instance != null)
                {
                    // Index of the top page.
                    int i_RemoveQ = Bravatec.Xamarin.Forms.Menu.Menu.Instance.Navigation.NavigationStack.Count - 1;
                    Page p_TopPage = Bravatec.Xamarin.Forms.Menu.Menu.Instance.Navigation.NavigationStack[i_RemoveQ < 2 ? i_RemoveQ : 2];

                    // The menu page itself is never removed.
                    if (p_TopPage == null || p_TopPage is Bravatec.Xamarin.Forms.Menu.Menu) return;

                    Bravatec.Xamarin.Forms.Menu.Menu.Instance.Navigation.RemovePage(p_TopPage);
                    p_TopPage = null;
                    // Forces a garbage collection after the page is dropped from the stack.
                    GC.Collect();
                }
            }
            catch (Exception ex)
            {
                DataManager.GenericFaultHandling(ex);
            }
        }

        /// <summary>
        /// Reads the reply to the completion call; the result is not used, and any exception is
        /// caught and dropped.
        /// </summary>
        void SubmitAssignComplete(IAsyncResult result)
        {
            try
            {               
                DataManager.DataAccess.GetObject<StringResult>(result);                
            }
            catch { }
        }

        /// <summary>
        /// Setting the text to "Submit" makes the blank-answer check in Btn_Submit_Clicked apply
        /// and makes OnBackButtonPressed block the hardware back button.
        /// </summary>
        void AllowSubmit()
        {
            btn_Submit.Text = "Submit";
            if (Device.OS != TargetPlatform.Windows)
            {
                btn_Submit.IsEnabled = true;
            }
            else
            {
                btn_Submit.IsVisible = true;
            }
            
        }

        /// <summary>
        /// Used when a type 3 selection breaks the count rule; the button reads "Next" but stays
        /// disabled, or hidden on Windows, until the rule is met again.
        /// </summary>
        void CancelSubmit()
        {
            btn_Submit.Text = "Next";
            if (Device.OS != TargetPlatform.Windows)
            {
                btn_Submit.IsEnabled = false;
            }
            else
            {
                btn_Submit.IsVisible = false;
            }
        }

        /// <summary>
        /// Each child of sl_MCQ is a choice Grid, and its label is found by a type name ending in
        /// "Label"; the cast throws for any child that is not a Grid.
        /// </summary>
        void ResetMCQ()
        {
            foreach (View v_child in sl_MCQ.Children)
            {
                // Only the label's colours mark selection, so restoring them deselects the choice.
                var v_label = (Label)(((Grid)v_child).Children.FirstOrDefault(f => f.GetType().ToString().EndsWith("Label")));

                if (v_label != null)
                {
                    v_label.BackgroundColor = Color.White;
                    v_label.TextColor = DataManager.Options.SurveyButtonBackground;
                }
            }
        }

        /// <summary>
        /// Handles a Button sender with the same single-select and multi-select rules as
        /// Tap_MutliChoice_Tapped.
        /// </summary>
        void btn_MultiAnswerClicked(object sender, EventArgs e)
        {
            Button btn_send = sender as Button;            

            if (!b_MultiSelect)
            {
                ResetMCQ();                

                btn_send.BackgroundColor = DataManager.Options.SurveyButtonBackground;
                btn_send.TextColor = Color.White;
                AllowSubmit();
                SingleSelectedAnswer = btn_send.Text.ToString();
            }
            else
            {
                if (btn_send.BackgroundColor != Color.White)
                {                    
                    btn_send.BackgroundColor = Color.White;
                    btn_send.TextColor = DataManager.Options.SurveyButtonBackground;
                    i_MCQ_NumberOfAnswersSelected--;
                    l_MCQ_Answers.Remove(btn_send.Text.ToString());
                }
                else
                {
                    if (i_MCQ_NumberOfAnswersAllowed > i_MCQ_NumberOfAnswersSelected)
                    {                        
                        btn_send.BackgroundColor = DataManager.Options.SurveyButtonBackground;
                        btn_send.TextColor = Color.White;
                        i_MCQ_NumberOfAnswersSelected++;
                        l_MCQ_Answers.Add(btn_send.Text.ToString());
                    }
                }
                
                if (b_NumberedSelection)
                {
                    if (i_MCQ_NumberOfAnswersSelected == i_MCQ_NumberOfAnswersAllowed)
                    {
                        AllowSubmit();
                    }
                    else
                    {
                        CancelSubmit();
                    }
                }

                else
                {
                    if (i_MCQ_NumberOfAnswersSelected > 0)
                    {
                        AllowSubmit();
                    }
                    else
                    {
                        CancelSubmit();
                    }
                }
            }          

        }

        /// <summary>
        /// Single select clears every choice, highlights the tapped one and records its text. Multi
        /// select toggles the tapped choice and applies the count rule. Example: with Max 2, once A
        /// and B are selected Submit is enabled, a tap on C is ignored, and deselecting B cancels
        /// Submit.
        /// </summary>
        void Tap_MutliChoice_Tapped(object sender, EventArgs e)
        {
            // The sender is the transparent overlay; its parent Grid's Label is the choice that
            // was tapped.
            Label btn_send = (Label)((Grid)(sender as BoxView).Parent).Children.First(f => f.GetType().ToString().EndsWith("Label"));
            if (!b_MultiSelect)
            {
                ResetMCQ(); 
                                
                btn_send.BackgroundColor = DataManager.Options.SurveyButtonBackground;
                btn_send.TextColor = Color.White;
                AllowSubmit();
                SingleSelectedAnswer = btn_send.Text.ToString();
            }
            else
            {
                
                // Selection is read from the colour: a label whose background is not white counts
                // as selected.
                if (btn_send.BackgroundColor != Color.White)
                {
                    btn_send.BackgroundColor = Color.White;
                    btn_send.TextColor = DataManager.Options.SurveyButtonBackground;
                    i_MCQ_NumberOfAnswersSelected--;
                    l_MCQ_Answers.Remove(btn_send.Text.ToString());
                }
                else
                {
                    // A new choice is accepted only while fewer than the allowed number are
                    // selected.
                    if (i_MCQ_NumberOfAnswersAllowed > i_MCQ_NumberOfAnswersSelected)
                    {                        
                        btn_send.BackgroundColor = DataManager.Options.SurveyButtonBackground;
                        btn_send.TextColor = Color.White;
                        i_MCQ_NumberOfAnswersSelected++;
                        l_MCQ_Answers.Add(btn_send.Text.ToString());
                    }
                }

                // Whatever the toggle did, the Submit state is re-evaluated against the count
                // rule.
                if (b_NumberedSelection)
                {
                    if (i_MCQ_NumberOfAnswersSelected == i_MCQ_NumberOfAnswersAllowed)
                    {
                        AllowSubmit();
                    }
                    else
                    {
                        CancelSubmit();
                    }
                }

                else
                {
                    if (i_MCQ_NumberOfAnswersSelected > 0)
                    {
                        AllowSubmit();
                    }
                    else
                    {
                        CancelSubmit();
                    }
                }
            }

        }

        /// <summary>
        /// Once an answer has been given the button reads "Submit", and the hardware back button is
        /// consumed with a notice; while it reads "Next", back is left to the default handling.
        /// </summary>
        protected override bool OnBackButtonPressed()
        {
            if (btn_Submit.Text != "Next")
            {
                // The alert is not awaited, so true is returned immediately.
                DisplayAlert("Notice", "Please save and quit to return to the main menu", "Close");
                return true;
            }
            else
            {
                return false;
            }
        }

        /// <summary>
        /// AllowSubmit runs before the early return, so tapping an already chosen button still
        /// enables Submit; the other button is cleared only if it is highlighted.
        /// </summary>
        void TrueYes_Clicked(object sender, EventArgs e)
        {            
            AllowSubmit();
            // An already highlighted button returns early, leaving the selection unchanged.
            if (btn_Answer1.BackgroundColor != Color.White) return;
            b_TrueYes = true;
            btn_Answer1.BackgroundColor = DataManager.Options.SurveyButtonBackground;
            btn_Answer1.TextColor = Color.White;
            if (btn_Answer2.BackgroundColor == DataManager.Options.SurveyButtonBackground)
            {
                btn_Answer2.BackgroundColor = Color.White;
                btn_Answer2.TextColor = DataManager.Options.SurveyButtonBackground;
            }
        }
        /// <summary>
        /// Mirrors TrueYes_Clicked for the second button and sets b_TrueYes to false.
        /// </summary>
        void FalseNo_Clicked(object sender, EventArgs e)
        {
            AllowSubmit();
            if (btn_Answer2.BackgroundColor != Color.White) return;
            b_TrueYes = false;
            btn_Answer2.BackgroundColor = DataManager.Options.SurveyButtonBackground;
            btn_Answer2.TextColor = Color.White;
            if (btn_Answer1.BackgroundColor == DataManager.Options.SurveyButtonBackground)
            {
                btn_Answer1.BackgroundColor = Color.White;
                btn_Answer1.TextColor = DataManager.Options.SurveyButtonBackground;
            }
        }

        /// <summary>
        /// Restores all five rating buttons to the unselected style.
        /// </summary>
        void ResetRating()
        {
            btn_Rating1.BackgroundColor = Color.White;
            btn_Rating1.TextColor = DataManager.Options.SurveyButtonBackground;

            btn_Rating2.BackgroundColor = Color.White;
            btn_Rating2.TextColor = DataManager.Options.SurveyButtonBackground;

            btn_Rating3.BackgroundColor = Color.White;
            btn_Rating3.TextColor = DataManager.Options.SurveyButtonBackground;

            btn_Rating4.BackgroundColor = Color.White;
            btn_Rating4.TextColor = DataManager.Options.SurveyButtonBackground;

            btn_Rating5.BackgroundColor = Color.White;
            btn_Rating5.TextColor = DataManager.Options.SurveyButtonBackground;
        }
        /// <summary>
        /// Enables Submit, clears all five buttons and then highlights the sender, so at most one
        /// rating is highlighted at a time.
        /// </summary>
        void Rating_Clicked(object sender, EventArgs e)
        {
            AllowSubmit();
            ResetRating();

            (sender as Button).BackgroundColor = DataManager.Options.SurveyButtonBackground;
            (sender as Button).TextColor = Color.White;
        }

        #endregion
    }
}
