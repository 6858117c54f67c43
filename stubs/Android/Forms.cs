// Stand-in for Xamarin.Forms.Platform.Android's start-up (Forms.Init and FormsApplicationActivity), which can't
// be had here. Init installs the platform services on the calling thread, which becomes the main thread (on
// Android it is the UI thread); LoadApplication puts the app on the phone (see Phone).
using Android.App;
using Android.Content;
using Android.OS;
using Xamarin.Forms.Internals;
using Xamarin.Forms.Platform.Android;

namespace Xamarin.Forms
{
    /// <summary>
    /// Starts Xamarin.Forms on Android.
    /// </summary>
    public static class Forms
    {
        /// <summary>
        /// Whether Init has run.
        /// </summary>
        public static bool IsInitialized { get; private set; }

        /// <summary>
        /// The activity Init was given.
        /// </summary>
        public static Context Context { get; private set; }

        /// <summary>
        /// Installs the platform, with the calling thread as the main thread: Android, a phone, the main
        /// thread's queue and timers (empty), the system resources, Application.Properties' store, and the
        /// DependencyService implementations the app's assemblies declare.
        /// </summary>
        public static void Init(Context activity, Bundle bundle)
        {
            MainThread.Enter();
            MainThread.Reset();
            Context = activity;
            Device.SetIdiom(TargetIdiom.Phone);
            Device.PlatformServices = new AndroidPlatformServices();
            Device.Info = new AndroidDeviceInfo();
            DependencyService.Register<ISystemResourcesProvider, ResourcesProvider>();
            DependencyService.Register<IDeserializer, Deserializer>();
            Registrar.RegisterAll(new System.Type[0]);
            IsInitialized = true;
        }
    }
}

namespace Xamarin.Forms.Platform.Android
{
    /// <summary>
    /// An activity that shows a Xamarin.Forms application.
    /// </summary>
    public class FormsApplicationActivity : Activity
    {
        private Application a_Application;
        private bool b_Started;

        /// <summary>
        /// Makes the application the current one and shows its main page on the phone.
        /// </summary>
        protected void LoadApplication(Application application)
        {
            a_Application = application;
            Application.Current = application;
            Phone.Load();
        }

        /// <summary>
        /// Tells the application it started, the first time the activity becomes visible.
        /// </summary>
        protected override void OnStart()
        {
            base.OnStart();
            if (!b_Started && a_Application != null)
            {
                b_Started = true;
                a_Application.SendStart();
            }
        }
    }
}
