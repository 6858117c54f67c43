/*
 * Defines a list cell that shows one points entry as a single row: a picture on the left, a name
 * above a point type in the middle, and a value followed by the fixed word "miles" on the right.
 * The constructor builds the controls and places them in a three-column grid. It then binds the
 * controls to properties of whatever item the cell is given as its binding context, and hands the
 * grid to the cell as its view.
 */
using Xamarin.Forms;

namespace Bravatec.Xamarin.Shell.Pages
{
    public class PointActivityView : ViewCell
    {
        public PointActivityView()
        {
            var grid = new Grid
            {
                Padding = new Thickness(10, 0, 10, 0)
            };

            // The outer columns size to their content and the middle one takes whatever width is
            // left, so the name text gets the space between the picture and the value.
            grid.ColumnDefinitions.Add(new ColumnDefinition
            {
                Width = new GridLength(1, GridUnitType.Auto)
            });

            grid.ColumnDefinitions.Add(new ColumnDefinition
            {
                Width = new GridLength(1, GridUnitType.Star)
            });

            grid.ColumnDefinitions.Add(new ColumnDefinition
            {
                Width = new GridLength(1, GridUnitType.Auto)  
            });

            //image
            var image = new Image
            {
                HorizontalOptions = LayoutOptions.Start,
                VerticalOptions =  LayoutOptions.Center,
                Source = ImageSource.FromResource("Bravatec.Xamarin.Shell.Images.PointsSystem.profileimage.png")
            };

            //inner
            var lbl_UserName = new Label
            {
                TextColor = Color.FromHex("3ACBB0"),
                FontSize = 16,
                FontAttributes = FontAttributes.Bold
            };

            var lbl_PointType = new Label
            {
                FontSize = 12
            };

            var innerStack = new StackLayout
            {
                VerticalOptions = LayoutOptions.Center,
                HorizontalOptions = LayoutOptions.Start,
                Orientation = StackOrientation.Vertical,
                Children = {lbl_UserName, lbl_PointType}
                
            };

            //end
            var number = new Label
            {
                FontSize = 20,
                VerticalTextAlignment = TextAlignment.Center,
                HorizontalTextAlignment = TextAlignment.End,
                FontAttributes = FontAttributes.Bold
            };

            var text = new Label
            {
                FontSize = 16,
                VerticalTextAlignment = TextAlignment.Center,
                HorizontalTextAlignment = TextAlignment.End,
                Text = "miles"
            };

            var endStack = new StackLayout
            {
                HorizontalOptions = LayoutOptions.End,
                VerticalOptions = LayoutOptions.Center,
                Orientation = StackOrientation.Horizontal,
                Children = {number, text}
            };

            // Grid.Children.Add takes the column first and then the row, so all three parts share
            // row 0.
            grid.Children.Add(image, 0, 0);
            grid.Children.Add(innerStack, 1, 0);
            grid.Children.Add(endStack, 2, 0);

            //bind
            image.SetBinding(Image.SourceProperty, new Binding("ProfilePic"));
            // These string paths are looked up on the cell's binding context once it is set, so
            // the item type must expose properties with exactly these names.
            lbl_UserName.SetBinding(Label.TextProperty, "UserName");
            lbl_PointType.SetBinding(Label.TextProperty, "PointType");
            number.SetBinding(Label.TextProperty, "PointValue");

            View = grid;
        }
    }
}
