/*
 * Builds a completion page from the shared DataManager's styling options and a caller-supplied
 * note naming what was finished. The constructor stacks an embedded image, a heading, a message
 * and an OK button in a single-column, five-row grid. b_Bespoke is set once from the multi-user
 * id, and it both shortens the message and changes how far the OK button navigates back.
 */
using System;
using Xamarin.Forms;
using Bravatec.Xamarin.Forms;
using Bravatec.Xamarin.Shell;

namespace Bravatec.Xamarin.Shell
{
    public class Congratulations : ContentPage
    {
        /// <summary>
        /// Stays false unless the multi-user id equals 34147. The click handler reads it when the
        /// button is pressed, not when the handler is attached.
        /// </summary>
        private Boolean b_Bespoke;

        public Congratulations(DataManager dm, String s_Note)
        {
            if (dm.MultiUser.MultiId == 34147)
            {
                b_Bespoke = true;
            }

            Grid homeView = new Grid()
            {
                BackgroundColor = dm.Options.PageBackground
            };
            // Row 0 is a fixed 5-unit spacer, and the four star rows split the remaining height
            // 3:1:1:1. For example, 600 units left gives the image row 300 and each text or button
            // row 100.
            homeView.RowDefinitions.Add(new RowDefinition { Height = new GridLength(5, GridUnitType.Absolute) });
            homeView.RowDefinitions.Add(new RowDefinition { Height = new GridLength(3, GridUnitType.Star) });
            homeView.RowDefinitions.Add(new RowDefinition { Height = new GridLength(1, GridUnitType.Star) });
            homeView.RowDefinitions.Add(new RowDefinition { Height = new GridLength(1, GridUnitType.Star) });
            homeView.RowDefinitions.Add(new RowDefinition { Height = new GridLength(1, GridUnitType.Star) });

            CachedImageExtended congrats = new CachedImageExtended();
            congrats.Source = ImageSource.FromResource("Bravatec.Xamarin.Shell.Images.congrats.png");
            congrats.Aspect = Aspect.AspectFit;
            // Children.Add(view, column, row) places the image in column 0, row 1, which is the
            // largest star row.
            homeView.Children.Add(congrats, 0, 1);

            Label lb_CongratulationsText = new Label()
            {
                Text = "Congratulations!",
                FontSize = dm.Options.LargeTextSize + 6,
                TextColor = dm.Options.DarkText,
                HorizontalOptions = LayoutOptions.Center,
                VerticalOptions = LayoutOptions.Center,
                FontFamily = dm.Options.TextFamily,
                Margin = new Thickness(10, 0)
            };
            // The heading is six points larger than LargeTextSize and sits alone in row 2.
            homeView.Children.Add(lb_CongratulationsText, 0, 2);

            Label lb_text = new Label()
            {
                Text = "Congratulations for completing the " + s_Note + "\n\nYou can now progress to the next stage.",
                FontSize = dm.Options.LargeTextSize,
                TextColor = dm.Options.DarkText,
                HorizontalOptions = LayoutOptions.Center,
                VerticalOptions = LayoutOptions.Center,
                FontFamily = dm.Options.TextFamily,
                HorizontalTextAlignment = TextAlignment.Center
            };
            // For the matching id, the text set above is replaced and the "next stage" sentence is
            // dropped. For example, s_Note "module" gives "You have completed the module".
            if (b_Bespoke)
            {
                lb_text.Text = "You have completed the " + s_Note;
            }
            homeView.Children.Add(lb_text, 0, 3);

            BackgroundButton OkButton = new BackgroundButton
            {
                FontFamily = dm.Options.TextFamily,
                FontSize = dm.Options.SmallTextSize,
                Text = "OK",
                BackgroundColor = dm.Options.ButtonBackground,
                TextColor = dm.Options.ButtonText,
                BorderRadius = dm.Options.MainButtonBorders,
                HorizontalOptions = LayoutOptions.Center,
                VerticalOptions = LayoutOptions.Center,
                WidthRequest = 100
            };

            homeView.Children.Add(OkButton, 0, 4);

            // PopAsync goes back one page, to whatever pushed this one, while PopToRootAsync
            // discards the whole stack down to the root. Neither task is awaited, so the handler
            // returns before navigation completes.
            OkButton.Clicked += (object sender, EventArgs e) =>
            {
                if (b_Bespoke)
                {
                    Navigation.PopAsync();
                }
                else
                {
                    Navigation.PopToRootAsync();
                }
            };
            Content = homeView;
        }
    }
}
