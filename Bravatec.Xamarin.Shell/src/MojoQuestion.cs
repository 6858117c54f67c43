/*
 * Shows an appraisal as a paged checklist: one multiple-selection question at a time, plus a
 * free-text question that shows employee and manager comment boxes. The constructor builds the
 * fixed layout and starts two remote calls. The sections callback chains to the questions call and
 * then the answers call, and only the answers callback draws the first question. DrawQuestions
 * rebuilds the header and options for the index in questionCount. Option taps and comment edits
 * queue changed answers in l_UpdatedAppraisalAnswers, along with a running score record for the
 * hidden MojoScore question. SaveNextAnswer sends that queue one answer per call, and the Save &
 * Submit and View Score buttons set the appraisal status and report the score.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Bravatec.Xamarin.Forms.Menu;
using Xamarin.Forms;
using Bravatec.Xamarin.Forms;

namespace Bravatec.Xamarin.Shell
{
    public class MojoQuestion : MenuContainerPage
    {
        #region Variables
        private ImageSource imgScr;

        private DataManager DataManager;
        /// <summary>
        /// Every answer returned by GetAppraisalAnswers, before it is filtered to the current
        /// assignment.
        /// </summary>
        private List<AppraisalAnswers> l_AllAnswers;
        /// <summary>
        /// Answers for the current assignment only. DrawQuestions reads them to preselect options
        /// and load comments, and SaveAppraisalAnswersCompleted merges saved answers back into
        /// them.
        /// </summary>
        private List<AppraisalAnswers> l_AppraisalAnswers;
        /// <summary>
        /// Queue of unsaved answers, kept unique per question id and user id by
        /// AddToUpdateAppraisalAnswersList. SaveNextAnswer always sends the head, and the head is
        /// removed only after the server returns its id.
        /// </summary>
        private List<AppraisalAnswers> l_UpdatedAppraisalAnswers = new List<AppraisalAnswers>();
        private StackLayout sl;
        private AppraisalsPage s_ParentPage;
        private StackLayout sl_Appraisals;
        private List<AppraisalAssignView> l_Assigns;
        private List<AppraisalAssignView> l_UserAssigns;
        private List<AppraisalAssignView> l_StaffAssigns;
        private List<AppraisalSections> l_AppraisalSections;
        private List<AppraisalQuestions> l_AppraisalQuestions;
        /// <summary>
        /// The assignment being shown. Its AppraisalStatus decides the button text, which editors
        /// are enabled, whether options can be tapped, and which status is written on save.
        /// </summary>
        private AppraisalAssignView apv;
        /// <summary>
        /// Zero-based index into l_AppraisalQuestions of the question on screen. Next increments it
        /// and a back tap decrements it, each followed by a redraw.
        /// </summary>
        private int questionCount;
        /// <summary>
        /// The question whose type is MojoScore. It is removed from the drawn list and only stores
        /// the running score.
        /// </summary>
        private AppraisalQuestions aq_Score = new AppraisalQuestions();
        /// <summary>
        /// Answer row holding the score as a number string. It is null until loaded or until the
        /// first option is picked.
        /// </summary>
        private AppraisalAnswers aa_Score = new AppraisalAnswers();
        /// <summary>
        /// Root grid: row 0 holds the question stack, and row 1 holds either the Next frame or the
        /// Save/View Score frame.
        /// </summary>
        private Grid Page;
        /// <summary>
        /// Passed by the Next button and by the save chain's follow-up calls, so those saves never
        /// show the "Saved" alert.
        /// </summary>
        private bool b_HideWindow = true;
        private Label Role;
        private Frame bottomBtns;
        private Frame btn_Frame;
        private int i_LoggedInUser;
        private int me_EmployeeUser;
        /// <summary>
        /// Number of options across all multiple-selection questions. It is the denominator of the
        /// score percentage.
        /// </summary>
        private int total_QuestionTally;
        /// <summary>
        /// Increases each time a drawn option is shown as already picked. View Score may write it
        /// into aa_Score.
        /// </summary>
        private int total_QuestionsPicked;
        private ScrollView sv_Container = new ScrollView();
        private int testpick;
        /// <summary>
        /// Running count of picked options, kept in step with aa_Score.AnswerValue on each tap.
        /// </summary>
        private int i_Score;
        private Mojo mojoA;
        private Button NextQButton;
        private Grid g_Container;
        /// <summary>
        /// Set while an InsertUpdateAppraisalAnswer call is outstanding, so that a second
        /// SaveNextAnswer cannot send the same queue head twice.
        /// </summary>
        private bool b_SaveInProgress;
        /// <summary>
        /// Set by Save &amp; Submit so the empty-queue branch of SaveNextAnswer does not overwrite
        /// the submitted status with an "Edited by" status.
        /// </summary>
        private bool b_Submitted;
        #endregion

        /// <summary>
        /// me_Pick, me_Name, Position and Site only feed the header labels and fields. ViewMojo
        /// only picks the page title, and the page's data comes from the remote calls started at
        /// the end.
        /// </summary>
        public MojoQuestion(DataManager dataManager, int me_Pick, string me_Name, string Position, string Site, AppraisalAssignView aav_Current, bool ViewMojo) : base(false)
        {
            NavigationPage.SetHasBackButton(this, false);
            this.DataManager = dataManager;
            if (ViewMojo)
            {
                this.Title = "View Mojo";
            }
            else
            {
                this.Title = "New Mojo";
            }

            me_EmployeeUser = me_Pick;
            sl = new StackLayout();
            apv = aav_Current;
            // Replaces the hidden back button set above with the configured navbar option.
            NavigationPage.SetHasBackButton(this, this.DataManager.Options.ShowNavbarButtons);
            NavigationPage.SetHasNavigationBar(this, this.DataManager.Options.ShowNavBarMenu);
            Mojo mojo_Remember = new Mojo(DataManager);

            Label Title = new Label
            {
                Text = me_Name,
                HorizontalOptions = LayoutOptions.Center,
                FontSize = this.DataManager.Options.SmallTextSize
            };

            Role = new Label
            {
                Text = "", 
                HorizontalOptions = LayoutOptions.Center,
                FontSize = this.DataManager.Options.SmallTextSize
            };
            // Builds "Position, Site", or just the site when no position is given.
            if (!String.IsNullOrWhiteSpace(Position)) { Role.Text += (Position + ", "); }
            Role.Text += Site;

            Frame frm_title = new Frame
            {
                Content = Title,
                HasShadow = false,
                Padding = new Thickness(0, 15, 0, 10)
            };

            Frame frm_role = new Frame
            {
                Content = Role,
                HasShadow = false,
                Padding = new Thickness(0, 0, 0, 10)
            };

            //Add to stackpanel
            sl.Children.Add(frm_title);
            sl.Children.Add(frm_role);

            // Two equal star columns, so Save and View Score each take half the width.
            Grid g_Buttons = new Grid();
            g_Buttons.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength((float)1, GridUnitType.Star) });
            g_Buttons.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength((float)1, GridUnitType.Star) });

            Button btn_Save = new Button
            {
                Text = "Save & Submit",
                BorderRadius = 0,
                HeightRequest = 65,
                BorderWidth = 1,
                BorderColor = Color.FromHex("3874CE"),
                TextColor = Color.FromHex("3874CE"),
            };
            
            // A completed appraisal turns the Save button into a plain exit. The click handler
            // tells the two cases apart by comparing this text.
            if (apv.AppraisalStatus == "Complete")
            {
                btn_Save.Text = "Main Menu";
            }
            btn_Save.Clicked += async (sender, e) =>
            {
                // DisplayAlert returns true for the accept button, which here is "No". A true
                // result means the user declined, so the handler returns without saving.
                var answer = await DisplayAlert("Notice", "Are you sure you want to Save & Exit?", "No", "Yes");

                if (answer)
                    return;

                if (btn_Save.Text == "Save & Submit")
                {
                    b_Submitted = true;
                    // Sends any queued answers with the alert allowed, before the status call
                    // below. Neither call is awaited before the page pops.
                    SaveNextAnswer(false);
                    // When the viewer is the employee, submitting completes the appraisal.
                    // Otherwise the viewer is treated as the manager and the appraisal passes to
                    // the employee as "Awaiting Employee".
                    if (aav_Current.EmployeeMultiUserId == this.DataManager.MultiUser.MultiUserId)
                    {
                        this.DataManager.DataAccess.CallProcedure(this.DataManager.SessionId, "UpdateAppraisalStatus", new List<Param>()
                        { new Param("AmendId", this.DataManager.MultiUser.MultiUserId ), new Param("AppraisalAssignId",apv.AppraisalAssignId), new Param("Status", "Complete") }, UpdateAppraisalStatusCompleted);
                    }
                    else
                    {
                        this.DataManager.DataAccess.CallProcedure(this.DataManager.SessionId, "UpdateAppraisalStatus", new List<Param>()
                       { new Param("AmendId", this.DataManager.MultiUser.MultiUserId ), new Param("AppraisalAssignId",apv.AppraisalAssignId), new Param("Status", "Awaiting Employee") }, UpdateAppraisalStatusCompleted);
                    }
                }

                // Also reached for the "Main Menu" case, which only leaves the page.
                await Navigation.PopToRootAsync();
            };

            Button btn_Download = new Button
            {
                Text = "Download PDF",
                BorderRadius = 0,
                HeightRequest = 65,
                BorderWidth = 1,
                BorderColor = Color.FromHex("3874CE"),
                TextColor = Color.FromHex("3874CE"),
            };
            btn_Download.Clicked += Btn_DownloadPDF_Clicked;

            Button btn_ViewSource = new Button
            {
                Text = "View Score",
                BorderRadius = 0,
                HeightRequest = 65,
                BorderWidth = 1,
                BorderColor = Color.FromHex("3874CE"),
                TextColor = Color.FromHex("3874CE"),
            };
            btn_ViewSource.Clicked += Btn_ViewSource_Clicked;

            g_Buttons.Children.Add(btn_Save, 0, 0);
            g_Buttons.Children.Add(btn_ViewSource, 1, 0);

            //Bottom buttons
            //NEXT QUESTION
            NextQButton = new Button
            {
                Text = "Next",
                WidthRequest = 300,
                BorderRadius = 1,
                HeightRequest = 45,
                BorderWidth = 1,
                BackgroundColor = Color.Transparent,
                BorderColor = Color.FromHex("3874CE"),
                TextColor = Color.FromHex("3874CE"),
            };
            // Moves to the next question, then flushes queued answers silently because the
            // b_HideWindow field is true.
            NextQButton.Clicked += (sender, e) =>
            {
                questionCount = questionCount + 1;
                // DrawQuestions appends a new header and scroll view to sl, so the old pair must
                // be removed first or both questions would stack.
                sl.Children.Remove(g_Container);
                sl.Children.Remove(sv_Container);
                DrawQuestions();
                SaveNextAnswer(b_HideWindow);
            };

            btn_Frame = new Frame
            {
                Content = NextQButton,
                HasShadow = false,
                Padding = new Thickness(20, 10, 20, 5)
            };

            bottomBtns = new Frame
            {
                HasShadow = false,
                Padding = new Thickness(20, 10, 20, 5),
                Content = g_Buttons
            };

            // A single star row for content and a fixed 70-unit row that DrawQuestions fills with
            // one of the two button frames.
            Page = new Grid();
            Page.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength((float)1, GridUnitType.Star) });
            Page.RowDefinitions.Add(new RowDefinition { Height = new GridLength((float)1, GridUnitType.Star) });
            Page.RowDefinitions.Add(new RowDefinition { Height = new GridLength((float)70, GridUnitType.Absolute) });

            Page.Children.Add(sl, 0, 0);

            Page.BackgroundColor = this.DataManager.Options.PageBackground;
            Content = Page;

            // The sections result is not used for layout. Its callback only chains to the
            // questions call, which chains to the answers call, and that one finally draws.
            this.DataManager.DataAccess.CallProcedure(this.DataManager.SessionId, "GetAppraisalSections", new List<Param>() {
                new Param("AppraisalId", apv.AppraisalId),
                new Param("HtmlIntro", 1)
            }, GetAppraisalSectionsCompleted);


            // Runs independently of the section chain and fills the assignment lists.
            this.DataManager.DataAccess.CallProcedure(this.DataManager.SessionId, "GetAppraisalAssignView", new List<Param>() {
                new Param("MultiUserId", this.DataManager.MultiUser.MultiUserId),
                new Param("HtmlIntro", 1)
            }, GetAppraisalsCompleted);

        }

        private void Btn_DownloadPDF_Clicked(object sender, EventArgs e)
        {
        }

        /// <summary>
        /// Splits the full assignment list into those where the current user is the employee and
        /// those where they are the manager. It runs on the callback thread without marshalling,
        /// and any exception is swallowed.
        /// </summary>
        private void GetAppraisalsCompleted(IAsyncResult result)
        {
            try
            {
                l_Assigns = DataManager.DataAccess.GetList<AppraisalAssignView>(result);

                l_UserAssigns = l_Assigns.Where(w => w.EmployeeMultiUserId == DataManager.MultiUser.MultiUserId).ToList();

                l_StaffAssigns = l_Assigns.Where(w => w.ManagerMultiUserId == DataManager.MultiUser.MultiUserId).ToList();

                AppraisalAssignView apv_Update = l_Assigns.FirstOrDefault(f => f.ManagerMultiUserId == DataManager.MultiUser.MultiUserId);
            }
            catch (Exception e)
            {

            }
        }
        /// <summary>
        /// Reads the sections on the main thread and then requests the questions. Faults from
        /// either the outer or the inner step go to GenericFaultHandling.
        /// </summary>
        private void GetAppraisalSectionsCompleted(IAsyncResult result)
        {
            try
            {
                Device.BeginInvokeOnMainThread(() =>
                {
                    try
                    {
                        l_AppraisalSections = DataManager.DataAccess.GetList<AppraisalSections>(result);

                        this.DataManager.DataAccess.CallProcedure(this.DataManager.SessionId, "GetAppraisalQuestions", new List<Param>() {
                        new Param("AppraisalId", apv.AppraisalId),
                        new Param("HtmlDesc", 1),
                        new Param("IncludeLinked", 1),
                    }, GetAppraisalQuestionsCompleted);
                    }
                    catch (Exception exInner)
                    {
                        DataManager.GenericFaultHandling(exInner);
                    }
                });
            }
            catch (Exception ex)
            {
                DataManager.GenericFaultHandling(ex);
            }
        }
        /// <summary>
        /// Parses the questions off the main thread, then on the main thread resets to the first
        /// question and separates out the score question.
        /// </summary>
        private void GetAppraisalQuestionsCompleted(IAsyncResult result)
        {
            try
            {
                List<AppraisalQuestions> l_Questions = DataManager.DataAccess.GetList<AppraisalQuestions>(result);
                Device.BeginInvokeOnMainThread(() => {
                    questionCount = 0;

                    l_AppraisalQuestions = l_Questions;

                    // Kept aside so its answer can hold the running score.
                    aq_Score = l_AppraisalQuestions.FirstOrDefault(f => f.QuestionType == "MojoScore");

                    // Every question index used later refers to this filtered list, so the score
                    // question is never drawn.
                    l_AppraisalQuestions = l_AppraisalQuestions.Where(w => w.QuestionType != "MojoScore").ToList();

                    // Requested before the tally loop below, but its callback is what draws the
                    // first question.
                    DataManager.DataAccess.CallProcedure(DataManager.SessionId, "GetAppraisalAnswers", new List<Param>() {
                new Param("AppraisalAssignId", apv.AppraisalAssignId),
                new Param("Html", 1),
                new Param("IncludeLinked", 1)
            }, GetAppraisalAnswersCompleted);


                    //Calculates the amount of MCMS questions
                    foreach (AppraisalQuestions aq_CheckBoxes in l_AppraisalQuestions.Where(w => w.QuestionType == "MultipleChoiceMultipleSelection"))
                    {
                        // Counts each non-empty option. For example, "A;B;;C;" adds 3 to
                        // total_QuestionTally.
                        foreach (string s in aq_CheckBoxes.QuestionParameters.Split(new char[] { ';' }, StringSplitOptions.RemoveEmptyEntries).ToList())
                        {
                            total_QuestionTally++;
                        }
                    }
                });
            }
            catch (Exception ex)
            {
                DataManager.GenericFaultHandling(ex);
            }
        }

        /// <summary>
        /// Keeps all answers, loads the score record and i_Score, narrows the answers to this
        /// assignment, and then draws the first question.
        /// </summary>
        private void GetAppraisalAnswersCompleted(IAsyncResult result)
        {
            try
            {
                List<AppraisalAnswers> l_Answers = DataManager.DataAccess.GetList<AppraisalAnswers>(result);
                Device.BeginInvokeOnMainThread(() => {
                    l_AllAnswers = l_Answers;

                    // Matches on both question id and assignment so that a score from a linked
                    // assignment is not picked up.
                    aa_Score = l_AllAnswers.FirstOrDefault(f => f.AppraisalQuestionId == aq_Score.AppraisalQuestionId && f.AppraisalAssignId == apv.AppraisalAssignId);

                    if (aa_Score != null && aa_Score.AnswerValue != null)
                    {
                        // If the stored value is not a number, TryParse leaves i_Score at 0.
                        Int32.TryParse(aa_Score.AnswerValue, out i_Score);
                    }

                    l_AppraisalAnswers = l_AllAnswers.Where(w => w.AppraisalAssignId == apv.AppraisalAssignId).ToList();

                    DrawQuestions();
                });
            }
            catch (Exception ex)
            {
                DataManager.GenericFaultHandling(ex);
            }
        }

        /// <summary>
        /// Rebuilds the page for l_AppraisalQuestions[questionCount]. It draws a coloured header
        /// with the title and back arrow, one tappable row per option, and for a Text question the
        /// two comment editors and the Save/View Score buttons.
        /// </summary>
        private void DrawQuestions()
        {
            List<String> checkboxArray = new List<string>();
            // Options come from QuestionParameters split on ';' with empty entries dropped. For
            // example, "Punctual;Tidy;" gives two rows.
            List<String> paramList = l_AppraisalQuestions[questionCount].QuestionParameters.Split(new char[] { ';' }, StringSplitOptions.RemoveEmptyEntries).ToList();
            TapGestureRecognizer forms_TapRecognizer = new TapGestureRecognizer();

            if(g_Container != null)
            {
                // Detaches the previous header's children before a new grid replaces the
                // reference.
                g_Container.Children.Clear();
            }
            g_Container = new Grid();
            g_Container.BackgroundColor = Color.FromHex("3874CE");
            g_Container.Padding = new Thickness(5, 10, 5, 10);

            g_Container.RowDefinitions.Add(new RowDefinition { Height = new GridLength(40, GridUnitType.Absolute) });

            #region button area
            string s_Title = l_AppraisalQuestions[questionCount].Title;
            if (s_Title.Contains("-"))
            {
                // Breaks "Area - Detail" into two lines. A hyphen without surrounding spaces
                // passes the check but leaves the text unchanged.
                s_Title = s_Title.Replace(" - ", "\r\n");
            }
            Label label_Title = new Label() { Text = s_Title, HorizontalOptions = LayoutOptions.Center, VerticalOptions = LayoutOptions.Center, FontSize = this.DataManager.Options.PrimaryTextSize - 1, TextColor = Color.White, HorizontalTextAlignment = TextAlignment.Center };
            g_Container.Children.Add(label_Title, 0, 0);

            //Back Arrow Button
            Image backArrow = new Image { Source = ImageSource.FromResource("Bravatec.Xamarin.Shell.Images.navigation_arrow.png"), HorizontalOptions = LayoutOptions.Start, VerticalOptions = LayoutOptions.Center, HeightRequest = 45 };

            // The first question has no back arrow. The arrow shares the title's cell and sits at
            // the start edge.
            if(questionCount != 0)
                g_Container.Children.Add(backArrow, 0, 0);

            
            #endregion

            sl.Children.Add(g_Container);

            //Body - Start
            StackLayout sl_Body = new StackLayout
            {
                Padding = new Thickness(10, 20, 10, 20),
                Spacing = 20
            };

            var stackTapRecognizer = new TapGestureRecognizer();

            // Shared by every option row of this draw. Each tap sets it from the new button colour
            // before it is read.
            bool b_AddAnswer = false;
            stackTapRecognizer.Tapped += (sender, e) => {
            // handle the tap
                StackLayout sl = (StackLayout)sender;
                // Each option row holds exactly one Button and one Label, so the first match of
                // each type name is the pair for the tapped row.
                Label label = (Label)(sl.Children.First(f => f.GetType().ToString().EndsWith("Label")));
                Button button = (Button)(sl.Children.First(f => f.GetType().ToString().EndsWith("Button")));
                String s_MCMS = label.Text;

                // A gray button means the option is selected, so each tap toggles between gray and
                // white.
                if (button.BackgroundColor != Color.Gray)
                {
                    button.BackgroundColor = Color.Gray;
                    b_AddAnswer = true;
                }
                else
                {
                    button.BackgroundColor = Color.White;
                    b_AddAnswer = false;
                }

                //Count the question
                AppraisalAnswers aa_Update = new AppraisalAnswers();
                // The queued copy is checked first so repeated taps build on the unsaved value.
                // The row's ClassId carries the question id as a string.
                aa_Update = l_UpdatedAppraisalAnswers.FirstOrDefault(f => f.AppraisalQuestionId.ToString() == sl.ClassId && f.AppraisalAssignId == apv.AppraisalAssignId);

                if (aa_Update == null)
                {
                    aa_Update = l_AppraisalAnswers.FirstOrDefault(f => f.AppraisalQuestionId.ToString() == sl.ClassId && f.AppraisalAssignId == apv.AppraisalAssignId);
                }

                // With no queued or loaded answer, a fresh row with id 0 is created, which tells
                // the save procedure it is new.
                if (aa_Update == null)
                {
                    aa_Update = new AppraisalAnswers
                    {
                        AppraisalAnswerId = 0,
                        AppraisalAssignId = apv.AppraisalAssignId,
                        AppraisalQuestionId = Convert.ToInt32(sl.ClassId),
                        MultiUserId = DataManager.MultiUser.MultiUserId,
                        AnswerOveridden = 0,
                        Comments = "",
                        AnswerValue = ""
                    };
                };

                List<String> answerArray = aa_Update.AnswerValue.Split(new char[] { ';' }, StringSplitOptions.RemoveEmptyEntries).ToList();

                if (b_AddAnswer)
                {
                    // Appends the option with its separator. For example, "Punctual;" becomes
                    // "Punctual;Tidy;".
                    aa_Update.AnswerValue += (s_MCMS + ";");

                    if (aa_Score != null)
                    {

                        // Re-reads the stored score before adding one, so i_Score follows the
                        // record. For example, "4" becomes 5 and is stored as "5".
                        if (aa_Score.AnswerValue != null)
                            Int32.TryParse(aa_Score.AnswerValue, out i_Score);

                        i_Score = i_Score + 1;
                        aa_Score.AnswerValue = i_Score.ToString();
                    }
                    else
                    {
                        // The first pick with no score record creates one tied to the MojoScore
                        // question, starting at 1.
                        i_Score = 1;
                        aa_Score = new AppraisalAnswers
                        {
                            AppraisalAnswerId = 0,
                            AppraisalAssignId = apv.AppraisalAssignId,
                            AppraisalQuestionId = aq_Score.AppraisalQuestionId,
                            MultiUserId = DataManager.MultiUser.MultiUserId,
                            AnswerOveridden = 0,
                            Comments = "",
                            AnswerValue = "1"
                        };
                    }
                }
                else
                {
                    // Removes the option text and its trailing ';'. For example, "Punctual;Tidy;"
                    // becomes "Punctual;".
                    aa_Update.AnswerValue = aa_Update.AnswerValue.Replace((s_MCMS + ";"), "");

                    // When there is no score record, a deselect leaves the score as it is.
                    if (aa_Score != null)
                    {
                        if (aa_Score.AnswerValue != null)
                            Int32.TryParse(aa_Score.AnswerValue, out i_Score);

                        i_Score = i_Score - 1;
                        aa_Score.AnswerValue = i_Score.ToString();
                    }
                }
                // Both the option answer and the score are queued. A second tap on the same
                // question updates the queued entries in place.
                AddToUpdateAppraisalAnswersList(aa_Update);
                AddToUpdateAppraisalAnswersList(aa_Score);
            };


            // The saved answer for this question decides which options start gray.
            AppraisalAnswers aa_Update1 = l_AppraisalAnswers.FirstOrDefault(f => f.AppraisalQuestionId == l_AppraisalQuestions[questionCount].AppraisalQuestionId && f.AppraisalAssignId == apv.AppraisalAssignId);


            foreach (String s_Clickables in paramList)
            {

                // The question id in ClassId lets the shared tap handler find the answer to
                // change.
                StackLayout sl_Option = new StackLayout
                {
                    ClassId = l_AppraisalQuestions[questionCount].AppraisalQuestionId.ToString(),
                    Orientation = StackOrientation.Horizontal,
                    Spacing = 15,
                    BackgroundColor = Color.Transparent
                };

                Label label_Option = new Label
                {
                    TextColor = Color.Black,
                    Opacity = 100,
                    Text = s_Clickables,
                    FontSize = this.DataManager.Options.SmallTextSize,
                    VerticalOptions = LayoutOptions.Center
                };
                Button button_Option = new Button
                {
                    WidthRequest = 25,
                    ClassId = label_Option.Text,
                    HeightRequest = 25,
                    BorderWidth = 2,
                    BorderRadius = 12,
                    BackgroundColor = Color.White,
                    BorderColor = Color.Gray,
                    VerticalOptions = LayoutOptions.Center
                };
                if (aa_Update1 != null)
                {
                    checkboxArray = aa_Update1.AnswerValue.Split(new char[] { ';' }, StringSplitOptions.RemoveEmptyEntries).ToList();

                    foreach (String c_Check in checkboxArray)
                    {
                        // An option counts as picked when any stored entry contains its text.
                        if (c_Check.Contains(s_Clickables))
                        {
                            button_Option.BackgroundColor = Color.Gray;

                            // These counters increase on every draw of a picked option, including
                            // redraws after going back.
                            total_QuestionsPicked++;
                            testpick++;
                            break;
                        }
                    }
                }

                sl_Option.Children.Add(button_Option);
                sl_Option.Children.Add(label_Option);
                sl_Body.Children.Add(sl_Option);

                // Options can be tapped only while the appraisal is not complete and the viewer is
                // not the employee, so the employee sees them read-only.
                if (apv.AppraisalStatus != "Complete" && apv.EmployeeMultiUserId != this.DataManager.MultiUser.MultiUserId)
                    sl_Option.GestureRecognizers.Add(stackTapRecognizer);

            }

            //Scroll viewer that contains all the MCMS questions
            sv_Container = new ScrollView();
            sv_Container.Content = sl_Body;

            // Back navigation. The redraw is posted to the main thread, and on the first question
            // the tap does nothing because the index is already 0.
            forms_TapRecognizer.Tapped += (sender, e) => {

                Device.BeginInvokeOnMainThread(() => {
                    if (questionCount != 0)
                    {

                        if (Device.OS == TargetPlatform.iOS)
                        {
                            backArrow.GestureRecognizers.Clear();
                        }

                        questionCount = questionCount - 1;
                        sl.Children.Remove(g_Container);
                        sl.Children.Remove(sv_Container);
                        DrawQuestions();
                    }
                });
            };

            label_Title.GestureRecognizers.Add(forms_TapRecognizer);
            backArrow.GestureRecognizers.Add(forms_TapRecognizer);
            // The whole header is tappable, so a tap on the title or background also goes back.
            g_Container.GestureRecognizers.Add(forms_TapRecognizer);

            // Choice questions show the Next button in row 1. The Text question swaps it for the
            // Save/View Score frame.
            if (l_AppraisalQuestions[questionCount].QuestionType != "Text")
            {
                Page.Children.Add(btn_Frame, 0, 1);
                Page.Children.Remove(bottomBtns);
            }
            else
            {
                Grid g_Status = new Grid();

                Grid g_Text = new Grid();
                g_Text.RowDefinitions.Add(new RowDefinition { Height = new GridLength((float)20, GridUnitType.Absolute) });
                g_Text.RowDefinitions.Add(new RowDefinition { Height = new GridLength((float)1, GridUnitType.Star) });
                g_Text.RowDefinitions.Add(new RowDefinition { Height = new GridLength((float)20, GridUnitType.Absolute) });
                g_Text.RowDefinitions.Add(new RowDefinition { Height = new GridLength((float)1, GridUnitType.Star) });

                // Both editors start read-only. ClassId "Man" or "Emp" tells
                // GeneralFeedback_TextChanged whose comment the edit belongs to.
                Editor ManagerFeedback = new Editor { IsEnabled = false, ClassId = "Man", BackgroundColor = Color.FromHex("f1f1f2"), HeightRequest = 200 };
                Editor EmployeeFeedback = new Editor { IsEnabled = false, ClassId = "Emp", BackgroundColor = Color.FromHex("f1f1f2"), HeightRequest = 200 };

                // Focusing the lower manager box scrolls down by the editor's height, and focusing
                // the employee box scrolls back to the top.
                ManagerFeedback.Focused += (sender, e) =>  {
                    sv_Container.ScrollToAsync(0, ManagerFeedback.Height, false);
                };

                EmployeeFeedback.Focused += (sender, e) => {
                    sv_Container.ScrollToAsync(0, 0, false);
                };

                // A status naming Employee, such as "Awaiting Employee", unlocks the employee box.
                // A status naming Manager unlocks the manager box. Any other status, such as
                // "Complete", leaves both read-only.
                if (apv.AppraisalStatus.Contains("Employee"))
                {
                    EmployeeFeedback.IsEnabled = true;
                }
                else if (apv.AppraisalStatus.Contains("Manager"))
                {
                    ManagerFeedback.IsEnabled = true;
                }

                g_Text.Children.Add(new Label { Text = "Employee Comments", FontSize = this.DataManager.Options.PrimaryTextSize }, 0, 0);
                g_Text.Children.Add(EmployeeFeedback, 0, 1);
                g_Text.Children.Add(new Label { Text = "Manager Comments", FontSize = this.DataManager.Options.PrimaryTextSize }, 0, 2);
                g_Text.Children.Add(ManagerFeedback, 0, 3);

                g_Status.Children.Add(g_Text);
                sl_Body.Children.Add(g_Status);

                Page.Children.Add(bottomBtns, 0, 1);
                Page.Children.Remove(btn_Frame);

                // Uses the first Text question in the list, whatever the current index is.
                AppraisalQuestions aq_Feedback = l_AppraisalQuestions.FirstOrDefault(f => f.QuestionType == "Text");

                // Each party's comment is the answer row for the feedback question with that
                // party's user id.
                AppraisalAnswers aa_Employee = l_AppraisalAnswers.FirstOrDefault(f => f.AppraisalQuestionId == aq_Feedback.AppraisalQuestionId && f.MultiUserId == apv.EmployeeMultiUserId);

                AppraisalAnswers aa_Manager = l_AppraisalAnswers.FirstOrDefault(f => f.AppraisalQuestionId == aq_Feedback.AppraisalQuestionId && f.MultiUserId == apv.ManagerMultiUserId);

                if (aa_Employee != null)
                {
                    EmployeeFeedback.Text = aa_Employee.Comments;
                }
                if (aa_Manager != null)
                {
                    ManagerFeedback.Text = aa_Manager.Comments;
                }

                // The handlers are attached after the saved text is loaded, so filling the editors
                // does not queue an unchanged answer.
                EmployeeFeedback.TextChanged += GeneralFeedback_TextChanged;
                ManagerFeedback.TextChanged += GeneralFeedback_TextChanged;

            }

            sl.Children.Add(sv_Container);
        }

        /// <summary>
        /// Reads the entries at odd indexes as integers, because the loop's test and its body each
        /// advance i. For a count of 4 it reads list[1] and list[3], and then the test 4 &lt; 4
        /// stops it.
        /// </summary>
        public System.Collections.Generic.List<int> FindTotalQuestionCount(List<string> list)
        {
            List<int> totalAnswer = new List<int>();
            int i = 0;
            while (i++ < list.Count)
            {

                totalAnswer.Add(Convert.ToInt32(list[i]));
                i++;
            }
            return totalAnswer;
        }

        /// <summary>
        /// Turns an edit in either comment box into a queued answer for the Text question, keyed by
        /// the owner of that box.
        /// </summary>
        private void GeneralFeedback_TextChanged(object sender, TextChangedEventArgs e)
        {
            Editor ed_Status = (Editor)sender;

            AppraisalQuestions aq_Feedback = l_AppraisalQuestions.FirstOrDefault(f => f.QuestionType == "Text");

            if (aq_Feedback != null)
            {
                // The manager's id is used for the "Man" box and the employee's id for any other
                // box.
                Int32 UserId = ed_Status.ClassId == "Man" ? apv.ManagerMultiUserId : apv.EmployeeMultiUserId;

                AppraisalAnswers aa_Update = new AppraisalAnswers();
                // As with option taps, the queued copy comes first, then the loaded answer, and
                // only then a new row with id 0.
                aa_Update = l_UpdatedAppraisalAnswers.FirstOrDefault(f => f.AppraisalQuestionId == aq_Feedback.AppraisalQuestionId && f.AppraisalAssignId == apv.AppraisalAssignId && f.MultiUserId == UserId);

                if (aa_Update == null)
                {
                    aa_Update = l_AppraisalAnswers.FirstOrDefault(f => f.AppraisalQuestionId == aq_Feedback.AppraisalQuestionId && f.AppraisalAssignId == apv.AppraisalAssignId && f.MultiUserId == UserId);
                }

                if (aa_Update == null)
                {
                    aa_Update = new AppraisalAnswers
                    {
                        AppraisalAnswerId = 0,
                        AppraisalAssignId = apv.AppraisalAssignId,
                        AppraisalQuestionId = aq_Feedback.AppraisalQuestionId,
                        MultiUserId = UserId,
                        AnswerOveridden = 0,
                        Comments = ed_Status.Text,
                        AnswerValue = ""
                    };
                };

                // The whole editor text replaces the comment, so each keystroke leaves one
                // up-to-date queued entry.
                aa_Update.Comments = ed_Status.Text;
                AddToUpdateAppraisalAnswersList(aa_Update);

            }
        }

        /// <summary>
        /// Keeps at most one queued entry per question id and user id. A null argument is ignored,
        /// which covers a missing score record.
        /// </summary>
        internal void AddToUpdateAppraisalAnswersList(AppraisalAnswers aa_Update)
        {
            if(aa_Update != null)
            {
                if (l_UpdatedAppraisalAnswers.Count(c => c.AppraisalQuestionId == aa_Update.AppraisalQuestionId && c.MultiUserId == aa_Update.MultiUserId) == 0)
                {
                    l_UpdatedAppraisalAnswers.Add(aa_Update);
                }
                else
                {
                    // A later change to the same key copies AnswerValue and Comments onto the
                    // existing entry. Other fields, such as AppraisalAnswerId, stay as first
                    // queued.
                    var item = l_UpdatedAppraisalAnswers.First(f => f.AppraisalQuestionId == aa_Update.AppraisalQuestionId && f.MultiUserId == aa_Update.MultiUserId);
                    item.AnswerValue = aa_Update.AnswerValue;
                    item.Comments = aa_Update.Comments;
                }
            }
        }

        /// <summary>
        /// Reconciles the score record with the pick counters, then shows the score as a percentage
        /// of all options. Pass is 85% or more.
        /// </summary>
        private async void Btn_ViewSource_Clicked(object sender, EventArgs e)
        {
            // If the record agrees with i_Score, the record resets total_QuestionsPicked.
            // Otherwise the record is overwritten with total_QuestionsPicked and queued.
            if (aa_Score != null && aa_Score.AnswerValue == i_Score.ToString())
            {
                Int32.TryParse(aa_Score.AnswerValue, out total_QuestionsPicked);
            }
            else if(aa_Score != null)
            {
                aa_Score.AnswerValue = total_QuestionsPicked.ToString();
                AddToUpdateAppraisalAnswersList(aa_Score);
            }

            double d_Teste = 0;
            // For example, 17 of 20 gives 85.0 (pass) and 16 of 20 gives 80.0 (fail). With a zero
            // tally, the double division gives NaN for a zero score (fail) and Infinity otherwise
            // (pass).
            d_Teste = (i_Score * 100.0) / total_QuestionTally;
            d_Teste = Math.Round(d_Teste, 2);

            // The employee sees the manager's tally first and the verdict only after choosing "See
            // Results". Anyone else sees the tally and the verdict in one alert.
            if (apv.EmployeeMultiUserId == this.DataManager.MultiUser.MultiUserId)
            {
                
                if (await DisplayAlert("Tally", "Your manager has checked " + i_Score + " out of " + total_QuestionTally, "See Results", "Back"))
                {

                    if (d_Teste >= 85)
                    {
                        await DisplayAlert("Congratulations", "You have passed your mojo, with a score of " + d_Teste + "%. For further feedback, please speak to your manager", "OK");
                    }
                    else
                    {
                        await DisplayAlert("Failed", "You have a mojo score of " + d_Teste + "%. Please speak to your manager for further feedback and information on how you can improve your score for next time.", "OK");
                    }
                }
            }
            else
            {
                if (d_Teste >= 85)
                {
                    await DisplayAlert("Tally", "You have checked " + i_Score + " out of " + total_QuestionTally + "\n\n" + d_Teste + "% (Pass)", "Back");
                }
                else
                {
                    await DisplayAlert("Tally", "You have checked " + i_Score + " out of " + total_QuestionTally + "\n\n" + d_Teste + "% (Fail)", "Back");
                }
            }
        }

        /// <summary>
        /// Sends only the head of the pending queue, and SaveAppraisalAnswersCompleted calls back
        /// here for the next one. With nothing pending, it may mark the appraisal edited and show
        /// the "Saved" alert.
        /// </summary>
        private void SaveNextAnswer(bool b_HideWindow)
        {
            if (l_UpdatedAppraisalAnswers.Count > 0)
            {
                // An outstanding save will continue the chain itself, so a second call just
                // returns.
                if (b_SaveInProgress)
                    return;
                b_SaveInProgress = true;
                AppraisalAnswers aa_Start = l_UpdatedAppraisalAnswers[0];

                this.DataManager.DataAccess.CallProcedure(this.DataManager.SessionId, "InsertUpdateAppraisalAnswer", new List<Param>()
                { new Param("AmendId", this.DataManager.MultiUser.MultiUserId ),
                  new Param("AppraisalAnswerId",  aa_Start.AppraisalAnswerId),
                  new Param("AppraisalQuestionId",  aa_Start.AppraisalQuestionId),
                  new Param("MultiUserId",  aa_Start.MultiUserId),
                  new Param("AppraisalAssignId",  aa_Start.AppraisalAssignId),
                  new Param("AnswerValue",  aa_Start.AnswerValue),
                  new Param("Comments",  aa_Start.Comments),
                  new Param("AnswerOveridden", aa_Start.AnswerOveridden) }, SaveAppraisalAnswersCompleted);
            }
            else
            {
                //Update appraisal assign if needed
                if (!b_Submitted && apv.AppraisalStatus.Contains("Awaiting"))
                {
                    // Maps "Awaiting Employee" to "Edited by Employee" and any status containing
                    // both "Awaiting" and "Manager" to "Edited by Manager".
                    string s_Status = "Edited by Employee";
                    if (apv.AppraisalStatus.Contains("Manager"))
                    {
                        s_Status = "Edited by Manager";
                    }
                    // Updated locally so later empty-queue calls no longer match "Awaiting" and do
                    // not send the status again.
                    apv.AppraisalStatus = s_Status;

                    this.DataManager.DataAccess.CallProcedure(this.DataManager.SessionId, "UpdateAppraisalStatus", new List<Param>()
                    { new Param("AmendId", this.DataManager.MultiUser.MultiUserId ), new Param("AppraisalAssignId",apv.AppraisalAssignId), new Param("Status", s_Status) }, UpdateAppraisalAssignCompleted);
                }

                Device.BeginInvokeOnMainThread(() => {
                    // The parameter shadows the field. A chained call passes the field, which is
                    // true, so the alert shows only when the queue was already empty on the
                    // caller's own call.
                    if (!b_HideWindow)
                    {
                        DisplayAlert("Saved", "Appraisal answers saved", "OK");
                    }
                });
            }
        }

        /// <summary>
        /// Completes one queued save. It stamps the server's answer id on the queue head, copies
        /// the head into the loaded answers, removes it, and sends the next.
        /// </summary>
        private void SaveAppraisalAnswersCompleted(IAsyncResult result)
        {
            // Cleared before anything else so the chained SaveNextAnswer below can send the next
            // entry.
            b_SaveInProgress = false;
            try
            {
                List<IdObj> liao_Ids = DataManager.DataAccess.GetList<IdObj>(result);

                // If the server returns no id, the head stays queued and the chain stops until
                // another SaveNextAnswer call.
                if (liao_Ids.Count >= 1 && l_UpdatedAppraisalAnswers.Count >= 1)
                {
                    Int32 i_AnswerId = liao_Ids[0].Id;

                    AppraisalAnswers aa_Update = l_UpdatedAppraisalAnswers[0];
                    aa_Update.AppraisalAnswerId = i_AnswerId;

                    // A new answer (id 0) gets its server id here and, finding no match, is added
                    // to the loaded list so later lookups see it.
                    AppraisalAnswers aa_Remove = l_AppraisalAnswers.FirstOrDefault(f => f.AppraisalAnswerId == i_AnswerId);

                    if (aa_Remove != null)
                    {
                        aa_Remove.AnswerOveridden = aa_Update.AnswerOveridden;
                        aa_Remove.AnswerValue = aa_Update.AnswerValue;
                        aa_Remove.AppraisalAssignId = aa_Update.AppraisalAssignId;
                        aa_Remove.AppraisalQuestionId = aa_Update.AppraisalQuestionId;
                        aa_Remove.Comments = aa_Update.Comments;
                        aa_Remove.MultiUserId = aa_Update.MultiUserId;
                    }
                    else
                    {
                        l_AppraisalAnswers.Add(aa_Update);
                    }

                    // Removed only after success, so the next call sends the following entry.
                    l_UpdatedAppraisalAnswers.RemoveAt(0);

                    SaveNextAnswer(b_HideWindow);
                }
            }
            catch (Exception ex)
            {
                DataManager.GenericFaultHandling(ex);
            }
        }

        private void UpdateAppraisalAssignCompleted(IAsyncResult result)
        {
            try
            {
                StringResult sr_Result = DataManager.DataAccess.GetObject<StringResult>(result);
            }
            catch (Exception ex)
            {
                DataManager.GenericFaultHandling(ex);
            }
        }

        /// <summary>
        /// Reports that the submit status was written. The alert is posted to the main thread
        /// because the callback may arrive on another thread.
        /// </summary>
        private void UpdateAppraisalStatusCompleted(IAsyncResult result)
        {
            try
            {
                StringResult sr_Result = DataManager.DataAccess.GetObject<StringResult>(result);

                Device.BeginInvokeOnMainThread(() => {
                    DisplayAlert("Submitted", "Mojo submitted", "OK");
                });
            }
            catch (Exception ex)
            {
                DataManager.GenericFaultHandling(ex);
            }
        }
    }

}
