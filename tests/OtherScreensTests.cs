using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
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
    /// Task sheets, the user profile, dashboards, emotions, rotas and the other screens of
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
        /// The categories show their points, a category its tasks and a
        /// task its sub-tasks; a sub-task is added (Create_Generic_Task) and marked complete.
        /// </summary>
        [Fact]
        public void BrowsesTheTaskSheetAddsASubTaskAndCompletesIt()
        {
            using (AppHarness app = SignIn(s_Data, "guestuser", "gupass"))
            {
                app.TapTile("Task Sheet");
                app.WaitFor("row: Bar Opening | Getting the bar ready | 3 | / | 7");
                app.Tap("Bar Opening");
                app.Tap("Check the taps");
                app.WaitFor("Cider tap");

                app.Tap("Add Sub-task");
                Fill(app, "Cask tap", "2", "2024-06-11", "2024-06-12");
                app.Tap("Create");
                app.WaitFor("Task created successfully");
                app.Run("answer Continue");
                app.WaitFor("Cask tap");
                JObject o_Task = app.Service.Tables["Generic_Task"].Last();
                Assert.Equal(12, (int)o_Task["Parent_Id"]);
                Assert.Equal(5002, (int)o_Task["MultiId"]);
                Assert.Equal(2, (int)o_Task["Points"]);

                app.Tap("Cider tap");
                app.Run("answer Mark Complete");
                app.WaitFor("row: Cider tap | 4 | / | 4");
                Assert.True((bool)app.Service.Tables["Generic_Task"].Single(t => (int)t["Id"] == 14)["Completed"]);
            }
        }

        /// <summary>
        /// A blank title, points that are blank or too big, and an end not after the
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
                app.TapTile("Task Sheet");
                app.Tap("Bar Opening");
                app.Tap("Add Task");
                Fill(app, title, points, start, end);
                app.Tap("Create");

                app.WaitFor(message);
                Assert.Equal(4, app.Service.Tables["Generic_Task"].Count);
            }
        }

        #endregion

        #region User profile

        /// <summary>
        /// The guest's profile shows the name, the latest position and the biography;
        /// the sample app can't search, edit or change the password.
        /// </summary>
        [Fact]
        public void ShowsTheGuestsProfile()
        {
            using (AppHarness app = SignIn(s_Data, "guestuser", "gupass"))
            {
                app.TapTile("User Profile");

                app.WaitFor("Gail Hart");
                app.WaitFor("Bar Supervisor");
                app.WaitFor("Two years behind the bar.");
                app.WaitFor("button \"Search User Profiles\" (disabled)");
                Assert.DoesNotContain("\"Edit\"", app.Screen);
            }
        }

        /// <summary>
        /// Under a brand the profile shows the site, and the
        /// private info the e-mail, the courses passed and Change Password, which saves the new
        /// password of the signed-in login (gail), not of the person's other login.
        /// </summary>
        [Fact]
        public void ShowsThePrivateInfoAndChangesThePassword()
        {
            using (AppHarness app = SignInBrand(s_Data))
            {
                app.TapTile("User Profile");
                app.WaitFor("York Bar & Grill");

                app.Tap("My Private Info");
                app.WaitFor("gail@example.com");
                app.WaitFor("Courses passed");
                app.WaitFor("Food Hygiene");

                app.Tap("Change Password");
                app.WaitFor("(ChangePassword)");
                app.Run("type " + app.Item("New password") + " newpass1");
                app.Run("type " + app.Item("Confirm new password") + " newpass1");
                app.Tap("button \"Change Password\"");
                app.WaitFor("The password has been changed.");
                Assert.Equal(new[] { "gupass", "newpass1" }, app.Rows("Users", r => true).Select(r => (string)r["Password"]));
            }
        }

        /// <summary>
        /// Edit, a new biography, Save: the biography row is updated, or made when the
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
                app.TapTile("User Profile");
                app.Tap("button \"Edit\"");
                app.Run("type " + app.Item("editor") + " Cellar and bar.");
                app.Tap("button \"Save\"");

                app.WaitFor("Saved bio successfully!");
                JObject o_Bio = app.Service.Tables["Generic_Configuration"].Single(c => (int)c["Generic_Configuration_Key_Id"] == 221);
                Assert.Equal("Cellar and bar.", (string)o_Bio["Value"]);
                Assert.Equal(10002, (int)o_Bio["Parent_Id"]);
            }
        }

        /// <summary>
        /// In edit mode the picture takes a photo or a picked picture and uploads it
        /// in parts (a PNG is served under the .jpg name the upload's end answers), and is the picture
        /// the profile shows from then on (not the older one); with no camera, or no picture picked,
        /// the user is told.
        /// </summary>
        [Theory]
        [InlineData("Gallery", true, "Profile picture has been updated successfully!")]
        [InlineData("Camera", false, "Cannot access device camera")]
        [InlineData("Gallery", false, "Please select an image")]
        public void ChangesTheProfilePicture(string source, bool hasPicture, string message)
        {
            // The portrait the service stand-in serves (a PNG).
            string s_Picture = Path.Combine(Path.GetTempPath(), "a23-photo-" + Guid.NewGuid().ToString("N") + ".png");
            File.Copy(Path.Combine(AppContext.BaseDirectory, "portrait.png"), s_Picture);
            try
            {
                Environment.SetEnvironmentVariable("BRAVATEC_MEDIA_FILE", hasPicture ? s_Picture : null);
                JObject o_Data = JObject.Parse(s_Data);
                ((JArray)o_Data["Generic_Configuration"]).Add(JObject.Parse(@"{ 'Id': 7, 'Generic_Configuration_Table_Id': 2, 'Generic_Configuration_Key_Id': 167, 'Parent_Id': 10002, 'Value': 'Upload Complete' }"));
                using (AppHarness app = SignInBrand(o_Data.ToString()))
                {
                    app.TapTile("User Profile");
                    app.Tap("button \"Edit\"");
                    app.Tap("Edit@2x.png");
                    app.Run("answer " + source);

                    app.WaitFor(message);
                    if (hasPicture)
                    {
                        JObject o_Picture = app.Service.Tables["Generic_Configuration"].Last(c => (int)c["Generic_Configuration_Key_Id"] == 167);
                        Assert.Equal(File.ReadAllBytes(s_Picture), File.ReadAllBytes(Path.Combine(app.Service.UploadFolder, "userprofilepics", o_Picture["Id"] + ".jpg")));
                        Assert.Contains("image: " + app.Service.Address + "/files/userprofilepics/" + o_Picture["Id"] + ".jpg", app.Screen);
                        app.Run("answer Close");
                        app.Run("back");
                        app.TapTile("User Profile");
                        app.WaitFor("image: " + app.Service.Address + "/files/userprofilepics/" + o_Picture["Id"] + ".jpg");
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
        /// Search User Profiles finds a colleague, whose profile
        /// offers Message (compose to them) and, for one's own staff, Stats.
        /// </summary>
        [Fact]
        public void FindsAColleaguesProfileToMessageOrSeeStats()
        {
            using (AppHarness app = SignInBrand(s_Data))
            {
                app.TapTile("User Profile");
                app.Tap("Search User Profiles");
                app.Run("type " + app.Item("Search users") + " Sam");
                app.Tap("Sam Price");

                app.WaitFor("Sam's User Profile");
                app.Tap("button \"Message\"");
                app.WaitFor("New Message");
                app.WaitFor("Sam Price");
                app.Run("back");
                app.Tap("button \"Stats\"");
                app.WaitFor("(StatsIndividual)");
                app.Settle();
            }
        }

        /// <summary>
        /// A liker on a news item's likes page opens their profile, but not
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
                app.Open(dm => new NewsLikesPage(dm, null, null, new NewsWithReadFlag { NewsId = 1, NewsTitle = "Summer menu" }));
                app.WaitFor("Sam Price");
                string[] sa_Lines = app.Screen.Split('\n');
                string s_Liker = sa_Lines.Take(Array.FindIndex(sa_Lines, l => l.Contains("Sam Price"))).Last(l => Regex.IsMatch(l, @"^\[\d+\] *$"));
                app.Run("tap " + Regex.Match(s_Liker, @"\d+").Value);
                app.Settle();

                Assert.Equal(opens, app.Screen.Contains("Sam's User Profile"));
            }
        }

        #endregion

        #region Dashboard, emotions, rotas

        /// <summary>
        /// The dashboards of the data file (BRAVATEC_DASHBOARD_URL) are listed and open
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
                    app.TapTile("Dashboard");

                    app.WaitFor(expected);
                    if (file == "dataApp.json")
                    {
                        app.Tap("Training Overview");
                        app.WaitFor("(WidgetPage)");
                        app.WaitFor("dashboardName=Training_Overview&widgetId=0");
                    }
                }
                finally
                {
                    Environment.SetEnvironmentVariable("BRAVATEC_DASHBOARD_URL", null);
                }
            }
        }

        /// <summary>
        /// The page analyses a portrait (BRAVATEC_PORTRAITS_URL) with the cognitive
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
                app.TapTile("Emotions");
                app.WaitFor("row: Happiness");
                app.Tap("Computer Vision");
                app.WaitFor("row: Image Format | Png");
                Assert.Equal(2, app.Service.Tables["ActivityLog"].Count(r => (int)r["ActivityId"] == 60));

                app.Run("type " + app.Item("image url") + " not a link");
                app.Tap("Select");
                app.Run("answer URL");
                app.WaitFor("Please ensure you've entered a valid web link!");
                app.Run("answer Close");

                app.Run("type " + app.Item("image url") + " " + app.Service.Address + "/static/portrait.png");
                app.Tap("Select");
                app.Run("answer URL");
                app.WaitFor("row: Anger");
                Assert.Equal(4, app.Service.Tables["ActivityLog"].Count(r => (int)r["ActivityId"] == 60));

                Environment.SetEnvironmentVariable("BRAVATEC_MEDIA_FILE", Path.Combine(AppContext.BaseDirectory, "portrait.png"));
                app.Tap("Select");
                app.Run("answer Gallery");
                app.Settle();
                Assert.Equal(6, app.Service.Tables["ActivityLog"].Count(r => (int)r["ActivityId"] == 60));

                Environment.SetEnvironmentVariable("BRAVATEC_MEDIA_FILE", null);
                app.Tap("Select");
                app.Run("answer Take photo");
                app.WaitFor("Cannot access device camera");
            }
            finally
            {
                Environment.SetEnvironmentVariable("BRAVATEC_COGNITIVE_URL", null);
                Environment.SetEnvironmentVariable("BRAVATEC_PORTRAITS_URL", null);
                Environment.SetEnvironmentVariable("BRAVATEC_MEDIA_FILE", null);
            }
        }

        /// <summary>
        /// The user's rotas, newest first, each opening its document.
        /// </summary>
        [Fact]
        public void ListsTheRotasAndOpensOne()
        {
            using (AppHarness app = SignIn(s_Data, "guestuser", "gupass"))
            {
                app.TapTile("Rotas");
                app.WaitFor("rota-week-25.pdf");
                Assert.True(app.Screen.IndexOf("rota-week-25.pdf") < app.Screen.IndexOf("rota-week-24.pdf"));
                Assert.DoesNotContain("rota-sam.pdf", app.Screen);

                app.Tap("rota-week-24.pdf");
                app.WaitFor("open uri: " + app.Service.Address + "/files/documents/3_rota-week-24.pdf");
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
                app.TapTile("Task Sheet");

                app.WaitFor("(TaskSheet)");
                app.WaitFor("Bar Opening");
            }
        }

        /// <summary>
        /// A company's "Coming Soon" tile of the single-row menu opens the second landing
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
                app.TapTile("Coming Soon");
                app.WaitFor("Features (LandingDataPage)");
            }

            using (AppHarness app = SignInBrand(o_Data.ToString(), o => { o.ComingSoonImage = "coming-soon.png"; return MenuLayout.Generate(MenuLayouts.ThreeGrid, o); }))
            {
                app.TapTile("Landara Coming Soon");
                app.WaitFor("(LandaraComingSoon)");
                app.WaitFor("image: coming-soon.png");
            }
        }

        /// <summary>
        /// A Facebook, Twitter or LinkedIn tile opens its address, or says the feature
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

                app.WaitFor(expected);
            }
        }

        #endregion

        #region Pages only a caller opens

        /// <summary>
        /// The list of other pages confirms before it opens a page or an address; Cancel
        /// stays.
        /// </summary>
        [Fact]
        public void OthersOpensAPageOrAnAddressOnceConfirmed()
        {
            using (AppHarness app = SignIn(s_Data, "guestuser", "gupass"))
            {
                app.Open(dm =>
                {
                    dm.Options.OtherPageData = new List<OtherData>
                    {
                        new OtherData { DisplayName = "Staff Handbook", NavigateUri = new Uri("https://handbook.example/") },
                        new OtherData { DisplayName = "My Rotas", NavigatePage = new RotaCalender(dm) }
                    };
                    return new Others(dm);
                });
                app.Tap("Staff Handbook");
                app.WaitFor("Are you sure you want to navigate to Staff Handbook?");
                app.Run("answer Cancel");
                Assert.DoesNotContain("open uri", app.Screen);

                app.Tap("Staff Handbook");
                app.Run("answer Yes");
                app.WaitFor("open uri: https://handbook.example/");
                app.Tap("My Rotas");
                app.Run("answer Yes");
                app.WaitFor("rota-week-25.pdf");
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

                app.Open(dm => new DataListPage(dm, new List<DataItem> { new DataItem { DisplayValue = "Bar", Key = "b" }, new DataItem { DisplayValue = "Kitchen", Key = "k" } }, "Pick an area", eh_Select, eh_Confirm));
                app.WaitFor("Pick an area");
                app.Tap("Kitchen");
                app.Tap("Confirm");

                app.Open(dm => new MultiUserListPage(dm, new List<MultiUser> { new MultiUser { MultiUserId = 10003, Firstname = "Sam ", Surname = "Price" } }, eh_Select));
                app.WaitFor("Select users");
                app.Tap("Sam Price");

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
                app.Open(dm => new TrainingRecordAddEdit(dm, 10002, "Gail Hart", "Bar Supervisor", 71));
                app.WaitFor("Edit Training Record");
                app.WaitFor("entry \"Description\": Personal Licence");
                app.WaitFor("entry \"Outcome\": Pass");

                app.Open(dm => new Achievements(dm, dm.Options, null));
                app.WaitFor("Cellar Master");
                app.Tap("First Shift");
                app.WaitFor("Stamp Summary");
                app.Settle();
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
            app.SignIn(new ShellMenuBrand(), "gail", "gailpass");
            return app;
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

        #endregion
    }
}
