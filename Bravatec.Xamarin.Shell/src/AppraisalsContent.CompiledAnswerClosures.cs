/*
 * Event handlers that keep the employee's and the manager's answer records for one appraisal
 * question in step with its text box, sliders and switches, and load a results page in a web view.
 * Each handler fetches its record through FindOrCreateAnswer once, caches it on blx.aa_Employee or
 * blx.aa_Manager, writes the new value and passes the record to
 * bgo.AddToUpdateAppraisalAnswersList. Later events reuse the cached record, so edits build up on
 * one object. Slider handlers also redraw a value label.
 */
using System;
using System.Linq;
using Xamarin.Forms;
using Bravatec.Xamarin.Forms;
using Bravatec.Xamarin.Forms.Menu;

namespace Bravatec.Xamarin.Shell
{
    public partial class AppraisalsContent : MenuContainerPage
    {
        private sealed partial class cq
        {
            /// <summary>
            /// Searches bgo.l_UpdatedAppraisalAnswers first so that edits not yet saved take
            /// precedence over the loaded bgo.l_AppraisalAnswers. If neither list has the question
            /// and user pair, it returns an unsaved record with AppraisalAnswerId 0 that is in
            /// neither list until a caller passes it on.
            /// </summary>
            internal AppraisalAnswers FindOrCreateAnswer(long multiUserId)
            {
                var bgo = blx.blw.bhj.bgo;
                AppraisalQuestions aq = blx.blw.aq;

                AppraisalAnswers answer = bgo.l_UpdatedAppraisalAnswers.FirstOrDefault(c => c.AppraisalQuestionId == aq.AppraisalQuestionId && c.MultiUserId == multiUserId);
                if (answer == null)
                {
                    answer = bgo.l_AppraisalAnswers.FirstOrDefault(c => c.AppraisalQuestionId == aq.AppraisalQuestionId && c.MultiUserId == multiUserId);
                }
                if (answer == null)
                {
                    answer = new AppraisalAnswers
                    {
                        AppraisalAnswerId = 0,
                        AppraisalAssignId = bgo.aav_Assign.AppraisalAssignId,
                        AppraisalQuestionId = aq.AppraisalQuestionId,
                        MultiUserId = multiUserId,
                        Comments = "",
                        AnswerOveridden = 0
                    };
                }
                return answer;
            }

            internal void ManagerTextAnswer_TextChanged(object sender, TextChangedEventArgs e)
            {
                var bgo = blx.blw.bhj.bgo;
                if (blx.aa_Manager == null)
                {
                    blx.aa_Manager = FindOrCreateAnswer(bgo.aav_Assign.ManagerAnswerMuid);
                }
                // Every keystroke rewrites the value and passes the same cached record to the
                // update list again.
                blx.aa_Manager.AnswerValue = ed_ManTextAnswer.Text;
                bgo.AddToUpdateAppraisalAnswersList(blx.aa_Manager);
            }

            internal void EmployeeSlider_ValueChanged(object sender, ValueChangedEventArgs e)
            {
                var bgo = blx.blw.bhj.bgo;
                // Math.Round rounds halves to even, so 3.6 gives 4 and 2.5 gives 2.
                double value = Math.Round(e.NewValue);
                // The override test compares the text forms of the stored slider value and the
                // rounded value. A stored 4 and a new 4 both give "4", so the value is not
                // overridden; 5 against 4 is.
                bool overridden = bgo.d_ValSlider.ToString() != value.ToString();

                if (overridden)
                {
                    // With value 4 and d_Max 5 this shows "4 / 5 * Overidden".
                    lbl_EmpSliderValueAvg.Text = value.ToString() + " / " + Convert.ToInt32(d_Max) + " * Overidden";
                }
                else
                {
                    lbl_EmpSliderValueAvg.Text = value.ToString() + " / " + Convert.ToInt32(d_Max);
                }

                if (blx.aa_Employee == null)
                {
                    blx.aa_Employee = FindOrCreateAnswer(bgo.aav_Assign.EmployeeMultiUserId);
                }
                blx.aa_Employee.AnswerValue = value.ToString();
                if (overridden)
                {
                    // The flag is only ever set to 1 here, never cleared, so moving back to the
                    // stored value leaves it at 1.
                    blx.aa_Employee.AnswerOveridden = 1;
                }
                // The record is always updated in memory, but it goes to the update list only when
                // employee editing is on.
                if (bgo.b_EmployeeEdit)
                {
                    bgo.AddToUpdateAppraisalAnswersList(blx.aa_Employee);
                }
            }

            internal void ManagerSlider_ValueChanged(object sender, ValueChangedEventArgs e)
            {
                var bgo = blx.blw.bhj.bgo;
                double value = Math.Round(e.NewValue);
                bool overridden = bgo.d_ManValSlider.ToString() != value.ToString();

                if (overridden)
                {
                    lbl_ManSliderValueAvg.Text = value.ToString() + " / " + Convert.ToInt32(d_Max) + " * Overidden";
                }
                else
                {
                    lbl_ManSliderValueAvg.Text = value.ToString() + " / " + Convert.ToInt32(d_Max);
                }

                if (blx.aa_Manager == null)
                {
                    blx.aa_Manager = FindOrCreateAnswer(bgo.aav_Assign.ManagerAnswerMuid);
                }
                blx.aa_Manager.AnswerValue = value.ToString();
                if (overridden)
                {
                    blx.aa_Manager.AnswerOveridden = 1;
                }
                // Same as the employee slider, gated by the manager edit flag instead.
                if (bgo.b_ManagerEdit)
                {
                    bgo.AddToUpdateAppraisalAnswersList(blx.aa_Manager);
                }
            }

            internal void EmployeeSwitch_Toggled(object sender, ToggledEventArgs e)
            {
                var bgo = blx.blw.bhj.bgo;
                Switch sw = (Switch)sender;

                // Switches change answers only for questions of type "AutomateSubmission"; for any
                // other type the toggle does nothing.
                if (blx.blw.aq.QuestionType == "AutomateSubmission")
                {
                    if (blx.aa_Employee == null)
                    {
                        blx.aa_Employee = FindOrCreateAnswer(bgo.aav_Assign.EmployeeMultiUserId);
                    }

                    // Turning the switch on changes no value here. When the first entry of
                    // sa_Parameters is "Yes", a confirmation is queued on the main thread;
                    // otherwise nothing happens. Turning it off writes "No" and queues the record
                    // with no edit-flag check.
                    if (sw.IsToggled)
                    {
                        if (sa_Parameters[0] == "Yes")
                        {
                            Device.BeginInvokeOnMainThread(() => ConfirmEmployeeAutomateSubmission(sw));
                        }
                    }
                    else
                    {
                        blx.aa_Employee.AnswerValue = "No";
                        bgo.AddToUpdateAppraisalAnswersList(blx.aa_Employee);
                    }
                }
            }

            internal void ManagerSwitch_Toggled(object sender, ToggledEventArgs e)
            {
                var bgo = blx.blw.bhj.bgo;
                Switch sw = (Switch)sender;

                if (blx.blw.aq.QuestionType == "AutomateSubmission")
                {
                    if (blx.aa_Manager == null)
                    {
                        blx.aa_Manager = FindOrCreateAnswer(bgo.aav_Assign.ManagerMultiUserId);
                    }

                    if (sw.IsToggled)
                    {
                        if (sa_Parameters[0] == "Yes")
                        {
                            Device.BeginInvokeOnMainThread(() => ConfirmManagerAutomateSubmission(sw));
                        }
                    }
                    else
                    {
                        blx.aa_Manager.AnswerValue = "No";
                        bgo.AddToUpdateAppraisalAnswersList(blx.aa_Manager);
                    }
                }
            }

            internal void SsoGuid_Received(IAsyncResult result)
            {
                var bgo = blx.blw.bhj.bgo;
                try
                {
                    // Reading the result can throw, so it sits inside the try, and any failure
                    // goes to GenericFaultHandling.
                    string s_SsoGuid = bgo.DataManager.DataAccess.GetObject<StringResult>(result).Value;
                    // The web view source is set through the main thread because Xamarin.Forms
                    // controls must be changed on the UI thread. The address carries the current
                    // user's MultiUserId and the received token.
                    Device.BeginInvokeOnMainThread(() =>
                    {
                        wb_Results.Source = "https://dashboard.example/webview/portal/AppraisalAll.aspx?multiuserid=" + bgo.DataManager.MultiUser.MultiUserId + "&SSO=" + s_SsoGuid;
                    });
                }
                catch (Exception ex)
                {
                    bgo.DataManager.GenericFaultHandling(ex);
                }
            }
        }

        /// <summary>
        /// Holds the label and owning cq for an employee rating slider, so its handler can reach
        /// the shared answer state through Owner.
        /// </summary>
        private sealed class EmployeeSliderState
        {
            public Label lbl_EmpSliderValue;
            public cq Owner;

            internal void EmployeeRatingSlider_ValueChanged(object sender, ValueChangedEventArgs e)
            {
                var bgo = Owner.blx.blw.bhj.bgo;
                AppraisalQuestions aq = Owner.blx.blw.aq;
                double value = Math.Round(e.NewValue);

                // The maximum shown is the text after the first "-" in QuestionParameters, so
                // "1-10" gives "4 / 10". With no "-", IndexOf returns -1, the substring starts at
                // 0 and the whole string is shown.
                lbl_EmpSliderValue.Text = value.ToString() + " / " + aq.QuestionParameters.Substring(aq.QuestionParameters.IndexOf("-") + 1);

                if (Owner.blx.aa_Employee == null)
                {
                    Owner.blx.aa_Employee = Owner.FindOrCreateAnswer(bgo.aav_Assign.EmployeeMultiUserId);
                }
                Owner.blx.aa_Employee.AnswerValue = value.ToString();
                bgo.AddToUpdateAppraisalAnswersList(Owner.blx.aa_Employee);

                // Picks questions of type "SliderRatingAverage" aimed at employees whose
                // parameters contain this question's id as text.
                Func<AppraisalQuestions, bool> isAverageOfQuestion = c => c.QuestionType == "SliderRatingAverage"
                    && c.QuestionParameters.Contains(aq.AppraisalQuestionId.ToString())
                    && c.Target.Contains("Employee");

                // The average is recalculated only when exactly one question matches; with none or
                // several, nothing is recalculated.
                if (bgo.l_AppraisalQuestions.Count(isAverageOfQuestion) == 1)
                {
                    AppraisalQuestions averageQuestion = bgo.l_AppraisalQuestions.First(isAverageOfQuestion);
                    bgo.UpdateSliderRatingAverage(averageQuestion);
                }
            }
        }

        private sealed partial class cv
        {
            /// <summary>
            /// Fields the manager counterpart needs: its value label, the section and the owning cq
            /// whose shared answer state it uses.
            /// </summary>
            public Label lbl_ManSliderValue;
            public AppraisalSections as_Sec;
            public cq Owner;
        }
    }
}
