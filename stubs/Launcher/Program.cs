// The launcher, a stand-in for Android starting the app: it starts the web-service stand-in on a free loopback port
// with sample-data.json and the cognitive stand-in (each only when its address is not set already), points the app's
// settings at them, creates GarteNo.Droid.MainActivity and runs its OnCreate through the Android stand-in's lifecycle,
// then runs the phone on this console (type commands, "quit" ends).
using System;
using System.IO;
using GarteNo.Droid;
using Xamarin.Forms.Platform.Android;

namespace Launcher
{
    /// <summary>
    /// Starts the app on the phone stand-in.
    /// </summary>
    public static class Program
    {
        /// <summary>
        /// Starts the stand-ins whose address is not set, launches MainActivity and runs the phone.
        /// </summary>
        public static void Main()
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
                if (Unset("BRAVATEC_PORTRAITS_URL"))
                {
                    // Every portrait name the Emotions page asks for ("men/41.jpg") falls in the query of
                    // the one portrait the service stand-in serves.
                    Environment.SetEnvironmentVariable("BRAVATEC_PORTRAITS_URL", Environment.GetEnvironmentVariable("BRAVATEC_SERVICE_URL").TrimEnd('/') + "/static/portrait.png?name=");
                }
                new MainActivity().Launch();
                Phone.RunConsole();
            }
        }

        private static bool Unset(string variable)
        {
            return string.IsNullOrEmpty(Environment.GetEnvironmentVariable(variable));
        }
    }
}
