namespace Bravatec.Xamarin.Shell.Menu
{
    /// <summary>
    /// Two-column menu drawn over the brand's butterfly template: the tiles, header and footer of
    /// TwoGridLayout, with Options.ButterflyTemplate as the menu's background image.
    /// </summary>
    public class TwoGridButterfly : TwoGridLayout
    {
        /// <summary>
        /// Builds the two-column menu for the options; without a butterfly template it keeps
        /// TwoGridLayout's background.
        /// </summary>
        public TwoGridButterfly(Options options) : base(options)
        {
            if (options.ButterflyTemplate != null)
            {
                BackgroundImage = options.ButterflyTemplate;
            }
        }
    }
}
