using Bravatec.Xamarin.Forms;
using Bravatec.Xamarin.Forms.Menu;
using Xamarin.Forms;

namespace Bravatec.Xamarin.Shell.Menu
{
    /// <summary>
    /// PrilevioLayout is the last value, so its position stays fixed only as long as members are
    /// added after it.
    /// </summary>
    public enum MenuLayouts { TwoGrid, ThreeGrid, ThreeGridCircle, TwoGridSeperator, TwoGridButterfly, PrilevioLayout }
}
