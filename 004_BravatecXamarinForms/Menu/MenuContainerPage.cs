using System;
using System.Collections.Generic;
using Xamarin.Forms;

namespace Bravatec.Xamarin.Forms.Menu
{
    /// <summary>
    /// Base page of the menu and of the screens opened from it.
    /// </summary>
    public class MenuContainerPage : ContentPage
    {
        #region Fields

        /// <summary>
        /// The event bookings of the current user that the page works with.
        /// </summary>
        public List<EventBooking> l_CurrentEventBooking = new List<EventBooking>();

        #endregion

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
        /// Scrolls the page's row of navigation buttons so the current one shows on a screen of
        /// the given width. Pages with such a row hide this with their own; a page without one
        /// has nothing to scroll.
        /// </summary>
        public void ScrollNavButtonIntoView(double deviceWidth)
        {
        }

        /// <summary>
        /// Sets a menu page up from its data: the session, title, navigation bar, background and
        /// the sidebar entries (as toolbar items). The look comes from the data, not from the
        /// options.
        /// </summary>
        public static void SetupPage(Menu menu, Options options, object menuData, DataManager dataManager)
        {
            Menu.DataManager = dataManager;
            var md_Data = (MenuData)menuData;

            menu.Title = md_Data.HideNavigationTitles ? "" : md_Data.Title;
            NavigationPage.SetHasNavigationBar(menu, md_Data.HasNavigationBar);
            menu.BackgroundColor = md_Data.BackgroundColor;
            menu.BackgroundImageSource = md_Data.BackgroundImage;

            menu.ToolbarItems.Clear();
            if (md_Data.SidebarData != null && md_Data.SidebarData.Items != null)
            {
                foreach (var msi_Item in md_Data.SidebarData.Items)
                {
                    menu.ToolbarItems.Add(new ToolbarItem(msi_Item.Title, null, () =>
                    {
                        foreach (EventHandler eh_Click in msi_Item.ButtonClickEvents)
                        {
                            eh_Click(msi_Item, EventArgs.Empty);
                        }
                    }, ToolbarItemOrder.Secondary));
                }
            }
        }

        #endregion
    }
}
