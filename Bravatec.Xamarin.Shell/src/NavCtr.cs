/*
 * Builds the app's root navigation by wrapping a menu page in its own NavigationPage with the
 * configured bar colors and making that the application's main page. A full garbage collection is
 * forced at startup and after each push and pop. Popping a video player disposes it, and popping a
 * course viewer refreshes the nearest course menu still on the stack.
 */
using System;
using System.Linq;
using Xamarin.Forms;
using Xamarin.Forms.Maps;

namespace Bravatec.Xamarin.Shell
{ //Our fixed navigation menu
    public class NavCtr : NavigationPage
    {
       public Bravatec.Xamarin.Forms.Menu.Menu m_Menu;
        public NavCtr(DataManager dataManager) 
        {
            var options = dataManager.Options;
            BarBackgroundColor = options.NavBarBackground;
            BarTextColor = options.NavBarText;


            m_Menu = new Bravatec.Xamarin.Forms.Menu.Menu(options.MenuData, dataManager);
            NavigationPage n_Page = new NavigationPage(m_Menu);
            n_Page.BarBackgroundColor = options.NavBarBackground;
            n_Page.BarTextColor = options.NavBarText;

            Application.Current.MainPage = n_Page;
            GC.Collect();

            n_Page.Pushed += (sender, e) => {
                GC.Collect();
            };
            n_Page.Popped += (sender, e) => {
                if (e.Page is VideoPlayer)
                {
                    (e.Page as VideoPlayer).Dispose();
                }
                else if (e.Page is CourseViewer)
                {
                    // NavigationStack lists pages from the root upward, so LastOrDefault picks the
                    // CoursesMenu closest to the top.
                    var parentCourse = n_Page.Navigation.NavigationStack.Where(w => w is CoursesMenu).Cast<CoursesMenu>().LastOrDefault();

                    if (parentCourse != null)
                        parentCourse.GetValidProducts();
                }
                GC.Collect();
            };
        } 
    }
}
