/*
 * Event handlers for an appraisal page's sign-off switches, response date pickers and objective
 * completion type pickers. They all work on fields the page shares: the current assignment
 * aav_Assign, question aq, objective ao, the employee and manager answers, and the loaded and
 * pending answer and objective lists. Edits are staged through AddToUpdateAppraisalAnswersList and
 * AddToUpdateAppraisalObjectivesList. When the user confirms a sign-off, the handler also calls
 * SaveNextAnswer(true) and sends the new status to the "UpdateAppraisalStatus" procedure. That
 * call returns through UpdateAppraisalStatusCompleted.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using Xamarin.Forms;

using Bravatec.Xamarin.Forms;
using Bravatec.Xamarin.Forms.Menu;

namespace Bravatec.Xamarin.Shell
{
    public partial class AppraisalsContent : MenuContainerPage
    {
        /// <summary>Event that is triggered when the user has completed the Employee Sign Off.</summary>
        /// <param name="sender">Contextual object reference. (Object)</param>
        /// <param name="e">Transporter object shipped with the event. (EventArgs)</param>
        private async void Sw_Employee_Toggled(object sender, EventArgs e)
        {
            // This reads the shared sw switch, not sender. Setting the switch back to off below
            // raises this event again, and this guard makes that second call return at once.
            if (!sw.IsToggled)
                return;
            // The title comes from sa_Parameters[1], and the sheet has no cancel or destroy
            // button. Any result other than "Yes" counts as a refusal.
            string s_Acceptance = await DisplayActionSheet(sa_Parameters[1], null, null,
                "Yes", "No");
            if (s_Acceptance == "Yes")
            {
                aa_Employee.AnswerValue = "Yes";
                AddToUpdateAppraisalAnswersList(aa_Employee);

                // The whole assignment is marked complete and time-stamped before
                // SaveNextAnswer(true) runs. This way the save sees the final status.
                aav_Assign.AppraisalStatus = "Complete";
                aav_Assign.CompleteDate = DateTime.Now;
                SaveNextAnswer(true);
                // The switch is disabled after a confirmed sign-off, so it cannot be turned off
                // again on this page.
                sw.IsEnabled = false;

                // The status is sent with the current user's MultiUserId as the amending user. The
                // result comes back through UpdateAppraisalStatusCompleted.
                DataManager.DataAccess.CallProcedure(DataManager.SessionId, "UpdateAppraisalStatus",
                    new List<Param>() {
                    new Param("AmendId", DataManager.MultiUser.MultiUserId),
                    new Param("AppraisalAssignId", aav_Assign.AppraisalAssignId),
                    new Param("Status", aav_Assign.AppraisalStatus)
                    },
                    UpdateAppraisalStatusCompleted
                );
            }
            else
                sw.IsToggled = false;
        }

        /// <summary>Event that is triggered when the user has completed the Manager Sign Off.</summary>
        /// <param name="sender">Contextual object reference. (Object)</param>
        /// <param name="e">Transporter object shipped with the event. (EventArgs)</param>
        private async void Sw_Manager_Toggled(object sender, EventArgs e)
        {
            // This reads the shared sw switch, as the employee handler does. The guard stops the
            // event raised by the reset below from asking again.
            if (!sw.IsToggled)
                return;
            // This shows the same confirmation sheet as the employee sign-off. Only "Yes" goes on.
            string s_Acceptance = await DisplayActionSheet(sa_Parameters[1], null, null,
                "Yes", "No");
            if (s_Acceptance == "Yes")
            {
                // This flow matches the employee sign-off but records the manager's answer. Either
                // confirmation therefore completes the assignment.
                aa_Manager.AnswerValue = "Yes";
                AddToUpdateAppraisalAnswersList(aa_Manager);

                aav_Assign.AppraisalStatus = "Complete";
                aav_Assign.CompleteDate = DateTime.Now;
                SaveNextAnswer(true);
                sw.IsEnabled = false;

                DataManager.DataAccess.CallProcedure(DataManager.SessionId, "UpdateAppraisalStatus",
                    new List<Param>() {
                    new Param("AmendId", DataManager.MultiUser.MultiUserId),
                    new Param("AppraisalAssignId", aav_Assign.AppraisalAssignId),
                    new Param("Status", aav_Assign.AppraisalStatus)
                    },
                    UpdateAppraisalStatusCompleted
                );
            }
            else
                sw.IsToggled = false;
        }

        /// <summary>Event that is triggered when the user has made a change to the Employee response date.</summary>
        /// <param name="sender">Contextual object reference. (Object)</param>
        /// <param name="e">Transporter object shipped with the event. (EventArgs)</param>
        private void Dp_Employee_DateSelected(object sender, DateChangedEventArgs e)
        {
            // The answer record is looked up only once and then kept in the field. Later date
            // changes overwrite its value directly.
            if (aa_Employee == null)
            {
                // Pending edits are searched first, so an answer already edited in this session is
                // reused rather than duplicated.
                aa_Employee = l_UpdatedAppraisalAnswers.Where(c =>
                    c.AppraisalQuestionId == aq.AppraisalQuestionId &&
                    c.MultiUserId == aav_Assign.EmployeeMultiUserId
                ).FirstOrDefault();
                if (aa_Employee == null)
                {
                    // If there is no pending edit, this falls back to the answers loaded for the
                    // appraisal.
                    aa_Employee = l_AppraisalAnswers.Where(c =>
                        c.AppraisalQuestionId == aq.AppraisalQuestionId &&
                        c.MultiUserId == aav_Assign.EmployeeMultiUserId
                    ).FirstOrDefault();
                }
                if (aa_Employee == null)
                {
                    // A new record gets AppraisalAnswerId 0, an empty comment and no override. It
                    // is built for the employee's MultiUserId on the current question.
                    aa_Employee = new AppraisalAnswers()
                    {
                        AppraisalAnswerId = 0,
                        AppraisalAssignId = aav_Assign.AppraisalAssignId,
                        AppraisalQuestionId = aq.AppraisalQuestionId,
                        MultiUserId = aav_Assign.EmployeeMultiUserId,
                        Comments = "",
                        AnswerOveridden = 0
                    };
                }
            }
            // The date is stored as text with a two-digit day, a two-digit month and a four-digit
            // year, in that order, separated by slashes.
            aa_Employee.AnswerValue = dp_Employee.Date.ToString("dd/MM/yyyy");
            AddToUpdateAppraisalAnswersList(aa_Employee);
        }

        /// <summary>Event that is triggered when the user has made a change to the Manager response date.</summary>
        /// <param name="sender">Contextual object reference. (Object)</param>
        /// <param name="e">Transporter object shipped with the event. (EventArgs)</param>
        private void Dp_Manager_DateSelected(object sender, DateChangedEventArgs e)
        {
            // The lookup order matches the employee handler: the cached field, then pending edits,
            // then loaded answers, then a new record. Here the match uses ManagerAnswerMuid.
            if (aa_Manager == null)
            {
                aa_Manager = l_UpdatedAppraisalAnswers.Where(c =>
                    c.AppraisalQuestionId == aq.AppraisalQuestionId &&
                    c.MultiUserId == aav_Assign.ManagerAnswerMuid
                ).FirstOrDefault();
                if (aa_Manager == null)
                {
                    aa_Manager = l_AppraisalAnswers.Where(c =>
                        c.AppraisalQuestionId == aq.AppraisalQuestionId &&
                        c.MultiUserId == aav_Assign.ManagerAnswerMuid
                    ).FirstOrDefault();
                }
                if (aa_Manager == null)
                {
                    // A new manager answer is keyed by ManagerAnswerMuid, not by an employee id.
                    aa_Manager = new AppraisalAnswers()
                    {
                        AppraisalAnswerId = 0,
                        AppraisalAssignId = aav_Assign.AppraisalAssignId,
                        AppraisalQuestionId = aq.AppraisalQuestionId,
                        MultiUserId = aav_Assign.ManagerAnswerMuid,
                        Comments = "",
                        AnswerOveridden = 0
                    };
                }
            }
            aa_Manager.AnswerValue = dp_Manager.Date.ToString("dd/MM/yyyy");
            AddToUpdateAppraisalAnswersList(aa_Manager);
        }

        /// <summary>Event that is triggered when the user has changed the completion type of an objective.</summary>
        /// <param name="sender">Contextual object reference. (Object)</param>
        /// <param name="e">Transporter object shipped with the event. (EventArgs)</param>
        private void P_CompletionType_SelectedIndexChanged(object sender, EventArgs e)
        {
            // A SelectedIndex of -1 means nothing is selected, so nothing changes.
            PickerExtended p_CompletionType = (PickerExtended)sender;
            if (p_CompletionType.SelectedIndex != -1)
            {
                // Only the item text "Set date" shows the date rows. Any other choice hides them.
                bool b_SetDate = p_CompletionType.Items[p_CompletionType.SelectedIndex].ToString() == "Set date";
                // This expects the picker to sit in a Grid that sits in a StackLayout. The date
                // grids are siblings of that Grid.
                StackLayout sl_Parent = (StackLayout)((Grid)p_CompletionType.Parent).Parent;
                // The date grids are found through a ClassId built from the shared ao field. First
                // throws if no such grid exists.
                Grid gr_Target = (Grid)sl_Parent.Children.First(f =>
                    f.GetType().ToString().EndsWith("Grid") && f.ClassId == "TargetCompletionDate_" + ao.AppraisalObjectiveId.ToString()
                );
                Grid gr_Actual = (Grid)sl_Parent.Children.First(f =>
                    f.GetType().ToString().EndsWith("Grid") && f.ClassId == "ActualCompletionDate_" + ao.AppraisalObjectiveId.ToString()
                );
                gr_Target.IsVisible = b_SetDate;
                gr_Actual.IsVisible = b_SetDate;

                // The objective id is the text after the first underscore in the picker's ClassId.
                // For "X_42", IndexOf gives 1 and the substring starts at 2, giving "42". If there
                // is no underscore, the whole ClassId is used.
                string s_Class = p_CompletionType.ClassId.Substring(p_CompletionType.ClassId.IndexOf("_") + 1);
                AppraisalObjectives ao_Update = null;
                // A list is used only when it holds exactly one matching objective. Pending edits
                // are checked before the loaded objectives.
                if (l_UpdatedAppraisalObjectives.Count(c => c.AppraisalObjectiveId.ToString() == s_Class) == 1)
                    ao_Update = l_UpdatedAppraisalObjectives.First(f => f.AppraisalObjectiveId.ToString() == s_Class);
                else if (l_AppraisalObjectives.Count(c => c.AppraisalObjectiveId.ToString() == s_Class) == 1)
                    ao_Update = l_AppraisalObjectives.First(f => f.AppraisalObjectiveId.ToString() == s_Class);
                // The chosen item text itself becomes the CompletionType. The objective is then
                // staged for saving.
                ao_Update.CompletionType = p_CompletionType.Items[p_CompletionType.SelectedIndex];
                AddToUpdateAppraisalObjectivesList(ao_Update);
            }
        }
    }
}
