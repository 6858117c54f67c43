/*
 * Builds the injured-party form by filling the sl_InjuredParty stack with labels and input
 * controls in display order. Each input is kept in a field so other code in the partial class can
 * reach it. Every picker has a "-- Please Select --" entry at index 0 and starts on it. All
 * styling is read from this.DataManager.Options, so DataManager must be set before the tab is
 * built. The job-title and off-work rows begin hidden, and the relationship picker is wired to
 * cbo_IPRelationship_SelectionChanged only after its starting selection is set.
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
        #region IP Tab
        /// <summary>
        /// Each call gives every field below a fresh control. Any reference kept to a control from
        /// an earlier build then points at a view that is no longer in the stack.
        /// </summary>
        void BuildInjuredPartyTab()
        {
            // Clearing first lets the method run again without doubling every row; the new
            // controls take the old ones' places in the same order.
            sl_InjuredParty.Children.Clear();
            #region Full Name

            sl_InjuredParty.Children.Add(new Label
            {
                Text = "Full Name of Injured Party:",
                FontSize = this.DataManager.Options.SmallTextSize,
                TextColor = this.DataManager.Options.DarkText
            });

            // Held in a field, unlike the label above, so other parts of the page can read or set
            // the name; KeyboardFlags.None asks for a keyboard without capitalisation, spellcheck
            // or suggestions.
            txt_IPName = new Entry
            {
                FontSize = 16d,
                BackgroundColor = this.DataManager.Options.InputBackgroundColor,
                TextColor = this.DataManager.Options.InputTextColor,
                Keyboard = Keyboard.Create(KeyboardFlags.None)
            };

            sl_InjuredParty.Children.Add(txt_IPName);

            AddSpacer(sl_InjuredParty);
            #endregion
            #region Address

            // A FormattedString lets the middle hint span be drawn at 12 points while the outer
            // spans set no size of their own.
            sl_InjuredParty.Children.Add(new Label
            {
                FormattedText = new FormattedString
                {
                    Spans = {
                        new Span { Text = "Address " },
                        new Span { Text = "(inc postcode and telephone)", FontSize = 12d} ,
                        new Span { Text = ":" }
                    }
                },
                FontSize = this.DataManager.Options.SmallTextSize,
                TextColor = this.DataManager.Options.DarkText
            });

            txt_IPAddress = new EditorAutoHeight
            {
                FontSize = 16d,
                BackgroundColor = this.DataManager.Options.InputBackgroundColor,
                TextColor = this.DataManager.Options.InputTextColor,
                Keyboard = Keyboard.Create(KeyboardFlags.None)
            };

            sl_InjuredParty.Children.Add(txt_IPAddress);

            AddSpacer(sl_InjuredParty);

            #endregion
            #region Sex

            lbl_Sex = new Label
            {
                Text = "Sex:",
                FontSize = this.DataManager.Options.SmallTextSize,
                TextColor = this.DataManager.Options.DarkText
            };

            sl_InjuredParty.Children.Add(lbl_Sex);

            rb_IPSex = new PickerExtended
            {
                IsEnabled = true,
                BackgroundColor = this.DataManager.Options.InputBackgroundColor,
                TextColor = this.DataManager.Options.InputTextColor,
                PlaceholderTextColor = this.DataManager.Options.InputPlaceholderColor
            };

            // Item order fixes the indices: 0 is the placeholder, 1 Male, 2 Female, so
            // SelectedIndex 0 means no answer has been picked.
            rb_IPSex.Items.Add("-- Please Select --");
            rb_IPSex.Items.Add("Male");
            rb_IPSex.Items.Add("Female");
            sl_InjuredParty.Children.Add(rb_IPSex);
            // Starting on index 0 shows the placeholder instead of leaving SelectedIndex at -1
            // with nothing displayed.
            rb_IPSex.SelectedIndex = 0;

            AddSpacer(sl_InjuredParty);

            #endregion
            #region Age

            lbl_Age = new Label
            {
                Text = "Age:",
                FontSize = this.DataManager.Options.SmallTextSize,
                TextColor = this.DataManager.Options.DarkText
            };

            sl_InjuredParty.Children.Add(lbl_Age);

            // Keyboard.Numeric only changes the on-screen keyboard; Text is still a string and may
            // be empty, so whatever reads the age has to convert it.
            txt_IPAge = new Entry
            {
                FontSize = 16d,
                BackgroundColor = this.DataManager.Options.InputBackgroundColor,
                TextColor = this.DataManager.Options.InputTextColor,
                Keyboard = Keyboard.Numeric
            };

            sl_InjuredParty.Children.Add(txt_IPAge);

            AddSpacer(sl_InjuredParty);

            #endregion
            #region Was the injured party

            lbl_InjParty = new Label
            {
                Text = "Was the injured party:",
                FontSize = this.DataManager.Options.SmallTextSize,
                TextColor = this.DataManager.Options.DarkText
            };

            sl_InjuredParty.Children.Add(lbl_InjParty);

            cbo_IPRelationship = new PickerExtended
            {
                IsEnabled = true,
                BackgroundColor = this.DataManager.Options.InputBackgroundColor,
                TextColor = this.DataManager.Options.InputTextColor,
                PlaceholderTextColor = this.DataManager.Options.InputPlaceholderColor
            };

            // Index 4, "Other (please specify)", pairs with txt_IPRelationshipOther, which is
            // added hidden directly below the picker with "Other" as its placeholder.
            cbo_IPRelationship.Items.Add("-- Please Select --");
            cbo_IPRelationship.Items.Add("Employee");
            cbo_IPRelationship.Items.Add("Guest");
            cbo_IPRelationship.Items.Add("Contractor/Security");
            cbo_IPRelationship.Items.Add("Other (please specify)");
            sl_InjuredParty.Children.Add(cbo_IPRelationship);

            txt_IPRelationshipOther = new Entry
            {
                IsVisible = false,
                Placeholder = "Other",
                FontSize = 16d,
                BackgroundColor = this.DataManager.Options.InputBackgroundColor,
                TextColor = this.DataManager.Options.InputTextColor,
                Keyboard = Keyboard.Create(KeyboardFlags.None)
            };

            sl_InjuredParty.Children.Add(txt_IPRelationshipOther);

            // The starting index is set before the handler is attached, so building the tab does
            // not raise cbo_IPRelationship_SelectionChanged. Because cbo_IPRelationship is a new
            // picker on each build, the handler is attached once per picker and does not pile up
            // across rebuilds.
            cbo_IPRelationship.SelectedIndex = 0;
            cbo_IPRelationship.SelectedIndexChanged += cbo_IPRelationship_SelectionChanged;

            AddSpacer(sl_InjuredParty);

            #endregion
            #region Job Title

            // The job-title and off-work rows start hidden, and this method never shows them. They
            // stay off screen until other code sets IsVisible.
            tb_IPJobTitleLabel = new Label
            {
                IsVisible = false,
                Text = "Job title:",
                FontSize = this.DataManager.Options.SmallTextSize,
                TextColor = this.DataManager.Options.DarkText
            };

            sl_InjuredParty.Children.Add(tb_IPJobTitleLabel);

            txt_IPJobTitle = new Entry
            {
                IsVisible = false,
                FontSize = 16d,
                BackgroundColor = this.DataManager.Options.InputBackgroundColor,
                TextColor = this.DataManager.Options.InputTextColor,
                Keyboard = Keyboard.Create(KeyboardFlags.None)
            };

            sl_InjuredParty.Children.Add(txt_IPJobTitle);

            AddSpacer(sl_InjuredParty);

            #endregion
            #region Off work for 3 days

            tb_IPOffWorkLabel = new Label
            {
                IsVisible = false,
                Text = "Unable to perform work for three days or more following the incident?:",
                FontSize = this.DataManager.Options.SmallTextSize,
                TextColor = this.DataManager.Options.DarkText
            };

            sl_InjuredParty.Children.Add(tb_IPOffWorkLabel);

            // A Yes/No picker with Yes at index 1, No at 2 and 0 as the unanswered placeholder. It
            // is the last row of the tab, so no spacer follows it.
            rb_IPOffWork = new PickerExtended
            {
                IsVisible = false,
                IsEnabled = true,
                BackgroundColor = this.DataManager.Options.InputBackgroundColor,
                TextColor = this.DataManager.Options.InputTextColor,
                PlaceholderTextColor = this.DataManager.Options.InputPlaceholderColor
            };

            rb_IPOffWork.Items.Add("-- Please Select --");
            rb_IPOffWork.Items.Add("Yes");
            rb_IPOffWork.Items.Add("No");
            sl_InjuredParty.Children.Add(rb_IPOffWork);
            rb_IPOffWork.SelectedIndex = 0;

            #endregion
        }

        #endregion
    }
}
