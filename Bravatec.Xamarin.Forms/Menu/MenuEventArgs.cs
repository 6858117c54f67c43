using System;

namespace Bravatec.Xamarin.Forms.Menu
{
    /// <summary>
    /// Passed to a menu's pre-render, render-complete and appear handlers.
    /// </summary>
    public class MenuEventArgs : EventArgs
    {
        /// <summary>
        /// The menu page raising the event.
        /// </summary>
        public Menu Menu { get; set; }

        /// <summary>
        /// The session the menu works with.
        /// </summary>
        public DataManager DataManager { get; set; }
    }
}
