/*
 * Builds the appraisal page's questions and keeps their answers in step with the user's taps.
 * DrawPage merges the queued edits in l_UpdatedAppraisalAnswers into the loaded
 * l_AppraisalAnswers, then draws the section question by question. DrawQuestion picks a talent
 * grid, objectives (DrawObjectives) or one row per side (DrawSide, whose control comes from
 * DrawAnswer). Each edit goes through AddToUpdateAppraisalAnswersList, and every answer lookup
 * tries that queue before the loaded list. UpdateNumberRatingAverage averages the number answers
 * of other questions into a row of option buttons per side. The methods share class fields: sl as
 * the drawing target, the star rows, a_StarAverages and the b_EmployeeEdit and b_ManagerEdit
 * flags, which gate every change.
 */
using Bravatec.Xamarin.Forms;
using Bravatec.Xamarin.Forms.Menu;
using FFImageLoading.Cache;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Xamarin.Forms;

namespace Bravatec.Xamarin.Shell
{
    public partial class AppraisalsContent : MenuContainerPage
    {
        /// <summary>
        /// Averages the employee's and the manager's integer answers to the questions whose ids are
        /// listed in aq's last parameter. It draws a row of option buttons per side once, shows and
        /// records the average or a value chosen to override it, and passes the shown values to
        /// SetNumberRatingSources. aa_EmpRating and aa_ManRating may be null; the click handlers
        /// capture them, and may create them later.
        /// </summary>
        private void UpdateNumberRatingAverage(AppraisalQuestions aq, AppraisalAnswers aa_EmpRating, AppraisalAnswers aa_ManRating)
            {
                // The popup flag is a fixed prefix of 24 characters. Once it is cut off,
                // sa_Parameters[i] below is the i-th option's own parameter.
                var s_AdjustedParameters = aq.QuestionParameters;
                if (s_AdjustedParameters.StartsWith("DescriptionInPopup:true;")) {
                    s_AdjustedParameters = s_AdjustedParameters.Substring(24);
                }

                string[] sa_Parameters;
                // Empty entries are dropped, so a trailing ';' adds nothing. A parameter string
                // with no entries at all makes Last() throw.
                sa_Parameters = s_AdjustedParameters.Split(new char[] { Convert.ToChar(";") },StringSplitOptions.RemoveEmptyEntries);
                string[] sa_NumberRatings;
                // The last ';' entry is a comma list of question ids. For a last parameter of
                // "12,15", sa_NumberRatings is {"12","15"}.
                sa_NumberRatings = sa_Parameters.Last().Split(new char[] { Convert.ToChar(",") }, StringSplitOptions.RemoveEmptyEntries);
                List<int> li_EmpAnswers = new List<int>();
                List<int> li_ManAnswers = new List<int>();
                int i_Options = 0;

                List<string> l_Options = new List<string>();

                foreach (var item in sa_NumberRatings)
                {
                    // Entries starting with "StartingNo" are left out of l_Options, which counts
                    // the listed ids that are compared with the answer counts further down.
                    if (!item.StartsWith("StartingNo"))
                    {
                        l_Options.Add(item);
                    }
                }

                List<string> l_TempComplexOptions = new List<string>();
                // With no ids listed, nothing is averaged and both averages stay 0.
                if(l_Options.Count > 0)
                {
                    // Every loaded question is checked in list order, matched by comparing its id
                    // as a string with the listed entries.
                    foreach (var aq_NR in l_AppraisalQuestions)
                    {
                        //Now go through the numbers and get average 
                        if (sa_NumberRatings.Contains(aq_NR.AppraisalQuestionId.ToString())) //question id defined as number
                        {
                            // A queued edit wins over the loaded answer, so an answer changed on
                            // this page but not yet saved is the one averaged.
                            var aa_EmployeeNumberAnswer = l_UpdatedAppraisalAnswers.FirstOrDefault(f => f.AppraisalQuestionId == aq_NR.AppraisalQuestionId && f.MultiUserId == aav_Assign.EmployeeMultiUserId);
                            if (aa_EmployeeNumberAnswer == null)
                            {
                                aa_EmployeeNumberAnswer = l_AppraisalAnswers.FirstOrDefault(f => f.AppraisalQuestionId == aq_NR.AppraisalQuestionId && f.MultiUserId == aav_Assign.EmployeeMultiUserId);
                            }
                            // A missing or non-integer answer counts as 0 and still enters the
                            // average. Answers of 4 and none give (4+0)/2 = 2.
                            var i_addEmp = 0;
                            if (aa_EmployeeNumberAnswer != null)
                            {
                                Int32.TryParse(aa_EmployeeNumberAnswer.AnswerValue, out i_addEmp);
                            }
                            li_EmpAnswers.Add(i_addEmp);

                            // On the manager side this takes the first answer from any user other
                            // than the employee; it is not matched on ManagerAnswerMuid.
                            var aa_ManagerNumberAnswer = l_UpdatedAppraisalAnswers.FirstOrDefault(f => f.AppraisalQuestionId == aq_NR.AppraisalQuestionId && f.MultiUserId != aav_Assign.EmployeeMultiUserId);
                            if (aa_ManagerNumberAnswer == null)
                            {
                                aa_ManagerNumberAnswer = l_AppraisalAnswers.FirstOrDefault(f => f.AppraisalQuestionId == aq_NR.AppraisalQuestionId && f.MultiUserId != aav_Assign.EmployeeMultiUserId);
                            }

                            var i_addMan = 0;
                            if (aa_ManagerNumberAnswer != null)
                            {
                                Int32.TryParse(aa_ManagerNumberAnswer.AnswerValue, out i_addMan);
                            }
                            li_ManAnswers.Add(i_addMan);

                            // l_TempComplexOptions ends up holding the "Option" parameters of the
                            // last matching question. i_Options keeps the largest such count, and
                            // that many buttons are drawn.
                            l_TempComplexOptions = aq_NR.QuestionParameters.Split(new char[] { Convert.ToChar(";") }, StringSplitOptions.RemoveEmptyEntries).Where(w => w.StartsWith("Option")).ToList();
                            var i_OptionsCheck = l_TempComplexOptions.Count();

                            if (i_OptionsCheck > i_Options)
                            {
                                i_Options = i_OptionsCheck;
                            }
                        }

                    }
                }


                double dEmpNumberAverage = 0;
                double dManNumberAverage = 0;
                if (li_EmpAnswers.Count > 0)
                {
                    // Math.Round rounds halves to even by default, so an average of 3.5 shows 4
                    // and one of 2.5 shows 2.
                    dEmpNumberAverage = Math.Round(li_EmpAnswers.Average());
                }
                if (li_ManAnswers.Count > 0)
                {
                    dManNumberAverage = Math.Round(li_ManAnswers.Average());
                }


                // The buttons and the containers are built only while the employee row is empty. A
                // later call reuses them and only updates the values and colours further down.
                if (sp_EmpNumbersAvg.Children.Count == 0)
                {
                    for (int i = 0; i < i_Options; i++)
                    {
                        string options = "";
                        string NumberBg = "";
                        string NumberDescription = "";
                        // Option i is read from the i-th ';' entry of this question, split on ','
                        // into label=value pairs.
                        string[] sa_AdditionalOptionParams = sa_Parameters[i].Split(new char[] { Convert.ToChar(",") }, StringSplitOptions.RemoveEmptyEntries);
                        foreach (string a_param in sa_AdditionalOptionParams)
                        {
                            if (a_param.Contains("="))
                            {
                                // The label is the text before the first '=' and the value is
                                // everything after it, so "Bg=#FF0000" gives label "Bg" and value
                                // "#FF0000".
                                var s_label = a_param.Substring(0, a_param.IndexOf('='));
                                var s_val = a_param.Substring(a_param.IndexOf('=') + 1);

                                switch (s_label)
                                {
                                    case "Content":
                                    case "Option:Content":
                                        options = s_val;
                                        break;
                                    case "Bg":
                                        NumberBg = s_val;
                                        break;
                                    case "Desc":
                                    case "Desc=":
                                        NumberDescription = s_val;
                                        break;                                
                                    default:
                                        break;
                                }
                            }

                        }


                        // The ClassId ends with "_" and the option text, which the click handler
                        // reads back as the answer. AutomationId carries the option's colour.
                        var btn_EmpNum = new Button()
                        {
                            ClassId = "imgEmpNumberAvg" + aq.AppraisalQuestionId.ToString() + "_" + options,
                            HorizontalOptions = LayoutOptions.CenterAndExpand,
                            HeightRequest = 50,
                            WidthRequest = 50,
                            BorderRadius = (50 / 2),
                            VerticalOptions = LayoutOptions.CenterAndExpand,
                            BackgroundColor = Color.FromHex("#C0C0C0"),
                            Text = options,
                            TextColor = Color.White,
                            FontSize = 12,
                            AutomationId = NumberBg
                        };

                        // The edit flag is checked at click time, not at draw time, so a click
                        // does nothing while the employee side is not being edited.
                        btn_EmpNum.Clicked += ((sender, e) => 
                        {
                            // The parent is sp_EmpNumbersAvg, whose children are all option
                            // buttons, so each one is greyed before the clicked one takes its
                            // colour.
                            StackLayout sp = (StackLayout)btn_EmpNum.Parent;
                            if (b_EmployeeEdit == true)
                            {
                                foreach (var v in sp.Children)
                                {
                                    ((Button)v).BackgroundColor = Color.FromHex("#C0C0C0");
                                }
                                btn_EmpNum.BackgroundColor = Color.FromHex(NumberBg);
                                lbl_EmpNumberDesc.Text = NumberDescription;
                                // The answer is created into the captured parameter, so later
                                // clicks on this row reuse the same object.
                                if (aa_EmpRating == null)
                                {
                                    aa_EmpRating = new AppraisalAnswers()
                                    {
                                        AppraisalAnswerId = 0,
                                        AppraisalAssignId = aav_Assign.AppraisalAssignId,
                                        AppraisalQuestionId = aq.AppraisalQuestionId,
                                        Comments = "",
                                        MultiUserId = aav_Assign.EmployeeMultiUserId
                                    };
                                }
                                // A flag of 1 marks the value as chosen over the average. On a
                                // later recalculation the code below shows this value instead of
                                // the average.
                                aa_EmpRating.AnswerOveridden = 1;
                                // The value is the text after the first "_": "imgEmpNumberAvg37_4"
                                // gives "4".
                                aa_EmpRating.AnswerValue = btn_EmpNum.ClassId.Substring(btn_EmpNum.ClassId.IndexOf("_") + 1);
                                AddToUpdateAppraisalAnswersList(aa_EmpRating);

                                CheckTalentRatingParamsAndUpdate();
                            }
                        });
                        sp_EmpNumbersAvg.Children.Add(btn_EmpNum);

                        // This mirrors the employee button. A manager answer created on click
                        // takes ManagerAnswerMuid as its user.
                        var btn_ManNum = new Button()
                        {
                            ClassId = "imgManNumberAvg" + aq.AppraisalQuestionId.ToString() + "_" + options,
                            HorizontalOptions = LayoutOptions.CenterAndExpand,
                            HeightRequest = 50,
                            WidthRequest = 50,
                            BorderRadius = (50 / 2),
                            VerticalOptions = LayoutOptions.CenterAndExpand,
                            BackgroundColor = Color.FromHex("#C0C0C0"),
                            Text = options,
                            TextColor = Color.White,
                            FontSize = 12,
                            AutomationId = NumberBg
                        };
                        btn_ManNum.Clicked += ((sender, ea) =>
                        {
                            StackLayout sp = (StackLayout)btn_ManNum.Parent;
                            if (b_ManagerEdit == true)
                            {
                                foreach (var v in sp.Children)
                                {
                                    ((Button)v).BackgroundColor = Color.FromHex("#C0C0C0");
                                }
                                btn_ManNum.BackgroundColor = Color.FromHex(NumberBg);
                                lbl_ManNumberDesc.Text = NumberDescription;
                                if (aa_ManRating == null)
                                {
                                    aa_ManRating = new AppraisalAnswers()
                                    {
                                        AppraisalAnswerId = 0,
                                        AppraisalAssignId = aav_Assign.AppraisalAssignId,
                                        AppraisalQuestionId = aq.AppraisalQuestionId,
                                        Comments = "",
                                        MultiUserId = aav_Assign.ManagerAnswerMuid
                                    };
                                }
                                aa_ManRating.AnswerOveridden = 1;
                                aa_ManRating.AnswerValue = btn_ManNum.ClassId.Substring(btn_ManNum.ClassId.IndexOf("_") +1);
                                AddToUpdateAppraisalAnswersList(aa_ManRating);

                                CheckTalentRatingParamsAndUpdate();
                            }
                        });          
                        sp_ManNumbersAvg.Children.Add(btn_ManNum);
                    }


                    // Only the sides named in Target get their rows in sl. The button row and its
                    // description sit in column 1, row 0 of the side's grid.
                    if (aq.Target.Contains("Employee"))
                    {
                        g_EmployeeNumberRatingAvg.Children.Add(lbl_EmpNumberRating);
                        sp_EmpNumberAvgContainer.Children.Add(sp_EmpNumbersAvg);
                        sp_EmpNumberAvgContainer.Children.Add(lbl_EmpNumberDesc);
                        g_EmployeeNumberRatingAvg.Children.Add(sp_EmpNumberAvgContainer, 1, 0);
                        sl.Children.Add(g_EmployeeNumberRatingAvg);
                    }
                    if (aq.Target.Contains("Manager"))
                    {
                        g_ManagerNumberRatingAvg.Children.Add(lbl_ManNumberRating);
                        sp_ManNumberAvgContainer.Children.Add(sp_ManNumbersAvg);
                        sp_ManNumberAvgContainer.Children.Add(lbl_ManNumberDesc);
                        g_ManagerNumberRatingAvg.Children.Add(sp_ManNumberAvgContainer, 1, 0);
                        sl.Children.Add(g_ManagerNumberRatingAvg);
                    }
                }


                // For each side the shown value is the overriding value if one is set, else the
                // rounded average if any answers were found, else 0.
                double numberSingle = 0;
                double numberSingle1 = 0;
                double dEmpNumberAverageAdjusted = dEmpNumberAverage;
                double dManNumberAverageAdjusted = dManNumberAverage;


                var aa_EmployeeOverridenNumberValue = l_UpdatedAppraisalAnswers.FirstOrDefault(f => f.AppraisalQuestionId == aq.AppraisalQuestionId && f.MultiUserId == aav_Assign.EmployeeMultiUserId);
                if (aa_EmployeeOverridenNumberValue == null)
                {
                    aa_EmployeeOverridenNumberValue = l_AppraisalAnswers.FirstOrDefault(f => f.AppraisalQuestionId == aq.AppraisalQuestionId && f.MultiUserId == aav_Assign.EmployeeMultiUserId);
                }
                // AnswerOveridden is nullable, and only a value of exactly 1 counts. An override
                // of "3" with an average of 4 shows 3.
                if (aa_EmployeeOverridenNumberValue != null && aa_EmployeeOverridenNumberValue.AnswerOveridden.HasValue &&  aa_EmployeeOverridenNumberValue.AnswerOveridden.Value == 1)
                {
                    // If the value is not a number, TryParse leaves 0.
                    Double.TryParse(aa_EmployeeOverridenNumberValue.AnswerValue, out numberSingle);
                }
                else if (li_EmpAnswers.Count > 0)
                {
                    numberSingle = dEmpNumberAverage;
                }
                else
                {
                    numberSingle = 0;
                }

                var aa_ManagerOverridenNumberValue = l_UpdatedAppraisalAnswers.FirstOrDefault(f => f.AppraisalQuestionId == aq.AppraisalQuestionId && f.MultiUserId != aav_Assign.EmployeeMultiUserId);
                if (aa_ManagerOverridenNumberValue == null)
                {
                    aa_ManagerOverridenNumberValue = l_AppraisalAnswers.FirstOrDefault(f => f.AppraisalQuestionId == aq.AppraisalQuestionId && f.MultiUserId != aav_Assign.EmployeeMultiUserId);
                }
                if (aa_ManagerOverridenNumberValue != null && aa_ManagerOverridenNumberValue.AnswerOveridden.HasValue && aa_ManagerOverridenNumberValue.AnswerOveridden.Value == 1)
                {
                    Double.TryParse(aa_ManagerOverridenNumberValue.AnswerValue, out numberSingle1);
                }
                else if (li_ManAnswers.Count > 0)
                {
                    numberSingle1 = dManNumberAverage;
                }
                else
                {
                    numberSingle1 = 0;
                }
                dEmpNumberAverageAdjusted = numberSingle;
                dManNumberAverageAdjusted = numberSingle1;

                // Because of the else-if, only the employee's answer is rewritten here when both
                // edit flags are set.
                if (b_EmployeeEdit) // Employee is updating the question, so the "Answer" should be the employee's
                {
                    // The found answer is rewritten in place only when every listed id matched a
                    // question. It may be the loaded object itself and not a queued copy.
                    if (li_EmpAnswers.Count == l_Options.Count)
                    {
                        if(aa_EmployeeOverridenNumberValue != null  && aa_EmployeeOverridenNumberValue.AnswerValue != dEmpNumberAverageAdjusted.ToString())  
                        {
                            aa_EmployeeOverridenNumberValue.AnswerValue = dEmpNumberAverageAdjusted.ToString();
                        } 
                    }
                }
                else if (b_ManagerEdit) // Manager is updating the question, so the "Answer" should be managers
                {
                    if (li_ManAnswers.Count == l_Options.Count)
                    {
                        // The same rewrite on the manager side, for the first answer not from the
                        // employee.
                        if (aa_ManagerOverridenNumberValue != null && aa_ManagerOverridenNumberValue.AnswerValue != dManNumberAverageAdjusted.ToString())
                        {
                            aa_ManagerOverridenNumberValue.AnswerValue = dManNumberAverageAdjusted.ToString();
                        }
                    }
                }




                // The side being edited gets its rating answer, created with AnswerOveridden 0 if
                // it is missing, set to the shown value and queued. An overriding value is written
                // back unchanged. The two flags are checked independently here.
                if (b_EmployeeEdit)
                {
                    if (aa_EmpRating == null)
                    {
                        aa_EmpRating = new AppraisalAnswers()
                        {
                            AppraisalAnswerId = 0,
                            AppraisalAssignId = aav_Assign.AppraisalAssignId,
                            AppraisalQuestionId = aq.AppraisalQuestionId,
                            MultiUserId = aav_Assign.EmployeeMultiUserId,
                            Comments = "",
                            AnswerOveridden = 0
                        };
                    }
                    // A whole number formats without decimals, so 4.0 is stored as "4", matching
                    // the option text that a button click stores.
                    aa_EmpRating.AnswerValue = dEmpNumberAverageAdjusted.ToString();
                    AddToUpdateAppraisalAnswersList(aa_EmpRating);

                }
                if (b_ManagerEdit)
                {
                    if (aa_ManRating == null)
                    {
                        aa_ManRating = new AppraisalAnswers()
                        {
                            AppraisalAnswerId = 0,
                            AppraisalAssignId = aav_Assign.AppraisalAssignId,
                            AppraisalQuestionId = aq.AppraisalQuestionId,
                            MultiUserId = aav_Assign.ManagerAnswerMuid,
                            Comments = "",
                            AnswerOveridden = 0
                        };
                    }
                    aa_ManRating.AnswerValue = dManNumberAverageAdjusted.ToString();
                    AddToUpdateAppraisalAnswersList(aa_ManRating);
                }
                // Both shown values go across as strings, together with the option parameters of
                // the last matched question.
                SetNumberRatingSources(aq, sp_EmpNumbersAvg, sp_ManNumbersAvg, dEmpNumberAverageAdjusted.ToString(), dManNumberAverageAdjusted.ToString(), l_TempComplexOptions);


                // The talent grid is rechecked last, after the answers above have been queued.
                CheckTalentRatingParamsAndUpdate();
            }

        /// <summary>
        /// This first merges the queued edits into the loaded answers, matching them by question
        /// and user. Then it draws the section's questions, in QuestionOrder, into sl under the
        /// section's tabs (DrawQuestion), and lights the talent grid from their answers.
        /// </summary>
        private async Task DrawPage(int i_Section)
            {

                // Only AnswerValue and AnswerOveridden are copied onto a matching loaded answer;
                // its comments stay as loaded. An edit with no match is added as the same object,
                // so both lists then hold it.
                foreach (var aq in l_UpdatedAppraisalAnswers)
                {
                    var answerToUpd = l_AppraisalAnswers.FirstOrDefault(f => f.AppraisalQuestionId == aq.AppraisalQuestionId && f.MultiUserId == aq.MultiUserId);
                        if(answerToUpd != null)
                        {
                            answerToUpd.AnswerValue = aq.AnswerValue;
                            answerToUpd.AnswerOveridden = aq.AnswerOveridden;
                        }
                        else
                        {                
                            l_AppraisalAnswers.Add(aq);
                        }                    
                }

                // Each draw starts a new stack. The star-average actions are cleared so that a tap
                // does not recompute rows from a section drawn earlier.
                sl = new StackLayout { Spacing = 3 };
                a_StarAverages = null;
                foreach (AppraisalQuestions q in l_AppraisalQuestions.Where(w => w.AppraisalSectionId == i_Section).OrderBy(o => o.QuestionOrder))
                {
                    DrawQuestion(q);
                }
                // The stack is attached to the page only after all of its questions are in it.
                sl_AppraisalQuestions.Children.Add(sl);
                CheckTalentRatingParamsAndUpdate();
            }

        #region Drawing the questions

        /// <summary>
        /// Recomputes the drawn section's star averages, each into its own rows; a star tap runs it.
        /// </summary>
        private Action a_StarAverages;

        /// <summary>
        /// Draws one question into sl: its frame (ClassId "Question_" and its id, as the talent
        /// grid is looked for) with its title and description, whose links open on a tap; then
        /// its talent grid, its objectives, or a row for each side its Target names.
        /// </summary>
        private void DrawQuestion(AppraisalQuestions q)
        {
            // aq_Current is set to the question being drawn.
            aq_Current = q;
            // Both sides' rows of stars are made, as SetStarRatingSources and
            // UpdateStarRatingAverage colour them together, though only the Target's are shown.
            sp_EmpStars = new StackLayout { Orientation = StackOrientation.Horizontal, Spacing = 2 };
            sp_ManStars = new StackLayout { Orientation = StackOrientation.Horizontal, Spacing = 2 };
            sp_EmpStarsAvg = new StackLayout { Orientation = StackOrientation.Horizontal, Spacing = 2 };
            sp_ManStarsAvg = new StackLayout { Orientation = StackOrientation.Horizontal, Spacing = 2 };
            // Both sides' answers are found or created up front. A created one is in neither list
            // until an edit queues it.
            AppraisalAnswers aa_Emp = FindOrCreateAnswer(q, aav_Assign.EmployeeMultiUserId);
            AppraisalAnswers aa_Man = FindOrCreateAnswer(q, aav_Assign.ManagerAnswerMuid);

            // Row 0 holds the title, row 1 the description, and row 2 the talent grid.
            Grid g_Question = new Grid { ClassId = "Question_" + q.AppraisalQuestionId, BackgroundColor = AlternatingRowColour, Padding = 7, RowSpacing = 3 };
            g_Question.Children.Add(new Label { Text = q.Title, FontSize = 14, FontAttributes = FontAttributes.Bold, TextColor = DataManager.Options.DarkText });
            if (!String.IsNullOrWhiteSpace(q.Description))
            {
                Label lbl_Description = new Label { Text = q.Description, TextType = TextType.Html, FontSize = 12, TextColor = DataManager.Options.DarkText };
                lbl_Description.GestureRecognizers.Add(tap_DescriptionAndroid);
                g_Question.Children.Add(lbl_Description, 0, 1);
            }
            sl.Children.Add(g_Question);

            if (q.QuestionType == "TalentRating")
            {
                // The first parameter is the grid's size, columns "x" rows, e.g. "3x3"; each box
                // is "bv_" row "_" column, as UpdateTalentRating lights them.
                string[] sa_Size = q.QuestionParameters.Split(';')[0].Split('x');
                Grid g_Talent = new Grid { ClassId = "TalentRating", HeightRequest = 150, RowSpacing = 2, ColumnSpacing = 2 };
                // int.Parse throws on a size that is not a number. "3x2" draws 2 rows of 3 boxes.
                for (int r = 0; r < int.Parse(sa_Size[1]); r++)
                {
                    for (int c = 0; c < int.Parse(sa_Size[0]); c++)
                    {
                        g_Talent.Children.Add(new BoxView { ClassId = "bv_" + r + "_" + c, BackgroundColor = DataManager.Options.Primary, Opacity = 0.2 }, c, r);
                    }
                }
                g_Question.Children.Add(g_Talent, 0, 2);
            }
            else if (q.QuestionType == "Objectives")
            {
                DrawObjectives(q);
            }
            else if (q.QuestionType != "Subtitle" && q.QuestionType != "Divider")
            {
                // A Target naming both sides draws both rows, the employee's first.
                if (q.Target.Contains("Employee"))
                {
                    DrawSide(q, aa_Emp, true);
                }
                if (q.Target.Contains("Manager"))
                {
                    DrawSide(q, aa_Man, false);
                }

                // The stars are coloured after DrawSide has added their images to the rows, so the
                // images exist to be coloured.
                if (q.QuestionType == "StarRating")
                {
                    SetStarRatingSources(q, sp_EmpStars, sp_ManStars, aa_Emp.AnswerValue ?? "", aa_Man.AnswerValue ?? "", "", 0, 0);
                }
                else if (q.QuestionType == "StarRatingAverage")
                {
                    // As the number averages do, a side's answer is given only while it edits.
                    AppraisalAnswers aa_EmpAvg = b_EmployeeEdit ? aa_Emp : null, aa_ManAvg = b_ManagerEdit ? aa_Man : null;
                    // The rows are copied into locals because the next question's draw replaces
                    // the fields. a_Average puts them back so that a later run works on this
                    // question's rows.
                    StackLayout sp_EmpAvg = sp_EmpStarsAvg, sp_ManAvg = sp_ManStarsAvg;
                    Action a_Average = () =>
                    {
                        sp_EmpStarsAvg = sp_EmpAvg;
                        sp_ManStarsAvg = sp_ManAvg;
                        // The average is recorded into the drawn answers, which its stars override.
                        foreach (AppraisalAnswers aa in new[] { aa_EmpAvg, aa_ManAvg }.Where(w => w != null))
                        {
                            AddToUpdateAppraisalAnswersList(aa);
                        }
                        UpdateStarRatingAverage(q, aa_EmpAvg, aa_ManAvg);
                    };
                    // Every StarRatingAverage question in the section adds its own action. One
                    // invocation reruns them all, in the order drawn.
                    a_StarAverages += a_Average;
                    // Drawn with the edit flags off, the average is only shown; it is recorded
                    // when it differs from the side's answer (none counts as 0), so an unchanged
                    // one is no edit.
                    bool b_Emp = b_EmployeeEdit, b_Man = b_ManagerEdit;
                    b_EmployeeEdit = b_ManagerEdit = false;
                    // Key of the returned pair is compared with the employee's answer and Value
                    // with the manager's.
                    KeyValuePair<double, double> kv_Average = UpdateStarRatingAverage(q, aa_EmpAvg, aa_ManAvg);
                    b_EmployeeEdit = b_Emp;
                    b_ManagerEdit = b_Man;
                    // An empty or non-numeric answer parses as 0.
                    double.TryParse(aa_Emp.AnswerValue, out double d_Emp);
                    double.TryParse(aa_Man.AnswerValue, out double d_Man);
                    if ((b_Emp && d_Emp != kv_Average.Key) || (b_Man && d_Man != kv_Average.Value))
                    {
                        a_Average();
                    }
                }
            }
        }

        /// <summary>
        /// One side's row of a question (ClassId "Emp" or "Man" and the question id): the side's
        /// label, then its answer control with a label under it and its comments (unless the type
        /// has "NoComments"). Only the side being edited can change them.
        /// </summary>
        private void DrawSide(AppraisalQuestions q, AppraisalAnswers aa, bool b_Employee)
        {
            bool b_Edit = b_Employee ? b_EmployeeEdit : b_ManagerEdit;
            // The side's ClassId is "Emp" or "Man" followed by the question id, such as "Emp37".
            Grid g_Side = new Grid { ClassId = (b_Employee ? "Emp" : "Man") + q.AppraisalQuestionId, BackgroundColor = c_AlternatingRowColour, Padding = new Thickness(7, 0, 7, 7) };
            g_Side.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });
            g_Side.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
            g_Side.Children.Add(new Label { Text = b_Employee ? s_EmployeeLabel : s_ManagerLabel, FontSize = 13, TextColor = DataManager.Options.DarkText });

            // Disabling the stack holds the comments editor along with the answer control, for the
            // side not being edited.
            StackLayout sl_Answer = new StackLayout { Spacing = 2, IsEnabled = b_Edit };
            View v_Answer = DrawAnswer(q, aa, b_Employee);
            if (v_Answer != null)
            {
                v_Answer.IsEnabled = b_Edit;
                sl_Answer.Children.Add(v_Answer);
                // This label is added with no text.
                sl_Answer.Children.Add(new Label { FontSize = 11, TextColor = DataManager.Options.DarkText });
            }
            if (!q.QuestionType.Contains("NoComments"))
            {
                Editor ed_Comments = new Editor { Placeholder = "Comments", Text = aa.Comments, IsEnabled = b_Edit, AutoSize = EditorAutoSizeOption.TextChanges };
                // Text is set before the handler is attached, so the loaded comments are not
                // recorded as an edit. Each later change queues the answer again.
                ed_Comments.TextChanged += (sender, e) =>
                {
                    aa.Comments = ed_Comments.Text;
                    AddToUpdateAppraisalAnswersList(aa);
                };
                sl_Answer.Children.Add(ed_Comments);
            }
            g_Side.Children.Add(sl_Answer, 1, 0);
            sl.Children.Add(g_Side);
        }

        /// <summary>
        /// The answer control of a side by question type, or null when the type takes comments
        /// only: a row of stars, the average's row (filled by UpdateStarRatingAverage), a picker of
        /// the ';' parameters, or the sign-off switch.
        /// </summary>
        private View DrawAnswer(AppraisalQuestions q, AppraisalAnswers aa, bool b_Employee)
        {
            switch (q.QuestionType)
            {
                case "StarRating":
                    StackLayout sp_Stars = b_Employee ? sp_EmpStars : sp_ManStars;
                    int i_Stars;
                    // Parameters that are not an integer give 5 stars; "7" gives 7.
                    if (!int.TryParse(q.QuestionParameters, out i_Stars))
                    {
                        i_Stars = 5;
                    }
                    for (int i = 1; i <= i_Stars; i++)
                    {
                        // Each star's ClassId ends in "_" and its position, as in
                        // "imgEmpStar37_3".
                        Image img_Star = new Image { ClassId = (b_Employee ? "imgEmpStar" : "imgManStar") + q.AppraisalQuestionId + "_" + i, Source = ImageSource.FromResource("Bravatec.Xamarin.Shell.Images.Star1.png"), HeightRequest = 35 };
                        img_Star.GestureRecognizers.Add(new TapGestureRecognizer
                        {
                            Command = new Command(() =>
                            {
                                // The edit flag is read when the tap happens, not when the star is
                                // drawn.
                                if (b_Employee ? b_EmployeeEdit : b_ManagerEdit)
                                {
                                    // The answer is the position after the first "_"; tapping
                                    // "imgEmpStar37_3" stores "3".
                                    aa.AnswerValue = img_Star.ClassId.Substring(img_Star.ClassId.IndexOf("_") + 1);
                                    AddToUpdateAppraisalAnswersList(aa);
                                    // The same row is passed for both sides, so only the tapped
                                    // side's row is recoloured.
                                    SetStarRatingSources(q, sp_Stars, sp_Stars, aa.AnswerValue, aa.AnswerValue, "", 0, 0);
                                    // The action is null when the section has no StarRatingAverage
                                    // question.
                                    a_StarAverages?.Invoke();
                                    CheckTalentRatingParamsAndUpdate();
                                }
                            })
                        });
                        sp_Stars.Children.Add(img_Star);
                    }
                    return sp_Stars;

                case "StarRatingAverage":
                    // This returns the empty row made in DrawQuestion, which
                    // UpdateStarRatingAverage fills.
                    return b_Employee ? sp_EmpStarsAvg : sp_ManStarsAvg;

                case "MultipleChoiceSingleSelection":
                    Picker p_Choice = new Picker { Title = q.Title };
                    foreach (string s_Option in q.QuestionParameters.Split(new[] { ';' }, StringSplitOptions.RemoveEmptyEntries))
                    {
                        p_Choice.Items.Add(s_Option);
                    }
                    // IndexOf gives -1 when the answer is not among the items, which leaves
                    // nothing selected. The selection is set before the handler is attached, so it
                    // is not recorded as an edit.
                    p_Choice.SelectedIndex = p_Choice.Items.IndexOf(aa.AnswerValue);
                    p_Choice.SelectedIndexChanged += (sender, e) =>
                    {
                        aa.AnswerValue = (string)p_Choice.SelectedItem;
                        AddToUpdateAppraisalAnswersList(aa);
                    };
                    return p_Choice;

                case "AutomateSubmission":
                    // Turned on, with "Yes" as the first parameter, the switch asks the second
                    // (Sw_Employee_Toggled / Sw_Manager_Toggled on this question); turned off, it
                    // records "No". A side that has signed off ("Yes") shows it on.
                    Switch sw_SignOff = new Switch { IsToggled = aa.AnswerValue == "Yes" };
                    sw_SignOff.Toggled += (sender, e) =>
                    {
                        if (!e.Value)
                        {
                            aa.AnswerValue = "No";
                            AddToUpdateAppraisalAnswersList(aa);
                        }
                        else if (q.QuestionParameters.Split(';')[0] == "Yes")
                        {
                            // The shared fields are filled before the side's handler is called, so
                            // the handler runs with this question, switch, parameters and answer
                            // in place. When the first parameter is not "Yes", turning the switch
                            // on records nothing.
                            aq = q;
                            sw = sw_SignOff;
                            sa_Parameters = q.QuestionParameters.Split(';');
                            if (b_Employee)
                            {
                                aa_Employee = aa;
                                Sw_Employee_Toggled(sender, e);
                            }
                            else
                            {
                                aa_Manager = aa;
                                Sw_Manager_Toggled(sender, e);
                            }
                        }
                    };
                    return sw_SignOff;
            }

            // Any type not listed above returns null, and DrawSide then shows only the side's
            // label and its comments editor.
            return null;
        }

        /// <summary>
        /// The objectives of an Objectives question (those whose ObjectiveType is its parameters),
        /// each a panel of its fields and a panel of its comments: grids under the field's name and
        /// the objective id, as the objective handlers look for them, laid out by
        /// EATBusinessPlanDrawMethod or EATFakeObjective, or with every field for other types.
        /// "Add Objective" opens AppraisalObjectiveNew.
        /// </summary>
        private void DrawObjectives(AppraisalQuestions q)
        {
            // Either side being edited enables the objective fields, while each comments editor
            // follows its own side's flag.
            bool b_Edit = b_EmployeeEdit || b_ManagerEdit;
            // The handler is attached after Text is set, so the loaded text is not taken as an
            // edit.
            Func<string, bool, EventHandler<TextChangedEventArgs>, EditorAutoHeight> f_Editor = (s_Text, b_Enabled, eh_Changed) =>
            {
                EditorAutoHeight ed = new EditorAutoHeight { Text = s_Text, IsEnabled = b_Enabled };
                ed.TextChanged += eh_Changed;
                return ed;
            };
            Label lbl_Comments;

            // The objective type must equal the whole parameter string, while the layout choice
            // below only tests prefixes.
            foreach (AppraisalObjectives o in l_AppraisalObjectives.Where(w => w.ObjectiveType == q.QuestionParameters))
            {
                // The shared objective fields are overwritten for each objective. The layout
                // methods called inside this iteration see the current one, and after the loop the
                // fields hold the last one.
                ao_ObjectiveData = o;
                stl_ObjectivePanel = new StackLayout { Spacing = 2 };
                stl_ObjectiveCommentsPanel = new StackLayout { Spacing = 2 };
                stl_ObjectivePanel.Children.Add(new Label { Text = o.ObjectiveTitle, FontSize = 13, FontAttributes = FontAttributes.Bold, TextColor = DataManager.Options.DarkText });

                g_ActionsPast = ObjectiveField("ActionsPast", o, "Actions Past:", ed_ActionsPast = f_Editor(o.ActionsPast, b_Edit, ObjectiveActionChanged), out lbl_ActionsPast);
                g_ActionsFuture = ObjectiveField("ActionsFuture", o, "Actions Future:", ed_ActionsFuture = f_Editor(o.ActionsFuture, b_Edit, ObjectiveActionChanged), out lbl_ActionsFuture);
                g_Measures = ObjectiveField("Measures", o, "Measures:", ed_Measures = f_Editor(o.Measure, b_Edit, ObjectiveActionChanged), out lbl_Measures);
                g_Support = ObjectiveField("Support", o, "Support Required:", ed_Support = f_Editor(o.SupportRequired, b_Edit, ObjectiveActionChanged), out lbl_Support);
                // A missing date is shown as today.
                g_CompletionDate = ObjectiveField("CompletionDate", o, "Completion Date:", dp_CompletionDate = new DatePickerExtended { Date = o.CompleteDate ?? DateTime.Today, IsEnabled = b_Edit }, out lbl_CompletionDate);
                g_ActualCompletionDate = ObjectiveField("ActualCompletionDate", o, "Completion Date:", dp_ActualCompletionDate = new DatePickerExtended { Date = o.ActualCompletionDate ?? DateTime.Today, IsEnabled = b_Edit }, out lbl_ActualCompletionDate);
                dp_CompletionDate.DateSelected += ObjectiveDateChanged;
                dp_ActualCompletionDate.DateSelected += ObjectiveDateChanged;
                // lbl_Comments takes both comment labels, and neither is used after this.
                g_EmpObjComments = ObjectiveField("ObjEmpComments", o, s_EmployeeLabel, ed_EmpObjComments = f_Editor(o.EmployeeComments, b_EmployeeEdit, ObjectiveActionCommentsChanged), out lbl_Comments);
                g_ManObjComments = ObjectiveField("ObjManComments", o, s_ManagerLabel, ed_ManObjComments = f_Editor(o.ManagerComments, b_ManagerEdit, ObjectiveActionCommentsChanged), out lbl_Comments);
                stl_ObjectiveCommentsPanel.Children.Add(g_EmpObjComments);

                if (q.QuestionParameters.StartsWith("EATBusiness") || q.QuestionParameters.StartsWith("Not Carried - EATBusiness"))
                {
                    EATBusinessPlanDrawMethod(q, o);
                }
                else if (q.QuestionParameters.StartsWith("DirectorNotCarried"))
                {
                    EATFakeObjective();
                }
                else
                {
                    // The default layout shows five fields and leaves out the actual completion
                    // date.
                    foreach (Grid g_Field in new[] { g_ActionsPast, g_ActionsFuture, g_Measures, g_Support, g_CompletionDate })
                    {
                        stl_ObjectivePanel.Children.Add(g_Field);
                    }
                    stl_ObjectiveCommentsPanel.Children.Add(g_ManObjComments);
                }

                // The container's ClassId is "Objective_" and the objective id, such as
                // "Objective_42".
                g_ObjectiveContainer = new Grid { ClassId = "Objective_" + o.AppraisalObjectiveId, BackgroundColor = c_AlternatingRowColour, Padding = 7 };
                g_ObjectiveContainer.Children.Add(new StackLayout { Spacing = 4, Children = { stl_ObjectivePanel, stl_ObjectiveCommentsPanel } });
                sl.Children.Add(g_ObjectiveContainer);
            }

            if (b_Edit)
            {
                Button btn_AddObjective = new Button { Text = "Add Objective", FontSize = 14, BackgroundColor = DataManager.Options.Transparent, HorizontalOptions = LayoutOptions.End };
                // The new-objective page is given this page along with the question and the
                // assignment.
                btn_AddObjective.Clicked += (sender, e) => Navigation.PushAsync(new AppraisalObjectiveNew(DataManager, aav_Assign, q, this));
                sl.Children.Add(new Grid { ClassId = "AddObjective_" + q.AppraisalQuestionId, Children = { btn_AddObjective } });
            }
        }

        /// <summary>
        /// A field of an objective: a grid holding its label and its control, both under the
        /// field's name and the objective id (e.g. "Measures_42").
        /// </summary>
        private Grid ObjectiveField(string s_Field, AppraisalObjectives o, string s_Label, View v_Control, out Label lbl_Field)
        {
            lbl_Field = new Label { Text = s_Label, FontSize = 12, TextColor = DataManager.Options.DarkText };
            Grid g_Field = new Grid { ClassId = s_Field + "_" + o.AppraisalObjectiveId, RowSpacing = 0 };
            // The control takes the grid's ClassId, so either one carries the field name and the
            // objective id.
            v_Control.ClassId = g_Field.ClassId;
            g_Field.Children.Add(lbl_Field);
            // The label goes in row 0 and the control in row 1.
            g_Field.Children.Add(v_Control, 0, 1);
            return g_Field;
        }

        /// <summary>
        /// The user's answer to the question: an edit not yet saved, else the loaded one, else a
        /// new answer (id 0, empty value and comments).
        /// </summary>
        private AppraisalAnswers FindOrCreateAnswer(AppraisalQuestions q, long l_MultiUserId)
        {
            // A match needs both the question and the exact user id.
            Func<AppraisalAnswers, bool> f_Match = f => f.AppraisalQuestionId == q.AppraisalQuestionId && f.MultiUserId == l_MultiUserId;
            // A new answer is returned but not added to either list; callers queue it only when it
            // is edited.
            return l_UpdatedAppraisalAnswers.FirstOrDefault(f_Match) ?? l_AppraisalAnswers.FirstOrDefault(f_Match) ?? new AppraisalAnswers
            {
                AppraisalAnswerId = 0,
                AppraisalAssignId = aav_Assign.AppraisalAssignId,
                AppraisalQuestionId = q.AppraisalQuestionId,
                MultiUserId = l_MultiUserId,
                AnswerValue = "",
                Comments = "",
                AnswerOveridden = 0
            };
        }

        #endregion
    }
}
