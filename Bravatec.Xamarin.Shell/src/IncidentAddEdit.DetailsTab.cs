/*
 * Builds the details section of the incident form by creating labels, pickers, entries and
 * auto-height editors and appending them, in display order, to the `sl_Details` and
 * `sl_Description` layouts owned by the rest of the partial class. The questions are grouped into
 * three containers (closure, fire and crime), each created hidden. Nothing in `BuildDetailsTab`
 * makes these containers visible. Several pickers reveal a free-text "Other" entry by comparing
 * the selected item text to "Other (please specify)". That comparison holds only if the item text
 * and the comparison string stay identical. Styling comes from `DataManager.Options`, so the
 * options object must be loaded before the method runs.
 */
using System;
using Xamarin.Forms;
using FFImageLoading.Forms;
using Bravatec.Xamarin.Forms; 
using Xamarin.Forms.Maps;
using SlideOverKit;
using HtmlAgilityPack;
using System.Linq;
using System.Net.Http;
using Newtonsoft.Json;
using Plugin.Geolocator;
using Plugin.Media.Abstractions;
using Plugin.Media;
using Plugin.Permissions.Abstractions;
using Plugin.DownloadManager;
using Plugin.DownloadManager.Abstractions;
using System.ComponentModel;
using PCLStorage;
using ImageCircle.Forms.Plugin.Abstractions;

namespace Bravatec.Xamarin.Shell
{
    public partial class IncidentAddEdit : Bravatec.Xamarin.Forms.Menu.MenuContainerPage
    {

        /// <summary>
        /// Creates each control once and stores it in a field so that other parts of the class can
        /// read or fill the values. `sl_Details` and `sl_Description` are dereferenced directly, so
        /// they must be constructed before this method is called. Calling the method twice would
        /// append a second set of controls to the same layouts.
        /// </summary>
        private void BuildDetailsTab()
        {
            // Where on the premises has the premise occured?
            this.lbl_WherePremises = new Label
            {
                Text = "Where in the premises:",
                FontSize = this.DataManager.Options.SmallTextSize,
                TextColor = this.DataManager.Options.DarkText
            };
            // Children appear in the order they are added, so every `Add` call in this method also
            // fixes the on-screen position of that control.
            this.sl_Details.Children.Add(this.lbl_WherePremises);

            // Each picker in this method starts with a "-- Please Select --" entry at index 0,
            // which acts as the "nothing chosen" value.
            this.cbo_ClosurePremises = new PickerExtended
            {
                IsEnabled = true,
                BackgroundColor = this.DataManager.Options.InputBackgroundColor,
                TextColor = this.DataManager.Options.InputTextColor,
                PlaceholderTextColor = this.DataManager.Options.InputPlaceholderColor
            };
            // Index 0 is the placeholder. The real locations run from index 1 ("Kitchen") to index
            // 12 ("Other (please specify)").
            this.cbo_ClosurePremises.Items.Add("-- Please Select --");
            this.cbo_ClosurePremises.Items.Add("Kitchen");
            this.cbo_ClosurePremises.Items.Add("Toilets");
            this.cbo_ClosurePremises.Items.Add("Front of House");
            this.cbo_ClosurePremises.Items.Add("Back of House");
            this.cbo_ClosurePremises.Items.Add("Cellar");
            this.cbo_ClosurePremises.Items.Add("Garden");
            this.cbo_ClosurePremises.Items.Add("Yard");
            this.cbo_ClosurePremises.Items.Add("Internal Play");
            this.cbo_ClosurePremises.Items.Add("External Play");
            this.cbo_ClosurePremises.Items.Add("Hotel");
            this.cbo_ClosurePremises.Items.Add("Accommodation");
            this.cbo_ClosurePremises.Items.Add("Other (please specify)");
            // The picker is placed before its hidden "Other" entry, so the entry appears directly
            // beneath it when shown.
            this.sl_Details.Children.Add(this.cbo_ClosurePremises);

            // hidden entry fields
            this.txt_ClosurePremisesOther = new Entry
            {
                IsVisible = false,
                Placeholder = "Other",
                FontSize = 16,
                BackgroundColor = this.DataManager.Options.InputBackgroundColor,
                TextColor = this.DataManager.Options.InputTextColor,
                Keyboard = Keyboard.Create(KeyboardFlags.None)
            };
            // The entry starts hidden and becomes visible only through the `SelectedIndexChanged`
            // handler below.
            this.sl_Details.Children.Add(this.txt_ClosurePremisesOther);

            // The initial selection is set before the handler is attached, so selecting the
            // placeholder here does not run the handler. The "Other" entry therefore keeps its
            // `IsVisible = false` from construction.
            this.cbo_ClosurePremises.SelectedIndex = 0;
            this.cbo_ClosurePremises.SelectedIndexChanged += (object sender, EventArgs e) =>
            {
                // Visibility is decided by matching the item text, not the index. Picking index 12
                // shows the entry, and any other choice hides it again. The entry keeps its text
                // while hidden. If the picker's item string were reworded without updating this
                // literal, the entry would never appear.
                this.txt_ClosurePremisesOther.IsVisible = this.cbo_ClosurePremises.Items[this.cbo_ClosurePremises.SelectedIndex] == "Other (please specify)";
            };

            // Closure Container
            this.sl_Closure = new StackLayout
            {
                IsVisible = false,
                Padding = 0
            };
            // The spacer is added before the first label, so the closure block begins with a gap
            // below the premises controls once it is shown.
            this.AddSpacer(this.sl_Closure);


            // Reason for Closure
            this.sl_Closure.Children.Add(new Label
            {
                Text = "Reason for closure:",
                FontSize = this.DataManager.Options.SmallTextSize,
                TextColor = this.DataManager.Options.DarkText
            });

            // The reasons occupy indices 1 to 6. This picker has no "Other" option and no change
            // handler in this method.
            this.cbo_ClosureReason = new PickerExtended
            {
                IsEnabled = true,
                BackgroundColor = this.DataManager.Options.InputBackgroundColor,
                TextColor = this.DataManager.Options.InputTextColor,
                PlaceholderTextColor = this.DataManager.Options.InputPlaceholderColor
            };
            // Unlike the premises picker, `SelectedIndex` is set after the items are added and
            // there is no handler to skip, so the order here only ensures the placeholder is
            // shown.
            this.cbo_ClosureReason.Items.Add("-- Please Select --");
            this.cbo_ClosureReason.Items.Add("EHO");
            this.cbo_ClosureReason.Items.Add("Flood");
            this.cbo_ClosureReason.Items.Add("Police");
            this.cbo_ClosureReason.Items.Add("Licensing");
            this.cbo_ClosureReason.Items.Add("Utilities");
            this.cbo_ClosureReason.Items.Add("Voluntarily");
            this.cbo_ClosureReason.SelectedIndex = 0;
            this.sl_Closure.Children.Add(this.cbo_ClosureReason);

            this.AddSpacer(this.sl_Closure);


            // Expected Closure
            this.sl_Closure.Children.Add(new Label
            {
                Text = "Expected duration:",
                FontSize = this.DataManager.Options.SmallTextSize,
                TextColor = this.DataManager.Options.DarkText
            });

            // This is free text with no numeric keyboard or validation, so the duration is kept as
            // whatever the user types.
            this.txt_ExpectedClosure = new Entry
            {
                FontSize = 16,
                BackgroundColor = this.DataManager.Options.InputBackgroundColor,
                TextColor = this.DataManager.Options.InputTextColor,
                Keyboard = Keyboard.Create(KeyboardFlags.None)
            };
            this.sl_Closure.Children.Add(this.txt_ExpectedClosure);

            this.AddSpacer(this.sl_Closure);


            // Description
            this.sl_Closure.Children.Add(new Label
            {
                Text = "Describe in detail what happened incuding what caused the incident:",
                FontSize = this.DataManager.Options.SmallTextSize,
                TextColor = this.DataManager.Options.DarkText
            });

            // This editor belongs to `sl_Closure` and is visible whenever the closure block is
            // visible, unlike the three editors created after it.
            this.txt_IncidentDetail = new EditorAutoHeight
            {
                FontSize = 16,
                BackgroundColor = this.DataManager.Options.InputBackgroundColor,
                TextColor = this.DataManager.Options.InputTextColor,
                Keyboard = Keyboard.Create(KeyboardFlags.None)
            };
            this.sl_Closure.Children.Add(this.txt_IncidentDetail);


            // This editor and the next two go into `sl_Description` rather than `sl_Closure`. They
            // all start hidden, so their visibility is controlled from outside this method. They
            // use `CapitalizeSentence`, while the other text inputs here use `KeyboardFlags.None`.
            this.txt_ClosureDescription = new EditorAutoHeight
            {
                IsVisible = false,
                FontSize = 16,
                BackgroundColor = this.DataManager.Options.InputBackgroundColor,
                TextColor = this.DataManager.Options.InputTextColor,
                Keyboard = Keyboard.Create(KeyboardFlags.CapitalizeSentence)
            };
            // The editor is added to `sl_Description` between the incident-detail editor and the
            // next closure spacer in the code, but it renders wherever `sl_Description` sits on
            // the page, not inside the closure block.
            this.sl_Description.Children.Add(this.txt_ClosureDescription);

            this.txt_FoodPoisoningDescription = new EditorAutoHeight
            {
                IsVisible = false,
                FontSize = 16,
                BackgroundColor = this.DataManager.Options.InputBackgroundColor,
                TextColor = this.DataManager.Options.InputTextColor,
                Keyboard = Keyboard.Create(KeyboardFlags.CapitalizeSentence)
            };
            this.sl_Description.Children.Add(this.txt_FoodPoisoningDescription);

            this.txt_ForeignBodyComplaint = new EditorAutoHeight
            {
                IsVisible = false,
                FontSize = 16,
                BackgroundColor = this.DataManager.Options.InputBackgroundColor,
                TextColor = this.DataManager.Options.InputTextColor,
                Keyboard = Keyboard.Create(KeyboardFlags.CapitalizeSentence)
            };
            this.sl_Description.Children.Add(this.txt_ForeignBodyComplaint);

            // This spacer separates the incident-detail editor from the "premises open" question
            // inside `sl_Closure`.
            this.AddSpacer(this.sl_Closure);

            // Action Taken
            this.sl_Closure.Children.Add(new Label
            {
                Text = "What was done/needs to be done to get the premises open again?",
                FontSize = this.DataManager.Options.SmallTextSize,
                TextColor = this.DataManager.Options.DarkText
            });

            // This editor holds the actions needed to reopen the premises. The next editor,
            // `txt_PreventAgain`, follows the same pattern for prevention steps.
            this.txt_PremisesOpen = new EditorAutoHeight
            {
                FontSize = 16,
                BackgroundColor = this.DataManager.Options.InputBackgroundColor,
                TextColor = this.DataManager.Options.InputTextColor,
                Keyboard = Keyboard.Create(KeyboardFlags.None)
            };
            this.sl_Closure.Children.Add(this.txt_PremisesOpen);

            this.AddSpacer(this.sl_Closure);

            // Prevention
            this.sl_Closure.Children.Add(new Label
            {
                Text = "What was done/needs to be done to prevent the incident from happening again?",
                FontSize = this.DataManager.Options.SmallTextSize,
                TextColor = this.DataManager.Options.DarkText
            });

            this.txt_PreventAgain = new EditorAutoHeight
            {
                FontSize = 16,
                BackgroundColor = this.DataManager.Options.InputBackgroundColor,
                TextColor = this.DataManager.Options.InputTextColor,
                Keyboard = Keyboard.Create(KeyboardFlags.None)
            };
            this.sl_Closure.Children.Add(this.txt_PreventAgain);


            // `sl_Closure` is attached only after all its children are added, placing the whole
            // block after the premises "Other" entry in `sl_Details`.
            this.sl_Details.Children.Add(this.sl_Closure);

            // fire hidden container
            this.sl_Fire = new StackLayout
            {
                IsVisible = false,
                Padding = 0
            };
            // Same leading-spacer pattern as the closure block, so the fire block starts with a
            // gap when revealed.
            this.AddSpacer(this.sl_Fire);

            this.sl_Fire.Children.Add(new Label
            {
                Text = "Type of Occurrence:",
                FontSize = this.DataManager.Options.SmallTextSize,
                TextColor = this.DataManager.Options.DarkText
            });

            // The occurrence types run from index 1 ("Fire") to index 7 ("Other (please
            // specify)"). Despite the container name, the list also covers non-fire events such as
            // explosions and gas release.
            this.cbo_IncidentOccurrence = new PickerExtended
            {
                IsEnabled = true,
                BackgroundColor = this.DataManager.Options.InputBackgroundColor,
                TextColor = this.DataManager.Options.InputTextColor,
                PlaceholderTextColor = this.DataManager.Options.InputPlaceholderColor
            };
            this.cbo_IncidentOccurrence.Items.Add("-- Please Select --");
            this.cbo_IncidentOccurrence.Items.Add("Fire");
            this.cbo_IncidentOccurrence.Items.Add("Damage to Property");
            this.cbo_IncidentOccurrence.Items.Add("Collapse of building/structure");
            this.cbo_IncidentOccurrence.Items.Add("Explosion");
            this.cbo_IncidentOccurrence.Items.Add("Collapse of scaffolding");
            this.cbo_IncidentOccurrence.Items.Add("Release of substances/gas");
            this.cbo_IncidentOccurrence.Items.Add("Other (please specify)");
            // The placeholder is selected before the handler below is attached. This matters
            // because the handler dereferences `sl_FireCause`, which is not created until after
            // the handler is registered. Firing it at this point would hit a null field.
            this.cbo_IncidentOccurrence.SelectedIndex = 0;
            this.sl_Fire.Children.Add(this.cbo_IncidentOccurrence);

            // The entry is created before the handler so the lambda's reference is assigned, but
            // it is added to `sl_Fire` only after the handler is wired up.
            this.txt_IncidentOccurrenceOther = new Entry
            {
                IsVisible = false,
                Placeholder = "Other",
                FontSize = 16,
                BackgroundColor = this.DataManager.Options.InputBackgroundColor,
                TextColor = this.DataManager.Options.InputTextColor,
                Keyboard = Keyboard.Create(KeyboardFlags.None)
            };
            // The handler runs on any later selection change, including changing back to index 0.
            this.cbo_IncidentOccurrence.SelectedIndexChanged += (object sender, EventArgs e) =>
            {
                this.txt_IncidentOccurrenceOther.IsVisible = this.cbo_IncidentOccurrence.Items[this.cbo_IncidentOccurrence.SelectedIndex] == "Other (please specify)";
                // The cause section is set visible on every change and is never hidden again by
                // this handler. Once any occurrence has been picked, the cause questions stay on
                // screen even if the user reselects "-- Please Select --".
                this.sl_FireCause.IsVisible = true;
            };
            this.sl_Fire.Children.Add(this.txt_IncidentOccurrenceOther);
            
            // `sl_FireCause` is a nested container inside `sl_Fire`. It stays hidden even when
            // `sl_Fire` is shown, until the occurrence picker changes.
            this.sl_FireCause = new StackLayout
            {
                IsVisible = false,
                Padding = 0
            };
            this.AddSpacer(this.sl_FireCause);

            this.sl_FireCause.Children.Add(new Label
            {
                Text = "What is the likely cause?",
                FontSize = this.DataManager.Options.SmallTextSize,
                TextColor = this.DataManager.Options.DarkText
            });

            // The causes run from index 1 ("Arson") to index 8 ("Other (please specify)"). "Not
            // Known" at index 7 is a normal choice and does not reveal the free-text entry.
            this.cbo_FireCause = new PickerExtended
            {
                IsEnabled = true,
                BackgroundColor = this.DataManager.Options.InputBackgroundColor,
                TextColor = this.DataManager.Options.InputTextColor,
                PlaceholderTextColor = this.DataManager.Options.InputPlaceholderColor
            };
            this.cbo_FireCause.Items.Add("-- Please Select --");
            this.cbo_FireCause.Items.Add("Arson");
            this.cbo_FireCause.Items.Add("Electrical");
            this.cbo_FireCause.Items.Add("Kitchen Equipment");
            this.cbo_FireCause.Items.Add("Chimney/Hot Ashes");
            this.cbo_FireCause.Items.Add("Cigarettes/Matches");
            this.cbo_FireCause.Items.Add("Candles");
            this.cbo_FireCause.Items.Add("Not Known");
            this.cbo_FireCause.Items.Add("Other (please specify)");
            // As with the other pickers, setting index 0 before subscribing prevents the handler
            // from running during construction.
            this.cbo_FireCause.SelectedIndex = 0;
            this.sl_FireCause.Children.Add(this.cbo_FireCause);

            // This free-text entry is shown only when the cause picker's selected text equals
            // "Other (please specify)".
            this.txt_IncidentFireCauseOther = new Entry
            {
                IsVisible = false,
                Placeholder = "Other",
                FontSize = 16,
                BackgroundColor = this.DataManager.Options.InputBackgroundColor,
                TextColor = this.DataManager.Options.InputTextColor,
                Keyboard = Keyboard.Create(KeyboardFlags.None)
            };
            // This uses the same text-match rule as the premises and occurrence pickers. Choosing
            // index 8 shows the entry, and any other index hides it.
            this.cbo_FireCause.SelectedIndexChanged += (object sender, EventArgs e) =>
            {
                this.txt_IncidentFireCauseOther.IsVisible = this.cbo_FireCause.Items[this.cbo_FireCause.SelectedIndex] == "Other (please specify)";
            };
            this.sl_FireCause.Children.Add(this.txt_IncidentFireCauseOther);
            this.AddSpacer(this.sl_FireCause);

            this.sl_FireCause.Children.Add(new Label
            {
                Text = "Did the fire brigade attend?",
                FontSize = this.DataManager.Options.SmallTextSize,
                TextColor = this.DataManager.Options.DarkText
            });

            // A three-item picker is used as a yes/no question. Index 1 means "Yes", index 2 means
            // "No", and index 0 means unanswered.
            this.rb_FireBrigade = new PickerExtended
            {
                IsEnabled = true,
                BackgroundColor = this.DataManager.Options.InputBackgroundColor,
                TextColor = this.DataManager.Options.InputTextColor,
                PlaceholderTextColor = this.DataManager.Options.InputPlaceholderColor
            };
            // Index 0 is the placeholder here, so code reading this picker has to treat index 0 as
            // no answer rather than "No".
            this.rb_FireBrigade.Items.Add("-- Please Select --");
            this.rb_FireBrigade.Items.Add("Yes");
            this.rb_FireBrigade.Items.Add("No");
            this.rb_FireBrigade.SelectedIndex = 0;
            this.sl_FireCause.Children.Add(this.rb_FireBrigade);
            this.AddSpacer(this.sl_FireCause);


            this.sl_FireCause.Children.Add(new Label
            {
                Text = "Was the pub closed?",
                FontSize = this.DataManager.Options.SmallTextSize,
                TextColor = this.DataManager.Options.DarkText
            });

            // This is the same yes/no picker layout as the fire-brigade question. No handler links
            // it to the duration entry that follows.
            this.rb_PubClosed = new PickerExtended
            {
                IsEnabled = true,
                BackgroundColor = this.DataManager.Options.InputBackgroundColor,
                TextColor = this.DataManager.Options.InputTextColor,
                PlaceholderTextColor = this.DataManager.Options.InputPlaceholderColor
            };
            this.rb_PubClosed.Items.Add("-- Please Select --");
            this.rb_PubClosed.Items.Add("Yes");
            this.rb_PubClosed.Items.Add("No");
            this.rb_PubClosed.SelectedIndex = 0;
            this.sl_FireCause.Children.Add(this.rb_PubClosed);
            this.AddSpacer(this.sl_FireCause);

            this.sl_FireCause.Children.Add(new Label
            {
                Text = "If Yes, how long?",
                FontSize = this.DataManager.Options.SmallTextSize,
                TextColor = this.DataManager.Options.DarkText
            });

            // This entry takes its colours from `DarkText` and `PageBackground`, not from the
            // input colour options the other entries use, so it draws with the page background. It
            // is always visible inside `sl_FireCause`, whatever `rb_PubClosed` holds.
            this.txt_FireExpectedClosure = new Entry
            {
                FontSize = 16,
                TextColor = this.DataManager.Options.DarkText,
                BackgroundColor = this.DataManager.Options.PageBackground,
                Keyboard = Keyboard.Create(KeyboardFlags.None)
            };
            // The duration text is free-form with no keyboard restriction, as with the closure
            // duration entry.
            this.sl_FireCause.Children.Add(this.txt_FireExpectedClosure);

            // The cause container is nested inside the fire container, so hiding `sl_Fire` also
            // hides the cause questions, whatever `sl_FireCause.IsVisible` is set to.
            this.sl_Fire.Children.Add(this.sl_FireCause);
            this.sl_Details.Children.Add(this.sl_Fire);

            // Container
            this.sl_Crime = new StackLayout
            {
                IsVisible = false,
                Padding = 0
            };


            // Unlike the closure and fire containers, no leading spacer is added to the crime
            // block, so its first label sits directly after the preceding content.
            this.sl_Crime.Children.Add(new Label
            {
                Text = "Incident Type:",
                FontSize = this.DataManager.Options.SmallTextSize,
                TextColor = this.DataManager.Options.DarkText
            });

            // The incident types occupy indices 1 to 10. The list has no "Other" option, and no
            // change handler is attached.
            this.cbo_IncidentSecurityType = new PickerExtended
            {
                IsEnabled = true,
                BackgroundColor = this.DataManager.Options.InputBackgroundColor,
                TextColor = this.DataManager.Options.InputTextColor,
                PlaceholderTextColor = this.DataManager.Options.InputPlaceholderColor
            };
            // The picker has no free-text fallback, so a type not in this list can only be
            // recorded by changing these items.
            this.cbo_IncidentSecurityType.Items.Add("-- Please Select --");
            this.cbo_IncidentSecurityType.Items.Add("Criminal Damage");
            this.cbo_IncidentSecurityType.Items.Add("Hoax");
            this.cbo_IncidentSecurityType.Items.Add("Indecency/Harassment");
            this.cbo_IncidentSecurityType.Items.Add("Attempted Burglary");
            this.cbo_IncidentSecurityType.Items.Add("Fraud");
            this.cbo_IncidentSecurityType.Items.Add("Theft/Loss");
            this.cbo_IncidentSecurityType.Items.Add("Drugs");
            this.cbo_IncidentSecurityType.Items.Add("Armed Robbery");
            this.cbo_IncidentSecurityType.Items.Add("Violence/Verbal Abuse");
            this.cbo_IncidentSecurityType.Items.Add("Accommodation");
            this.cbo_IncidentSecurityType.SelectedIndex = 0;
            this.sl_Crime.Children.Add(this.cbo_IncidentSecurityType);

            this.AddSpacer(this.sl_Crime);

            this.sl_Crime.Children.Add(new Label
            {
                Text = "Did the police attend?",
                FontSize = this.DataManager.Options.SmallTextSize,
                TextColor = this.DataManager.Options.DarkText
            });

            // This is the same yes/no picker pattern as the fire questions: index 1 is "Yes",
            // index 2 is "No", and index 0 is unanswered.
            this.rb_Police = new PickerExtended
            {
                IsEnabled = true,
                BackgroundColor = this.DataManager.Options.InputBackgroundColor,
                TextColor = this.DataManager.Options.InputTextColor,
                PlaceholderTextColor = this.DataManager.Options.InputPlaceholderColor
            };
            this.rb_Police.Items.Add("-- Please Select --");
            this.rb_Police.Items.Add("Yes");
            this.rb_Police.Items.Add("No");
            this.rb_Police.SelectedIndex = 0;
            this.sl_Crime.Children.Add(this.rb_Police);

            this.AddSpacer(this.sl_Crime);

            this.sl_Crime.Children.Add(new Label
            {
                Text = "Crime reference number:",
                FontSize = this.DataManager.Options.SmallTextSize,
                TextColor = this.DataManager.Options.DarkText
            });

            // The reference entry is always shown within the crime block and is not tied to the
            // police-attendance answer.
            this.txt_CrimeRef = new Entry
            {
                FontSize = 16,
                BackgroundColor = this.DataManager.Options.InputBackgroundColor,
                TextColor = this.DataManager.Options.InputTextColor,
                Keyboard = Keyboard.Create(KeyboardFlags.None)
            };
            this.sl_Crime.Children.Add(this.txt_CrimeRef);

            // The crime block is appended last, completing the order in `sl_Details`: premises
            // question, closure, fire, crime.
            this.sl_Details.Children.Add(this.sl_Crime);
        }

    }
}
