/*
 * Shows the configured OtherData entries as alternately coloured rows, or a no-data label when the
 * list is empty. Tapping a row clears the selection and asks for confirmation if the entry
 * requires it. It then pushes the entry's page or, failing that, opens its URI. OtherData carries
 * each entry's target and colours. OtherDataListViewTemplate binds a row's text, text colour,
 * background and divider to those properties.
 */
namespace Bravatec.Xamarin.Shell
{
    using System;
    using System.Linq;
    using Bravatec.Xamarin.Forms.Menu;
    using global::Xamarin.Forms;

    public class Others : MenuContainerPage
    {
        private DataManager DataManager;

        private Color c_AlternatingRowColour;

        /// <summary>
        /// Each read flips the stored colour and returns the new one, so every read advances the
        /// alternation. Starting from the default colour, reads give Background1, Background2,
        /// Background1 and so on, unless Background1 is itself the default colour.
        /// </summary>
        private Color AlternatingRowColour => c_AlternatingRowColour = c_AlternatingRowColour == DataManager.Options.AlternatingRowBackground1
                                               ? DataManager.Options.AlternatingRowBackground2
                                               : DataManager.Options.AlternatingRowBackground1;

        public Others(DataManager dataManager) : base(false)
        {
            DataManager = dataManager;

            if (DataManager.Options.BackgroundImage != null)
            {
                BackgroundImage = DataManager.Options.BackgroundImage;
            }

            NavigationPage.SetHasBackButton(this, DataManager.Options.ShowNavbarButtons);
            NavigationPage.SetHasNavigationBar(this, DataManager.Options.ShowNavBarMenu);

            // Uses the PageTitles entry under "Others" when the dictionary exists and has that
            // key, otherwise the literal.
            Title = DataManager.Options.PageTitles != null && DataManager.Options.PageTitles.Keys.Contains("Others")
                        ? DataManager.Options.PageTitles["Others"]
                        : "Others";

            // Becomes the ItemsSource and is iterated below, so a null OtherPageData throws in the
            // foreach.
            var OthersItems = DataManager.Options.OtherPageData;

            var Container = new Grid();

            var lblNodata = new Label {Text = "No data to display!"};

            var listOfOthers = new ListView
                               {
                                   RowHeight       = 46,
                                   BackgroundColor = Color.White,
                                   SeparatorVisibility = SeparatorVisibility.None
                               };

            // With a background image the list is made transparent so the image shows behind the
            // rows; otherwise it stays white.
            if (DataManager.Options.BackgroundImage != null)
            {
                listOfOthers.BackgroundColor = Color.Transparent;
            }

            listOfOthers.ItemTemplate = new DataTemplate(typeof(OtherDataListViewTemplate));
            listOfOthers.ItemTapped   += OtherTap;
            listOfOthers.ItemsSource  =  OthersItems;

            // One AlternatingRowColour read per item, in list order, gives the striped rows.
            foreach (var data in OthersItems)
            {
                data.BackgroundColour = AlternatingRowColour;
                data.TextColour       = DataManager.Options.DarkText;
            }

            // The list is shown only when there is at least one item; an empty list shows the
            // label instead.
            Container.Children.Add(OthersItems.Count != 0 ? listOfOthers : (View)lblNodata, 0, 0);

            Content = Container;
        }

        private async void OtherTap(object sender, EventArgs args)
        {
            // The item is captured first because the next line clears SelectedItem, which removes
            // the row highlight.
            var UserSelectedItem = ((ListView)sender).SelectedItem;
            ((ListView)sender).SelectedItem = null;

            if (UserSelectedItem is OtherData otherPageData)
            {
                var bGo = true;

                if (otherPageData.ConfirmNavigation)
                {
                    // DisplayAlert returns true only for "Yes"; choosing Cancel leaves bGo false
                    // and the tap does nothing.
                    bGo = await DisplayAlert("Notice", "Are you sure you want to navigate to " + otherPageData.DisplayName + "?", "Yes", "Cancel");
                }

                if (!bGo) return;

                // A page takes precedence over a URI; an entry with neither does nothing after
                // confirmation.
                if (otherPageData.NavigatePage != null)
                {
                    await Navigation.PushAsync(otherPageData.NavigatePage);
                }
                else
                {
                    if (otherPageData.NavigateUri != null)
                    {
                        Device.OpenUri(otherPageData.NavigateUri);
                    }
                }
            }
        }
    }

    public class OtherData
    {
        /// <summary>
        /// Entries default to an empty name and require confirmation unless ConfirmNavigation is
        /// set to false.
        /// </summary>
        private string _displayName = "";

        private bool _confirmNavigation = true;

        public string DisplayName
        {
            get { return _displayName; }
            set { _displayName = value; }
        }

        public Page NavigatePage { get; set; }

        public Uri NavigateUri { get; set; }

        public bool ConfirmNavigation
        {
            get { return _confirmNavigation; }
            set { _confirmNavigation = value; }
        }

        public Color TextColour { get; set; }
        public Color BackgroundColour { get; set; }
        public Color DividerColour { get; set; }
    }

    public class OtherDataListViewTemplate : ViewCell
    {
        public OtherDataListViewTemplate()
        {
            var lblDisplayName = new Label
                                 {
                                     TextColor         = Color.Black,
                                     HorizontalOptions = LayoutOptions.FillAndExpand,
                                     FontSize          = 13,
                                     LineBreakMode     = LineBreakMode.TailTruncation
                                 };
            // These bindings replace the black set above with each item's TextColour.
            lblDisplayName.SetBinding(Label.TextProperty, new Binding("DisplayName"));
            lblDisplayName.SetBinding(Label.TextColorProperty, new Binding("TextColour"));

            var labelGrid = new Grid
                            {
                                HorizontalOptions = LayoutOptions.StartAndExpand,
                                VerticalOptions   = LayoutOptions.Center,
                                RowSpacing        = 0,
                                Padding           = new Thickness(20, 0)
                            };

            labelGrid.RowDefinitions.Add(new RowDefinition {Height = new GridLength(1, GridUnitType.Auto)});
            labelGrid.Children.Add(lblDisplayName);

            // Transparent 10-unit spacer at the left edge of each row, ahead of the label.
            var ColourBand = new BoxView {WidthRequest = 10, BackgroundColor = Color.Transparent};

            var LabelHolder = new StackLayout {Orientation = StackOrientation.Horizontal, Children = {ColourBand, labelGrid}};
            // The row background comes from BackgroundColour, which Others fills with the
            // alternating colours.
            LabelHolder.SetBinding(VisualElement.BackgroundColorProperty, new Binding("BackgroundColour"));

            var MainHolder = new Grid();
            MainHolder.Children.Add(LabelHolder, 0, 0);
            MainHolder.Children.Add(labelGrid, 0, 0);

            // One-unit line aligned to the bottom of the cell and coloured by DividerColour, which
            // Others never sets.
            var DivideLine = new BoxView
                             {
                                 HeightRequest     = 1,
                                 VerticalOptions   = LayoutOptions.End
                             };
            DivideLine.SetBinding(VisualElement.BackgroundColorProperty, new Binding("DividerColour"));

            MainHolder.Children.Add(DivideLine);

            View = MainHolder;
        }
    }
}
