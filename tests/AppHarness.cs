// Test helper: the app as Android starts it, on the phone stand-in, against the web-service stand-in with the test's
// own data. The phone and Xamarin.Forms are static, so the tests run one at a time.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text.RegularExpressions;
using System.Threading;
using Bravatec.Xamarin.Forms;
using Bravatec.Xamarin.Shell.Menu;
using GarteNo.Droid;
using Newtonsoft.Json.Linq;
using Xamarin.Forms;
using Xamarin.Forms.Platform.Android;
using Xunit;
using DataManager = Bravatec.Xamarin.Shell.DataManager;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace GarteNo.Tests
{
    /// <summary>
    /// Starts the service stand-in on a free port with the given data (BRAVATEC_SERVICE_URL and BRAVATEC_CONSOLE_URL point at it), gives the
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
            Environment.SetEnvironmentVariable("BRAVATEC_CONSOLE_URL", Service.Address);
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

        /// <summary>Signs in as the guest and waits (up to ten seconds) for the guest's menu.</summary>
        public void SignInAsGuest()
        {
            SignIn("guestuser", "gupass");
            Until(s => s.Contains("(Menu)") && s.Contains("Guest Version"));
        }

        /// <summary>Starts again under the brand's options (the program's sign-out, on the main thread) and signs in; returns the screen.</summary>
        public string SignIn(Bravatec.Xamarin.Shell.Options options, string username, string password)
        {
            Device.BeginInvokeOnMainThread(() => BaseMenuData.Logout(options));
            Run("show");
            if (!Screen.Contains("(Login)"))
            {
                Run("tap " + Item("Log In"));
            }
            Run("type " + Item("Username") + " " + username);
            Run("type " + Item("Password") + " " + password);
            return Run("tap " + Item("Sign in"));
        }

        /// <summary>Shows the screen again (for up to ten seconds) until it meets the condition; returns the screen.</summary>
        public string Until(Func<string, bool> condition)
        {
            for (int i = 0; i < 20 && !condition(Screen); i++)
            {
                Thread.Sleep(500);
                Run("show");
            }

            return Screen;
        }

        /// <summary>Shows the screen again (up to fifty times, a tenth of a second apart) until it holds the text, and asserts it does.</summary>
        public void WaitFor(string text)
        {
            for (int i = 0; i < 50 && !Screen.Contains(text); i++)
            {
                Thread.Sleep(100);
                Run("show");
            }

            Assert.Contains(text, Screen);
        }

        /// <summary>Shows the screen until it stops changing, so that no call of the test is still running when the next test starts.</summary>
        public void Settle()
        {
            string s_Last;
            int i = 0;
            do
            {
                s_Last = Screen;
                Thread.Sleep(200);
                Run("show");
            }
            while (s_Last != Screen && ++i < 20);
        }

        /// <summary>The number of the menu tile labelled text: the "[n] tap:" line just above the label's line.</summary>
        public int Tile(string label)
        {
            List<string> l_Lines = Screen.Split('\n').Select(s => s.TrimEnd('\r')).ToList();
            string s_Tap = l_Lines.Take(l_Lines.IndexOf(label)).Last(s => s.EndsWith("] tap:"));
            return int.Parse(s_Tap.Substring(1, s_Tap.IndexOf(']') - 1));
        }

        /// <summary>Waits for the label and taps its tile: the "[n] label" line, or the "[n] tap:" view above the label's own line.</summary>
        public string TapTile(string label)
        {
            WaitFor(label);
            string[] sa_Lines = Screen.Split('\n').Select(s => s.Trim()).ToArray();
            int i_Label = Array.FindIndex(sa_Lines, s => s == label || Regex.IsMatch(s, @"^\[\d+\] " + Regex.Escape(label) + "$"));
            Assert.True(i_Label >= 0, "no tile " + label + " on\n" + Screen);
            Match m = sa_Lines.Take(i_Label + 1).Reverse().Select(s => Regex.Match(s, @"^\[(\d+)\] (tap:|" + Regex.Escape(label) + "$)")).First(mm => mm.Success);
            return Run("tap " + m.Groups[1].Value);
        }

        /// <summary>Waits for the text and taps the first item holding it.</summary>
        public string Tap(string text)
        {
            WaitFor(text);
            return Run("tap " + Item(text));
        }

        /// <summary>Signs in as the guest, taps the menu's tile and waits for the text.</summary>
        public void OpenTile(string tile, string text)
        {
            SignIn("guestuser", "gupass");
            Run("tap " + Tile(tile));
            WaitFor(text);
        }

        /// <summary>Pushes the page made with the signed-in session's DataManager (on the main thread) and shows it.</summary>
        public void Open(Func<DataManager, Page> page)
        {
            Device.BeginInvokeOnMainThread(() => Application.Current.MainPage.Navigation.PushAsync(page((DataManager)Bravatec.Xamarin.Forms.Menu.Menu.DataManager)));
            Run("show");
        }

        /// <summary>The numbers of the items whose line holds the text, in screen order.</summary>
        public List<int> Numbers(string text)
        {
            return Screen.Split('\n').Where(l => l.StartsWith("[") && l.Contains(text)).Select(l => int.Parse(l.Substring(1, l.IndexOf(']') - 1))).ToList();
        }

        /// <summary>The rows of the service's table that meet the condition (copies, read under the table's lock).</summary>
        public List<JObject> Rows(string table, Func<JObject, bool> condition)
        {
            lock (Service.Tables)
            {
                return Service.Tables[table].Where(condition).Select(r => (JObject)r.DeepClone()).ToList();
            }
        }

        /// <summary>Asserts that the screen shows the text.</summary>
        public void Shows(string text)
        {
            Assert.True(Screen.Replace("\r", "").Contains(text), "Not on the screen: " + text + "\n" + Screen);
        }

        /// <summary>Has the phone's settings report the connection status (e.g. "no connection") until the result is disposed.</summary>
        public IDisposable Connection(string status)
        {
            ISettingsManager sm_Reported = DispatchProxy.Create<ISettingsManager, ReportedConnection>();
            ((ReportedConnection)(object)sm_Reported).sm_Phone = DependencyService.Get<ISettingsManager>();
            ((ReportedConnection)(object)sm_Reported).s_Status = status;
            DependencyService.RegisterSingleton(sm_Reported);
            return (IDisposable)sm_Reported;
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

        #region Types
        /// <summary>The phone's settings reporting a chosen connection status; disposing it puts the phone's settings back.</summary>
        public class ReportedConnection : DispatchProxy, IDisposable
        {
            internal ISettingsManager sm_Phone;
            internal string s_Status;

            /// <summary>Answers InternetConnectionStatus; passes every other call to the phone's settings.</summary>
            protected override object Invoke(MethodInfo targetMethod, object[] args)
            {
                return targetMethod.Name == nameof(ISettingsManager.InternetConnectionStatus) ? s_Status : targetMethod.Invoke(sm_Phone, args);
            }

            /// <summary>Puts the phone's settings back.</summary>
            public void Dispose()
            {
                DependencyService.RegisterSingleton(sm_Phone);
            }
        }
        #endregion
    }
}
