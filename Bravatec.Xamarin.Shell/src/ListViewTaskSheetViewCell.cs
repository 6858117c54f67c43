/*
 * Builds a list row entirely in code. The row has a coloured status strip, two shortened text
 * lines, a current/maximum points pair and a three-segment coloured bar, and every value and
 * colour comes from bindings to the row's binding context. The constructor nests a root grid, a
 * centred container grid and a four-column content grid. It fills the content columns left to
 * right and then lays a divider across all four. The two text labels shorten their own text inside
 * BindingContextChanged handlers.
 */
using System;
using Xamarin.Forms;

namespace Bravatec.Xamarin.Shell
{
    public class ListViewTaskSheetViewCell : ViewCell
    {
        public ListViewTaskSheetViewCell()
        {
            var rootGrid = new Grid();
            rootGrid.ColumnDefinitions.Add(new ColumnDefinition
            {
                Width = new GridLength(1, GridUnitType.Star)
            });

            // The container grid gives the row at least 60 units of height and 2.5 units of
            // padding above and below, and centres the content grid inside it.
            var containerGrid = new Grid
            {
                Padding = new Thickness(0, 2.5),
                MinimumHeightRequest = 60,
                HorizontalOptions = LayoutOptions.Center,
                VerticalOptions = LayoutOptions.Center,
            };
            containerGrid.ColumnDefinitions.Add(new ColumnDefinition
            {
                Width = new GridLength(1, GridUnitType.Star)
            });
            containerGrid.RowDefinitions.Add(new RowDefinition
            {
                Height = new GridLength(1, GridUnitType.Auto)
            });

            // Column 0 is a fixed 10-unit strip. The other three columns share what is left after
            // that strip and the three 10-unit column gaps, in the ratio 0.5 : 0.3 : 0.2. For a
            // 340-wide grid, 340 - 10 - 30 = 300, which splits into 150, 90 and 60.
            var contentGrid = new Grid
            {
                Padding = new Thickness(0, 0, 0, 0),
                RowSpacing = 0,
                ColumnSpacing = 10,
            };
            contentGrid.ColumnDefinitions.Add(new ColumnDefinition
            {
                Width = new GridLength(10, GridUnitType.Absolute)
            });
            contentGrid.ColumnDefinitions.Add(new ColumnDefinition
            {
                Width = new GridLength(0.5, GridUnitType.Star)
            });
            contentGrid.ColumnDefinitions.Add(new ColumnDefinition
            {
                Width = new GridLength(0.3, GridUnitType.Star)
            });
            contentGrid.ColumnDefinitions.Add(new ColumnDefinition
            {
                Width = new GridLength(0.2, GridUnitType.Star)
            });
            // The binding paths are matched by exact name on the context object, so the item must
            // spell them as written here, such as BackgroundColour beside StatusColor.
            contentGrid.SetBinding(VisualElement.BackgroundColorProperty, "BackgroundColour");

            // Status indicator
            var statusBox = new BoxView();
            statusBox.SetBinding(VisualElement.BackgroundColorProperty, "StatusColor");
            // The box has no size request, so it fills the fixed 10-wide first column for the
            // height of the row.
            contentGrid.Children.Add(statusBox, 0, 0);
            // End of status indicator 

            // Header and content
            var headerGrid = new Grid
            {
                RowSpacing = 3,
                Margin = new Thickness(0, 5),
                VerticalOptions = LayoutOptions.Center,
                HorizontalOptions = LayoutOptions.Start,
            };
            headerGrid.ColumnDefinitions.Add(new ColumnDefinition
            {
                Width = new GridLength(1, GridUnitType.Star)
            });
            headerGrid.RowDefinitions.Add(new RowDefinition
            {
                Height = new GridLength(1, GridUnitType.Auto)
            });
            headerGrid.RowDefinitions.Add(new RowDefinition
            {
                Height = new GridLength(1, GridUnitType.Auto)
            });

            var topLabel = new Label
            {
                TextColor = Color.FromHex("666666"),
                FontSize = 16,
                VerticalOptions = LayoutOptions.Center,
                FontAttributes = FontAttributes.Bold,
            };
            // These bindings replace the grey hex colour and the empty text once a context with
            // these properties is set.
            topLabel.SetBinding(Label.TextProperty, "RowTopText");
            topLabel.SetBinding(Label.TextColorProperty, "TextColour");
            // The handler reads whatever text the label holds when the context changes. Text over
            // 20 characters keeps its first 16, trimmed of whitespace, followed by "...". For a
            // 25-character title, that gives at most 19 characters. Empty text returns without
            // setting the marker. After the ClassId marker is set, the handler returns early on
            // every later context change of this label.
            topLabel.BindingContextChanged += (sender, e) =>
            {
                if (string.IsNullOrEmpty(topLabel.Text) || topLabel.ClassId == "MODIFIED_TEXT") return;
                var desc = topLabel.Text;
                var maxLength = 20;
                if (desc.Length > maxLength) { desc = desc.Substring(0, maxLength - 4).Trim() + "..."; }
                topLabel.Text = desc;
                topLabel.ClassId = "MODIFIED_TEXT";
            };

            var bottomLabel = new Label
            {
                TextColor = Color.FromHex("666666"),
                FontSize = 14,
                Margin = new Thickness(0, 0, 0, 0),
                VerticalOptions = LayoutOptions.Center,
            };
            bottomLabel.SetBinding(Label.TextProperty, "RowBottomText");
            // Same rule as the top label with a limit of 64. Longer text keeps its first 60
            // characters, trimmed, plus "...", and text of exactly 64 characters is left as is.
            bottomLabel.BindingContextChanged += (sender, e) =>
            {
                if (string.IsNullOrEmpty(bottomLabel.Text) || bottomLabel.ClassId == "MODIFIED_TEXT") return;
                var desc = bottomLabel.Text;
                var maxLength = 64;
                if (desc.Length > maxLength) { desc = desc.Substring(0, maxLength - 4).Trim() + "..."; }
                bottomLabel.Text = desc;
                bottomLabel.ClassId = "MODIFIED_TEXT";
            };
            bottomLabel.SetBinding(Label.TextColorProperty, "TextColour");

            // The header stacks the two labels in auto-height rows 3 units apart and sits in the
            // widest column.
            headerGrid.Children.Add(topLabel, 0, 0);
            headerGrid.Children.Add(bottomLabel, 0, 1);
            contentGrid.Children.Add(headerGrid, 1, 0);
            // End of header and content 

            // Points
            var pointsLayout = new StackLayout
            {
                Orientation = StackOrientation.Horizontal,
                Spacing = 0,
                VerticalOptions = LayoutOptions.Center,
                HorizontalOptions = LayoutOptions.End,
            };

            // Only this label takes StatusColor, so the earned points match the status strip while
            // the slash and the maximum use TextColour.
            var currentPointsLabel = new Label
            {
                TextColor = Color.FromHex("666666"),
                FontSize = 16,
                VerticalOptions = LayoutOptions.Center,
                FontAttributes = FontAttributes.Bold,
            };
            currentPointsLabel.SetBinding(Label.TextProperty, "CurrentPoints");
            currentPointsLabel.SetBinding(Label.TextColorProperty, "StatusColor");

            var separatorLabel = new Label
            {
                TextColor = Color.FromHex("666666"),
                FontSize = 14,
                VerticalOptions = LayoutOptions.Center,
                Text = "/",
            };
            separatorLabel.SetBinding(Label.TextColorProperty, "TextColour");

            var maxPointsLabel = new Label
            {
                TextColor = Color.FromHex("666666"),
                FontSize = 14,
                VerticalOptions = LayoutOptions.Center,
            };
            maxPointsLabel.SetBinding(Label.TextProperty, "MaxPoints");
            maxPointsLabel.SetBinding(Label.TextColorProperty, "TextColour");

            pointsLayout.Children.Add(currentPointsLabel);
            pointsLayout.Children.Add(separatorLabel);
            pointsLayout.Children.Add(maxPointsLabel);
            // The points stack is right-aligned inside its column, and its three labels sit with
            // no spacing, reading as current/max.
            contentGrid.Children.Add(pointsLayout, 2, 0);
            // End of points 

            //Col indicator
            var colGrid = new Grid
            {
                HeightRequest = 14,
                VerticalOptions = LayoutOptions.Center,
                HorizontalOptions = LayoutOptions.Start,
                Padding = new Thickness(0, 0, 10, 0),
                RowSpacing = 0,
                ColumnSpacing = 0,
            };

            // The item controls the bar's three segment widths through Col1Width, Col2Width and
            // Col3Width. Their values must be GridLength values for the column binding to apply.
            var col1Definition = new ColumnDefinition();
            var col2Definition = new ColumnDefinition();
            var col3Definition = new ColumnDefinition();
            col1Definition.SetBinding(ColumnDefinition.WidthProperty, "Col1Width");
            col2Definition.SetBinding(ColumnDefinition.WidthProperty, "Col2Width");
            col3Definition.SetBinding(ColumnDefinition.WidthProperty, "Col3Width");
            colGrid.ColumnDefinitions.Add(col1Definition);
            colGrid.ColumnDefinitions.Add(col2Definition);
            colGrid.ColumnDefinitions.Add(col3Definition);

            var col1Box = new BoxView();
            var col2Box = new BoxView();
            var col3Box = new BoxView();
            col1Box.SetBinding(VisualElement.BackgroundColorProperty, "Col1Colour");
            col2Box.SetBinding(VisualElement.BackgroundColorProperty, "Col2Colour");
            col3Box.SetBinding(VisualElement.BackgroundColorProperty, "Col3Colour");
            // Each box fills its own column, so the coloured segments follow the bound widths. The
            // 10-unit right padding keeps the bar off the cell's edge.
            colGrid.Children.Add(col1Box, 0, 0);
            colGrid.Children.Add(col2Box, 1, 0);
            colGrid.Children.Add(col3Box, 2, 0);
            // Column 3 is the narrowest star column, 0.2 of the shared width.
            contentGrid.Children.Add(colGrid, 3, 0);
            //End of Col indicator 

            // Divider
            var divider = new BoxView
            {
                HeightRequest = 1,
                VerticalOptions = LayoutOptions.End,
            };
            divider.SetBinding(VisualElement.BackgroundColorProperty, "DividerColour");
            // The divider is added without a row or column, so it lands in row 0, column 0. The
            // span stretches it across all four columns. With a height of 1 and VerticalOptions
            // End, it draws along the bottom edge of the row, over the other content.
            Grid.SetColumnSpan(divider, 4);
            contentGrid.Children.Add(divider);

            containerGrid.Children.Add(contentGrid, 0, 0);
            rootGrid.Children.Add(containerGrid);
            // Assigning View is what makes the list display this tree. The root grid's single star
            // column stretches the centred container to the cell's full width.
            View = rootGrid;
        }
    }
}
