/*
 * Maps a MenuLayouts value to a new layout object built from the same Options, returned as
 * MenuData; any value without a case yields null, so callers must check the result.
 */
using Bravatec.Xamarin.Forms.Menu;

namespace Bravatec.Xamarin.Shell.Menu
{
    public static class MenuLayout
    {
        public static MenuData Generate(MenuLayouts layout, Options options)
        {
            switch (layout)
            {
                case MenuLayouts.TwoGrid:
                    return new TwoGridLayout(options);
                case MenuLayouts.ThreeGrid:
                    return new ThreeGridLayout(options);
                case MenuLayouts.ThreeGridCircle:
                    return new ThreeGridCircleLayout(options);
                case MenuLayouts.TwoGridSeperator:
                    return new TwoGridSeperator(options);
                case MenuLayouts.TwoGridButterfly:
                    return new TwoGridButterfly(options);
                case MenuLayouts.PrilevioLayout:
                    return new PrilevioLayout(options);

            }

            // Reached for any layout value not listed above, including values outside the enum.
            return null;
        }
    }
}
