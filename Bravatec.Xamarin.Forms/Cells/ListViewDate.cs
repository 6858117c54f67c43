using Xamarin.Forms;

namespace Bravatec.Xamarin.Forms
{
    /// <summary>
    /// List row of an event date: the item's Day over its StartDate (town and time), with its
    /// CurrentEventStatus image at the end. (The rows' Location reads an EventLocation that the
    /// lists never set when they draw, so it isn't shown.)
    /// </summary>
    public class ListViewDate : ViewCell
    {
        /// <summary>Builds the row and binds it to the item.</summary>
        public ListViewDate()
        {
            Grid g_Row = new Grid { Padding = new Thickness(8, 4), ColumnSpacing = 6, RowSpacing = 0 };
            ColumnDefinition cd_Spacing = new ColumnDefinition();
            cd_Spacing.SetBinding(ColumnDefinition.WidthProperty, "Spacing");
            g_Row.ColumnDefinitions.Add(cd_Spacing);
            g_Row.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Star });
            g_Row.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });

            StackLayout sl_Text = new StackLayout { Spacing = 2, VerticalOptions = LayoutOptions.Center };
            sl_Text.Children.Add(CellParts.BoundLabel("Day", 14));
            sl_Text.Children.Add(CellParts.BoundLabel("StartDate", 11));
            g_Row.Children.Add(sl_Text, 1, 0);

            Image img_Status = new Image { WidthRequest = 24, HeightRequest = 24, VerticalOptions = LayoutOptions.Center };
            img_Status.SetBinding(Image.SourceProperty, "CurrentEventStatus");
            g_Row.Children.Add(img_Status, 2, 0);

            View = CellParts.Framed(g_Row);
        }
    }
}
