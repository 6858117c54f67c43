/*
 * Drives the Social Learning screens end to end through AppHarness: each test builds a harness
 * over the JSON tables in s_Data, signs in, sends text commands (tap, type, pick, answer, show,
 * back) and checks the rendered screen text. Each command acts on the screen the previous one
 * left, so the order of steps matters. The browsing tests sign in as the guest, whose sample view
 * can't post. The posting tests sign in with PosterOptions and then read the service's UserUploads
 * table back through Rows to check what was stored.
 */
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
    /// Social learning, browsing the company's posts (and one a push notification names) and posting one.
    /// </summary>
    public class SocialLearningTests
    {
        #region Data
        // The guest (shell menu, sample view) and Ava, who signs in under the test's options and may post.
        private const string s_Data = @"{
            ""Users"": [
                { ""Username"": ""guestuser"", ""Password"": ""gupass"", ""MultiUserId"": 30002, ""SingleId"": 0 },
                { ""Username"": ""ava"", ""Password"": ""avapass"", ""MultiUserId"": 30003, ""SingleId"": 0 } ],
            ""MultiUser"": [
                { ""MultiUserId"": 30002, ""MultiId"": 8002, ""UserName"": ""guestuser"", ""Firstname"": ""Guest"", ""Surname"": ""User"" },
                { ""MultiUserId"": 30003, ""MultiId"": 8002, ""UserName"": ""ava"", ""Firstname"": ""Ava"", ""Surname"": ""Hart"" } ],
            ""Generic_Configuration"": [
                { ""Id"": 1, ""Generic_Configuration_Table_Id"": 1, ""Generic_Configuration_Key_Id"": 179, ""Parent_Id"": 8002, ""Value"": ""1"" } ],
            ""UserUploads"": [
                { ""UserUploadId"": 303, ""MultiId"": 8002, ""TitleToDisplay"": ""Welcome to the team"", ""Description"": ""Tips for your first week."", ""Author"": ""Guest User"", ""FileType"": ""text"", ""UploadEndDate"": ""2024-03-07T09:00:00"" },
                { ""UserUploadId"": 304, ""MultiId"": 8002, ""TitleToDisplay"": ""Greeting at the door"", ""Description"": ""How we welcome guests."", ""Author"": ""Sam Price"", ""FileType"": ""mp4"", ""UploadEndDate"": ""2024-03-08T11:15:00"" },
                { ""UserUploadId"": 305, ""MultiId"": 8002, ""TitleToDisplay"": ""Table layout"", ""Description"": ""The standard place setting."", ""Author"": ""Guest User"", ""FileType"": ""jpg"", ""UploadEndDate"": ""2024-03-09T16:40:00"" },
                { ""UserUploadId"": 401, ""MultiId"": 9999, ""TitleToDisplay"": ""Another company"", ""Description"": """", ""Author"": ""Nobody"", ""FileType"": ""text"", ""UploadEndDate"": ""2024-03-10T10:00:00"" } ],
            ""UserUploadCategories"": [
                { ""MultiId"": 8002, ""Category"": ""Kitchen"" },
                { ""MultiId"": 8002, ""Category"": ""Front of House"" } ]
        }";
        #endregion

        #region Browsing

        /// <summary>
        /// The Social Learning tile lists the company's posts newest first with their date and author,
        /// searchable by title, description or author; the guest's sample view can't post.
        /// </summary>
        [Fact]
        public void SocialLearningListsTheCompanysPostsNewestFirstWithSearch()
        {
            // The harness is disposed when the block ends, even if an assertion throws first.
            using (AppHarness app = new AppHarness(s_Data))
            {
                app.SignInAsGuest();
                app.Run("tap " + app.Tile("Social Learning"));

                // Rows come in descending order of UploadEndDate and show the date day first:
                // uploads 305, 304, then 303. Upload 401 belongs to another MultiId, so it is left
                // out of this company's list.
                app.Shows("[2] row: Table layout | 09/03/2024 - Guest User\n[3] row: Greeting at the door | 08/03/2024 - Sam Price\n[4] row: Welcome to the team | 07/03/2024 - Guest User");
                Assert.DoesNotContain("Another company", app.Screen);
                // The lower-case term finds the upload whose author has "Sam" in the name, so
                // matching ignores case and covers the author field; the other posts drop out.
                app.Run("type " + app.Item("Search") + " sam");
                Assert.DoesNotContain("Table layout", app.Screen);
                app.Shows("Greeting at the door");
                // This phrase appears only in a description, so a match here shows that search
                // also covers descriptions.
                app.Run("type " + app.Item("Search") + " first week");
                app.Shows("Welcome to the team");
                // A term that matches nothing empties the list, which then shows the "No items"
                // placeholder.
                app.Run("type " + app.Item("Search") + " zzz");
                app.Shows("No items");

                // The guest can still open the post page, but its submit button stays disabled.
                app.Run("tap " + app.Item("Post Item"));
                app.Shows("(SocialLearningPost)");
                app.Shows("button \"Post Item\" (disabled)");
            }
        }

        /// <summary>
        /// A text post shows its description; a video plays from the service's "social" store; a picture
        /// shows from it over its description.
        /// </summary>
        [Theory]
        [InlineData("Welcome to the team", "Welcome to the team (ContentPage) ==\n07/03/2024 - Guest User\nTips for your first week.")]
        [InlineData("Greeting at the door", "Greeting at the door (VideoPlayer) ==\nweb: {0}/files/social/304.mp4")]
        [InlineData("Table layout", "Table layout (ContentPage) ==\nweb: {0}/files/social/305.jpg\n09/03/2024 - Guest User\nThe standard place setting.")]
        public void APostOpensByItsKind(string s_Post, string s_Shown)
        {
            using (AppHarness app = new AppHarness(s_Data))
            {
                app.SignInAsGuest();
                app.Run("tap " + app.Tile("Social Learning"));
                // FileType picks the page. Text opens a ContentPage with the date, author and
                // description, mp4 opens a VideoPlayer, and jpg opens a ContentPage with the image
                // above that text.
                app.Run("tap " + app.Item(s_Post));

                // {0} in the expected text is filled with the service's address, so a media link
                // is checked as address + /files/social/ + upload id + extension, for example
                // 304.mp4.
                app.Shows(string.Format(s_Shown, app.Service.Address));
            }
        }

        /// <summary>
        /// Pushed ids: the post a push notification names (submitted or approved) opens once the posts are
        /// read, and the stored id is cleared.
        /// </summary>
        [Theory]
        [InlineData("BravatecMobileConsolePushUserUploadIdSubmitted")]
        [InlineData("BravatecMobileConsolePushUserUploadIdApproved")]
        public void APushedPostOpensOnceThePostsAreRead(string s_Setting)
        {
            using (AppHarness app = new AppHarness(s_Data))
            {
                app.SignInAsGuest();
                ISettingsManager sm_Settings = DependencyService.Get<ISettingsManager>();
                // Stores upload id 303 under the setting key the theory supplies, where the push
                // handler looks for it.
                sm_Settings.Save(s_Setting, "303");
                // The handler is only queued on the main thread, so nothing opens yet; the two
                // show commands that follow let it run, and the post opens only once the posts
                // have been read.
                Device.BeginInvokeOnMainThread(() => ((Bravatec.Xamarin.Shell.DataManager)Bravatec.Xamarin.Forms.Menu.Menu.DataManager).HandlePushNotificationSuppliedInfo());
                app.Run("show");
                app.Run("show");

                app.Shows("Welcome to the team (ContentPage) ==\n07/03/2024 - Guest User\nTips for your first week.");
                // An empty value after handling shows that the stored id was cleared, so the same
                // post won't be opened again.
                Assert.Equal("", sm_Settings.Load(s_Setting));
                // Going back lands on the list, which shows the pushed post was opened on top of
                // the Social Learning page.
                app.Run("back");
                app.Shows("(SocialLearning)");
            }
        }

        #endregion

        #region Posting

        /// <summary>
        /// A text post (title, description, category, tags) starts an upload with nothing to send,
        /// ends it, and is submitted for approval.
        /// </summary>
        [Fact]
        public void ATextPostIsSubmittedForApproval()
        {
            using (AppHarness app = new AppHarness(s_Data))
            {
                // PosterOptions turns the sample view off, which is what enables the submit button
                // for this user.
                app.SignIn(new PosterOptions(), "ava", "avapass");
                // Waits for the menu before tapping one of its tiles.
                app.Until(s => s.Contains("(Menu)"));
                app.Run("tap " + app.Tile("Social Learning"));
                app.Run("tap " + app.Item("Post Item"));
                app.Run("type " + app.Item("Title") + " Closing checklist");
                app.Run("type " + app.Item("editor") + " Lights, fridges, doors.");
                app.Run("pick " + app.Item("Category") + " Kitchen");
                app.Run("type " + app.Item("Tags") + " close,kitchen");
                // On the post page the same "Post Item" label names the submit button.
                app.Run("tap " + app.Item("Post Item"));

                app.Shows("Your post has been submitted for approval.");
                app.Shows("(SocialLearning)");
                // Single also fails if no row, or more than one row, has the new title.
                JObject o_Post = Rows(app).Single(r => (string)r["TitleToDisplay"] == "Closing checklist");
                Assert.Equal("Lights, fridges, doors.", (string)o_Post["Description"]);
                Assert.Equal("Kitchen", (string)o_Post["Category"]);
                Assert.Equal("close,kitchen", (string)o_Post["Tags"]);
                // With nothing attached, the stored FileType is text.
                Assert.Equal("text", (string)o_Post["FileType"]);
            }
        }

        /// <summary>
        /// With media: a picture or a video from the gallery goes up in parts to the "social" store
        /// under the new post's id; a video is said to need processing; the list then shows the post, newest, under
        /// its poster's name.
        /// </summary>
        [Theory]
        [InlineData("Select Image", "BRAVATEC_MEDIA_FILE", "jpg", "Image Selected", false)]
        [InlineData("Select Video", "BRAVATEC_VIDEO_FILE", "mp4", "Video Selected", true)]
        public void AMediaPostUploadsItsFileInParts(string s_Button, string s_Setting, string s_Extension, string s_Selected, bool b_Processing)
        {
            using (AppHarness app = new AppHarness(s_Data))
            {
                // Builds 100000 bytes from i * 7 wrapped to a byte (0, 7, …, 252, then 3, 10, …).
                // The uploaded copy is later compared with these bytes one for one.
                byte[] ba_File = Enumerable.Range(0, 100000).Select(i => (byte)(i * 7)).ToArray();
                // ".." puts the picked file beside the upload folder rather than inside it, so the
                // only copy under social is the uploaded one.
                string s_File = Path.Combine(app.Service.UploadFolder, "..", "picked." + s_Extension);
                File.WriteAllBytes(s_File, ba_File);
                // The variable named by s_Setting points the gallery pick at this file. The
                // finally block clears it so it doesn't leak into later tests.
                Environment.SetEnvironmentVariable(s_Setting, s_File);
                try
                {
                    app.SignIn(new PosterOptions(), "ava", "avapass");
                    app.Until(s => s.Contains("(Menu)"));
                    app.Run("tap " + app.Tile("Social Learning"));
                    app.Run("tap " + app.Item("Post Item"));
                    app.Run("tap " + app.Item(s_Button));
                    // Answers the media source prompt with Gallery.
                    app.Run("answer Gallery");
                    app.Shows(s_Selected);
                    app.Run("type " + app.Item("Title") + " Napkin fold");
                    app.Run("pick " + app.Item("Category") + " Front of House");
                    app.Run("tap " + app.Item("Post Item"));
                }
                finally
                {
                    Environment.SetEnvironmentVariable(s_Setting, null);
                }

                app.Shows("Your post has been submitted for approval.");
                // Only the video case (b_Processing true) must show the processing notice; the
                // picture case checks that the notice is absent.
                Assert.Equal(b_Processing, app.Screen.Contains("Your video will be available once it is processed"));
                JObject o_Post = Rows(app).Single(r => (string)r["TitleToDisplay"] == "Napkin fold");
                Assert.Equal(s_Extension, (string)o_Post["FileType"]);
                // The upload is stored as social/<new UserUploadId>.<extension>, so the file path
                // depends on the id the service assigned to the new row.
                Assert.Equal(ba_File, File.ReadAllBytes(Path.Combine(app.Service.UploadFolder, "social", (int)o_Post["UserUploadId"] + "." + s_Extension)));
                // Dismissing the alert returns to the list. The new post, dated today, now comes
                // first (row 2) under the poster's full name, ahead of the previously newest post.
                app.Run("answer OK");
                app.Shows("[2] row: Napkin fold | " + DateTime.Today.ToString("dd/MM/yyyy") + " - Ava Hart\n[3] row: Table layout");
            }
        }

        /// <summary>
        /// A title, a category, and a picture or a description are needed.
        /// </summary>
        [Theory]
        [InlineData("", "Kitchen", "Some words", "Please enter a title")]
        [InlineData("A title", null, "Some words", "Please select a category")]
        [InlineData("A title", "Kitchen", "", "Please attach a media item or write a description")]
        public void APostNeedsATitleACategoryAndSomething(string s_Title, string s_Category, string s_Description, string s_Shown)
        {
            using (AppHarness app = new AppHarness(s_Data))
            {
                app.SignIn(new PosterOptions(), "ava", "avapass");
                app.Until(s => s.Contains("(Menu)"));
                app.Run("tap " + app.Tile("Social Learning"));
                app.Run("tap " + app.Item("Post Item"));
                // An empty title, an empty description or a null category leaves that field
                // untouched, so each case omits exactly one requirement; the third case also
                // attaches no media.
                if (s_Title != "")
                {
                    app.Run("type " + app.Item("Title") + " " + s_Title);
                }
                if (s_Description != "")
                {
                    app.Run("type " + app.Item("editor") + " " + s_Description);
                }
                if (s_Category != null)
                {
                    app.Run("pick " + app.Item("Category") + " " + s_Category);
                }
                app.Run("tap " + app.Item("Post Item"));

                // The validation message appears and the post page stays open instead of returning
                // to the list.
                app.Shows(s_Shown);
                app.Shows("(SocialLearningPost)");
                // Still four rows (three for this company plus one for another company), so
                // nothing was stored.
                Assert.Equal(4, Rows(app).Count);
            }
        }

        #endregion

        #region Helpers

        /// <summary>
        /// A brand's settings over the shell's guest menu, for a user who is not the guest (so posting is on).
        /// </summary>
        private sealed class PosterOptions : GuestOptions
        {
            public PosterOptions() : base(typeof(PosterOptions))
            {
                // Without this line the options keep the sample view on, and the submit button
                // would stay disabled as it does for the guest.
                SampleAppView = false;
            }
        }

        /// <summary>
        /// Takes the lock the service's Tables share and copies the UserUploads rows into a new
        /// list, so callers can query them after the lock is released. Only the list is new; the
        /// row objects are the same ones the service holds.
        /// </summary>
        private static List<JObject> Rows(AppHarness app)
        {
            lock (app.Service.Tables)
            {
                return app.Service.Tables["UserUploads"].ToList();
            }
        }

        #endregion
    }
}
