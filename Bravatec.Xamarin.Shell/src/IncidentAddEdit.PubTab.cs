/*
 * Builds the pub section of the incident form by appending controls to the sl_Pub layout, which
 * shows them top to bottom in the order they are added. Four yes/no questions each get a
 * three-item picker followed by a free-text editor for details. Three meal-count questions each
 * get a numeric entry. Every input control is kept in a field of the partial class rather than a
 * local, so its value can still be read after this method returns. AddSpacer puts a blank
 * separator after each section but the last.
 */
using Bravatec.Xamarin.Forms;
using Bravatec.Xamarin.Forms.Menu;
using Plugin.Permissions;
using Plugin.Permissions.Abstractions;
using System.IO;
using Xamarin.Forms;

namespace Bravatec.Xamarin.Shell
{
    public partial class IncidentAddEdit : MenuContainerPage
    {
        /// <summary>
        /// Calling this a second time would append a duplicate set of controls to sl_Pub and point
        /// the fields at the new copies.
        /// </summary>
        private void BuildPubTab()
        {
            sl_Pub.Children.Add(new Label { Text = "Has there been any illness (diarrhoea or vomiting) amongst the pub team in the past week?", FontSize = DataManager.Options.SmallTextSize, TextColor = DataManager.Options.DarkText });

            // Index 0 is a placeholder, so a picker whose SelectedIndex is still 0 has no answer
            // yet; Yes is index 1 and No is index 2.
            rb_Illness = new PickerExtended { IsEnabled = true, BackgroundColor = DataManager.Options.InputBackgroundColor, TextColor = DataManager.Options.InputTextColor, PlaceholderTextColor = DataManager.Options.InputPlaceholderColor };
            rb_Illness.Items.Add("-- Please Select --");
            rb_Illness.Items.Add("Yes");
            rb_Illness.Items.Add("No");
            sl_Pub.Children.Add(rb_Illness);
            // The selection is set after all three items exist, so index 0 refers to the
            // placeholder and the picker opens showing it.
            rb_Illness.SelectedIndex = 0;

            // KeyboardFlags.None turns off automatic capitalization, spell checking and
            // suggestions. This details box is shown under its picker whatever answer is chosen.
            txt_Illness = new EditorAutoHeight { FontSize = 16, BackgroundColor = DataManager.Options.InputBackgroundColor, TextColor = DataManager.Options.InputTextColor, Keyboard = Keyboard.Create(KeyboardFlags.None) };
            sl_Pub.Children.Add(txt_Illness);
            AddSpacer(sl_Pub);

            sl_Pub.Children.Add(new Label { Text = "Number of similar meals sold the same day as the guest's visit:", FontSize = DataManager.Options.SmallTextSize, TextColor = DataManager.Options.DarkText });
            // Keyboard.Numeric only changes which on-screen keyboard appears. The Entry still
            // holds text, so anything read from it is a string that may be empty or not a number.
            txt_SimilarMeals = new Entry { FontSize = 16, BackgroundColor = DataManager.Options.InputBackgroundColor, TextColor = DataManager.Options.InputTextColor, Keyboard = Keyboard.Numeric };
            sl_Pub.Children.Add(txt_SimilarMeals);
            AddSpacer(sl_Pub);

            sl_Pub.Children.Add(new Label { Text = "Has there been any environmental health involvement?", FontSize = DataManager.Options.SmallTextSize, TextColor = DataManager.Options.DarkText });
            rb_EHO = new PickerExtended { IsEnabled = true, BackgroundColor = DataManager.Options.InputBackgroundColor, TextColor = DataManager.Options.InputTextColor, PlaceholderTextColor = DataManager.Options.InputPlaceholderColor };
            rb_EHO.Items.Add("-- Please Select --");
            rb_EHO.Items.Add("Yes");
            rb_EHO.Items.Add("No");
            sl_Pub.Children.Add(rb_EHO);
            rb_EHO.SelectedIndex = 0;

            // This editor follows the same picker-then-details pattern as the illness question,
            // holding free text about the environmental health answer.
            txt_EHO = new EditorAutoHeight { FontSize = 16, BackgroundColor = DataManager.Options.InputBackgroundColor, TextColor = DataManager.Options.InputTextColor, Keyboard = Keyboard.Create(KeyboardFlags.None) };
            sl_Pub.Children.Add(txt_EHO);
            AddSpacer(sl_Pub);

            sl_Pub.Children.Add(new Label { Text = "Is anyone in hospital? If so, which one?", FontSize = DataManager.Options.SmallTextSize, TextColor = DataManager.Options.DarkText });
            rb_Hospitalised = new PickerExtended { IsEnabled = true, BackgroundColor = DataManager.Options.InputBackgroundColor, TextColor = DataManager.Options.InputTextColor, PlaceholderTextColor = DataManager.Options.InputPlaceholderColor };
            rb_Hospitalised.Items.Add("-- Please Select --");
            rb_Hospitalised.Items.Add("Yes");
            rb_Hospitalised.Items.Add("No");
            sl_Pub.Children.Add(rb_Hospitalised);
            rb_Hospitalised.SelectedIndex = 0;

            // The label asks which hospital, so the name goes in this editor while the picker
            // above records only yes or no.
            txt_Hospitalised = new EditorAutoHeight { FontSize = 16, BackgroundColor = DataManager.Options.InputBackgroundColor, TextColor = DataManager.Options.InputTextColor, Keyboard = Keyboard.Create(KeyboardFlags.None) };
            sl_Pub.Children.Add(txt_Hospitalised);
            AddSpacer(sl_Pub);

            sl_Pub.Children.Add(new Label { Text = "Is anyone under medical treatment? Where?", FontSize = DataManager.Options.SmallTextSize, TextColor = DataManager.Options.DarkText });
            rb_MedicalTreatment = new PickerExtended { IsEnabled = true, BackgroundColor = DataManager.Options.InputBackgroundColor, TextColor = DataManager.Options.InputTextColor, PlaceholderTextColor = DataManager.Options.InputPlaceholderColor };
            rb_MedicalTreatment.Items.Add("-- Please Select --");
            rb_MedicalTreatment.Items.Add("Yes");
            rb_MedicalTreatment.Items.Add("No");
            sl_Pub.Children.Add(rb_MedicalTreatment);
            rb_MedicalTreatment.SelectedIndex = 0;

            // The label asks where treatment is given; this editor holds that place, since the
            // picker records only yes or no.
            txt_MedicalTreatment = new EditorAutoHeight { FontSize = 16, BackgroundColor = DataManager.Options.InputBackgroundColor, TextColor = DataManager.Options.InputTextColor, Keyboard = Keyboard.Create(KeyboardFlags.None) };
            sl_Pub.Children.Add(txt_MedicalTreatment);
            AddSpacer(sl_Pub);

            sl_Pub.Children.Add(new Label { Text = "Number of similar meals sold the previous day:", FontSize = DataManager.Options.SmallTextSize, TextColor = DataManager.Options.DarkText });
            txt_MealsSoldPrevious = new Entry { FontSize = 16, BackgroundColor = DataManager.Options.InputBackgroundColor, TextColor = DataManager.Options.InputTextColor, Keyboard = Keyboard.Numeric };
            sl_Pub.Children.Add(txt_MealsSoldPrevious);
            AddSpacer(sl_Pub);

            // This is the last section, so no AddSpacer follows it and the pub tab ends with this
            // entry.
            sl_Pub.Children.Add(new Label { Text = "Number of similar meals sold the following day:", FontSize = DataManager.Options.SmallTextSize, TextColor = DataManager.Options.DarkText });
            txt_MealsSoldFollowing = new Entry { FontSize = 16, BackgroundColor = DataManager.Options.InputBackgroundColor, TextColor = DataManager.Options.InputTextColor, Keyboard = Keyboard.Numeric };
            sl_Pub.Children.Add(txt_MealsSoldFollowing);
        }
    }
}
