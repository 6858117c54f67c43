using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Bravatec.Xamarin.Forms;
using Bravatec.Xamarin.Shell;
using Newtonsoft.Json.Linq;
using Xamarin.Forms;
using Xunit;

namespace GarteNo.Tests
{
    /// <summary>
    /// Courses (categories, course list, launch, the console web view), the bookshelf and its resources,
    /// videos and playlists (watch, download, "How To" upload), from the shell's menu.
    /// </summary>
    public class CoursesTests
    {
        #region Data
        // The guest (shell menu) and Ava, an admin of the same company who signs in under the test's options.
        // Courses: category 1 = 101, 102; category 2 = 103, 104; 102 is the next course to take.
        private const string s_Data = @"{
            ""Users"": [
                { ""Username"": ""guestuser"", ""Password"": ""gupass"", ""MultiUserId"": 30002, ""SingleId"": 0 },
                { ""Username"": ""ava"", ""Password"": ""avapass"", ""MultiUserId"": 30003, ""SingleId"": 0 } ],
            ""MultiUser"": [
                { ""MultiUserId"": 30002, ""MultiId"": 8002, ""UserName"": ""guestuser"", ""Firstname"": ""Guest"", ""Surname"": ""User"", ""Admin"": 0 },
                { ""MultiUserId"": 30003, ""MultiId"": 8002, ""UserName"": ""ava"", ""Firstname"": ""Ava"", ""Surname"": ""Hart"", ""Admin"": 1 } ],
            ""Generic_Configuration"": [
                { ""Id"": 1, ""Generic_Configuration_Table_Id"": 1, ""Generic_Configuration_Key_Id"": 427, ""Parent_Id"": 8002, ""Value"": ""1"" },
                { ""Id"": 2, ""Generic_Configuration_Table_Id"": 1, ""Generic_Configuration_Key_Id"": 431, ""Parent_Id"": 8002, ""Value"": ""1"" },
                { ""Id"": 3, ""Generic_Configuration_Table_Id"": 1, ""Generic_Configuration_Key_Id"": 434, ""Parent_Id"": 8002, ""Value"": ""1"" },
                { ""Id"": 4, ""Generic_Configuration_Table_Id"": 1, ""Generic_Configuration_Key_Id"": 87, ""Parent_Id"": 8002, ""Value"": ""1"" },
                { ""Id"": 5, ""Generic_Configuration_Table_Id"": 1, ""Generic_Configuration_Key_Id"": 90, ""Parent_Id"": 8002, ""Value"": ""1-101,102"" },
                { ""Id"": 6, ""Generic_Configuration_Table_Id"": 1, ""Generic_Configuration_Key_Id"": 90, ""Parent_Id"": 8002, ""Value"": ""2-103,104"" } ],
            ""ProductsUsed"": [
                { ""ProductId"": 101, ""CustomCourseId"": 0, ""Title"": ""Food Hygiene"", ""HTML5Live"": 1 },
                { ""ProductId"": 102, ""CustomCourseId"": 0, ""Title"": ""Allergen Awareness"", ""HTML5Live"": 1 },
                { ""ProductId"": 103, ""CustomCourseId"": 0, ""Title"": ""Fire Safety"", ""ScormLaunchUrl"": ""fire/index.html"", ""HTML5Live"": 0 },
                { ""ProductId"": 104, ""CustomCourseId"": 0, ""Title"": ""Manual Handling"", ""HTML5Live"": 0 } ],
            ""ValidProducts"": [
                { ""MultiUserId"": 30002, ""ProductId"": 101, ""CurrentStatus"": ""Complete"", ""PercentageComplete"": 100 },
                { ""MultiUserId"": 30002, ""ProductId"": 102, ""CurrentStatus"": ""Incomplete"", ""PercentageComplete"": 40 },
                { ""MultiUserId"": 30002, ""ProductId"": 103, ""CurrentStatus"": ""Not Started"", ""PercentageComplete"": 0 },
                { ""MultiUserId"": 30002, ""ProductId"": 104, ""CurrentStatus"": ""Not Started"", ""PercentageComplete"": 0 } ],
            ""ValidCustomCourses"": [],
            ""ResourceCategories"": [
                { ""ResourceCategoryId"": 11, ""ParentCategoryId"": 0, ""Description"": ""Food Safety"" },
                { ""ResourceCategoryId"": 12, ""ParentCategoryId"": 11, ""Description"": ""Allergens"" },
                { ""ResourceCategoryId"": 13, ""ParentCategoryId"": 0, ""Description"": ""Front of House"" } ],
            ""Resources"": [
                { ""ResourceId"": 201, ""ResourceCategoryId"": 11, ""Description"": ""Cleaning Guide"", ""FileName"": ""cleaning.pdf"", ""ResourceType"": ""pdf"" },
                { ""ResourceId"": 202, ""ResourceCategoryId"": 11, ""Description"": ""Handwashing Steps"", ""FileName"": ""https://www.example.com/handwashing"", ""ResourceType"": ""url"" },
                { ""ResourceId"": 203, ""ResourceCategoryId"": 12, ""Description"": ""Allergen Chart"", ""FileName"": ""chart.png"", ""ResourceType"": ""png"" },
                { ""ResourceId"": 204, ""ResourceCategoryId"": 11, ""Description"": ""Knife Safety"", ""FileName"": ""knife.mp4"", ""ResourceType"": ""mp4"" } ],
            ""ResourcesViewed"": [],
            ""Videos"": [
                { ""ResourceId"": 211, ""Description"": ""Knife Skills"", ""FileName"": ""knife skills.mp4"", ""ResourceType"": ""mp4"" },
                { ""ResourceId"": 212, ""Description"": ""Hand Washing"", ""FileName"": ""hands.mp4"", ""ResourceType"": ""mp4"" },
                { ""ResourceId"": 219, ""Description"": ""Knife Skills still"", ""FileName"": ""knife.jpg"", ""ResourceType"": ""Thumbnail"" } ],
            ""Generic_Permission"": [
                { ""TypeId"": 5, ""MultiUserId"": 30002, ""Id"": 1, ""Title"": ""Kitchen Basics"", ""DisplayOrder"": 1, ""ThumbnailResourceId"": 0 },
                { ""TypeId"": 5, ""MultiUserId"": 30002, ""Id"": 2, ""Title"": ""Front of House"", ""ThumbnailResourceId"": 0 },
                { ""TypeId"": 5, ""MultiUserId"": 30002, ""Id"": 3, ""Parent_Id"": 2, ""Title"": ""Welcoming Guests"", ""ThumbnailResourceId"": 0 } ],
            ""PlaylistItems"": [
                { ""PlaylistId"": 1, ""ResourceId"": 212, ""Title"": ""Hand Washing"", ""ResourceFileName"": ""hands.mp4"", ""ResourceType"": ""mp4"", ""DisplayOrder"": 1 },
                { ""PlaylistId"": 3, ""UserUploadId"": 304, ""Title"": ""Greeting at the door"", ""UserUploadFileType"": ""mp4"", ""DisplayOrder"": 1 } ],
            ""HowToUploads"": []
        }";
        #endregion

        #region Courses

        /// <summary>
        /// The Courses tile shows the configured categories (key 90) with the user's
        /// progress; a category opens its course list, whose search filters by title.
        /// </summary>
        [Fact]
        public void CoursesTileShowsCategoriesAndACategoryOpensItsSearchableCourseList()
        {
            using (AppHarness app = new AppHarness(s_Data))
            {
                app.SignInAsGuest();
                app.Run("tap " + app.Tile("Courses"));

                app.Shows("(CoursesMenu)");
                app.Shows("ECL\n");
                app.Shows("Thor Cluster");
                app.Shows("50%");
                app.Shows("1 Complete");

                app.Run("tap " + NumberBelow(app, "ECL"));
                app.Shows("(MIRIVOCourses)");
                app.Shows("Food Hygiene");
                app.Shows("Manual Handling");

                app.Run("type " + app.Item("Search") + " aller");
                app.Shows("Allergen Awareness");
                Assert.DoesNotContain("Food Hygiene", app.Screen);
            }
        }

        /// <summary>
        /// A category opens only once every course of the one before it is passed or
        /// complete.
        /// </summary>
        [Theory]
        [InlineData("Incomplete", false)]
        [InlineData("Pass", true)]
        public void ALaterCategoryOpensOnlyOnceThePreviousIsComplete(string s_Status, bool b_Opens)
        {
            using (AppHarness app = new AppHarness(s_Data.Replace(@"""CurrentStatus"": ""Incomplete""", @"""CurrentStatus"": """ + s_Status + @"""")))
            {
                app.SignInAsGuest();
                app.Run("tap " + app.Tile("Courses"));
                app.Run("tap " + NumberBelow(app, "Thor Cluster"));

                if (b_Opens)
                {
                    app.Shows("(MIRIVOCourses)");
                }
                else
                {
                    app.Shows("Please complete the ECL category before progressing onto this one.");
                    app.Shows("(CoursesMenu)");
                }
            }
        }

        /// <summary>
        /// The course's button asks the service for a single sign-on token (key course-single-multi)
        /// and opens the course viewer at the console's address (BRAVATEC_CONSOLE_URL) for the course's kind, a page
        /// for the signed-in user; closing it goes back to the categories.
        /// (Their progress is refreshed by two pages at once, CoursesMenu through NavCtr and MIRIVOCourses on
        /// appearing, into one shared list, so what they then show depends on which reply comes first.)
        /// </summary>
        [Fact]
        public void LaunchingACourseOpensTheViewerWithAToken()
        {
            using (AppHarness app = new AppHarness(s_Data))
            {
                app.SignInAsGuest();
                app.Run("tap " + app.Tile("Courses"));
                app.Run("tap " + NumberBelow(app, "ECL"));
                app.Run("tap " + app.Item("Resume"));

                app.Shows("Allergen Awareness (CourseViewer)");
                JObject o_Token = Rows(app, "SsoTokens").Single();
                Assert.Equal("102-0-30002", (string)o_Token["Key"]);
                Assert.Equal("Launch Course inside app - Android", (string)o_Token["Guid"]);
                app.Shows("web: " + app.Service.Address + "/course/squirrel.aspx?sso=" + (string)o_Token["Token"]);
                using (System.Net.Http.HttpClient hc_Client = new System.Net.Http.HttpClient())
                {
                    Assert.Contains("Learner: Guest User", hc_Client.GetStringAsync(app.Service.Address + "/course/squirrel.aspx?sso=" + (string)o_Token["Token"]).Result);
                }

                app.Run("back");
                app.Run("back");

                app.Shows("(CoursesMenu)");
            }
        }

        /// <summary>
        /// A SCORM course opens ScormLaunchFramed.aspx, a course past the next unfinished
        /// one asks for that course to be passed, and a course with neither HTML5 nor SCORM is not available here.
        /// </summary>
        [Theory]
        [InlineData("1-103,104", "Fire Safety", "/ScormLaunchFramed.aspx?SSO=")]
        [InlineData("1-101,102", "Fire Safety", "Please ensure that you have passed the following course: Allergen Awareness")]
        [InlineData("1-101,102", "Manual Handling", "This course is not yet available on this platform.")]
        public void TheCourseButtonLaunchesByKindAndChecksPrerequisites(string s_Category, string s_Course, string s_Shown)
        {
            using (AppHarness app = new AppHarness(s_Data.Replace("2-103,104", "2-0,0").Replace("1-101,102", s_Category)))
            {
                app.SignInAsGuest();
                app.Run("tap " + app.Tile("Courses"));
                app.Run("tap " + NumberBelow(app, "ECL"));
                app.Run("tap " + NumberBelow(app, s_Course));

                app.Shows(s_Shown);
                Assert.Equal(s_Shown.StartsWith("/") ? 1 : 0, Rows(app, "SsoTokens").Count);
            }
        }

        /// <summary>
        /// On the connection: offline the course button refuses; on a cellular connection it
        /// warns and launches only on Continue.
        /// </summary>
        [Theory]
        [InlineData("no connection", null, "You must have an internet connection to use this app", 0)]
        [InlineData("cellular", "Cancel", "(MIRIVOCourses)", 0)]
        [InlineData("cellular", "Continue", "(CourseViewer)", 1)]
        public void TheCourseButtonChecksTheConnection(string s_Connection, string s_Answer, string s_Shown, int i_Tokens)
        {
            using (AppHarness app = new AppHarness(s_Data))
            {
                app.SignInAsGuest();
                app.Run("tap " + app.Tile("Courses"));
                app.Run("tap " + NumberBelow(app, "ECL"));
                using (app.Connection(s_Connection))
                {
                    app.Run("tap " + app.Item("Resume"));
                    if (s_Answer != null)
                    {
                        app.Shows("We recommend courses are taken on a WiFi connection");
                        app.Run("answer " + s_Answer);
                    }
                }

                app.Shows(s_Shown);
                Assert.Equal(i_Tokens, Rows(app, "SsoTokens").Count);
            }
        }

        /// <summary>
        /// Offline, the Courses tile refuses when the brand turns CheckForInternetOnCourses on, and
        /// opens the courses when it is off.
        /// </summary>
        [Theory]
        [InlineData(true)]
        [InlineData(false)]
        public void OfflineTheCoursesTileRefusesOnlyWhenTheBrandChecks(bool b_Check)
        {
            using (AppHarness app = new AppHarness(s_Data))
            {
                app.SignIn(b_Check ? new OfflineCheckOptions() : new StaffOptions(), "ava", "avapass");
                app.Until(s => s.Contains("(Menu)"));
                using (app.Connection("no connection"))
                {
                    app.Run("tap " + app.Tile("Courses"));
                }

                if (b_Check)
                {
                    app.Shows("You must have an internet connection to use Courses");
                    Assert.DoesNotContain("(CoursesMenu)", app.Screen);
                }
                else
                {
                    app.Shows("(CoursesMenu)");
                }
            }
        }

        /// <summary>
        /// A brand whose Courses tile opens the learning console shows it in a web view at the
        /// console's address with a single sign-on token keyed by the user.
        /// </summary>
        [Fact]
        public void TheConsoleWebViewOpensWithTheServicesToken()
        {
            using (AppHarness app = new AppHarness(s_Data))
            {
                app.SignIn(new ConsoleOptions(), "ava", "avapass");
                app.Until(s => s.Contains("(Menu)"));
                app.Run("tap " + app.Tile("Courses"));
                for (int i = 0; i < 20 && !app.Screen.Contains("web:"); i++)
                {
                    System.Threading.Thread.Sleep(100);
                    app.Run("show");
                }

                JObject o_Token = Rows(app, "SsoTokens").Single();
                Assert.Equal("30003", (string)o_Token["Key"]);
                app.Shows("(CoursesWebViewPage)");
                app.Shows("web: https://console.example/?SSO=" + (string)o_Token["Token"]);
            }
        }

        #endregion

        #region Bookshelf and resources

        /// <summary>
        /// The Bookshelf tile lists the top categories; a category lists its sub-categories, then its
        /// resources with their kind; search filters by description.
        /// </summary>
        [Fact]
        public void BookshelfListsCategoriesThenResourcesWithSearch()
        {
            using (AppHarness app = new AppHarness(s_Data))
            {
                app.SignInAsGuest();
                app.Run("tap " + app.Tile("Bookshelf"));
                app.Shows("row: Food Safety | Category");
                app.Shows("row: Front of House | Category");
                Assert.DoesNotContain("Allergens", app.Screen);

                app.Run("tap " + app.Item("Food Safety"));
                app.Shows("Food Safety (Bookshelf)");
                app.Shows("row: Allergens | Category");
                app.Shows("row: Cleaning Guide | PDF Document");
                app.Shows("row: Handwashing Steps | Web Link");
                app.Shows("row: Knife Safety | Video");

                app.Run("type " + app.Item("Search") + " knife");
                app.Shows("Knife Safety");
                Assert.DoesNotContain("Cleaning Guide", app.Screen);
                app.Run("type " + app.Item("Search") + " nothing like it");
                app.Shows("No items");
            }
        }

        /// <summary>
        /// A resource is loaded by id and opened by its kind: a stored document goes to the phone
        /// at the service's storage address, a web link to its own address, a video plays (and is marked viewed), an
        /// image shows in a page of its own.
        /// </summary>
        [Theory]
        [InlineData("Cleaning Guide", "open uri: {0}/files/resources/201_cleaning.pdf", 0)]
        [InlineData("Handwashing Steps", "open uri: https://www.example.com/handwashing", 0)]
        [InlineData("Knife Safety", "Knife Safety (VideoPlayer) ==\nweb: {0}/files/resources/204_knife.mp4", 1)]
        [InlineData("Allergen Chart", "Allergen Chart (ContentPage)", 0)]
        public void AResourceOpensByItsKind(string s_Resource, string s_Shown, int i_Viewed)
        {
            using (AppHarness app = new AppHarness(s_Data))
            {
                app.SignInAsGuest();
                app.Run("tap " + app.Tile("Bookshelf"));
                app.Run("tap " + app.Item("Food Safety"));
                if (s_Resource == "Allergen Chart")
                {
                    app.Run("tap " + app.Item("Allergens"));
                }
                app.Run("tap " + app.Item(s_Resource));

                app.Shows(string.Format(s_Shown, app.Service.Address));
                Assert.Equal(i_Viewed, Rows(app, "ResourcesViewed").Count(r => (int)r["MultiUserId"] == 30002 && (int)r["ResourceId"] == 204));
            }
        }

        #endregion

        #region Videos

        /// <summary>
        /// The Videos tile lists the videos (not their thumbnails) by name with search; the Playlists tab
        /// lists the user's top playlists, a playlist with children opens them, and a leaf opens its items.
        /// </summary>
        [Fact]
        public void VideosListsVideosAndPlaylists()
        {
            using (AppHarness app = new AppHarness(s_Data))
            {
                app.SignInAsGuest();
                app.Run("tap " + app.Tile("Videos"));
                app.Shows("[4] Hand Washing\n[5] Knife Skills\n");
                Assert.DoesNotContain("still", app.Screen);
                app.Run("type " + app.Item("Search") + " wash");
                Assert.DoesNotContain("Knife Skills", app.Screen);
                app.Run("type " + app.Item("Search") + " zzz");
                app.Shows("No videos");

                app.Run("tap " + app.Item("Playlists"));
                app.Shows("row: Kitchen Basics");
                Assert.DoesNotContain("Welcoming Guests", app.Screen);
                app.Run("tap " + app.Item("Front of House"));
                app.Shows("Front of House (VideosPlaylist)");
                app.Run("tap " + app.Item("Welcoming Guests"));
                app.Shows("Welcoming Guests (VideosPlaylistItems)");
                app.Shows("Greeting at the door");
            }
        }

        /// <summary>
        /// A user with no videos and no playlists is told so on both tabs.
        /// </summary>
        [Fact]
        public void VideosWithNothingShowsNoItems()
        {
            using (AppHarness app = new AppHarness(With("Videos", @"[ { ""ResourceId"": 219, ""Description"": ""still"", ""FileName"": ""a.jpg"", ""ResourceType"": ""Thumbnail"" } ]", "Generic_Permission", "[]")))
            {
                app.SignInAsGuest();
                app.Run("tap " + app.Tile("Videos"));
                app.Shows("No items");
                app.Run("tap " + app.Item("Playlists"));
                app.Shows("No items");
            }
        }

        /// <summary>
        /// A video plays from the service's storage address (a resource marked viewed, a user's upload
        /// from its own container), and leaving the player stops the video.
        /// </summary>
        [Theory]
        [InlineData(null, "Knife Skills", "{0}/files/resources/211_knife%20skills.mp4", 1)]
        [InlineData("Welcoming Guests", "Greeting at the door", "{0}/files/useruploads/304.mp4", 0)]
        public void AVideoPlaysAndStopsWhenLeft(string s_Playlist, string s_Video, string s_Url, int i_Viewed)
        {
            using (AppHarness app = new AppHarness(s_Data))
            {
                app.SignInAsGuest();
                app.Run("tap " + app.Tile("Videos"));
                if (s_Playlist != null)
                {
                    app.Run("tap " + app.Item("Playlists"));
                    app.Run("tap " + app.Item("Front of House"));
                    app.Run("tap " + app.Item(s_Playlist));
                }
                app.Run("tap " + app.Item(s_Video));

                app.Shows(s_Video + " (VideoPlayer) ==\nweb: " + string.Format(s_Url, app.Service.Address));
                Assert.Equal(i_Viewed, Rows(app, "ResourcesViewed").Count);
                VideoPlayer vp_Player = (VideoPlayer)Application.Current.MainPage.Navigation.NavigationStack.Last();
                app.Run("back");
                Assert.Null(((WebView)vp_Player.Content).Source);
            }
        }

        /// <summary>
        /// With the brand's download button a video is downloaded into the phone's Downloads;
        /// refused storage stops it, a file already there asks before it is overwritten, and Cancel does nothing.
        /// </summary>
        [Theory]
        [InlineData(null, false, "Download", null, "The video has successfully been saved to your Downloads!", true)]
        [InlineData("Storage", false, "Download", null, "Storage Access Denied", false)]
        [InlineData(null, true, "Download", "Cancel", "(Videos)", false)]
        [InlineData(null, true, "Download", "Overwrite", "The video has successfully been saved to your Downloads!", true)]
        [InlineData(null, false, "Cancel", null, "(Videos)", false)]
        public void AVideoDownloadsIntoDownloads(string s_Denied, bool b_Exists, string s_Action, string s_Overwrite, string s_Shown, bool b_Saved)
        {
            using (AppHarness app = new AppHarness(s_Data))
            {
                string s_Stored = Path.Combine(app.Service.UploadFolder, "resources", "211_knife skills.mp4");
                Directory.CreateDirectory(Path.GetDirectoryName(s_Stored));
                File.WriteAllBytes(s_Stored, new byte[] { 1, 2, 3, 4 });
                app.SignIn(new StaffOptions(), "ava", "avapass");
                app.Until(s => s.Contains("(Menu)"));
                string s_Saved = Path.Combine(DependencyService.Get<IDevice>().GetLocalGalleryPath(), "knifeskills.mp4");
                if (b_Exists)
                {
                    Directory.CreateDirectory(Path.GetDirectoryName(s_Saved));
                    File.WriteAllBytes(s_Saved, new byte[] { 9 });
                }

                Environment.SetEnvironmentVariable("BRAVATEC_DENY_PERMISSIONS", s_Denied);
                try
                {
                    app.Run("tap " + app.Tile("Videos"));
                    app.Run("tap " + app.Item("Knife Skills"));
                    app.Shows("What would you like to do?");
                    app.Run("answer " + s_Action);
                    if (s_Denied != null)
                    {
                        app.Shows("This app requires access to storage in order to download files");
                        app.Run("answer OK");
                    }
                    if (s_Overwrite != null)
                    {
                        app.Shows("A file with the same name already exists");
                        app.Run("answer " + s_Overwrite);
                    }
                    for (int i = 0; i < 20 && !app.Screen.Contains(s_Shown); i++)
                    {
                        System.Threading.Thread.Sleep(100);
                        app.Run("show");
                    }
                }
                finally
                {
                    Environment.SetEnvironmentVariable("BRAVATEC_DENY_PERMISSIONS", null);
                }

                app.Shows(s_Shown);
                Assert.Equal(b_Saved, File.Exists(s_Saved) && File.ReadAllBytes(s_Saved).Length == 4);
                if (s_Denied != null)
                {
                    // Refused storage leaves the list ready for another tap.
                    app.Run("answer OK");
                    app.Run("tap " + app.Item("Knife Skills"));
                    app.Shows("What would you like to do?");
                }
            }
        }

        /// <summary>
        /// An admin, under a brand with VideoAdminUploader, uploads a "How To" video: its title
        /// starts the upload, the video goes up in parts, and the end call submits it for approval.
        /// </summary>
        [Fact]
        public void AnAdminUploadsAHowToVideo()
        {
            using (AppHarness app = new AppHarness(s_Data))
            {
                byte[] ba_Video = Enumerable.Range(0, 50000).Select(i => (byte)i).ToArray();
                string s_Video = Path.Combine(app.Service.UploadFolder, "..", "howto.mp4");
                File.WriteAllBytes(s_Video, ba_Video);
                Environment.SetEnvironmentVariable("BRAVATEC_VIDEO_FILE", s_Video);
                try
                {
                    app.SignIn(new StaffOptions(), "ava", "avapass");
                    app.Until(s => s.Contains("(Menu)"));
                    app.Run("tap " + app.Tile("Videos"));
                    app.Run("tap " + app.Item("Upload Video"));
                    app.Shows("(HowToVideoUpload)");
                    app.Run("tap " + app.Item("Select Video"));
                    app.Shows("Video Selected");
                    app.Run("type " + app.Item("Title") + " Folding napkins");
                    app.Run("tap " + app.Item("Upload"));
                }
                finally
                {
                    Environment.SetEnvironmentVariable("BRAVATEC_VIDEO_FILE", null);
                }

                app.Shows("Your video has been submitted for approval");
                app.Shows("(Videos)");
                JObject o_Upload = Rows(app, "HowToUploads").Single();
                Assert.Equal("Folding napkins", (string)o_Upload["Title"]);
                Assert.Equal(ba_Video, File.ReadAllBytes(Path.Combine(app.Service.UploadFolder, (int)o_Upload["Id"] + ".mp4")));
            }
        }

        /// <summary>
        /// No video picked, a blank title, and a user who is not an admin (no Upload Video).
        /// </summary>
        [Theory]
        [InlineData(1, false, "Please select a video")]
        [InlineData(1, true, "Please enter a title")]
        [InlineData(0, true, null)]
        public void TheHowToUploadChecksItsVideoTitleAndAdmin(int i_Admin, bool b_Video, string s_Shown)
        {
            using (AppHarness app = new AppHarness(s_Data.Replace(@"""Admin"": 1", @"""Admin"": " + i_Admin)))
            {
                string s_Video = Path.Combine(app.Service.UploadFolder, "..", "howto.mp4");
                File.WriteAllBytes(s_Video, new byte[] { 1, 2, 3 });
                Environment.SetEnvironmentVariable("BRAVATEC_VIDEO_FILE", b_Video ? s_Video : null);
                try
                {
                    app.SignIn(new StaffOptions(), "ava", "avapass");
                    app.Until(s => s.Contains("(Menu)"));
                    app.Run("tap " + app.Tile("Videos"));
                    if (i_Admin == 0)
                    {
                        Assert.DoesNotContain("Upload Video", app.Screen);
                        return;
                    }
                    app.Run("tap " + app.Item("Upload Video"));
                    app.Run("tap " + app.Item("Select Video"));
                    if (b_Video)
                    {
                        app.Run("tap " + app.Item("Upload"));
                    }
                }
                finally
                {
                    Environment.SetEnvironmentVariable("BRAVATEC_VIDEO_FILE", null);
                }

                app.Shows(s_Shown);
                Assert.Empty(Rows(app, "HowToUploads"));
            }
        }

        #endregion

        #region Helpers

        /// <summary>
        /// A brand's settings over the shell's guest menu, for a user who is not the guest: downloads and the video
        /// admin upload on.
        /// </summary>
        private class StaffOptions : GuestOptions
        {
            public StaffOptions() : this(typeof(StaffOptions))
            {
            }

            protected StaffOptions(Type type) : base(type)
            {
                SampleAppView = false;
                ShowDownloadButton = true;
                VideoAdminUploader = true;
            }
        }

        /// <summary>
        /// The brand's settings with the offline check of the Courses tile on.
        /// </summary>
        private sealed class OfflineCheckOptions : StaffOptions
        {
            public OfflineCheckOptions() : base(typeof(OfflineCheckOptions))
            {
                CheckForInternetOnCourses = true;
            }
        }

        /// <summary>
        /// The brand's settings whose Courses tile opens the learning console at its address.
        /// </summary>
        private sealed class ConsoleOptions : StaffOptions
        {
            public ConsoleOptions() : base(typeof(ConsoleOptions))
            {
                ConsoleRootUrl = "https://console.example";
                TileClicks = new Dictionary<string, Action>
                {
                    { "Courses", () => Application.Current.MainPage.Navigation.PushAsync(new CoursesWebViewPage((Bravatec.Xamarin.Shell.DataManager)Bravatec.Xamarin.Forms.Menu.Menu.DataManager)) }
                };
            }
        }

        /// <summary>
        /// The number of the first usable item below the line that reads text (a category's card, a course's
        /// button).
        /// </summary>
        private static int NumberBelow(AppHarness app, string text)
        {
            List<string> l_Lines = Text(app).Split('\n').ToList();
            string s_Item = l_Lines.Skip(l_Lines.IndexOf(text)).First(l => l.StartsWith("["));
            return int.Parse(s_Item.Substring(1, s_Item.IndexOf(']') - 1));
        }

        /// <summary>
        /// The test's data with the named tables replaced.
        /// </summary>
        private static string With(params string[] tablesAndRows)
        {
            JObject o_Data = JObject.Parse(s_Data);
            for (int i = 0; i < tablesAndRows.Length; i += 2)
            {
                o_Data[tablesAndRows[i]] = JArray.Parse(tablesAndRows[i + 1]);
            }
            return o_Data.ToString();
        }

        private static string Text(AppHarness app)
        {
            return app.Screen.Replace("\r", "");
        }

        private static List<JObject> Rows(AppHarness app, string table)
        {
            lock (app.Service.Tables)
            {
                List<JObject> l_Rows;
                return app.Service.Tables.TryGetValue(table, out l_Rows) ? l_Rows.ToList() : new List<JObject>();
            }
        }

        #endregion
    }
}
