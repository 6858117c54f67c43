#if __ANDROID_23__
using Android.Content;
using Android.OS;
using Android.Views;
using Android.Widget;
using FFImageLoading.Forms;
using APage = Android.Widget.LinearLayout;
#elif __MOBILE__
using CoreGraphics;
using UIKit;
using Foundation;
using APage = Xamarin.Forms.StackLayout;
#elif __WINDOWS__
using APage = System.Windows.Controls.StackPanel;
#else
using APage = Xamarin.Forms.StackLayout;
#endif

namespace Bravatec.Xamarin.Shell
{
    public enum LandingPageLoginButtonPosition { Top, Middle, Bottom, Custom }
}
