// The launcher, a stand-in for Android starting the app: it starts the web-service stand-in on a free loopback port
// with sample-data.json and the cognitive stand-in (each only when its address is not set already), points the app's
// settings at them, creates GarteNo.Droid.MainActivity and runs its OnCreate through the Android stand-in's lifecycle,
// then runs the phone on this console (type commands, "quit" ends). With the argument "example" it shows the README's
// example (Example/ExampleOptions) in place of GarteNo's first page.
using System;
using System.IO;
using Bravatec.Xamarin.Shell.Menu;
using Example;
using GarteNo.Droid;
using Xamarin.Forms;
using Xamarin.Forms.Platform.Android;

namespace Launcher
{
    /// <summary>
    /// Starts the app on the phone stand-in.
    /// </summary>
    public static class Program
    {
        /// <summary>
        /// Starts the stand-ins whose address is not set, launches MainActivity (then the example's options when the
        /// first argument is "example") and runs the phone.
        /// </summary>
        public static void Main(string[] args)
        {
            using (BravatecService.Service s_Service = Unset("BRAVATEC_SERVICE_URL") ? BravatecService.Service.Start(Path.Combine(AppContext.BaseDirectory, "sample-data.json"), 0) : null)
            using (CognitiveService.Service s_Cognitive = Unset("BRAVATEC_COGNITIVE_URL") ? CognitiveService.Service.Start(0) : null)
            {
                if (s_Service != null)
                {
                    Environment.SetEnvironmentVariable("BRAVATEC_SERVICE_URL", s_Service.Address);
                }
                if (s_Cognitive != null)
                {
                    Environment.SetEnvironmentVariable("BRAVATEC_COGNITIVE_URL", s_Cognitive.Address);
                }
                if (Unset("BRAVATEC_DASHBOARD_URL"))
                {
                    Environment.SetEnvironmentVariable("BRAVATEC_DASHBOARD_URL", Environment.GetEnvironmentVariable("BRAVATEC_SERVICE_URL").TrimEnd('/') + "/static/dataApp.json");
                }
                if (Unset("BRAVATEC_CONSOLE_URL"))
                {
                    Environment.SetEnvironmentVariable("BRAVATEC_CONSOLE_URL", Environment.GetEnvironmentVariable("BRAVATEC_SERVICE_URL"));
                }
                if (Unset("BRAVATEC_PORTRAITS_URL"))
                {
                    // Every portrait name the Emotions page asks for ("men/41.jpg") falls in the query of
                    // the one portrait the service stand-in serves.
                    Environment.SetEnvironmentVariable("BRAVATEC_PORTRAITS_URL", Environment.GetEnvironmentVariable("BRAVATEC_SERVICE_URL").TrimEnd('/') + "/static/portrait.png?name=");
                }
                new MainActivity().Launch();
                if (args.Length > 0 && args[0] == "example")
                {
                    Device.BeginInvokeOnMainThread(() => BaseMenuData.Logout(new ExampleOptions()));
                }
                Phone.RunConsole();
            }
        }

        private static bool Unset(string variable)
        {
            return string.IsNullOrEmpty(Environment.GetEnvironmentVariable(variable));
        }
    }
}
