/*
 * Builds a page with a yellow SAVE button pinned to the bottom edge. A star row takes all the
 * height above a fixed 55-unit row that holds the button. The constructor stores the data manager
 * and options and uses the options only for the button's font.
 */
using Bravatec.Xamarin.Forms;
using Bravatec.Xamarin.Forms.Menu;
using Xamarin.Forms;
using Xamarin.Forms.Maps;

namespace Bravatec.Xamarin.Shell
{
    public class PointManager : MenuContainerPage
    {
        DataManager dataManager;
        Options Options;

        public PointManager(DataManager dm, Options options, PointsHub ph_Home)
            : base(false)
        {
            dataManager = dm;
            this.Options = options;

            Grid g_SaveButtonOuter = new Grid();
            g_SaveButtonOuter.RowDefinitions.Add(new RowDefinition { Height = new GridLength(1, GridUnitType.Star) });
            // A fixed 55-unit row, so the button height does not change with the page size.
            g_SaveButtonOuter.RowDefinitions.Add(new RowDefinition { Height = new GridLength(55, GridUnitType.Absolute) });

            Button btn_Save = new Button
            {
                FontFamily = this.Options.TextFamily,
                TextColor = Color.Black,
                BackgroundColor = Color.Yellow,
                Margin = 0,
                BorderWidth = 0,
                BorderRadius = 0,
                Text = "SAVE"
            };

            // Column 0, row 1 places the button in the fixed bottom row.
            g_SaveButtonOuter.Children.Add(btn_Save, 0, 1);
            this.Content = g_SaveButtonOuter;
        }
    }
}
