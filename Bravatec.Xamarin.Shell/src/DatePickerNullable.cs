/*
 * Shows a single "-" button that, when pressed, hides the whole control and stamps the current
 * time into an appraisal record. Without an objective, it writes today's date as dd/MM/yyyy text
 * into the employee's or manager's answer, creating one when none is passed. With an objective,
 * ObjectiveDate picks which date is set. Either way the record is queued on the AppraisalsContent
 * update lists.
 */
using Bravatec.Xamarin.Forms;
using System;
using Xamarin.Forms;
namespace Bravatec.Xamarin.Shell
{
    public class DatePickerNullable : Grid
    {
        private AppraisalsContent ac_Current;
        private DataManager DataManager;

        public DatePickerNullable(DataManager dataManager, bool b_Editable, AppraisalsContent ac, string User, AppraisalAnswers aa, AppraisalQuestions aq, AppraisalObjectives ao, string ObjectiveDate)
        {
            DataManager = dataManager;
            ac_Current = ac;
            Button btn_BG = new Button() { HorizontalOptions = LayoutOptions.FillAndExpand, Text = "-", BackgroundColor = Color.White, TextColor = DataManager.Options.DarkerGrey, HeightRequest = 20 };
            // A read-only control keeps the button shown but unclickable.
            if (!b_Editable)
                btn_BG.IsEnabled = false;

            btn_BG.Clicked += (sender, e) =>
            {
                IsVisible = false;

                if (ao == null)
                {
                    // Only the exact strings "Employee" and "Manager" act; any other User leaves
                    // the answer unchanged and unqueued.
                    if (User == "Employee")
                    {
                        if (aa == null)
                        {
                            // A new answer starts with id 0; because aa is captured by the
                            // handler, later presses reuse this object.
                            aa = new AppraisalAnswers() { AppraisalAnswerId = 0, AppraisalAssignId = ac_Current.aav_Assign.AppraisalAssignId, AppraisalQuestionId = aq.AppraisalQuestionId, MultiUserId = ac_Current.aav_Assign.EmployeeMultiUserId, Comments = "", AnswerOveridden = 0 };
                        }
                        aa.AnswerValue = DateTime.Now.ToString("dd/MM/yyyy");
                        ac_Current.AddToUpdateAppraisalAnswersList(aa);
                    }

                    if (User == "Manager")
                    {
                        if (aa == null)
                        {
                            // Differs from the employee case only in taking the manager's user id.
                            aa = new AppraisalAnswers() { AppraisalAnswerId = 0, AppraisalAssignId = ac_Current.aav_Assign.AppraisalAssignId, AppraisalQuestionId = aq.AppraisalQuestionId, MultiUserId = ac_Current.aav_Assign.ManagerMultiUserId, Comments = "", AnswerOveridden = 0 };
                        }
                        aa.AnswerValue = DateTime.Now.ToString("dd/MM/yyyy");
                        ac_Current.AddToUpdateAppraisalAnswersList(aa);
                    }
                }//objective
                else
                {
                    string dt = DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss.fff");

                    // Any ObjectiveDate other than these three keys still queues the objective,
                    // with no date changed.
                    if (ObjectiveDate == "Completion")
                        ao.CompleteDate = ao.CompleteDate = DateTime.Parse(dt);

                    if (ObjectiveDate == "TargetCompletion")
                        ao.TargetCompletionDate = DateTime.Parse(dt);

                    if (ObjectiveDate == "ActualCompletion")
                        ao.ActualCompletionDate = DateTime.Parse(dt);

                    ac_Current.AddToUpdateAppraisalObjectivesList(ao);
                }
            };


            Children.Add(btn_BG);
        }
    }
}
