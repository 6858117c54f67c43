/*
 * Hosts the Xamarin.Forms app in an Android activity: the constructor fills static Constants
 * values, then OnCreate initializes Forms, maps and image renderers before loading App.
 */
using Android.App;
using Android.Content.PM;
using Android.Runtime;
using Android.Views;
using Android.Widget;
using Android.OS;
using Bravatec.Xamarin.Shell.Droid;
using Xamarin.Forms.Maps.Android;
using ImageCircle.Forms.Plugin.Droid;
using FFImageLoading.Forms.Droid;

namespace GarteNo.Droid
{
	/// <summary>
	/// Listing orientation and screen-size changes means the activity is not recreated on rotation.
	/// </summary>
	[Activity (Label = "STAR Online", Icon = "@drawable/icon", MainLauncher = false, ConfigurationChanges = ConfigChanges.Orientation | ConfigChanges.ScreenSize)]
	public class MainActivity : BRAVATECActivity
	{
		protected override void OnCreate (Bundle bundle)
		{
			base.OnCreate (bundle);

            this.ActionBar.SetIcon(Android.Resource.Color.Transparent);

            // These initializations must run before LoadApplication, because App's pages need
            // them.
            Xamarin.Forms.Forms.Init (this, bundle);
            Xamarin.FormsMaps.Init (this, bundle);
            ImageCircleRenderer.Init ();
            CachedImageRenderer.Init ();
            HelperMethods.Register ();

            LoadApplication (new App ());
		}

		/// <summary>
		/// Android constructs the activity before calling OnCreate, so these values are set first.
		/// </summary>
		public MainActivity(){
			Constants.SenderID = "<sender-id>";
			Constants.NotificationHubPath = "<notification-hub-name>";
			Constants.ConnectionString = "Endpoint=sb://push-namespace.example/;SharedAccessKeyName=DefaultListenSharedAccessSignature;SharedAccessKey=<shared-access-key>";
		}
	}
}
