/*
 * Builds a static "Stamp Summary" page that shows a locked achievement. The screen is split into
 * two equal halves. The top half layers a padlock image over a stretched gift-backing image. The
 * bottom half is a padded grid with a 1:6:1 column split that holds no children. Everything is
 * built in the constructor, and no event handlers are attached.
 */
using Bravatec.Xamarin.Forms;
using Bravatec.Xamarin.Forms.Menu;
using Xamarin.Forms;
using Xamarin.Forms.Maps;

namespace Bravatec.Xamarin.Shell
{
    public class AchievementIndividual : MenuContainerPage
    {
        DataManager dataManager;
        Options Options;

        public AchievementIndividual(DataManager dm, Options options) : base(false)
        {
            this.Title = "Stamp Summary";
            dataManager = dm;
            this.Options = options;

            // Two equal star rows, so the achievement art takes the top half of the page and the
            // details grid takes the bottom half.
            Grid g_Outer = new Grid();
            g_Outer.RowDefinitions.Add(new RowDefinition { Height = new GridLength(1, GridUnitType.Star) });
            g_Outer.RowDefinitions.Add(new RowDefinition { Height = new GridLength(1, GridUnitType.Star) });

            Grid g_Achievement = new Grid();
            g_Achievement.RowDefinitions.Add(new RowDefinition { Height = new GridLength(1, GridUnitType.Auto)});
            // The columns split the width 0.2 : 0.6 : 0.2. On a 400-unit-wide page that gives 80,
            // 240 and 80, so the padlock sits in the middle 240.
            g_Achievement.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(0.2, GridUnitType.Star) });
            g_Achievement.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(0.6, GridUnitType.Star) });
            g_Achievement.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(0.2, GridUnitType.Star) });

            Image i_PrizeBacking = new Image { Source = ImageSource.FromResource("Bravatec.Xamarin.Shell.Images.PointsSystem.giftbacking.png"), Aspect = Aspect.Fill };
            Image i_PadLock = new Image { VerticalOptions = LayoutOptions.Center, HorizontalOptions = LayoutOptions.Center, Source = ImageSource.FromResource("Bravatec.Xamarin.Shell.Images.PointsSystem.stamp_lock.png"), Aspect = Aspect.AspectFit };

            g_Achievement.Children.Add(i_PrizeBacking, 0, 0);
            // Row 1 lies beyond the single row defined above, so the grid supplies that row itself
            // when the padlock is placed there.
            g_Achievement.Children.Add(i_PadLock, 1, 1);


            // These spans, set after the Add calls, stretch the backing over all three columns and
            // rows 0 to 2. That puts it behind the padlock cell rather than only in the top-left
            // cell.
            Grid.SetColumnSpan(i_PrizeBacking, 3);
            Grid.SetRowSpan(i_PrizeBacking, 3);

            // The 20-unit top and bottom padding leaves space between the two halves and the page
            // bottom. The 1:6:1 columns give the middle column three quarters of the width.
            Grid g_AchievementDets = new Grid { Padding = new Thickness(0, 20, 0, 20) };
            g_AchievementDets.RowDefinitions.Add(new RowDefinition { Height = new GridLength(1, GridUnitType.Star) });
            g_AchievementDets.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
            g_AchievementDets.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(6, GridUnitType.Star) });
            g_AchievementDets.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });

            Label l_Achievement = new Label
            {
                Text = "COMPLETED INDUCTION",
                TextColor = Color.Black,
                FontSize = 32,
                HorizontalTextAlignment = TextAlignment.Center,
                VerticalTextAlignment = TextAlignment.Center
            };

            Label l_Acv2 = new Label
            {
                Text = "Locked",
                TextColor = Color.Black,
                FontSize = 18,
                HorizontalTextAlignment = TextAlignment.Center,
                VerticalTextAlignment = TextAlignment.Center
            };


            // The art goes in row 0 and the details grid in row 1 of the outer grid.
            g_Outer.Children.Add(g_Achievement, 0, 0);
            g_Outer.Children.Add(g_AchievementDets, 0, 1);

            this.Content = g_Outer;
        }
    }
}
