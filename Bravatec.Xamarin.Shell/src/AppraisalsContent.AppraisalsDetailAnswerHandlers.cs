/*
 * Wires appraisal form controls (a manager slider, employee and manager number-button rows, and
 * employee and manager pickers) so that each user change updates the matching answer in the shared
 * AppraisalsDetail state. Each public method is called once per control while the form is built
 * and attaches one event handler; the handler later finds or creates an AppraisalAnswers record
 * and passes it to AddToUpdateAppraisalAnswersList, or to AddToRemoveUpdateAppraisalAnswersList
 * when a picker is reset. Answers are found by question id and by the assignment's employee or
 * manager multi-user id, searching l_UpdatedAppraisalAnswers before l_AppraisalAnswers. Slider and
 * number-button changes also trigger recalculation of dependent average and talent-rating
 * questions.
 */
using Bravatec.Xamarin.Forms;
using Bravatec.Xamarin.Forms.Menu;
using System;
using System.Linq;
using Xamarin.Forms;

namespace Bravatec.Xamarin.Shell
{
    #region Class AppraisalsContent

    public partial class AppraisalsContent : MenuContainerPage
    {
        #region public Lambdas
        /// <summary>
        /// Attaches a ValueChanged handler to a manager rating slider that updates the value label,
        /// refreshes dependent rating calculations, and records the rounded value as the manager's
        /// answer to aq. Each call adds another handler, so it should run only once per slider.
        /// </summary>
        public void UpdateAppraisalsManagerSliderRatingAverageFromProperties(CustomSlider csl_Rating, Label lbl_ManSliderValue, AppraisalSections as_Sec, AppraisalQuestions aq)
        {
            // Captured by the handler closure, so the answer found or created on the first change
            // is reused on every later change of this slider without searching again.
            AppraisalAnswers aa_Manager = null;
            csl_Rating.ValueChanged += (object view, ValueChangedEventArgs e) =>
            {
                // Math.Round uses banker's rounding by default, so 2.5 becomes 2 and 3.5 becomes
                // 4.
                double val = Math.Round(e.NewValue);
                // The label shows the value over the text after the first "-" in
                // QuestionParameters; for parameters "1-5" and a value of 3.6 it shows "4 / 5".
                // With no "-", IndexOf returns -1, so the whole parameter string follows the
                // slash.
                lbl_ManSliderValue.Text = String.Concat(val.ToString(), " / ", aq.QuestionParameters.Substring(aq.QuestionParameters.IndexOf("-") + 1));
                //check just this question for slider rating
                //have to update first for later calculation
                if (AppraisalsDetail.l_AppraisalQuestions.Where(f => f.QuestionType == "SliderRatingAverage" && f.QuestionParameters
                    .Contains(aq.AppraisalQuestionId.ToString()) && f.Target.Contains("Manager")).Count() == 1)
                {
                    // The Count() == 1 guard above means First() cannot throw here; when zero or
                    // several average questions reference this question, no average is
                    // recalculated.
                    AppraisalQuestions aq_SelectedQuestion = AppraisalsDetail.l_AppraisalQuestions.Where(f => f.QuestionType == "SliderRatingAverage" && f.QuestionParameters
                        .Contains(aq.AppraisalQuestionId.ToString()) && f.Target.Contains("Manager")).First();
                    // The average is recalculated before this change's answer is stored further
                    // down, so it reads the answer lists as they stood before this change.
                    AppraisalsDetail.UpdateSliderRatingAverage(aq_SelectedQuestion);
                }

                //Spirit Talent Rating needs to be calculated based on Spirit Talent questions in certain sections
                if (AppraisalsDetail.DataManager.MultiUser.MultiId == 39927)
                {
                    // For this MultiId, the talent rating is recalculated only when the section
                    // title starts with "A6" or "A4".
                    if (as_Sec.Title.StartsWith("A6"))
                    {
                        AppraisalsDetail.UpdateSpiritTalentRating(as_Sec);
                    }
                    else if (AppraisalsDetail.aav_Assign.Title.StartsWith("EAT. Director's Annual Review FY15") && as_Sec.Title.StartsWith("A4"))
                    {
                        AppraisalsDetail.UpdateSpiritTalentRating(as_Sec);
                    }
                    else if (as_Sec.Title.StartsWith("A4"))
                    {
                        AppraisalsDetail.UpdateSpiritTalentRating(as_Sec);
                    }
                }
                else if (AppraisalsDetail.DataManager.BrainsOrCoffeeUser)
                {
                    // For BrainsOrCoffeeUser accounts, only sections whose titles start with
                    // "Overview" recalculate the talent rating.
                    if (as_Sec.Title.StartsWith("Overview"))
                    {
                        AppraisalsDetail.UpdateSpiritTalentRating(as_Sec);
                    }
                }
                //set answer from slider value
                //check if answer exists in any type of answers
                if (aa_Manager == null)
                {
                    // Pending edits in l_UpdatedAppraisalAnswers take priority over the loaded
                    // answers in l_AppraisalAnswers, so an earlier unsaved change is not hidden by
                    // the stored value.
                    aa_Manager = AppraisalsDetail.l_UpdatedAppraisalAnswers.Where(f => f.AppraisalQuestionId == aq.AppraisalQuestionId
                                                    && f.MultiUserId == AppraisalsDetail.aav_Assign.ManagerAnswerMuid).FirstOrDefault();
                    if (aa_Manager == null)
                    {
                        aa_Manager = AppraisalsDetail.l_AppraisalAnswers.Where(f => f.AppraisalQuestionId == aq.AppraisalQuestionId
                                                        && f.MultiUserId == AppraisalsDetail.aav_Assign.ManagerAnswerMuid).FirstOrDefault();
                    }
                    //no answer found, create new one.
                    if (aa_Manager == null)
                    {
                        // A new record has AppraisalAnswerId 0 and is tied to this assignment,
                        // question and manager multi-user id, with empty comments.
                        aa_Manager = new AppraisalAnswers()
                        {
                            AppraisalAnswerId = 0,
                            AppraisalAssignId = AppraisalsDetail.aav_Assign.AppraisalAssignId,
                            AppraisalQuestionId = aq.AppraisalQuestionId,
                            MultiUserId = AppraisalsDetail.aav_Assign.ManagerAnswerMuid,
                            Comments = "",
                            AnswerOveridden = 0
                        };
                    }
                }
                // The answer is stored as the rounded number's text, such as "4".
                aa_Manager.AnswerValue = val.ToString();
                // Passing the same captured record on each change keeps one answer per question
                // for the manager.
                AppraisalsDetail.AddToUpdateAppraisalAnswersList(aa_Manager);

            };
        }
        /// <summary>
        /// Attaches a Clicked handler to one button of an employee number-rating row. It highlights
        /// the chosen button, shows its description, stores the number as the employee's answer,
        /// and then recalculates any employee average question in the same section and the talent
        /// rating.
        /// </summary>
        public void UpdateAppraisalsEmployeeNumerRatingAverageFromProperties(Button btn_EmpNum, string NumberBg, string NumberDescription, AppraisalQuestions aq)
        {
            // Shared by all clicks on this button through the closure, so the lookup runs only
            // until an answer is found or created.
            AppraisalAnswers aa_Employee = null;
            btn_EmpNum.Clicked += (sender, e) =>
            {
                // Clicks do nothing unless the employee may edit, so the row cannot change an
                // answer outside that mode.
                if (AppraisalsDetail.b_EmployeeEdit)
                {
                    #region UI Update
                    // The button's parent must be a StackLayout holding the row; the cast throws
                    // otherwise.
                    StackLayout sl_NumRow = (StackLayout)btn_EmpNum.Parent;
                    // The foreach casts every child to Button, so the row must contain only
                    // buttons.
                    foreach (Button btn in sl_NumRow.Children)
                    {
                        string s_ClassIdAnswer = btn.ClassId.Substring(btn.ClassId.IndexOf("_") + 1);
                        if (btn.ClassId == btn_EmpNum.ClassId)
                        {
                            // Buttons are matched by ClassId, so each button in a row needs a
                            // distinct ClassId for only the clicked one to keep NumberBg while all
                            // the others turn grey.
                            btn.BackgroundColor = Color.FromHex(NumberBg);
                        }
                        else
                        {
                            btn.BackgroundColor = Color.FromHex("#C0C0C0");
                        }
                    }
                    ((Label)((StackLayout)sl_NumRow.Parent).Children.Where(f => f.GetType().ToString().EndsWith("Label")).First()).Text = NumberDescription;
                    #endregion
                    #region Answer Update
                    //check if answer exists in any type of answers
                    if (aa_Employee == null)
                    {
                        aa_Employee = AppraisalsDetail.l_UpdatedAppraisalAnswers.Where(f => f.AppraisalQuestionId == aq.AppraisalQuestionId
                                                        && f.MultiUserId == AppraisalsDetail.aav_Assign.EmployeeMultiUserId).FirstOrDefault();
                        if (aa_Employee == null)
                        {
                            aa_Employee = AppraisalsDetail.l_AppraisalAnswers.Where(f => f.AppraisalQuestionId == aq.AppraisalQuestionId
                                                        && f.MultiUserId == AppraisalsDetail.aav_Assign.EmployeeMultiUserId).FirstOrDefault();
                        }
                        //no answer found, create new one.
                        if (aa_Employee == null)
                        {
                            aa_Employee = new AppraisalAnswers()
                            {
                                AppraisalAnswerId = 0,
                                AppraisalAssignId = AppraisalsDetail.aav_Assign.AppraisalAssignId,
                                AppraisalQuestionId = aq.AppraisalQuestionId,
                                MultiUserId = AppraisalsDetail.aav_Assign.EmployeeMultiUserId,
                                Comments = "",
                                AnswerOveridden = 0
                            };
                        }
                    }
                    // The answer is the ClassId text after its first "_": a ClassId of "num_4"
                    // gives "4". With no "_", the whole ClassId is used.
                    aa_Employee.AnswerValue = btn_EmpNum.ClassId.Substring(btn_EmpNum.ClassId.IndexOf("_") + 1);
                    AppraisalsDetail.AddToUpdateAppraisalAnswersList(aa_Employee);

                    // The question id is matched as text within QuestionParameters, and only an
                    // employee-targeted NumberRatingAverage question in the same section is
                    // chosen; FirstOrDefault takes the first such match or null.
                    AppraisalQuestions aq_Avg = AppraisalsDetail.l_AppraisalQuestions.Where(
                                            c => c.QuestionType.Contains("NumberRatingAverage")
                                            && c.QuestionParameters.Contains(aq.AppraisalQuestionId.ToString())
                                            && c.Target.Contains("Employee")
                                            && c.AppraisalSectionId == aq.AppraisalSectionId).FirstOrDefault();
                    // With no average question for this one, the averaging step is skipped, but
                    // the talent rating below is still rechecked.
                    if (aq_Avg != null)
                    {
                        AppraisalAnswers aa_AvgEmp = null;
                        AppraisalAnswers aa_AvgMgr = null;
                        // Each side's existing average answer is looked up only while that side
                        // may edit; otherwise null is passed for it to UpdateNumberRatingAverage.
                        if (AppraisalsDetail.b_EmployeeEdit)
                        {
                            aa_AvgEmp = AppraisalsDetail.l_UpdatedAppraisalAnswers.Where(f => f.AppraisalQuestionId == aq_Avg.AppraisalQuestionId
                                                                && f.MultiUserId == AppraisalsDetail.aav_Assign.EmployeeMultiUserId).FirstOrDefault();
                            if (aa_AvgEmp == null)
                            {
                                aa_AvgEmp = AppraisalsDetail.l_AppraisalAnswers.Where(f => f.AppraisalQuestionId == aq_Avg.AppraisalQuestionId
                                                && f.MultiUserId == AppraisalsDetail.aav_Assign.EmployeeMultiUserId).FirstOrDefault();
                            }
                        }
                        if (AppraisalsDetail.b_ManagerEdit)
                        {
                            aa_AvgMgr = AppraisalsDetail.l_UpdatedAppraisalAnswers.Where(f => f.AppraisalQuestionId == aq_Avg.AppraisalQuestionId
                                                                && f.MultiUserId == AppraisalsDetail.aav_Assign.ManagerAnswerMuid).FirstOrDefault();
                            if (aa_AvgMgr == null)
                            {
                                aa_AvgMgr = AppraisalsDetail.l_AppraisalAnswers.Where(f => f.AppraisalQuestionId == aq_Avg.AppraisalQuestionId
                                                && f.MultiUserId == AppraisalsDetail.aav_Assign.ManagerAnswerMuid).FirstOrDefault();
                            }
                        }
                        // Runs after this click's answer is queued, so the recalculation can see
                        // the new value in the update list.
                        AppraisalsDetail.UpdateNumberRatingAverage(aq_Avg, aa_AvgEmp, aa_AvgMgr);
                    }
                    // Runs on every accepted click, whether or not an average question was found.
                    AppraisalsDetail.CheckTalentRatingParamsAndUpdate();
                    #endregion
                }
            };
        }
        /// <summary>
        /// Manager twin of the employee number-row handler: it is gated by b_ManagerEdit, stores
        /// the answer under ManagerAnswerMuid, and looks for a manager-targeted average question in
        /// the same section.
        /// </summary>
        public void UpdateAppraisalsManagerNumerRatingAverageFromProperties(Button btn_ManNum, string NumberBg, string NumberDescription, AppraisalQuestions aq)
        {
            AppraisalAnswers aa_Manager = null;
            btn_ManNum.Clicked += (sender, e) =>
            {
                // Clicks are ignored unless the manager may edit.
                if (AppraisalsDetail.b_ManagerEdit)
                {
                    #region UI Update
                    StackLayout sl_NumRow = (StackLayout)btn_ManNum.Parent;
                    foreach (Button btn in sl_NumRow.Children)
                    {
                        string s_ClassIdAnswer = btn.ClassId.Substring(btn.ClassId.IndexOf("_") + 1);
                        if (btn.ClassId == btn_ManNum.ClassId)
                        {
                            btn.BackgroundColor = Color.FromHex(NumberBg);
                        }
                        else
                        {
                            btn.BackgroundColor = Color.FromHex("#C0C0C0");
                        }
                    }
                    ((Label)((StackLayout)sl_NumRow.Parent).Children.Where(f => f.GetType().ToString().EndsWith("Label")).First()).Text = NumberDescription;
                    #endregion
                    #region Answer Update
                    //check if answer exists in any type of answers
                    if (aa_Manager == null)
                    {
                        aa_Manager = AppraisalsDetail.l_UpdatedAppraisalAnswers.Where(f => f.AppraisalQuestionId == aq.AppraisalQuestionId
                                                        && f.MultiUserId == AppraisalsDetail.aav_Assign.ManagerAnswerMuid).FirstOrDefault();
                        if (aa_Manager == null)
                        {
                            aa_Manager = AppraisalsDetail.l_AppraisalAnswers.Where(f => f.AppraisalQuestionId == aq.AppraisalQuestionId
                                                        && f.MultiUserId == AppraisalsDetail.aav_Assign.ManagerAnswerMuid).FirstOrDefault();
                        }
                        //no answer found, create new one.
                        if (aa_Manager == null)
                        {
                            aa_Manager = new AppraisalAnswers()
                            {
                                AppraisalAnswerId = 0,
                                AppraisalAssignId = AppraisalsDetail.aav_Assign.AppraisalAssignId,
                                AppraisalQuestionId = aq.AppraisalQuestionId,
                                MultiUserId = AppraisalsDetail.aav_Assign.ManagerAnswerMuid,
                                Comments = "",
                                AnswerOveridden = 0
                            };
                        }
                    }
                    // Same ClassId suffix rule as the employee row: "num_3" stores "3".
                    aa_Manager.AnswerValue = btn_ManNum.ClassId.Substring(btn_ManNum.ClassId.IndexOf("_") + 1);
                    AppraisalsDetail.AddToUpdateAppraisalAnswersList(aa_Manager);

                    // Differs from the employee lookup only in requiring a Target that contains
                    // "Manager".
                    AppraisalQuestions aq_Avg = AppraisalsDetail.l_AppraisalQuestions.Where(
                                            c => c.QuestionType.Contains("NumberRatingAverage")
                                           && c.QuestionParameters.Contains(aq.AppraisalQuestionId.ToString())
                                           && c.Target.Contains("Manager")
                                           && c.AppraisalSectionId == aq.AppraisalSectionId).FirstOrDefault();
                    if (aq_Avg != null)
                    {
                        AppraisalAnswers aa_AvgEmp = null;
                        AppraisalAnswers aa_AvgMgr = null;
                        // Which average answers get passed depends on the current edit flags, not
                        // on which row was clicked; a side that cannot edit is passed as null.
                        if (AppraisalsDetail.b_EmployeeEdit)
                        {
                            aa_AvgEmp = AppraisalsDetail.l_UpdatedAppraisalAnswers.Where(f => f.AppraisalQuestionId == aq_Avg.AppraisalQuestionId
                                                                && f.MultiUserId == AppraisalsDetail.aav_Assign.EmployeeMultiUserId).FirstOrDefault();
                            if (aa_AvgEmp == null)
                            {
                                aa_AvgEmp = AppraisalsDetail.l_AppraisalAnswers.Where(f => f.AppraisalQuestionId == aq_Avg.AppraisalQuestionId
                                                && f.MultiUserId == AppraisalsDetail.aav_Assign.EmployeeMultiUserId).FirstOrDefault();
                            }
                        }
                        if (AppraisalsDetail.b_ManagerEdit)
                        {
                            aa_AvgMgr = AppraisalsDetail.l_UpdatedAppraisalAnswers.Where(f => f.AppraisalQuestionId == aq_Avg.AppraisalQuestionId
                                                                && f.MultiUserId == AppraisalsDetail.aav_Assign.ManagerAnswerMuid).FirstOrDefault();
                            if (aa_AvgMgr == null)
                            {
                                aa_AvgMgr = AppraisalsDetail.l_AppraisalAnswers.Where(f => f.AppraisalQuestionId == aq_Avg.AppraisalQuestionId
                                                && f.MultiUserId == AppraisalsDetail.aav_Assign.ManagerAnswerMuid).FirstOrDefault();
                            }
                        }
                        AppraisalsDetail.UpdateNumberRatingAverage(aq_Avg, aa_AvgEmp, aa_AvgMgr);
                    }
                    // Runs after every accepted manager click, whether or not an average question
                    // exists.
                    AppraisalsDetail.CheckTalentRatingParamsAndUpdate();
                    #endregion
                }
            };
        }
        /// <summary>
        /// Attaches a SelectedIndexChanged handler to an employee picker. A choice other than index
        /// 0 stores the item text as the employee's answer; choosing index 0 removes a pending
        /// non-blank answer. Unlike the rating handlers, it searches only l_UpdatedAppraisalAnswers
        /// and never the loaded answers.
        /// </summary>
        public void UpdateAppraisalsEmployeePickerFromProperties(Picker p_PickerDynamic, AppraisalQuestions aq)
        {
            AppraisalAnswers aa_Employee = null;
            p_PickerDynamic.SelectedIndexChanged += (sender, e) =>
            {
                if (AppraisalsDetail.b_EmployeeEdit)
                {
                    // Index 0 acts as the no-answer entry in the branches below; the handler reads
                    // Items[SelectedIndex] before checking, so a SelectedIndex of -1 would throw
                    // here.
                    string selected = p_PickerDynamic.Items[p_PickerDynamic.SelectedIndex];
                    // This decides whether a pending answer with a non-blank value already exists
                    // for this question and the employee; blank pending entries count as none.
                    if (AppraisalsDetail.l_UpdatedAppraisalAnswers.Where(c => c.AppraisalQuestionId == aq.AppraisalQuestionId && c.MultiUserId == AppraisalsDetail.aav_Assign.EmployeeMultiUserId)
                                        .Where(c => !String.IsNullOrWhiteSpace(c.AnswerValue)).Count() == 0)
                    {
                        // Choosing index 0 while no non-blank answer is pending changes nothing.
                        if (p_PickerDynamic.SelectedIndex != 0)
                        {
                            // A pending entry with a blank value is reused if one exists, so no
                            // second record is created for the same question and user.
                            aa_Employee = AppraisalsDetail.l_UpdatedAppraisalAnswers.Where(s => s.AppraisalQuestionId == aq.AppraisalQuestionId && s.MultiUserId == AppraisalsDetail.aav_Assign.EmployeeMultiUserId).FirstOrDefault();
                            if (aa_Employee == null)
                            {
                                // AppraisalAnswerId is not set, so the new record keeps the
                                // property's default value.
                                aa_Employee = new AppraisalAnswers()
                                {
                                    AppraisalAssignId = AppraisalsDetail.aav_Assign.AppraisalAssignId,
                                    AppraisalQuestionId = aq.AppraisalQuestionId,
                                    MultiUserId = AppraisalsDetail.aav_Assign.EmployeeMultiUserId,
                                    Comments = "",
                                    AnswerOveridden = 0
                                };
                            }
                            aa_Employee.AnswerValue = selected;
                            AppraisalsDetail.AddToUpdateAppraisalAnswersList(aa_Employee);
                        }
                    }
                    else
                    {
                        // A non-blank pending answer exists here, so First() below always finds a
                        // record.
                        if (p_PickerDynamic.SelectedIndex != 0)
                        {
                            // The existing pending record is overwritten in place with the newly
                            // chosen item text.
                            aa_Employee = AppraisalsDetail.l_UpdatedAppraisalAnswers.Where(s => s.AppraisalQuestionId == aq.AppraisalQuestionId && s.MultiUserId == AppraisalsDetail.aav_Assign.EmployeeMultiUserId).First();
                            aa_Employee.AnswerValue = selected;
                            AppraisalsDetail.AddToUpdateAppraisalAnswersList(aa_Employee);
                        }
                        else
                        {
                            aa_Employee = AppraisalsDetail.l_UpdatedAppraisalAnswers.Where(s => s.AppraisalQuestionId == aq.AppraisalQuestionId && s.MultiUserId == AppraisalsDetail.aav_Assign.EmployeeMultiUserId).First();
                            // Resetting the picker to index 0 removes the pending answer instead
                            // of storing a blank value.
                            AppraisalsDetail.AddToRemoveUpdateAppraisalAnswersList(aa_Employee);
                        }
                    }
                }
            };
        }
        /// <summary>
        /// Manager twin of the employee picker handler, gated by b_ManagerEdit and keyed on
        /// ManagerAnswerMuid; index 0 again means no answer.
        /// </summary>
        public void UpdateAppraisalsManagerPickerFromProperties(Picker p_PickerDynamic, AppraisalQuestions aq)
        {
            AppraisalAnswers aa_Manager = null;
            p_PickerDynamic.SelectedIndexChanged += (sender, e) =>
            {
                if (AppraisalsDetail.b_ManagerEdit)
                {
                    string selected = p_PickerDynamic.Items[p_PickerDynamic.SelectedIndex];
                    // Counts only pending manager answers with a non-blank value for this
                    // question; when none exist, the branch below may create one.
                    if (AppraisalsDetail.l_UpdatedAppraisalAnswers.Where(c => c.AppraisalQuestionId == aq.AppraisalQuestionId && c.MultiUserId == AppraisalsDetail.aav_Assign.ManagerAnswerMuid)
                                          .Where(c => !String.IsNullOrWhiteSpace(c.AnswerValue)).Count() == 0)
                    {
                        if (p_PickerDynamic.SelectedIndex != 0)
                        {
                            aa_Manager = AppraisalsDetail.l_UpdatedAppraisalAnswers.Where(s => s.AppraisalQuestionId == aq.AppraisalQuestionId && s.MultiUserId == AppraisalsDetail.aav_Assign.ManagerAnswerMuid).FirstOrDefault();
                            if (aa_Manager == null)
                            {
                                aa_Manager = new AppraisalAnswers()
                                {
                                    AppraisalAssignId = AppraisalsDetail.aav_Assign.AppraisalAssignId,
                                    AppraisalQuestionId = aq.AppraisalQuestionId,
                                    MultiUserId = AppraisalsDetail.aav_Assign.ManagerAnswerMuid,
                                    Comments = "",
                                    AnswerOveridden = 0
                                };
                            }
                            aa_Manager.AnswerValue = selected;
                            AppraisalsDetail.AddToUpdateAppraisalAnswersList(aa_Manager);
                        }
                    }
                    else
                    {
                        // A non-blank manager answer is pending in this branch, so First() finds
                        // it either to update it or to remove it.
                        if (p_PickerDynamic.SelectedIndex != 0)
                        {
                            aa_Manager = AppraisalsDetail.l_UpdatedAppraisalAnswers.Where(s => s.AppraisalQuestionId == aq.AppraisalQuestionId && s.MultiUserId == AppraisalsDetail.aav_Assign.ManagerAnswerMuid).First();
                            aa_Manager.AnswerValue = selected;
                            AppraisalsDetail.AddToUpdateAppraisalAnswersList(aa_Manager);
                        }
                        else
                        {
                            aa_Manager = AppraisalsDetail.l_UpdatedAppraisalAnswers.Where(s => s.AppraisalQuestionId == aq.AppraisalQuestionId && s.MultiUserId == AppraisalsDetail.aav_Assign.ManagerAnswerMuid).First();
                            // Returning the manager picker to index 0 removes the pending manager
                            // answer rather than storing a blank.
                            AppraisalsDetail.AddToRemoveUpdateAppraisalAnswersList(aa_Manager);
                        }

                    }
                }
            };
        }
        #endregion
    }
    #endregion
}
