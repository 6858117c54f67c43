/*
 * Builds one row of a ranked list: a rank, a small picture, a name, a site and a points total,
 * laid out in the five columns of a single-row grid with a thin grey line along the bottom. Each
 * element gets its value by data binding to a named property of the cell's binding context.
 */
using Xamarin.Forms;

namespace Bravatec.Xamarin.Shell
{
	public class PointLeadersView : ViewCell
	{
		public PointLeadersView ()
		{

			Grid g = new Grid {
				Padding = new Thickness (10, 0, 10, 0)
			};
			// The three fixed columns (35, 30 and 50 units) hold the rank, picture and points. The
			// two star columns split the remaining width equally between name and site.
			g.ColumnDefinitions.Add (new ColumnDefinition { Width = new GridLength (35, GridUnitType.Absolute) });
			g.ColumnDefinitions.Add (new ColumnDefinition { Width = new GridLength (30, GridUnitType.Absolute) });
			g.ColumnDefinitions.Add (new ColumnDefinition { Width = new GridLength (1, GridUnitType.Star) });
			g.ColumnDefinitions.Add (new ColumnDefinition { Width = new GridLength (1, GridUnitType.Star) });
			g.ColumnDefinitions.Add (new ColumnDefinition { Width = new GridLength (50, GridUnitType.Absolute) });
			Label lbl = new Label{ FontSize = 17, VerticalTextAlignment = TextAlignment.Center, HorizontalTextAlignment = TextAlignment.Start, FontAttributes = FontAttributes.Bold };
			Image img = new Image{ HeightRequest = 28, WidthRequest = 28, Aspect = Aspect.AspectFit };
			Label name = new Label {FontSize = 15,  VerticalTextAlignment = TextAlignment.Center, HorizontalTextAlignment = TextAlignment.Start, FontAttributes = FontAttributes.Bold };
			Label site = new Label{ FontSize = 12, VerticalTextAlignment = TextAlignment.Center, HorizontalTextAlignment = TextAlignment.Center };
			Label points = new Label { VerticalTextAlignment = TextAlignment.Center, HorizontalTextAlignment = TextAlignment.End, FontAttributes = FontAttributes.Bold, FontSize = 17 };


			g.Children.Add (lbl, 0, 0);
			g.Children.Add (img, 1, 0);
			g.Children.Add (name, 2, 0);
			g.Children.Add (site, 3, 0);
			g.Children.Add (points, 4, 0);
			// Spans columns 0 through 4 of row 0. The bottom alignment and 1-unit height draw it
			// as a separator along the row's lower edge.
			g.Children.Add (
				new BoxView { 
					HeightRequest = 1,
					BackgroundColor = Color.FromHex("CECECE"),
					VerticalOptions = LayoutOptions.End,
					HorizontalOptions = LayoutOptions.Fill
				}, 0, 5, 0, 1);



			// Bindings use property names as strings, so a mismatched name leaves its element
			// empty rather than failing to compile.
			lbl.SetBinding (Label.TextProperty, "RankOrder");
			img.SetBinding (Image.SourceProperty, "ProfilePic");
			name.SetBinding (Label.TextProperty, "FullName");
			site.SetBinding (Label.TextProperty, "Site_Name");
			points.SetBinding (Label.TextProperty, "Total_Points");

			// The grid becomes the content the list displays for this cell.
			View = g;
		}
	}
}
