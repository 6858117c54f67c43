/*
 * Builds a static FAQ page: a heading label above a body label, stacked vertically inside a padded
 * single-cell grid. The constructor stores the data manager and options, sets the title and
 * assigns the finished grid as the page content.
 */
using Bravatec.Xamarin.Forms;
using Bravatec.Xamarin.Forms.Menu;
using Xamarin.Forms;
using Xamarin.Forms.Maps;

namespace Bravatec.Xamarin.Shell
{
    public class PointsFAQ : MenuContainerPage
    {
        DataManager dataManager;
        Options Options;

        public PointsFAQ(DataManager dm, Options options)
            : base(false)
        {
            dataManager = dm;
            this.Options = options;

            this.Title = "FAQs";

            // 50 units of padding on every side. The single star row and column let the stack fill
            // the rest of the page.
            Grid g_Content = new Grid { Padding = 50 };
            g_Content.RowDefinitions.Add(new RowDefinition { Height = new GridLength(1, GridUnitType.Star) });
            g_Content.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });

            // The 25-unit spacing separates the heading from the body text.
            StackLayout sl_FAQ = new StackLayout
            {
                Orientation = StackOrientation.Vertical,
                Spacing = 25
            };

            // The labels set no font, colour or size, so they use the platform defaults rather
            // than Options.
            Label l_FAQHeading = new Label
            {
                Text = "Frequently Asked Questions"
            };

            // The body is a single label, so the text wraps within the padded width.
            Label l_FAQContent = new Label
            {
                Text = "Lorem ipsum dolor sit amet, consectetur adipiscing elit. Maecenas mollis odio ac facilisis pellentesque. Duis sed dolor urna. Aenean aliquam egestas ligula, sit amet pellentesque dui elementum sed. Integer sed lobortis dui, sed semper tellus. Fusce ut venenatis justo, id mattis tortor. Nam nec dui lectus. Phasellus placerat ante id volutpat blandit. Donec vel sapien et lectus tincidunt interdum vel id est.Integer pretium justo quis sapien semper, nec rutrum magna mattis.Quisque tincidunt sollicitudin ultricies.Aenean semper accumsan nunc,"
            };

            sl_FAQ.Children.Add(l_FAQHeading);
            sl_FAQ.Children.Add(l_FAQContent);

            // Cell 0,0 is the grid's only cell.
            g_Content.Children.Add(sl_FAQ, 0, 0);

            this.Content = g_Content;
        }
    }
}
