using System.Collections.Generic;
using Xamarin.Forms;

namespace Bravatec.Xamarin.Forms.Menu
{
    /// <summary>
    /// Base page of the menu and of the screens opened from it.
    /// </summary>
    public class MenuContainerPage : ContentPage
    {
        #region Constructors

        /// <summary>
        /// A page without the menu's sidebar.
        /// </summary>
        public MenuContainerPage()
        {
        }

        /// <summary>
        /// A page; <paramref name="hasSidebar"/> tells whether it carries the menu's sidebar (the
        /// screens pass false; the menu page shows its own from its data).
        /// </summary>
        public MenuContainerPage(bool hasSidebar)
        {
        }

        #endregion

        #region Methods

        /// <summary>
        /// Sets a menu page up for the session from its data: title, navigation bar, background
        /// and sidebar entries. The look comes from the data, not from the options.
        /// </summary>
        public static void SetupPage(Menu menu, Options options, object menuData, DataManager dataManager)
        {
            Menu.DataManager = dataManager;
            menu.MenuData = (MenuData)menuData;
            menu.ShowPageSettings();
        }

        #endregion
    }
}
