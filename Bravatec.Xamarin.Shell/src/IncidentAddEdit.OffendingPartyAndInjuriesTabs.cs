/*
 * Builds two form tabs for an incident record: the offending party's details and the injuries
 * sustained. Each Build method first clears its stack layout (sl_OffendingParty or sl_Injuries),
 * then adds labelled input controls in display order, with AddSpacer between groups. Every input
 * is stored in a class field rather than a local, so other methods of the class can reach the
 * controls these builders create. Each picker starts on index 0, the "-- Please Select --" entry.
 * Where a list ends in "Other (please specify)", a hidden free-text Entry follows it, and a
 * selection handler attached after the default index is set decides when that Entry is shown.
 */
using System;
using System.IO;
using Bravatec.Xamarin.Forms.Menu;
using Newtonsoft.Json;
using Xamarin.Forms;
using Bravatec.Xamarin.Shell;
using Bravatec.Xamarin.Forms;

namespace Bravatec.Xamarin.Shell
{
    public partial class IncidentAddEdit : MenuContainerPage
    {
        /// <summary>
        /// Calling this again is safe for the layout, because the Clear below drops the old
        /// controls. The txt_/rb_/cbo_/tb_ fields are then reassigned to new instances, so any
        /// reference taken from a previous build no longer points at what is on screen.
        /// </summary>
        private void BuildOffendingPartyTab()
        {
            // Without this Clear, a second call would append a second copy of every control under
            // the first.
            sl_OffendingParty.Children.Clear();

            sl_OffendingParty.Children.Add(new Label()
                {
                    Text = "Full Name of Offending Party:",
                    FontSize = DataManager.Options.SmallTextSize,
                    TextColor = DataManager.Options.DarkText
                });
            //name of offending party.
            txt_OPName = new Entry()
            {
                FontSize = 16,
                BackgroundColor = DataManager.Options.InputBackgroundColor,
                TextColor = DataManager.Options.InputTextColor
            };
            // KeyboardFlags.None creates a keyboard with capitalisation, spellcheck and
            // suggestions all turned off, so the name is entered exactly as typed. The other
            // free-text entries in both tabs use the same setting.
            txt_OPName.Keyboard = Keyboard.Create(KeyboardFlags.None);
            sl_OffendingParty.Children.Add(txt_OPName);
            AddSpacer(sl_OffendingParty);

            // The label is built from three spans so that the "(inc postcode and telephone)" hint
            // can be drawn at size 12 while the rest of the label uses the label's own settings.
            sl_OffendingParty.Children.Add(new Label()
                {
                    FormattedText = new FormattedString()
                                                            {
                                                                Spans = {
                new Span{ Text="Address " },
                new Span{ Text="(inc postcode and telephone)" , FontSize = 12},
                new Span{ Text=":" }
            }
                                                            },
                    FontSize = DataManager.Options.SmallTextSize,
                    TextColor = DataManager.Options.DarkText
                });
            // The address uses EditorAutoHeight rather than an Entry, which gives a multi-line
            // input for the postcode and telephone number the label asks for.
            txt_OPAddress = new EditorAutoHeight()
            {
                FontSize = 16,
                BackgroundColor = DataManager.Options.InputBackgroundColor,
                TextColor = DataManager.Options.InputTextColor
            };
            txt_OPAddress.Keyboard = Keyboard.Create(KeyboardFlags.None);
            sl_OffendingParty.Children.Add(txt_OPAddress);
            AddSpacer(sl_OffendingParty);

            //sex of offending
            sl_OffendingParty.Children.Add(new Label()
                {
                    Text = "Sex:",
                    FontSize = DataManager.Options.SmallTextSize,
                    TextColor = DataManager.Options.DarkText
                });
            // Index 0 is a placeholder, not a real answer: "Male" is index 1 and "Female" is index
            // 2. Code reading this picker must treat SelectedIndex 0 as "not answered".
            rb_OPSex = new PickerExtended()
            {
                IsEnabled = true,
                BackgroundColor = DataManager.Options.InputBackgroundColor,
                TextColor = DataManager.Options.InputTextColor,
                PlaceholderTextColor = DataManager.Options.InputPlaceholderColor
            };
            rb_OPSex.Items.Add("-- Please Select --");
            rb_OPSex.Items.Add("Male");
            rb_OPSex.Items.Add("Female");
            sl_OffendingParty.Children.Add(rb_OPSex);
            // SelectedIndex is set only after the Items are added, because an index can only
            // select an item that already exists.
            rb_OPSex.SelectedIndex = 0;
            AddSpacer(sl_OffendingParty);

            //age of offending party
            sl_OffendingParty.Children.Add(new Label()
                {
                    Text = "Age:",
                    FontSize = DataManager.Options.SmallTextSize,
                    TextColor = DataManager.Options.DarkText
                });
            txt_OPAge = new Entry()
            {
                FontSize = 16,
                BackgroundColor = DataManager.Options.InputBackgroundColor,
                TextColor = DataManager.Options.InputTextColor,
            };
            // Keyboard.Numeric only changes the on-screen keyboard. The value is still stored as
            // Text, and nothing here checks that it is a whole number or within a sensible range.
            txt_OPAge.Keyboard = Keyboard.Numeric;
            sl_OffendingParty.Children.Add(txt_OPAge);
            AddSpacer(sl_OffendingParty);

            //reation
            sl_OffendingParty.Children.Add(new Label()
                {
                    Text = "Was the offending party:",
                    FontSize = DataManager.Options.SmallTextSize,
                    TextColor = DataManager.Options.DarkText
                });
            // The relationship options map to indexes: 0 placeholder, 1 Employee, 2 Guest, 3
            // Contractor/Security, 4 Other (please specify).
            cbo_OPRelationship = new PickerExtended()
            {
                IsEnabled = true,
                BackgroundColor = DataManager.Options.InputBackgroundColor,
                TextColor = DataManager.Options.InputTextColor,
                PlaceholderTextColor = DataManager.Options.InputPlaceholderColor
            };
            cbo_OPRelationship.Items.Add("-- Please Select --");
            cbo_OPRelationship.Items.Add("Employee");
            cbo_OPRelationship.Items.Add("Guest");
            cbo_OPRelationship.Items.Add("Contractor/Security");
            cbo_OPRelationship.Items.Add("Other (please specify)");
            sl_OffendingParty.Children.Add(cbo_OPRelationship);
            //other
            txt_OPRelationshipOther = new Entry()
            {
                IsVisible = false,
                Placeholder = "Other",
                FontSize = 16,
                BackgroundColor = DataManager.Options.InputBackgroundColor,
                TextColor = DataManager.Options.InputTextColor
            };
            txt_OPRelationshipOther.Keyboard = Keyboard.Create(KeyboardFlags.None);
            sl_OffendingParty.Children.Add(txt_OPRelationshipOther);

            //select / highlight 0
            cbo_OPRelationship.SelectedIndex = 0;
            // The handler is attached to the picker instance created in this call. A rebuild
            // attaches it to the new picker, so the same picker is never subscribed twice.
            cbo_OPRelationship.SelectedIndexChanged += cbo_OPRelationship_SelectionChanged;
            AddSpacer(sl_OffendingParty);

            //offending party job title.
            tb_OPJobTitleLabel = new Label()
            {
                IsVisible = false,
                Text = "Job title:",
                FontSize = DataManager.Options.SmallTextSize,
                TextColor = DataManager.Options.DarkText
            };
            sl_OffendingParty.Children.Add(tb_OPJobTitleLabel);
            //string
            txt_OPJobTitle = new Entry()
            {
                IsVisible = false,
                FontSize = 16,
                BackgroundColor = DataManager.Options.InputBackgroundColor,
                TextColor = DataManager.Options.InputTextColor
            };
            txt_OPJobTitle.Keyboard = Keyboard.Create(KeyboardFlags.None);
            sl_OffendingParty.Children.Add(txt_OPJobTitle);
            AddSpacer(sl_OffendingParty);

            //offending party off work?
            tb_OPOffWorkLabel = new Label()
            {
                IsVisible = false,
                Text = "Unable to perform work for three days or more following the incident?:",
                FontSize = DataManager.Options.SmallTextSize,
                TextColor = DataManager.Options.DarkText
            };
            // The spacer added after the job title group is always present, so some spacing
            // remains here even while both hidden groups are not shown.
            sl_OffendingParty.Children.Add(tb_OPOffWorkLabel);


            // Same 0/1/2 layout as the other yes/no pickers: index 0 is the placeholder, 1 is Yes
            // and 2 is No. No spacer follows this picker because it is the last control in the
            // tab.
            rb_OPOffWork = new PickerExtended()
            {
                IsVisible = false,
                IsEnabled = true,
                BackgroundColor = DataManager.Options.InputBackgroundColor,
                TextColor = DataManager.Options.InputTextColor,
                PlaceholderTextColor = DataManager.Options.InputPlaceholderColor
            };
            rb_OPOffWork.Items.Add("-- Please Select --");
            rb_OPOffWork.Items.Add("Yes");
            rb_OPOffWork.Items.Add("No");
            sl_OffendingParty.Children.Add(rb_OPOffWork);
            rb_OPOffWork.SelectedIndex = 0;
        }
        /// <summary>
        /// Follows the same clear-then-rebuild pattern as the offending-party tab. Of the four
        /// pickers here, only the injury type and body part pickers reveal an "Other" text box. The
        /// treatment picker and the three yes/no questions have no free-text follow-up.
        /// </summary>
        private void BuildInjuriesTab()
        {
            // Clearing first keeps repeated calls from stacking duplicate injury controls in
            // sl_Injuries.
            sl_Injuries.Children.Clear();

            sl_Injuries.Children.Add(new Label()
                {
                    Text = "What injury occurred:",
                    FontSize = DataManager.Options.SmallTextSize,
                    TextColor = DataManager.Options.DarkText
                });
            // The list has 18 entries: the placeholder at index 0, then 17 choices ending with
            // "Other (please specify)" at index 17. "Not specified" (14) and "None" (16) are
            // separate entries, so code reading the picker must not treat them as the same answer.
            cbo_InjuryOccurred = new PickerExtended()
            {
                IsEnabled = true,
                BackgroundColor = DataManager.Options.InputBackgroundColor,
                TextColor = DataManager.Options.InputTextColor,
                PlaceholderTextColor = DataManager.Options.InputPlaceholderColor
            };
            cbo_InjuryOccurred.Items.Add("-- Please Select --");
            cbo_InjuryOccurred.Items.Add("Abrasion/bruise");
            cbo_InjuryOccurred.Items.Add("Allergic reaction/Dermatitis");
            cbo_InjuryOccurred.Items.Add("Amputation");
            cbo_InjuryOccurred.Items.Add("Burn/scald");
            cbo_InjuryOccurred.Items.Add("Concussion");
            cbo_InjuryOccurred.Items.Add("Sprain/strain");
            cbo_InjuryOccurred.Items.Add("Dislocation");
            cbo_InjuryOccurred.Items.Add("Electric shock");
            cbo_InjuryOccurred.Items.Add("Eye injury");
            cbo_InjuryOccurred.Items.Add("Fracture");
            cbo_InjuryOccurred.Items.Add("Suffocation");
            cbo_InjuryOccurred.Items.Add("Insect sting/animal bite");
            cbo_InjuryOccurred.Items.Add("Cut/puncture/laceration");
            cbo_InjuryOccurred.Items.Add("Not specified");
            cbo_InjuryOccurred.Items.Add("Medical condition");
            cbo_InjuryOccurred.Items.Add("None");
            cbo_InjuryOccurred.Items.Add("Other (please specify)");
            sl_Injuries.Children.Add(cbo_InjuryOccurred);
            //other
            txt_InjuryOccurredOther = new Entry()
            {
                IsVisible = false,
                Placeholder = "Other",
                FontSize = 16,
                BackgroundColor = DataManager.Options.InputBackgroundColor,
                TextColor = DataManager.Options.InputTextColor
            };
            txt_InjuryOccurredOther.Keyboard = Keyboard.Create(KeyboardFlags.None);
            sl_Injuries.Children.Add(txt_InjuryOccurredOther);

            // As with the relationship picker, the default is set before the handler is attached,
            // so building the tab does not fire the injury selection handler.
            cbo_InjuryOccurred.SelectedIndex = 0;
            cbo_InjuryOccurred.SelectedIndexChanged += cbo_InjuryOccurred_SelectionChanged;
            AddSpacer(sl_Injuries);

            //body part injured.
            sl_Injuries.Children.Add(new Label()
                {
                    Text = "Body part injured:",
                    FontSize = DataManager.Options.SmallTextSize,
                    TextColor = DataManager.Options.DarkText
                });
            // Index layout: 0 placeholder, 1 None, 2–9 the unsided areas (Abdomen through
            // Multiple), 10–25 left/right pairs in Left-then-Right order, and 26 "Other (please
            // specify)".
            acb_BodyPartInjured = new PickerExtended()
            {
                IsEnabled = true,
                BackgroundColor = DataManager.Options.InputBackgroundColor,
                TextColor = DataManager.Options.InputTextColor,
                PlaceholderTextColor = DataManager.Options.InputPlaceholderColor
            };
            acb_BodyPartInjured.Items.Add("-- Please Select --");
            acb_BodyPartInjured.Items.Add("None");
            acb_BodyPartInjured.Items.Add("Abdomen");
            acb_BodyPartInjured.Items.Add("Back");
            acb_BodyPartInjured.Items.Add("Chest");
            acb_BodyPartInjured.Items.Add("Face");
            acb_BodyPartInjured.Items.Add("Head");
            acb_BodyPartInjured.Items.Add("Groin");
            acb_BodyPartInjured.Items.Add("Torso");
            acb_BodyPartInjured.Items.Add("Multiple");
            acb_BodyPartInjured.Items.Add("Left Ankle");
            acb_BodyPartInjured.Items.Add("Right Ankle");
            acb_BodyPartInjured.Items.Add("Left Arm");
            acb_BodyPartInjured.Items.Add("Right Arm");
            acb_BodyPartInjured.Items.Add("Left Ear");
            acb_BodyPartInjured.Items.Add("Right Ear");
            acb_BodyPartInjured.Items.Add("Left Eye");
            acb_BodyPartInjured.Items.Add("Right Eye");
            acb_BodyPartInjured.Items.Add("Left Foot");
            acb_BodyPartInjured.Items.Add("Right Foot");
            acb_BodyPartInjured.Items.Add("Left Hand");
            acb_BodyPartInjured.Items.Add("Right Hand");
            acb_BodyPartInjured.Items.Add("Left Wrist");
            acb_BodyPartInjured.Items.Add("Right Wrist");
            acb_BodyPartInjured.Items.Add("Left Leg");
            acb_BodyPartInjured.Items.Add("Right Leg");
            acb_BodyPartInjured.Items.Add("Other (please specify)");
            sl_Injuries.Children.Add(acb_BodyPartInjured);
            //other
            txt_BodyPartInjuredOther = new Entry()
            {
                IsVisible = false,
                Placeholder = "Other",
                FontSize = 16,
                BackgroundColor = DataManager.Options.InputBackgroundColor,
                TextColor = DataManager.Options.InputTextColor
            };
            txt_BodyPartInjuredOther.Keyboard = Keyboard.Create(KeyboardFlags.None);
            sl_Injuries.Children.Add(txt_BodyPartInjuredOther);

            // Setting index 0 before the lambda is attached means the lambda first runs on a user
            // change. Because it is subscribed after the default is set, it also never sees an
            // empty selection during the build.
            acb_BodyPartInjured.SelectedIndex = 0;
            // The handler compares the selected item's text rather than its index, so it keeps
            // working if entries are inserted before "Other". It stops working if the "Other
            // (please specify)" text changes here but not in the comparison. For example, choosing
            // "Right Leg" (index 25) hides the box, and choosing index 26 shows it.
            acb_BodyPartInjured.SelectedIndexChanged += (sender, e) =>
            {
                // Assigning the result of the comparison, rather than only setting true, also
                // hides the box again when the user moves away from "Other". Any text already
                // typed into it is left in place.
                txt_BodyPartInjuredOther.IsVisible = acb_BodyPartInjured.Items[acb_BodyPartInjured.SelectedIndex] == "Other (please specify)";
            };
            AddSpacer(sl_Injuries);

            //treatment given.
            sl_Injuries.Children.Add(new Label()
                {
                    Text = "Treatment given:",
                    FontSize = DataManager.Options.SmallTextSize,
                    TextColor = DataManager.Options.DarkText
                });
            // Options: 0 placeholder, 1 None, 2 First aid on site, 3 Sent to hospital for
            // treatment, 4 NHS walk-in centre, 5 GP. There is no "Other" entry and no handler, so
            // this picker has no free-text companion.
            cbo_TreatmentGiven = new PickerExtended()
            {
                IsEnabled = true,
                BackgroundColor = DataManager.Options.InputBackgroundColor,
                TextColor = DataManager.Options.InputTextColor,
                PlaceholderTextColor = DataManager.Options.InputPlaceholderColor
            };
            cbo_TreatmentGiven.Items.Add("-- Please Select --");
            cbo_TreatmentGiven.Items.Add("None");
            cbo_TreatmentGiven.Items.Add("First aid on site");
            cbo_TreatmentGiven.Items.Add("Sent to hospital for treatment");
            cbo_TreatmentGiven.Items.Add("NHS walk-in centre");
            cbo_TreatmentGiven.Items.Add("GP");
            sl_Injuries.Children.Add(cbo_TreatmentGiven);

            cbo_TreatmentGiven.SelectedIndex = 0;
            AddSpacer(sl_Injuries);

            //treatment details.
            sl_Injuries.Children.Add(new Label()
                {
                    Text = "Treatment details:",
                    FontSize = DataManager.Options.SmallTextSize,
                    TextColor = DataManager.Options.DarkText
                });
            //string
            txt_TreatmentDetails = new Entry();
            txt_TreatmentDetails.FontSize = 16;
            txt_TreatmentDetails.BackgroundColor = DataManager.Options.InputBackgroundColor;
            txt_TreatmentDetails.TextColor = DataManager.Options.InputTextColor;
            txt_TreatmentDetails.Keyboard = Keyboard.Create(KeyboardFlags.None);
            sl_Injuries.Children.Add(txt_TreatmentDetails);
            AddSpacer(sl_Injuries);

            //IP - did the injured party become unconscious?
            sl_Injuries.Children.Add(new Label()
                {
                    Text = "Did the injured party become unconscious:",
                    FontSize = DataManager.Options.SmallTextSize,
                    TextColor = DataManager.Options.DarkText
                });
            // The three injured-party questions below are identical in shape: index 0 is the
            // placeholder, 1 is Yes and 2 is No, with the default left at 0.
            rb_IPUnconscious = new PickerExtended()
            {
                IsEnabled = true,
                BackgroundColor = DataManager.Options.InputBackgroundColor,
                TextColor = DataManager.Options.InputTextColor,
                PlaceholderTextColor = DataManager.Options.InputPlaceholderColor
            };
            rb_IPUnconscious.Items.Add("-- Please Select --");
            rb_IPUnconscious.Items.Add("Yes");
            rb_IPUnconscious.Items.Add("No");
            sl_Injuries.Children.Add(rb_IPUnconscious);
            rb_IPUnconscious.SelectedIndex = 0;
            AddSpacer(sl_Injuries);

            //IP - did the injured party need resuscitation?
            sl_Injuries.Children.Add(new Label()
                {
                    Text = "Did the injured party need resuscitation:",
                    FontSize = DataManager.Options.SmallTextSize,
                    TextColor = DataManager.Options.DarkText
                });
            rb_IPResuscitation = new PickerExtended()
            {
                IsEnabled = true,
                BackgroundColor = DataManager.Options.InputBackgroundColor,
                TextColor = DataManager.Options.InputTextColor,
                PlaceholderTextColor = DataManager.Options.InputPlaceholderColor
            };
            rb_IPResuscitation.Items.Add("-- Please Select --");
            rb_IPResuscitation.Items.Add("Yes");
            rb_IPResuscitation.Items.Add("No");
            sl_Injuries.Children.Add(rb_IPResuscitation);
            rb_IPResuscitation.SelectedIndex = 0;
            AddSpacer(sl_Injuries);

            //IP - did the injured party remain in hospital for more than 24hrs?
            sl_Injuries.Children.Add(new Label()
                {
                    Text = "Did the injured party remain in hospital for more than 24hrs:",
                    FontSize = DataManager.Options.SmallTextSize,
                    TextColor = DataManager.Options.DarkText
                });
            rb_IPHospital24 = new PickerExtended()
            {
                IsEnabled = true,
                BackgroundColor = DataManager.Options.InputBackgroundColor,
                TextColor = DataManager.Options.InputTextColor,
                PlaceholderTextColor = DataManager.Options.InputPlaceholderColor
            };
            rb_IPHospital24.Items.Add("-- Please Select --");
            rb_IPHospital24.Items.Add("Yes");
            rb_IPHospital24.Items.Add("No");
            sl_Injuries.Children.Add(rb_IPHospital24);
            // This is the last control in the tab, so no spacer is added after it, matching the
            // end of the offending-party tab.
            rb_IPHospital24.SelectedIndex = 0;
        }

    }
}
