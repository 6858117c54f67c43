/*
 * Shows and hides parts of an incident add/edit form based on picker choices, and copies the
 * follow-up and food-product fields from that form into an Incidents object.
 * TurnOnComplaintDetails and the selection-changed handlers share the page's controls. They toggle
 * visibility, swap tabs, relabel fields, and refill the supplier options picker with a different
 * list depending on context. The two readers turn the three-position radio groups into nullable
 * 1/0 flags and copy text and dates directly. Many control references are null-checked one by one,
 * so a missing control is skipped while the others are still updated.
 */
#region Using Directives

using System;
using System.Linq;

using Xamarin.Forms;
using Xamarin.Forms.Maps;
using Plugin.Geolocator;
using Plugin.Media;
using Plugin.Media.Abstractions;
using Plugin.Permissions;
using PCLStorage;


using Bravatec.Xamarin.Forms;
using Bravatec.Xamarin.Forms.Menu;

#endregion

namespace Bravatec.Xamarin.Shell
{
	public partial class IncidentAddEdit : MenuContainerPage
	{
		#region Private Methods

		/// <summary>
		/// Matches the exact strings "Supplier", "Foreign Body" and "Food Poisoning". Any other
		/// value, including null, changes nothing, so the form keeps whatever layout it last had.
		/// </summary>
		private void TurnOnComplaintDetails(string s_IncidentType)
		{
			if (s_IncidentType == "Supplier")
			{
				// The Supplier layout shows the supplier issue section and the options picker,
				// labelled "Options". It hides the food complaint, foreign body, delivery,
				// quantity, prep-ceased and batch-code controls. The options list is not refilled
				// here; cbo_Supplier_SelectionChanged fills it once a supplier category is picked.
				if (sl_SupplierIssue != null)
				{
					sl_SupplierIssue.IsVisible = true;
				}
				if (lbl_SupplierOptions != null)
				{
					lbl_SupplierOptions.IsVisible = true;
					lbl_SupplierOptions.Text = "Options";
				}
				if (cbo_SupplierOptions != null)
				{
					cbo_SupplierOptions.IsVisible = true;
				}

				if (sl_FoodComplaint != null)
				{
					sl_FoodComplaint.IsVisible = false;
				}

				if (lbl_ComplaintDesc != null)
				{
					lbl_ComplaintDesc.Text = "Incident Description:";
				}
				if (lbl_TypeOfComplaint != null)
				{
					lbl_TypeOfComplaint.IsVisible = false;
				}
				if (cbo_ComplaintType != null)
				{
					cbo_ComplaintType.IsVisible = false;
				}
				if (sl_ForeignBody != null)
				{
					sl_ForeignBody.IsVisible = false;
				}
				if (lbl_DeliveryDate != null)
				{
					lbl_DeliveryDate.IsVisible = false;
				}
				if (dtp_FoodDrinkDelivery != null)
				{
					dtp_FoodDrinkDelivery.IsVisible = false;
				}
				if (lbl_Quantity != null)
				{
					lbl_Quantity.IsVisible = false;
				}
				if (txt_FoodDrinkQuantity != null)
				{
					txt_FoodDrinkQuantity.IsVisible = false;
				}
				if (lbl_FoodPrepCeased != null)
				{
					lbl_FoodPrepCeased.IsVisible = false;
				}
				if (rb_FoodprepCeased != null)
				{
					rb_FoodprepCeased.IsVisible = false;
				}
				if (lbl_BatchCode != null)
				{
					lbl_BatchCode.IsVisible = false;
				}
				if (dtp_BatchCodeUseBy != null)
				{
					dtp_BatchCodeUseBy.IsVisible = false;
				}
				if (txt_BatchCodeUseBy != null)
				{
					txt_BatchCodeUseBy.IsVisible = false;
				}
			}
			else if (s_IncidentType == "Foreign Body")
			{
				// Foreign Body reuses the supplier options picker as a distributor list, relabels
				// it, and shows the delivery date, quantity and batch-code fields.
				if (sl_SupplierIssue != null)
				{
					sl_SupplierIssue.IsVisible = false;
				}
				if (lbl_SupplierOptions != null)
				{
					lbl_SupplierOptions.IsVisible = true;
					lbl_SupplierOptions.Text = "Distributor:";
				}
				if (cbo_SupplierOptions != null)
				{
					cbo_SupplierOptions.IsVisible = true;
					cbo_SupplierOptions.IsEnabled = true;
					// The list is cleared before refilling so repeated calls do not duplicate
					// entries. It becomes the placeholder plus fourteen names, which together are
					// the Food, Drink and remaining lists from cbo_Supplier_SelectionChanged.
					cbo_SupplierOptions.Items.Clear();
					cbo_SupplierOptions.Items.Add("-- Please Select --");
					cbo_SupplierOptions.Items.Add("Reynolds");
					cbo_SupplierOptions.Items.Add("Elite");
					cbo_SupplierOptions.Items.Add("Russell Hume");
					cbo_SupplierOptions.Items.Add("Olleco");
					cbo_SupplierOptions.Items.Add("Direct Seafoods");
					cbo_SupplierOptions.Items.Add("H&B");
					cbo_SupplierOptions.Items.Add("Bablakes");
					cbo_SupplierOptions.Items.Add("Boutinot");
					cbo_SupplierOptions.Items.Add("Clifton Coffee");
					cbo_SupplierOptions.Items.Add("OJ Fresh");
					cbo_SupplierOptions.Items.Add("Think Drinks");
					cbo_SupplierOptions.Items.Add("Yates");
					cbo_SupplierOptions.Items.Add("Nisbets");
					cbo_SupplierOptions.Items.Add("United");
					// Index 0 is the placeholder. While it stays selected, FoodProductTabFromForm
					// leaves ProductDistributor unchanged.
					cbo_SupplierOptions.SelectedIndex = 0;
				}

				if (sl_FoodComplaint != null)
				{
					sl_FoodComplaint.IsVisible = false;
				}

				if (lbl_TypeOfComplaint != null)
				{
					lbl_TypeOfComplaint.IsVisible = false;
				}
				if (cbo_ComplaintType != null)
				{
					cbo_ComplaintType.IsVisible = false;
				}
				if (sl_ForeignBody != null)
				{
					sl_ForeignBody.IsVisible = true;
				}
				if (lbl_ComplaintDesc != null)
				{
					lbl_ComplaintDesc.Text = "Details of Complaint:";
				}
				if (lbl_DeliveryDate != null)
				{
					lbl_DeliveryDate.IsVisible = true;
				}
				if (dtp_FoodDrinkDelivery != null)
				{
					dtp_FoodDrinkDelivery.IsVisible = true;
				}
				if (lbl_Quantity != null)
				{
					lbl_Quantity.IsVisible = true;
				}
				if (txt_FoodDrinkQuantity != null)
				{
					txt_FoodDrinkQuantity.IsVisible = true;
				}
				if (lbl_FoodPrepCeased != null)
				{
					lbl_FoodPrepCeased.IsVisible = false;
				}
				if (rb_FoodprepCeased != null)
				{
					rb_FoodprepCeased.IsVisible = false;
				}
				if (lbl_BatchCode != null)
				{
					lbl_BatchCode.IsVisible = true;
				}
				if (dtp_BatchCodeUseBy != null)
				{
					dtp_BatchCodeUseBy.IsVisible = true;
				}
				if (txt_BatchCodeUseBy != null)
				{
					txt_BatchCodeUseBy.IsVisible = true;
				}
			}
			else if (s_IncidentType == "Food Poisoning")
			{
				// Food Poisoning hides the supplier picker completely and shows the complaint type
				// picker, the prep-ceased radio and the batch-code fields. Delivery date and
				// quantity stay hidden.
				if (sl_SupplierIssue != null)
				{
					sl_SupplierIssue.IsVisible = false;
				}
				if (lbl_SupplierOptions != null)
				{
					lbl_SupplierOptions.IsVisible = false;
				}
				if (cbo_SupplierOptions != null)
				{
					cbo_SupplierOptions.IsVisible = false;
				}

				if (sl_FoodComplaint != null)
				{
					sl_FoodComplaint.IsVisible = true;
				}

				if (lbl_ComplaintDesc != null)
				{
					lbl_ComplaintDesc.Text = "Description of what happened:";
				}
				if (lbl_TypeOfComplaint != null)
				{
					lbl_TypeOfComplaint.IsVisible = true;
				}
				if (cbo_ComplaintType != null)
				{
					cbo_ComplaintType.IsVisible = true;
				}
				if (sl_ForeignBody != null)
				{
					sl_ForeignBody.IsVisible = false;
				}
				if (lbl_DeliveryDate != null)
				{
					lbl_DeliveryDate.IsVisible = false;
				}
				if (dtp_FoodDrinkDelivery != null)
				{
					dtp_FoodDrinkDelivery.IsVisible = false;
				}
				if (lbl_Quantity != null)
				{
					lbl_Quantity.IsVisible = false;
				}
				if (txt_FoodDrinkQuantity != null)
				{
					txt_FoodDrinkQuantity.IsVisible = false;
				}
				if (lbl_FoodPrepCeased != null)
				{
					lbl_FoodPrepCeased.IsVisible = true;
				}
				if (rb_FoodprepCeased != null)
				{
					rb_FoodprepCeased.IsVisible = true;
				}
				if (lbl_BatchCode != null)
				{
					lbl_BatchCode.IsVisible = true;
				}
				if (dtp_BatchCodeUseBy != null)
				{
					dtp_BatchCodeUseBy.IsVisible = true;
				}
				if (txt_BatchCodeUseBy != null)
				{
					txt_BatchCodeUseBy.IsVisible = true;
				}
			}
		}

		/// <summary>
		/// Every radio group here uses the same mapping: index 1 becomes 1, index 2 becomes 0, and
		/// anything else (0 or -1) becomes null, so "not answered" stays separate from "no". For
		/// example, rb_SkyGuard.SelectedIndex of 2 gives AlarmActivated = 0.
		/// </summary>
		private void FollowUpTabFromForm(Incidents i)
		{
			if (rb_IncidentCaptured.SelectedIndex == 1)
			{
				i.CCTVRetained = 1;
			}
			else if (rb_IncidentCaptured.SelectedIndex == 2)
			{
				i.CCTVRetained = 0;
			}
			else
			{
				i.CCTVRetained = null;
			}

			if (rb_SkyGuard.SelectedIndex == 1)
			{
				i.AlarmActivated = 1;
			}
			else if (rb_SkyGuard.SelectedIndex == 2)
			{
				i.AlarmActivated = 0;
			}
			else
			{
				i.AlarmActivated = null;
			}

			if (rb_Photographs.SelectedIndex == 1)
			{
				i.PhotoProof = 1;
			}
			else if (rb_Photographs.SelectedIndex == 2)
			{
				i.PhotoProof = 0;
			}
			else
			{
				i.PhotoProof = null;
			}

			if (rb_WitnessStatement.SelectedIndex == 1)
			{
				i.Witnesses = 1;
			}
			else if (rb_WitnessStatement.SelectedIndex == 2)
			{
				i.Witnesses = 0;
			}
			else
			{
				i.Witnesses = null;
			}
			if (rb_RiskAssessment.SelectedIndex == 1)
			{
				i.RiskAssessment = 1;
			}
			else if (rb_RiskAssessment.SelectedIndex == 2)
			{
				i.RiskAssessment = 0;
			}
			else 
			{
				i.RiskAssessment = null;
			}
			// Free text is copied exactly as entered, with no trimming or empty check.
			i.FuturePrevention = txt_FollowUpDescription.Text;
		}

		/// <summary>
		/// Fields are read whether or not they are currently visible, so a hidden control still
		/// passes on whatever value it holds.
		/// </summary>
		private void FoodProductTabFromForm(Incidents i)
		{
			i.ProductName = txt_FoodDrinkName.Text;
			i.ProductCode = txt_FoodDrinkCode.Text;
			i.ProductBatchCode = txt_BatchCodeUseBy.Text;
			i.ProductQuantityAffected = txt_FoodDrinkQuantity.Text;
			// Index 0 (the placeholder) and -1 (no selection) both skip the assignment, leaving
			// ProductDistributor at its previous value. The string comparison below only matters
			// if the placeholder sits somewhere other than index 0.
			if (cbo_SupplierOptions.SelectedIndex > 0)
			{
				string s_Distributor = cbo_SupplierOptions.Items[cbo_SupplierOptions.SelectedIndex];
				if (s_Distributor == "-- Please Select --")
				{
					i.ProductDistributor = "";
				}
				else
				{
					i.ProductDistributor = s_Distributor;
				}
			}
			// Both dates are read from the pickers even when the current incident type hides them.
			i.ProductUseByDate = dtp_BatchCodeUseBy.Date;
			i.ProductDeliveryDate = dtp_FoodDrinkDelivery.Date;
		}

		#endregion

		#region XAML LOADED EVENTS

		/// <summary>
		/// Index -1 means nothing is selected and is ignored. The "Other" and "Fell from height"
		/// options show the free-text box. The Accident/Incident and Near Miss branches leave that
		/// box as it was, and only the final else hides it.
		/// </summary>
		void cbo_IncidentType_SelectionChanged(object sender, EventArgs e)
		{
			if (cbo_IncidentType.SelectedIndex != -1)
			{
				string s_option = cbo_IncidentType.Items[cbo_IncidentType.SelectedIndex];

				if (s_option == "Other (please specify)" || s_option == "Fell from height (specify height)")
				{
					if (txt_IncidentTypeOther != null)
					{
						txt_IncidentTypeOther.IsVisible = true;
					}
				}
				else if (s_option == "Accident/Incident")
				{
					// Accident/Incident restores the injury tabs and presets the injury radio to
					// index 1. Near Miss removes those tabs and presets index 2.
					t_Tabs.ReAddTab("Injured Party");
					t_Tabs.ReAddTab("Injuries");
					lbl_InjurySustained.IsVisible = true;
					rb_InjurySustained.IsVisible = true;
					rb_InjurySustained.SelectedIndex = 1;
					// After the set of tabs changes, the Description tab is selected again.
					t_Tabs.SelectTab("Description");
				}
				else if (s_option == "Near Miss")
				{
					// Removing the tabs does not clear values already entered on them.
					t_Tabs.RemoveTab("Injured Party");
					t_Tabs.RemoveTab("Injuries");
					lbl_InjurySustained.IsVisible = true;
					rb_InjurySustained.IsVisible = true;
					rb_InjurySustained.SelectedIndex = 2;
					t_Tabs.SelectTab("Description");
				}
				else
				{
					if (txt_IncidentTypeOther != null)
					{
						txt_IncidentTypeOther.IsVisible = false;
					}
				}
			}
		}

		/// <summary>
		/// An Employee relationship shows job title and off-work inputs. Any other choice hides
		/// them.
		/// </summary>
		void cbo_IPRelationship_SelectionChanged(object sender, EventArgs e)
		{
			if (cbo_IPRelationship != null)
			{
				if (cbo_IPRelationship.SelectedIndex != -1)
				{
					string s_option = cbo_IPRelationship.Items[cbo_IPRelationship.SelectedIndex];

					if (s_option == "Employee")
					{
						if (tb_IPJobTitleLabel != null)
						{
							tb_IPJobTitleLabel.IsVisible = true;
						}
						if (tb_IPOffWorkLabel != null)
						{
							tb_IPOffWorkLabel.IsVisible = true;
						}
						if (txt_IPJobTitle != null)
						{
							txt_IPJobTitle.IsVisible = true;
						}
						if (rb_IPOffWork != null)
						{
							rb_IPOffWork.IsVisible = true;
						}
					}
					else
					{
						if (tb_IPJobTitleLabel != null)
						{
							tb_IPJobTitleLabel.IsVisible = false;
						}
						if (tb_IPOffWorkLabel != null)
						{
							tb_IPOffWorkLabel.IsVisible = false;
						}
						if (txt_IPJobTitle != null)
						{
							txt_IPJobTitle.IsVisible = false;
						}
						if (rb_IPOffWork != null)
						{
							rb_IPOffWork.IsVisible = false;
						}
						// Moving the off-work radio back to index 0 drops any answer given while
						// the control was visible.
						if (rb_IPOffWork != null)
						{
							rb_IPOffWork.SelectedIndex = 0;
						}
					}
					// The "Other" free-text box is toggled separately from the Employee branch, so
					// it is shown only for "Other (please specify)".
					if (txt_IPRelationshipOther != null)
					{
						if (s_option == "Other (please specify)")
						{
							txt_IPRelationshipOther.IsVisible = true;
						}
						else
						{
							txt_IPRelationshipOther.IsVisible = false;
						}
					}
				}
			}
		}

		/// <summary>
		/// Works the same way as cbo_IPRelationship_SelectionChanged, but on the OP-prefixed
		/// controls.
		/// </summary>
		void cbo_OPRelationship_SelectionChanged(object sender, EventArgs e)
		{
			if (cbo_OPRelationship != null)
			{
				if (cbo_OPRelationship.SelectedIndex != -1)
				{
					string s_option = cbo_OPRelationship.Items[cbo_OPRelationship.SelectedIndex];

					if (s_option == "Employee")
					{
						if (tb_OPJobTitleLabel != null)
						{
							tb_OPJobTitleLabel.IsVisible = true;
						}
						if (tb_OPOffWorkLabel != null)
						{
							tb_OPOffWorkLabel.IsVisible = true;
						}
						if (txt_OPJobTitle != null)
						{
							txt_OPJobTitle.IsVisible = true;
						}
						if (rb_OPOffWork != null)
						{
							rb_OPOffWork.IsVisible = true;
						}
					}
					else
					{
						if (tb_OPJobTitleLabel != null)
						{
							tb_OPJobTitleLabel.IsVisible = false;
						}
						if (tb_OPOffWorkLabel != null)
						{
							tb_OPOffWorkLabel.IsVisible = false;
						}
						if (txt_OPJobTitle != null)
						{
							txt_OPJobTitle.IsVisible = false;
						}
						if (rb_OPOffWork != null)
						{
							rb_OPOffWork.IsVisible = false;
						}
						if (rb_OPOffWork != null)
						{
							rb_OPOffWork.SelectedIndex = 0;
						}
					}
					if (txt_OPRelationshipOther != null)
					{
						if (s_option == "Other (please specify)")
						{
							txt_OPRelationshipOther.IsVisible = true;
						}
						else
						{
							txt_OPRelationshipOther.IsVisible = false;
						}
					}
				}
			}
		}

		/// <summary>
		/// Both branches enable the body-part and treatment-details inputs. Only the non-"Other"
		/// branch also enables cbo_TreatmentGiven, and the "Other" branch does not change it.
		/// </summary>
		void cbo_InjuryOccurred_SelectionChanged(object sender, EventArgs e)
		{
			if (cbo_InjuryOccurred.SelectedIndex != -1)
			{
				string s_option = cbo_InjuryOccurred.Items[cbo_InjuryOccurred.SelectedIndex];

				if (s_option == "Other (please specify)")
				{
					if (txt_InjuryOccurredOther != null)
					{
						txt_InjuryOccurredOther.IsVisible = true;
					}
					acb_BodyPartInjured.IsEnabled = true;
					txt_TreatmentDetails.IsEnabled = true;
				}
				else
				{
					if (txt_InjuryOccurredOther != null)
					{
						txt_InjuryOccurredOther.IsVisible = false;
					}

					acb_BodyPartInjured.IsEnabled = true;
					cbo_TreatmentGiven.IsEnabled = true;
					txt_TreatmentDetails.IsEnabled = true;
				}
			}
		}

		/// <summary>
		/// The options list depends on the supplier category. "Food" gives the placeholder plus six
		/// names, "Drink" the placeholder plus five, and any other category the placeholder plus
		/// three. The list is cleared first, so a previous category's suppliers never remain.
		/// </summary>
		void cbo_Supplier_SelectionChanged(object sender, EventArgs e)
		{
			if (cbo_Supplier != null)
			{
				if (cbo_Supplier.SelectedIndex != -1)
				{
					cbo_SupplierOptions.Items.Clear();

					string s_SupplierOption = cbo_Supplier.Items[cbo_Supplier.SelectedIndex];

					if (s_SupplierOption == "Food")
					{
						cbo_SupplierOptions.Items.Add("-- Please Select --");
						cbo_SupplierOptions.Items.Add("Reynolds");
						cbo_SupplierOptions.Items.Add("Elite");
						cbo_SupplierOptions.Items.Add("Russell Hume");
						cbo_SupplierOptions.Items.Add("Olleco");
						cbo_SupplierOptions.Items.Add("Direct Seafoods");
						cbo_SupplierOptions.Items.Add("H&B");
					}
					else if (s_SupplierOption == "Drink")
					{
						cbo_SupplierOptions.Items.Add("-- Please Select --");
						cbo_SupplierOptions.Items.Add("Bablakes");
						cbo_SupplierOptions.Items.Add("Boutinot");
						cbo_SupplierOptions.Items.Add("Clifton Coffee");
						cbo_SupplierOptions.Items.Add("OJ Fresh");
						cbo_SupplierOptions.Items.Add("Think Drinks");
					}
					else
					{
						cbo_SupplierOptions.Items.Add("-- Please Select --");
						cbo_SupplierOptions.Items.Add("Yates");
						cbo_SupplierOptions.Items.Add("Nisbets");
						cbo_SupplierOptions.Items.Add("United");
					}

					// Selecting the placeholder after each refill stops an index from the old list
					// carrying over to a different supplier. Enabling the picker here makes it
					// usable once a category has been chosen.
					cbo_SupplierOptions.SelectedIndex = 0;
					cbo_SupplierOptions.IsEnabled = true;
				}
			}
		}

		#endregion
	}
}
