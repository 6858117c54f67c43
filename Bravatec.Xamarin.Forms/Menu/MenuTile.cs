using System;
using System.Collections.Generic;
using Xamarin.Forms;

namespace Bravatec.Xamarin.Forms.Menu
{
    /// <summary>
    /// One tile of a menu: its content, its size in grid cells, what a tap runs and its
    /// notification bubble.
    /// </summary>
    public class MenuTile
    {
        #region Content

        /// <summary>
        /// The view shown in the tile's cells.
        /// </summary>
        public View Content { get; set; }

        /// <summary>
        /// Names the tile; notification bubbles whose Description contains it belong to the tile.
        /// </summary>
        public string Token { get; set; }

        /// <summary>
        /// Number of grid columns the tile spans.
        /// </summary>
        public int Width { get; set; } = 1;

        /// <summary>
        /// Number of grid rows the tile spans.
        /// </summary>
        public int Height { get; set; } = 1;

        /// <summary>
        /// Whether the tile's content scrolls.
        /// </summary>
        public bool CanScroll { get; set; }

        #endregion

        #region Visibility

        /// <summary>
        /// A tile that is not visible is left out of the rendered menu.
        /// </summary>
        public bool IsVisible { get; set; }

        /// <summary>
        /// Delegates the menu asks before rendering the tile: "visibility" must not answer false,
        /// and "configOverride" answering true shows a tile whatever its generic configuration says.
        /// </summary>
        public Dictionary<string, BooleanDelegate> Actions { get; set; }

        /// <summary>
        /// Generic configuration key that switches the tile on for the user (value "1"); null
        /// means the tile needs no configuration.
        /// </summary>
        public int? GenericConfigKey { get; set; }

        /// <summary>
        /// Generic configuration key for the tile's position.
        /// </summary>
        public int? PositionConfigKey { get; set; }

        #endregion

        #region Button

        /// <summary>
        /// Whether a tap on the tile runs its ButtonClickEvents.
        /// </summary>
        public bool IsButton { get; set; }

        /// <summary>
        /// Handlers run, in order, when the tile is tapped.
        /// </summary>
        public List<EventHandler> ButtonClickEvents { get; set; } = new List<EventHandler>();

        #endregion

        #region Notifications

        /// <summary>
        /// Whether the tile takes notification bubble counts.
        /// </summary>
        public bool DisplayNotifications { get; set; }

        /// <summary>
        /// The view inside the tile's content that shows the bubble count.
        /// </summary>
        public View NotificationView { get; set; }

        /// <summary>
        /// Called with the notification bubbles that belong to the tile.
        /// </summary>
        public Action<List<NotificationBubble>> UpdateNotification { get; set; }

        #endregion
    }
}
