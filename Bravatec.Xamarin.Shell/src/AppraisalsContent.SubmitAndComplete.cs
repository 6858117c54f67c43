/*
 * Handles the appraisal page's submit and sign-off buttons, and the auto-save check that runs when
 * the user moves between sections. Submit and complete both stop while unsaved answers or
 * objectives remain, then need CheckMandatoryQuestions to pass. After that they set the
 * assignment's status locally and send it to the "UpdateAppraisalStatus" procedure, with
 * UpdateAppraisalStatusCompleted as the callback. AutoSaveSectionChanged calls Btn_Save_Clicked
 * for pending answers, but only when this page is still on top of the navigation stack.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;

using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using HtmlAgilityPack;

namespace Bravatec.Xamarin.Shell
{
    public partial class AppraisalsContent : Bravatec.Xamarin.Forms.Menu.MenuContainerPage
    {
        private void Btn_Submit_Clicked(object sender, EventArgs e)
        {
            if (l_UpdatedAppraisalAnswers.Count > 0 || l_UpdatedAppraisalObjectives.Count > 0)
            {
                // The return inside the lambda only ends the lambda; the outer return is what
                // stops the submit.
                Device.BeginInvokeOnMainThread(() =>
                {
                    DisplayAlert("Save Appraisal", "Please save before submitting", "OK");
                    return;
                });
                return;
            }
            if (CheckMandatoryQuestions())
            {
                // Stays "Awaiting Manager" when the button text matches none of the labels below.
                string status = "Awaiting Manager";
                if (btn_Submit.Text == "Submit to Manager" || btn_Submit.Text == "Submit to Appraiser")
                {
                    // Any answer from the manager's multi-user id means the manager has already
                    // answered, so the status moves on to final comments instead.
                    if (l_AppraisalAnswers.Count(c => c.MultiUserId == aav_Assign.ManagerAnswerMuid) > 0)
                    {
                        status = "Awaiting Manager Final Comments";
                    }
                    else
                    {
                        status = "Awaiting Manager";
                    }
                }
                else if (btn_Submit.Text == "Submit to Employee" || btn_Submit.Text == "Submit to Colleague" || btn_Submit.Text == "Submit")
                {
                    status = "Awaiting Employee";
                }
                // The status is written locally before the procedure call, so it changes whatever
                // the call's outcome.
                aav_Assign.AppraisalStatus = status;
                DataManager.DataAccess.CallProcedure(DataManager.SessionId, "UpdateAppraisalStatus", new List<Bravatec.Xamarin.Forms.Param>()
                {
                    new Bravatec.Xamarin.Forms.Param("AmendId", DataManager.MultiUser.MultiUserId),
                    new Bravatec.Xamarin.Forms.Param("AppraisalAssignId", aav_Assign.AppraisalAssignId),
                    new Bravatec.Xamarin.Forms.Param("Status", status)
                }, UpdateAppraisalStatusCompleted);
            }


        }

        private void Btn_Complete_Clicked(object sender, EventArgs e)
        {
            if (l_UpdatedAppraisalAnswers.Count > 0 || l_UpdatedAppraisalObjectives.Count > 0)
            {
                Device.BeginInvokeOnMainThread(() =>
                {
                    DisplayAlert("Save Appraisal", "Please save before sign off", "OK");
                    return;
                });
                return;
            }
            if (CheckMandatoryQuestions())
            {
                // The button is disabled before the call and is not re-enabled in this method.
                btn_Complete.IsEnabled = false;
                string status = "";

                status = "Complete";
                aav_Assign.AppraisalStatus = status;
                DataManager.DataAccess.CallProcedure(DataManager.SessionId, "UpdateAppraisalStatus", new List<Bravatec.Xamarin.Forms.Param>()
                {
                    new Bravatec.Xamarin.Forms.Param("AmendId", DataManager.MultiUser.MultiUserId),
                    new Bravatec.Xamarin.Forms.Param("AppraisalAssignId", aav_Assign.AppraisalAssignId),
                    new Bravatec.Xamarin.Forms.Param("Status", status)
                }, UpdateAppraisalStatusCompleted);

            }
        }

        private bool AutoSaveSectionChanged()
        {
            // When the clicked section differs from the tracked one, no save happens; only the
            // tracked section is updated and true is returned.
            if (i_SectionClicked == i_AutoSaveSection)
            {
                    // Null-conditional access yields null if any part is missing, which fails the
                    // comparison and returns false without saving.
                    if(global::Xamarin.Forms.Application.Current?.MainPage?.Navigation?.NavigationStack?.LastOrDefault() == this)
                    {
                        if (btn_AutoSave != null && l_UpdatedAppraisalAnswers.Count > 0)
                        {
                            // The overlay is shown only if it is not already visible.
                            if (OverlayController != null && OverlayController.IsOverlayVisible() == false)
                            {
                                this.OverlayController.ShowOverlay();
                                this.OverlayController.ChangeOverlayText("Auto-Saving. Please wait...");
                            }
                            // Reuses the save handler, with the auto-save button as sender and no
                            // event args.
                            Btn_Save_Clicked(this.btn_AutoSave, null);
                        }



                    }
                    else
                    {
                        // Navigation has changed, no Auto-save the current page
                        return false;
                    }
            }
            // Records the clicked section as the one to track from now on.
            i_AutoSaveSection = i_SectionClicked;
            return true;
        }
    }
}
