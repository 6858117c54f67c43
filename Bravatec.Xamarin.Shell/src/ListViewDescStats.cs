/*
 * Builds two list cells in code, each a two-column grid with text on the left, a four-segment
 * coloured bar on the right and a one-unit divider along the bottom. After construction every
 * colour, text and segment width comes from bindings to the row's BindingContext. The item object
 * must therefore expose the bound names: BackgroundColour, NameText, TextColour, Col1Colour to
 * Col4Colour, Col1Width to Col4Width and DividerColour, plus Position for the first cell. The two
 * cells differ only in that the second has no italic position line.
 */
using Xamarin.Forms;
using FFImageLoading.Forms;

namespace Bravatec.Xamarin.Shell
{
    /// <summary>
    /// Cell with a name line and an italic position line stacked on the left of the bar.
    /// </summary>
    public class ListViewDescStats : ViewCell
    {
        public ListViewDescStats()
        {
			//Instantiate the items within the cell
			Grid containerGrid = new Grid {
				Padding = new Thickness(10,0,0,0),
				RowSpacing = 0,
				ColumnSpacing = 10
			};
			// The row's background follows the item's BackgroundColour. BackgroundColorProperty is
			// the inherited VisualElement property, so it applies to the Grid as well.
			containerGrid.SetBinding(BoxView.BackgroundColorProperty, "BackgroundColour");
			// A ColumnDefinition defaults to a 1* width, so the two columns split the row equally
			// after the 10-unit left padding and 10-unit spacing.
			containerGrid.ColumnDefinitions.Add(new ColumnDefinition());
			containerGrid.ColumnDefinitions.Add(new ColumnDefinition());

			StackLayout descStackLayout = new StackLayout { Orientation = StackOrientation.Vertical, Spacing = 3 };
			descStackLayout.VerticalOptions = LayoutOptions.Center;
			descStackLayout.HorizontalOptions = LayoutOptions.Start;
			Label nameLabel = new Label {
				TextColor = Color.FromHex ("666666"),
				FontSize = 14,
				VerticalOptions = LayoutOptions.Center
			};
			nameLabel.SetBinding (Label.TextProperty, "NameText");
			nameLabel.SetBinding (Label.TextColorProperty, "TextColour");
			descStackLayout.Children.Add (nameLabel);
			Label posLabel = new Label {
				TextColor = Color.FromHex ("666666"),
				FontSize = 11,
				FontAttributes = FontAttributes.Italic,
				VerticalOptions = LayoutOptions.Center
			};
			posLabel.SetBinding (Label.TextProperty, "Position");
			posLabel.SetBinding (Label.TextColorProperty, "TextColour");
			descStackLayout.Children.Add (posLabel);
			// Added without a position, so the stack sits in row 0, column 0.
			containerGrid.Children.Add (descStackLayout);

			// The bar is 14 units tall and centred vertically, with 10 units of right padding so
			// it stops short of the row's edge.
			Grid pointsGridLayout = new Grid {
				HeightRequest = 14,
				VerticalOptions = LayoutOptions.Center,
				Padding = new Thickness(0,0,10,0),
				RowSpacing = 0,
				ColumnSpacing = 0,
				ColumnDefinitions = {
					new ColumnDefinition(),
					new ColumnDefinition(),
					new ColumnDefinition(),
					new ColumnDefinition()
				}
			};
			// Each BoxView fills its own column. Children keeps insertion order, which is what
			// lets the indexed lookups below pair child 0 with Col1Colour and so on.
			pointsGridLayout.Children.Add (new BoxView (), 0, 0);
			pointsGridLayout.Children.Add (new BoxView (), 1, 0);
			pointsGridLayout.Children.Add (new BoxView (), 2, 0);
			pointsGridLayout.Children.Add (new BoxView (), 3, 0);
			pointsGridLayout.Children [0].SetBinding (BoxView.BackgroundColorProperty, "Col1Colour");
			pointsGridLayout.Children [1].SetBinding (BoxView.BackgroundColorProperty, "Col2Colour");
			pointsGridLayout.Children [2].SetBinding (BoxView.BackgroundColorProperty, "Col3Colour");
			pointsGridLayout.Children [3].SetBinding (BoxView.BackgroundColorProperty, "Col4Colour");
			// Segment widths come from the item, so the bar's proportions are data-driven: with
			// star widths 3, 1, 0 and 0, the first segment takes three quarters of the bar, the
			// second one quarter, and the last two collapse to nothing.
			pointsGridLayout.ColumnDefinitions [0].SetBinding (ColumnDefinition.WidthProperty, "Col1Width");
			pointsGridLayout.ColumnDefinitions [1].SetBinding (ColumnDefinition.WidthProperty, "Col2Width");
			pointsGridLayout.ColumnDefinitions [2].SetBinding (ColumnDefinition.WidthProperty, "Col3Width");
			pointsGridLayout.ColumnDefinitions [3].SetBinding (ColumnDefinition.WidthProperty, "Col4Width");
			containerGrid.Children.Add (pointsGridLayout, 1, 0);
			// A height of 1 with End alignment pins the divider to the bottom of the single row.
			// Spanning both columns draws it under the text and the bar alike, overlapping them
			// rather than pushing them up.
			BoxView dividerBoxView = new BoxView { HeightRequest = 1, VerticalOptions = LayoutOptions.End };
			dividerBoxView.SetBinding (BoxView.BackgroundColorProperty, "DividerColour");
			Grid.SetColumnSpan (dividerBoxView, 2);
			containerGrid.Children.Add (dividerBoxView);

			//Return the assembled Cell
			View = containerGrid;
        }

    }

	/// <summary>
	/// Same layout as ListViewDescStats but with only the name line on the left, so changes to the
	/// shared parts, such as the bar bindings, belong in both.
	/// </summary>
	public class ListViewSiteStats : ViewCell
	{
		public ListViewSiteStats()
		{
			//Instantiate the items within the cell
			Grid containerGrid = new Grid {
				Padding = new Thickness(10,0,0,0),
				RowSpacing = 0,
				ColumnSpacing = 10
			};
			containerGrid.SetBinding(BoxView.BackgroundColorProperty, "BackgroundColour");
			containerGrid.ColumnDefinitions.Add(new ColumnDefinition());
			containerGrid.ColumnDefinitions.Add(new ColumnDefinition());

			StackLayout descStackLayout = new StackLayout { Orientation = StackOrientation.Vertical, Spacing = 3 };
			descStackLayout.VerticalOptions = LayoutOptions.Center;
			descStackLayout.HorizontalOptions = LayoutOptions.Start;
			Label nameLabel = new Label {
				TextColor = Color.FromHex ("666666"),
				FontSize = 14,
				VerticalOptions = LayoutOptions.Center
			};
			nameLabel.SetBinding (Label.TextProperty, "NameText");
			nameLabel.SetBinding (Label.TextColorProperty, "TextColour");
			descStackLayout.Children.Add (nameLabel);
			containerGrid.Children.Add (descStackLayout);

			Grid pointsGridLayout = new Grid {
				HeightRequest = 14,
				VerticalOptions = LayoutOptions.Center,
				Padding = new Thickness(0,0,10,0),
				RowSpacing = 0,
				ColumnSpacing = 0,
				ColumnDefinitions = {
					new ColumnDefinition(),
					new ColumnDefinition(),
					new ColumnDefinition(),
					new ColumnDefinition()
				}
			};
			pointsGridLayout.Children.Add (new BoxView (), 0, 0);
			pointsGridLayout.Children.Add (new BoxView (), 1, 0);
			pointsGridLayout.Children.Add (new BoxView (), 2, 0);
			pointsGridLayout.Children.Add (new BoxView (), 3, 0);
			pointsGridLayout.Children [0].SetBinding (BoxView.BackgroundColorProperty, "Col1Colour");
			pointsGridLayout.Children [1].SetBinding (BoxView.BackgroundColorProperty, "Col2Colour");
			pointsGridLayout.Children [2].SetBinding (BoxView.BackgroundColorProperty, "Col3Colour");
			pointsGridLayout.Children [3].SetBinding (BoxView.BackgroundColorProperty, "Col4Colour");
			pointsGridLayout.ColumnDefinitions [0].SetBinding (ColumnDefinition.WidthProperty, "Col1Width");
			pointsGridLayout.ColumnDefinitions [1].SetBinding (ColumnDefinition.WidthProperty, "Col2Width");
			pointsGridLayout.ColumnDefinitions [2].SetBinding (ColumnDefinition.WidthProperty, "Col3Width");
			pointsGridLayout.ColumnDefinitions [3].SetBinding (ColumnDefinition.WidthProperty, "Col4Width");
			containerGrid.Children.Add (pointsGridLayout, 1, 0);
			BoxView dividerBoxView = new BoxView { HeightRequest = 1, VerticalOptions = LayoutOptions.End };
			dividerBoxView.SetBinding (BoxView.BackgroundColorProperty, "DividerColour");
			Grid.SetColumnSpan (dividerBoxView, 2);
			containerGrid.Children.Add (dividerBoxView);

			//Return the assembled Cell
			View = containerGrid;
		}
	}
}
