/*
 * Drives the app's Messages and Rotas screens end to end through AppHarness, which is seeded from
 * the JSON tables in s_Data and read back with app.Rows to check what the screens wrote. Each test
 * signs in, steps through pages by tapping items named in the rendered screen text, and asserts on
 * that text or on the stored rows. Most tests reach the list through OpenMessages, either as the
 * guest or as amy under MessagesBrand. TapDelete and Find reach into the live Xamarin.Forms
 * element tree where a tap has to hit a control with no text. Message rows hold one copy per
 * reader, so sends and deletes are checked by which MultiUserId copies exist.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Bravatec.Xamarin.Forms;
using Bravatec.Xamarin.Shell;
using Newtonsoft.Json.Linq;
using Xamarin.Forms;
using Xunit;

namespace GarteNo.Tests
{
    /// <summary>
    /// Messages and documents, from the shell menu's Messages and Rotas tiles (the guest's menu, or a shell
    /// brand that sends and deletes messages).
    /// </summary>
    public class MessagesTests
    {
        /// <summary>
        /// Seed tables: the guest (20002) and amy (20001) are users; jo and max are only MultiUser
        /// rows in the same MultiId. Each Messages row is one reader's copy, so message 601 has
        /// copies for 20002 and 20001 sharing one MessageId, each with its own HasRead. Documents
        /// 11 and 12 are attachments of message 601 through ItemId, and 13 is a Rota document of
        /// user 20002.
        /// </summary>
        private const string s_Data = @"{
            ""Users"": [
                { ""Username"": ""guestuser"", ""Password"": ""gupass"", ""MultiUserId"": 20002, ""SingleId"": 0 },
                { ""Username"": ""amy"", ""Password"": ""amypass"", ""MultiUserId"": 20001, ""SingleId"": 0 }
            ],
            ""MultiUser"": [
                { ""MultiUserId"": 20001, ""MultiId"": 7002, ""UserName"": ""amy"", ""Firstname"": ""Amy"", ""Surname"": ""Stone"" },
                { ""MultiUserId"": 20002, ""MultiId"": 7002, ""UserName"": ""guestuser"", ""Firstname"": ""Guest"", ""Surname"": ""User"" },
                { ""MultiUserId"": 20003, ""MultiId"": 7002, ""UserName"": ""jo"", ""Firstname"": ""Jo"", ""Surname"": ""Cole"" },
                { ""MultiUserId"": 20004, ""MultiId"": 7002, ""UserName"": ""max"", ""Firstname"": ""Max"", ""Surname"": ""Bell"" }
            ],
            ""Generic_Configuration"": [
                { ""Id"": 1, ""Generic_Configuration_Table_Id"": 1, ""Generic_Configuration_Key_Id"": 428, ""Parent_Id"": 7002, ""Value"": ""1"" },
                { ""Id"": 2, ""Generic_Configuration_Table_Id"": 1, ""Generic_Configuration_Key_Id"": 230, ""Parent_Id"": 7002, ""Value"": ""1"" }
            ],
            ""Messages"": [
                { ""MessageId"": 601, ""MultiUserId"": 20002, ""MessageTitle"": ""Rota"", ""HtmlContent"": ""<p>The new rota is up.</p>"", ""CreateId"": 20003, ""Creator"": ""Jo Cole"", ""CreateDate"": ""2024-05-03T09:00:00"", ""Recipients"": ""Guest User, Amy Stone, Max Bell"", ""HasRead"": 0 },
                { ""MessageId"": 601, ""MultiUserId"": 20001, ""MessageTitle"": ""Rota"", ""HtmlContent"": ""<p>The new rota is up.</p>"", ""CreateId"": 20003, ""Creator"": ""Jo Cole"", ""CreateDate"": ""2024-05-03T09:00:00"", ""Recipients"": ""Guest User, Amy Stone, Max Bell"", ""HasRead"": 0 },
                { ""MessageId"": 602, ""MultiUserId"": 20002, ""MessageTitle"": ""Uniform"", ""HtmlContent"": ""<p>The aprons are in.</p>"", ""CreateId"": 20004, ""Creator"": ""Max Bell"", ""CreateDate"": ""2024-05-04T09:00:00"", ""Recipients"": ""Guest User"", ""HasRead"": 1 },
                { ""MessageId"": 603, ""MultiUserId"": 20003, ""MessageTitle"": ""Training"", ""HtmlContent"": ""<p>Which day suits you?</p>"", ""CreateId"": 20002, ""Creator"": ""Guest User"", ""CreateDate"": ""2024-05-05T09:00:00"", ""Recipients"": ""Jo Cole"", ""HasRead"": 0 },
                { ""MessageId"": 603, ""MultiUserId"": 20002, ""MessageTitle"": ""Training"", ""HtmlContent"": ""<p>Which day suits you?</p>"", ""CreateId"": 20002, ""Creator"": ""Guest User"", ""CreateDate"": ""2024-05-05T09:00:00"", ""Recipients"": ""Jo Cole"", ""HasRead"": 1 }
            ],
            ""NotificationBubble"": [ { ""MultiUserId"": 20002, ""Application_Id"": 71, ""Description"": ""Messages"" } ],
            ""MessageAssign"": [
                { ""MessageId"": 601, ""MultiUserId"": 20002, ""FirstName"": ""Guest"", ""Surname"": ""User"" },
                { ""MessageId"": 601, ""MultiUserId"": 20001, ""FirstName"": ""Amy"", ""Surname"": ""Stone"" },
                { ""MessageId"": 601, ""MultiUserId"": 20004, ""FirstName"": ""Max"", ""Surname"": ""Bell"" }
            ],
            ""Documents"": [
                { ""DocumentId"": 11, ""DocumentType"": ""Attachment"", ""ItemId"": 601, ""MultiUserId"": 20003, ""CreateId"": 20003, ""FileName"": ""menu.png"", ""UploadDate"": ""2024-05-03T09:00:00"", ""Active"": 1 },
                { ""DocumentId"": 12, ""DocumentType"": ""Attachment"", ""ItemId"": 601, ""MultiUserId"": 20003, ""CreateId"": 20003, ""FileName"": ""notes.docx"", ""UploadDate"": ""2024-05-03T09:00:00"", ""Active"": 1 },
                { ""DocumentId"": 13, ""DocumentType"": ""Rota"", ""ItemId"": 0, ""MultiUserId"": 20002, ""CreateId"": 20003, ""FileName"": ""week-24.pdf"", ""UploadDate"": ""2024-06-10T08:00:00"", ""Active"": 1 }
            ]
        }";

        #region List
        /// <summary>
        /// The guest's Messages tile lists the messages sent to them in the Inbox and theirs in Sent, and
        /// the search looks in the content too.
        /// </summary>
        [Fact]
        public void MessagesListsTheInboxAndSentAndSearches()
        {
            // Each test builds its own harness from s_Data, so rows deleted or sent here do not
            // reach the other tests.
            using (AppHarness app = new AppHarness(s_Data))
            {
                OpenMessages(app);

                // The guest's Inbox holds 601 from Jo Cole and 602 from Max Bell; rows render as
                // "Creator:  Title | ...".
                Assert.Contains("row: Jo Cole:  Rota | Jo Cole", app.Screen);
                Assert.Contains("row: Max Bell:  Uniform | Max Bell", app.Screen);
                // The guest also has a copy of 603, but its CreateId is the guest's own 20002, so
                // it belongs in Sent and not in the Inbox.
                Assert.DoesNotContain("Training", app.Screen);

                app.Run("tap " + app.Item("Sent"));
                Assert.Contains("row: Guest User:  Training | Jo Cole", app.Screen);
                Assert.DoesNotContain("Rota", app.Screen);

                app.Run("tap " + app.Item("Inbox"));
                // "APRONS" appears in neither title; it matches only the lower-case text of 602's
                // HtmlContent, so the search has to ignore case and look at the content.
                app.Run("type " + app.Item("Search") + " APRONS");
                Assert.Contains("Uniform", app.Screen);
                Assert.DoesNotContain("Rota", app.Screen);
            }
        }

        /// <summary>
        /// With no messages the page says so.
        /// </summary>
        [Fact]
        public void MessagesSaysWhenThereAreNone()
        {
            using (AppHarness app = new AppHarness(s_Data))
            {
                // Tables is cleared under a lock on the dictionary so the change does not
                // interleave with other code that locks the same object.
                lock (app.Service.Tables)
                {
                    app.Service.Tables["Messages"].Clear();
                }

                // OpenMessages can't be used here, because it waits for a list row and this list
                // has none.
                app.SignIn("guestuser", "gupass");
                app.Until(s => s.Contains("Guest Version"));
                app.Run("tap " + app.Tile("Messages"));

                Assert.Contains("No messages", app.Until(s => s.Contains("No messages")));
            }
        }

        /// <summary>
        /// A message id left by a push notification opens that message when the app comes back.
        /// </summary>
        [Fact]
        public void APushedMessageIdOpensTheMessageOnResume()
        {
            using (AppHarness app = new AppHarness(s_Data))
            {
                app.SignIn("guestuser", "gupass");
                app.Until(s => s.Contains("Guest Version"));

                // The key is written only after sign-in, and then a resume is sent; 602 is the
                // Uniform message from Max Bell.
                DependencyService.Get<ISettingsManager>().Save("BravatecMobileConsolePushMessageIdToLaunch", "602");
                Device.BeginInvokeOnMainThread(() => Application.Current.SendResume());
                // The "show" step lets the resume posted to the main thread take effect before the
                // screen is read.
                app.Run("show");

                Assert.Contains("From: Max Bell", app.Until(s => s.Contains("(MessagesView)")));
                // Once the message opens, the stored id is reset to an empty string, so a later
                // resume does not open the same message again.
                Assert.Equal("", DependencyService.Get<ISettingsManager>().Load("BravatecMobileConsolePushMessageIdToLaunch"));
            }
        }
        #endregion

        #region View and documents
        /// <summary>
        /// Opening a message marks the reader's copy read, shows it with an image
        /// attachment (tapped, shown full screen) and a notice for the attachment the app can't show; the sample app
        /// keeps Reply and Forward off but offers Reply All.
        /// </summary>
        [Fact]
        public void OpeningAMessageMarksItReadAndShowsItsAttachments()
        {
            using (AppHarness app = new AppHarness(s_Data))
            {
                OpenMessages(app);

                app.Run("tap " + app.Item("Rota"));
                // The wait is for the notice about notes.docx, which the app can't show; the
                // asserts that follow read the page beneath that alert.
                app.Until(s => s.Contains("-- alert: Notice --"));

                Assert.Contains("web: html \"From: Jo Cole To: Guest User, Amy Stone, Max Bell Rota", app.Screen);
                Assert.Contains("attachments that are currently not supported", app.Screen);
                Assert.Contains("button \"Reply\" (disabled)", app.Screen);
                Assert.Contains("button \"Fwd\" (disabled)", app.Screen);
                Assert.Contains("button \"Reply All\"", app.Screen);
                // The 601 copies are stored guest first, then amy; only the reader's copy flips,
                // so HasRead goes from 0,0 to 1,0.
                Assert.Equal(new[] { 1, 0 }, app.Rows("Messages", r => (int)r["MessageId"] == 601).Select(r => (int)r["HasRead"]));

                app.Run("answer Close");
                // Attachment images are addressed as service address + "/files/documents/" +
                // DocumentId + "_" + FileName, so document 11 gives 11_menu.png.
                app.Run("tap " + app.Item("image: " + app.Service.Address + "/files/documents/11_menu.png"));

                Assert.Contains("== menu.png (ViewDocument) ==", app.Until(s => s.Contains("(ViewDocument)")));
                // The image page is the last modal page; exactly one WebView there must have
                // HtmlWebViewSource HTML that contains the image URL.
                Assert.Contains(app.Service.Address + "/files/documents/11_menu.png", Find<WebView>(Application.Current.MainPage.Navigation.ModalStack.Last()).Select(w => ((HtmlWebViewSource)w.Source).Html).Single());

                // The back arrow goes back to the message; it doesn't sign out.
                app.Run("tap " + app.Item("navigation_arrow.png"));
                Assert.Contains("(MessagesView)", app.Until(s => !s.Contains("(ViewDocument)")));
            }
        }

        /// <summary>
        /// The menu counts the guest's unread messages; one read is no longer counted when the menu shows again.
        /// </summary>
        [Fact]
        public void AMessageReadLeavesTheMenusCount()
        {
            using (AppHarness app = new AppHarness(s_Data))
            {
                app.SignIn("guestuser", "gupass");
                // Of the guest's three copies only 601 has HasRead 0 (602 and the guest's own 603
                // copy are read), so the Messages tile shows 1.
                Assert.Contains("\n1\nMessages\n", app.Until(s => s.Contains("\n1\nMessages\n")));
                app.Run("tap " + app.Tile("Messages"));
                app.Tap("Rota");
                app.Until(s => s.Contains("-- alert: Notice --"));
                app.Run("answer Close");
                // Two backs: from the message to the list, then from the list to the menu.
                app.Run("back");
                app.Run("back");

                // The wait asks for the menu and the missing count together, so an old count still
                // on the screen cannot pass the check.
                Assert.Contains("(Menu)", app.Until(s => s.Contains("(Menu)") && !s.Contains("\n1\nMessages\n")));
                Assert.DoesNotContain("\n1\nMessages\n", app.Screen);
            }
        }

        /// <summary>
        /// A document that isn't a picture is handed to the phone to open, and the page closes itself.
        /// </summary>
        [Fact]
        public void ADocumentThatIsNotAPictureOpensOutsideTheApp()
        {
            using (AppHarness app = new AppHarness(s_Data))
            {
                app.SignIn("guestuser", "gupass");
                app.Until(s => s.Contains("Guest Version"));
                // The Rotas tile lists document 13, the only Rota-type document, which belongs to
                // the guest.
                app.Run("tap " + app.Tile("Rotas"));
                app.Until(s => s.Contains("week-24.pdf"));

                app.Run("tap " + app.Item("week-24.pdf"));

                // A PDF is not shown in the app; the harness records the URI handed out, built
                // like the image URL from id 13 and the file name.
                Assert.Contains("open uri: " + app.Service.Address + "/files/documents/13_week-24.pdf", app.Screen);
                // The wait ends once ViewDocument is gone, which shows the page closed itself and
                // RotaCalender is on top again.
                Assert.Contains("(RotaCalender)", app.Until(s => !s.Contains("(ViewDocument)")));
            }
        }
        #endregion

        #region Delete
        /// <summary>
        /// With the brand's delete button, Cancel keeps the message; Yes deletes the reader's copy and
        /// takes it off the list.
        /// </summary>
        [Fact]
        public void DeletingAMessageAsksFirstAndRemovesTheReadersCopy()
        {
            using (AppHarness app = new AppHarness(s_Data))
            {
                // Signing in as amy under MessagesBrand brings up the delete icons; amy's Inbox
                // holds her copy of 601.
                OpenMessages(app, new MessagesBrand());

                TapDelete(app, "Rota");
                // The confirmation quotes the row text, "Creator:  Title".
                Assert.Contains("Are you sure that you want to delete 'Jo Cole:  Rota'?", app.Screen);
                app.Run("answer Cancel");
                // After Cancel both copies of 601 are still stored.
                Assert.Equal(2, app.Rows("Messages", r => (int)r["MessageId"] == 601).Count());

                TapDelete(app, "Rota");
                app.Run("answer Yes");

                Assert.Contains("Message 'Jo Cole:  Rota' has been deleted.", app.Until(s => s.Contains("has been deleted")));
                Assert.DoesNotContain("row: Jo Cole:  Rota", app.Screen);
                // Yes removed only amy's copy (20001); the guest's copy of 601 remains.
                Assert.Equal(new[] { 20002 }, app.Rows("Messages", r => (int)r["MessageId"] == 601).Select(r => (int)r["MultiUserId"]));
            }
        }
        #endregion

        #region Compose
        /// <summary>
        /// Compose, pick two recipients by searching their names, write and Send; the message is
        /// stored from the user to both as one message, and the page closes on the refreshed list, where Sent shows
        /// it once; it opens, and deleting it there removes the user's own copy.
        /// </summary>
        [Fact]
        public void ComposingSendsTheMessageToThePickedRecipients()
        {
            using (AppHarness app = new AppHarness(s_Data))
            {
                OpenMessages(app, new MessagesBrand());

                app.Run("tap " + app.Item("Compose"));
                app.Run("tap " + app.Item("Select Recipients"));
                // "col" matches Jo Cole's surname, and the screen must not list Max Bell, so the
                // search filters on names.
                app.Run("type " + app.Item("Search users") + " col");
                app.Until(s => s.Contains("row: Jo Cole"));
                Assert.DoesNotContain("Max Bell", app.Screen);
                app.Run("tap " + app.Item("Jo Cole"));
                app.Run("type " + app.Item("Search users") + " max");
                app.Tap("row: Max Bell");
                app.Run("tap " + app.Item("Done"));
                // The picked names are shown on the compose page in the order they were picked,
                // joined by commas.
                Assert.Contains("Jo Cole, Max Bell", app.Screen);

                app.Run("type " + app.Item("Subject") + " Lunch");
                app.Run("type " + app.Item("editor") + " Noon on Friday?");
                app.Run("tap " + app.Item("Send"));

                Assert.Contains("Your message has been sent.", app.Until(s => s.Contains("Message Sent")));
                List<JObject> l_Sent = app.Rows("Messages", r => (string)r["MessageTitle"] == "Lunch");
                // Two recipients give three rows: Jo (20003), Max (20004) and amy's own sent copy
                // (20001).
                Assert.Equal(new[] { 20001, 20003, 20004 }, l_Sent.Select(r => (int)r["MultiUserId"]).OrderBy(i => i));
                // All three copies share a single MessageId, so the send is stored as one message.
                Assert.Single(l_Sent.Select(r => (int)r["MessageId"]).Distinct());
                // Each copy records amy as creator and holds the typed text as it was written,
                // with no HTML added around it.
                Assert.All(l_Sent, r => Assert.Equal("Amy Stone/20001/Noon on Friday?", r["Creator"] + "/" + r["CreateId"] + "/" + r["HtmlContent"]));

                app.Run("answer OK");
                app.Until(s => s.Contains("(MessagesPage)"));
                app.Run("tap " + app.Item("Sent"));
                // Sent shows the message once even though three copies are stored.
                Assert.Single(app.Numbers("row: Amy Stone:  Lunch | "));
                app.Run("tap " + app.Item("Lunch"));
                // The pattern accepts the recipients in either order, since the shown code doesn't
                // fix an order for them.
                Assert.Matches("To: (Jo Cole, Max Bell|Max Bell, Jo Cole) Lunch", app.Until(s => s.Contains("(MessagesView)")));
                app.Run("back");
                TapDelete(app, "Lunch");
                app.Run("answer Yes");
                app.Until(s => s.Contains("has been deleted"));
                // Deleting from Sent removed amy's copy (20001) and left both recipients' copies.
                Assert.Equal(new[] { 20003, 20004 }, app.Rows("Messages", r => (string)r["MessageTitle"] == "Lunch").Select(r => (int)r["MultiUserId"]).OrderBy(i => i));
            }
        }

        /// <summary>
        /// Send checks for a recipient, a subject and a message, in that order, and sends nothing
        /// until all are there.
        /// </summary>
        [Theory]
        [InlineData(false, "Lunch", "Noon?", "No Recipient")]
        [InlineData(true, "", "Noon?", "No Subject")]
        [InlineData(true, "Lunch", "", "No Message")]
        public void ComposeChecksTheFormBeforeSending(bool pickRecipient, string subject, string body, string alert)
        {
            // Each data row leaves out exactly one field, so only that field's alert can appear.
            using (AppHarness app = new AppHarness(s_Data))
            {
                OpenMessages(app, new MessagesBrand());
                app.Run("tap " + app.Item("Compose"));
                if (pickRecipient)
                {
                    app.Run("tap " + app.Item("Select Recipients"));
                    app.Run("type " + app.Item("Search users") + " Max");
                    app.Until(s => s.Contains("row: Max Bell"));
                    app.Run("tap " + app.Item("Max Bell"));
                    app.Run("tap " + app.Item("Done"));
                }
                app.Run("type " + app.Item("Subject") + " " + subject);
                app.Run("type " + app.Item("editor") + " " + body);

                app.Run("tap " + app.Item("Send"));

                Assert.Contains("-- alert: " + alert + " --", app.Screen);
                // Five is the number of seeded Messages rows, so no row was added by the failed
                // send.
                Assert.Equal(5, app.Rows("Messages", r => true).Count());
            }
        }

        /// <summary>
        /// From MessagesView: Reply goes to the sender, Reply All to the message's other recipients,
        /// each with "RE: ", a copy for each recipient and the user's own.
        /// </summary>
        [Theory]
        [InlineData("Reply", "Jo Cole", new[] { 20001, 20003 })]
        [InlineData("Reply All", "Guest User, Max Bell", new[] { 20001, 20002, 20004 })]
        public void ReplyingSendsToTheSenderOrToEveryRecipient(string button, string to, int[] recipients)
        {
            using (AppHarness app = new AppHarness(s_Data))
            {
                OpenMessages(app, new MessagesBrand());
                app.Run("tap " + app.Item("Rota"));
                // Waiting for Reply All shows the message page is up; the attachment notice is
                // then closed so the buttons can be tapped.
                app.Until(s => s.Contains("Reply All"));
                app.Run("answer Close");

                // The button label is quoted because the screen text renders buttons as button
                // "Label".
                app.Run("tap " + app.Item("button \"" + button + "\""));
                Assert.Contains("== Reply (MessagesCompose) ==", app.Screen);
                Assert.Contains(to, app.Screen);
                Assert.Contains("entry \"Subject\": RE: Rota", app.Screen);
                app.Run("type " + app.Item("editor") + " Thanks");
                app.Run("tap " + app.Item("Send"));

                app.Until(s => s.Contains("Message Sent"));
                // Reply goes to the creator only: Jo (20003) plus amy's copy (20001). Reply All
                // goes to 601's other recipients, the guest and Max, leaving out amy herself, plus
                // her copy: 20001, 20002, 20004.
                Assert.Equal(recipients, app.Rows("Messages", r => (string)r["MessageTitle"] == "RE: Rota").Select(r => (int)r["MultiUserId"]).OrderBy(i => i));
            }
        }

        /// <summary>
        /// From MessagesView: Forward starts with "FW: " and no recipient, shows the forwarded message
        /// and sends it under the text written.
        /// </summary>
        [Fact]
        public void ForwardingSendsTheMessageUnderTheNewText()
        {
            using (AppHarness app = new AppHarness(s_Data))
            {
                OpenMessages(app, new MessagesBrand());
                app.Run("tap " + app.Item("Rota"));
                app.Until(s => s.Contains("Reply All"));
                app.Run("answer Close");

                app.Run("tap " + app.Item("Fwd"));
                Assert.Contains("== Forward Message (MessagesCompose) ==", app.Screen);
                Assert.Contains("No recipients selected", app.Screen);
                Assert.Contains("entry \"Subject\": FW: Rota", app.Screen);
                // The forwarded message is rendered below the editor, and the screen text shows it
                // without its HTML tags.
                Assert.Contains("web: html \"The new rota is up.\"", app.Screen);
                app.Run("tap " + app.Item("Select Recipients"));
                app.Run("type " + app.Item("Search users") + " max");
                app.Until(s => s.Contains("row: Max Bell"));
                app.Run("tap " + app.Item("Max Bell"));
                app.Run("tap " + app.Item("Done"));
                app.Run("type " + app.Item("editor") + " See below");
                app.Run("tap " + app.Item("Send"));

                app.Until(s => s.Contains("Message Sent"));
                // Last() takes the last stored FW row, which the next assert expects to be Max's
                // copy.
                JObject o_Sent = app.Rows("Messages", r => (string)r["MessageTitle"] == "FW: Rota").Last();
                Assert.Equal(20004, (int)o_Sent["MultiUserId"]);
                // The stored body is the new text, a blank line, and then the original HtmlContent
                // unchanged.
                Assert.Equal("See below\n\n<p>The new rota is up.</p>", (string)o_Sent["HtmlContent"]);
            }
        }
        #endregion

        #region Helpers
        /// <summary>
        /// Signs in (as the guest, or as amy with the brand's options) and opens the Messages tile.
        /// </summary>
        private static void OpenMessages(AppHarness app, Bravatec.Xamarin.Shell.Options brand = null)
        {
            // With no brand, the guest signs in with the default options; with a brand, amy signs
            // in under it.
            if (brand == null)
            {
                app.SignIn("guestuser", "gupass");
            }
            else
            {
                app.SignIn(brand, "amy", "amypass");
            }

            // Both conditions are needed: the menu page has to be up and its Messages tile
            // rendered before the tile can be tapped.
            app.Until(s => s.Contains("(Menu)") && s.Contains("Messages"));
            app.Run("tap " + app.Tile("Messages"));
            // "] row: " appears only once the list has at least one row, so this helper can't open
            // an empty list.
            app.Until(s => s.Contains("] row: "));
        }

        /// <summary>
        /// Taps the delete icon of the list row holding the text (on the main thread, as the phone does).
        /// </summary>
        private static void TapDelete(AppHarness app, string text)
        {
            // Only the visible ListView on the top navigation page is used, which is the list of
            // the selected tab.
            ListView lv = Find<ListView>(Application.Current.MainPage.Navigation.NavigationStack.Last()).First(l => l.IsVisible);
            // The row is matched on the bound item's MessageTitle; Single throws if no row or more
            // than one row has that title.
            View v_Row = ((ViewCell)lv.TemplatedItems.Single(c => ((MessageListViewItem)c.BindingContext).MessageTitle == text)).View;
            // The first view in the row with a TapGestureRecognizer, in the depth-first order Find
            // yields, is taken as the delete icon.
            View v_Icon = Find<View>(v_Row).First(v => v.GestureRecognizers.OfType<TapGestureRecognizer>().Any());
            // The tap is sent on the main thread, where the UI runs its handlers.
            Device.BeginInvokeOnMainThread(() => v_Icon.GestureRecognizers.OfType<TapGestureRecognizer>().First().SendTapped(v_Icon));
            // The Notice alert is the delete confirmation, which the caller then answers.
            app.Until(s => s.Contains("-- alert: Notice --"));
        }

        /// <summary>
        /// The elements of type T under the element.
        /// </summary>
        private static IEnumerable<T> Find<T>(Element element) where T : Element
        {
            // The walk is depth-first over LogicalChildren and lazy, so a call like First stops it
            // early.
            foreach (Element e in ((IElementController)element).LogicalChildren)
            {
                // A match is yielded before its own children, and the element passed in is never
                // itself yielded.
                if (e is T)
                    yield return (T)e;
                foreach (T t in Find<T>(e))
                    yield return t;
            }
        }
        #endregion
    }

    /// <summary>
    /// A shell brand (the shell's circle menu) that sends messages and shows the messages' delete button.
    /// </summary>
    public class MessagesBrand : GuestOptions
    {
        /// <summary>The brand's settings.</summary>
        public MessagesBrand() : base(typeof(MessagesBrand))
        {
            // With SampleAppView off, the Reply and Fwd buttons on the message page are enabled;
            // the guest's default options leave them disabled.
            SampleAppView = false;
            // This turns on the delete icon in each list row, which TapDelete taps.
            ShowMessagesArchiveButton = true;
        }
    }
}
