/*
 * Copies the food-poisoning answers from the form's controls into an incident and its extra
 * fields, and sets which description and detail controls are shown for a given incident type. Each
 * extra answer is found in l_IncidentExtraFields by incident id plus a fixed reference string.
 * When exactly one match exists it is updated in place; otherwise a new record is built, but only
 * if the control holds an answer, and it is added to both l_IncidentExtraFields and
 * l_AmendedAndNewFields. A saved record (Id above zero) is queued in l_AmendedAndNewFields only
 * when its new value differs from its copy in l_OriginalReturnedExtraFields.
 */
using Bravatec.Xamarin.Forms;
using Bravatec.Xamarin.Forms.Menu;
using Bravatec.Xamarin.Shell;
using ImageCircle.Forms.Plugin.Abstractions;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Linq;
using Xamarin.Forms;

namespace Bravatec.Xamarin.Shell
{
    public partial class IncidentAddEdit : MenuContainerPage
    {

        /// <summary>
        /// Handles six extra fields in turn, each with the same find-update-or-create pattern, and
        /// writes three product columns directly onto the incident. Two of the extras come from
        /// radio groups and the rest come from text boxes.
        /// </summary>
        private void LoungersFoodPoisoningDetailsFromForm(Incidents i)
        {
            // Requiring exactly one match means Single on the next line cannot throw; zero
            // matches, or several, send control to the create branch instead.
            if (this.l_IncidentExtraFields.Count((IncidentExtras c) => c.IncidentId == i.IncidentId && c.Reference == "OthersInPartyNotAffected") == 1)
            {
                IncidentExtras ie = this.l_IncidentExtraFields.Single((IncidentExtras s) => s.IncidentId == i.IncidentId && s.Reference == "OthersInPartyNotAffected");
                // Blank or whitespace-only text is stored as null rather than as an empty string,
                // so a field that was never filled in and is still blank compares equal to its
                // original null and is not queued.
                ie.Value = !string.IsNullOrWhiteSpace(this.txt_ComplaintOthersAffected.Text) ? this.txt_ComplaintOthersAffected.Text : null;
                // The amend stamp is set on every pass, even when the value is unchanged, but an
                // unchanged saved record is still not queued.
                ie.AmendId = this.DataManager.MultiUser.MultiUserId;
                ie.AmendDate = DateTime.Now;
                // Only records with an Id above zero are compared, and Single throws unless
                // l_OriginalReturnedExtraFields holds exactly one entry with that Id. String !=
                // compares by value, so retyping the same text does not count as a change.
                if (ie.Id > 0 && ie.Value != this.l_OriginalReturnedExtraFields.Single((IncidentExtras s) => s.Id == ie.Id).Value)
                {
                    // Any earlier queued entry for this reference is removed first, so repeated
                    // saves leave at most one queued entry per reference rather than piling up
                    // duplicates.
                    if (this.l_AmendedAndNewFields.Count((IncidentExtras c) => c.IncidentId == i.IncidentId && c.Reference == "OthersInPartyNotAffected") == 1)
                    {
                        this.l_AmendedAndNewFields.Remove(this.l_AmendedAndNewFields.Single((IncidentExtras s) => s.IncidentId == i.IncidentId && s.Reference == "OthersInPartyNotAffected"));
                    }
                    // The same object that lives in l_IncidentExtraFields is queued, so both lists
                    // see any later edits to it.
                    this.l_AmendedAndNewFields.Add(ie);
                }
            }
            else if (!string.IsNullOrWhiteSpace(this.txt_ComplaintOthersAffected.Text))
            {
                // A new record has no Id set here and so skips the original-value comparison on
                // later passes; it is queued at creation instead.
                IncidentExtras incidentExtra = new IncidentExtras()
                {
                    IncidentId = i.IncidentId,
                    Reference = "OthersInPartyNotAffected",
                    Value = this.txt_ComplaintOthersAffected.Text,
                    CreateId = this.DataManager.MultiUser.MultiUserId,
                    CreateDate = DateTime.Now,
                    AmendId = this.DataManager.MultiUser.MultiUserId,
                    AmendDate = DateTime.Now
                };
                this.l_IncidentExtraFields.Add(incidentExtra);
                // Queued straight away because a new record always needs to be written.
                this.l_AmendedAndNewFields.Add(incidentExtra);
            }
            if (this.l_IncidentExtraFields.Count((IncidentExtras c) => c.IncidentId == i.IncidentId && c.Reference == "CommonFactorsBeforeEating") == 1)
            {
                IncidentExtras ie = this.l_IncidentExtraFields.Single((IncidentExtras s) => s.IncidentId == i.IncidentId && s.Reference == "CommonFactorsBeforeEating");
                // Radio index 1 maps to "Yes" and 2 to "No"; any other index, including 0 for no
                // choice, clears the value to null. For example, clearing the choice on a saved
                // "Yes" record gives null, which differs from "Yes" and queues the record.
                if (this.rb_AnythingInCommon.SelectedIndex == 1)
                {
                    ie.Value = "Yes";
                }
                else if (this.rb_AnythingInCommon.SelectedIndex == 2)
                {
                    ie.Value = "No";
                }
                else
                {
                    ie.Value = null;
                }
                ie.AmendId = this.DataManager.MultiUser.MultiUserId;
                ie.AmendDate = DateTime.Now;
                // Same change test as the other extras; a null produced by an unselected radio
                // counts as a change only if the original held a value.
                if (ie.Id > 0 && ie.Value != this.l_OriginalReturnedExtraFields.Single((IncidentExtras s) => s.Id == ie.Id).Value)
                {
                    if (this.l_AmendedAndNewFields.Count((IncidentExtras c) => c.IncidentId == i.IncidentId && c.Reference == "CommonFactorsBeforeEating") == 1)
                    {
                        this.l_AmendedAndNewFields.Remove(this.l_AmendedAndNewFields.Single((IncidentExtras s) => s.IncidentId == i.IncidentId && s.Reference == "CommonFactorsBeforeEating"));
                    }
                    this.l_AmendedAndNewFields.Add(ie);
                }
            }
            else if (this.rb_AnythingInCommon.SelectedIndex > 0)
            {
                IncidentExtras incidentExtra = new IncidentExtras()
                {
                    IncidentId = i.IncidentId,
                    Reference = "CommonFactorsBeforeEating",
                    CreateId = this.DataManager.MultiUser.MultiUserId,
                    CreateDate = DateTime.Now,
                    AmendId = this.DataManager.MultiUser.MultiUserId,
                    AmendDate = DateTime.Now
                };
                // Same Yes/No mapping as for an existing record, so the stored text does not
                // depend on which branch ran.
                if (this.rb_AnythingInCommon.SelectedIndex == 1)
                {
                    incidentExtra.Value = "Yes";
                }
                else if (this.rb_AnythingInCommon.SelectedIndex == 2)
                {
                    incidentExtra.Value = "No";
                }
                else
                {
                    incidentExtra.Value = null;
                }
                this.l_IncidentExtraFields.Add(incidentExtra);
                this.l_AmendedAndNewFields.Add(incidentExtra);
            }
            // Free-text details that go with the CommonFactorsBeforeEating answer; the two are
            // stored as separate extras and neither branch checks the other.
            if (this.l_IncidentExtraFields.Count((IncidentExtras c) => c.IncidentId == i.IncidentId && c.Reference == "CommonFactorsBeforeEatingDetails") == 1)
            {
                IncidentExtras ie = this.l_IncidentExtraFields.Single((IncidentExtras s) => s.IncidentId == i.IncidentId && s.Reference == "CommonFactorsBeforeEatingDetails");
                ie.Value = !string.IsNullOrWhiteSpace(this.txt_AnythingInCommon.Text) ? this.txt_AnythingInCommon.Text : null;
                ie.AmendId = this.DataManager.MultiUser.MultiUserId;
                ie.AmendDate = DateTime.Now;
                if (ie.Id > 0 && ie.Value != this.l_OriginalReturnedExtraFields.Single((IncidentExtras s) => s.Id == ie.Id).Value)
                {
                    if (this.l_AmendedAndNewFields.Count((IncidentExtras c) => c.IncidentId == i.IncidentId && c.Reference == "CommonFactorsBeforeEatingDetails") == 1)
                    {
                        this.l_AmendedAndNewFields.Remove(this.l_AmendedAndNewFields.Single((IncidentExtras s) => s.IncidentId == i.IncidentId && s.Reference == "CommonFactorsBeforeEatingDetails"));
                    }
                    this.l_AmendedAndNewFields.Add(ie);
                }
            }
            else if (!string.IsNullOrWhiteSpace(this.txt_AnythingInCommon.Text))
            {
                IncidentExtras incidentExtra = new IncidentExtras()
                {
                    IncidentId = i.IncidentId,
                    Reference = "CommonFactorsBeforeEatingDetails",
                    Value = this.txt_AnythingInCommon.Text,
                    CreateId = this.DataManager.MultiUser.MultiUserId,
                    CreateDate = DateTime.Now,
                    AmendId = this.DataManager.MultiUser.MultiUserId,
                    AmendDate = DateTime.Now
                };
                this.l_IncidentExtraFields.Add(incidentExtra);
                this.l_AmendedAndNewFields.Add(incidentExtra);
            }
            // Stored as free text exactly as typed; no date parsing is done on this value.
            if (this.l_IncidentExtraFields.Count((IncidentExtras c) => c.IncidentId == i.IncidentId && c.Reference == "WhenWasItEaten") == 1)
            {
                IncidentExtras ie = this.l_IncidentExtraFields.Single((IncidentExtras s) => s.IncidentId == i.IncidentId && s.Reference == "WhenWasItEaten");
                ie.Value = !string.IsNullOrWhiteSpace(this.txt_EatenWhen.Text) ? this.txt_EatenWhen.Text : null;
                ie.AmendId = this.DataManager.MultiUser.MultiUserId;
                ie.AmendDate = DateTime.Now;
                if (ie.Id > 0 && ie.Value != this.l_OriginalReturnedExtraFields.Single((IncidentExtras s) => s.Id == ie.Id).Value)
                {
                    if (this.l_AmendedAndNewFields.Count((IncidentExtras c) => c.IncidentId == i.IncidentId && c.Reference == "WhenWasItEaten") == 1)
                    {
                        this.l_AmendedAndNewFields.Remove(this.l_AmendedAndNewFields.Single((IncidentExtras s) => s.IncidentId == i.IncidentId && s.Reference == "WhenWasItEaten"));
                    }
                    this.l_AmendedAndNewFields.Add(ie);
                }
            }
            else if (!string.IsNullOrWhiteSpace(this.txt_EatenWhen.Text))
            {
                IncidentExtras incidentExtra = new IncidentExtras()
                {
                    IncidentId = i.IncidentId,
                    Reference = "WhenWasItEaten",
                    Value = this.txt_EatenWhen.Text,
                    CreateId = this.DataManager.MultiUser.MultiUserId,
                    CreateDate = DateTime.Now,
                    AmendId = this.DataManager.MultiUser.MultiUserId,
                    AmendDate = DateTime.Now
                };
                this.l_IncidentExtraFields.Add(incidentExtra);
                this.l_AmendedAndNewFields.Add(incidentExtra);
            }
            // Unlike the extras, this goes straight onto the incident and takes no part in the
            // amended-fields tracking.
            i.ProductDistributor = !string.IsNullOrWhiteSpace(this.txt_SupplierDistributor.Text) ? this.txt_SupplierDistributor.Text : null;
            // The text box read here is txt_FoodMadeInHouse, saved under the WhoMadeItAndWhen
            // reference.
            if (this.l_IncidentExtraFields.Count((IncidentExtras c) => c.IncidentId == i.IncidentId && c.Reference == "WhoMadeItAndWhen") == 1)
            {
                IncidentExtras ie = this.l_IncidentExtraFields.Single((IncidentExtras s) => s.IncidentId == i.IncidentId && s.Reference == "WhoMadeItAndWhen");
                ie.Value = !string.IsNullOrWhiteSpace(this.txt_FoodMadeInHouse.Text) ? this.txt_FoodMadeInHouse.Text : null;
                ie.AmendId = this.DataManager.MultiUser.MultiUserId;
                ie.AmendDate = DateTime.Now;
                if (ie.Id > 0 && ie.Value != this.l_OriginalReturnedExtraFields.Single((IncidentExtras s) => s.Id == ie.Id).Value)
                {
                    if (this.l_AmendedAndNewFields.Count((IncidentExtras c) => c.IncidentId == i.IncidentId && c.Reference == "WhoMadeItAndWhen") == 1)
                    {
                        this.l_AmendedAndNewFields.Remove(this.l_AmendedAndNewFields.Single((IncidentExtras s) => s.IncidentId == i.IncidentId && s.Reference == "WhoMadeItAndWhen"));
                    }
                    this.l_AmendedAndNewFields.Add(ie);
                }
            }
            else if (!string.IsNullOrWhiteSpace(this.txt_FoodMadeInHouse.Text))
            {
                IncidentExtras incidentExtra = new IncidentExtras()
                {
                    IncidentId = i.IncidentId,
                    Reference = "WhoMadeItAndWhen",
                    Value = this.txt_FoodMadeInHouse.Text,
                    CreateId = this.DataManager.MultiUser.MultiUserId,
                    CreateDate = DateTime.Now,
                    AmendId = this.DataManager.MultiUser.MultiUserId,
                    AmendDate = DateTime.Now
                };
                this.l_IncidentExtraFields.Add(incidentExtra);
                this.l_AmendedAndNewFields.Add(incidentExtra);
            }
            // Blank batch code text becomes null, in the same way as the extra fields.
            i.ProductBatchCode = !string.IsNullOrWhiteSpace(this.txt_BatchCodeUseBy.Text) ? this.txt_BatchCodeUseBy.Text : null;
            // The picker date is wrapped in a nullable, so this method never leaves
            // ProductUseByDate null, even when no batch code was entered.
            i.ProductUseByDate = new DateTime?(this.dtp_BatchCodeUseBy.Date);
            // Last of the radio-backed extras; it uses the same index mapping and queueing rules
            // as CommonFactorsBeforeEating.
            if (this.l_IncidentExtraFields.Count((IncidentExtras c) => c.IncidentId == i.IncidentId && c.Reference == "FoodPrepStopped") == 1)
            {
                IncidentExtras ie = this.l_IncidentExtraFields.Single((IncidentExtras s) => s.IncidentId == i.IncidentId && s.Reference == "FoodPrepStopped");
                if (this.rb_FoodprepCeased.SelectedIndex == 1)
                {
                    ie.Value = "Yes";
                }
                else if (this.rb_FoodprepCeased.SelectedIndex == 2)
                {
                    ie.Value = "No";
                }
                else
                {
                    ie.Value = null;
                }
                ie.AmendId = this.DataManager.MultiUser.MultiUserId;
                ie.AmendDate = DateTime.Now;
                if (ie.Id > 0 && ie.Value != this.l_OriginalReturnedExtraFields.Single((IncidentExtras s) => s.Id == ie.Id).Value)
                {
                    if (this.l_AmendedAndNewFields.Count((IncidentExtras c) => c.IncidentId == i.IncidentId && c.Reference == "FoodPrepStopped") == 1)
                    {
                        this.l_AmendedAndNewFields.Remove(this.l_AmendedAndNewFields.Single((IncidentExtras s) => s.IncidentId == i.IncidentId && s.Reference == "FoodPrepStopped"));
                    }
                    this.l_AmendedAndNewFields.Add(ie);
                }
            }
            else if (this.rb_FoodprepCeased.SelectedIndex > 0)
            {
                IncidentExtras incidentExtra = new IncidentExtras()
                {
                    IncidentId = i.IncidentId,
                    Reference = "FoodPrepStopped",
                    CreateId = this.DataManager.MultiUser.MultiUserId,
                    CreateDate = DateTime.Now,
                    AmendId = this.DataManager.MultiUser.MultiUserId,
                    AmendDate = DateTime.Now
                };
                if (this.rb_FoodprepCeased.SelectedIndex == 1)
                {
                    incidentExtra.Value = "Yes";
                }
                else if (this.rb_FoodprepCeased.SelectedIndex == 2)
                {
                    incidentExtra.Value = "No";
                }
                else
                {
                    incidentExtra.Value = null;
                }
                this.l_IncidentExtraFields.Add(incidentExtra);
                this.l_AmendedAndNewFields.Add(incidentExtra);
            }
        }

        /// <summary>
        /// Switches the description section between incident types by showing or hiding sl_DescType
        /// and the injury question and rewording their labels. Types other than Accident, Fire and
        /// Security leave every control as it was.
        /// </summary>
        private void TurnOnDescriptionFields(string s_IncidentType)
        {
            // Accident shows the description-type block and the injury question.
            if (s_IncidentType == "Accident")
            {
                if (this.sl_DescType != null)
                {
                    this.sl_DescType.IsVisible = true;
                }
                if (this.lbl_InjurySustained != null)
                {
                    this.lbl_InjurySustained.IsVisible = true;
                }
                if (this.rb_InjurySustained != null)
                {
                    this.rb_InjurySustained.IsVisible = true;
                }
                // The label texts are set outside the null checks, so these label controls must
                // exist when this runs.
                this.lbl_IncidentDescription.Text = "Incident Description:";
                this.lbl_InjurySustained.Text = "Was an injury sustained?";
            }
            else if (s_IncidentType == "Fire")
            {
                if (this.sl_DescType != null)
                {
                    this.sl_DescType.IsVisible = false;
                }
                if (this.lbl_InjurySustained != null)
                {
                    this.lbl_InjurySustained.IsVisible = false;
                }
                if (this.rb_InjurySustained != null)
                {
                    this.rb_InjurySustained.IsVisible = false;
                }
                this.lbl_IncidentDescription.Text = "Describe what happened:";
            }
            else if (s_IncidentType == "Security")
            {
                if (this.sl_DescType != null)
                {
                    this.sl_DescType.IsVisible = false;
                }
                if (this.lbl_InjurySustained != null)
                {
                    this.lbl_InjurySustained.IsVisible = true;
                }
                if (this.rb_InjurySustained != null)
                {
                    this.rb_InjurySustained.IsVisible = true;
                }
                this.lbl_IncidentDescription.Text = "Describe what happened:";
                this.lbl_InjurySustained.Text = "Was an employee injured?";
            }
        }

        /// <summary>
        /// Shows exactly one of the Crime, Closure and Fire sections for the matching incident type
        /// and sets the premises question to match. Unknown types leave those sections as they
        /// were, but the trailing lines still run.
        /// </summary>
        private void TurnOnDetailsFields(string s_IncidentType)
        {
            if (s_IncidentType == "Closure")
            {
                if (this.sl_Crime != null)
                {
                    this.sl_Crime.IsVisible = false;
                }
                if (this.sl_Closure != null)
                {
                    this.sl_Closure.IsVisible = true;
                }
                if (this.sl_Fire != null)
                {
                    this.sl_Fire.IsVisible = false;
                }
                if (this.lbl_WherePremises != null)
                {
                    // cbo_ClosurePremises is shown or hidden only inside the lbl_WherePremises
                    // null check, so the label and its combo box change visibility together.
                    this.lbl_WherePremises.IsVisible = true;
                    this.lbl_WherePremises.Text = "Where in the premises?";
                    this.cbo_ClosurePremises.IsVisible = true;
                }
            }
            else if (s_IncidentType == "Fire")
            {
                if (this.sl_Crime != null)
                {
                    this.sl_Crime.IsVisible = false;
                }
                if (this.sl_Closure != null)
                {
                    this.sl_Closure.IsVisible = false;
                }
                if (this.sl_Fire != null)
                {
                    this.sl_Fire.IsVisible = true;
                }
                if (this.lbl_WherePremises != null)
                {
                    this.lbl_WherePremises.IsVisible = true;
                    // Fire reuses the closure premises combo box with a longer question.
                    this.lbl_WherePremises.Text = "Where in the premises did the incident occur?";
                    this.cbo_ClosurePremises.IsVisible = true;
                }
            }
            else if (s_IncidentType == "Security")
            {
                if (this.sl_Crime != null)
                {
                    this.sl_Crime.IsVisible = true;
                }
                if (this.sl_Closure != null)
                {
                    this.sl_Closure.IsVisible = false;
                }
                if (this.sl_Fire != null)
                {
                    this.sl_Fire.IsVisible = false;
                }
                // Security hides the premises question, but its text is still reset so it reads
                // correctly if a later call shows it again.
                if (this.lbl_WherePremises != null)
                {
                    this.lbl_WherePremises.IsVisible = false;
                    this.lbl_WherePremises.Text = "Where in the premises did the incident occur?";
                    this.cbo_ClosurePremises.IsVisible = false;
                }
            }
            // These run for every incident type and hide the "other" free-text boxes, so any that
            // should be visible have to be shown again after this method is called.
            this.txt_ClosurePremisesOther.IsVisible = false;
            this.txt_IncidentFireCauseOther.IsVisible = false;
            this.txt_IncidentTypeOther.IsVisible = false;
        }

    }

}
