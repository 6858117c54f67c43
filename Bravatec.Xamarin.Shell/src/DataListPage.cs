/*
 * Shows a titled, scrollable list of display strings, one row per item with alternating background
 * colours, and an optional Confirm button at the bottom. The constructor stores the items and the
 * two optional handlers, then calls Render, which builds the whole control tree from scratch and
 * assigns it to Content. A selection handler, when given, is attached to every row's tap, and a
 * confirm handler is attached to the button; supplying a confirm handler also hides the back
 * button.
 */
using Bravatec.Xamarin.Forms;
using Bravatec.Xamarin.Forms.Menu;
using System;
using System.Collections.Generic;
using Xamarin.Forms;

namespace Bravatec.Xamarin.Shell
{
    /// <summary>
    /// Allows the user to select one or more data items from a List
    /// </summary>
    public class DataListPage : MenuContainerPage
    {
        #region Private Variables

        private DataManager DataManager;
        private List<DataItem> dataItems;
        private EventHandler selectionEvent;
        private EventHandler confirmExitEvent;

        #endregion

        #region Constructors

        /// <summary>
        /// Every colour and font comes from dataManager's Options, so it must be usable before
        /// Render runs. A null dataItems list throws when Render enumerates it, while an empty one
        /// gives an empty scroll area.
        /// </summary>
        public DataListPage(DataManager dataManager, List<DataItem> dataItems, string title = "Select data", EventHandler selectionEvent = null, EventHandler confirmExitEvent = null)
            : base(false)
        {
            DataManager = dataManager;

            Title = title;

            this.dataItems = dataItems;
            this.selectionEvent = selectionEvent;
            this.confirmExitEvent = confirmExitEvent;

            NavigationPage.SetHasNavigationBar(this, true);
            if (this.confirmExitEvent != null)
            {
                NavigationPage.SetHasBackButton(this, false);
            }

            // Title is assigned before this call because Render copies it into the header label.
            // Changing Title later leaves the label unchanged until Render runs again.
            this.Render();
        }

        #endregion

        #region Public Methods

        public void Render()
        {
            var mainGrid = new Grid
            {
                BackgroundColor = DataManager.Options.PageBackground,
                RowSpacing = 0
            };

            // Rows are laid out as 44 units for the header and the remaining space for the list. A
            // third 56-unit row is added only when a Confirm button will be placed in row 2.
            mainGrid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(44) });
            mainGrid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(1, GridUnitType.Star) });

            if (confirmExitEvent != null)
            {
                mainGrid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(56) });
            }


            var navBarGrid = new Grid
            {
                BackgroundColor = DataManager.Options.NavBarBackground
            };

            navBarGrid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(1, GridUnitType.Star) });

            navBarGrid.Children.Add(new Label
            {
                Text = Title,
                TextColor = DataManager.Options.NavBarText,
                FontFamily = DataManager.Options.TextFamily,
                FontSize = 20,
                HorizontalTextAlignment = TextAlignment.Center,
                VerticalTextAlignment = TextAlignment.Center
            });

            mainGrid.Children.Add(navBarGrid, 0, 0);

            int actualRow = 0;
            var grid = new Grid
            {
                BackgroundColor = DataManager.Options.PageBackground,
                RowSpacing = 0
            };

            // Each item adds one 46-unit row. actualRow is post-incremented, so the n-th item
            // lands in row n-1, matching the definition just added.
            foreach (DataItem item in dataItems)
            {
                grid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(46) });

                // Reading AlternatingRowColour flips its stored colour, so it is read exactly once
                // per row.
                var color = this.AlternatingRowColour;
                // ClassId carries the item's Key, and StyleId holds the row colour's red, green
                // and blue components as a comma-separated string. Code that receives the row can
                // use them to identify its item and colour.
                var gridForRow = new Grid
                {
                    BackgroundColor = color,
                    Padding = new Thickness(10, 0, 0, 0),
                    ClassId = item.Key,
                    StyleId = color.R + "," + color.G + "," + color.B
                };

                var labelLine1 = new Label { Text = item.DisplayValue, VerticalOptions = LayoutOptions.Center, HorizontalOptions = LayoutOptions.Start };
                // Without a selection handler, rows get no gesture recognizer and taps do nothing.
                if (selectionEvent != null)
                {
                    var rowTap = new TapGestureRecognizer();
                    rowTap.Tapped += selectionEvent;

                    gridForRow.GestureRecognizers.Add(rowTap);
                }
                gridForRow.Children.Add(labelLine1, 0, 0);

                grid.Children.Add(gridForRow, 0, actualRow++);
            }

            mainGrid.Children.Add(new ScrollView { Content = grid }, 0, 1);

            if (confirmExitEvent != null)
            {
                var confirmButton = new Button
                {
                    Text = "Confirm",
                    BackgroundColor = DataManager.Options.ButtonBackground,
                    TextColor = DataManager.Options.ButtonText,
                    HeightRequest = 46,
                    FontSize = DataManager.Options.PrimaryTextSize,
                    BorderRadius = 0,
                    Margin = 5
                };

                confirmButton.Clicked += confirmExitEvent;
                mainGrid.Children.Add(confirmButton, 0, 2);
            }
            // Content is replaced wholesale, so calling Render again rebuilds every control and
            // reattaches the handlers to the new ones.
            Content = mainGrid;
        }

        #endregion

        #region Private Methods

        /// <summary>
        /// This getter has a side effect: it returns AlternatingRowBackground2 when the last colour
        /// handed out was Background1, and Background1 otherwise. For three items the rows get 1,
        /// 2, 1. The stored colour survives between Render calls, so a second Render would start
        /// with 2.
        /// </summary>
        private Color AlternatingRowColour
        {
            get
            {
                if (c_AlternatingRowColour == DataManager.Options.AlternatingRowBackground1)
                {
                    c_AlternatingRowColour = DataManager.Options.AlternatingRowBackground2;
                }
                else
                {
                    c_AlternatingRowColour = DataManager.Options.AlternatingRowBackground1;
                }

                return c_AlternatingRowColour;
            }
        }
        private Color c_AlternatingRowColour;

        #endregion
    }

    public class DataItem
    {
        private string _displayValue;

        public string DisplayValue
        {
            get { return _displayValue; }
            set { _displayValue = value; }
        }

        private object _dataObject;

        public object DataObject
        {
            get { return _dataObject; }
            set { _dataObject = value; }
        }

        /// <summary>
        /// Each DataItem gets a fresh GUID string as its key unless the caller sets Key, so keys
        /// are distinct by default.
        /// </summary>
        private string _key = Guid.NewGuid().ToString();

        public string Key
        {
            get { return _key; }
            set { _key = value; }
        }
    }
}
