using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Bravatec.Xamarin.Forms;
using Newtonsoft.Json.Linq;
using Xamarin.Forms;
using Xunit;

namespace GarteNo.Tests
{
    /// <summary>
    /// News, from the shell menu's News tile (the guest's menu, or a shell brand that turns on the news
    /// options).
    /// </summary>
    public class NewsTests
    {
        private const string s_Data = @"{
            ""Users"": [
                { ""Username"": ""guestuser"", ""Password"": ""gupass"", ""MultiUserId"": 20002, ""SingleId"": 0 },
                { ""Username"": ""amy"", ""Password"": ""amypass"", ""MultiUserId"": 20001, ""SingleId"": 0 }
            ],
            ""MultiUser"": [
                { ""MultiUserId"": 20002, ""MultiId"": 7002, ""UserName"": ""guestuser"", ""Firstname"": ""Guest"", ""Surname"": ""User"", ""Admin"": 0, ""PositionId"": 302, ""SiteId"": 402, ""DivisionId"": 502 },
                { ""MultiUserId"": 20001, ""MultiId"": 7002, ""UserName"": ""amy"", ""Firstname"": ""Amy"", ""Surname"": ""Stone"", ""Admin"": 0, ""PositionId"": 302, ""SiteId"": 402, ""DivisionId"": 502 },
                { ""MultiUserId"": 20003, ""MultiId"": 7002, ""UserName"": ""jo"", ""Firstname"": ""Jo"", ""Surname"": ""Cole"", ""Admin"": 0 }
            ],
            ""Generic_Configuration"": [ { ""Id"": 1, ""Generic_Configuration_Table_Id"": 1, ""Generic_Configuration_Key_Id"": 432, ""Parent_Id"": 7002, ""Value"": ""1"" } ],
            ""GenericLink"": [ { ""Id"": 1, ""Object_Id"": 7002, ""Object_Generic_Configuration_Table_Id"": 1, ""Generic_Configuration_Key_Id"": 658, ""Link_Id"": 7002, ""Link_Generic_Configuration_Table_Id"": 1 } ],
            ""News"": [
                { ""NewsId"": 1, ""MultiId"": 7002, ""NewsTitle"": ""Open day"", ""NewsType"": ""Text"", ""NewsContent"": ""See the <a href=\""https://portal.example/xconsole/documents/open%20day.pdf\"">plan</a> and the <a href=\""https://www.example.com/map\"">map</a>."", ""Caption"": """", ""Author"": ""Sam Price"", ""CreateId"": 20003, ""CreateDate"": ""2024-05-03T09:00:00"", ""Active"": 1, ""AllowComments"": 1, ""HasRead"": 0, ""HasLiked"": 0, ""NoOfLikes"": 1, ""NoOfComments"": 1 },
                { ""NewsId"": 2, ""MultiId"": 7002, ""NewsTitle"": ""Menu photo"", ""NewsType"": ""Image"", ""NewsContent"": ""http://localhost:1/none.png"", ""Caption"": ""Summer menu"", ""Author"": ""Sam Price"", ""CreateId"": 20003, ""CreateDate"": ""2024-05-02T09:00:00"", ""Active"": 1, ""AllowComments"": 1, ""HasRead"": 1, ""HasLiked"": 0, ""NoOfLikes"": 0, ""NoOfComments"": 0 },
                { ""NewsId"": 3, ""MultiId"": 7002, ""NewsTitle"": ""Knife skills"", ""NewsType"": ""Video"", ""NewsContent"": ""http://localhost:1/knife.mp4"", ""Caption"": ""Basics"", ""Author"": ""Sam Price"", ""CreateId"": 20003, ""CreateDate"": ""2024-05-01T09:00:00"", ""Active"": 1, ""AllowComments"": 1, ""HasRead"": 1, ""HasLiked"": 0, ""NoOfLikes"": 0, ""NoOfComments"": 0 }
            ],
            ""NewsLikes"": [ { ""Id"": 1, ""NewsId"": 1, ""MultiUserId"": 20003, ""Liker"": ""Jo Cole"", ""LikeDate"": ""2024-05-03T10:00:00"" } ],
            ""NewsComments"": [ { ""NewsCommentsId"": 1, ""NewsId"": 1, ""MultiUserId"": 20003, ""Commenter"": ""Jo Cole"", ""Comments"": ""See you there."", ""CommentDate"": ""2024-05-03T11:00:00"", ""Active"": 1 } ]
        }";

        #region Browse, read, save and download
        /// <summary>
        /// The guest menu's News tile lists the items newest first, marks every loaded item read, offers
        /// "Add News Item" (the company is linked to key 658), and the search text filters the list.
        /// </summary>
        [Fact]
        public void NewsListsTheItemsMarksThemReadAndSearches()
        {
            using (AppHarness app = new AppHarness(s_Data))
            {
                OpenNews(app);

                Assert.True(app.Item("Open day") < app.Item("Menu photo") && app.Item("Menu photo") < app.Item("Knife skills"));
                Assert.Contains("button \"Add News Item\"", app.Screen);
                Assert.All(app.Service.Tables["News"], r => Assert.Equal(1, (int)r["HasRead"]));

                app.Run("type " + app.Item("Search") + " KNIFE");

                Assert.Contains("row: Knife skills", app.Screen);
                Assert.DoesNotContain("row: Open day", app.Screen);
                Assert.DoesNotContain("row: Menu photo", app.Screen);
            }
        }

        /// <summary>
        /// On Android: eight items a page, Next shows the rest.
        /// </summary>
        [Fact]
        public void NewsShowsEightItemsAPage()
        {
            using (AppHarness app = new AppHarness(s_Data))
            {
                lock (app.Service.Tables)
                {
                    for (int i = 4; i <= 9; i++)
                        app.Service.Tables["News"].Add(JObject.Parse(@"{ ""NewsId"": " + i + @", ""MultiId"": 7002, ""NewsTitle"": ""Notice " + i + @""", ""NewsType"": ""Text"", ""NewsContent"": ""Text"", ""Caption"": """", ""Author"": ""Team"", ""CreateDate"": ""2024-04-0" + i + @"T09:00:00"", ""HasRead"": 1 }"));
                }
                OpenNews(app);

                Assert.Equal(8, Lines(app.Screen).Count(l => l.Contains("] row: ")));
                Assert.DoesNotContain("Notice 4", app.Screen);
                // A search draws the list again under one Previous/Next bar.
                app.Run("type " + app.Item("Search") + " e");
                Assert.Single(Lines(app.Screen), l => l.Contains("\"Next\""));

                app.Run("tap " + app.Item("\"Next\""));

                Assert.Contains("row: Notice 4", app.Screen);
                Assert.DoesNotContain("row: Open day", app.Screen);
            }
        }

        /// <summary>
        /// "Add News Item" shows when a key-658 link of the company names the user's company (1),
        /// the user (2), site (50), position (43) or division (86); another id or table shows none.
        /// </summary>
        [Theory]
        [InlineData(1, 7002, true)]
        [InlineData(2, 20002, true)]
        [InlineData(50, 402, true)]
        [InlineData(43, 302, true)]
        [InlineData(86, 502, true)]
        [InlineData(86, 503, false)]
        [InlineData(99, 7002, false)]
        public void AddNewsItemFollowsTheLinks(int table, int id, bool shown)
        {
            using (AppHarness app = new AppHarness(s_Data))
            {
                lock (app.Service.Tables)
                {
                    JObject o_Link = app.Service.Tables["GenericLink"].Single();
                    o_Link["Link_Generic_Configuration_Table_Id"] = table;
                    o_Link["Link_Id"] = id;
                }

                OpenNews(app);

                Assert.Equal(shown, app.Screen.Contains("Add News Item"));
            }
        }

        /// <summary>
        /// An item opens "View News" with its author, title and the like and comment counts; a video
        /// item first asks for the media handler's sign-on (Insert_SSO) for the user and item.
        /// </summary>
        [Fact]
        public void NewsItemOpensWithItsCountsAndAVideoAsksForTheHandlersSignOn()
        {
            using (AppHarness app = new AppHarness(s_Data))
            {
                OpenNews(app);

                app.Run("tap " + app.Item("Open day"));

                Assert.Contains("== View News", app.Screen);
                Assert.Contains("Author: Sam Price Open day", app.Screen);
                Assert.Equal(2, Lines(app.Screen).Count(l => l == "1"));

                app.Run("back");
                app.Run("tap " + app.Item("Knife skills"));

                Assert.Contains("Author: Sam Price Knife skills", app.Until(s => s.Contains("Author:")));
                JObject o_Sso = app.Service.Tables["SsoTokens"].Single();
                Assert.Equal("0;20002;newsmedia;3", (string)o_Sso["Key"]);
                Assert.Equal("App to AzureMedia Handler", (string)o_Sso["Client_Guid"]);
            }
        }

        /// <summary>
        /// A long press on an image item offers "Save to gallery", which saves the picture to the
        /// phone's gallery; when the picture can't be had it says so.
        /// </summary>
        [Theory]
        [InlineData(true, "The image has successfully been saved to your gallery!")]
        [InlineData(false, "Unable to save image to gallery.")]
        public void LongPressOnAnImageSavesItToTheGallery(bool uploaded, string notice)
        {
            using (AppHarness app = new AppHarness(s_Data))
            {
                byte[] ba_Picture = File.ReadAllBytes(Path.Combine(AppContext.BaseDirectory, "..", "..", "..", "..", "GarteNo", "Images", "blank.png"));
                PlaceMedia(app, 2, ".png", uploaded ? ba_Picture : null);
                OpenNews(app);
                app.Run("tap " + app.Item("Menu photo"));

                OnMainThread(app, () => Find<MyWebView>(CurrentPage()).First().OnLongPress(null, EventArgs.Empty));
                app.Run("answer Save to gallery");

                Assert.Contains(notice, app.Screen);
                string[] sa_Saved = Directory.GetFiles(Environment.GetEnvironmentVariable("ANDROID_DATA_DIR"), "IMG_*", SearchOption.AllDirectories);
                Assert.Equal(uploaded ? 1 : 0, sa_Saved.Length);
                if (uploaded)
                    Assert.Equal(ba_Picture, File.ReadAllBytes(sa_Saved[0]));
            }
        }

        /// <summary>
        /// The download icon of a video item fetches the video through the media handler into the
        /// phone's downloads; with storage refused it stops with "Storage Access Denied".
        /// </summary>
        [Theory]
        [InlineData("", "The video has successfully been saved to your Downloads!")]
        [InlineData("Storage", "Storage Access Denied")]
        public void DownloadIconSavesTheVideoToTheDownloads(string denied, string notice)
        {
            using (AppHarness app = new AppHarness(s_Data))
            {
                Environment.SetEnvironmentVariable("BRAVATEC_DENY_PERMISSIONS", denied);
                try
                {
                    PlaceMedia(app, 3, ".mp4", new byte[] { 1, 2, 3, 4 });
                    OpenNews(app, new NewsBrand());
                    app.Run("tap " + app.Item("Knife skills"));
                    app.Until(s => s.Contains("image:"));

                    app.Run("tap " + app.Item("image:"));
                    app.Until(s => s.Contains("-- alert"));
                    if (denied != "")
                        app.Run("answer OK");

                    Assert.Contains(notice, app.Until(s => s.Contains(notice)));
                    string s_Video = Directory.GetFiles(Environment.GetEnvironmentVariable("ANDROID_DATA_DIR"), "Knifeskills.mp4", SearchOption.AllDirectories).SingleOrDefault();
                    Assert.Equal(denied == "" ? new byte[] { 1, 2, 3, 4 } : null, s_Video == null ? null : File.ReadAllBytes(s_Video));
                }
                finally
                {
                    Environment.SetEnvironmentVariable("BRAVATEC_DENY_PERMISSIONS", null);
                }
            }
        }
        #endregion

        #region Likes and comments
        /// <summary>
        /// From the list: the like icon of an item not yet liked counts the like at once and records it;
        /// the list opened again counts it as the user's.
        /// </summary>
        [Fact]
        public void LikeIconOnTheListCountsAndRecordsTheLike()
        {
            using (AppHarness app = new AppHarness(s_Data))
            {
                OpenNews(app, new NewsBrand());

                OnMainThread(app, () => ((Bravatec.Xamarin.Shell.NewsListViewItem)Find<ListView>(CurrentPage()).Single().TemplatedItems[1].BindingContext).LikeItem.Execute(null));

                Assert.Contains("row: Menu photo | 2 May 24 | 0 comments | 1", app.Screen);
                JObject o_Like = app.Service.Tables["NewsLikes"].Last();
                Assert.Equal(2, (int)o_Like["NewsId"]);
                Assert.Equal(20001, (int)o_Like["MultiUserId"]);

                app.Run("back");
                app.Run("tap " + app.Tile("News"));
                Assert.Contains("row: Menu photo | 2 May 24 | 0 comments | 1", app.Until(s => s.Contains("] row: ")));
                Assert.Equal((byte)1, ((Bravatec.Xamarin.Shell.NewsListViewItem)Find<ListView>(CurrentPage()).Single().TemplatedItems[1].BindingContext).HasLiked);
            }
        }

        /// <summary>
        /// On the likes page: it lists who liked the item; Like adds the user at once, hides the button,
        /// records the like (under the user's name, as the page shows it again) and raises the count on the item's
        /// page.
        /// </summary>
        [Fact]
        public void LikesPageListsTheLikersAndLikes()
        {
            using (AppHarness app = new AppHarness(s_Data))
            {
                OpenNews(app, new NewsBrand());
                app.Run("tap " + app.Item("Open day"));

                app.Run("tap " + app.Item("\"Likes\""));
                Assert.Contains("Jo Cole", app.Screen);

                app.Run("tap " + app.Item("\"Like\""));

                Assert.DoesNotContain("button \"Like\"", app.Screen);
                Assert.True(app.Screen.IndexOf("Amy Stone") < app.Screen.IndexOf("Jo Cole"));
                Assert.Equal(2, app.Service.Tables["NewsLikes"].Count(r => (int)r["NewsId"] == 1));
                Assert.Contains("2", Lines(app.Run("back")));
                app.Run("tap " + app.Item("\"Likes\""));
                Assert.Contains("Amy Stone", app.Until(s => s.Contains("Jo Cole")));
            }
        }

        /// <summary>
        /// Submit adds the comment under the others, clears the box, records it as active under the
        /// user's name and raises the count on the item's page.
        /// </summary>
        [Fact]
        public void CommentIsAddedAndRecorded()
        {
            using (AppHarness app = new AppHarness(s_Data))
            {
                OpenNews(app, new NewsBrand());
                app.Run("tap " + app.Item("Open day"));
                app.Run("tap " + app.Item("\"Comments\""));

                app.Run("type " + app.Item("editor") + " I will bring the cake.");
                app.Run("tap " + app.Item("\"Submit\""));

                Assert.True(app.Screen.IndexOf("See you there.") < app.Screen.IndexOf("I will bring the cake."));
                Assert.Contains(Lines(app.Screen), l => l.EndsWith("] editor \"\": "));
                JObject o_Comment = app.Service.Tables["NewsComments"].Last();
                Assert.Equal("I will bring the cake.", (string)o_Comment["Comments"]);
                Assert.Equal(20001, (int)o_Comment["MultiUserId"]);
                Assert.Equal(1, (int)o_Comment["Active"]);
                Assert.Equal("Amy Stone", (string)o_Comment["Commenter"]);
                Assert.Contains("2", Lines(app.Run("back")));
            }
        }

        /// <summary>
        /// A blank comment is not sent; a failing save says so and keeps the text.
        /// </summary>
        [Theory]
        [InlineData("   ", false)]
        [InlineData("Late again", true)]
        public void CommentThatIsBlankOrFailsIsNotAdded(string text, bool expireSession)
        {
            using (AppHarness app = new AppHarness(s_Data))
            {
                OpenNews(app, new NewsBrand());
                app.Run("tap " + app.Item("Open day"));
                app.Run("tap " + app.Item("\"Comments\""));
                if (expireSession)
                {
                    lock (app.Service.Tables)
                    {
                        app.Service.Tables["Sessions"].Clear();
                    }
                }

                app.Run("type " + app.Item("editor") + " " + text);
                app.Run("tap " + app.Item("\"Submit\""));

                Assert.Single(app.Service.Tables["NewsComments"]);
                Assert.Equal(expireSession, app.Screen.Contains("-- alert: Error --") && app.Screen.Contains("Session has expired."));
                Assert.DoesNotContain(Lines(app.Screen), l => l == "Late again");
            }
        }

        /// <summary>
        /// The "..." of the user's own comment edits it ("Submit Amend" saves the same comment
        /// with the new text) or, once confirmed, deletes it (saved inactive, gone from the page and from it opened again).
        /// </summary>
        [Theory]
        [InlineData("Edit Post")]
        [InlineData("Delete Post")]
        public void OwnCommentIsEditedOrDeleted(string action)
        {
            using (AppHarness app = new AppHarness(s_Data))
            {
                lock (app.Service.Tables)
                {
                    app.Service.Tables["NewsComments"].Add(JObject.Parse(@"{ ""NewsCommentsId"": 2, ""NewsId"": 1, ""MultiUserId"": 20001, ""Commenter"": ""Amy Stone"", ""Comments"": ""I might come."", ""CommentDate"": ""2024-05-03T12:00:00"", ""Active"": 1 }"));
                }
                OpenNews(app, new NewsBrand());
                app.Run("tap " + app.Item("Open day"));
                app.Run("tap " + app.Item("\"Comments\""));

                app.Run("tap " + More(app.Screen));
                app.Run("answer " + action);
                if (action == "Edit Post")
                {
                    Assert.Contains("editor \"\": I might come.", app.Screen);
                    app.Run("type " + app.Item("editor") + " I will come.");
                    app.Run("tap " + app.Item("\"Submit Amend\""));
                }
                else
                {
                    app.Run("answer Yes");
                }

                JObject o_Comment = app.Service.Tables["NewsComments"].Single(r => (int)r["NewsCommentsId"] == 2);
                Assert.Equal(2, app.Service.Tables["NewsComments"].Count);
                if (action == "Edit Post")
                {
                    Assert.Equal("I will come.", (string)o_Comment["Comments"]);
                    Assert.Contains("I will come.", app.Screen);
                }
                else
                {
                    Assert.Equal(0, (int)o_Comment["Active"]);
                    Assert.DoesNotContain("I might come.", app.Screen);
                    app.Run("back");
                    app.Run("tap " + app.Item("\"Comments\""));
                    Assert.DoesNotContain("I might come.", app.Until(s => s.Contains("See you there.")));
                }
            }
        }

        /// <summary>
        /// With items shown in full on the list, tapping a text item with several links asks which to
        /// open; a stored document opens at its storage address, another link as it is, Cancel opens nothing.
        /// </summary>
        [Theory]
        [InlineData("plan", "/files/documents/open day.pdf")]
        [InlineData("map", "https://www.example.com/map")]
        [InlineData("Cancel", null)]
        public void LinksOfATextItemOpenAfterTheChoice(string choice, string opened)
        {
            using (AppHarness app = new AppHarness(s_Data))
            {
                OpenNews(app, new FullViewNewsBrand());

                app.Run("tap " + app.Item("Open day"));
                Assert.Contains("-- action sheet: Links --", app.Screen);
                app.Run("answer " + choice);

                string s_Screen = app.Until(s => opened == null || s.Contains("open uri:"));
                if (opened == null)
                    Assert.DoesNotContain("open uri:", s_Screen);
                else
                    Assert.Contains("open uri: " + (opened.StartsWith("/") ? app.Service.Address + opened : opened), s_Screen);
            }
        }
        #endregion

        #region Publishing
        /// <summary>
        /// Text news: where the company may publish to its feed (config 659), Add News Item, Text,
        /// headline and content publish the item (content as runs and line breaks) and the list shows it.
        /// </summary>
        [Fact]
        public void TextNewsIsPublishedToTheFeed()
        {
            using (AppHarness app = new AppHarness(s_Data))
            {
                AllowFeed(app);
                OpenNews(app);
                app.Run("tap " + app.Item("Add News Item"));
                app.Run("tap " + app.Item("\"Text\""));

                app.Run("type " + app.Item("Headline") + " Fire drill");
                app.Run("type " + app.Item("editor") + " Friday 10am");
                app.Run("tap " + app.Item("Publish"));

                Assert.Contains("News published to the news feed.", app.Until(s => s.Contains("News Published")));
                app.Run("answer OK");
                Assert.Contains("row: Fire drill", app.Until(s => s.Contains("row: Fire drill")));
                JObject o_News = app.Service.Tables["News"].Last();
                Assert.Equal("<Run>Friday 10am</Run><LineBreak />", (string)o_News["NewsContent"]);
                Assert.Equal(1, (int)o_News["Active"]);
                Assert.Equal(1, (int)o_News["Global"]);
                Assert.Equal(20002, (int)o_News["CreateId"]);
            }
        }

        /// <summary>
        /// Image and video news: the chosen file is uploaded in parts after the item is created; the item
        /// goes live with the uploaded file as its content (a video with the processing note).
        /// </summary>
        [Theory]
        [InlineData("Image", "BRAVATEC_MEDIA_FILE", "Select Image", "png", "")]
        [InlineData("Video", "BRAVATEC_VIDEO_FILE", "Select Video", "mp4", "Your video will be available once it is processed")]
        public void MediaNewsIsUploadedAndPublished(string type, string setting, string select, string extension, string note)
        {
            using (AppHarness app = new AppHarness(s_Data))
            {
                string s_File = Path.Combine(Path.GetTempPath(), "news-" + Guid.NewGuid().ToString("N") + "." + extension);
                byte[] ba_File = Enumerable.Range(0, 100000).Select(i => (byte)i).ToArray();
                File.WriteAllBytes(s_File, ba_File);
                Environment.SetEnvironmentVariable(setting, s_File);
                try
                {
                    AllowFeed(app);
                    OpenNews(app);
                    app.Run("tap " + app.Item("Add News Item"));
                    app.Run("tap " + app.Item("\"" + type + "\""));
                    app.Run("type " + app.Item("Headline") + " New " + type);
                    app.Run("tap " + app.Item(select));
                    app.Run("answer Gallery");
                    app.Run("tap " + app.Item("Publish"));

                    Assert.Contains(note, app.Until(s => s.Contains("News Published")));
                    JObject o_News = app.Service.Tables["News"].Last();
                    string s_Stored = (int)o_News["NewsId"] + "." + extension;
                    Assert.Equal(ba_File, File.ReadAllBytes(Path.Combine(app.Service.UploadFolder, "newsmedia", s_Stored)));
                    Assert.Equal(1, (int)o_News["Active"]);
                    Assert.Equal(app.Service.Address + "/files/newsmedia/" + s_Stored, (string)o_News["NewsContent"]);
                }
                finally
                {
                    Environment.SetEnvironmentVariable(setting, null);
                    File.Delete(s_File);
                }
            }
        }

        /// <summary>
        /// 's checks, in order: no recipients (without config 659) opens the picker; then a blank
        /// headline, blank content, no image or no video each stop the publishing with their notice.
        /// </summary>
        [Theory]
        [InlineData("Text", false, "", "No Recipient")]
        [InlineData("Text", true, "", "No Headline")]
        [InlineData("Text", true, "Fire drill", "No Content")]
        [InlineData("Image", true, "Menu", "No Image Selected")]
        [InlineData("Video", true, "Demo", "No Video Selected")]
        public void NewsIsNotPublishedUntilTheFormIsComplete(string type, bool feed, string headline, string notice)
        {
            using (AppHarness app = new AppHarness(s_Data))
            {
                if (feed)
                    AllowFeed(app);
                OpenNews(app);
                app.Run("tap " + app.Item("Add News Item"));
                app.Run("tap " + app.Item("\"" + type + "\""));

                if (headline != "")
                    app.Run("type " + app.Item("Headline") + " " + headline);
                app.Run("tap " + app.Item("Publish"));

                Assert.Contains("-- alert: " + notice + " --", app.Screen);
                Assert.Equal(notice == "No Recipient", app.Screen.Contains("(RecipientPicker)"));
                Assert.Equal(3, app.Service.Tables["News"].Count);
            }
        }

        /// <summary>
        /// Users and groups picked in the picker show as chips; X takes one off; the item is sent
        /// to those left, and the app says how many people it reached.
        /// </summary>
        [Fact]
        public void PickedRecipientsShowAsChipsAndReceiveTheItem()
        {
            using (AppHarness app = new AppHarness(s_Data))
            {
                lock (app.Service.Tables)
                {
                    app.Service.Tables["Divisions"] = new List<JObject> { JObject.Parse(@"{ ""DivisionId"": 502, ""Description"": ""South"", ""MultiId"": 7002 }") };
                }
                OpenNews(app);
                app.Run("tap " + app.Item("Add News Item"));
                app.Run("tap " + app.Item("\"Text\""));
                app.Run("tap " + app.Item("Select Recipients"));

                app.Run("type " + app.Item("Search users") + " Cole");
                app.Run("tap " + app.Item("row: Jo Cole"));
                app.Run("tap " + app.Item("Divisions"));
                app.Run("tap " + app.Item("row: South"));
                app.Run("tap " + app.Item("Done"));
                Assert.True(app.Screen.IndexOf("Jo Cole") < app.Screen.IndexOf("South") && app.Screen.IndexOf("South") < app.Screen.IndexOf("Select Recipients"));

                List<string> l_Lines = Lines(app.Screen);
                app.Run("tap " + l_Lines[l_Lines.IndexOf("South") + 2].Trim('[', ']', ' '));
                Assert.DoesNotContain("South", app.Screen);

                app.Run("type " + app.Item("Headline") + " Team lunch");
                app.Run("type " + app.Item("editor") + " Thursday");
                app.Run("tap " + app.Item("Publish"));

                Assert.Contains("News published to 1 recipient.", app.Until(s => s.Contains("News Published")));
                JObject o_News = app.Service.Tables["News"].Last();
                Assert.Equal("20003", (string)o_News["ToMultiUserIds"]);
                Assert.Equal("", (string)o_News["ToDivisionIds"]);
                Assert.Equal(0, (int)o_News["Global"]);
            }
        }
        #endregion

        #region Helpers
        /// <summary>
        /// Signs in (as the guest from the landing page, or as amy with the given brand's settings) and opens the
        /// shell menu's News tile.
        /// </summary>
        private static void OpenNews(AppHarness app, Bravatec.Xamarin.Shell.Options brand = null)
        {
            if (brand == null)
            {
                app.SignIn("guestuser", "gupass");
                app.Until(s => !s.Contains("(Login)"));
            }
            else
            {
                app.SignIn(brand, "amy", "amypass");
                app.Until(s => !s.Contains("(Login)"));
            }

            app.Run("tap " + app.Tile("News"));
            app.Until(s => s.Contains("] row: "));
        }

        /// <summary>
        /// Lets the company publish to its news feed without recipients (config key 659 = 1).
        /// </summary>
        private static void AllowFeed(AppHarness app)
        {
            lock (app.Service.Tables)
            {
                app.Service.Tables["Generic_Configuration"].Add(JObject.Parse(@"{ ""Id"": 2, ""Generic_Configuration_Table_Id"": 1, ""Generic_Configuration_Key_Id"": 659, ""Parent_Id"": 7002, ""Value"": ""1"" }"));
            }
        }

        /// <summary>
        /// Points the news item at its media file on the service (as an upload leaves it), with the bytes in the
        /// service's upload folder when given.
        /// </summary>
        private static void PlaceMedia(AppHarness app, int newsId, string extension, byte[] bytes)
        {
            if (bytes != null)
            {
                Directory.CreateDirectory(Path.Combine(app.Service.UploadFolder, "newsmedia"));
                File.WriteAllBytes(Path.Combine(app.Service.UploadFolder, "newsmedia", newsId + extension), bytes);
            }

            lock (app.Service.Tables)
            {
                app.Service.Tables["News"].Single(r => (int)r["NewsId"] == newsId)["NewsContent"] = app.Service.Address + "/files/newsmedia/" + newsId + extension;
            }
        }

        /// <summary>
        /// Runs the action on the main thread (as a renderer would) and lets the app settle.
        /// </summary>
        private static void OnMainThread(AppHarness app, Action action)
        {
            Device.BeginInvokeOnMainThread(action);
            app.Run("show");
        }

        /// <summary>
        /// The page on top of the app's navigation.
        /// </summary>
        private static Page CurrentPage()
        {
            return Application.Current.MainPage.Navigation.NavigationStack.Last();
        }

        /// <summary>
        /// The elements of type T under the element.
        /// </summary>
        private static IEnumerable<T> Find<T>(Element element) where T : Element
        {
            foreach (Element e in ((IElementController)element).LogicalChildren)
            {
                if (e is T)
                    yield return (T)e;
                foreach (T t in Find<T>(e))
                    yield return t;
            }
        }

        /// <summary>
        /// The screen's lines.
        /// </summary>
        private static List<string> Lines(string screen)
        {
            return screen.Split('\n').Select(s => s.TrimEnd('\r')).ToList();
        }

        /// <summary>
        /// The number of the "..." of the comment on the screen: the tap line under its icon.
        /// </summary>
        private static int More(string screen)
        {
            List<string> l_Lines = Lines(screen);
            string s_Tap = l_Lines[l_Lines.FindIndex(s => s.EndsWith("MoreIcon.png")) + 1];
            return int.Parse(s_Tap.Substring(1, s_Tap.IndexOf(']') - 1));
        }
        #endregion
    }

    /// <summary>
    /// A shell brand (the shell's circle menu) that shows likes and comment counts on the news list, names the like
    /// buttons, and turns on the video download button and the comments' "..." menu.
    /// </summary>
    public class NewsBrand : Bravatec.Xamarin.Shell.GuestOptions
    {
        /// <summary>The brand's settings.</summary>
        public NewsBrand() : this(typeof(NewsBrand))
        {
        }

        /// <summary>The brand's settings, signing in again with the given settings type.</summary>
        protected NewsBrand(Type type) : base(type)
        {
            SampleAppView = false;
            NewsButtonText = "Likes";
            NewsLikesButtonText = "Like";
            NewsLikePageTitleText = "Likes";
            ShowDownloadButton = true;
            ShowNewsCommentMore = true;
            NewsNoCommentsAndLikesOnList = true;
        }
    }

    /// <summary>
    /// The news brand showing each item in full on the list.
    /// </summary>
    public class FullViewNewsBrand : NewsBrand
    {
        /// <summary>The brand's settings.</summary>
        public FullViewNewsBrand() : base(typeof(FullViewNewsBrand))
        {
            NewsNoCommentsAndLikesOnList = false;
            NewsFullViewOnList = true;
        }
    }
}
