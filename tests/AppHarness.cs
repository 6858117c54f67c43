// Test helper: the app as Android starts it, on the phone stand-in, against the web-service stand-in with the test's
// own data. The phone and Xamarin.Forms are static, so the tests run one at a time.
using System;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using GarteNo.Droid;
using Xamarin.Forms.Platform.Android;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace GarteNo.Tests
{
    /// <summary>
    /// Starts the service stand-in on a free port with the given data (BRAVATEC_SERVICE_URL points at it), gives the
    /// app a new data folder, and launches MainActivity once; Run then drives the phone.
    /// </summary>
    public sealed class AppHarness : IDisposable
    {
        #region Fields
        private readonly string s_Folder = Path.Combine(Path.GetTempPath(), "GarteNo.Tests-" + Guid.NewGuid().ToString("N"));
        #endregion

        #region Ctor
        /// <summary>
        /// Starts the service with the tables of dataJson and launches the app.
        /// </summary>
        public AppHarness(string dataJson)
        {
            Directory.CreateDirectory(s_Folder);
            File.WriteAllText(Path.Combine(s_Folder, "data.json"), dataJson);
            Service = BravatecService.Service.Start(Path.Combine(s_Folder, "data.json"), 0, Path.Combine(s_Folder, "uploads"));
            Environment.SetEnvironmentVariable("BRAVATEC_SERVICE_URL", Service.Address);
            Environment.SetEnvironmentVariable("ANDROID_DATA_DIR", Path.Combine(s_Folder, "android-data"));
            new MainActivity().Launch();
            Screen = Phone.Run("show");
        }
        #endregion

        #region Members
        /// <summary>
        /// The running service stand-in (its tables show what it stored).
        /// </summary>
        public BravatecService.Service Service { get; }

        /// <summary>
        /// The screen after the last command.
        /// </summary>
        public string Screen { get; private set; }

        /// <summary>
        /// Does a phone command and returns the screen.
        /// </summary>
        public string Run(string command)
        {
            return Screen = Phone.Run(command);
        }

        /// <summary>
        /// Signs in from the landing page as a person would: Log In, the username and password, Sign in.
        /// Returns the screen (the menu when the service accepts them).
        /// </summary>
        public string SignIn(string username, string password)
        {
            Run("tap " + Item("Log In"));
            Run("type " + Item("Username") + " " + username);
            Run("type " + Item("Password") + " " + password);
            return Run("tap " + Item("Sign in"));
        }

        /// <summary>
        /// The number of the first item on the screen whose line holds the text.
        /// </summary>
        public int Item(string text)
        {
            Match m = Screen.Split('\n').Select(s => Regex.Match(s.TrimEnd('\r'), @"^\[(\d+)\] (.*)$")).First(mm => mm.Success && mm.Groups[2].Value.Contains(text));
            return int.Parse(m.Groups[1].Value);
        }

        /// <summary>
        /// Stops the service and removes the test's folder.
        /// </summary>
        public void Dispose()
        {
            Service.Dispose();
            Directory.Delete(s_Folder, true);
        }
        #endregion
    }
}
