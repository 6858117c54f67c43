using System;
using System.Collections.Generic;
using Xamarin.Forms;
using System.Linq;
using System.Net.Http;
using Newtonsoft.Json;
using Plugin.Media.Abstractions;
using Plugin.Media;
using Bravatec.Xamarin.Forms;
using ImageCircle.Forms.Plugin.Abstractions;
using Bravatec.Xamarin.Forms.Menu;
using Bravatec.Xamarin.Forms.Controls;
using Plugin.Geolocator;
using Xamarin.Forms.Maps;
using FFImageLoading.Forms;

namespace Bravatec.Xamarin.Shell
{
    public partial class AppraisalsContent : MenuContainerPage
    {
        internal void AddToUpdateAppraisalAnswersList(AppraisalAnswers aa_Update)
        {
            //add the appraisal answer to the update list, but only add if it's not already in there,
            //if it is in there, then update it, otherwise you get duplicates if you have changed the same question a few times
            if (l_UpdatedAppraisalAnswers != null)
            {
                // An entry is identified by question and user together. A repeat change replaces
                // only AnswerValue and Comments on the held object, and keeps its other fields,
                // including AnswerOveridden.
                if (l_UpdatedAppraisalAnswers.Count(c => c.AppraisalQuestionId == aa_Update.AppraisalQuestionId && c.MultiUserId == aa_Update.MultiUserId) == 0)
                {
                    l_UpdatedAppraisalAnswers.Add(aa_Update);
                }
                else
                {
                    //update the one that we already have with the new value
                    var aa_Amend = l_UpdatedAppraisalAnswers.First(f => f.AppraisalQuestionId == aa_Update.AppraisalQuestionId && f.MultiUserId == aa_Update.MultiUserId);
                    aa_Amend.AnswerValue = aa_Update.AnswerValue;
                    aa_Amend.Comments = aa_Update.Comments;
                }
            }
            else
            {
                l_UpdatedAppraisalAnswers.Add(aa_Update);
            }

            //update the save button so it's active
            if (l_UpdatedAppraisalAnswers.Count > 0)
            {
                // Save is never re-enabled once the appraisal status is "Complete".
                if (!btn_Save.IsEnabled && aav_Assign.AppraisalStatus != "Complete")
                {
                    btn_Save.IsEnabled = true;
                }

                //if editing as an employee, mark the appraisal as edit by employee
                if (b_EmployeeEdit)
                {
                    // Any recorded change made in employee edit mode sets this status, including
                    // the automatic writes from combined sliders.
                    aav_Assign.AppraisalStatus = "Edited by Employee";
                }

                // This runs after the status change so that the button text reflects the new
                // status.
                SubmitButtonText();
            }
        }
        internal void AddToUpdateAppraisalObjectivesList(AppraisalObjectives ao_Update)
        {
            //add the appraisal answer to the update list, but only add if it's not already in there,
            //if it is in there, then update it, otherwise you get duplicates if you have changed the same question a few times
            if (l_AppraisalObjectives != null)
            {
                // Objectives are identified by AppraisalObjectiveId alone. A repeat change copies
                // every editable field onto the entry already held.
                if (l_UpdatedAppraisalObjectives.Count(c => c.AppraisalObjectiveId == ao_Update.AppraisalObjectiveId) == 0)
                {
                    l_UpdatedAppraisalObjectives.Add(ao_Update);
                }
                else
                {
                    //update the one that we already have with the new value
                    var ao_Amend = l_UpdatedAppraisalObjectives.First(f => f.AppraisalObjectiveId == ao_Update.AppraisalObjectiveId);
                    ao_Amend.ActionsFuture = ao_Update.ActionsFuture;
                    ao_Amend.ActionsPast = ao_Update.ActionsPast;
                    ao_Amend.ActualCompletionDate = ao_Update.ActualCompletionDate;
                    ao_Amend.CompleteDate = ao_Update.CompleteDate;
                    ao_Amend.CompletionType = ao_Update.CompletionType;
                    ao_Amend.EmployeeComments = ao_Update.EmployeeComments;
                    ao_Amend.EmployeeRating = ao_Update.EmployeeRating;
                    ao_Amend.ManagerComments = ao_Update.ManagerComments;
                    ao_Amend.ManagerRating = ao_Update.ManagerRating;
                    ao_Amend.Measure = ao_Update.Measure;
                    ao_Amend.Status = ao_Update.Status;
                    ao_Amend.SupportRequired = ao_Update.SupportRequired;
                    ao_Amend.TargetCompletionDate = ao_Update.TargetCompletionDate;
                }
            }
            else
            {
                l_UpdatedAppraisalObjectives.Add(ao_Update);
            }

            //update the save button so it's active
            //if it's not complete (ie submit is enabled) then it can be enabled
            if (!btn_Save.IsEnabled && btn_Submit.IsEnabled)
            {
                btn_Save.IsEnabled = true;
            }

            //if editing as an employee, mark the appraisal as edit by employee
            if (b_EmployeeEdit)
            {
                aav_Assign.AppraisalStatus = "Edited by Employee";
            }

            SubmitButtonText();
        }
        void UpdateSliderRatingAverage(AppraisalQuestions aq)
        {
            //get the other question to see what their average mark is, together with their mark for this question, maybe
            //divide by the amount of questions
            List<string> l_Qs = aq.QuestionParameters.Split(',').ToList();
            List<int> l_Vals = new List<int>();
            List<int> l_ManVals = new List<int>();
            double d_XMin = 0;
            double d_XMax = 1;

            foreach (var aqp in l_AppraisalQuestions)
            {
                if (l_Qs.Contains(aqp.AppraisalQuestionId.ToString()))
                {
                    //get the settings for the min & max
                    double d_QpMin = 0;
                    double d_QpMax = 1;
                    // The minimum is read from the first character only and the maximum from
                    // everything after the first '-'. For "1-5" this gives 1 and 5, but a
                    // two-digit minimum such as "10-20" gives 1. If TryParse fails it sets the out
                    // value to 0, not to its starting value.
                    Double.TryParse(aqp.QuestionParameters.Substring(0, 1), out d_QpMin);
                    Double.TryParse(aqp.QuestionParameters.Substring(aqp.QuestionParameters.IndexOf("-") + 1), out d_QpMax);
                    // d_XMin starts at 0 and d_XMax at 1, so the combined range always covers at
                    // least 0..1 and widens to the union of the linked questions' ranges. For
                    // example, "1-5" and "0-10" give 0..10.
                    if (d_QpMin < d_XMin)
                        d_XMin = d_QpMin;
                    if (d_QpMax > d_XMax)
                        d_XMax = d_QpMax;

                    //check edited first
                    if (l_UpdatedAppraisalAnswers.Count(c => c.AppraisalQuestionId == aqp.AppraisalQuestionId && c.MultiUserId == aav_Assign.EmployeeMultiUserId && !String.IsNullOrWhiteSpace(c.AnswerValue)) == 1)
                    {
                        var aa_Ans = l_UpdatedAppraisalAnswers.Single(s => s.AppraisalQuestionId == aqp.AppraisalQuestionId && s.MultiUserId == aav_Assign.EmployeeMultiUserId);
                        // Convert.ToInt32 throws on text that is not a whole number, such as
                        // "3.5". The combined slider stores its value as text, so only plain
                        // integers belong in linked answers.
                        l_Vals.Add(System.Convert.ToInt32(aa_Ans.AnswerValue));
                    }
                    else if (l_AppraisalAnswers.Count(c => c.AppraisalQuestionId == aqp.AppraisalQuestionId && c.MultiUserId == aav_Assign.EmployeeMultiUserId && !String.IsNullOrWhiteSpace(c.AnswerValue)) == 1)
                    {
                        var aa_Ans = l_AppraisalAnswers.Single(s => s.AppraisalQuestionId == aqp.AppraisalQuestionId && s.MultiUserId == aav_Assign.EmployeeMultiUserId);
                        l_Vals.Add(System.Convert.ToInt32(aa_Ans.AnswerValue));
                    }
                    else
                    {
                        // An unanswered linked question counts as the lowest minimum seen so far,
                        // so its value depends on where it falls in l_AppraisalQuestions.
                        l_Vals.Add(System.Convert.ToInt32(Math.Round(d_XMin)));
                    }
                }
            }

            //get the employee slider
            Slider sl_XEmp = null;
            Label lb_XEmp = null;
            // The slider and label are found through the grid's ClassId, "Emp" plus the question
            // id. If several grids match, the last one wins. A missing Slider or Label in its
            // StackLayout makes First throw.
            foreach (var v_Child in sl.Children.Where(w => w.GetType().ToString().EndsWith("Grid") && w.ClassId == "Emp" + aq.AppraisalQuestionId.ToString()))
            {
                var sl_CEmp = (StackLayout)(((Grid)v_Child).Children.First(w => w.GetType().ToString().EndsWith("StackLayout")));
                sl_XEmp = (Slider)sl_CEmp.Children.First(w => w.GetType().ToString().EndsWith("Slider"));
                lb_XEmp = (Label)sl_CEmp.Children.First(w => w.GetType().ToString().EndsWith("Label"));
            }

            if (sl_XEmp != null)
            {
                sl_XEmp.Minimum = d_XMin;
                sl_XEmp.Maximum = d_XMax;
                //set the slider value to the average of the values we got, but must check if the answer has been overidden, in which case use that instead
                d_ValSlider = 0;
                double d_Avg = 0;
                if (l_Vals.Count > 0)
                {
                    d_ValSlider = Convert.ToDouble(l_Vals.Min());
                    // Math.Round uses banker's rounding. For the values 2, 3 and 5 the average is
                    // 3.33, which gives 3. The values 2 and 3 give 2.5, which rounds to 2.
                    d_Avg = Math.Round(l_Vals.Average());
                }

                //if this is overidden in our answers lists, then update value accordingly
                var aa_ExistingEmp = l_UpdatedAppraisalAnswers.FirstOrDefault(f => f.AppraisalQuestionId == aq.AppraisalQuestionId && f.MultiUserId == aav_Assign.EmployeeMultiUserId && !String.IsNullOrWhiteSpace(f.AnswerValue));
                if (aa_ExistingEmp == null)
                {
                    aa_ExistingEmp = l_AppraisalAnswers.FirstOrDefault(f => f.AppraisalQuestionId == aq.AppraisalQuestionId && f.MultiUserId == aav_Assign.EmployeeMultiUserId && !String.IsNullOrWhiteSpace(f.AnswerValue));
                }
                if (aa_ExistingEmp != null)
                {
                    //load in the existing value & see whether it's overidden
                    if (aa_ExistingEmp.AnswerOveridden.HasValue && aa_ExistingEmp.AnswerOveridden.Value == 1)
                    {
                        Double.TryParse(aa_ExistingEmp.AnswerValue, out d_ValSlider);
                    }
                    else if (l_Vals.Count > 0)
                    {
                        d_ValSlider = d_Avg;
                    }
                }
                else if (l_Vals.Count > 0)
                {
                    d_ValSlider = d_Avg;
                }

                if (aa_ExistingEmp != null && aa_ExistingEmp.AnswerOveridden.HasValue && aa_ExistingEmp.AnswerOveridden.Value == 1)
                {
                    lb_XEmp.Text = d_ValSlider + " / " + System.Convert.ToInt32(d_XMax) + " * Overidden";
                }
                else
                {
                    lb_XEmp.Text = d_ValSlider + " / " + System.Convert.ToInt32(d_XMax);
                }

                // The label is set before Value. This assumes no ValueChanged handler runs
                // differently here.
                sl_XEmp.Value = d_ValSlider;

                // Only the side being edited writes the recalculated value back. This marks the
                // appraisal "Edited by Employee" and enables Save through
                // AddToUpdateAppraisalAnswersList.
                if (b_EmployeeEdit)
                {
                    //add this one to our list of updated ones if new, or just modify the existing one
                    if (aa_ExistingEmp == null)
                    {
                        // Id 0 marks an answer with no stored record yet. AnswerOveridden 0 keeps
                        // it following the average on later recalculations.
                        aa_ExistingEmp = new AppraisalAnswers() { AppraisalAnswerId = 0, AppraisalAssignId = aav_Assign.AppraisalAssignId, AppraisalQuestionId = aq.AppraisalQuestionId, MultiUserId = aav_Assign.EmployeeMultiUserId, Comments = "", AnswerOveridden = 0 };
                    }
                    aa_ExistingEmp.AnswerValue = d_ValSlider.ToString();
                    AddToUpdateAppraisalAnswersList(aa_ExistingEmp);
                }
            }

            //repeat for manager
            foreach (var aqp in l_AppraisalQuestions)
            {
                if (l_Qs.Contains(aqp.AppraisalQuestionId.ToString()))
                {
                    //get the settings for the min & max
                    double d_QpMin = 0;
                    double d_QpMax = 1;
                    Double.TryParse(aqp.QuestionParameters.Substring(0, 1), out d_QpMin);
                    Double.TryParse(aqp.QuestionParameters.Substring(aqp.QuestionParameters.IndexOf("-") + 1), out d_QpMax);
                    if (d_QpMin < d_XMin)
                        d_XMin = d_QpMin;
                    if (d_QpMax > d_XMax)
                        d_XMax = d_QpMax;

                    //check edited first
                    if (l_UpdatedAppraisalAnswers.Count(c => c.AppraisalQuestionId == aqp.AppraisalQuestionId && c.MultiUserId == aav_Assign.ManagerAnswerMuid && !String.IsNullOrWhiteSpace(c.AnswerValue)) == 1)
                    {
                        var aa_Ans = l_UpdatedAppraisalAnswers.Single(s => s.AppraisalQuestionId == aqp.AppraisalQuestionId && s.MultiUserId == aav_Assign.ManagerAnswerMuid);
                        l_ManVals.Add(System.Convert.ToInt32(aa_Ans.AnswerValue));
                    }
                    else if (l_AppraisalAnswers.Count(c => c.AppraisalQuestionId == aqp.AppraisalQuestionId && c.MultiUserId == aav_Assign.ManagerAnswerMuid && !String.IsNullOrWhiteSpace(c.AnswerValue)) == 1)
                    {
                        var aa_Ans = l_AppraisalAnswers.Single(s => s.AppraisalQuestionId == aqp.AppraisalQuestionId && s.MultiUserId == aav_Assign.ManagerAnswerMuid);
                        l_ManVals.Add(System.Convert.ToInt32(aa_Ans.AnswerValue));
                    }
                    else
                    {
                        l_ManVals.Add(System.Convert.ToInt32(Math.Round(d_XMin)));
                    }
                }
            }

            //get the manager slider
            Slider sl_XMan = null;
            Label lb_XMan = null;
            // The manager grid is found by ClassId "Man" plus the question id, and the answers are
            // keyed by ManagerAnswerMuid rather than by the employee id.
            foreach (var v_Child in sl.Children.Where(w => w.GetType().ToString().EndsWith("Grid") && w.ClassId == "Man" + aq.AppraisalQuestionId.ToString()))
            {
                var sl_CMan = (StackLayout)(((Grid)v_Child).Children.First(w => w.GetType().ToString().EndsWith("StackLayout")));
                sl_XMan = (Slider)sl_CMan.Children.First(w => w.GetType().ToString().EndsWith("Slider"));
                lb_XMan = (Label)sl_CMan.Children.First(w => w.GetType().ToString().EndsWith("Label"));
            }

            if (sl_XMan != null)
            {
                sl_XMan.Minimum = d_XMin;
                sl_XMan.Maximum = d_XMax;
                //set the slider value to the average of the values we got, but must check if the answer has been overidden, in which case use that instead
                d_ManValSlider = 0;
                double d_ManAvg = 0;
                if (l_ManVals.Count > 0)
                {
                    d_ManValSlider = Convert.ToDouble(l_ManVals.Min());
                    d_ManAvg = Math.Round(l_ManVals.Average());
                }

                //if this is overidden in our answers lists, then update value accordingly
                var aa_ExistingMan = l_UpdatedAppraisalAnswers.FirstOrDefault(f => f.AppraisalQuestionId == aq.AppraisalQuestionId && f.MultiUserId == aav_Assign.ManagerAnswerMuid && !String.IsNullOrWhiteSpace(f.AnswerValue));
                if (aa_ExistingMan == null)
                {
                    aa_ExistingMan = l_AppraisalAnswers.FirstOrDefault(f => f.AppraisalQuestionId == aq.AppraisalQuestionId && f.MultiUserId == aav_Assign.ManagerAnswerMuid && !String.IsNullOrWhiteSpace(f.AnswerValue));
                }
                if (aa_ExistingMan != null)
                {
                    //load in the existing value & see whether it's overidden
                    if (aa_ExistingMan.AnswerOveridden.HasValue && aa_ExistingMan.AnswerOveridden.Value == 1)
                    {
                        Double.TryParse(aa_ExistingMan.AnswerValue, out d_ManValSlider);
                    }
                    else if (l_ManVals.Count > 0)
                    {
                        d_ManValSlider = d_ManAvg;
                    }
                }
                else if (l_ManVals.Count > 0)
                {
                    d_ManValSlider = d_ManAvg;
                }

                if (aa_ExistingMan != null && aa_ExistingMan.AnswerOveridden.HasValue && aa_ExistingMan.AnswerOveridden.Value == 1)
                {
                    lb_XMan.Text = d_ManValSlider + " / " + System.Convert.ToInt32(d_XMax) + " * Overidden";
                }
                else
                {
                    lb_XMan.Text = d_ManValSlider + " / " + System.Convert.ToInt32(d_XMax);
                }

                sl_XMan.Value = d_ManValSlider;

                if (b_ManagerEdit)
                {
                    //add this one to our list of updated ones if new, or just modify the existing one
                    if (aa_ExistingMan == null)
                    {
                        aa_ExistingMan = new AppraisalAnswers() { AppraisalAnswerId = 0, AppraisalAssignId = aav_Assign.AppraisalAssignId, AppraisalQuestionId = aq.AppraisalQuestionId, MultiUserId = aav_Assign.ManagerAnswerMuid, Comments = "", AnswerOveridden= 0 };
                    }
                    aa_ExistingMan.AnswerValue = d_ManValSlider.ToString();
                    AddToUpdateAppraisalAnswersList(aa_ExistingMan);
                }
            }
        }

        void CheckTalentRatingParamsAndUpdate()
        {
            // This runs only when exactly one TalentRating question exists. With none or several,
            // the grid is left alone.
            if (l_AppraisalQuestions.Count(c => c.QuestionType == "TalentRating") == 1)
            {
                AppraisalQuestions aq = l_AppraisalQuestions.First(f => f.QuestionType == "TalentRating");

                //breakdown the parameters
                List<string> l_Params = aq.QuestionParameters.Split(new char[] { ';' }, StringSplitOptions.RemoveEmptyEntries).ToList();

                //first one or so is our grid details
                //but we don't really need this for now
                int.Parse(l_Params[0].Substring(0, l_Params.First().IndexOf("x")));
                int.Parse(l_Params[0].Substring(l_Params.First().IndexOf("x") + 1));

                //the others are our X & Y questions
                int i_XQuestion = 0;
                int i_YQuestion = 0;
                for (int i = 1; i < l_Params.Count; i++)
                {
                    string s_Param = l_Params[i];
                    if (s_Param.StartsWith("XQuestion:"))
                    {
                        // Substring(10) skips the 10 characters of "XQuestion:". The Y test omits
                        // the colon but skips the same length, so "YQuestion:15" gives 15.
                        i_XQuestion = int.Parse(s_Param.Substring(10));
                    }
                    else if (s_Param.StartsWith("YQuestion"))
                    {
                        i_YQuestion = int.Parse(s_Param.Substring(10));
                    }
                }

                //check we have our two detail parms
                if (i_XQuestion > 0 && i_YQuestion > 0)
                {
                    //update the graph
                    UpdateTalentRating(aq, i_XQuestion, i_YQuestion);
                }
            }
        }
    }
}
