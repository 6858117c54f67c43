/*
 * Builds the complaints part of the incident form in code: each call empties sl_ComplaintDetails
 * and refills it, top to bottom, with a hidden supplier-issue block, complaint type and
 * description, a foreign-body block, a supplier list, a hidden food-complaint block, and then
 * batch, delivery, quantity and food-preparation fields. Each input control is kept in a field of
 * the partial page class, so other members of the page can read what was entered and show or hide
 * the blocks after this builder has run. Every picker starts on a prompt item at index 0. Two
 * pickers have handlers that show a free-text entry only when their "Other (please specify)" item
 * is chosen. Colours and label text sizes come from DataManager.Options, while the text inputs use
 * a fixed size of 16.
 */
using System;
using Xamarin.Forms;
using Bravatec.Xamarin.Forms;
using Bravatec.Xamarin.Forms.Menu;

namespace Bravatec.Xamarin.Shell
{
	public partial class IncidentAddEdit : MenuContainerPage
	{
        /// <summary>
        /// Creates new controls and assigns them to the page's fields on every call, so any
        /// reference to a control from an earlier build points at a control that is no longer on
        /// screen.
        /// </summary>
        void BuildComplaintsTab()
        {
            // Emptying the container first lets this method run more than once without stacking a
            // second copy of the form under the first.
            this.sl_ComplaintDetails.Children.Clear();

            // *************************************************************************
            // Supplier issue
            // *************************************************************************
            sl_SupplierIssue = new StackLayout { IsVisible = false, Padding = new Thickness(0) };

            // The supplier-issue block is created with IsVisible false and nothing in this method
            // sets it true. Its fields stay hidden until some other code shows the block.
            sl_SupplierIssue.Children.Add(new Label { Text = "Supplier:", FontSize = DataManager.Options.SmallTextSize, TextColor = DataManager.Options.DarkText });
            cbo_Supplier = new PickerExtended() { IsEnabled = true, BackgroundColor = DataManager.Options.InputBackgroundColor, TextColor = DataManager.Options.InputTextColor, PlaceholderTextColor = DataManager.Options.InputPlaceholderColor };
            sl_SupplierIssue.Children.Add(cbo_Supplier);
            // Index 0 is a prompt rather than a real choice. With the three items below, a real
            // selection has an index from 1 to 3.
            cbo_Supplier.Items.Add("-- Please Select --");
            cbo_Supplier.Items.Add("Food");
            cbo_Supplier.Items.Add("Drink");
            cbo_Supplier.Items.Add("Other");
            // Selecting the prompt leaves the picker showing "-- Please Select --" instead of an
            // empty value.
            cbo_Supplier.SelectedIndex = 0;
            AddSpacer(sl_SupplierIssue);

            sl_SupplierIssue.Children.Add(new Label { Text = "Invoice No:", FontSize = DataManager.Options.SmallTextSize, TextColor = DataManager.Options.DarkText });
            // The invoice number is free text with the default keyboard, so nothing limits it to
            // digits.
            txt_InvoiceNo = new Entry { FontSize = 16, BackgroundColor = DataManager.Options.InputBackgroundColor, TextColor = DataManager.Options.InputTextColor };
            sl_SupplierIssue.Children.Add(txt_InvoiceNo);
            AddSpacer(sl_SupplierIssue);

            sl_SupplierIssue.Children.Add(new Label { Text = "Nature of Issue:", FontSize = DataManager.Options.SmallTextSize, TextColor = DataManager.Options.DarkText });
            cbo_NatureIssues = new PickerExtended() { IsEnabled = true, BackgroundColor = DataManager.Options.InputBackgroundColor, TextColor = DataManager.Options.InputTextColor, PlaceholderTextColor = DataManager.Options.InputPlaceholderColor };
            // The list has eleven items, and "Other (please specify)" is last, at index 10. The
            // handler further down tests for that exact text.
            cbo_NatureIssues.Items.Add("-- Please Select --");
            cbo_NatureIssues.Items.Add("Item missing from order");
            cbo_NatureIssues.Items.Add("Wrong product sent");
            cbo_NatureIssues.Items.Add("Delivery left in wrong place");
            cbo_NatureIssues.Items.Add("Delivery too late");
            cbo_NatureIssues.Items.Add("Delivery failed to arrive");
            cbo_NatureIssues.Items.Add("Quality Issue");
            cbo_NatureIssues.Items.Add("Product arrived damaged");
            cbo_NatureIssues.Items.Add("Foreign body in product");
            cbo_NatureIssues.Items.Add("Issue with driver");
            cbo_NatureIssues.Items.Add("Other (please specify)");
            sl_SupplierIssue.Children.Add(cbo_NatureIssues);

            // Hidden until the handler below sees the "Other" item chosen. KeyboardFlags.None
            // turns off the automatic capitalisation, spellcheck and suggestions that the default
            // keyboard may apply.
            txt_NatureIssuesOther = new Entry { IsVisible = false, Placeholder = "Other", FontSize = 16, BackgroundColor = DataManager.Options.InputBackgroundColor, TextColor = DataManager.Options.InputTextColor, Keyboard = Keyboard.Create(KeyboardFlags.None) };
            sl_SupplierIssue.Children.Add(txt_NatureIssuesOther);

            // The prompt is selected before the handler is attached, so setting it does not
            // trigger the visibility check. The hidden state of the "Other" entry comes from its
            // constructor.
            cbo_NatureIssues.SelectedIndex = 0;
            cbo_NatureIssues.SelectedIndexChanged += (object sender, EventArgs e) =>
            {
                // The check compares display text, not position, so the item text and this literal
                // must stay identical. For example, choosing index 10 shows the entry, and moving
                // back to index 7, "Product arrived damaged", hides it again. Text already typed
                // into the entry is kept while it is hidden.
                txt_NatureIssuesOther.IsVisible = cbo_NatureIssues.Items[cbo_NatureIssues.SelectedIndex] == "Other (please specify)";
            };

            // The block goes in first, so when it is shown its fields appear above the complaint
            // type picker.
            this.sl_ComplaintDetails.Children.Add(sl_SupplierIssue);

            // The label is kept in a field, unlike the supplier-issue labels, so it can be shown
            // or hidden separately from its picker.
            lbl_TypeOfComplaint = new Label { Text = "Type of Complaint:", FontSize = DataManager.Options.SmallTextSize, TextColor = DataManager.Options.DarkText };
            this.sl_ComplaintDetails.Children.Add(lbl_TypeOfComplaint);
            cbo_ComplaintType = new PickerExtended() { IsEnabled = true, BackgroundColor = DataManager.Options.InputBackgroundColor, TextColor = DataManager.Options.InputTextColor, PlaceholderTextColor = DataManager.Options.InputPlaceholderColor };
            cbo_ComplaintType.Items.Add("-- Please Select --");
            cbo_ComplaintType.Items.Add("Food poisoning");
            cbo_ComplaintType.Items.Add("Allergy");
            cbo_ComplaintType.SelectedIndex = 0;
            this.sl_ComplaintDetails.Children.Add(cbo_ComplaintType);

            AddSpacer(sl_SupplierIssue);

            lbl_ComplaintDesc = new Label { Text = "Incident description:", FontSize = DataManager.Options.SmallTextSize, TextColor = DataManager.Options.DarkText };
            this.sl_ComplaintDetails.Children.Add(lbl_ComplaintDesc);
            // EditorAutoHeight is used for multi-line answers. CapitalizeSentence capitalises the
            // first letter of each sentence.
            txt_ComplaintsDescription = new EditorAutoHeight { FontSize = 16, BackgroundColor = DataManager.Options.InputBackgroundColor, TextColor = DataManager.Options.InputTextColor, Keyboard = Keyboard.Create(KeyboardFlags.CapitalizeSentence) };
            this.sl_ComplaintDetails.Children.Add(txt_ComplaintsDescription);

            AddSpacer(sl_SupplierIssue);

            // *************************************
            // Foreign body section
            // *************************************
            sl_ForeignBody = new StackLayout() { Padding = 0 };
            // Unlike the supplier-issue and food-complaint blocks, the foreign-body block is
            // visible by default because its IsVisible is never set.
            sl_ForeignBody.Children.Add(new Label { Text = "Foreign Body Type:", FontSize = DataManager.Options.SmallTextSize, TextColor = DataManager.Options.DarkText });
            cbo_ForeignBodyType = new PickerExtended() { IsEnabled = true, BackgroundColor = DataManager.Options.InputBackgroundColor, TextColor = DataManager.Options.InputTextColor, PlaceholderTextColor = DataManager.Options.InputPlaceholderColor };
            cbo_ForeignBodyType.Items.Add("-- Please Select --");
            cbo_ForeignBodyType.Items.Add("Hair");
            cbo_ForeignBodyType.Items.Add("Plastic");
            cbo_ForeignBodyType.Items.Add("Metal");
            cbo_ForeignBodyType.Items.Add("Bone");
            cbo_ForeignBodyType.Items.Add("Insect");
            // "Other (please specify)" sits at index 6 and must match the literal in the handler
            // below.
            cbo_ForeignBodyType.Items.Add("Other (please specify)");
            sl_ForeignBody.Children.Add(cbo_ForeignBodyType);
            // The prompt is set before the handler is attached, so the "Other" entry keeps its
            // initial hidden state.
            cbo_ForeignBodyType.SelectedIndex = 0;

            txt_ForeignBodyOther = new Entry { IsVisible = false, Placeholder = "Other", FontSize = 16, BackgroundColor = DataManager.Options.InputBackgroundColor, TextColor = DataManager.Options.InputTextColor, Keyboard = Keyboard.Create(KeyboardFlags.None) };
            sl_ForeignBody.Children.Add(txt_ForeignBodyOther);

            cbo_ForeignBodyType.SelectedIndexChanged += (object sender, EventArgs e) =>
            {
                // Index 6 shows the free-text entry, and any of indexes 0 to 5, such as 4 "Bone",
                // hides it.
                txt_ForeignBodyOther.IsVisible = cbo_ForeignBodyType.Items[cbo_ForeignBodyType.SelectedIndex] == "Other (please specify)";
            };

            AddSpacer(sl_ForeignBody);

            sl_ForeignBody.Children.Add(new Label { Text = "Product Name:", FontSize = DataManager.Options.SmallTextSize, TextColor = DataManager.Options.DarkText });
            // This entry and the product code entry below are inside sl_ForeignBody, so hiding
            // that block also hides them.
            txt_FoodDrinkName = new Entry { FontSize = 16, BackgroundColor = DataManager.Options.InputBackgroundColor, TextColor = DataManager.Options.InputTextColor, Keyboard = Keyboard.Create(KeyboardFlags.CapitalizeSentence) };
            sl_ForeignBody.Children.Add(txt_FoodDrinkName);

            AddSpacer(sl_ForeignBody);

            sl_ForeignBody.Children.Add(new Label { Text = "Product Code:", FontSize = DataManager.Options.SmallTextSize, TextColor = DataManager.Options.DarkText });
            // The product code uses a text keyboard that capitalises sentences, so codes with
            // letters can be typed as well as numbers.
            txt_FoodDrinkCode = new Entry { BackgroundColor = DataManager.Options.InputBackgroundColor, TextColor = DataManager.Options.InputTextColor, FontSize = 16, Keyboard = Keyboard.Create(KeyboardFlags.CapitalizeSentence) };
            sl_ForeignBody.Children.Add(txt_FoodDrinkCode);

            AddSpacer(sl_ForeignBody);

            this.sl_ComplaintDetails.Children.Add(sl_ForeignBody);

            // The label and picker are added straight to sl_ComplaintDetails, not to a block, so
            // they show whether or not any block is visible. Both are kept in fields so they can
            // be toggled on their own.
            lbl_SupplierOptions = new Label { Text = "Options:", FontSize = DataManager.Options.SmallTextSize, TextColor = DataManager.Options.DarkText };
            this.sl_ComplaintDetails.Children.Add(lbl_SupplierOptions);
            cbo_SupplierOptions = new PickerExtended() { IsEnabled = true, BackgroundColor = DataManager.Options.InputBackgroundColor, TextColor = DataManager.Options.InputTextColor, PlaceholderTextColor = DataManager.Options.InputPlaceholderColor };
            // Index 0 is the prompt, and the fifteen named suppliers take indexes 1 to 15, in the
            // order they are added here.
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
            this.sl_ComplaintDetails.Children.Add(cbo_SupplierOptions);
            cbo_SupplierOptions.SelectedIndex = 0;

            // *************************************************************************
            // Food Complaint
            // *************************************************************************

            sl_FoodComplaint = new StackLayout { IsVisible = false, Padding = new Thickness(0) };

            // The food-complaint block starts hidden like the supplier-issue block. Every field
            // added up to the next Children.Add on sl_ComplaintDetails belongs to it and shows or
            // hides with it.
            lbl_ComplaintFoodDrinkDesc = new Label { Text = "Description of food and/or drink consumed:", FontSize = DataManager.Options.SmallTextSize, TextColor = DataManager.Options.DarkText };
            sl_FoodComplaint.Children.Add(lbl_ComplaintFoodDrinkDesc);
            txt_IncidentFoodDrinkDescription = new EditorAutoHeight { FontSize = 16, BackgroundColor = DataManager.Options.InputBackgroundColor, TextColor = DataManager.Options.InputTextColor, Keyboard = Keyboard.Create(KeyboardFlags.CapitalizeSentence) };
            sl_FoodComplaint.Children.Add(txt_IncidentFoodDrinkDescription);

            AddSpacer(sl_FoodComplaint);

            lbl_ComplaintOthersAffected = new Label { Text = "Details of all others in same party (not affected):", FontSize = DataManager.Options.SmallTextSize, TextColor = DataManager.Options.DarkText };
            sl_FoodComplaint.Children.Add(lbl_ComplaintOthersAffected);
            txt_ComplaintOthersAffected = new EditorAutoHeight { FontSize = 16, BackgroundColor = DataManager.Options.InputBackgroundColor, TextColor = DataManager.Options.InputTextColor, Keyboard = Keyboard.Create(KeyboardFlags.CapitalizeSentence) };
            sl_FoodComplaint.Children.Add(txt_ComplaintOthersAffected);
            AddSpacer(sl_FoodComplaint);

            // This question label is held only in a local variable, so after the method returns it
            // can be reached only through the food-complaint block.
            var lbl = new Label { Text = "Is there anything common in what the affected guests ate before eating at the house? If so, provide details:", FontSize = DataManager.Options.SmallTextSize, TextColor = DataManager.Options.DarkText };
            sl_FoodComplaint.Children.Add(lbl);
            rb_AnythingInCommon = new PickerExtended() { IsEnabled = true, BackgroundColor = DataManager.Options.InputBackgroundColor, TextColor = DataManager.Options.InputTextColor, PlaceholderTextColor = DataManager.Options.InputPlaceholderColor };
            // Index 1 is "Yes" and index 2 is "No". Nothing here links this choice to the details
            // editor below.
            rb_AnythingInCommon.Items.Add("-- Please Select --");
            rb_AnythingInCommon.Items.Add("Yes");
            rb_AnythingInCommon.Items.Add("No");
            sl_FoodComplaint.Children.Add(rb_AnythingInCommon);
            rb_AnythingInCommon.SelectedIndex = 0;

            // The details editor is always visible inside the block, whatever is chosen in the
            // Yes/No picker above.
            txt_AnythingInCommon = new EditorAutoHeight { FontSize = 16, BackgroundColor = DataManager.Options.InputBackgroundColor, TextColor = DataManager.Options.InputTextColor, Keyboard = Keyboard.Create(KeyboardFlags.CapitalizeSentence) };
            sl_FoodComplaint.Children.Add(txt_AnythingInCommon);
            AddSpacer(sl_FoodComplaint);

            lbl_WhenEaten = new Label { Text = "When was it eaten?", FontSize = DataManager.Options.SmallTextSize, TextColor = DataManager.Options.DarkText };
            sl_FoodComplaint.Children.Add(lbl_WhenEaten);
            // "When was it eaten?" takes free text, not a date picker, so any wording is accepted.
            txt_EatenWhen = new Entry { FontSize = 16, BackgroundColor = DataManager.Options.InputBackgroundColor, TextColor = DataManager.Options.InputTextColor, Keyboard = Keyboard.Create(KeyboardFlags.CapitalizeSentence) };
            sl_FoodComplaint.Children.Add(txt_EatenWhen);

            AddSpacer(sl_FoodComplaint);

            lbl_SupplierDistributor = new Label { Text = "Who is the supplier/distributor of the suspect food?", FontSize = DataManager.Options.SmallTextSize, TextColor = DataManager.Options.DarkText };
            sl_FoodComplaint.Children.Add(lbl_SupplierDistributor);
            txt_SupplierDistributor = new EditorAutoHeight { FontSize = 16, BackgroundColor = DataManager.Options.InputBackgroundColor, TextColor = DataManager.Options.InputTextColor, Keyboard = Keyboard.Create(KeyboardFlags.CapitalizeSentence) };
            sl_FoodComplaint.Children.Add(txt_SupplierDistributor);

            AddSpacer(sl_FoodComplaint);

            lbl_FoodMadeInHouse = new Label { Text = "If food was made in-house, who made it and when?", FontSize = DataManager.Options.SmallTextSize, TextColor = DataManager.Options.DarkText };
            sl_FoodComplaint.Children.Add(lbl_FoodMadeInHouse);
            txt_FoodMadeInHouse = new EditorAutoHeight { FontSize = 16, BackgroundColor = DataManager.Options.InputBackgroundColor, TextColor = DataManager.Options.InputTextColor, Keyboard = Keyboard.Create(KeyboardFlags.CapitalizeSentence) };
            sl_FoodComplaint.Children.Add(txt_FoodMadeInHouse);

            // Adding the block after the supplier picker places its fields between that picker and
            // the batch code question.
            this.sl_ComplaintDetails.Children.Add(sl_FoodComplaint);

            // This spacer goes into the outer container, so it separates the batch code question
            // from whatever comes before it, whether or not the food-complaint block is visible.
            AddSpacer(sl_ComplaintDetails);

            lbl_BatchCode = new Label { Text = "Provide batch code or use-by date:", FontSize = DataManager.Options.SmallTextSize, TextColor = DataManager.Options.DarkText };
            this.sl_ComplaintDetails.Children.Add(lbl_BatchCode);
            // The batch code or use-by answer can be given in two places: this free-text entry and
            // the date picker below. Both are kept in fields.
            txt_BatchCodeUseBy = new Entry { FontSize = 16, BackgroundColor = DataManager.Options.InputBackgroundColor, TextColor = DataManager.Options.InputTextColor, Keyboard = Keyboard.Create(KeyboardFlags.CapitalizeSentence)};
            this.sl_ComplaintDetails.Children.Add(txt_BatchCodeUseBy);
            // The format prints day and month as two digits each, then the four-digit year. Day 5
            // of month 3 is shown as 05/03 followed by the year.
            dtp_BatchCodeUseBy = new DatePickerExtended()
            {
                Format = "dd/MM/yyyy",
                Date = DateTime.Now.Date,
                MaximumDate = DateTime.Now.Date,
                BackgroundColor = DataManager.Options.InputBackgroundColor,
                TextColor = DataManager.Options.InputTextColor
            };

            this.sl_ComplaintDetails.Children.Add(dtp_BatchCodeUseBy);

            AddSpacer(sl_ComplaintDetails);
            lbl_DeliveryDate = new Label { Text = "Delivery date:", FontSize = DataManager.Options.SmallTextSize, TextColor = DataManager.Options.DarkText };
            this.sl_ComplaintDetails.Children.Add(lbl_DeliveryDate);

            // Uses the same format and limits as the batch date picker, so the delivery date also
            // starts on the build date and cannot be set later than it.
            dtp_FoodDrinkDelivery = new DatePickerExtended()
            {
                Format = "dd/MM/yyyy",
                Date = DateTime.Now.Date,
                MaximumDate = DateTime.Now.Date,
                BackgroundColor = DataManager.Options.InputBackgroundColor,
                TextColor = DataManager.Options.InputTextColor
            };
            this.sl_ComplaintDetails.Children.Add(dtp_FoodDrinkDelivery);

            AddSpacer(sl_ComplaintDetails);
            lbl_Quantity = new Label { Text = "Quantity affected:", FontSize = DataManager.Options.SmallTextSize, TextColor = DataManager.Options.DarkText };
            this.sl_ComplaintDetails.Children.Add(lbl_Quantity);

            // The quantity is stored as free text with a sentence keyboard, so values such as "2
            // boxes" are accepted along with plain numbers.
            txt_FoodDrinkQuantity = new Entry { FontSize = 16, Keyboard = Keyboard.Create(KeyboardFlags.CapitalizeSentence), BackgroundColor = DataManager.Options.InputBackgroundColor, TextColor = DataManager.Options.InputTextColor };
            this.sl_ComplaintDetails.Children.Add(txt_FoodDrinkQuantity);

            AddSpacer(sl_ComplaintDetails);
            lbl_FoodPrepCeased = new Label { Text = "Has any food preparation ceased since learning of the incident?", FontSize = DataManager.Options.SmallTextSize, TextColor = DataManager.Options.DarkText };
            this.sl_ComplaintDetails.Children.Add(lbl_FoodPrepCeased);
            // Index 1 is "Yes" and index 2 is "No". Index 0 keeps the prompt, so an unanswered
            // question can be told apart from a "No".
            rb_FoodprepCeased = new PickerExtended() { IsEnabled = true, BackgroundColor = DataManager.Options.InputBackgroundColor, TextColor = DataManager.Options.InputTextColor, PlaceholderTextColor = DataManager.Options.InputPlaceholderColor };
            rb_FoodprepCeased.Items.Add("-- Please Select --");
            rb_FoodprepCeased.Items.Add("Yes");
            rb_FoodprepCeased.Items.Add("No");
            this.sl_ComplaintDetails.Children.Add(rb_FoodprepCeased);
            // Leaves the question on its prompt, the same starting state as every other picker in
            // this form.
            rb_FoodprepCeased.SelectedIndex = 0;
        }
	}
}
