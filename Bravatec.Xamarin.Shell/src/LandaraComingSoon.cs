/*
 * Builds a full-screen placeholder page from images in the passed Options: a background scaled to
 * fill sits under a grid that centres a second, aspect-fitted image. All of the setup happens in
 * the constructor, which passes false to the MenuContainerPage base and keeps the DataManager and
 * Options in fields.
 */
using Xamarin.Forms;

namespace Bravatec.Xamarin.Shell
{
    public class LandaraComingSoon : Bravatec.Xamarin.Forms.Menu.MenuContainerPage
    {
        private DataManager dataManager;
        private Options options;

        public LandaraComingSoon(DataManager dm, Options option) : base(false)
        {
            dataManager = dm;
            options = option;

            Grid Parent = new Grid() { Margin = 0, Padding = 0 };

            //Large Image
            Image Large = new Image
            {
                Aspect = Aspect.AspectFill,
                Margin = 0,
                Source = option.ComingSoonBGImage
            };

            if (Device.Idiom == TargetIdiom.Tablet)
            {
                Large.Source = option.ComingSoonBGImage;
            }

            //2nd parent
            var Child1 = new Grid() { Margin = 0, Padding = 0 };
            var Comingsoon = new Image()
            {
                Aspect = Aspect.AspectFit,
                Margin = 0,
                VerticalOptions = LayoutOptions.CenterAndExpand,
                HorizontalOptions = LayoutOptions.CenterAndExpand,
                Source = option.ComingSoonImage
            };
            if (Device.Idiom == TargetIdiom.Tablet)
            {
                Comingsoon.Source = option.ComingSoonImage;
            }

            // Both grids share cell 0,0, so Child1, which is added later, draws its centred image
            // on top of the background.
            Parent.Children.Add(Large, 0, 0);
            Parent.Children.Add(Child1, 0, 0);

            Child1.Children.Add(Comingsoon, 0, 0);

            Content = Parent;
        }
    }
}
