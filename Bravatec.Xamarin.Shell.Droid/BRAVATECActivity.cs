using Android.OS;
using Plugin.Media;
using Plugin.Media.Abstractions;
using Xamarin.Forms;

namespace Bravatec.Xamarin.Shell.Droid
{
    /// <summary>
    /// The app's activity base: a Xamarin.Forms application activity that also gives the shared code the
    /// media plug-in through the DependencyService.
    /// </summary>
    public class BRAVATECActivity : global::Xamarin.Forms.Platform.Android.FormsApplicationActivity
    {
        #region Lifecycle
        /// <summary>
        /// Creates the activity and registers the media plug-in, which the shared code resolves as IMedia.
        /// </summary>
        protected override void OnCreate(Bundle bundle)
        {
            base.OnCreate(bundle);
            DependencyService.RegisterSingleton<IMedia>(CrossMedia.Current);
        }
        #endregion
    }
}
