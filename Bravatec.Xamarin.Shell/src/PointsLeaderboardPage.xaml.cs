/*
 * Defines a list cell for one leaderboard row: rank, site name and total points in a three-column
 * grid, with a thin gray line under the row. The outer columns have fixed widths of 35 and 50
 * units and the site name fills the rest, so ranks and point totals line up from row to row.
 */
using Xamarin.Forms;

namespace Bravatec.Xamarin.Shell
{
    public class PointLeadersSiteView : ViewCell
    {
        public PointLeadersSiteView()
        {
            var grid = new Grid
            {
                Padding = new Thickness(10, 0, 10, 0)
            };

            grid.ColumnDefinitions.Add(new ColumnDefinition   {   Width = new GridLength(35)  });
            grid.ColumnDefinitions.Add(new ColumnDefinition   {   Width = new GridLength(1, GridUnitType.Star)  });
            grid.ColumnDefinitions.Add(new ColumnDefinition   {   Width = new GridLength(50)  });

            var lbl_Rank = new Label
            {
                FontSize = 17,               
                VerticalTextAlignment = TextAlignment.Center,
                HorizontalTextAlignment = TextAlignment.Start,
                FontAttributes = FontAttributes.Bold
                
            };          

            var lbl_Site = new Label
            {
                FontSize = 12,
                VerticalTextAlignment = TextAlignment.Center,
                HorizontalTextAlignment = TextAlignment.Center
                
            };

            var lbl_Points = new Label
            {
                VerticalTextAlignment = TextAlignment.Center,
                HorizontalTextAlignment = TextAlignment.End,
                FontAttributes = FontAttributes.Bold,
                FontSize = 17
            };

            grid.Children.Add(lbl_Rank, 0, 0);
            grid.Children.Add(lbl_Site, 1, 0);
            grid.Children.Add(lbl_Points, 2, 0);

            // The four numbers are left, right, top and bottom, so this line spans columns 0 to 2
            // in row 0. With a height of 1 and alignment to the row's end, it draws a separator
            // along the bottom edge.
            grid.Children.Add(new BoxView
            {
                HeightRequest = 1,
                BackgroundColor = Color.FromHex("CECECE"),
                VerticalOptions = LayoutOptions.End,
                HorizontalOptions = LayoutOptions.Fill
            }, 0,3, 0,1);        


            lbl_Rank.SetBinding(Label.TextProperty, "RankOrder");
            lbl_Site.SetBinding(Label.TextProperty, "Site_Name");
            lbl_Points.SetBinding(Label.TextProperty, "Total_Points");

            View = grid;
        }
       
    }
}
