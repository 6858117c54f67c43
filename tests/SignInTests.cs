using System;
using System.Collections.Generic;
using System.Linq;
using Bravatec.Xamarin.Forms;
using Bravatec.Xamarin.Shell;
using Bravatec.Xamarin.Shell.Menu;
using GarteNo.Droid;
using Newtonsoft.Json.Linq;
using Xamarin.Forms;
using Xamarin.Forms.Platform.Android;
using Xunit;
using Options = Bravatec.Xamarin.Shell.Options;

namespace GarteNo.Tests
{
    /// <summary>
    /// Start, landing page and sign-in. The shell's screens that only an option turns on run with
    /// TestBrand, a brand's settings (GarteNo's defaults) with that option set, shown through
    /// BaseMenuData.Logout as the app's start shows its first page.
    /// </summary>
    public class SignInTests
    {
        #region Data
        // Company 7001 (amy, lou) has no brand; company 7005 picks a brand per user by config key 485; company
        // 7003 has a single key-485 row. The sites of 7001 are the Multi rows under it; the companies people
        // register under are the Multi rows under 79778.
        private const string s_Data = @"{
            ""Users"": [
                { ""Username"": ""amy"", ""Password"": ""amypass"", ""MultiUserId"": 20001, ""SingleId"": 0 },
                { ""Username"": ""guestuser"", ""Password"": ""gupass"", ""MultiUserId"": 20002, ""SingleId"": 0 },
                { ""Username"": ""guestuser"", ""Password"": ""<guest-password>"", ""MultiUserId"": 20002, ""SingleId"": 0 },
                { ""Username"": ""<DATA_USER_NAME>"", ""Password"": ""<DATA_USER_PASSWORD>"", ""MultiUserId"": 0, ""SingleId"": 0 },
                { ""Username"": ""hal"", ""Password"": ""pass"", ""MultiUserId"": 20011, ""SingleId"": 0 },
                { ""Username"": ""ben"", ""Password"": ""pass"", ""MultiUserId"": 20012, ""SingleId"": 0 },
                { ""Username"": ""eve"", ""Password"": ""pass"", ""MultiUserId"": 20013, ""SingleId"": 0 },
                { ""Username"": ""sid"", ""Password"": ""pass"", ""MultiUserId"": 20014, ""SingleId"": 0 },
                { ""Username"": ""kim"", ""Password"": ""pass"", ""MultiUserId"": 20015, ""SingleId"": 0 },
                { ""Username"": ""una"", ""Password"": ""pass"", ""MultiUserId"": 20016, ""SingleId"": 0 },
                { ""Username"": ""lou"", ""Password"": ""pass"", ""MultiUserId"": 20017, ""SingleId"": 0 }
            ],
            ""MultiUser"": [
                { ""MultiUserId"": 20001, ""MultiId"": 7001, ""UserName"": ""amy"", ""Firstname"": ""Amy"", ""Surname"": ""Stone"", ""PositionId"": 301, ""SiteId"": 401, ""DivisionId"": 501 },
                { ""MultiUserId"": 20002, ""MultiId"": 7002, ""UserName"": ""guestuser"", ""Firstname"": ""Guest"", ""Surname"": ""User"" },
                { ""MultiUserId"": 20011, ""MultiId"": 7005, ""UserName"": ""hal"", ""PositionId"": 301, ""SiteId"": 401, ""DivisionId"": 501 },
                { ""MultiUserId"": 20012, ""MultiId"": 7005, ""UserName"": ""ben"", ""PositionId"": 302, ""SiteId"": 499, ""DivisionId"": 501 },
                { ""MultiUserId"": 20013, ""MultiId"": 7005, ""UserName"": ""eve"", ""PositionId"": 302, ""SiteId"": 401, ""DivisionId"": 503 },
                { ""MultiUserId"": 20014, ""MultiId"": 7005, ""UserName"": ""sid"", ""PositionId"": 305, ""SiteId"": 401, ""DivisionId"": 501 },
                { ""MultiUserId"": 20015, ""MultiId"": 7005, ""UserName"": ""kim"", ""PositionId"": 301, ""SiteId"": 499, ""DivisionId"": 501 },
                { ""MultiUserId"": 20016, ""MultiId"": 7005, ""UserName"": ""una"", ""PositionId"": 306, ""SiteId"": 401, ""DivisionId"": 501 },
                { ""MultiUserId"": 20017, ""MultiId"": 7003, ""UserName"": ""lou"", ""PositionId"": 301, ""SiteId"": 401, ""DivisionId"": 501 },
                { ""MultiUserId"": 20020, ""MultiId"": 79778, ""UserName"": ""jo.bloggs@example.com"", ""Email"": ""jo.bloggs@example.com"" }
            ],
            ""Generic_Configuration"": [
                { ""Id"": 1, ""Generic_Configuration_Table_Id"": 1, ""Generic_Configuration_Key_Id"": 427, ""Parent_Id"": 7001, ""Value"": ""1"" },
                { ""Id"": 2, ""Generic_Configuration_Table_Id"": 1, ""Generic_Configuration_Key_Id"": 432, ""Parent_Id"": 7001, ""Value"": ""1"" },
                { ""Id"": 3, ""Generic_Configuration_Table_Id"": 1, ""Generic_Configuration_Key_Id"": 435, ""Parent_Id"": 7001, ""Value"": ""1"" },
                { ""Id"": 4, ""Generic_Configuration_Table_Id"": 1, ""Generic_Configuration_Key_Id"": 215, ""Parent_Id"": 7002, ""Value"": ""1"" },
                { ""Id"": 5, ""Generic_Configuration_Table_Id"": 1, ""Generic_Configuration_Key_Id"": 432, ""Parent_Id"": 7002, ""Value"": ""1"" },
                { ""Id"": 11, ""Generic_Configuration_Table_Id"": 43, ""Generic_Configuration_Key_Id"": 485, ""Parent_Id"": 7005, ""Value"": ""Red~301"" },
                { ""Id"": 12, ""Generic_Configuration_Table_Id"": 50, ""Generic_Configuration_Key_Id"": 485, ""Parent_Id"": 7005, ""Value"": ""Blue~499"" },
                { ""Id"": 13, ""Generic_Configuration_Table_Id"": 52, ""Generic_Configuration_Key_Id"": 485, ""Parent_Id"": 7005, ""Value"": ""Black~503"" },
                { ""Id"": 14, ""Generic_Configuration_Table_Id"": 43, ""Generic_Configuration_Key_Id"": 485, ""Parent_Id"": 7005, ""Value"": ""SeldeRix~305"" },
                { ""Id"": 15, ""Generic_Configuration_Table_Id"": 43, ""Generic_Configuration_Key_Id"": 485, ""Parent_Id"": 7005, ""Value"": ""Green~306"" },
                { ""Id"": 21, ""Generic_Configuration_Table_Id"": 43, ""Generic_Configuration_Key_Id"": 485, ""Parent_Id"": 7003, ""Value"": ""Red~301"" }
            ],
            ""Features"": [ { ""MultiUserId"": 20001, ""FeatureName"": ""Incidents"", ""Applicable"": 1 } ],
            ""NotificationBubble"": [
                { ""MultiUserId"": 20002, ""Application_Id"": 71, ""Description"": ""News"" },
                { ""MultiUserId"": 20002, ""Application_Id"": 71, ""Description"": ""Events"" },
                { ""MultiUserId"": 20002, ""Application_Id"": 71, ""Description"": ""Messages"" }
            ],
            ""Multi"": [
                { ""MultiId"": 7001, ""CompanyName"": ""Stone Catering"" },
                { ""MultiId"": 7101, ""CompanyName"": ""Leeds Kitchen"", ""Address1"": ""3 Call Lane"", ""Town"": ""Leeds"", ""Postcode"": ""LS1 6DT"", ""Latitude"": 53.7953, ""Longitude"": -1.5418, ""Parent_MultiId"": 7001 },
                { ""MultiId"": 7102, ""CompanyName"": ""York Bistro"", ""Address1"": ""8 Stonegate"", ""Town"": ""York"", ""Postcode"": ""YO1 8AS"", ""Latitude"": 53.9613, ""Longitude"": -1.0831, ""Parent_MultiId"": 7001 },
                { ""MultiId"": 7103, ""CompanyName"": ""Harrogate Cafe"", ""Address1"": ""21 Parliament Street"", ""Town"": ""Harrogate"", ""Postcode"": ""HG1 2RL"", ""Latitude"": 53.9936, ""Longitude"": -1.5413, ""Parent_MultiId"": 7001 },
                { ""MultiId"": 7201, ""CompanyName"": ""Riverside Care Home"", ""Address1"": ""5 River Road"", ""Postcode"": ""LS2 7EX"", ""Parent_MultiId"": 79778 },
                { ""MultiId"": 7202, ""CompanyName"": ""Oak Lodge Nursing"", ""Address1"": ""14 Oak Avenue"", ""Postcode"": ""YO24 1AB"", ""Parent_MultiId"": 79778 }
            ],
            ""Locations"": [ { ""Postcode"": ""York"", ""Latitude"": 53.959, ""Longitude"": -1.0815, ""Altitude"": 0 } ],
            ""Generic_SurveySection"": [ { ""Id"": 1, ""SurveyId"": 3633, ""Order"": 1, ""Title"": ""Your visit"" } ],
            ""Generic_SurveyQuestion"": [
                { ""Id"": 11, ""SurveyId"": 3633, ""SectionId"": 1, ""QuestionOrder"": 1, ""QuestionTypeId"": 1, ""QuestionDescription"": ""How was your visit?"", ""QuestionParameters"": ""Max:500;"" },
                { ""Id"": 12, ""SurveyId"": 3633, ""SectionId"": 1, ""QuestionOrder"": 2, ""QuestionTypeId"": 5, ""QuestionDescription"": ""Would you recommend this site?"", ""QuestionParameters"": ""A:Yes~1;B:No~0;"" },
                { ""Id"": 13, ""SurveyId"": 3633, ""SectionId"": 1, ""QuestionOrder"": 3, ""QuestionTypeId"": 1, ""QuestionDescription"": ""Your first name"", ""QuestionParameters"": ""Max:50;"" }
            ],
            ""NotificationEmails"": [ { ""MultiUserId"": 20001, ""Email_Address"": """" } ]
        }";
        #endregion

        #region Brand
        /// <summary>
        /// GarteNo's default settings with the options a test sets (as a brand's settings would).
        /// </summary>
        public class TestBrand : Default_Settings
        {
            /// <summary>What the test's brand sets, run by each new instance (sign-in makes new ones).</summary>
            public static Action<TestBrand> Setup;

            /// <summary>The default settings, then the test's.</summary>
            public TestBrand()
            {
                LoginPageType = typeof(TestBrand);
                Setup?.Invoke(this);
            }
        }
        #endregion

        #region Helpers
        /// <summary>Starts the app and shows the first page of a TestBrand with the given settings.</summary>
        private static AppHarness Start(Action<TestBrand> setup)
        {
            AppHarness app = new AppHarness(s_Data);
            TestBrand.Setup = setup;
            Device.BeginInvokeOnMainThread(() => BaseMenuData.Logout(new TestBrand()));
            Do(app, "show");
            return app;
        }

        /// <summary>Taps the landing tile whose caption is the given text (its item follows the caption).</summary>
        private static string Tile(AppHarness app, string caption)
        {
            string[] sa_Lines = app.Screen.Split('\n').Select(s => s.TrimEnd('\r')).ToArray();
            string s_Item = sa_Lines[Array.IndexOf(sa_Lines, caption) + 1];
            return Do(app, "tap " + s_Item.Substring(1, s_Item.IndexOf(']') - 1));
        }

        /// <summary>Runs the command on the item whose line holds the text.</summary>
        private static string Use(AppHarness app, string verb, string text, string argument = null, string until = null)
        {
            return Do(app, verb + " " + app.Item(text) + (argument == null ? "" : " " + argument), until);
        }

        /// <summary>
        /// Runs the phone command and looks again while the screen shows a page busy or lacks the text: the
        /// phone settles when nothing is queued or in flight for a moment, which a chain of calls can pause
        /// for between a reply and the next request.
        /// </summary>
        private static string Do(AppHarness app, string command, string until = null)
        {
            app.Run(command);
            System.Diagnostics.Stopwatch sw_Waited = System.Diagnostics.Stopwatch.StartNew();
            while (sw_Waited.Elapsed.TotalSeconds < 30 && (app.Screen.Contains("(busy)") || (until != null && !app.Screen.Contains(until))))
            {
                app.Run("show");
            }
            return app.Screen;
        }

        /// <summary>Signs in from the landing page and waits for the sign-in to end.</summary>
        private static string SignIn(AppHarness app, string username, string password)
        {
            app.SignIn(username, password);
            return Do(app, "show");
        }

        /// <summary>Types the text into item n, unless the text is empty (the field is then left as it is).</summary>
        private static void Type(AppHarness app, int item, string text)
        {
            if (text != "")
                Do(app, "type " + item + " " + text);
        }

        /// <summary>Runs work on the main thread, as the app's callbacks run; shows the screen (once it holds until).</summary>
        private static string OnMainThread(AppHarness app, Action work, string until = null)
        {
            Device.BeginInvokeOnMainThread(work);
            return Do(app, "show", until);
        }

        /// <summary>Which of the given tile captions the screen shows (as a line or an item's text).</summary>
        private static string[] Tiles(AppHarness app, params string[] captions)
        {
            string[] sa_Lines = app.Screen.Split('\n').Select(s => System.Text.RegularExpressions.Regex.Replace(s.TrimEnd('\r'), @"^\[\d+\] ", "")).ToArray();
            return captions.Where(c => sa_Lines.Contains(c)).ToArray();
        }

        /// <summary>A copy of the rows of a service table.</summary>
        private static List<JObject> Rows(AppHarness app, string table)
        {
            lock (app.Service.Tables)
            {
                List<JObject> l_Rows;
                return app.Service.Tables.TryGetValue(table, out l_Rows) ? l_Rows.Select(r => (JObject)r.DeepClone()).ToList() : new List<JObject>();
            }
        }

        /// <summary>Stores news items not read yet and event requests waiting for the guest's decision, which the menu counts.</summary>
        private static void AddUnread(AppHarness app, int news, int requests)
        {
            lock (app.Service.Tables)
            {
                app.Service.Tables["News"] = Enumerable.Range(1, news).Select(i => new JObject { ["NewsId"] = i, ["Active"] = 1, ["HasRead"] = 0 }).ToList();
                app.Service.Tables["EventPendingBooking"] = Enumerable.Range(1, requests).Select(i => new JObject { ["Id"] = i, ["MultiUserId"] = 20001, ["ManagerMultiUserId"] = 20002 }).ToList();
            }
        }

        /// <summary>The app's saved settings.</summary>
        private static ISettingsManager Settings
        {
            get { return DependencyService.Get<ISettingsManager>(); }
        }

        /// <summary>A landing tile (caption) that opens the given page data.</summary>
        private static void AddTile(TestBrand o, LandingPageData page)
        {
            o.LandingDataPages.Add(page);
            o.kvp_LandingPageItems.Add(new KeyValuePair<ImageSource, KeyValuePair<string, string>>(null, new KeyValuePair<string, string>(page.ClassId, "00FFFFFF")));
        }
        #endregion

        #region Launch
        /// <summary>
        /// The options' initial page replaces the landing page; a type that is not a page leaves the
        /// screen as it was.
        /// </summary>
        [Theory]
        [InlineData(typeof(ContentPage), "== (ContentPage) ==")]
        [InlineData(typeof(string), "== (Landing) ==")]
        public void InitialPageOfTheOptionsIsShownUnlessItIsNoPage(Type initialPage, string screen)
        {
            using (AppHarness app = new AppHarness(s_Data))
            {
                Default_Settings o_Options = new Default_Settings { InitalPage = initialPage };
                OnMainThread(app, () => BaseMenuData.Logout(o_Options));

                Assert.StartsWith(screen, app.Screen);
            }
        }
        #endregion

        #region Landing page information
        /// <summary>
        /// Each GarteNo brand's "who" tile opens its page (its page type drawn as a header image
        /// and text) and the page gets a guest session; back returns to the landing page.
        /// </summary>
        [Theory]
        [InlineData(typeof(Default_Settings), "Who is HIT", "At Brightway Academy")]
        [InlineData(typeof(HIT_Settings), "Who are HIT", "At Northgate Learning")]
        [InlineData(typeof(ELSANEX_Settings), "Who is HIT", "At Meridian Skills")]
        [InlineData(typeof(SeldeRix_Settings), "Who is HIT", "At Brightway Learning")]
        public void InfoTileOpensItsTextPage(Type brand, string tile, string text)
        {
            using (AppHarness app = new AppHarness(s_Data))
            {
                OnMainThread(app, () => BaseMenuData.Logout((Options)Activator.CreateInstance(brand)));

                Tile(app, tile);

                Assert.StartsWith("== Who we are (LandingDataPage) ==", app.Screen);
                Assert.Contains("image: GarteNo.Images.WhoHIT.png", app.Screen);
                Assert.Contains(text, app.Screen);
                Assert.Equal("guestuser", (string)Rows(app, "Sessions").Single()["Username"]);
                Use(app, "tap", "navigation_arrow");
                Assert.StartsWith("== (Landing) ==", app.Screen);
            }
        }

        /// <summary>A tile whose caption names no landing page does nothing.</summary>
        [Fact]
        public void TileWithoutAPageDoesNothing()
        {
            using (AppHarness app = Start(o => o.kvp_LandingPageItems.Add(new KeyValuePair<ImageSource, KeyValuePair<string, string>>(null, new KeyValuePair<string, string>("EVENTS", "00FFFFFF")))))
            {
                Tile(app, "EVENTS");

                Assert.StartsWith("== (Landing) ==", app.Screen);
            }
        }
        #endregion

        #region Landing page contact
        /// <summary>
        /// The last landing page (SUPPORT) is the contact page; Call and Email open the
        /// dialler and the mail app, Cancel opens nothing.
        /// </summary>
        [Theory]
        [InlineData("Call", "Call", "open uri: tel:01134960000")]
        [InlineData("Email", "Email", "open uri: mailto:help@example.com?subject=App Support")]
        [InlineData("Call", "Cancel", null)]
        public void SupportPageCallsOrMailsSupport(string row, string answer, string uri)
        {
            using (AppHarness app = Start(o =>
            {
                o.LandingPageSupportNumber = "0113 496 0000";
                o.LandingPageSupportEmail = "help@example.com";
            }))
            {
                Tile(app, "SUPPORT");
                Use(app, "tap", row + " |");
                Assert.Contains("-- action sheet: Contact --", app.Screen);

                Do(app, "answer " + answer);

                Assert.DoesNotContain("action sheet", app.Screen);
                if (uri == null)
                    Assert.DoesNotContain("open uri", app.Screen);
                else
                    Assert.Contains(uri, app.Screen);
            }
        }

        /// <summary>On a LandingV1 landing page the footer's number calls support.</summary>
        [Fact]
        public void LandingV1FooterCallsSupport()
        {
            using (AppHarness app = Start(o =>
            {
                o.LandingPageVersion = "LandingV1";
                o.LandingPageButtonColumnTemplate = new ColumnDefinition { Width = GridLength.Star };
                o.LandingPageSupportNumber = "0113 496 0000";
                o.LandingPageSupportEmail = "help@example.com";
            }))
            {
                Use(app, "tap", "0113 496 0000");
                Do(app, "answer Call");

                Assert.Contains("open uri: tel:01134960000", app.Screen);
            }
        }
        #endregion

        #region Site finder and review
        /// <summary>The landing page with a site finder tile for company 7001's sites.</summary>
        private static AppHarness StartSiteFinder()
        {
            AppHarness app = Start(o =>
            {
                o.MultiId = 7001;
                AddTile(o, new LandingPageData { ClassId = "FIND A SITE", Title = "Site finder", PageType = LandingPageType.SiteFinder });
            });
            Tile(app, "FIND A SITE");
            return app;
        }

        /// <summary>
        /// A search for a town pins the company's nearest sites; the chosen pin opens the site with
        /// its distance, and Get Directions opens the maps at it.
        /// </summary>
        [Fact]
        public void SiteFinderPinsTheNearestSitesAndOpensTheChosenOne()
        {
            using (AppHarness app = StartSiteFinder())
            {
                Use(app, "type", "Search Postcode/Town", "York");
                Use(app, "tap", "Search.png");

                Assert.Contains("pin: Harrogate Cafe", app.Screen);
                Assert.Contains("pin: Leeds Kitchen", app.Screen);
                Use(app, "tap", "pin: York Bistro");
                Assert.StartsWith("== (SiteFinderList) ==", app.Screen);
                Assert.Contains("0.17 miles away", app.Screen);
                Use(app, "tap", "Get Directions");
                Assert.Contains("open uri: https://maps.google.com/?daddr=53.9613,-1.0831", app.Screen);
            }
        }

        /// <summary>
        /// A search needs more than one character, a place the service can locate, and (for the
        /// current location) a location fix; a fix searches around it.
        /// </summary>
        [Theory]
        [InlineData(null, "enter", "x", null)]
        [InlineData(null, "search", "ZZ9 9ZZ", "-- alert: Unable to get location from search value --")]
        [InlineData(null, "location", null, "-- alert: Location not found --")]
        [InlineData("53.7997,-1.5492", "location", null, "pin: Leeds Kitchen")]
        public void SiteFinderSearchNeedsAPlace(string position, string how, string text, string result)
        {
            Environment.SetEnvironmentVariable("BRAVATEC_POSITION", position);
            try
            {
                using (AppHarness app = StartSiteFinder())
                {
                    if (text != null)
                        Use(app, "type", "Search Postcode/Town", text);

                    Use(app, "tap", how == "enter" ? "Search Postcode/Town" : how == "search" ? "Search.png" : "CurrentLocation.png");

                    if (result == null)
                        Assert.DoesNotContain("pin:", app.Screen);
                    else
                        Assert.Contains(result, app.Screen);
                    Assert.DoesNotContain("error:", app.Screen);
                }
            }
            finally
            {
                Environment.SetEnvironmentVariable("BRAVATEC_POSITION", null);
            }
        }

        /// <summary>Opens the review survey of York Bistro from the site finder.</summary>
        private static AppHarness StartReview()
        {
            AppHarness app = StartSiteFinder();
            Use(app, "type", "Search Postcode/Town", "York");
            Use(app, "tap", "Search.png");
            Use(app, "tap", "pin: York Bistro");
            Use(app, "tap", "Review this site");
            return app;
        }

        /// <summary>
        /// The review survey of a site is assigned and linked to the site, its answers are stored
        /// and it is submitted; the thank-you returns to the landing page.
        /// </summary>
        [Fact]
        public void SiteReviewStoresTheAnswersAndSubmits()
        {
            using (AppHarness app = StartReview())
            {
                Assert.StartsWith("== Feedback Survey (FeedbackSurvey) ==", app.Screen);
                Do(app, "type " + app.Item("editor") + " Lovely lunch");
                Use(app, "tap", "\"Yes\"");
                Do(app, "type " + app.Item("entry") + " Sam");
                Use(app, "tap", "Submit", until: "Thank you");

                Assert.Contains("Your comments will be fed back to the company", app.Screen);
                JObject o_Assign = Rows(app, "Generic_SurveyAssign").Single();
                Assert.Equal("Submitted", (string)o_Assign["Status"]);
                JObject o_Link = Rows(app, "GenericLink").Single();
                Assert.Equal(7102, (int)o_Link["Link_Id"]);
                Assert.Equal((int)o_Assign["SurveyAssignId"], (int)o_Link["Object_Id"]);
                Assert.Equal(new[] { "Lovely lunch", "Yes", "Sam" }, Rows(app, "Generic_SurveyAnswer").OrderBy(r => (int)r["SurveyQuestionId"]).Select(r => (string)r["Answer"]));
                Do(app, "answer OK");
                Assert.StartsWith("== (Landing) ==", app.Screen);
            }
        }

        /// <summary>A question left unanswered stops the submit; nothing is stored.</summary>
        [Fact]
        public void SiteReviewWithAnUnansweredQuestionIsNotSent()
        {
            using (AppHarness app = StartReview())
            {
                Do(app, "type " + app.Item("entry") + " Sam");
                Use(app, "tap", "Submit");

                Assert.Contains("Fill in all the fields", app.Screen);
                Assert.Empty(Rows(app, "Generic_SurveyAnswer"));
                Assert.Equal("Not Started", (string)Rows(app, "Generic_SurveyAssign").Single()["Status"]);
            }
        }
        #endregion

        #region Sign-in and Remember me
        /// <summary>Blank details, or a password the service refuses, fail and open no session.</summary>
        [Theory]
        [InlineData("", "")]
        [InlineData("amy", "wrong")]
        public void SignInWithBlankOrWrongDetailsFails(string username, string password)
        {
            using (AppHarness app = new AppHarness(s_Data))
            {
                SignIn(app, username, password);

                Assert.Contains("-- alert: Log in Failed --", app.Screen);
                Assert.Empty(Rows(app, "Sessions"));
            }
        }

        /// <summary>With Remember me the next launch signs in by itself; without, it does not.</summary>
        [Theory]
        [InlineData(true, "amy", "== (Menu) ==", 2)]
        [InlineData(false, "", "== (Landing) ==", 1)]
        public void RememberMeSignsInOnTheNextLaunch(bool remember, string saved, string screen, int sessions)
        {
            using (AppHarness app = new AppHarness(s_Data))
            {
                Do(app, "tap " + app.Item("Log In"));
                Use(app, "type", "Username", "amy");
                Use(app, "type", "Password", "amypass");
                if (remember)
                    Use(app, "toggle", "switch");
                Use(app, "tap", "Sign in");
                Assert.Equal(saved, Settings.Load("BRAVATECMobileConsoleUsername"));

                new MainActivity().Launch();

                Assert.StartsWith(screen, Do(app, "show", screen));
                Assert.Equal(sessions, Rows(app, "Sessions").Count);
            }
        }

        /// <summary>A remembered password the service no longer takes is wiped.</summary>
        [Fact]
        public void RememberedPasswordThatFailsIsWiped()
        {
            using (AppHarness app = new AppHarness(s_Data))
            {
                Do(app, "tap " + app.Item("Log In"));
                Use(app, "type", "Username", "amy");
                Use(app, "type", "Password", "amypass");
                Use(app, "toggle", "switch");
                Use(app, "tap", "Sign in");
                lock (app.Service.Tables)
                {
                    app.Service.Tables["Users"].First(r => (string)r["Username"] == "amy")["Password"] = "newpass";
                }

                new MainActivity().Launch();

                System.Diagnostics.Stopwatch sw_Waited = System.Diagnostics.Stopwatch.StartNew();
                while (sw_Waited.Elapsed.TotalSeconds < 30 && Settings.Load("BRAVATECMobileConsoleUsername") != "")
                {
                    Do(app, "show");
                }

                Assert.StartsWith("== (Landing) ==", app.Screen);
                Assert.Equal("", Settings.Load("BRAVATECMobileConsoleUsername"));
                Assert.True(string.IsNullOrEmpty(Settings.LoadPassword("amy")));
            }
        }
        #endregion

        #region Brand
        /// <summary>
        /// Config key 485 of the company picks the brand by the user's position (table 43), site (50)
        /// or division (others); the last match wins, an unknown brand key is skipped, and a single row is not
        /// read.
        /// </summary>
        [Theory]
        [InlineData("hal", typeof(HIT_Settings), "image: GarteNo.Images.HIT.hit_StarLogo.png")]
        [InlineData("ben", typeof(BRADETEC_Settings), "image: GarteNo.Images.BRADETEC.bradetec_StarLogo.png")]
        [InlineData("eve", typeof(ELSANEX_Settings), "image: GarteNo.Images.elsanex_logo.png")]
        [InlineData("sid", typeof(SeldeRix_Settings), "image: GarteNo.Images.SeldeRix.Logo.png")]
        [InlineData("kim", typeof(BRADETEC_Settings), "image: GarteNo.Images.BRADETEC.bradetec_StarLogo.png")]
        [InlineData("una", typeof(Default_Settings), "image: GarteNo.Images.HIT.hit_StarLogo.png")]
        [InlineData("lou", typeof(Default_Settings), "image: GarteNo.Images.HIT.hit_StarLogo.png")]
        public void ConfigKey485PicksTheBrand(string username, Type brand, string logo)
        {
            using (AppHarness app = new AppHarness(s_Data))
            {
                SignIn(app, username, "pass");

                Assert.StartsWith("== (Menu) ==", app.Screen);
                Assert.Contains(logo, app.Screen);
                Assert.Equal(brand, ((Bravatec.Xamarin.Shell.DataManager)Bravatec.Xamarin.Forms.Menu.Menu.DataManager).Options.GetType());
            }
        }
        #endregion

        #region Guest, forgotten password, back to landing
        /// <summary>"Continue as a Guest" signs in with the guest account and opens the guest menu.</summary>
        [Fact]
        public void ContinueAsGuestOpensTheGuestMenu()
        {
            using (AppHarness app = Start(o => o.ShowGuestUserLogin = true))
            {
                Do(app, "tap " + app.Item("Log In"));
                Use(app, "tap", "Continue as a Guest");

                Assert.StartsWith("== (Menu) ==", app.Screen);
                Assert.Contains("Guest Version", app.Screen);
                Assert.IsType<GuestOptions>(((Bravatec.Xamarin.Shell.DataManager)Bravatec.Xamarin.Forms.Menu.Menu.DataManager).Options);
                Assert.Equal("guestuser", (string)Rows(app, "Sessions").Single()["Username"]);
            }
        }

        /// <summary>"Forgot password?" resets a known account; an unknown username is reported.</summary>
        [Theory]
        [InlineData("amy", "-- alert: Password Reset --", 1)]
        [InlineData("nobody", "We could not find an account with that username.", 0)]
        public void ForgottenPasswordResetsTheAccount(string username, string alert, int reset)
        {
            using (AppHarness app = Start(o => o.ShowForgottenPassword = true))
            {
                Do(app, "tap " + app.Item("Log In"));
                Use(app, "tap", "Forgot password?");
                Use(app, "type", "Username", username);
                Use(app, "tap", "Reset Password");

                Assert.Contains(alert, app.Screen);
                Assert.Equal(reset, Rows(app, "Users").Count(r => (int?)r["ResetPassword"] == 1));
            }
        }

        /// <summary>The login page's back arrow (navigation bar shown) opens a new landing page.</summary>
        [Fact]
        public void BackArrowOnLoginReturnsToTheLandingPage()
        {
            using (AppHarness app = Start(o => o.ShowNavBarMenu = true))
            {
                Do(app, "tap " + app.Item("Log In"));
                Assert.StartsWith("== Login (Login) ==", app.Screen);

                Use(app, "tap", "navigation_arrow");

                Assert.StartsWith("== (Landing) ==", app.Screen);
                Assert.Single(Application.Current.MainPage.Navigation.NavigationStack);
            }
        }
        #endregion

        #region Registration and adding a company
        /// <summary>The landing page with a tile that opens the registration page.</summary>
        private static AppHarness StartRegistration()
        {
            AppHarness app = Start(o => AddTile(o, new LandingPageData { ClassId = "REGISTER", Title = "Register", NavigatedPage = new RegistrationPage(o) }));
            Tile(app, "REGISTER");
            Do(app, "show", "Riverside Care Home");
            return app;
        }

        /// <summary>
        /// The registration page lists the companies, and registering creates the inactive account
        /// at the chosen company and puts it in the hierarchy.
        /// </summary>
        [Fact]
        public void RegistrationCreatesTheAccount()
        {
            using (AppHarness app = StartRegistration())
            {
                Assert.Contains("Riverside Care Home | Oak Lodge Nursing", app.Screen);
                Do(app, "type 1 Amy");
                Do(app, "type 2 Stone");
                Do(app, "pick 3 Oak Lodge Nursing");
                Do(app, "type 5 amy.stone@example.com");
                Do(app, "type 7 secret1");
                Do(app, "type 8 secret1");
                Use(app, "tap", "Register", until: "-- alert: Welcome --");

                Assert.Contains("-- alert: Welcome --", app.Screen);
                JObject o_User = Rows(app, "MultiUser").Single(r => (string)r["UserName"] == "amy.stone@example.com");
                Assert.Equal(79778, (int)o_User["MultiId"]);
                Assert.Equal(0, (int)o_User["Active"]);
                Assert.Equal((int)o_User["MultiUserId"], (int)Rows(app, "Hierarchy").Single()["MultiUserId"]);
                Do(app, "answer Return to home screen");
                Assert.StartsWith("== (Landing) ==", app.Screen);
            }
        }

        /// <summary>Each field the page checks stops the registration with its message.</summary>
        [Theory]
        [InlineData("", "Stone", "Oak Lodge Nursing", "a@b.co.uk", "secret1", "secret1", "You must specify your first name")]
        [InlineData("Amy", "", "Oak Lodge Nursing", "a@b.co.uk", "secret1", "secret1", "You must specify your surname")]
        [InlineData("Amy", "Stone", null, "a@b.co.uk", "secret1", "secret1", "Please select your company")]
        [InlineData("Amy", "Stone", "Oak Lodge Nursing", "amy.stone", "secret1", "secret1", "an email address in a valid format")]
        [InlineData("Amy", "Stone", "Oak Lodge Nursing", "a@b.c", "secret1", "secret1", "a username with 6 characters")]
        [InlineData("Amy", "Stone", "Oak Lodge Nursing", "a@b.co.uk", "", "secret1", "You must specify a password to")]
        [InlineData("Amy", "Stone", "Oak Lodge Nursing", "a@b.co.uk", "abc", "abc", "a password with 6 characters")]
        [InlineData("Amy", "Stone", "Oak Lodge Nursing", "a@b.co.uk", "secret1", "", "Please confirm your password")]
        [InlineData("Amy", "Stone", "Oak Lodge Nursing", "a@b.co.uk", "secret1", "secret2", "Passwords do not match")]
        [InlineData("Amy", "Stone", "Oak Lodge Nursing", "jo.bloggs@example.com", "secret1", "secret1", "An account with this email already exists")]
        public void RegistrationChecksEachField(string firstName, string surname, string company, string email, string password, string confirm, string message)
        {
            using (AppHarness app = StartRegistration())
            {
                Type(app, 1, firstName);
                Type(app, 2, surname);
                if (company != null)
                    Do(app, "pick 3 " + company);
                Type(app, 5, email);
                Type(app, 7, password);
                Type(app, 8, confirm);
                Use(app, "tap", "Register", until: message);

                Assert.Contains(message, app.Screen);
                Assert.Equal(10, Rows(app, "MultiUser").Count);
            }
        }

        /// <summary>A company added while registering is stored and chosen in the list.</summary>
        [Fact]
        public void AddedCompanyIsChosenForTheRegistration()
        {
            using (AppHarness app = StartRegistration())
            {
                Use(app, "tap", "plus.png");
                Use(app, "type", "Company Name", "Hill Farm Care");
                Use(app, "type", "1st line of Address", "2 Hill Lane");
                Use(app, "type", "Post Code", "HX1 1AA");
                Use(app, "tap", "Add Company", until: "Successfully added");

                Assert.Contains("Successfully added Hill Farm Care as a company.", app.Screen);
                Assert.Contains("Oak Lodge Nursing | Hill Farm Care > Hill Farm Care", app.Screen);
                Assert.Equal(79778, (int)Rows(app, "Multi").Single(r => (string)r["CompanyName"] == "Hill Farm Care")["Parent_MultiId"]);
            }
        }

        /// <summary>A company needs a name, a first address line and a postcode.</summary>
        [Theory]
        [InlineData("", "2 Hill Lane", "HX1 1AA", "You must specify a name")]
        [InlineData("Hill Farm Care", "", "HX1 1AA", "the first line of your company's address")]
        [InlineData("Hill Farm Care", "2 Hill Lane", "", "You must specify a postcode")]
        public void AddCompanyNeedsNameAddressAndPostcode(string name, string address, string postcode, string message)
        {
            using (AppHarness app = StartRegistration())
            {
                Use(app, "tap", "plus.png");
                Type(app, 1, name);
                Type(app, 2, address);
                Type(app, 3, postcode);
                Use(app, "tap", "Add Company");

                Assert.Contains(message, app.Screen);
                Assert.Equal(6, Rows(app, "Multi").Count);
            }
        }
        #endregion

        #region Expired session, resume, push notification
        /// <summary>
        /// When the app resumes, the (HIT) brand menu's refresh finds the session
        /// expired and "Sign in" restarts at the landing page; any other failure only tells the user.
        /// </summary>
        [Theory]
        [InlineData(true, "Oops, it appears your session expired.", "Sign in", "== (Landing) ==")]
        [InlineData(false, "We had an error whilst getting your data", "Close", "== (Menu) ==")]
        public void ResumeWithALostSessionOrServiceTellsTheUser(bool expired, string message, string answer, string screen)
        {
            using (AppHarness app = new AppHarness(s_Data))
            {
                SignIn(app, "hal", "pass");
                if (expired)
                {
                    lock (app.Service.Tables)
                    {
                        app.Service.Tables["Sessions"].Clear();
                    }
                }
                else
                {
                    app.Service.Dispose();
                }

                OnMainThread(app, () => Application.Current.SendResume(), message);

                Assert.Contains(message, app.Screen);
                Do(app, "answer " + answer);
                Assert.StartsWith(screen, app.Screen);
            }
        }

        /// <summary>
        /// After more than 55 minutes away the app is launched again; after less the menu refreshes
        /// its counts (news read meanwhile are no longer counted).
        /// </summary>
        [Theory]
        [InlineData(56, true, "99+")]
        [InlineData(54, false, "7")]
        public void ResumeRelaunchesAfter55MinutesElseRefreshes(int minutesAway, bool relaunched, string newsCount)
        {
            using (AppHarness app = new AppHarness(s_Data))
            {
                AddUnread(app, 120, 0);
                SignIn(app, "guestuser", "gupass");
                lock (app.Service.Tables)
                {
                    foreach (JObject o_News in app.Service.Tables["News"].Skip(7))
                        o_News["HasRead"] = 1;
                }
                bool b_Launched = false;

                OnMainThread(app, () => BaseMenuData.HandleResume(DateTime.Now.AddMinutes(-minutesAway), () => b_Launched = true), "\n" + newsCount + "\n");

                Assert.Equal(relaunched, b_Launched);
                string[] sa_Lines = app.Screen.Split('\n').Select(s => s.TrimEnd('\r')).ToArray();
                Assert.Equal(newsCount, sa_Lines[Array.IndexOf(sa_Lines, "News") - 1]);
            }
        }

        /// <summary>
        /// On resume the id a push notification left opens its page over the menu; a stored value
        /// that is no number is skipped.
        /// </summary>
        [Theory]
        [InlineData("BravatecMobileConsolePushMessageIdToLaunch", "501", "(MessagesPage) ==")]
        [InlineData("BravatecMobileConsolePushNewsIdToLaunch", "401", "(NewsPage) ==")]
        [InlineData("BravatecMobileConsolePushUserUploadIdSubmitted", "301", "(SocialLearning) ==")]
        [InlineData("BravatecMobileConsolePushUserUploadIdApproved", "302", "(SocialLearning) ==")]
        [InlineData("BravatecMobileConsolePushMessageIdToLaunch", "abc", "== (Menu) ==")]
        public void PushNotificationOpensItsPageOnResume(string key, string id, string screen)
        {
            using (AppHarness app = new AppHarness(s_Data))
            {
                SignIn(app, "amy", "amypass");
                Settings.Save(key, id);

                OnMainThread(app, () => Application.Current.SendResume());

                Assert.Contains(screen, app.Screen.Split('\n')[0]);
                Assert.Equal(id == "abc" ? id : "", Settings.Load(key));
            }
        }
        #endregion

        #region E-mail prompt, log out, badge
        /// <summary>
        /// With RequestEmails on (and the menu drawn after the check), an account without a
        /// notification e-mail is asked for one; a valid address is saved and the menu drawn, an invalid one is
        /// not saved.
        /// </summary>
        [Theory]
        [InlineData("amy@example.com", "amy@example.com", "== (Menu) ==")]
        [InlineData("not an email", "", "== Personal details (PersonalDetails) ==")]
        [InlineData(null, "", "== Personal details (PersonalDetails) ==")]
        public void AccountWithoutEmailIsAskedForOne(string email, string stored, string screen)
        {
            using (AppHarness app = Start(o =>
            {
                o.RequestEmails = true;
                o.MenuData = new TwoGridLayout(o) { RenderOnCreation = false };
            }))
            {
                SignIn(app, "amy", "amypass");
                Do(app, "show", "Personal details");
                Assert.StartsWith("== Personal details (PersonalDetails) ==", app.Screen);

                if (email != null)
                    Use(app, "type", "entry", email);
                Use(app, "tap", "Save");
                Do(app, "answer Yes", screen);

                Assert.StartsWith(screen, app.Screen);
                Assert.DoesNotContain("error:", app.Screen);
                Assert.Equal(stored, (string)Rows(app, "NotificationEmails").Single()["Email_Address"]);
            }
        }

        /// <summary>Sign Out (HIT brand menu) asks; Yes records it and opens the landing page.</summary>
        [Theory]
        [InlineData("Yes", "== (Landing) ==", 1)]
        [InlineData("Cancel", "== (Menu) ==", 0)]
        public void SignOutAsksThenReturnsToTheLandingPage(string answer, string screen, int logged)
        {
            using (AppHarness app = new AppHarness(s_Data))
            {
                SignIn(app, "hal", "pass");
                Use(app, "tap", "Sign Out");
                Assert.Contains("-- alert: Log out --", app.Screen);

                Do(app, "answer " + answer, screen);

                Assert.StartsWith(screen, app.Screen);
                Assert.Equal(logged, Rows(app, "ActivityLog").Count(r => (int)r["ActivityId"] == 11));
            }
        }

        /// <summary>
        /// The guest menu's tiles show their counts of what is stored (unread news, 99+ above 99, and
        /// event requests awaiting the guest); with a saved login the app badge counts the tiles that have some.
        /// </summary>
        [Theory]
        [InlineData(true, 2)]
        [InlineData(false, 0)]
        public void MenuBubblesShowCountsAndTheBadgeCountsTiles(bool remember, int badge)
        {
            using (AppHarness app = new AppHarness(s_Data))
            {
                AddUnread(app, 120, 3);
                Do(app, "tap " + app.Item("Log In"));
                Use(app, "type", "Username", "guestuser");
                Use(app, "type", "Password", "gupass");
                if (remember)
                    Use(app, "toggle", "switch");
                Use(app, "tap", "Sign in", until: "\n3\n");

                string[] sa_Lines = app.Screen.Split('\n').Select(s => s.TrimEnd('\r')).ToArray();
                Assert.Equal("99+", sa_Lines[Array.IndexOf(sa_Lines, "News") - 1]);
                Assert.Equal("3", sa_Lines[Array.IndexOf(sa_Lines, "Events") - 1]);
                Assert.Equal((int?)badge, DependencyService.Get<IDevice>().GetNotificationBadgeCount());
            }
        }
        #endregion

        #region Menu layout
        /// <summary>
        /// Each menu layout shows the tiles the company's config keys allow and the user's
        /// features turn on (Incidents), and no others.
        /// </summary>
        [Theory]
        [InlineData(MenuLayouts.TwoGrid)]
        [InlineData(MenuLayouts.ThreeGrid)]
        [InlineData(MenuLayouts.ThreeGridCircle)]
        [InlineData(MenuLayouts.TwoGridSeperator)]
        [InlineData(MenuLayouts.TwoGridButterfly)]
        [InlineData(MenuLayouts.PrilevioLayout)]
        public void MenuLayoutShowsTheTilesTheUserHas(MenuLayouts layout)
        {
            using (AppHarness app = Start(o => o.MenuData = MenuLayout.Generate(layout, o)))
            {
                SignIn(app, "amy", "amypass");

                Assert.Equal(new[] { "Courses", "News", "Incidents" }, Tiles(app, "Courses", "News", "Incidents", "Rotas", "Events"));
            }
        }

        /// <summary>A layout the shell has no menu for gives none.</summary>
        [Fact]
        public void UnknownMenuLayoutGivesNoMenu()
        {
            Assert.Null(MenuLayout.Generate((MenuLayouts)99, null));
        }

        /// <summary>
        /// IncludedMenuTiles leaves only the tiles it names, and a tile in TileClicks runs the
        /// brand's action instead of its own.
        /// </summary>
        [Fact]
        public void IncludedTilesAndTileClicksShapeTheMenu()
        {
            using (AppHarness app = Start(o =>
            {
                o.IncludedMenuTiles = new List<string> { "News" };
                o.TileClicks = new Dictionary<string, Action> { { "News", () => Device.OpenUri(new Uri("https://news.example/")) } };
                o.MenuData = MenuLayout.Generate(MenuLayouts.TwoGrid, o);
            }))
            {
                SignIn(app, "amy", "amypass");
                Assert.Equal(new[] { "News" }, Tiles(app, "Courses", "News", "Incidents"));

                Use(app, "tap", "News");

                Assert.Contains("open uri: https://news.example/", app.Screen);
                Assert.StartsWith("== (Menu) ==", app.Screen);
            }
        }
        #endregion
    }
}
