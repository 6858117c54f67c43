using System.Collections.Generic;

namespace Bravatec.Xamarin.Forms.Menu
{
    /// <summary>
    /// The navigation entries a menu shows at the top right of its page.
    /// </summary>
    public class MenuSidebarData
    {
        /// <summary>
        /// The entries, in order.
        /// </summary>
        public List<MenuSidebarItem> Items { get; set; }
    }
}
