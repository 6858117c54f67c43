using System.Linq;
using Bravatec.Xamarin.Forms;
using Newtonsoft.Json.Linq;
using Xamarin.Forms;
using Xunit;

namespace GarteNo.Tests
{
    /// <summary>
    /// The app starts as Android starts it and a learner signs in.
    /// </summary>
    public class AppStartTests
    {
        private const string s_Data = @"{
            ""Users"": [ { ""Username"": ""amy"", ""Password"": ""amypass"", ""MultiUserId"": 20001, ""SingleId"": 0 } ],
            ""MultiUser"": [ { ""MultiUserId"": 20001, ""MultiId"": 7001, ""UserName"": ""amy"", ""Firstname"": ""Amy"", ""Surname"": ""Stone"" } ]
        }";

        /// <summary>
        /// MainActivity shows the landing page, Log In opens Login, and the learner's sign-in (sending the device's
        /// push token) shows the GarteNo menu.
        /// </summary>
        [Fact]
        public void StartsThroughMainActivityAndSignsInALearner()
        {
            using (AppHarness app = new AppHarness(s_Data))
            {
                Assert.Contains("(Landing)", app.Screen);

                app.SignIn("amy", "amypass");

                Assert.Contains("(Menu)", app.Screen);
                Assert.Contains("Star Portfolio", app.Screen);
                Assert.Contains("My Courses", app.Screen);
                JObject o_Session = app.Service.Tables["Sessions"].Single();
                Assert.Equal("amy", (string)o_Session["Username"]);
                string s_Token = DependencyService.Get<ISettingsManager>().Load("UserToken");
                Assert.False(string.IsNullOrEmpty(s_Token));
                Assert.Equal(s_Token, (string)o_Session["DeviceIdentifier"]);
            }
        }
    }
}
