#if __ANDROID_23__
using Android.Content;
using Android.OS;
using Android.Views;
using Android.Widget;
using Android.App;
#elif __MOBILE__
using CoreGraphics;
using UIKit;
using Foundation;
using Xamarin.Forms;
#endif
using Bravatec.Xamarin.Forms;

namespace Bravatec.Xamarin.Shell
{
    public enum State { Unloaded, Attempting, Failed, Loaded }
}
