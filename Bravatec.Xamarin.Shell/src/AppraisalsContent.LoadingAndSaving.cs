/*
 * Loads an appraisal and saves its edits for the appraisal page by chaining asynchronous server
 * procedure calls. Their callbacks move UI work onto the main thread. Loading fetches sections,
 * then questions and objectives; the answers are fetched only after the questions arrive, and each
 * step fills the page's list fields. Saving sends the sorted l_UpdatedAppraisalAnswers queue one
 * item per round trip, then l_UpdatedAppraisalObjectives, and can then move an "Awaiting" status
 * to an edited one. A 45-second timer triggers silent saves, CheckMandatoryQuestions gates
 * submission, and OpenBRAVATECLink turns an embedded document or resource link into a storage URL
 * and opens it.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Xamarin.Forms;
using Bravatec.Xamarin.Forms;
namespace Bravatec.Xamarin.Shell
{
    public partial class AppraisalsContent : Bravatec.Xamarin.Forms.Menu.MenuContainerPage
    {
        /// <summary>
        /// Extracts a file name from link text and asks the server for a storage URL in the
        /// "documents" or "resources" container. The text must contain the folder name followed by
        /// the file name and then a double quote.
        /// </summary>
        private void OpenBRAVATECLink(string Unstripped)
        {
            string fileLocation = "";
            string fileContainer = "";
            // The lower-cased check only picks the container; any link without the documents path
            // is treated as a resource.
            if (Unstripped.ToLower().Contains("/xconsole/documents/"))
            {
                fileLocation = "documents/";
                fileContainer = "documents";
            }
            else
            {
                fileLocation = "resources/";
                fileContainer = "resources";
            }
            // Both "documents/" and "resources/" are 10 characters, so adding 10 skips past the
            // folder prefix. For example, `.../resources/a.pdf"` gives `a.pdf"`.
            string file = Unstripped.Substring(Unstripped.IndexOf(fileLocation) + 10);
            // Keeps everything up to the first double quote, which ends the file name inside the
            // surrounding markup.
            file = file.Substring(0, file.IndexOf("\""));
            this.DataManager.DataAccess.GetData("GetAzureStorageUrl", new List<Param> { new Param("Session", this.DataManager.SessionId), new Param("ContainerName", fileContainer), new Param("FileName", file) }, (resDoc) =>
            {
                try
                {
                    // An empty or whitespace URL is ignored, and any error while reading the reply
                    // is swallowed, so a failed lookup simply opens nothing.
                    string docUrl = this.DataManager.DataAccess.GetObject<Bravatec.Xamarin.Forms.StringResult>(resDoc).Value;
                    if (!String.IsNullOrWhiteSpace(docUrl))
                    {
                        Bravatec.Xamarin.Forms.HelperMethods.OpenLinkInNewPage(docUrl);
                    }
                }
                catch { }
            });
        }
        /// <summary>
        /// Registers a repeating timer that runs a save every 45 seconds for as long as the page
        /// lives.
        /// </summary>
        private void AutoSave()
        {
            global::Xamarin.Forms.Device.StartTimer(TimeSpan.FromSeconds(45), () =>
            {
                global::Xamarin.Forms.Device.BeginInvokeOnMainThread(() =>
                {
                    // Skips the tick while an overlay is showing or cannot be shown, so an
                    // auto-save never interrupts an open editor.
                    if (this.OverlayController != null && !this.OverlayController.IsOverlayVisible() && this.OverlayController.CanShowOverlay())
                    {
                        // The dummy button's ClassId "AutoSave" tells Btn_Save_Clicked to save
                        // silently, without the "Saved" alert.
                        Btn_Save_Clicked(new Button { ClassId = "AutoSave"}, EventArgs.Empty);
                    }
                });
                
                // Returning true keeps the timer running; returning false would stop auto-saving
                // after the first tick.
                return true;
            });
        }
        /// <summary>
        /// Starts a save pass over the pending answer and objective queues. Auto-saves pass a
        /// button with ClassId "AutoSave"; every other sender counts as a manual save.
        /// </summary>
        private void Btn_Save_Clicked(object sender, EventArgs e)
        {
            // b_HideWindow is true only for auto-saves and is read again by the completion
            // callbacks when they continue the chain.
            b_HideWindow = true;
            if (((Button)sender).ClassId != "AutoSave") { b_HideWindow = false; }
            // The save button stays disabled while the chain runs, which stops a second manual
            // pass from starting on the same queues.
            btn_Save.IsEnabled = false;
            // Sorting by question id makes answers go to the server in ascending question order.
            // The head of each queue is always the item currently being saved.
            l_UpdatedAppraisalAnswers = l_UpdatedAppraisalAnswers.OrderBy(o => o.AppraisalQuestionId).ToList();
            if (l_UpdatedAppraisalObjectives != null) { l_UpdatedAppraisalObjectives = l_UpdatedAppraisalObjectives.OrderBy(o => o.AppraisalObjectiveId).ToList(); }
            SaveNextAnswer(b_HideWindow);
        }
        /// <summary>
        /// Saves the head of one pending queue per call. The completion callback removes that head
        /// and calls this method again, so the queues drain one request at a time, answers before
        /// objectives. When both are empty, the pass finishes.
        /// </summary>
        private void SaveNextAnswer(bool b_HideWindow)
        {
            if (l_UpdatedAppraisalAnswers.Count > 0)
            {
                // The answer is not removed here. SaveAppraisalAnswersCompleted takes it off only
                // after the server returns its id.
                Bravatec.Xamarin.Forms.AppraisalAnswers answer = l_UpdatedAppraisalAnswers[0];
                // AmendId is the signed-in user, while MultiUserId is the answer's owner, which
                // can be a different person.
                this.DataManager.DataAccess.CallProcedure(this.DataManager.SessionId, "InsertUpdateAppraisalAnswer",
                    new List<Param> {
                    new Param("AmendId", this.DataManager.MultiUser.MultiUserId),
                    new Param("AppraisalAnswerId", answer.AppraisalAnswerId),
                    new Param("AppraisalQuestionId", answer.AppraisalQuestionId),
                    new Param("MultiUserId", answer.MultiUserId),
                    new Param("AppraisalAssignId", answer.AppraisalAssignId),
                    new Param("AnswerValue", answer.AnswerValue),
                    new Param("Comments", answer.Comments),
                    new Param("AnswerOveridden", answer.AnswerOveridden)
                    }, SaveAppraisalAnswersCompleted);
            }
            else if (l_UpdatedAppraisalObjectives.Count > 0)
            {
                // As with answers, the head objective stays queued until
                // SaveAppraisalObjectivesCompleted confirms it.
                Bravatec.Xamarin.Forms.AppraisalObjectives obj = l_UpdatedAppraisalObjectives[0];
                this.DataManager.DataAccess.CallProcedure(this.DataManager.SessionId, "InsertUpdateAppraisalObjective",
                    new List<Param> {
                    new Param("AmendId", this.DataManager.MultiUser.MultiUserId),
                    new Param("AppraisalObjectiveId", obj.AppraisalObjectiveId),
                    new Param("MultiUserId", obj.MultiUserId),
                    new Param("CreatedOnAppraisalAssignId", obj.CreatedOnAppraisalAssignId),
                    new Param("ObjectiveTitle", obj.ObjectiveTitle),
                    new Param("ObjectiveDescription", obj.ObjectiveDescription),
                    new Param("ObjectiveType", obj.ObjectiveType),
                    new Param("ActionsPast", obj.ActionsPast),
                    new Param("ActionsFuture", obj.ActionsFuture),
                    new Param("Measure", obj.Measure),
                    new Param("SupportRequired", obj.SupportRequired),
                    new Param("EmployeeRating", obj.EmployeeRating),
                    new Param("ManagerRating", obj.ManagerRating),
                    new Param("Status", obj.Status),
                    new Param("CompleteDate", obj.CompleteDate),
                    new Param("EmployeeComments", obj.EmployeeComments),
                    new Param("ManagerComments", obj.ManagerComments),
                    new Param("CompletionType", obj.CompletionType),
                    new Param("TargetCompletionDate", obj.TargetCompletionDate),
                    new Param("ActualCompletionDate", obj.ActualCompletionDate),
                    new Param("Active", 1)
                    }, SaveAppraisalObjectivesCompleted);
            }
            else
            {
                // With both queues empty, an assignment whose status contains "Awaiting" (for
                // appraisals other than 467) is marked as edited. For example, "Awaiting Manager"
                // becomes "Edited by Manager", and "Awaiting Employee" becomes "Edited by
                // Employee".
                if (aav_Assign.AppraisalId != 467 && aav_Assign.AppraisalStatus.Contains("Awaiting"))
                {
                    String newStatus = "Edited by Employee";
                    if (aav_Assign.AppraisalStatus.Contains("Manager"))
                    {
                        newStatus = "Edited by Manager";
                    }
                    // The local status changes before the server replies, so SubmitButtonText in
                    // UpdateAppraisalAssignCompleted sees the new value.
                    aav_Assign.AppraisalStatus = newStatus;
                    this.DataManager.DataAccess.CallProcedure(this.DataManager.SessionId, "UpdateAppraisalStatus",
                    new List<Param> {
                    new Param("AmendId", this.DataManager.MultiUser.MultiUserId),
                    new Param("AppraisalAssignId", aav_Assign.AppraisalAssignId),
                    new Param("Status", newStatus)
                    }, UpdateAppraisalAssignCompleted);
                }
                // Ends the pass on the main thread: hides any overlay and, for manual saves only,
                // confirms with an alert.
                global::Xamarin.Forms.Device.BeginInvokeOnMainThread(() =>
                {
                    if (OverlayController != null && OverlayController.IsOverlayVisible())
                    {
                        OverlayController.HideOverlay();
                    }
                    if (!b_HideWindow)
                    {
                        DisplayAlert("Saved", "Appraisal answers saved", "OK");
                    }
                });
            }
        }
        /// <summary>
        /// First step of loading. It draws the sections, then requests the questions and the
        /// objectives in parallel; answers wait for the questions.
        /// </summary>
        private void GetAppraisalSectionsCompleted(IAsyncResult result)
        {
            try
            {
                global::Xamarin.Forms.Device.BeginInvokeOnMainThread(() =>
                {
                    try
                    {
                    l_AppraisalSections = this.DataManager.DataAccess.GetList<Bravatec.Xamarin.Forms.AppraisalSections>(result, true, null);
                    // Appraisal 467 never shows its section titled "Allocation".
                    if (aav_Assign.AppraisalId == 467) { l_AppraisalSections = l_AppraisalSections.Where(w => w.Title != "Allocation").ToList(); }
                    DrawAppraisalSections(l_AppraisalSections);
                    // HtmlDesc and IncludeLinked are set to 1 for the questions request;
                    // IncludeLinked also appears on the answers request below.
                    this.DataManager.DataAccess.CallProcedure(this.DataManager.SessionId, "GetAppraisalQuestions",
                    new List<Param> { new Param("AppraisalId", aav_Assign.AppraisalId), new Param("HtmlDesc", 1), new Param("IncludeLinked", 1) },
                    GetAppraisalQuestionsCompleted);
                    this.DataManager.DataAccess.CallProcedure(this.DataManager.SessionId, "GetAppraisalObjectives",
                        new List<Param> { new Param("MultiUserId", aav_Assign.EmployeeMultiUserId), new Param("AppraisalAssignId", aav_Assign.AppraisalAssignId), new Param("Html", 1) },
                    GetAppraisalObjectivesCompleted);
                    }
                    catch (Exception ex)
                    {
                        this.DataManager.GenericFaultHandling(ex);
                    }
                });
            }
            catch (Exception ex)
            {
                this.DataManager.GenericFaultHandling(ex);
            }
        }
        /// <summary>
        /// The question list is stored before answers are requested. Code that reads answers can
        /// therefore rely on l_AppraisalQuestions being set.
        /// </summary>
        private void GetAppraisalQuestionsCompleted(IAsyncResult result)
        {
            try
            {
                List<Bravatec.Xamarin.Forms.AppraisalQuestions> l_Questions = this.DataManager.DataAccess.GetList<Bravatec.Xamarin.Forms.AppraisalQuestions>(result, true, null);
                global::Xamarin.Forms.Device.BeginInvokeOnMainThread(() =>
                {
                    l_AppraisalQuestions = l_Questions;
                    this.DataManager.DataAccess.CallProcedure(this.DataManager.SessionId, "GetAppraisalAnswers",
                    new List<Param> { new Param("AppraisalAssignId", aav_Assign.AppraisalAssignId), new Param("Html", 1), new Param("IncludeLinked", 1) },
                    GetAppraisalAnswersCompleted);
                });
            }
            catch (Exception ex)
            {
                this.DataManager.GenericFaultHandling(ex);
            }
        }
        /// <summary>
        /// Final loading step. It splits the answers by assignment and user, hides the spinner, and
        /// may open the first section automatically.
        /// </summary>
        private void GetAppraisalAnswersCompleted(IAsyncResult result)
        {
            try
            {
                List<Bravatec.Xamarin.Forms.AppraisalAnswers> l_Answers = this.DataManager.DataAccess.GetList<Bravatec.Xamarin.Forms.AppraisalAnswers>(result, true, null);
                global::Xamarin.Forms.Device.BeginInvokeOnMainThread(() =>
                {
                    l_AllAnswers = l_Answers;
                    // Splits one result set three ways. For example, with current assignment 10
                    // and employee 5, an answer with assignment 10 is current. An answer with
                    // assignment 8 and user 5 is a previous employee answer. An answer with
                    // assignment 8 and user 6 is a previous manager answer.
                    l_AppraisalAnswers = l_AllAnswers.Where(w => w.AppraisalAssignId == aav_Assign.AppraisalAssignId).ToList();
                    l_PreviousEmployeeAnswers = l_AllAnswers.Where(w => w.AppraisalAssignId != aav_Assign.AppraisalAssignId && w.MultiUserId == aav_Assign.EmployeeMultiUserId).ToList();
                    l_PreviousManagerAnswers = l_AllAnswers.Where(w => w.AppraisalAssignId != aav_Assign.AppraisalAssignId && w.MultiUserId != aav_Assign.EmployeeMultiUserId).ToList();
                    ai_Loading.IsVisible = false;
                    ai_Loading.IsRunning = false;
                    SubmitButtonText();
                    // The first section opens at once either for "Job Chat" appraisals under the
                    // OMS multi or when there is no introduction to show first.
                    if ((this.DataManager.MultiUser.MultiId == (int)Enums.Multi.OMS && aav_Assign.Title.StartsWith("Job Chat")) || String.IsNullOrWhiteSpace(aav_Assign.Introduction))
                    {
                        // Assumes the first child of the section strip is a Grid holding a Label,
                        // and gives it the selected-tab colours.
                        var GridHub = (Grid)sl_AppraisalSections.Children.First();
                        GridHub.BackgroundColor = this.DataManager.Options.SelectedTabBackground;
                        ((Label)GridHub.Children.First(f => f.GetType().ToString().EndsWith("Label"))).TextColor = this.DataManager.Options.SelectedTabText;
                        // Sorting by SectionOrder makes element 0 the lowest-ordered section, and
                        // that section's questions are drawn.
                        l_AppraisalSections = l_AppraisalSections.OrderBy(o => o.SectionOrder).ToList();
                        DrawAppraisalQuestions(l_AppraisalSections[0].AppraisalSectionId);
                    }
                });
            }
            catch (Exception ex)
            {
                this.DataManager.GenericFaultHandling(ex);
            }
        }
        /// <summary>
        /// Loads objectives independently of the answers chain; it only replaces
        /// l_AppraisalObjectives on the main thread.
        /// </summary>
        private void GetAppraisalObjectivesCompleted(IAsyncResult result)
        {
            try
            {
                List<Bravatec.Xamarin.Forms.AppraisalObjectives> l_Objectives = this.DataManager.DataAccess.GetList<Bravatec.Xamarin.Forms.AppraisalObjectives>(result, true, null);
                global::Xamarin.Forms.Device.BeginInvokeOnMainThread(() =>
                {
                    l_AppraisalObjectives = l_Objectives;
                });
            }
            catch (Exception ex)
            {
                this.DataManager.GenericFaultHandling(ex);
            }
        }
        /// <summary>
        /// Applies a saved answer locally, then continues the save chain with the next queued item.
        /// </summary>
        private void SaveAppraisalAnswersCompleted(IAsyncResult result)
        {
            try
            {
                List<IdObj> l_Saved = this.DataManager.DataAccess.GetList<Bravatec.Xamarin.Forms.IdObj>(result, true, null);
                // The chain continues only when the server returns exactly one id; any other count
                // ends this pass with the remaining items still queued.
                if (l_Saved.Count == 1 && l_UpdatedAppraisalAnswers.Count > 0)
                {
                    int i_AnswerId = l_Saved[0].Id;
                    Bravatec.Xamarin.Forms.AppraisalAnswers a_UpdatedAnswer = l_UpdatedAppraisalAnswers[0];
                    // The returned id is written back, so a new answer (for example id 0 before
                    // saving, 812 afterwards) keeps the server id for later saves.
                    a_UpdatedAnswer.AppraisalAnswerId = i_AnswerId;
                    // If an answer with this id is already loaded, its fields are updated in
                    // place; otherwise the saved answer is appended as new.
                    Bravatec.Xamarin.Forms.AppraisalAnswers a = l_AppraisalAnswers.FirstOrDefault(f => f.AppraisalAnswerId == i_AnswerId);
                    if (a != null)
                    {
                        a.AnswerOveridden = a_UpdatedAnswer.AnswerOveridden;
                        a.AnswerValue = a_UpdatedAnswer.AnswerValue;
                        a.AppraisalAssignId = a_UpdatedAnswer.AppraisalAssignId;
                        a.AppraisalQuestionId = a_UpdatedAnswer.AppraisalQuestionId;
                        a.Comments = a_UpdatedAnswer.Comments;
                        a.MultiUserId = a_UpdatedAnswer.MultiUserId;
                    }
                    else
                    {
                        l_AppraisalAnswers.Add(a_UpdatedAnswer);
                    }
                    // Removes the confirmed head before recursing, so the next call saves the
                    // following item.
                    l_UpdatedAppraisalAnswers.RemoveAt(0);
                    SaveNextAnswer(b_HideWindow);
                }
            }
            catch (Exception ex)
            {
                // On failure the queues are left as they are, and any overlay is hidden so the
                // page stays usable.
                this.DataManager.GenericFaultHandling(ex);
                global::Xamarin.Forms.Device.BeginInvokeOnMainThread(() =>
                {
                    if (OverlayController != null && OverlayController.IsOverlayVisible())
                    {
                        OverlayController.HideOverlay();
                    }
                });
            }
        }
        /// <summary>
        /// Same pattern as SaveAppraisalAnswersCompleted, applied to objectives, which are saved
        /// only after every answer is done.
        /// </summary>
        private void SaveAppraisalObjectivesCompleted(IAsyncResult result)
        {
            try
            {
                List<IdObj> l_Saved = this.DataManager.DataAccess.GetList<Bravatec.Xamarin.Forms.IdObj>(result, true, null);
                if (l_Saved.Count == 1)
                {
                    int i_AnswerId = l_Saved[0].Id;
                    Bravatec.Xamarin.Forms.AppraisalObjectives a_UpdatedObjective = l_UpdatedAppraisalObjectives[0];
                    // Writes the server id back onto the queued objective before it is matched
                    // against, or added to, the loaded list.
                    a_UpdatedObjective.AppraisalObjectiveId = i_AnswerId;
                    Bravatec.Xamarin.Forms.AppraisalObjectives obj = l_AppraisalObjectives.FirstOrDefault(f => f.AppraisalObjectiveId == i_AnswerId);
                    if (obj != null)
                    {
                        obj.ActionsFuture = a_UpdatedObjective.ActionsFuture;
                        obj.ActionsPast = a_UpdatedObjective.ActionsPast;
                        obj.Active = a_UpdatedObjective.Active;
                        obj.ActualCompletionDate = a_UpdatedObjective.ActualCompletionDate;
                        obj.CompleteDate = a_UpdatedObjective.CompleteDate;
                        obj.CompletionType = a_UpdatedObjective.CompletionType;
                        obj.EmployeeComments = a_UpdatedObjective.EmployeeComments;
                        obj.EmployeeRating = a_UpdatedObjective.EmployeeRating;
                        obj.ManagerComments = a_UpdatedObjective.ManagerComments;
                        obj.ManagerRating = a_UpdatedObjective.ManagerRating;
                        obj.Measure = a_UpdatedObjective.Measure;
                        obj.MultiUserId = a_UpdatedObjective.MultiUserId;
                        obj.ObjectiveDescription = a_UpdatedObjective.ObjectiveDescription;
                        obj.ObjectiveTitle = a_UpdatedObjective.ObjectiveTitle;
                        obj.ObjectiveType = a_UpdatedObjective.ObjectiveType;
                        obj.Status = a_UpdatedObjective.Status;
                        obj.SupportRequired = a_UpdatedObjective.SupportRequired;
                        obj.TargetCompletionDate = a_UpdatedObjective.TargetCompletionDate;
                    }
                    else
                    {
                        l_AppraisalObjectives.Add(a_UpdatedObjective);
                    }
                    l_UpdatedAppraisalObjectives.RemoveAt(0);
                    SaveNextAnswer(b_HideWindow);
                }
            }
            catch (Exception ex)
            {
                this.DataManager.GenericFaultHandling(ex);
                global::Xamarin.Forms.Device.BeginInvokeOnMainThread(() =>
                {
                    if (OverlayController != null && OverlayController.IsOverlayVisible())
                    {
                        OverlayController.HideOverlay();
                    }
                });
            }
        }
        /// <summary>
        /// Reads the reply so that server errors reach the catch block, then refreshes the submit
        /// button text for the changed status.
        /// </summary>
        private void UpdateAppraisalAssignCompleted(IAsyncResult result)
        {
            try
            {
                this.DataManager.DataAccess.GetObject<Bravatec.Xamarin.Forms.StringResult>(result);
                global::Xamarin.Forms.Device.BeginInvokeOnMainThread(() =>
                {
                    SubmitButtonText();
                });
            }
            catch (Exception ex)
            {
                this.DataManager.GenericFaultHandling(ex);
            }
        }
        /// <summary>
        /// Handles a submitted appraisal. It clears both edit modes, disables save, submit and
        /// complete, and confirms the submission.
        /// </summary>
        private void UpdateAppraisalStatusCompleted(IAsyncResult result)
        {
            try
            {
                this.DataManager.DataAccess.GetObject<Bravatec.Xamarin.Forms.StringResult>(result);
                global::Xamarin.Forms.Device.BeginInvokeOnMainThread(() =>
                {
                    if (b_EmployeeEdit) { b_EmployeeEdit = false; }
                    if (b_ManagerEdit) { b_ManagerEdit = false; }
                    btn_Save.IsEnabled = false;
                    btn_Submit.IsEnabled = false;
                    btn_Complete.IsEnabled = false;
                    DisplayAlert("Submitted", "Appraisal submitted", "OK");
                    this.DataManager.b_RefreshAppraisalAssignList = true; // We want the list to refresh when we go back even if Edit hasn't happend
                });
            }
            catch (Exception ex)
            {
                this.DataManager.GenericFaultHandling(ex);
            }
        }
        /// <summary>
        /// Returns false and shows the first unanswered mandatory question that applies to the
        /// current user's edit role. Returns true when none is found.
        /// </summary>
        private bool CheckMandatoryQuestions()
        {
            bool b_Result = true;
            foreach (Bravatec.Xamarin.Forms.AppraisalQuestions aqp in l_AppraisalQuestions)
            {
                bool b_CheckAnswer = false;
                if (!String.IsNullOrEmpty(aqp.Mandatory))
                {
                    // "EmployeeAndManager" questions are checked in either edit mode.
                    if (new string[] { "Employee", "EmployeeAndManager" }.Contains(aqp.Mandatory) && b_EmployeeEdit)
                    {
                        b_CheckAnswer = true;
                    }
                    else if (new string[] { "Manager", "EmployeeAndManager" }.Contains(aqp.Mandatory) && b_ManagerEdit)
                    {
                        b_CheckAnswer = true;
                    }
                    else if (aqp.Mandatory == "ManagerIfEmployee" && b_ManagerEdit && l_AppraisalAnswers.Count(c => c.AppraisalQuestionId == aqp.AppraisalQuestionId && c.MultiUserId == aav_Assign.EmployeeMultiUserId) == 1)
                    {
                        b_CheckAnswer = true;
                    }
                }
                // For Spirit users, new users and managers are never held to mandatory questions;
                // this overrides every rule above.
                if (this.DataManager.SpiritUser)
                {
                    if (b_SpiritNewUser || b_ManagerEdit) { b_CheckAnswer = false; }
                }
                if (b_CheckAnswer)
                {
                    // Single requires exactly one section with the question's section id and
                    // throws otherwise.
                    Bravatec.Xamarin.Forms.AppraisalSections AS = l_AppraisalSections.Single(s => s.AppraisalSectionId == aqp.AppraisalSectionId);
                    // Layout and summary question types have no answer to check and are skipped,
                    // except for Objectives questions under multi 39927, handled below.
                    if (!new string[] { "Subtitle", "Divider", "PersonalDevelopment", "PrilevioSummaryGraph", "Objectives" }.Contains(aqp.QuestionType))
                    {
                        if (AppraisalQuestionAnswered(UserType, aqp))
                        {
                            continue;
                        }
                        else
                        {
                            // Names the offending question, then draws its section, updates the
                            // submit button and selects the section so the user lands on it.
                            DisplayAlert("Incomplete", "Please ensure that you answer and enter comments for all mandatory questions.\r\n\r\nQuestion: " + aqp.Title, "OK");
                            DrawAppraisalQuestions(aqp.AppraisalSectionId);
                            EnableOrDisableSubmitButton(aqp.AppraisalSectionId);
                            SectionPicker(AS);
                            b_Result = false;
                            // Stops at the first failure, so only one question is reported per
                            // submit attempt.
                            break;
                        }
                    }
                    else if (this.DataManager.MultiUser.MultiId == 39927)
                    {
                        if (new string[] { "Objectives" }.Contains(aqp.QuestionType))
                        {
                            if (AppraisalQuestionAnswered(UserType, aqp))
                            {
                                continue;
                            }
                            else
                            {
                                // Unlike the general alert, this one does not include the question
                                // title.
                                DisplayAlert("Incomplete", "Please ensure that you answer and enter comments for all mandatory questions", "OK");
                                DrawAppraisalQuestions(aqp.AppraisalSectionId);
                                EnableOrDisableSubmitButton(aqp.AppraisalSectionId);
                                SectionPicker(AS);
                                b_Result = false;
                                break;
                            }
                        }
                    }
                }
            }
            return b_Result;
        }
    }
}
