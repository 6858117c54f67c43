// Stand-ins for the Android renderers' start-up of the plug-ins MainActivity initialises: Xamarin.Forms.Maps
// (Xamarin.FormsMaps, namespace Xamarin.Forms.Maps.Android), ImageCircle (ImageCircleRenderer) and
// FFImageLoading (CachedImageRenderer). No renderer draws here (the phone's screen shows the views as
// text), so Init marks the plug-in ready and nothing more.
using Android.App;
using Android.OS;

namespace Xamarin
{
    /// <summary>
    /// Starts the maps of Xamarin.Forms.Maps on Android.
    /// </summary>
    public static class FormsMaps
    {
        /// <summary>
        /// Whether Init has run.
        /// </summary>
        public static bool IsInitialized { get; private set; }

        /// <summary>
        /// Makes maps ready for use.
        /// </summary>
        public static void Init(Activity activity, Bundle bundle)
        {
            IsInitialized = true;
        }
    }
}

namespace Xamarin.Forms.Maps.Android
{
    /// <summary>
    /// The map's Android renderer (nothing renders here; the namespace is imported by MainActivity).
    /// </summary>
    public class MapRenderer
    {
    }
}

namespace ImageCircle.Forms.Plugin.Droid
{
    /// <summary>
    /// The Android renderer of ImageCircle's CircleImage.
    /// </summary>
    public class ImageCircleRenderer
    {
        /// <summary>
        /// Whether Init has run.
        /// </summary>
        public static bool IsInitialized { get; private set; }

        /// <summary>
        /// Makes circle images ready for use.
        /// </summary>
        public static void Init()
        {
            IsInitialized = true;
        }
    }
}

namespace FFImageLoading.Forms.Droid
{
    /// <summary>
    /// The Android renderer of FFImageLoading's CachedImage.
    /// </summary>
    public class CachedImageRenderer
    {
        /// <summary>
        /// Whether Init has run.
        /// </summary>
        public static bool IsInitialized { get; private set; }

        /// <summary>
        /// Makes cached images ready for use.
        /// </summary>
        public static void Init()
        {
            IsInitialized = true;
        }
    }
}
