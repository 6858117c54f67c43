/*
 * Builds the incident page's description tab by clearing sl_Description and refilling it with
 * labelled pickers, hidden "Other" entries and description editors. The set of controls depends on
 * b_LoungersIncident: the loungers case gets a different location list, a kind-of-accident picker
 * with two conditional entries, and an injury question. Every picker starts with a "-- Please
 * Select --" item at index 0, and each hidden entry is revealed by a handler that compares the
 * selected item's text. Handlers are attached only after the initial index is set, so building the
 * tab does not trigger them.
 */
using System;
using System.IO;
using Bravatec.Xamarin.Forms;
using Bravatec.Xamarin.Forms.Menu;
using FFImageLoading.Forms;
using Plugin.Media.Abstractions;
using Xamarin.Forms;

namespace Bravatec.Xamarin.Shell
{
    public partial class IncidentAddEdit : MenuContainerPage
    {

        #region build pages

        private void BuildDescriptionTab()
        {
            // Clearing first lets the method run again without stacking duplicate controls; every
            // control field is then reassigned to a new instance.
            sl_Description.Children.Clear();

            sl_DescType = new StackLayout() { Padding = 0 };

            sl_DescType.Children.Add(new Label() { Text = "Incident type:", FontSize = DataManager.Options.SmallTextSize, TextColor = DataManager.Options.DarkText });
            cbo_IncidentType = new PickerExtended() { IsEnabled = true, BackgroundColor = DataManager.Options.InputBackgroundColor, TextColor = DataManager.Options.InputTextColor, PlaceholderTextColor = DataManager.Options.InputPlaceholderColor };
            sl_DescType.Children.Add(cbo_IncidentType);
            // The tap only does something while the picker is disabled: it switches to the
            // "General" tab and asks for the incident type. The picker is created enabled here, so
            // this path needs something else to disable it.
            cbo_IncidentType.GestureRecognizers.Add(new TapGestureRecognizer()
            {
                Command = new Command(x =>
                {
                    if (cbo_IncidentType.IsEnabled == false)
                    {
                        t_Tabs.SelectTab("General");
                        DisplayAlert("Required Field", "Please select 'Type of Incident'", "OK");
                    }
                })
            });
            txt_IncidentTypeOther = new Entry() { IsVisible = false, Placeholder = "Other", FontSize = 16, BackgroundColor = DataManager.Options.InputBackgroundColor, TextColor = DataManager.Options.InputTextColor, Keyboard = Keyboard.Create(KeyboardFlags.None) };
            sl_DescType.Children.Add(txt_IncidentTypeOther);

            // Only the placeholder item is added here. A new picker has SelectedIndex -1, so
            // setting it to 0 would raise SelectedIndexChanged. Attaching the handler afterwards
            // keeps cbo_IncidentType_SelectionChanged from running during the build.
            cbo_IncidentType.Items.Add("-- Please Select --");
            cbo_IncidentType.SelectedIndex = 0;
            cbo_IncidentType.SelectedIndexChanged += cbo_IncidentType_SelectionChanged;

            AddSpacer(sl_DescType);

            sl_DescType.Children.Add(new Label() { Text = "Location of incident:", FontSize = DataManager.Options.SmallTextSize, TextColor = DataManager.Options.DarkText });
            cbo_Location = new PickerExtended() { IsEnabled = true, BackgroundColor = DataManager.Options.InputBackgroundColor, TextColor = DataManager.Options.InputTextColor, PlaceholderTextColor = DataManager.Options.InputPlaceholderColor };

            // Both location lists start with the placeholder and end with "Other (please specify)"
            // (added below), which the handler matches by text.
            cbo_Location.Items.Add("-- Please Select --");
            // The loungers list has 15 named locations, so "Other" ends up at index 16. The other
            // list has 13, so "Other" is at index 14.
            if (b_LoungersIncident)
            {
                cbo_Location.Items.Add("Kitchen");
                cbo_Location.Items.Add("Toilets");
                cbo_Location.Items.Add("Front of House");
                cbo_Location.Items.Add("Back of House");
                cbo_Location.Items.Add("Behind the Bar");
                cbo_Location.Items.Add("Cellar");
                cbo_Location.Items.Add("Garden/Outside");
                cbo_Location.Items.Add("Yard");
                cbo_Location.Items.Add("Car Park");
                cbo_Location.Items.Add("Internal Play");
                cbo_Location.Items.Add("External Play");
                cbo_Location.Items.Add("Internal Steps");
                cbo_Location.Items.Add("External Stairs");
                cbo_Location.Items.Add("Hotel");
                cbo_Location.Items.Add("Locker Room/Staff Room");
            }
            else
            {
                cbo_Location.Items.Add("Dance Floor");
                cbo_Location.Items.Add("Bar Area");
                cbo_Location.Items.Add("Toilets");
                cbo_Location.Items.Add("Kitchen");
                cbo_Location.Items.Add("Smoking/Beer Garden Area");
                cbo_Location.Items.Add("Dining Area");
                cbo_Location.Items.Add("Cellar");
                cbo_Location.Items.Add("Store Rooms");
                cbo_Location.Items.Add("Office/Admin Area");
                cbo_Location.Items.Add("Outside Premises");
                cbo_Location.Items.Add("Car Park");
                cbo_Location.Items.Add("Outside (not car park)");
                cbo_Location.Items.Add("Managers Accommodation");
            }
            cbo_Location.Items.Add("Other (please specify)");

            sl_DescType.Children.Add(cbo_Location);

            txt_LocationOther = new Entry() { IsVisible = false, Placeholder = "Other", FontSize = 16, BackgroundColor = DataManager.Options.InputBackgroundColor, TextColor = DataManager.Options.InputTextColor, Keyboard = Keyboard.Create(KeyboardFlags.None) };
            sl_DescType.Children.Add(txt_LocationOther);

            // As with the incident type, the index is set before the handler is attached, so
            // txt_LocationOther starts hidden without the handler running.
            cbo_Location.SelectedIndex = 0;
            cbo_Location.SelectedIndexChanged += (sender, e) =>
            {
                // Matching on item text rather than index gives the same result for both location
                // lists, even though "Other" sits at a different index in each. Choosing any other
                // item, including the placeholder, hides the entry again.
                txt_LocationOther.IsVisible = (cbo_Location.Items[cbo_Location.SelectedIndex] == "Other (please specify)");
            };

            // The kind-of-accident picker and its two entries are created only in the loungers
            // case. Otherwise this method does not assign those fields.
            if (b_LoungersIncident)
            {
                AddSpacer(sl_DescType);

                sl_DescType.Children.Add(new Label() { Text = "Kind of Accident:", FontSize = DataManager.Options.SmallTextSize, TextColor = DataManager.Options.DarkText });
                cbo_KindOfAccident = new PickerExtended() { IsEnabled = true, BackgroundColor = DataManager.Options.InputBackgroundColor, TextColor = DataManager.Options.InputTextColor, PlaceholderTextColor = DataManager.Options.InputPlaceholderColor };
                cbo_KindOfAccident.Items.Add("-- Please Select --");
                cbo_KindOfAccident.Items.Add("Burns");
                cbo_KindOfAccident.Items.Add("Cuts");
                cbo_KindOfAccident.Items.Add("Entrapment");
                cbo_KindOfAccident.Items.Add("Acute Illness");
                cbo_KindOfAccident.Items.Add("Contact with moving machinery or material being machined");
                cbo_KindOfAccident.Items.Add("Hit by a moving, flying or falling object");
                cbo_KindOfAccident.Items.Add("Hit by a moving vehicle");
                cbo_KindOfAccident.Items.Add("Hit by something fixed or stationary");
                cbo_KindOfAccident.Items.Add("Injured whilst handling lifting or carrying");
                cbo_KindOfAccident.Items.Add("Slipped, tripped or fell on the same level");
                cbo_KindOfAccident.Items.Add("Fell from a height");
                cbo_KindOfAccident.Items.Add("Near miss/Hazard");
                cbo_KindOfAccident.Items.Add("Trapped by something collapsing");
                cbo_KindOfAccident.Items.Add("Drowned or Asphyxiated");
                cbo_KindOfAccident.Items.Add("Exposed to, or in contact with, a harmful substance");
                cbo_KindOfAccident.Items.Add("Exposed to Fire");
                cbo_KindOfAccident.Items.Add("Exposed to an explosion");
                cbo_KindOfAccident.Items.Add("Contact With Electricity or an Electrical discharge");
                cbo_KindOfAccident.Items.Add("Injured by an animal");
                cbo_KindOfAccident.Items.Add("Physically assaulted by a person");
                cbo_KindOfAccident.Items.Add("Another kind of accident/near miss");
                cbo_KindOfAccident.Items.Add("Violence between customers");
                cbo_KindOfAccident.Items.Add("Violence against staff");
                cbo_KindOfAccident.Items.Add("Existing health condition");
                cbo_KindOfAccident.Items.Add("Other (please specify)");
                sl_DescType.Children.Add(cbo_KindOfAccident);
                // The index is set here, but the visibility handler is attached much later, inside
                // the injury block, so both conditional entries stay hidden at the start.
                cbo_KindOfAccident.SelectedIndex = 0;

                // Shown only when "Other (please specify)", the last item, is selected.
                txt_KindOfAccidentOther = new Entry() { IsVisible = false, Placeholder = "Other", FontSize = 16, BackgroundColor = DataManager.Options.InputBackgroundColor, TextColor = DataManager.Options.InputTextColor, Keyboard = Keyboard.Create(KeyboardFlags.None) };
                sl_DescType.Children.Add(txt_KindOfAccidentOther);

                // Shown only when "Fell from a height" is selected, which is index 11 in this
                // list.
                txt_KindOfAccidentHeight = new Entry() { IsVisible = false, Placeholder = "Height in metres", FontSize = 16, BackgroundColor = DataManager.Options.InputBackgroundColor, TextColor = DataManager.Options.InputTextColor, Keyboard = Keyboard.Create(KeyboardFlags.None) };
                sl_DescType.Children.Add(txt_KindOfAccidentHeight);
            }

            // This spacer is added in both cases, so the type and location group always ends with
            // a gap before the description.
            AddSpacer(sl_DescType);

            // The type, location and kind fields go into sl_Description as one nested StackLayout,
            // so they stay together as a single block of the tab.
            sl_Description.Children.Add(sl_DescType);

            lbl_IncidentDescription = new Label() { Text = "Incident description:", FontSize = DataManager.Options.SmallTextSize, TextColor = DataManager.Options.DarkText };
            sl_Description.Children.Add(lbl_IncidentDescription);

            // Three description editors are stacked here. Only the accident editor starts visible,
            // and this method never changes the visibility of the fire or security editors.
            txt_AccidentDescription = new EditorAutoHeight() { FontSize = 16, BackgroundColor = DataManager.Options.InputBackgroundColor, TextColor = DataManager.Options.InputTextColor, Keyboard = Keyboard.Create(KeyboardFlags.CapitalizeSentence) };
            sl_Description.Children.Add(txt_AccidentDescription);

            txt_FireDescription = new EditorAutoHeight() { IsVisible = false, FontSize = 16, BackgroundColor = DataManager.Options.InputBackgroundColor, TextColor = DataManager.Options.InputTextColor, Keyboard = Keyboard.Create(KeyboardFlags.CapitalizeSentence) };
            sl_Description.Children.Add(txt_FireDescription);

            txt_SecurityDescription = new EditorAutoHeight() { IsVisible = false, FontSize = 16, BackgroundColor = DataManager.Options.InputBackgroundColor, TextColor = DataManager.Options.InputTextColor, Keyboard = Keyboard.Create(KeyboardFlags.CapitalizeSentence) };
            sl_Description.Children.Add(txt_SecurityDescription);

            // The injury question is built only for loungers incidents, mirroring the
            // kind-of-accident block above.
            if (b_LoungersIncident)
            {
                AddSpacer(sl_Description);

                lbl_InjurySustained = new Label() { IsVisible = true, Text = "Was an injury sustained?", FontSize = DataManager.Options.SmallTextSize, TextColor = DataManager.Options.DarkText };
                sl_Description.Children.Add(lbl_InjurySustained);

                // Despite being a picker, this offers just "Yes" and "No" after the placeholder,
                // starting on the placeholder.
                rb_InjurySustained = new PickerExtended() { IsEnabled = true, BackgroundColor = DataManager.Options.InputBackgroundColor, TextColor = DataManager.Options.InputTextColor, PlaceholderTextColor = DataManager.Options.InputPlaceholderColor };
                rb_InjurySustained.Items.Add("-- Please Select --");
                rb_InjurySustained.Items.Add("Yes");
                rb_InjurySustained.Items.Add("No");
                sl_Description.Children.Add(rb_InjurySustained);
                rb_InjurySustained.SelectedIndex = 0;

                // Each entry's visibility is worked out separately on every change. For example,
                // choosing index 11 shows the height entry and hides the "Other" entry, and
                // returning to index 0 hides both.
                cbo_KindOfAccident.SelectedIndexChanged += (sender, e) =>
                {
                    txt_KindOfAccidentOther.IsVisible = (cbo_KindOfAccident.Items[cbo_KindOfAccident.SelectedIndex] == "Other (please specify)");
                    txt_KindOfAccidentHeight.IsVisible = (cbo_KindOfAccident.Items[cbo_KindOfAccident.SelectedIndex] == "Fell from a height");
                };

            }

        }

        #endregion

    }

}
