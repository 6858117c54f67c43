using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using System.Threading;
using Bravatec.Xamarin.Forms;
using Bravatec.Xamarin.Shell;
using Bravatec.Xamarin.Shell.Menu;
using Newtonsoft.Json.Linq;
using Xamarin.Forms;
using Xunit;
using DataManager = Bravatec.Xamarin.Shell.DataManager;

namespace GarteNo.Tests
{
    /// <summary>
    /// Issue 24: task sheets, the user profile, dashboards, emotions, rotas and the other screens of
    /// the shell (the guest menu's tiles, the menu layouts and the pages only a caller opens).
    /// </summary>
    public class OtherScreensTests
    {
        /// <summary>
        /// A brand on one of the shell's menus (the circle menu unless another is given), with the
        /// user profile's site, private info and courses passed shown.
        /// </summary>
        public class ShellMenuBrand : Bravatec.Xamarin.Shell.Options
        {
            /// <summary>The menu the next brand is built with (null: the circle menu).</summary>
            public static Func<Bravatec.Xamarin.Shell.Options, Bravatec.Xamarin.Forms.Menu.MenuData> NextMenu;

            /// <summary>The brand's settings.</summary>
            public ShellMenuBrand()
            {
                LoginPageType = typeof(ShellMenuBrand);
                BrandingName = "GarteNo";
                ShowSiteOnUserProfile = true;
                ShowPrivateProfile = true;
                ShowStatsOnProfilePage = true;
                MenuData = NextMenu != null ? NextMenu(this) : new ThreeGridCircleLayout(this);
            }
        }

        // The guest (10002) and the same account signed in under a brand (gail); Sam Price (10003)
        // works under them.
        private const string s_Data = @"{
            ""Users"": [ { ""Username"": ""guestuser"", ""Password"": ""gupass"", ""MultiUserId"": 10002 },
                         { ""Username"": ""gail"", ""Password"": ""gailpass"", ""MultiUserId"": 10002 } ],
            ""MultiUser"": [
                { ""MultiUserId"": 10002, ""MultiId"": 5002, ""UserName"": ""gail"", ""Firstname"": ""Gail"", ""Surname"": ""Hart"", ""Email"": ""gail@example.com"", ""Telephone"": ""01632 960555"", ""PositionId"": 302, ""SiteId"": 402 },
                { ""MultiUserId"": 10003, ""MultiId"": 5002, ""UserName"": ""sam"", ""Firstname"": ""Sam"", ""Surname"": ""Price"", ""PositionId"": 302, ""SiteId"": 402 } ],
            ""Generic_Configuration"": [
                { ""Id"": 1, ""Generic_Configuration_Table_Id"": 1, ""Generic_Configuration_Key_Id"": 240, ""Parent_Id"": 5002, ""Value"": ""1"" },
                { ""Id"": 2, ""Generic_Configuration_Table_Id"": 1, ""Generic_Configuration_Key_Id"": 438, ""Parent_Id"": 5002, ""Value"": ""1"" },
                { ""Id"": 3, ""Generic_Configuration_Table_Id"": 1, ""Generic_Configuration_Key_Id"": 188, ""Parent_Id"": 5002, ""Value"": ""1"" },
                { ""Id"": 4, ""Generic_Configuration_Table_Id"": 1, ""Generic_Configuration_Key_Id"": 232, ""Parent_Id"": 5002, ""Value"": ""1"" },
                { ""Id"": 5, ""Generic_Configuration_Table_Id"": 1, ""Generic_Configuration_Key_Id"": 230, ""Parent_Id"": 5002, ""Value"": ""1"" },
                { ""Id"": 6, ""Generic_Configuration_Table_Id"": 2, ""Generic_Configuration_Key_Id"": 221, ""Parent_Id"": 10002, ""Value"": ""Two years behind the bar."" } ],
            ""Hierarchy"": [ { ""ParentMultiUserId"": 10002, ""MultiUserId"": 10003, ""Firstname"": ""Sam"", ""Surname"": ""Price"" } ],
            ""AuditTrail"": [ { ""Id"": 1, ""MultiId"": 5002, ""MultiUserId"": 10002, ""ColumnName"": ""PositionId"", ""NewDescription"": ""Bar Supervisor"" } ],
            ""SiteMulti"": [ { ""MultiUserId"": 10002, ""CompanyName"": ""York Bar & Grill"" } ],
            ""ProductsUsed"": [ { ""ProductId"": 101, ""CustomCourseId"": 0, ""Title"": ""Food Hygiene"", ""IconUrl"": ""food-hygiene.png"" } ],
            ""ValidProducts"": [ { ""MultiUserId"": 10002, ""ProductId"": 101, ""CurrentStatus"": ""Complete"", ""PercentageComplete"": 100 } ],
            ""Generic_Task"": [
                { ""Id"": 11, ""MultiId"": 5002, ""Parent_Id"": null, ""Title"": ""Bar Opening"", ""Description"": ""Getting the bar ready"", ""Points"": 0 },
                { ""Id"": 12, ""MultiId"": 5002, ""Parent_Id"": 11, ""Title"": ""Check the taps"", ""Description"": ""Every line"", ""Start_Date"": ""2024-06-10T00:00:00"", ""End_Date"": ""2024-06-14T00:00:00"", ""Points"": 0 },
                { ""Id"": 13, ""MultiId"": 5002, ""Parent_Id"": 12, ""Title"": ""Lager tap"", ""Start_Date"": ""2024-06-10T00:00:00"", ""End_Date"": ""2024-06-14T00:00:00"", ""Points"": 3, ""Completed"": true },
                { ""Id"": 14, ""MultiId"": 5002, ""Parent_Id"": 12, ""Title"": ""Cider tap"", ""Start_Date"": ""2024-06-10T00:00:00"", ""End_Date"": ""2024-06-14T00:00:00"", ""Points"": 4 } ],
            ""Documents"": [
                { ""DocumentId"": 3, ""DocumentType"": ""Rota"", ""MultiUserId"": 10002, ""FileName"": ""rota-week-24.pdf"", ""UploadDate"": ""2024-06-10T08:00:00"" },
                { ""DocumentId"": 4, ""DocumentType"": ""Rota"", ""MultiUserId"": 10002, ""FileName"": ""rota-week-25.pdf"", ""UploadDate"": ""2024-06-17T08:00:00"" },
                { ""DocumentId"": 5, ""DocumentType"": ""Rota"", ""MultiUserId"": 10003, ""FileName"": ""rota-sam.pdf"", ""UploadDate"": ""2024-06-17T08:00:00"" } ],
            ""TrainingRecords"": [ { ""ProductId"": 71, ""Description"": ""Personal Licence"", ""Outcome"": ""Pass"", ""Supplier"": ""Bar Academy"", ""StartDate"": ""2024-02-01T00:00:00"", ""EndDate"": ""2024-02-02T00:00:00"" } ],
            ""Generic_Achievement"": [
                { ""Id"": 1, ""MultiUserId"": 10002, ""Name"": ""First Shift"", ""CDN_Icon_Address"": ""first-shift.png"", ""Achieved"": 1 },
                { ""Id"": 2, ""MultiUserId"": 10002, ""Name"": ""Cellar Master"", ""CDN_Icon_Address"": ""cellar.png"", ""Achieved"": 0 } ]
        }";

        #region Task sheet

        /// <summary>
        /// J-task-browse / J-task-create: the categories show their points, a category its tasks and a
        /// task its sub-tasks; a sub-task is added (Create_Generic_Task) and marked complete.
        /// </summary>
        [Fact]
        public void BrowsesTheTaskSheetAddsASubTaskAndCompletesIt()
        {
            using (AppHarness app = SignIn(s_Data, "guestuser", "gupass"))
            {
                TapTile(app, "Task Sheet");
                WaitFor(app, "row: Bar Opening | Getting the bar ready | 3 | / | 7");
                Tap(app, "Bar Opening");
                Tap(app, "Check the taps");
                WaitFor(app, "Cider tap");

                Tap(app, "Add Sub-task");
                Fill(app, "Cask tap", "2", "2024-06-11", "2024-06-12");
                Tap(app, "Create");
                WaitFor(app, "Task created successfully");
                app.Run("answer Continue");
                WaitFor(app, "Cask tap");
                JObject o_Task = app.Service.Tables["Generic_Task"].Last();
                Assert.Equal(12, (int)o_Task["Parent_Id"]);
                Assert.Equal(5002, (int)o_Task["MultiId"]);
                Assert.Equal(2, (int)o_Task["Points"]);

                Tap(app, "Cider tap");
                app.Run("answer Mark Complete");
                WaitFor(app, "row: Cider tap | 4 | / | 4");
                Assert.True((bool)app.Service.Tables["Generic_Task"].Single(t => (int)t["Id"] == 14)["Completed"]);
            }
        }

        /// <summary>
        /// J-task-create: a blank title, points that are blank or too big, and an end not after the
        /// start are refused, and nothing is saved.
        /// </summary>
        [Theory]
        [InlineData("", "2", "2024-06-11", "2024-06-12", "You must specify a title!")]
        [InlineData("Cask tap", "", "2024-06-11", "2024-06-12", "Error parsing points, please check the entry field!")]
        [InlineData("Cask tap", "99999999999", "2024-06-11", "2024-06-12", "Points cannot be assigned over 2147483647!")]
        [InlineData("Cask tap", "2", "2024-06-12", "2024-06-12", "You cannot add a task that ends before or on the start date!")]
        public void RefusesATaskThatIsNotRight(string title, string points, string start, string end, string message)
        {
            using (AppHarness app = SignIn(s_Data, "guestuser", "gupass"))
            {
                TapTile(app, "Task Sheet");
                Tap(app, "Bar Opening");
                Tap(app, "Add Task");
                Fill(app, title, points, start, end);
                Tap(app, "Create");

                WaitFor(app, message);
                Assert.Equal(4, app.Service.Tables["Generic_Task"].Count);
            }
        }

        #endregion

        #region User profile

        /// <summary>
        /// J-profile-view: the guest's profile shows the name, the latest position and the biography;
        /// the sample app can't search, edit or change the password.
        /// </summary>
        [Fact]
        public void ShowsTheGuestsProfile()
        {
            using (AppHarness app = SignIn(s_Data, "guestuser", "gupass"))
            {
                TapTile(app, "User Profile");

                WaitFor(app, "Gail Hart");
                WaitFor(app, "Bar Supervisor");
                WaitFor(app, "Two years behind the bar.");
                WaitFor(app, "button \"Search User Profiles\" (disabled)");
                Assert.DoesNotContain("\"Edit\"", app.Screen);
            }
        }

        /// <summary>
        /// J-profile-view / J-profile-password: under a brand the profile shows the site, and the
        /// private info the e-mail, the courses passed and Change Password, which saves the new
        /// password.
        /// </summary>
        [Fact]
        public void ShowsThePrivateInfoAndChangesThePassword()
        {
            using (AppHarness app = SignInBrand(s_Data))
            {
                TapTile(app, "User Profile");
                WaitFor(app, "York Bar & Grill");

                Tap(app, "My Private Info");
                WaitFor(app, "gail@example.com");
                WaitFor(app, "Courses passed");
                WaitFor(app, "Food Hygiene");

                Tap(app, "Change Password");
                WaitFor(app, "(ChangePassword)");
                app.Run("type " + app.Item("New password") + " newpass1");
                app.Run("type " + app.Item("Confirm new password") + " newpass1");
                Tap(app, "button \"Change Password\"");
                WaitFor(app, "The password has been changed.");
                Assert.Equal("newpass1", (string)app.Service.Tables["Users"].First()["Password"]);
            }
        }

        /// <summary>
        /// J-profile-bio: Edit, a new biography, Save: the biography row is updated, or made when the
        /// user has none (Update_ / Create_Generic_Configuration).
        /// </summary>
        [Theory]
        [InlineData(true)]
        [InlineData(false)]
        public void SavesTheBiography(bool hasBio)
        {
            JObject o_Data = JObject.Parse(s_Data);
            if (!hasBio)
            {
                o_Data["Generic_Configuration"].Last.Remove();
            }

            using (AppHarness app = SignInBrand(o_Data.ToString()))
            {
                TapTile(app, "User Profile");
                Tap(app, "button \"Edit\"");
                app.Run("type " + app.Item("editor") + " Cellar and bar.");
                Tap(app, "button \"Save\"");

                WaitFor(app, "Saved bio successfully!");
                JObject o_Bio = app.Service.Tables["Generic_Configuration"].Single(c => (int)c["Generic_Configuration_Key_Id"] == 221);
                Assert.Equal("Cellar and bar.", (string)o_Bio["Value"]);
                Assert.Equal(10002, (int)o_Bio["Parent_Id"]);
            }
        }

        /// <summary>
        /// J-profile-photo: in edit mode the picture takes a photo or a picked picture and uploads it
        /// in parts; with no camera, or no picture picked, the user is told.
        /// </summary>
        [Theory]
        [InlineData("Camera", true, "Profile picture has been updated successfully!")]
        [InlineData("Camera", false, "Cannot access device camera")]
        [InlineData("Gallery", false, "Please select an image")]
        public void ChangesTheProfilePicture(string source, bool hasPicture, string message)
        {
            // The portrait the service stand-in serves, as a camera's .jpg.
            string s_Picture = Path.Combine(Path.GetTempPath(), "a23-photo-" + Guid.NewGuid().ToString("N") + ".jpg");
            File.Copy(Path.Combine(AppContext.BaseDirectory, "portrait.png"), s_Picture);
            try
            {
                Environment.SetEnvironmentVariable("BRAVATEC_MEDIA_FILE", hasPicture ? s_Picture : null);
                using (AppHarness app = SignInBrand(s_Data))
                {
                    TapTile(app, "User Profile");
                    Tap(app, "button \"Edit\"");
                    Tap(app, "Edit@2x.png");
                    app.Run("answer " + source);

                    WaitFor(app, message);
                    if (hasPicture)
                    {
                        JObject o_Picture = app.Service.Tables["Generic_Configuration"].Single(c => (int)c["Generic_Configuration_Key_Id"] == 167);
                        Assert.Equal(File.ReadAllBytes(s_Picture), File.ReadAllBytes(Path.Combine(app.Service.UploadFolder, "userprofilepics", o_Picture["Id"] + ".jpg")));
                        Assert.Contains("image: " + app.Service.Address + "/files/userprofilepics/" + o_Picture["Id"] + ".jpg", app.Screen);
                    }
                }
            }
            finally
            {
                Environment.SetEnvironmentVariable("BRAVATEC_MEDIA_FILE", null);
                File.Delete(s_Picture);
            }
        }

        /// <summary>
        /// J-profile-search / J-profile-actions: Search User Profiles finds a colleague, whose profile
        /// offers Message (compose to them) and, for one's own staff, Stats.
        /// </summary>
        [Fact]
        public void FindsAColleaguesProfileToMessageOrSeeStats()
        {
            using (AppHarness app = SignInBrand(s_Data))
            {
                TapTile(app, "User Profile");
                Tap(app, "Search User Profiles");
                app.Run("type " + app.Item("Search users") + " Sam");
                Tap(app, "Sam Price");

                WaitFor(app, "Sam's User Profile");
                Tap(app, "button \"Message\"");
                WaitFor(app, "New Message");
                WaitFor(app, "Sam Price");
                app.Run("back");
                Tap(app, "button \"Stats\"");
                WaitFor(app, "(StatsIndividual)");
                Settle(app);
            }
        }

        /// <summary>
        /// J-profile-view's check: a liker on a news item's likes page opens their profile, but not
        /// for the company that hides personal profiles (multi 88555).
        /// </summary>
        [Theory]
        [InlineData(5002, true)]
        [InlineData(88555, false)]
        public void NewsLikersOpenTheirProfileUnlessProfilesAreHidden(int multiId, bool opens)
        {
            JObject o_Data = JObject.Parse(s_Data);
            o_Data["MultiUser"][0]["MultiId"] = multiId;
            o_Data["NewsLikes"] = JArray.Parse(@"[ { ""Id"": 1, ""NewsId"": 1, ""MultiUserId"": 10003, ""Liker"": ""Sam Price"", ""LikeDate"": ""2024-06-03T10:00:00"" } ]");

            using (AppHarness app = SignIn(o_Data.ToString(), "guestuser", "gupass"))
            {
                Open(app, dm => new NewsLikesPage(dm, null, null, new NewsWithReadFlag { NewsId = 1, NewsTitle = "Summer menu" }));
                WaitFor(app, "Sam Price");
                string[] sa_Lines = app.Screen.Split('\n');
                string s_Liker = sa_Lines.Take(Array.FindIndex(sa_Lines, l => l.Contains("Sam Price"))).Last(l => Regex.IsMatch(l, @"^\[\d+\] *$"));
                app.Run("tap " + Regex.Match(s_Liker, @"\d+").Value);
                Settle(app);

                Assert.Equal(opens, app.Screen.Contains("Sam's User Profile"));
            }
        }

        #endregion

        #region Dashboard, emotions, rotas

        /// <summary>
        /// J-dashboard: the dashboards of the data file (BRAVATEC_DASHBOARD_URL) are listed and open
        /// their widgets; a file without settings lists none.
        /// </summary>
        [Theory]
        [InlineData("dataApp.json", "Site Compliance")]
        [InlineData("dataApp-nosettings.json", "No dashboards found!")]
        public void ListsTheDashboards(string file, string expected)
        {
            using (AppHarness app = SignIn(s_Data, "guestuser", "gupass"))
            {
                try
                {
                    Environment.SetEnvironmentVariable("BRAVATEC_DASHBOARD_URL", app.Service.Address + "/static/" + file);
                    TapTile(app, "Dashboard");

                    WaitFor(app, expected);
                    if (file == "dataApp.json")
                    {
                        Tap(app, "Training Overview");
                        WaitFor(app, "(WidgetPage)");
                        WaitFor(app, "dashboardName=Training_Overview&widgetId=0");
                    }
                }
                finally
                {
                    Environment.SetEnvironmentVariable("BRAVATEC_DASHBOARD_URL", null);
                }
            }
        }

        /// <summary>
        /// J-emotions: the page analyses a portrait (BRAVATEC_PORTRAITS_URL) with the cognitive
        /// services (BRAVATEC_COGNITIVE_URL) and records each answer (activity 60); a link and a picked
        /// picture are analysed, a bad link refused, and with no camera the user is told.
        /// </summary>
        [Fact]
        public void AnalysesPicturesForEmotionsAndContent()
        {
            using (CognitiveService.Service cs = CognitiveService.Service.Start(0))
            using (AppHarness app = SignIn(s_Data, "guestuser", "gupass"))
            try
            {
                Environment.SetEnvironmentVariable("BRAVATEC_COGNITIVE_URL", cs.Address);
                Environment.SetEnvironmentVariable("BRAVATEC_PORTRAITS_URL", app.Service.Address + "/static/portrait.png?name=");
                TapTile(app, "Emotions");
                WaitFor(app, "row: Happiness");
                Tap(app, "Computer Vision");
                WaitFor(app, "row: Image Format | Png");
                Assert.Equal(2, app.Service.Tables["ActivityLog"].Count(r => (int)r["ActivityId"] == 60));

                app.Run("type " + app.Item("image url") + " not a link");
                Tap(app, "Select");
                app.Run("answer URL");
                WaitFor(app, "Please ensure you've entered a valid web link!");
                app.Run("answer Close");

                app.Run("type " + app.Item("image url") + " " + app.Service.Address + "/static/portrait.png");
                Tap(app, "Select");
                app.Run("answer URL");
                WaitFor(app, "row: Anger");
                Assert.Equal(4, app.Service.Tables["ActivityLog"].Count(r => (int)r["ActivityId"] == 60));

                Environment.SetEnvironmentVariable("BRAVATEC_MEDIA_FILE", Path.Combine(AppContext.BaseDirectory, "portrait.png"));
                Tap(app, "Select");
                app.Run("answer Gallery");
                Settle(app);
                Assert.Equal(6, app.Service.Tables["ActivityLog"].Count(r => (int)r["ActivityId"] == 60));

                Environment.SetEnvironmentVariable("BRAVATEC_MEDIA_FILE", null);
                Tap(app, "Select");
                app.Run("answer Take photo");
                WaitFor(app, "Cannot access device camera");
            }
            finally
            {
                Environment.SetEnvironmentVariable("BRAVATEC_COGNITIVE_URL", null);
                Environment.SetEnvironmentVariable("BRAVATEC_PORTRAITS_URL", null);
                Environment.SetEnvironmentVariable("BRAVATEC_MEDIA_FILE", null);
            }
        }

        /// <summary>
        /// J-rotas: the user's rotas, newest first, each opening its document.
        /// </summary>
        [Fact]
        public void ListsTheRotasAndOpensOne()
        {
            using (AppHarness app = SignIn(s_Data, "guestuser", "gupass"))
            {
                TapTile(app, "Rotas");
                WaitFor(app, "rota-week-25.pdf");
                Assert.True(app.Screen.IndexOf("rota-week-25.pdf") < app.Screen.IndexOf("rota-week-24.pdf"));
                Assert.DoesNotContain("rota-sam.pdf", app.Screen);

                Tap(app, "rota-week-24.pdf");
                WaitFor(app, "open uri: " + app.Service.Address + "/files/documents/3_rota-week-24.pdf");
            }
        }

        #endregion

        #region Menus and their tiles

        /// <summary>
        /// The menu layouts that only MenuLayout.Generate builds: each shows its tiles and a tile
        /// opens its page.
        /// </summary>
        [Theory]
        [InlineData(MenuLayouts.TwoGrid)]
        [InlineData(MenuLayouts.ThreeGrid)]
        [InlineData(MenuLayouts.TwoGridSeperator)]
        [InlineData(MenuLayouts.TwoGridButterfly)]
        public void MenuLayoutsOpenTheirTiles(MenuLayouts layout)
        {
            JObject o_Data = JObject.Parse(s_Data);
            ((JArray)o_Data["Generic_Configuration"]).Add(Config((int)GenericKeys.TaskSheet, "1"));

            using (AppHarness app = SignInBrand(o_Data.ToString(), o => MenuLayout.Generate(layout, o)))
            {
                TapTile(app, "Task Sheet");

                WaitFor(app, "(TaskSheet)");
                WaitFor(app, "Bar Opening");
            }
        }

        /// <summary>
        /// J-coming-soon: a company's "Coming Soon" tile of the single-row menu opens the second landing
        /// page; the three-grid menu's Landara Coming Soon tile opens its splash.
        /// </summary>
        [Fact]
        public void ComingSoonTilesOpenTheirPages()
        {
            JObject o_Data = JObject.Parse(s_Data);
            ((JArray)o_Data["Generic_Configuration"]).Add(Config(427, "Coming Soon"));
            ((JArray)o_Data["Generic_Configuration"]).Add(Config(489, "1"));

            using (AppHarness app = SignInBrand(o_Data.ToString(), o => new SingleRowListLayout(o)))
            {
                TapTile(app, "Coming Soon");
                WaitFor(app, "Features (LandingDataPage)");
            }

            using (AppHarness app = SignInBrand(o_Data.ToString(), o => { o.ComingSoonImage = "coming-soon.png"; return MenuLayout.Generate(MenuLayouts.ThreeGrid, o); }))
            {
                TapTile(app, "Landara Coming Soon");
                WaitFor(app, "(LandaraComingSoon)");
                WaitFor(app, "image: coming-soon.png");
            }
        }

        /// <summary>
        /// J-shell-social: a Facebook, Twitter or LinkedIn tile opens its address, or says the feature
        /// is disabled when the brand has none.
        /// </summary>
        [Theory]
        [InlineData("Facebook", "https://www.facebook.com/example", "open uri: https://www.facebook.com/example")]
        [InlineData("Twitter", null, "This feature is currently disabled. Please try again later.")]
        [InlineData("LinkedIn", "https://www.linkedin.com/company/example", "open uri: https://www.linkedin.com/company/example")]
        public void SocialTilesOpenTheirAddress(string tile, string url, string expected)
        {
            using (AppHarness app = SignIn(s_Data, "guestuser", "gupass"))
            {
                Device.BeginInvokeOnMainThread(() =>
                {
                    BaseMenuData bmd_Menu = (BaseMenuData)Bravatec.Xamarin.Forms.Menu.Menu.MostRecentMenu.MenuData;
                    Uri u_Url = url == null ? null : new Uri(url);
                    bmd_Menu.Options.FacebookUrl = bmd_Menu.Options.TwitterUrl = bmd_Menu.Options.LinkedInUrl = u_Url;
                    BaseMenuData.GenerateButtonClicks(tile, bmd_Menu).Single()(null, EventArgs.Empty);
                });
                app.Run("show");

                WaitFor(app, expected);
            }
        }

        #endregion

        #region Pages only a caller opens

        /// <summary>
        /// J-others: the list of other pages confirms before it opens a page or an address; Cancel
        /// stays.
        /// </summary>
        [Fact]
        public void OthersOpensAPageOrAnAddressOnceConfirmed()
        {
            using (AppHarness app = SignIn(s_Data, "guestuser", "gupass"))
            {
                Open(app, dm =>
                {
                    dm.Options.OtherPageData = new List<OtherData>
                    {
                        new OtherData { DisplayName = "Staff Handbook", NavigateUri = new Uri("https://handbook.example/") },
                        new OtherData { DisplayName = "My Rotas", NavigatePage = new RotaCalender(dm) }
                    };
                    return new Others(dm);
                });
                Tap(app, "Staff Handbook");
                WaitFor(app, "Are you sure you want to navigate to Staff Handbook?");
                app.Run("answer Cancel");
                Assert.DoesNotContain("open uri", app.Screen);

                Tap(app, "Staff Handbook");
                app.Run("answer Yes");
                WaitFor(app, "open uri: https://handbook.example/");
                Tap(app, "My Rotas");
                app.Run("answer Yes");
                WaitFor(app, "rota-week-25.pdf");
            }
        }

        /// <summary>
        /// DataListPage and MultiUserListPage: each row hands its key (or user id) to the caller's
        /// selection handler; Confirm calls the caller's exit handler.
        /// </summary>
        [Fact]
        public void ListPagesHandTheChosenRowToTheCaller()
        {
            using (AppHarness app = SignIn(s_Data, "guestuser", "gupass"))
            {
                List<string> l_Chosen = new List<string>();
                EventHandler eh_Select = (s, e) => l_Chosen.Add(((View)s).ClassId);
                EventHandler eh_Confirm = (s, e) => l_Chosen.Add("confirmed");

                Open(app, dm => new DataListPage(dm, new List<DataItem> { new DataItem { DisplayValue = "Bar", Key = "b" }, new DataItem { DisplayValue = "Kitchen", Key = "k" } }, "Pick an area", eh_Select, eh_Confirm));
                WaitFor(app, "Pick an area");
                Tap(app, "Kitchen");
                Tap(app, "Confirm");

                Open(app, dm => new MultiUserListPage(dm, new List<MultiUser> { new MultiUser { MultiUserId = 10003, Firstname = "Sam ", Surname = "Price" } }, eh_Select));
                WaitFor(app, "Select users");
                Tap(app, "Sam Price");

                Assert.Equal(new[] { "k", "confirmed", "10003" }, l_Chosen);
            }
        }

        /// <summary>
        /// TrainingRecordAddEdit and Achievements open as their callers build them: a training record
        /// loads (GetTrainingRecord), and the achievements show, each opening its summary.
        /// </summary>
        [Fact]
        public void PagesOpenAsTheirCallersBuildThem()
        {
            using (AppHarness app = SignIn(s_Data, "guestuser", "gupass"))
            {
                Open(app, dm => new TrainingRecordAddEdit(dm, 10002, "Gail Hart", "Bar Supervisor", 71));
                WaitFor(app, "Edit Training Record");
                WaitFor(app, "entry \"Description\": Personal Licence");
                WaitFor(app, "entry \"Outcome\": Pass");

                Open(app, dm => new Achievements(dm, dm.Options, null));
                WaitFor(app, "Cellar Master");
                Tap(app, "First Shift");
                WaitFor(app, "Stamp Summary");
                Settle(app);
            }
        }

        #endregion

        #region Helpers

        private static AppHarness SignIn(string data, string username, string password)
        {
            AppHarness app = new AppHarness(data);
            app.SignIn(username, password);
            return app;
        }

        /// <summary>Starts the app under a ShellMenuBrand on the given menu and signs in as gail.</summary>
        private static AppHarness SignInBrand(string data, Func<Bravatec.Xamarin.Shell.Options, Bravatec.Xamarin.Forms.Menu.MenuData> menu = null)
        {
            AppHarness app = new AppHarness(data);
            ShellMenuBrand.NextMenu = menu;
            Device.BeginInvokeOnMainThread(() => BaseMenuData.Logout(new ShellMenuBrand()));
            app.Run("show");
            if (app.Screen.Contains("Log In"))
            {
                app.Run("tap " + app.Item("Log In"));
            }
            app.Run("type " + app.Item("Username") + " gail");
            app.Run("type " + app.Item("Password") + " gailpass");
            app.Run("tap " + app.Item("Sign in"));
            return app;
        }

        /// <summary>Pushes the page a caller builds, as the signed-in menu's caller would.</summary>
        private static void Open(AppHarness app, Func<DataManager, Page> page)
        {
            Device.BeginInvokeOnMainThread(() => Application.Current.MainPage.Navigation.PushAsync(page((DataManager)Bravatec.Xamarin.Forms.Menu.Menu.DataManager)));
            app.Run("show");
        }

        /// <summary>Fills the task sheet's edit page: title, points and, when shown, the dates.</summary>
        private static void Fill(AppHarness app, string title, string points, string start, string end)
        {
            string[] sa_Lines = app.Screen.Split('\n');
            List<int> l_Controls = sa_Lines.Select(s => Regex.Match(s, @"^\[(\d+)\]   ")).Where(m => m.Success).Select(m => int.Parse(m.Groups[1].Value)).ToList();
            app.Run("type " + l_Controls[0] + " " + title);
            app.Run("type " + l_Controls[2] + " " + points);
            if (l_Controls.Count > 3)
            {
                app.Run("date " + l_Controls[3] + " " + start);
                app.Run("date " + l_Controls[4] + " " + end);
            }
        }

        private static JObject Config(int key, string value)
        {
            return new JObject { ["Id"] = 100 + key, ["Generic_Configuration_Table_Id"] = 1, ["Generic_Configuration_Key_Id"] = key, ["Parent_Id"] = 5002, ["Value"] = value };
        }

        /// <summary>
        /// Shows the screen again until it holds the text (a reply that comes after a chain of calls
        /// may land after the phone has settled).
        /// </summary>
        private static void WaitFor(AppHarness app, string text)
        {
            for (int i = 0; i < 20 && !app.Screen.Contains(text); i++)
            {
                Thread.Sleep(100);
                app.Run("show");
            }

            Assert.Contains(text, app.Screen);
        }

        /// <summary>
        /// Lets the page finish loading (shows the screen until it stops changing), so that no call of
        /// this test is still running when the next test starts.
        /// </summary>
        private static void Settle(AppHarness app)
        {
            string s_Last;
            int i = 0;
            do
            {
                s_Last = app.Screen;
                Thread.Sleep(200);
                app.Run("show");
            }
            while (s_Last != app.Screen && ++i < 20);
        }

        private static string Tap(AppHarness app, string text)
        {
            WaitFor(app, text);
            return app.Run("tap " + app.Item(text));
        }

        /// <summary>
        /// Taps the tile whose label is the text: the "[n] label" line, or the "[n] tap:" view above
        /// the label's own line.
        /// </summary>
        private static string TapTile(AppHarness app, string label)
        {
            WaitFor(app, label);
            string[] sa_Lines = app.Screen.Split('\n').Select(s => s.Trim()).ToArray();
            int i_Label = Array.FindIndex(sa_Lines, s => s == label || Regex.IsMatch(s, @"^\[\d+\] " + Regex.Escape(label) + "$"));
            Assert.True(i_Label >= 0, "no tile " + label + " on\n" + app.Screen);
            Match m = sa_Lines.Take(i_Label + 1).Reverse().Select(s => Regex.Match(s, @"^\[(\d+)\] (tap:|" + Regex.Escape(label) + "$)")).First(mm => mm.Success);
            return app.Run("tap " + m.Groups[1].Value);
        }

        #endregion
    }
}
