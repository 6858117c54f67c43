/*
 * Builds the visit-details form by filling sl_VisitDetails with labels and inputs in display
 * order, keeping each input in a field for the rest of the partial class. The visit-type picker
 * drives visibility: a handler attached during the build shows the free-text "Other" entry and the
 * two food-hygiene questions only for the matching item. It matches on item text, not on index.
 * The hygiene controls are created near the end of the method yet used by that handler. This works
 * because the handler reads those fields only when the selection changes after the build. Every
 * picker starts on its "-- Please Select --" item at index 0.
 */
using System;
using Xamarin.Forms;
using Bravatec.Xamarin.Forms;
using Bravatec.Xamarin.Forms.Menu;
using Bravatec.Xamarin.Forms.Services;
using Bravatec.Xamarin.Forms.Utils;
using Bravatec.Xamarin.Forms.Controls;
using Bravatec.Xamarin.Forms.Barcode;

namespace Bravatec.Xamarin.Shell
{
    public partial class IncidentAddEdit : MenuContainerPage
    {
        #region Visit details

        /// <summary>
        /// Each call replaces every control and field with new instances. sl_VisitDetails is
        /// cleared first so repeated calls do not stack duplicate rows.
        /// </summary>
        void BuildVisitDetailsTab()
        {
            sl_VisitDetails.Children.Clear();

            #region visitType

            sl_VisitDetails.Children.Add(new Label
            {
                Text = "Type of Visit:",
                FontSize = this.DataManager.Options.SmallTextSize,
                TextColor = this.DataManager.Options.DarkText
            });

            cbo_Visit = new PickerExtended
            {
                IsEnabled = true,
                BackgroundColor = this.DataManager.Options.InputBackgroundColor,
                TextColor = this.DataManager.Options.InputTextColor,
                PlaceholderTextColor = this.DataManager.Options.InputPlaceholderColor
            };

            // Indices run from 0 (placeholder) to 14 (Other). The handler below matches items by
            // exact text, so renaming "Food Hygiene inspection" or "Other (please specify)" here
            // without changing the handler would stop the linked controls from appearing.
            cbo_Visit.Items.Add("-- Please Select --");
            cbo_Visit.Items.Add("Health & Safety inspection");
            cbo_Visit.Items.Add("Accident investigation");
            cbo_Visit.Items.Add("Food Hygiene inspection");
            cbo_Visit.Items.Add("Food complaint investigation");
            cbo_Visit.Items.Add("Fire safety inspection");
            cbo_Visit.Items.Add("Employee accommodation inspection");
            cbo_Visit.Items.Add("Noise/odour nuisance");
            cbo_Visit.Items.Add("Litter/waste");
            cbo_Visit.Items.Add("Police - Crime, disorder, drugs");
            cbo_Visit.Items.Add("Licensing officer");
            cbo_Visit.Items.Add("Underage sales");
            cbo_Visit.Items.Add("Trading Standards/Weights & Measures");
            cbo_Visit.Items.Add("Sampling");
            cbo_Visit.Items.Add("Other (please specify)");
            sl_VisitDetails.Children.Add(cbo_Visit);

            // Created here but added to the stack only after the handler is attached. Nothing is
            // added in between, so it still sits directly under the picker.
            txt_VisitOther = new Entry
            {
                IsVisible = false,
                Placeholder = "Other",
                FontSize = 16d,
                BackgroundColor = this.DataManager.Options.InputBackgroundColor,
                TextColor = this.DataManager.Options.InputTextColor,
                Keyboard = Keyboard.Create(KeyboardFlags.None)
            };

            // Index 0 is set before subscribing so building does not run the handler. If the
            // handler ran now, the hygiene fields would still be null on the first build, or point
            // at the previous build's controls on a rebuild.
            cbo_Visit.SelectedIndex = 0;
            // The lambda reads the fields each time it runs, so it acts on whatever controls those
            // fields hold when the selection changes.
            cbo_Visit.SelectedIndexChanged += (sender, e) =>
            {
                // Example: picking index 3, "Food Hygiene inspection", hides txt_VisitOther and
                // shows all four hygiene controls. Picking index 14 shows txt_VisitOther and hides
                // them. Any other index, including 0, hides all five.
                txt_VisitOther.IsVisible = cbo_Visit.Items[cbo_Visit.SelectedIndex] == "Other (please specify)";
                lbl_HygieneScore.IsVisible = cbo_Visit.Items[cbo_Visit.SelectedIndex] == "Food Hygiene inspection";
                rb_HygieneScore.IsVisible = cbo_Visit.Items[cbo_Visit.SelectedIndex] == "Food Hygiene inspection";
                lbl_HygieneRating.IsVisible = cbo_Visit.Items[cbo_Visit.SelectedIndex] == "Food Hygiene inspection";
                cbo_HygieneRating.IsVisible = cbo_Visit.Items[cbo_Visit.SelectedIndex] == "Food Hygiene inspection";
            };

            sl_VisitDetails.Children.Add(txt_VisitOther);

            AddSpacer(sl_VisitDetails);

            #endregion
            #region VisitorFullName

            sl_VisitDetails.Children.Add(new Label
            {
                Text = "Name:",
                FontSize = this.DataManager.Options.SmallTextSize,
                TextColor = this.DataManager.Options.DarkText
            });

            txt_VisitorName = new Entry
            {
                FontSize = 16d,
                BackgroundColor = this.DataManager.Options.InputBackgroundColor,
                TextColor = this.DataManager.Options.InputTextColor,
                Keyboard = Keyboard.Create(KeyboardFlags.None)
            };

            sl_VisitDetails.Children.Add(txt_VisitorName);

            AddSpacer(sl_VisitDetails);

            #endregion
            #region VisitorTelephone

            sl_VisitDetails.Children.Add(new Label
            {
                Text = "Telephone:",
                FontSize = this.DataManager.Options.SmallTextSize,
                TextColor = this.DataManager.Options.DarkText
            });

            txt_VisitorTelephone = new Entry
            {
                FontSize = 16d,
                BackgroundColor = this.DataManager.Options.InputBackgroundColor,
                TextColor = this.DataManager.Options.InputTextColor,
                Keyboard = Keyboard.Create(KeyboardFlags.None)
            };

            sl_VisitDetails.Children.Add(txt_VisitorTelephone);

            AddSpacer(sl_VisitDetails);

            #endregion
            #region VisitorEmail

            sl_VisitDetails.Children.Add(new Label
            {
                Text = "Email:",
                FontSize = this.DataManager.Options.SmallTextSize,
                TextColor = this.DataManager.Options.DarkText
            });

            txt_VisitorEmail = new Entry
            {
                FontSize = 16d,
                BackgroundColor = this.DataManager.Options.InputBackgroundColor,
                TextColor = this.DataManager.Options.InputTextColor,
                Keyboard = Keyboard.Create(KeyboardFlags.None)
            };

            sl_VisitDetails.Children.Add(txt_VisitorEmail);

            AddSpacer(sl_VisitDetails);

            #endregion
            #region VisitorDescription

            sl_VisitDetails.Children.Add(new Label
            {
                Text = "Describe what happened:",
                FontSize = this.DataManager.Options.SmallTextSize,
                TextColor = this.DataManager.Options.DarkText
            });

            txt_VisitorDesc = new EditorAutoHeight
            {
                FontSize = 16d,
                BackgroundColor = this.DataManager.Options.InputBackgroundColor,
                TextColor = this.DataManager.Options.InputTextColor,
                Keyboard = Keyboard.Create(KeyboardFlags.None)
            };

            sl_VisitDetails.Children.Add(txt_VisitorDesc);

            AddSpacer(sl_VisitDetails);

            #endregion
            #region Issues Raised

            sl_VisitDetails.Children.Add(new Label
            {
                Text = "Issues raised:",
                FontSize = this.DataManager.Options.SmallTextSize,
                TextColor = this.DataManager.Options.DarkText
            });

            // Unlike the other inputs, this editor uses DarkText on PageBackground instead of the
            // input colours, so it is drawn in the page's own colours.
            txt_VisitorIssues = new EditorAutoHeight
            {
                FontSize = 16d,
                TextColor = this.DataManager.Options.DarkText,
                BackgroundColor = this.DataManager.Options.PageBackground,
                Keyboard = Keyboard.Create(KeyboardFlags.None)
            };

            sl_VisitDetails.Children.Add(txt_VisitorIssues);

            AddSpacer(sl_VisitDetails);

            // The \r\n splits the label over two lines, placing the scan-and-attach hint under the
            // question.
            sl_VisitDetails.Children.Add(new Label
            {
                Text = "Report Issued:\r\n(If yes, please scan & attach a copy in Documents tab)",
                FontSize = this.DataManager.Options.SmallTextSize,
                TextColor = this.DataManager.Options.DarkText
            });

            rb_Issues = new PickerExtended
            {
                IsEnabled = true,
                BackgroundColor = this.DataManager.Options.InputBackgroundColor,
                TextColor = this.DataManager.Options.InputTextColor,
                PlaceholderTextColor = this.DataManager.Options.InputPlaceholderColor
            };

            // Yes is index 1 and No index 2. Choosing Yes triggers nothing in this method; the
            // label only prompts the user to attach the report in the Documents tab.
            rb_Issues.Items.Add("-- Please Select --");
            rb_Issues.Items.Add("Yes");
            rb_Issues.Items.Add("No");
            sl_VisitDetails.Children.Add(rb_Issues);

            rb_Issues.SelectedIndex = 0;

            AddSpacer(sl_VisitDetails);

            #endregion
            #region Has Hygiene Rating been given

            // Hidden until the visit-type handler sees "Food Hygiene inspection". Choosing another
            // visit type hides it again, but the handler only sets IsVisible, so the picker below
            // keeps its selected index while hidden.
            lbl_HygieneScore = new Label
            {
                IsVisible = false,
                Text = "Was a food hygiene rating score given:",
                FontSize = this.DataManager.Options.SmallTextSize,
                TextColor = this.DataManager.Options.DarkText
            };

            sl_VisitDetails.Children.Add(lbl_HygieneScore);

            rb_HygieneScore = new PickerExtended
            {
                IsVisible = false,
                IsEnabled = true,
                BackgroundColor = this.DataManager.Options.InputBackgroundColor,
                TextColor = this.DataManager.Options.InputTextColor,
                PlaceholderTextColor = this.DataManager.Options.InputPlaceholderColor
            };

            rb_HygieneScore.Items.Add("-- Please Select --");
            rb_HygieneScore.Items.Add("Yes");
            rb_HygieneScore.Items.Add("No");
            sl_VisitDetails.Children.Add(rb_HygieneScore);

            rb_HygieneScore.SelectedIndex = 0;

            AddSpacer(sl_VisitDetails);

            #endregion

            #region Hygiene Rating

            // Shown and hidden together with the score question by the same visit-type handler.
            // Its visibility does not depend on the answer given to that question.
            lbl_HygieneRating = new Label
            {
                IsVisible = false,
                Text = "What was the food hygiene rating score given?",
                FontSize = this.DataManager.Options.SmallTextSize,
                TextColor = this.DataManager.Options.DarkText
            };

            sl_VisitDetails.Children.Add(lbl_HygieneRating);

            cbo_HygieneRating = new PickerExtended
            {
                IsVisible = false,
                IsEnabled = true,
                BackgroundColor = this.DataManager.Options.InputBackgroundColor,
                TextColor = this.DataManager.Options.InputTextColor,
                PlaceholderTextColor = this.DataManager.Options.InputPlaceholderColor
            };

            // Item n, for n from 1 to 6, carries score 6 − n, so index 1 is a score of 5 and index
            // 6 a score of 0. Index 0 stays the unanswered placeholder, distinct from a score of
            // 0.
            cbo_HygieneRating.Items.Add("-- Please Select --");
            cbo_HygieneRating.Items.Add("5 - Very Good");
            cbo_HygieneRating.Items.Add("4 - Good");
            cbo_HygieneRating.Items.Add("3 - Generally Satisfactory");
            cbo_HygieneRating.Items.Add("2 - Improvement Necessary");
            cbo_HygieneRating.Items.Add("1 - Major Improvement Necessary");
            cbo_HygieneRating.Items.Add("0 - Urgent Improvement Necessary");
            sl_VisitDetails.Children.Add(cbo_HygieneRating);

            // The last row of the tab, so no spacer follows; the index is set once the items exist
            // so the placeholder is shown.
            cbo_HygieneRating.SelectedIndex = 0;

            #endregion
        }

        #endregion
    }
}
