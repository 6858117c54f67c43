/*
 * Builds the guest part of an incident form by appending a caption label and an input control for
 * each question to sl_Guest, in a fixed order. Each input is stored in a field such as
 * rb_ReachGuest or txt_GuestName, so other members of this partial class can reach it. Choice
 * questions use PickerExtended lists that start with a placeholder item. Free text uses Entry or
 * EditorAutoHeight, and the visit date and times use the extended date and time pickers. All
 * colours and caption sizes come from DataManager.Options. Code that reads these fields sees the
 * controls built here only after BuildGuestTab has run.
 */
using System;
using Xamarin.Forms;
using Bravatec.Xamarin.Forms.Menu;
using Bravatec.Xamarin.Forms;

namespace Bravatec.Xamarin.Shell { 
    public partial class IncidentAddEdit : MenuContainerPage {
        /// <summary>
        /// Creates every control anew on each call and appends it to sl_Guest. A second call would
        /// add a second set of children and point the fields at the newer controls, while the first
        /// set stays in the layout.
        /// </summary>
        private void BuildGuestTab() {
            // Each question is a Label followed by its input, and every Children.Add appends. The
            // order of these blocks is therefore the order of the children in sl_Guest, and moving
            // a block moves its question.
            sl_Guest.Children.Add(new Label {
                Text = "Did the product reach the guest?",
                FontSize = DataManager.Options.SmallTextSize,
                TextColor = DataManager.Options.DarkText
            });

            // IsEnabled is set to true explicitly. The colours come from shared options so this
            // picker matches the other inputs on the tab.
            rb_ReachGuest = new PickerExtended {
                IsEnabled = true,
                BackgroundColor = DataManager.Options.InputBackgroundColor,
                TextColor = DataManager.Options.InputTextColor,
                PlaceholderTextColor = DataManager.Options.InputPlaceholderColor
            };

            // Item positions carry the meaning: index 0 is the placeholder, 1 is Yes and 2 is No.
            // Any code that turns SelectedIndex into an answer depends on this order, so inserting
            // an item shifts every later index.
            rb_ReachGuest.Items.Add("-- Please Select --");
            rb_ReachGuest.Items.Add("Yes");
            rb_ReachGuest.Items.Add("No");
            sl_Guest.Children.Add(rb_ReachGuest);
            // SelectedIndex is set only after the items exist because Picker clamps it to the
            // range -1 to Items.Count - 1. With no items, a value of 0 would become -1 and nothing
            // would show. After the three adds, 0 is kept and the placeholder is displayed.
            rb_ReachGuest.SelectedIndex = 0;

            AddSpacer(sl_Guest);

            sl_Guest.Children.Add(new Label {
                Text = "Was a refund/gesture of goodwill given?",
                FontSize = DataManager.Options.SmallTextSize,
                TextColor = DataManager.Options.DarkText
            });

            // Same three-item layout as rb_ReachGuest: placeholder, Yes, No. An untouched picker
            // therefore still reports index 0.
            rb_Goodwill = new PickerExtended {
                IsEnabled = true,
                BackgroundColor = DataManager.Options.InputBackgroundColor,
                TextColor = DataManager.Options.InputTextColor,
                PlaceholderTextColor = DataManager.Options.InputPlaceholderColor
            };

            rb_Goodwill.Items.Add("-- Please Select --");
            rb_Goodwill.Items.Add("Yes");
            rb_Goodwill.Items.Add("No");
            sl_Guest.Children.Add(rb_Goodwill);
            rb_Goodwill.SelectedIndex = 0;

            AddSpacer(sl_Guest);

            sl_Guest.Children.Add(new Label {
                Text = "Title:",
                FontSize = DataManager.Options.SmallTextSize,
                TextColor = DataManager.Options.DarkText
            });

            // Title choices use the same placeholder-first pattern, but with five items. Index 1
            // is Mr, 2 is Mrs, 3 is Miss and 4 is Ms, and 0 means no title was picked.
            rb_GuestTitle = new PickerExtended {
                IsEnabled = true,
                BackgroundColor = DataManager.Options.InputBackgroundColor,
                TextColor = DataManager.Options.InputTextColor,
                PlaceholderTextColor = DataManager.Options.InputPlaceholderColor
            };

            // The placeholder must stay at index 0, because SelectedIndex = 0 below relies on it
            // to show an empty choice.
            rb_GuestTitle.Items.Add("-- Please Select --");
            rb_GuestTitle.Items.Add("Mr");
            rb_GuestTitle.Items.Add("Mrs");
            rb_GuestTitle.Items.Add("Miss");
            rb_GuestTitle.Items.Add("Ms");
            sl_Guest.Children.Add(rb_GuestTitle);
            rb_GuestTitle.SelectedIndex = 0;

            AddSpacer(sl_Guest);

            sl_Guest.Children.Add(new Label {
                Text = "Guest full name:",
                FontSize = DataManager.Options.SmallTextSize,
                TextColor = DataManager.Options.DarkText
            });

            // KeyboardFlags.None gives a keyboard with capitalisation, spellcheck and suggestions
            // all turned off, so the name is kept exactly as typed. The FontSize of 16 is fixed
            // here rather than read from DataManager.Options.
            txt_GuestName = new Entry() {
                FontSize = 16,
                BackgroundColor = DataManager.Options.InputBackgroundColor,
                TextColor = DataManager.Options.InputTextColor,
                Keyboard = Keyboard.Create(KeyboardFlags.None)
            };

            sl_Guest.Children.Add(txt_GuestName);

            AddSpacer(sl_Guest);

            sl_Guest.Children.Add(new Label {
                Text = "Guest address and postcode:",
                FontSize = DataManager.Options.SmallTextSize,
                TextColor = DataManager.Options.DarkText
            });

            // The address uses EditorAutoHeight instead of Entry, so it can hold several lines
            // such as street, town and postcode.
            txt_GuestAddress = new EditorAutoHeight {
                FontSize = 16,
                BackgroundColor = DataManager.Options.InputBackgroundColor,
                TextColor = DataManager.Options.InputTextColor,
                Keyboard = Keyboard.Create(KeyboardFlags.None)
            };

            sl_Guest.Children.Add(txt_GuestAddress);

            AddSpacer(sl_Guest);

            sl_Guest.Children.Add(new Label {
                Text = "Phone number:",
                FontSize = DataManager.Options.SmallTextSize,
                TextColor = DataManager.Options.DarkText
            });

            // Keyboard.Numeric only changes the on-screen keyboard. Text is still a string, null
            // or empty until typed, so any code reading the phone number gets it as text.
            txt_GuestTelephone = new Entry() {
                FontSize = 16,
                BackgroundColor = DataManager.Options.InputBackgroundColor,
                TextColor = DataManager.Options.InputTextColor,
                Keyboard = Keyboard.Numeric
            };

            sl_Guest.Children.Add(txt_GuestTelephone);

            AddSpacer(sl_Guest);

            sl_Guest.Children.Add(new Label {
                Text = "Email:",
                FontSize = DataManager.Options.SmallTextSize,
                TextColor = DataManager.Options.DarkText
            });

            // Email uses the same plain keyboard as the name field, not Keyboard.Email.
            txt_GuestEmail = new Entry() {
                FontSize = 16,
                BackgroundColor = DataManager.Options.InputBackgroundColor,
                TextColor = DataManager.Options.InputTextColor,
                Keyboard = Keyboard.Create(KeyboardFlags.None)
            };

            sl_Guest.Children.Add(txt_GuestEmail);

            AddSpacer(sl_General);

            sl_Guest.Children.Add(new Label {
                Text = "Date of guest's visit:",
                FontSize = DataManager.Options.SmallTextSize,
                TextColor = DataManager.Options.DarkText
            });

            // Date and MaximumDate are both read from DateTime.Now.Date when the tab is built. The
            // default is today and later days cannot be picked. The limit is not refreshed, so if
            // the page stays open past midnight, the day it was built remains the latest allowed.
            // The format dd/MM/yyyy puts the day first, with two-digit day and month.
            dtp_GuestVisit = new DatePickerExtended {
                Format = "dd/MM/yyyy",
                Date = DateTime.Now.Date,
                MaximumDate = DateTime.Now.Date,
                BackgroundColor = DataManager.Options.InputBackgroundColor,
                TextColor = DataManager.Options.InputTextColor
            };

            sl_Guest.Children.Add(dtp_GuestVisit);

            AddSpacer(sl_General);

            sl_Guest.Children.Add(new Label {
                Text = "Time of guest's visit:",
                FontSize = DataManager.Options.SmallTextSize,
                TextColor = DataManager.Options.DarkText
            });

            // The default Time is the full TimeOfDay at build time, including seconds and
            // fractions. The picker shows only hours and minutes, but the stored TimeSpan keeps
            // the extra precision until the user changes it.
            tmp_GuestVisit = new TimePickerExtended {
                Time = DateTime.Now.TimeOfDay,
                BackgroundColor = DataManager.Options.InputBackgroundColor,
                TextColor = DataManager.Options.InputTextColor,
                PlaceholderTextColor = DataManager.Options.InputPlaceholderColor,
            };

            sl_Guest.Children.Add(tmp_GuestVisit);

            AddSpacer(sl_Guest);

            sl_Guest.Children.Add(new Label {
                Text = "Does the guest wish to be contacted?",
                FontSize = DataManager.Options.SmallTextSize,
                TextColor = DataManager.Options.DarkText
            });

            // Yes/No picker with the same index meaning as the others. It is followed directly by
            // the next heading, with no AddSpacer between them.
            rb_GuestContacted = new PickerExtended {
                IsEnabled = true,
                BackgroundColor = DataManager.Options.InputBackgroundColor,
                TextColor = DataManager.Options.InputTextColor,
                PlaceholderTextColor = DataManager.Options.InputPlaceholderColor
            };

            rb_GuestContacted.Items.Add("-- Please Select --");
            rb_GuestContacted.Items.Add("Yes");
            rb_GuestContacted.Items.Add("No");
            sl_Guest.Children.Add(rb_GuestContacted);
            rb_GuestContacted.SelectedIndex = 0;

            // This heading introduces two inputs. The Adults and Children labels below each
            // caption one Entry, and no spacer separates them, so the pair reads as one group.
            sl_Guest.Children.Add(new Label{
                Text = "Number of guests fallen ill:",
                FontSize = DataManager.Options.SmallTextSize,
                TextColor = DataManager.Options.DarkText
            });

            sl_Guest.Children.Add(new Label {
                Text = "Adults:",
                FontSize = DataManager.Options.SmallTextSize,
                TextColor = DataManager.Options.DarkText
            });

            // Numeric keyboard for a count. The value is still text, so a reader must parse it and
            // handle an empty entry when nothing was typed.
            txt_GuestIllAdult = new Entry() {
                FontSize = 16,
                BackgroundColor = DataManager.Options.InputBackgroundColor,
                TextColor = DataManager.Options.InputTextColor,
                Keyboard = Keyboard.Numeric
            };

            sl_Guest.Children.Add(txt_GuestIllAdult);

            sl_Guest.Children.Add(new Label {
                Text = "Children:",
                FontSize = DataManager.Options.SmallTextSize,
                TextColor = DataManager.Options.DarkText
            });

            // Child count, built the same way as the adult count directly above it.
            txt_GuestIllChild = new Entry() {
                FontSize = 16,
                BackgroundColor = DataManager.Options.InputBackgroundColor,
                TextColor = DataManager.Options.InputTextColor,
                Keyboard = Keyboard.Numeric
            };

            sl_Guest.Children.Add(txt_GuestIllChild);

            AddSpacer(sl_Guest);

            sl_Guest.Children.Add(new Label {
                Text = "Are they related, or work/live together?",
                FontSize = DataManager.Options.SmallTextSize,
                TextColor = DataManager.Options.DarkText
            });

            // Same placeholder, Yes and No order as the other Yes/No pickers.
            rb_Related = new PickerExtended {
                IsEnabled = true,
                BackgroundColor = DataManager.Options.InputBackgroundColor,
                TextColor = DataManager.Options.InputTextColor,
                PlaceholderTextColor = DataManager.Options.InputPlaceholderColor
            };

            rb_Related.Items.Add("-- Please Select --");
            rb_Related.Items.Add("Yes");
            rb_Related.Items.Add("No");

            sl_Guest.Children.Add(rb_Related);
            rb_Related.SelectedIndex = 0;

            AddSpacer(sl_Guest);

            sl_Guest.Children.Add(new Label {
                Text = "Number of guests in the party:",
                FontSize = DataManager.Options.SmallTextSize,
                TextColor = DataManager.Options.DarkText
            });

            sl_Guest.Children.Add(new Label {
                Text = "Adults:",
                FontSize = DataManager.Options.SmallTextSize,
                TextColor = DataManager.Options.DarkText
            });

            // The party-size pair copies the ill-guest pair: a shared heading, then Adults and
            // Children entries with numeric keyboards that still hold text.
            txt_GuestPartyAdult = new Entry() {
                FontSize = 16,
                BackgroundColor = DataManager.Options.InputBackgroundColor,
                TextColor = DataManager.Options.InputTextColor,
                Keyboard = Keyboard.Numeric
            };

            sl_Guest.Children.Add(txt_GuestPartyAdult);

            sl_Guest.Children.Add(new Label {
                Text = "Children:",
                FontSize = DataManager.Options.SmallTextSize,
                TextColor = DataManager.Options.DarkText
            });

            txt_GuestPartyChild = new Entry() {
                FontSize = 16,
                BackgroundColor = DataManager.Options.InputBackgroundColor,
                TextColor = DataManager.Options.InputTextColor,
                Keyboard = Keyboard.Numeric
            };

            sl_Guest.Children.Add(txt_GuestPartyChild);

            AddSpacer(sl_Guest);

            sl_Guest.Children.Add(new Label {
                Text = "Describe the symptoms suffered:",
                FontSize = DataManager.Options.SmallTextSize,
                TextColor = DataManager.Options.DarkText
            });

            // Symptoms may run to several lines, so EditorAutoHeight is used with the plain
            // keyboard.
            txt_GuestSymptoms = new EditorAutoHeight {
                FontSize = 16,
                BackgroundColor = DataManager.Options.InputBackgroundColor,
                TextColor = DataManager.Options.InputTextColor,
                Keyboard = Keyboard.Create(KeyboardFlags.None)
            };

            sl_Guest.Children.Add(txt_GuestSymptoms);

            AddSpacer(sl_General);

            sl_Guest.Children.Add(new Label {
                Text = "Onsite Time:",
                FontSize = DataManager.Options.SmallTextSize,
                TextColor = DataManager.Options.DarkText
            });

            // Defaults to the moment of building, like tmp_GuestVisit, so the two times start
            // equal and the user adjusts each one.
            tmp_GuestOnsiteTime = new TimePickerExtended {
                Time = DateTime.Now.TimeOfDay,
                BackgroundColor = DataManager.Options.InputBackgroundColor,
                TextColor = DataManager.Options.InputTextColor,
                PlaceholderTextColor = DataManager.Options.InputPlaceholderColor,
            };

            sl_Guest.Children.Add(tmp_GuestOnsiteTime);

            sl_Guest.Children.Add(new Label {
                Text = "Duration:",
                FontSize = DataManager.Options.SmallTextSize,
                TextColor = DataManager.Options.DarkText
            });

            // Duration is free text on a plain keyboard, so units and format are whatever the user
            // types. It is not parsed here.
            txt_GuestDuration = new Entry() {
                FontSize = 16,
                BackgroundColor = DataManager.Options.InputBackgroundColor,
                TextColor = DataManager.Options.InputTextColor,
                Keyboard = Keyboard.Create(KeyboardFlags.None)
            };

            sl_Guest.Children.Add(txt_GuestDuration);

            AddSpacer(sl_Guest);

            sl_Guest.Children.Add(new Label {
                Text = "Has the guest been to their GP? If so, what were the outcomes?",
                FontSize = DataManager.Options.SmallTextSize,
                TextColor = DataManager.Options.DarkText
            });

            // The caption above asks two things. This picker records the Yes/No part, and
            // txt_GPOutcomes, added directly below it without a label of its own, holds the
            // outcomes.
            rb_GuestVisitGP = new PickerExtended {
                IsEnabled = true,
                BackgroundColor = DataManager.Options.InputBackgroundColor,
                TextColor = DataManager.Options.InputTextColor,
                PlaceholderTextColor = DataManager.Options.InputPlaceholderColor
            };

            rb_GuestVisitGP.Items.Add("-- Please Select --");
            rb_GuestVisitGP.Items.Add("Yes");
            rb_GuestVisitGP.Items.Add("No");

            sl_Guest.Children.Add(rb_GuestVisitGP);
            rb_GuestVisitGP.SelectedIndex = 0;

            // This editor shares the GP question caption. Nothing here links it to
            // rb_GuestVisitGP, so it stays editable whatever the picker shows.
            txt_GPOutcomes = new EditorAutoHeight {
                FontSize = 16,
                BackgroundColor = DataManager.Options.InputBackgroundColor,
                TextColor = DataManager.Options.InputTextColor,
                Keyboard = Keyboard.Create(KeyboardFlags.None)
            };

            sl_Guest.Children.Add(txt_GPOutcomes);

            AddSpacer(sl_Guest);

            sl_Guest.Children.Add(new Label {
                Text = "Did the GP take a stool sample?",
                FontSize = DataManager.Options.SmallTextSize,
                TextColor = DataManager.Options.DarkText
            });

            // Last question on the tab. It uses the same three-item list, with SelectedIndex set
            // to 0 once the items are in place.
            rb_GPSample = new PickerExtended {
                IsEnabled = true,
                BackgroundColor = DataManager.Options.InputBackgroundColor,
                TextColor = DataManager.Options.InputTextColor,
                PlaceholderTextColor = DataManager.Options.InputPlaceholderColor
            };

            rb_GPSample.Items.Add("-- Please Select --");
            rb_GPSample.Items.Add("Yes");
            rb_GPSample.Items.Add("No");

            sl_Guest.Children.Add(rb_GPSample);
            // Resets the last picker to the placeholder. Nothing is appended after it, so this
            // picker is the final child of sl_Guest.
            rb_GPSample.SelectedIndex = 0;
        }
    }
}
