/*
 * Drives the guest's Miles and Reward Card tiles through AppHarness against the in-memory tables
 * built from s_Data, then checks both the screen text and the rows the service stored. Every test
 * opens its own harness, often edits the service tables first while holding a lock, walks the
 * screen with tap, pick, type and answer commands, and reads the newest point row with Last() to
 * check what was saved. OpenHub, OpenPrize and AssertEarners are shared helpers: OpenPrize builds
 * on OpenHub, and AssertEarners expects the two earner rows every stored point gets. The miles and
 * leaderboard figures asserted below all come from the seeded points 1–4.
 */
using System;
using System.Linq;
using System.Text.RegularExpressions;
using Bravatec.Xamarin.Shell;
using Newtonsoft.Json.Linq;
using Xamarin.Forms;
using Xunit;
using DataManager = Bravatec.Xamarin.Shell.DataManager;

namespace GarteNo.Tests
{
    /// <summary>
    /// Miles, prizes, leaderboards and the reward card, from the shell menu's Miles and Reward Card tiles
    /// (the guest's menu). Gina works at York Cafe with Priya and Owen; Ella works at Harrogate Kitchen.
    /// </summary>
    public class PointsTests
    {
        /// <summary>
        /// Seeded data for company 8001: the guest 40001 and two colleagues at site 801, one person
        /// at site 802. Points 1–4 each have a person earner (table 2) and a site earner (table
        /// 50). Key-250 rows are gift reasons; their table-17 child rows hold a description (key
        /// 251) and a miles value (key 252). Key-858 rows hold "cost;name" prizes, and each prize
        /// document's ItemId is that row's Id. The key-874 row holds the PIN value 4321 and the
        /// key-877 row holds the value 10.
        /// </summary>
        private const string s_Data = @"{
            ""Users"": [ { ""Username"": ""guestuser"", ""Password"": ""gupass"", ""MultiUserId"": 40001, ""SingleId"": 0 } ],
            ""MultiUser"": [
                { ""MultiUserId"": 40001, ""MultiId"": 8001, ""UserName"": ""guestuser"", ""Firstname"": ""Gina"", ""Surname"": ""Hale"", ""Admin"": 0, ""SiteId"": 801 },
                { ""MultiUserId"": 40002, ""MultiId"": 8001, ""UserName"": ""pshah"", ""Firstname"": ""Priya"", ""Surname"": ""Shah"", ""Position"": ""Shift Lead"", ""SiteId"": 801 },
                { ""MultiUserId"": 40003, ""MultiId"": 8001, ""UserName"": ""ohart"", ""Firstname"": ""Owen"", ""Surname"": ""Hart"", ""SiteId"": 801 },
                { ""MultiUserId"": 40004, ""MultiId"": 8001, ""UserName"": ""ebrook"", ""Firstname"": ""Ella"", ""Surname"": ""Brook"", ""SiteId"": 802 }
            ],
            ""Generic_Configuration"": [
                { ""Id"": 1, ""Generic_Configuration_Table_Id"": 1, ""Generic_Configuration_Key_Id"": 809, ""Parent_Id"": 8001, ""Value"": ""1"" },
                { ""Id"": 2, ""Generic_Configuration_Table_Id"": 1, ""Generic_Configuration_Key_Id"": 386, ""Parent_Id"": 8001, ""Value"": ""1"" },
                { ""Id"": 11, ""Generic_Configuration_Table_Id"": 1, ""Generic_Configuration_Key_Id"": 250, ""Parent_Id"": 8001, ""Value"": ""Great customer feedback"" },
                { ""Id"": 12, ""Generic_Configuration_Table_Id"": 1, ""Generic_Configuration_Key_Id"": 250, ""Parent_Id"": 8001, ""Value"": ""Covered a shift"" },
                { ""Id"": 13, ""Generic_Configuration_Table_Id"": 17, ""Generic_Configuration_Key_Id"": 251, ""Parent_Id"": 11, ""Value"": ""A glowing customer review"" },
                { ""Id"": 14, ""Generic_Configuration_Table_Id"": 17, ""Generic_Configuration_Key_Id"": 252, ""Parent_Id"": 11, ""Value"": ""50"" },
                { ""Id"": 15, ""Generic_Configuration_Table_Id"": 17, ""Generic_Configuration_Key_Id"": 251, ""Parent_Id"": 12, ""Value"": ""Covering a colleague's shift"" },
                { ""Id"": 16, ""Generic_Configuration_Table_Id"": 17, ""Generic_Configuration_Key_Id"": 252, ""Parent_Id"": 12, ""Value"": ""25"" },
                { ""Id"": 17, ""Generic_Configuration_Table_Id"": 1, ""Generic_Configuration_Key_Id"": 877, ""Parent_Id"": 8001, ""Value"": ""10"" },
                { ""Id"": 18, ""Generic_Configuration_Table_Id"": 1, ""Generic_Configuration_Key_Id"": 874, ""Parent_Id"": 8001, ""Value"": ""4321"" },
                { ""Id"": 21, ""Generic_Configuration_Table_Id"": 1, ""Generic_Configuration_Key_Id"": 858, ""Parent_Id"": 8001, ""Value"": ""100;Free coffee"" },
                { ""Id"": 22, ""Generic_Configuration_Table_Id"": 1, ""Generic_Configuration_Key_Id"": 858, ""Parent_Id"": 8001, ""Value"": ""300;Cinema tickets"" },
                { ""Id"": 31, ""Generic_Configuration_Table_Id"": 2, ""Generic_Configuration_Key_Id"": 167, ""Parent_Id"": 40001, ""Value"": ""Upload Complete"" }
            ],
            ""Documents"": [
                { ""DocumentId"": 41, ""DocumentType"": ""Prizes"", ""ItemId"": 21, ""MultiUserId"": -1, ""FileName"": ""coffee.png"", ""Active"": 1 },
                { ""DocumentId"": 42, ""DocumentType"": ""Prizes"", ""ItemId"": 22, ""MultiUserId"": -1, ""FileName"": ""cinema.png"", ""Active"": 1 }
            ],
            ""Sites"": [
                { ""SiteId"": 801, ""SiteName"": ""York Cafe"", ""MultiId"": 8001 },
                { ""SiteId"": 802, ""SiteName"": ""Harrogate Kitchen"", ""MultiId"": 8001 }
            ],
            ""Generic_Period"": [ { ""Id"": 61, ""Parent_Id"": 8001, ""Type_Id"": 3 } ],
            ""Generic_League_Point"": [
                { ""Id"": 1, ""MultiId"": 8001, ""Value"": 150, ""Notes"": ""Gift"" }, { ""Id"": 2, ""MultiId"": 8001, ""Value"": 220, ""Notes"": ""Customer review"" },
                { ""Id"": 3, ""MultiId"": 8001, ""Value"": 150, ""Notes"": ""Gift"" }, { ""Id"": 4, ""MultiId"": 8001, ""Value"": 80, ""Notes"": ""Covered a shift"" }
            ],
            ""Generic_League_Point_Earner"": [
                { ""Point_Id"": 1, ""Parent_Id"": 40001, ""Generic_Configuration_Table_Id"": 2 }, { ""Point_Id"": 1, ""Parent_Id"": 801, ""Generic_Configuration_Table_Id"": 50 },
                { ""Point_Id"": 2, ""Parent_Id"": 40002, ""Generic_Configuration_Table_Id"": 2 }, { ""Point_Id"": 2, ""Parent_Id"": 801, ""Generic_Configuration_Table_Id"": 50 },
                { ""Point_Id"": 3, ""Parent_Id"": 40003, ""Generic_Configuration_Table_Id"": 2 }, { ""Point_Id"": 3, ""Parent_Id"": 801, ""Generic_Configuration_Table_Id"": 50 },
                { ""Point_Id"": 4, ""Parent_Id"": 40004, ""Generic_Configuration_Table_Id"": 2 }, { ""Point_Id"": 4, ""Parent_Id"": 802, ""Generic_Configuration_Table_Id"": 50 }
            ],
            ""Staff_Discount_Card"": [ { ""Id"": 71, ""MultiUserId"": 40001, ""Active"": 1, ""Card_Type"": ""ACTIVE"", ""Discount_Card_Number"": ""TLG 0045 2117"", ""Cloud_Object_Id"": 72 } ],
            ""Images"": [ { ""Id"": 72, ""MultiUserId"": 40001, ""Bytes"": [ 137, 80, 78, 71, 13, 10, 26, 10 ] } ],
            ""Generic_Achievement"": [
                { ""MultiUserId"": 40001, ""Id"": 81, ""Name"": ""Induction"", ""CDN_Icon_Address"": ""https://cdn.example.com/induction.png"", ""Achieved"": 1 },
                { ""MultiUserId"": 40001, ""Id"": 82, ""Name"": ""First gift"", ""CDN_Icon_Address"": ""https://cdn.example.com/gift.png"", ""Achieved"": 0 }
            ]
        }";

        #region The hub and gifts
        /// <summary>
        /// The Miles tile shows my picture and my miles (the sum of my points); the passport is "Coming
        /// Soon".
        /// </summary>
        [Fact]
        public void HubShowsMyMilesAndThePassportIsComingSoon()
        {
            // Each test builds its own harness from s_Data and disposes it at the end of the using
            // block.
            using (AppHarness app = new AppHarness(s_Data))
            {
                // Table edits in these tests are made while holding this lock on the Tables
                // dictionary.
                lock (app.Service.Tables)
                {
                    // Point 5 gives 25 more miles, so the guest's total becomes 150 (point 1) + 25
                    // = 175.
                    app.Service.Tables["Generic_League_Point"].Add(JObject.Parse(@"{ ""Id"": 5, ""MultiId"": 8001, ""Value"": 25 }"));
                    // Only a person earner row is added here, which is enough for the guest's own
                    // total.
                    app.Service.Tables["Generic_League_Point_Earner"].Add(JObject.Parse(@"{ ""Point_Id"": 5, ""Parent_Id"": 40001, ""Generic_Configuration_Table_Id"": 2 }"));
                }

                OpenHub(app);

                // The total and the word "miles" sit on lines of their own; \r? accepts either
                // line ending.
                Assert.Matches(@"\r?\n175\r?\nmiles", app.Screen);
                // The profile picture URL is built from the service's address, so the check works
                // wherever the harness service runs.
                Assert.Contains("image: " + app.Service.Address + "/files/userprofilepics/31.jpg", app.Screen);

                app.Run("tap " + app.Tile("PASSPORT"));

                Assert.Contains("-- alert: Coming Soon --", app.Screen);
                Assert.Contains("Achievements will be unlocked soon.", app.Screen);
            }
        }

        /// <summary>
        /// SEND GIFT stays off until a colleague and a reason are picked; the reason shows its miles;
        /// confirming stores the point and its earners (the colleague, their site), says the gift is on route, and the
        /// leaderboard then counts it.
        /// </summary>
        [Fact]
        public void GiftSendsMilesToAColleague()
        {
            using (AppHarness app = new AppHarness(s_Data))
            {
                OpenHub(app);
                app.Run("tap " + app.Item("SEND GIFT"));
                app.WaitFor("Pick Reason");

                // With neither a colleague nor a reason chosen, the button is shown with the
                // "(disabled)" suffix.
                Assert.Contains("button \"SEND GIFT\" (disabled)", app.Screen);

                app.Run("pick " + app.Item("Pick User") + " Priya Shah");

                // Choosing a colleague alone is not enough to enable the button.
                Assert.Contains("button \"SEND GIFT\" (disabled)", app.Screen);

                app.Run("pick " + app.Item("Pick Reason") + " Covered a shift");

                // The \r characters are removed so that "SEND GIFT" followed directly by a newline
                // proves the "(disabled)" suffix is gone.
                Assert.Contains("button \"SEND GIFT\"\n", app.Screen.Replace("\r", ""));
                // 25 is the key-252 value in row 16, the child of reason row 12 ("Covered a
                // shift").
                Assert.Matches(@"\r?\n25\r?\nMiles", app.Screen);

                app.Run("tap " + app.Item("SEND GIFT"));

                // The prompt uses the reason's key-251 description, not its key-250 name.
                Assert.Contains("You are about to award Priya Shah with 25 Miles for Covering a colleague's shift", app.Screen);

                app.Run("answer OK");
                app.WaitFor("You gift is on route");

                // The gift is expected to be the row appended last.
                JObject o_Point = app.Service.Tables["Generic_League_Point"].Last();
                Assert.Equal("25", (string)o_Point["Value"]);
                // The stored Parent_Id 16 is the configuration row that holds the 25 miles.
                Assert.Equal(16, (int)o_Point["Parent_Id"]);
                Assert.Equal("Covering a colleague's shift", (string)o_Point["Notes"]);
                AssertEarners(app, (int)o_Point["Id"], 40002, 801);

                // This second OK dismisses the "on route" alert and returns to the hub.
                app.Run("answer OK");

                Assert.Contains("(PointsHub)", app.Screen);

                app.Run("tap " + app.Tile("LEADERBOARDS"));
                // The colleague's 220 from point 2 plus the 25 just gifted gives 245, still in
                // first place.
                app.WaitFor("row: 1 | Priya Shah | York Cafe | 245");
            }
        }

        /// <summary>
        /// My own passport can't gift me; SEARCH USERS opens a colleague's, whose Send Gift gives
        /// this month's miles (config 877) to them and their site.
        /// </summary>
        [Fact]
        public void ProfileGiftsThisMonthsMilesToAColleagueNotMe()
        {
            using (AppHarness app = new AppHarness(s_Data))
            {
                OpenHub(app);
                app.Run("tap " + app.Item("userprofilepics/31.jpg"));

                Assert.Contains("My User Profile", app.Screen);
                // 10 is the value of the key-877 row (Id 17).
                Assert.Matches(@"\r?\n10\r?\nmiles remaining to gift this month", app.Screen);

                app.Run("tap " + app.Item("Send Gift"));

                Assert.Contains("You can't gift yourself miles", app.Screen);

                app.Run("answer OK");
                app.Run("tap " + app.Item("SEARCH USERS"));
                // Typing "pri" filters the search results down to the matching colleague.
                app.Run("type " + app.Item("Search users") + " pri");
                app.WaitFor("row: Priya Shah");
                app.Run("tap " + app.Item("row: Priya Shah"));
                // The colleague's position appearing on screen shows that their profile page has
                // loaded.
                app.WaitFor("Shift Lead");
                app.Run("tap " + app.Item("Send Gift"));

                // The expected text is matched exactly as the app writes it, including the missing
                // space before 10.
                Assert.Contains("You are about to gift this months10 miles to Priya Shah", app.Screen);

                app.Run("answer OK");
                app.WaitFor("You have gifted 10 points to Priya Shah");

                JObject o_Point = app.Service.Tables["Generic_League_Point"].Last();
                Assert.Equal("10", (string)o_Point["Value"]);
                // Parent_Id 17 is the key-877 row that supplied the 10 miles.
                Assert.Equal(17, (int)o_Point["Parent_Id"]);
                AssertEarners(app, (int)o_Point["Id"], 40002, 801);
            }
        }

        /// <summary>
        /// ACTIVITY lists everyone's miles with their kind.
        /// </summary>
        [Fact]
        public void ActivityListsEveryonesMiles()
        {
            using (AppHarness app = new AppHarness(s_Data))
            {
                OpenHub(app);
                app.Run("tap " + app.Tile("ACTIVITY"));
                // The screen is waited on until the row for the person at site 802 appears before
                // the rows are checked.
                app.WaitFor("row: Ella Brook");

                // Each row shows a point's Notes as its kind, together with its Value.
                Assert.Contains("row: Gina Hale | Gift | 150 | miles", app.Screen);
                Assert.Contains("row: Priya Shah | Customer review | 220 | miles", app.Screen);
                Assert.Contains("row: Ella Brook | Covered a shift | 80 | miles", app.Screen);
            }
        }
        #endregion

        #region Prizes
        /// <summary>
        /// PRIZES shows the prizes with their cost; the manager's PIN redeems one, storing its
        /// negative miles for me and my site; the hub then shows my miles less the prize.
        /// </summary>
        [Fact]
        public void PrizeIsRedeemedWithTheManagersPin()
        {
            using (AppHarness app = new AppHarness(s_Data))
            {
                // The guest holds 150 miles, enough for the 100-mile prize.
                OpenPrize(app, "100 miles");

                Assert.Contains("Free coffee", app.Screen);
                // The prize image path is "DocumentId_FileName" under /files/documents, here
                // document 41.
                Assert.Contains("image: " + app.Service.Address + "/files/documents/41_coffee.png", app.Screen);
                // REDEEM stays disabled until a PIN has been typed.
                Assert.Contains("button \"REDEEM\" (disabled)", app.Screen);

                // 4321 matches the key-874 row, so the redeem goes through.
                app.Run("type " + app.Item("Enter PIN") + " 4321");
                app.Run("tap " + app.Item("REDEEM"));
                app.WaitFor("Prize has been redeemed");

                JObject o_Point = app.Service.Tables["Generic_League_Point"].Last();
                // A redeem is stored as a negative point worth the prize's cost.
                Assert.Equal(-100, (int)o_Point["Value"]);
                // Parent_Id 21 is the key-858 row "100;Free coffee".
                Assert.Equal(21, (int)o_Point["Parent_Id"]);
                AssertEarners(app, (int)o_Point["Id"], 40001, 801);

                app.Run("answer OK");
                // A PIN typed again doesn't offer the same prize a second time.
                app.Run("type " + app.Item("Enter PIN") + " 1234");
                Assert.Contains("button \"REDEEM\" (disabled)", app.Screen);
                // These three backs leave the prize page, the prize list and the hub, so tapping
                // Miles again reloads the total.
                app.Run("back");
                app.Run("back");
                app.Run("back");
                app.Run("tap " + app.Tile("Miles"));
                app.WaitFor("userprofilepics/31.jpg");

                // The earlier 150 less the 100-mile prize leaves 50.
                Assert.Matches(@"\r?\n50\r?\nmiles", app.Screen);
            }
        }

        /// <summary>
        /// Too few miles, a wrong PIN, and a company without a PIN redeem nothing.
        /// </summary>
        [Theory]
        [InlineData("300 miles", null, false, "You don't have enough miles to redeem this prize")]
        [InlineData("100 miles", "1111", false, "Incorrect Code")]
        [InlineData("100 miles", "4321", true, null)]
        public void PrizeIsNotRedeemed(string prize, string pin, bool noPin, string message)
        {
            using (AppHarness app = new AppHarness(s_Data))
            {
                // The no-PIN case deletes the key-874 rows before the prize page is opened.
                if (noPin)
                {
                    lock (app.Service.Tables)
                    {
                        // Every row with key 874 is removed, so the company ends up with no PIN at
                        // all.
                        app.Service.Tables["Generic_Configuration"].RemoveAll(r => (int)r["Generic_Configuration_Key_Id"] == 874);
                    }
                }

                OpenPrize(app, prize);
                // The 300-mile case types no PIN; its message appears as soon as the prize is
                // tapped, since 150 is less than 300.
                if (pin != null)
                {
                    app.Run("type " + app.Item("Enter PIN") + " " + pin);
                    app.Run("tap " + app.Item("REDEEM"));
                }

                if (message != null)
                {
                    Assert.Contains(message, app.Screen);
                }
                else
                {
                    // With no PIN configured, tapping REDEEM shows no alert and leaves the button
                    // on screen.
                    Assert.DoesNotContain("-- alert", app.Screen);
                    Assert.Contains("button \"REDEEM\"", app.Screen);
                }
                // 4 is the number of seeded points, so no redeem was stored in any case.
                Assert.Equal(4, app.Service.Tables["Generic_League_Point"].Count);
            }
        }
        #endregion

        #region Leaderboards and the other pages
        /// <summary>
        /// The global board ranks everyone (ties share "2="), my rank is in the footer; the site
        /// board ranks the sites; my site's board keeps my site's people.
        /// </summary>
        [Fact]
        public void LeaderboardsRankPeopleSitesAndMySite()
        {
            using (AppHarness app = new AppHarness(s_Data))
            {
                OpenHub(app);
                app.Run("tap " + app.Tile("LEADERBOARDS"));
                // The screen is waited on until the last rank (4) has been drawn.
                app.WaitFor("row: 4 | Ella Brook");

                Assert.Contains("row: 1 | Priya Shah | York Cafe | 220", app.Screen);
                // The two 150-mile totals share rank "2=", and the rank after them is 4, not 3.
                Assert.Contains("row: 2= | Gina Hale | York Cafe | 150", app.Screen);
                Assert.Contains("row: 2= | Owen Hart | York Cafe | 150", app.Screen);
                // Besides the row, the guest's own rank appears as separate lines in the footer.
                Assert.Matches(@"\r?\n2=\r?\nGina Hale\r?\nYork Cafe\r?\n150\r?\n", app.Screen);

                app.Run("pick " + app.Item("picker") + " Site Leaderboard");
                // York's total is 220 + 150 + 150 = 520; site 802 has only point 4, worth 80.
                app.WaitFor("row: 1 | York Cafe | 520");

                Assert.Contains("row: 2 | Harrogate Kitchen | 80", app.Screen);

                app.Run("pick " + app.Item("picker") + " Leaderboard at York Cafe");
                app.WaitFor("row: 1 | Priya Shah");

                // The per-site board lists only people at 801, so the person at 802 is absent.
                Assert.DoesNotContain("Ella Brook", app.Screen);
            }
        }

        /// <summary>
        /// FAQS, T&amp;Cs and the admin cog open their pages; the admin page's SAVE stores nothing.
        /// </summary>
        [Theory]
        [InlineData("FAQS", "Frequently Asked Questions")]
        [InlineData("T&Cs", "Terms & Conditions")]
        [InlineData("cog.png", "button \"SAVE\"")]
        public void InfoPagesOpen(string item, string text)
        {
            using (AppHarness app = new AppHarness(s_Data))
            {
                OpenHub(app);
                app.Run("tap " + app.Item(item));

                Assert.Contains(text, app.Screen);

                // Only the cog case goes on to tap SAVE.
                if (item == "cog.png")
                {
                    // The ActivityLog row count, taken before SAVE, is used as the measure of
                    // calls the service received.
                    int i_Calls = app.Service.Tables["ActivityLog"].Count;
                    app.Run("tap " + app.Item("SAVE"));

                    Assert.Contains("(PointManager)", app.Screen);
                    // An unchanged count shows SAVE wrote nothing.
                    Assert.Equal(i_Calls, app.Service.Tables["ActivityLog"].Count);
                }
            }
        }

        /// <summary>
        /// The stamps page (nothing opens it: the passport is "Coming Soon") shows the stamps, and a
        /// stamp opens the stamp summary.
        /// </summary>
        [Fact]
        public void AchievementsShowTheStampsAndTheSummary()
        {
            using (AppHarness app = new AppHarness(s_Data))
            {
                // The test signs in directly and pushes the page itself, because no tile leads to
                // it.
                app.SignIn("guestuser", "gupass");
                DataManager dm = (DataManager)Bravatec.Xamarin.Forms.Menu.Menu.DataManager;
                // The page is pushed on the main thread, the thread the app's UI runs on.
                Device.BeginInvokeOnMainThread(() => Application.Current.MainPage.Navigation.PushAsync(new Achievements(dm, dm.Options, null)));
                app.WaitFor("First gift");

                // Both stamps appear as numbered items, in row order.
                Assert.Matches(@"\[\d+\] Induction\r?\n\[\d+\] First gift", app.Screen);

                // The first stamp tapped is the one with Achieved set to 1.
                app.Run("tap " + app.Item("Induction"));

                Assert.Contains("Stamp Summary", app.Screen);
            }
        }
        #endregion

        #region Reward card
        /// <summary>
        /// The Reward Card tile shows my card number, status and photo; reporting it lost asks first,
        /// then marks it lost.
        /// </summary>
        [Fact]
        public void RewardCardShowsTheCardAndIsReportedLost()
        {
            using (AppHarness app = new AppHarness(s_Data))
            {
                // The tile is opened and the screen waited on until the card number appears.
                app.OpenTile("Reward Card", "TLG 0045 2117");

                Assert.Contains("Status: Active", app.Screen);
                // The photo comes from Images row 72, which the card's Cloud_Object_Id points to,
                // and is drawn from a stream rather than a URL.
                Assert.Contains("image: (stream)", app.Screen);

                app.Run("tap " + app.Item("Report stolen/lost card"));

                Assert.Contains("Are you sure you wish to report your reward card as lost/stolen?", app.Screen);

                app.Run("answer Cancel");

                // Cancelling the prompt leaves the stored card type unchanged.
                Assert.Equal("ACTIVE", (string)app.Service.Tables["Staff_Discount_Card"].Single()["Card_Type"]);

                app.Run("tap " + app.Item("Report stolen/lost card"));
                app.Run("answer Yes");
                app.WaitFor("Status: Lost/Stolen");

                Assert.Equal("LOST", (string)app.Service.Tables["Staff_Discount_Card"].Single()["Card_Type"]);
                // Once the card is marked lost, the report option is no longer offered.
                Assert.DoesNotContain("Report stolen/lost card", app.Screen);
            }
        }

        /// <summary>
        /// With no card the page says "No card found" and offers no report.
        /// </summary>
        [Fact]
        public void RewardCardWithoutACardSaysNoCardFound()
        {
            using (AppHarness app = new AppHarness(s_Data))
            {
                lock (app.Service.Tables)
                {
                    // Clearing the table leaves the guest with no card row at all.
                    app.Service.Tables["Staff_Discount_Card"].Clear();
                }

                app.OpenTile("Reward Card", "No card found");

                // With no card row, the status reads N/A.
                Assert.Contains("Status: N/A", app.Screen);
                Assert.DoesNotContain("Report stolen/lost card", app.Screen);
            }
        }
        #endregion

        #region Helpers

        /// <summary>
        /// Opens the miles hub and waits for my miles.
        /// </summary>
        private static void OpenHub(AppHarness app)
        {
            // The profile picture appearing is taken as the sign that the hub has loaded.
            app.OpenTile("Miles", "userprofilepics/31.jpg");
        }

        /// <summary>
        /// Opens PRIZES and taps the prize with the cost.
        /// </summary>
        private static void OpenPrize(AppHarness app, string cost)
        {
            OpenHub(app);
            app.Run("tap " + app.Tile("PRIZES"));
            // The 300-mile prize's button appearing shows the prize list has been drawn.
            app.WaitFor("300 miles");
            // The screen is split into lines with any trailing \r removed, so the lines match on
            // either line ending.
            string[] sa_Lines = app.Screen.Split('\n').Select(l => l.TrimEnd('\r')).ToArray();
            // FindIndex returns -1 when no button shows the cost; Take(-1) then yields no lines,
            // and Last throws.
            int i_Cost = Array.FindIndex(sa_Lines, l => l.Contains("button \"" + cost + "\""));
            // The item to tap is the last "[n] tap:" line above the cost button, and n is its
            // number.
            string s_Tap = sa_Lines.Take(i_Cost).Select(l => Regex.Match(l, @"^\[(\d+)\] tap:")).Last(m => m.Success).Groups[1].Value;
            app.Run("tap " + s_Tap);
        }

        /// <summary>
        /// The point's two earners: the person (table 2) and the site (table 50).
        /// </summary>
        private static void AssertEarners(AppHarness app, int pointId, int multiUserId, int siteId)
        {
            // The earner rows are projected into anonymous objects, whose equality compares field
            // by field.
            var l_Earners = app.Service.Tables["Generic_League_Point_Earner"].Where(r => (int)r["Point_Id"] == pointId).Select(r => new { Point = (int)r["Point_Id"], Parent = (int)r["Parent_Id"], Table = (int)r["Generic_Configuration_Table_Id"] }).ToList();
            // The comparison is ordered: the person row (table 2) must come before the site row
            // (table 50).
            Assert.Equal(new[] { new { Point = pointId, Parent = multiUserId, Table = 2 }, new { Point = pointId, Parent = siteId, Table = 50 } }, l_Earners);
        }
        #endregion
    }
}
