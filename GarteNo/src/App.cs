using System;
using Bravatec.Xamarin.Shell.Menu;
using Xamarin.Forms;

namespace GarteNo
{
    /// <summary>
    /// The GarteNo application. Its first page is the one the default settings choose (the Landing
    /// page, then Login); after a long pause it starts again from there.
    /// </summary>
    public class App : Application
    {
        #region Fields
        private DateTime d_LastActive = DateTime.Now;
        #endregion

        #region Constructors
        /// <summary>
        /// Starts the app on its first page.
        /// </summary>
        public App()
        {
            Launch();
        }
        #endregion

        #region Lifecycle
        protected override void OnSleep()
        {
            d_LastActive = DateTime.Now;
        }

        protected override void OnResume()
        {
            BaseMenuData.HandleResume(d_LastActive, Launch);
        }
        #endregion

        #region Methods
        /// <summary>
        /// Shows the first page that the default settings build.
        /// </summary>
        private void Launch()
        {
            BaseMenuData.Logout(new Default_Settings());
        }
        #endregion
    }
}
