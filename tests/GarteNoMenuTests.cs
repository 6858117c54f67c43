using System.Linq;
using Newtonsoft.Json.Linq;
using Xamarin.Forms;
using Xunit;

namespace GarteNo.Tests
{
    /// <summary>
    /// The GarteNo menu and its tiles, and the two GarteNo pages nothing in the app opens (NewsContainer,
    /// SocialMedia).
    /// </summary>
    public class GarteNoMenuTests
    {
        private const string s_Data = @"{
            ""Users"": [
                { ""Username"": ""amy"", ""Password"": ""amypass"", ""MultiUserId"": 20001, ""SingleId"": 0 },
                { ""Username"": ""sid"", ""Password"": ""sidpass"", ""MultiUserId"": 0, ""SingleId"": 30001 }
            ],
            ""MultiUser"": [ { ""MultiUserId"": 20001, ""MultiId"": 7001, ""UserName"": ""amy"", ""Firstname"": ""Amy"", ""Surname"": ""Stone"", ""PositionId"": 301, ""School"": { ""Institution"": ""NorthCollege"" } } ],
            ""Generic_Configuration"": [
                { ""Id"": 1, ""Generic_Configuration_Table_Id"": 43, ""Generic_Configuration_Key_Id"": 485, ""Parent_Id"": 7001, ""Value"": ""Red~301"" },
                { ""Id"": 2, ""Generic_Configuration_Table_Id"": 50, ""Generic_Configuration_Key_Id"": 485, ""Parent_Id"": 7001, ""Value"": ""Blue~499"" }
            ],
            ""Single"": [ { ""SingleId"": 30001, ""UserName"": ""sid"", ""Firstname"": ""Sid"", ""Surname"": ""Hart"" } ],
            ""News"": [
                { ""NewsId"": 1, ""MultiId"": 7001, ""NewsTitle"": ""Open day"", ""NewsType"": ""Text"", ""NewsContent"": ""Saturday."", ""Caption"": """", ""Author"": ""Team"", ""CreateId"": 20001, ""CreateDate"": ""2024-05-02T09:00:00"", ""Active"": 1, ""HasRead"": 0 },
                { ""NewsId"": 2, ""MultiId"": 7001, ""NewsTitle"": ""Exams"", ""NewsType"": ""Text"", ""NewsContent"": ""June."", ""Caption"": """", ""Author"": ""Team"", ""CreateId"": 20001, ""CreateDate"": ""2024-05-01T09:00:00"", ""Active"": 1, ""HasRead"": 0 }
            ]
        }";

        /// <summary>
        /// Signing in shows the GarteNo menu: its eight tiles in order, Sign Out, the version and the
        /// signed-in name.
        /// </summary>
        [Fact]
        public void MenuShowsTheTilesTheVersionAndTheSignedInName()
        {
            using (AppHarness app = new AppHarness(s_Data))
            {
                app.SignIn("amy", "amypass");

                string[] sa_Tiles = { "Star Portfolio", "Messages", "Library", "News", "My Courses", "My Plans", "BKSB", "Social Media" };
                Assert.Equal(sa_Tiles.Select(s => app.Item(s)).OrderBy(i => i), sa_Tiles.Select(s => app.Item(s)));
                Assert.Contains("button \"Sign Out\"", app.Screen);
                Assert.Contains("Version 1.1.6", app.Screen);
                Assert.Contains("Amy Stone", app.Screen);
            }
        }

        /// <summary>
        /// The tile asks the service for a single sign-on token in the
        /// session and opens its address with that token (My Courses sends it twice).
        /// </summary>
        [Theory]
        [InlineData("Star Portfolio", "https://evidence.example/?Sso={0}")]
        [InlineData("My Plans", "https://portal.example/myplans.aspx?SSO={0}")]
        [InlineData("My Courses", "https://portal.example/MyCourses.aspx?Sso={0}&MobileMode=True&SSO_Client_Guid={0}")]
        public void SingleSignOnTilesOpenTheirAddressWithANewToken(string tile, string address)
        {
            using (AppHarness app = new AppHarness(s_Data))
            {
                app.SignIn("amy", "amypass");

                app.Run("tap " + app.Item(tile));

                JObject o_Token = app.Service.Tables["SsoTokens"].Single();
                Assert.Equal((string)app.Service.Tables["Sessions"].Single()["Session"], (string)o_Token["Session"]);
                Assert.Contains("open uri: " + string.Format(address, (string)o_Token["Token"]), app.Screen);
            }
        }

        /// <summary>
        /// When the service refuses the token (the session has ended), the tile opens
        /// nothing.
        /// </summary>
        [Fact]
        public void SingleSignOnTileOpensNothingWhenTheServiceRefuses()
        {
            using (AppHarness app = new AppHarness(s_Data))
            {
                app.SignIn("amy", "amypass");
                lock (app.Service.Tables)
                {
                    app.Service.Tables["Sessions"].Clear();
                }

                app.Run("tap " + app.Item("Star Portfolio"));

                Assert.DoesNotContain("open uri:", app.Screen);
                Assert.False(app.Service.Tables.ContainsKey("SsoTokens") && app.Service.Tables["SsoTokens"].Any());
            }
        }

        /// <summary>
        /// Library opens the online library of the learner's school.
        /// </summary>
        [Fact]
        public void LibraryOpensTheOnlineLibraryOfTheSchool()
        {
            using (AppHarness app = new AppHarness(s_Data))
            {
                app.SignIn("amy", "amypass");

                app.Run("tap " + app.Item("Library"));

                Assert.Contains("open uri: https://northcollege.library.example/mobile-access", app.Screen);
            }
        }

        /// <summary>
        /// A single user has no multi-user account, so Library fails and opens nothing.
        /// </summary>
        [Fact]
        public void LibraryFailsForASingleUser()
        {
            using (AppHarness app = new AppHarness(s_Data))
            {
                app.SignIn("sid", "sidpass");

                app.Run("tap " + app.Item("Library"));

                Assert.Contains("error: NullReferenceException", app.Screen);
                Assert.DoesNotContain("open uri:", app.Screen);
            }
        }

        /// <summary>
        /// The tile opens its fixed address.
        /// </summary>
        [Theory]
        [InlineData("Messages", "https://portal.example/Messages.aspx")]
        [InlineData("News", "https://portal.example/ViewNews.aspx")]
        [InlineData("BKSB", "https://assessment.example/bksbLive2/Login.aspx?OrgID=sampleorg")]
        [InlineData("Social Media", "https://www.facebook.com/StarPortfolio")]
        public void PlainTilesOpenTheirAddress(string tile, string address)
        {
            using (AppHarness app = new AppHarness(s_Data))
            {
                app.SignIn("amy", "amypass");

                app.Run("tap " + app.Item(tile));

                Assert.Contains("open uri: " + address, app.Screen);
            }
        }

        /// <summary>
        /// The top tile opens the in-app news; the bottom tile asks for a sign-on token with the
        /// user's credentials and shows the external feed with it.
        /// </summary>
        [Fact]
        public void NewsContainerOpensInAppNewsAndTheExternalFeed()
        {
            using (AppHarness app = new AppHarness(s_Data))
            {
                app.SignIn("amy", "amypass");
                app.Open(d => new NewsContainer(d));
                string[] sa_Tiles = Tiles(app.Screen);

                app.Run("tap " + sa_Tiles[0]);
                Assert.Contains("(NewsPage)", app.Screen);
                Assert.Contains("Open day", app.Screen);
                Assert.Contains("Exams", app.Screen);

                app.Run("back");
                app.Run("tap " + sa_Tiles[sa_Tiles.Length - 1]);

                JObject o_Token = app.Service.Tables["SsoTokens"].Single();
                Assert.Equal("amy", (string)o_Token["Username"]);
                Assert.Contains("== External News", app.Screen);
                Assert.Contains("https://portal.example/ExternalFeed.aspx?SSO=" + (string)o_Token["Token"], app.Screen);
            }
        }

        /// <summary>
        /// The two tiles open the Facebook and Twitter pages.
        /// </summary>
        [Fact]
        public void SocialMediaOpensFacebookAndTwitter()
        {
            using (AppHarness app = new AppHarness(s_Data))
            {
                app.SignIn("amy", "amypass");
                app.Open(d => new SocialMedia(d));
                string[] sa_Tiles = Tiles(app.Screen);

                Assert.Contains("open uri: https://facebook.example/northwind-page/", app.Run("tap " + sa_Tiles[0]));
                Assert.Contains("open uri: https://twitter.example/northwind-page", app.Run("tap " + sa_Tiles[sa_Tiles.Length - 1]));
            }
        }

        /// <summary>
        /// The numbers of the tappable images on the screen (the page's tiles), top to bottom.
        /// </summary>
        private static string[] Tiles(string screen)
        {
            return System.Text.RegularExpressions.Regex.Matches(screen, @"^\[(\d+)\] image:", System.Text.RegularExpressions.RegexOptions.Multiline).Select(m => m.Groups[1].Value).ToArray();
        }
    }
}
