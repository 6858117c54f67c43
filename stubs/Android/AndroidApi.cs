// Stand-in for the Android API (Mono.Android: Android.App, Android.OS, Android.Content.PM, Android.Resource,
// Android.Runtime, Android.Views, Android.Widget, Java.IO), which can't be had here. Only what the Android code calls:
// an activity whose lifecycle the stand-in runs (OnCreate, OnStart), its action bar and window (with its flags), the
// bundle, the storage folders' names and Java's File, the activity attribute and its configuration changes, and the
// resource ids it names (with Android's values).
using System;
using Android.Content;
using Android.Content.PM;
using Android.OS;
using Android.Views;
using Xamarin.Forms.Platform.Android;

namespace Android.App
{
    /// <summary>
    /// A screen of the app. The stand-in runs its lifecycle when it is launched.
    /// </summary>
    public class Activity : Context
    {
        #region Fields
        private readonly ActionBar ab_ActionBar = new ActionBar();
        private readonly Window w_Window = new Window();
        #endregion

        #region Properties
        /// <summary>
        /// The bar at the top of the activity.
        /// </summary>
        public ActionBar ActionBar
        {
            get { return ab_ActionBar; }
        }

        /// <summary>
        /// The activity's window.
        /// </summary>
        public Window Window
        {
            get { return w_Window; }
        }
        #endregion

        #region Lifecycle
        /// <summary>
        /// Runs what Android runs on the main thread when it starts the activity: OnCreate with the saved
        /// state, then OnStart. The calling thread becomes the main thread.
        /// </summary>
        public void Launch(Bundle savedInstanceState = null)
        {
            MainThread.Within(() =>
            {
                OnCreate(savedInstanceState);
                OnStart();
            });
        }

        /// <summary>
        /// Called when the activity is created.
        /// </summary>
        protected virtual void OnCreate(Bundle savedInstanceState)
        {
        }

        /// <summary>
        /// Called when the activity becomes visible.
        /// </summary>
        protected virtual void OnStart()
        {
        }
        #endregion
    }

    /// <summary>
    /// The bar at the top of an activity; it keeps the icon it was given.
    /// </summary>
    public class ActionBar
    {
        /// <summary>
        /// The resource id of the icon shown.
        /// </summary>
        public int Icon { get; private set; }

        /// <summary>
        /// Sets the icon shown, by resource id.
        /// </summary>
        public void SetIcon(int resId)
        {
            Icon = resId;
        }
    }

    /// <summary>
    /// Declares an activity for the manifest.
    /// </summary>
    [AttributeUsage(AttributeTargets.Class)]
    public sealed class ActivityAttribute : Attribute
    {
        /// <summary>The activity's title.</summary>
        public string Label { get; set; }

        /// <summary>The activity's icon, as a resource reference.</summary>
        public string Icon { get; set; }

        /// <summary>Whether the launcher starts this activity.</summary>
        public bool MainLauncher { get; set; }

        /// <summary>The configuration changes the activity handles itself instead of being recreated.</summary>
        public ConfigChanges ConfigurationChanges { get; set; }
    }

    /// <summary>
    /// The app's process-wide state.
    /// </summary>
    public class Application
    {
        private static readonly Context c_Context = new Context();

        /// <summary>
        /// The app's context.
        /// </summary>
        public static Context Context
        {
            get { return c_Context; }
        }
    }
}

namespace Android.OS
{
    /// <summary>
    /// The state an activity saved; here no state is ever saved, so activities start with none.
    /// </summary>
    public sealed class Bundle
    {
    }

    /// <summary>
    /// The names of the standard storage folders.
    /// </summary>
    public static class Environment
    {
        /// <summary>The pictures folder.</summary>
        public const string DirectoryPictures = "Pictures";

        /// <summary>The downloads folder.</summary>
        public const string DirectoryDownloads = "Download";
    }
}

namespace Java.IO
{
    /// <summary>
    /// A path on the file system.
    /// </summary>
    public class File
    {
        /// <summary>
        /// The file for the path.
        /// </summary>
        public File(string path)
        {
            AbsolutePath = System.IO.Path.GetFullPath(path);
        }

        /// <summary>
        /// The full path.
        /// </summary>
        public string AbsolutePath { get; }
    }
}

namespace Android.Content.PM
{
    /// <summary>
    /// Configuration changes an activity can handle itself (Android's values).
    /// </summary>
    [Flags]
    public enum ConfigChanges
    {
        /// <summary>The screen turned.</summary>
        Orientation = 0x80,
        /// <summary>The available screen size changed.</summary>
        ScreenSize = 0x400
    }
}

namespace Android
{
    /// <summary>
    /// Android's own resource ids.
    /// </summary>
    public sealed class Resource
    {
        /// <summary>
        /// Colour resources.
        /// </summary>
        public sealed class Color
        {
            /// <summary>android.R.color.transparent.</summary>
            public const int Transparent = 0x0106000d;
        }
    }
}

namespace Android.Runtime
{
    /// <summary>
    /// Keeps a member from being linked away (imported by the Android code; nothing here links).
    /// </summary>
    [AttributeUsage(AttributeTargets.All)]
    public sealed class PreserveAttribute : Attribute
    {
    }
}

namespace Android.Views
{
    /// <summary>
    /// An activity's window (the phone's text screen stands in for it); it keeps the flags it was given.
    /// </summary>
    public class Window
    {
        /// <summary>
        /// The window's flags.
        /// </summary>
        public WindowManagerFlags Flags { get; private set; }

        /// <summary>
        /// Sets the flags.
        /// </summary>
        public void AddFlags(WindowManagerFlags flags)
        {
            Flags |= flags;
        }

        /// <summary>
        /// Clears the flags.
        /// </summary>
        public void ClearFlags(WindowManagerFlags flags)
        {
            Flags &= ~flags;
        }
    }

    /// <summary>
    /// Window flags (Android's values).
    /// </summary>
    [Flags]
    public enum WindowManagerFlags
    {
        /// <summary>The screen stays on while the window shows.</summary>
        KeepScreenOn = 0x80
    }
}

namespace Android.Widget
{
    /// <summary>
    /// A short message over the screen (imported by the Android code; nothing here calls it).
    /// </summary>
    public class Toast
    {
    }
}
