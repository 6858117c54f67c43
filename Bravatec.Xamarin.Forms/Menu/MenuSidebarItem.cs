using System;
using System.Collections.Generic;
using Xamarin.Forms;

namespace Bravatec.Xamarin.Forms.Menu
{
    /// <summary>
    /// One navigation entry of a menu's sidebar.
    /// </summary>
    public class MenuSidebarItem
    {
        /// <summary>
        /// Text of the entry.
        /// </summary>
        public string Title { get; set; }

        /// <summary>
        /// Names the entry (the token of the tile it stands for).
        /// </summary>
        public string Token { get; set; }

        /// <summary>
        /// Handlers run, in order, when the entry is chosen.
        /// </summary>
        public List<EventHandler> ButtonClickEvents { get; set; }

        /// <summary>
        /// Height of the divider below the entry.
        /// </summary>
        public GridLength DividerRow { get; set; }
    }
}
