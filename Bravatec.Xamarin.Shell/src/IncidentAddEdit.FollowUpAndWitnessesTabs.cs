/*
 * Builds the follow-up and witnesses tabs of the incident add/edit page in code, appending
 * controls top to bottom to the sl_FollowUp and sl_Witnesses layouts. Each question is a Label
 * followed by a PickerExtended that offers a placeholder, Yes and No. Free-text answers use
 * EditorAutoHeight. The pickers, editors and some labels are stored in page fields rather than
 * locals, so they stay reachable after these builder methods return. Neither method clears its
 * layout before adding, so each should run once per layout or the controls would appear twice.
 */
using Bravatec.Xamarin.Forms;
using Bravatec.Xamarin.Forms.Menu;
using FFImageLoading.Forms;
using ImageCircle.Forms.Plugin.Abstractions;
using Plugin.DownloadManager;
using Xamarin.Forms;
using Label = Xamarin.Forms.Label;
using ScrollView = Xamarin.Forms.ScrollView;
namespace Bravatec.Xamarin.Shell
{
	public partial class IncidentAddEdit : MenuContainerPage
	{
		/// <summary>
		/// Children are added in display order, so the order of the Add calls is the on-screen
		/// order of the questions, and moving a block moves that question.
		/// </summary>
		private void BuildFollowUpTab()
		{
			// Font size and colour come from DataManager.Options, so the prompts follow the
			// configured theme. The \r\n puts the bracketed instruction on a second line under the
			// question.
			sl_FollowUp.Children.Add(new Label
			{
				Text = "Was the incident captured on CCTV?\r\n(If Yes, arrange for a copy to be downloaded to CD)",
				FontSize = DataManager.Options.SmallTextSize,
				TextColor = DataManager.Options.DarkText
			});

			rb_IncidentCaptured = new PickerExtended
			{
				IsEnabled = true,
				BackgroundColor = DataManager.Options.InputBackgroundColor,
				TextColor = DataManager.Options.InputTextColor,
				PlaceholderTextColor = DataManager.Options.InputPlaceholderColor
			};
			// Index 0 is the placeholder, 1 is Yes and 2 is No. For example, a user who picks Yes
			// leaves SelectedIndex at 1, so any code reading these pickers must treat 0 as
			// unanswered rather than as an answer.
			rb_IncidentCaptured.Items.Add("-- Please Select --");
			rb_IncidentCaptured.Items.Add("Yes");
			rb_IncidentCaptured.Items.Add("No");
			sl_FollowUp.Children.Add(rb_IncidentCaptured);
			// SelectedIndex is set only after the three items exist. Xamarin.Forms coerces the
			// index into the range -1 to Items.Count - 1, so setting 0 on an empty picker would
			// leave it at -1 with nothing shown.
			rb_IncidentCaptured.SelectedIndex = 0;

			AddSpacer(sl_FollowUp);

			sl_FollowUp.Children.Add(new Label
			{
				Text = "Have you taken photographs of the incident scene?\r\n" +
				       "(If Yes, please attach to the airs report)",
				FontSize = DataManager.Options.SmallTextSize,
				TextColor = DataManager.Options.DarkText
			});
			rb_Photographs = new PickerExtended
			{
				IsEnabled = true,
				BackgroundColor = DataManager.Options.InputBackgroundColor,
				TextColor = DataManager.Options.InputTextColor,
				PlaceholderTextColor = DataManager.Options.InputPlaceholderColor
			};
			rb_Photographs.Items.Add("-- Please Select --");
			rb_Photographs.Items.Add("Yes");
			rb_Photographs.Items.Add("No");
			sl_FollowUp.Children.Add(rb_Photographs);
			rb_Photographs.SelectedIndex = 0;

			AddSpacer(sl_FollowUp);

			// This label is kept in a field, unlike the prompts above it, so it can be reached
			// after the method returns.
			lbl_SkyGuard = new Label
			{
				Text = "Was the Sky Guard alarm activated?",
				FontSize = DataManager.Options.SmallTextSize,
				TextColor = DataManager.Options.DarkText
			};
			sl_FollowUp.Children.Add(lbl_SkyGuard);
			rb_SkyGuard = new PickerExtended
			{
				IsEnabled = true,
				BackgroundColor = DataManager.Options.InputBackgroundColor,
				TextColor = DataManager.Options.InputTextColor,
				PlaceholderTextColor = DataManager.Options.InputPlaceholderColor
			};
			rb_SkyGuard.Items.Add("-- Please Select --");
			rb_SkyGuard.Items.Add("Yes");
			rb_SkyGuard.Items.Add("No");
			sl_FollowUp.Children.Add(rb_SkyGuard);
			rb_SkyGuard.SelectedIndex = 0;

			AddSpacer(sl_FollowUp);

			sl_FollowUp.Children.Add(new Label
			{
				Text = "Describe action to make area safe/prevent a reoccurrence:",
				FontSize = DataManager.Options.SmallTextSize,
				TextColor = DataManager.Options.DarkText
			});
			// Free-text editors use a fixed font size of 16 rather than the SmallTextSize that the
			// prompts take from the options.
			txt_FollowUpDescription = new EditorAutoHeight
			{
				FontSize = 16,
				BackgroundColor = DataManager.Options.InputBackgroundColor,
				TextColor = DataManager.Options.InputTextColor
			};
			sl_FollowUp.Children.Add(txt_FollowUpDescription);

			AddSpacer(sl_FollowUp);

			sl_FollowUp.Children.Add(new Label
			{
				Text = "Were there any witnesses to the incident?\r\n" +
				       "(If Yes, obtain a witness statement)",
				FontSize = DataManager.Options.SmallTextSize,
				TextColor = DataManager.Options.DarkText
			});
			// This picker is separate from rb_Witnesses on the witnesses tab. Nothing here links
			// the two, so each holds its own answer.
			rb_WitnessStatement = new PickerExtended
			{
				IsEnabled = true,
				BackgroundColor = DataManager.Options.InputBackgroundColor,
				TextColor = DataManager.Options.InputTextColor,
				PlaceholderTextColor = DataManager.Options.InputPlaceholderColor
			};
			rb_WitnessStatement.Items.Add("-- Please Select --");
			rb_WitnessStatement.Items.Add("Yes");
			rb_WitnessStatement.Items.Add("No");
			sl_FollowUp.Children.Add(rb_WitnessStatement);
			rb_WitnessStatement.SelectedIndex = 0;

			AddSpacer(sl_FollowUp);

			sl_FollowUp.Children.Add(new Label
			{
				Text = "Have you reviewed the relevant risk assessment?",
				FontSize = DataManager.Options.SmallTextSize,
				TextColor = DataManager.Options.DarkText
			});
			rb_RiskAssessment = new PickerExtended
			{
				IsEnabled = true,
				BackgroundColor = DataManager.Options.InputBackgroundColor,
				TextColor = DataManager.Options.InputTextColor,
				PlaceholderTextColor = DataManager.Options.InputPlaceholderColor
			};
			rb_RiskAssessment.Items.Add("-- Please Select --");
			rb_RiskAssessment.Items.Add("Yes");
			rb_RiskAssessment.Items.Add("No");
			sl_FollowUp.Children.Add(rb_RiskAssessment);
			rb_RiskAssessment.SelectedIndex = 0;

			AddSpacer(sl_FollowUp);

			// Starts hidden, as do lbl_SamplesAnalysis, lbl_Results, lbl_EHOLoungers, lbl_NSF and
			// the detail editors below. Their pickers are created visible, so these labels and
			// editors show only if IsVisible is set to true after building.
			lbl_Samples = new Label
			{
				IsVisible = false,
				Text = "Are samples available for examination or lab analysis?\r\n" +
				       "(If Yes, provide details)",
				FontSize = DataManager.Options.SmallTextSize,
				TextColor = DataManager.Options.DarkText
			};
			sl_FollowUp.Children.Add(lbl_Samples);
			rb_Samples = new PickerExtended
			{
				IsEnabled = true,
				BackgroundColor = DataManager.Options.InputBackgroundColor,
				TextColor = DataManager.Options.InputTextColor,
				PlaceholderTextColor = DataManager.Options.InputPlaceholderColor
			};
			rb_Samples.Items.Add("-- Please Select --");
			rb_Samples.Items.Add("Yes");
			rb_Samples.Items.Add("No");
			sl_FollowUp.Children.Add(rb_Samples);
			rb_Samples.SelectedIndex = 0;
			// Holds the details asked for on a Yes answer. It is added straight after its picker,
			// so it sits below the question it expands.
			txt_Samples = new EditorAutoHeight
			{
				IsVisible = false,
				FontSize = 16,
				BackgroundColor = DataManager.Options.InputBackgroundColor,
				TextColor = DataManager.Options.InputTextColor
			};
			sl_FollowUp.Children.Add(txt_Samples);

			AddSpacer(sl_FollowUp);

			lbl_SamplesAnalysis = new Label
			{
				IsVisible = false,
				Text = "Have samples been taken away by anyone for analysis/assistance?",
				FontSize = DataManager.Options.SmallTextSize,
				TextColor = DataManager.Options.DarkText
			};
			sl_FollowUp.Children.Add(lbl_SamplesAnalysis);
			rb_SampleAnalysis = new PickerExtended
			{
				IsEnabled = true,
				BackgroundColor = DataManager.Options.InputBackgroundColor,
				TextColor = DataManager.Options.InputTextColor,
				PlaceholderTextColor = DataManager.Options.InputPlaceholderColor
			};
			rb_SampleAnalysis.Items.Add("-- Please Select --");
			rb_SampleAnalysis.Items.Add("Yes");
			rb_SampleAnalysis.Items.Add("No");
			sl_FollowUp.Children.Add(rb_SampleAnalysis);
			rb_SampleAnalysis.SelectedIndex = 0;

			AddSpacer(sl_FollowUp);

			lbl_Results = new Label
			{
				IsVisible = false,
				Text = "Have any results been issued?\r\n" +
				       "(If Yes, provide details)",
				FontSize = DataManager.Options.SmallTextSize,
				TextColor = DataManager.Options.DarkText
			};
			sl_FollowUp.Children.Add(lbl_Results);
			rb_Results = new PickerExtended
			{
				IsEnabled = true,
				BackgroundColor = DataManager.Options.InputBackgroundColor,
				TextColor = DataManager.Options.InputTextColor,
				PlaceholderTextColor = DataManager.Options.InputPlaceholderColor
			};
			rb_Results.Items.Add("-- Please Select --");
			rb_Results.Items.Add("Yes");
			rb_Results.Items.Add("No");
			sl_FollowUp.Children.Add(rb_Results);
			rb_Results.SelectedIndex = 0;
			// Same pattern as txt_Samples: it is hidden at first and placed under rb_Results.
			txt_Results = new EditorAutoHeight
			{
				IsVisible = false,
				FontSize = 16,
				BackgroundColor = DataManager.Options.InputBackgroundColor,
				TextColor = DataManager.Options.InputTextColor
			};
			sl_FollowUp.Children.Add(txt_Results);

			AddSpacer(sl_FollowUp);

			lbl_EHOLoungers = new Label
			{
				IsVisible = false,
				Text = "Is the EHO involved?\r\n(If Yes, provide details)",
				FontSize = DataManager.Options.SmallTextSize,
				TextColor = DataManager.Options.DarkText
			};
			sl_FollowUp.Children.Add(lbl_EHOLoungers);
			rb_EHOLoungers = new PickerExtended
			{
				IsEnabled = true,
				BackgroundColor = DataManager.Options.InputBackgroundColor,
				TextColor = DataManager.Options.InputTextColor,
				PlaceholderTextColor = DataManager.Options.InputPlaceholderColor
			};
			rb_EHOLoungers.Items.Add("-- Please Select --");
			rb_EHOLoungers.Items.Add("Yes");
			rb_EHOLoungers.Items.Add("No");
			sl_FollowUp.Children.Add(rb_EHOLoungers);
			rb_EHOLoungers.SelectedIndex = 0;
			// Same pattern again: a hidden detail editor placed directly under rb_EHOLoungers.
			txt_EHOLoungers = new EditorAutoHeight
			{
				IsVisible = false,
				FontSize = 16,
				BackgroundColor = DataManager.Options.InputBackgroundColor,
				TextColor = DataManager.Options.InputTextColor
			};
			sl_FollowUp.Children.Add(txt_EHOLoungers);

			AddSpacer(sl_FollowUp);

			lbl_NSF = new Label
			{
				IsVisible = false,
				Text = "Would you like NSF to visit the house to provide advice or support?",
				FontSize = DataManager.Options.SmallTextSize,
				TextColor = DataManager.Options.DarkText
			};
			sl_FollowUp.Children.Add(lbl_NSF);
			// This is the last question on the tab, so no spacer or detail editor follows it.
			rb_NSF = new PickerExtended
			{
				IsEnabled = true,
				BackgroundColor = DataManager.Options.InputBackgroundColor,
				TextColor = DataManager.Options.InputTextColor,
				PlaceholderTextColor = DataManager.Options.InputPlaceholderColor
			};
			rb_NSF.Items.Add("-- Please Select --");
			rb_NSF.Items.Add("Yes");
			rb_NSF.Items.Add("No");
			sl_FollowUp.Children.Add(rb_NSF);
			rb_NSF.SelectedIndex = 0;
		}

		/// <summary>
		/// Builds the witnesses tab the same way: a Yes/No picker, then a free-text field for
		/// witness names and contact details. Every control here is created visible.
		/// </summary>
		private void BuildWitnessesTab()
		{
			sl_Witnesses.Children.Add(new Label
			{
				Text = "Were there any witnesses to the incident?\r\n" +
				       "If \"Yes\", obtain a witness statement",
				FontSize = DataManager.Options.SmallTextSize,
				TextColor = DataManager.Options.DarkText
			});
			rb_Witnesses = new PickerExtended
			{
				IsEnabled = true,
				BackgroundColor = DataManager.Options.InputBackgroundColor,
				TextColor = DataManager.Options.InputTextColor,
				PlaceholderTextColor = DataManager.Options.InputPlaceholderColor
			};
			rb_Witnesses.Items.Add("-- Please Select --");
			rb_Witnesses.Items.Add("Yes");
			rb_Witnesses.Items.Add("No");
			sl_Witnesses.Children.Add(rb_Witnesses);
			// The same index rule applies: 0 means unanswered, 1 means Yes and 2 means No.
			rb_Witnesses.SelectedIndex = 0;

			AddSpacer(sl_Witnesses);

			sl_Witnesses.Children.Add(new Label
			{
				Text = "Witness names and contact details:",
				FontSize = DataManager.Options.SmallTextSize,
				TextColor = DataManager.Options.DarkText
			});
			// Only this editor is given a keyboard setting; the other editors in this file set
			// none.
			txt_WitnessDetails = new EditorAutoHeight
			{
				FontSize = 16,
				BackgroundColor = DataManager.Options.InputBackgroundColor,
				TextColor = DataManager.Options.InputTextColor,
				Keyboard = Keyboard.Create(KeyboardFlags.CapitalizeSentence)
			};
			sl_Witnesses.Children.Add(txt_WitnessDetails);
		}
	}
}
