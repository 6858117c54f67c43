/*
 * Fetches the shared menu DataManager as this assembly's DataManager type, and turns any exception
 * while reading or casting it into null, which callers must check.
 */
using Bravatec.Xamarin.Forms;
using Bravatec.Xamarin.Forms.Menu;
using PCLStorage;
using Xamarin.Forms;
namespace Bravatec.Xamarin.Shell
{
    public class HelperMethods : Bravatec.Xamarin.Forms.HelperMethods
    {
        public static DataManager GetDataManager()
        {
            try
            {
                return (DataManager)Bravatec.Xamarin.Forms.Menu.Menu.DataManager;
            }
            catch
            {
                return null;
            }
        }
    }
}
