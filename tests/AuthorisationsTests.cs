using System;
using System.Linq;
using Newtonsoft.Json.Linq;
using Xunit;

namespace GarteNo.Tests
{
    /// <summary>
    /// Authorisations, from the shell menu's Authorisations tile (the guest's menu).
    /// </summary>
    public class AuthorisationsTests
    {
        /// <summary>
        /// The guest (20002) is an authorisation admin with two hierarchy children; assigns 41 to
        /// 44 are the guest's own, 51 to 53 belong to staff whose ManagerMultiUserId is the guest.
        /// Group 806 has no assign, and 805 is a child of 804.
        /// </summary>
        private const string s_Data = @"{
            ""Users"": [ { ""Username"": ""guestuser"", ""Password"": ""gupass"", ""MultiUserId"": 20002, ""SingleId"": 0 } ],
            ""MultiUser"": [ { ""MultiUserId"": 20002, ""MultiId"": 7002, ""UserName"": ""guestuser"", ""Firstname"": ""Guest"", ""Surname"": ""User"", ""AuthorisationAdmin"": 1 } ],
            ""Hierarchy"": [
                { ""ParentMultiUserId"": 20002, ""MultiUserId"": 20005, ""Firstname"": ""Priya"", ""Surname"": ""Shah"" },
                { ""ParentMultiUserId"": 20002, ""MultiUserId"": 20006, ""Firstname"": ""Dan"", ""Surname"": ""Cole"" }
            ],
            ""Features"": [ { ""MultiUserId"": 20002, ""FeatureName"": ""Authorisations"", ""Applicable"": 1 } ],
            ""Generic_Configuration"": [ { ""Id"": 1, ""Generic_Configuration_Table_Id"": 1, ""Generic_Configuration_Key_Id"": 436, ""Parent_Id"": 7002, ""Value"": ""1"" } ],
            ""AuthorisationGroups"": [
                { ""Id"": 1, ""AuthorisationGroupId"": 803, ""Description"": ""Front of House"" },
                { ""Id"": 2, ""AuthorisationGroupId"": 804, ""Description"": ""Food Safety"" },
                { ""Id"": 3, ""AuthorisationGroupId"": 805, ""Description"": ""Cleaning"", ""ParentGroupId"": 804 },
                { ""Id"": 4, ""AuthorisationGroupId"": 806, ""Description"": ""Bar"" }
            ],
            ""AuthorisationAssigns"": [
                { ""Id"": 41, ""AuthorisationAssignId"": 41, ""AuthorisationGroupId"": 803, ""MultiUserId"": 20002, ""Firstname"": ""Guest"", ""Surname"": ""User"", ""Name"": ""Greeting guests"", ""AuthDisplayOrder"": 1, ""AllowComments"": 2, ""NA"": 1 },
                { ""Id"": 42, ""AuthorisationAssignId"": 42, ""AuthorisationGroupId"": 803, ""MultiUserId"": 20002, ""Firstname"": ""Guest"", ""Surname"": ""User"", ""Name"": ""Taking payments"", ""AuthDisplayOrder"": 2, ""Status"": ""Awaiting authorisation"" },
                { ""Id"": 43, ""AuthorisationAssignId"": 43, ""AuthorisationGroupId"": 804, ""MultiUserId"": 20002, ""Firstname"": ""Guest"", ""Surname"": ""User"", ""Name"": ""Temperature probes"", ""AuthDisplayOrder"": 1, ""SelfAuthDate"": ""2024-06-10T09:00:00"" },
                { ""Id"": 44, ""AuthorisationAssignId"": 44, ""AuthorisationGroupId"": 805, ""ParentGroupId"": 804, ""MultiUserId"": 20002, ""Firstname"": ""Guest"", ""Surname"": ""User"", ""Name"": ""Deep cleaning"", ""AuthDisplayOrder"": 1, ""NA"": 1 },
                { ""Id"": 51, ""AuthorisationAssignId"": 51, ""AuthorisationGroupId"": 803, ""MultiUserId"": 20005, ""Firstname"": ""Priya"", ""Surname"": ""Shah"", ""Name"": ""Greeting guests"", ""AuthDisplayOrder"": 1, ""SelfAuthDate"": ""2024-06-11T10:00:00"", ""ManagerMultiUserId"": 20002 },
                { ""Id"": 52, ""AuthorisationAssignId"": 52, ""AuthorisationGroupId"": 804, ""MultiUserId"": 20005, ""Firstname"": ""Priya"", ""Surname"": ""Shah"", ""Name"": ""Temperature probes"", ""AuthDisplayOrder"": 1, ""AuthorisedDate"": ""2024-06-12T10:00:00"", ""ManagerMultiUserId"": 20002 },
                { ""Id"": 53, ""AuthorisationAssignId"": 53, ""AuthorisationGroupId"": 803, ""MultiUserId"": 20006, ""Firstname"": ""Dan"", ""Surname"": ""Cole"", ""Name"": ""Greeting guests"", ""AuthDisplayOrder"": 1, ""ManagerMultiUserId"": 20002 }
            ]
        }";

        #region My authorisations
        /// <summary>
        /// The Authorisations tile shows the groups that hold the user's authorisations (and the staff
        /// tab for an authorisation admin with staff); a group shows its groups, then its authorisations with their
        /// status and switches.
        /// </summary>
        [Fact]
        public void AuthorisationsShowsTheGroupsThenEachGroupsAuthorisations()
        {
            // The using block runs Dispose even when an assertion fails, so the service stops and
            // the temporary folder is deleted.
            using (AppHarness app = new AppHarness(s_Data))
            {
                OpenAuthorisations(app);

                // The staff tab comes first, then the groups holding the guest's own assigns; Bar
                // holds none and Cleaning is a child group, so neither is listed at the top.
                Assert.Contains("[1] Staff Authorisations\n[2] Front of House\n[3] Food Safety\n", app.Screen.Replace("\r", ""));
                Assert.DoesNotContain("Bar", app.Screen);
                Assert.DoesNotContain("Cleaning", app.Screen);

                app.Run("tap " + app.Item("Food Safety"));
                app.Until(s => s.Contains("Temperature probes"));
                // Inside a group, child groups come first as items, then each authorisation's
                // name, status and two switches (N/A, then Authorise); assign 43 has a
                // SelfAuthDate, so its Authorise switch is on.
                Assert.Contains("[1] Cleaning\nTemperature probes\nSelf authorised 10/06/2024\n[2] switch: off\n[3] switch: on\n", app.Screen.Replace("\r", ""));

                app.Run("tap " + app.Item("Cleaning"));
                // Assign 44 has NA 1, so its status reads N/A and the first switch is on.
                Assert.Contains("Deep cleaning\nN/A\n[1] switch: on\n[2] switch: off\n", app.Until(s => s.Contains("Deep cleaning")).Replace("\r", ""));
            }
        }

        /// <summary>
        /// A user without authorisations is told so, and without the admin flag sees no staff tab.
        /// </summary>
        [Fact]
        public void AUserWithoutAuthorisationsIsToldSo()
        {
            using (AppHarness app = new AppHarness(s_Data))
            {
                // The same lock that Rows and Until take; changing the tables before sign-in means
                // the app never sees the original rows.
                lock (app.Service.Tables)
                {
                    // Removes assigns 41 to 44, leaving only the staff's rows.
                    app.Service.Tables["AuthorisationAssigns"].RemoveAll(r => (int)r["MultiUserId"] == 20002);
                    // Row 0 is the guest's, the only MultiUser row; clearing the flag hides the
                    // staff tab.
                    app.Service.Tables["MultiUser"][0]["AuthorisationAdmin"] = 0;
                }

                // Waiting for this text, not the default group name, keeps OpenAuthorisations from
                // waiting out its full ten seconds.
                OpenAuthorisations(app, "No Authorisations");

                Assert.Contains("No Authorisations", app.Screen);
                Assert.DoesNotContain("Staff Authorisations", app.Screen);
            }
        }
        #endregion

        #region Self-authorise and N/A
        /// <summary>
        /// The Authorise switch signs the item off with the comment written (and turns N/A off);
        /// switching it off again takes the sign-off back.
        /// </summary>
        [Fact]
        public void SelfAuthorisingStoresTheSignOffWithItsCommentAndUndoRemovesIt()
        {
            using (AppHarness app = new AppHarness(s_Data))
            {
                OpenAuthorisations(app);
                app.Run("tap " + app.Item("Front of House"));
                app.Until(s => s.Contains("Greeting guests"));

                // Only assign 41 in this group sets AllowComments, so the first Comments item is
                // its editor.
                app.Run("type " + app.Item("Comments") + " Shown by Priya");
                // Items follow the editor in order: the editor is n, N/A is n+1 and Authorise is
                // n+2, so this toggles Authorise.
                app.Run("toggle " + (app.Item("Comments") + 2));

                // The status shows today's date day first; the N/A switch is now off although
                // assign 41 started with NA 1.
                Assert.Contains("Greeting guests\nSelf authorised " + DateTime.Today.ToString("dd/MM/yyyy") + "\n[1] editor \"Comments\": Shown by Priya\n[2] switch: off\n[3] switch: on\n", app.Screen.Replace("\r", ""));
                JObject o_Assign = Until(app, 41, r => r["SelfAuthDate"].Type != JTokenType.Null);
                Assert.Equal(DateTime.Today, (DateTime)o_Assign["SelfAuthDate"]);
                Assert.Equal("Shown by Priya", (string)o_Assign["EmployeeComments"]);
                // The nullable cast lets NA be either null or any value other than 1.
                Assert.NotEqual(1, (int?)o_Assign["NA"]);

                // Toggling the same Authorise switch again takes the sign-off back.
                app.Run("toggle " + (app.Item("Comments") + 2));

                Assert.Equal(JTokenType.Null, Until(app, 41, r => r["SelfAuthDate"].Type == JTokenType.Null)["SelfAuthDate"].Type);
                Assert.DoesNotContain("Self authorised", app.Screen);
            }
        }

        /// <summary>
        /// The N/A switch marks a self-authorised item not applicable (its sign-off goes); switching it
        /// off unmarks it.
        /// </summary>
        [Fact]
        public void MarkingNotApplicableClearsTheSignOffAndUndoUnmarks()
        {
            using (AppHarness app = new AppHarness(s_Data))
            {
                OpenAuthorisations(app);
                app.Run("tap " + app.Item("Food Safety"));
                app.Until(s => s.Contains("Temperature probes"));

                // The Cleaning child group is item 1, so item 2 is the N/A switch of the group's
                // one authorisation.
                app.Run("toggle 2");

                Assert.Contains("Temperature probes\nN/A\n[2] switch: on\n[3] switch: off\n", app.Screen.Replace("\r", ""));
                // Both parts must hold, because marking N/A also clears the stored
                // self-authorisation date.
                JObject o_Assign = Until(app, 43, r => (int?)r["NA"] == 1 && r["SelfAuthDate"].Type == JTokenType.Null);
                Assert.Equal(1, (int)o_Assign["NA"]);
                Assert.Equal(JTokenType.Null, o_Assign["SelfAuthDate"].Type);

                app.Run("toggle 2");

                // Unmarking stores NA as 0 rather than removing it.
                Assert.Equal(0, (int)Until(app, 43, r => (int?)r["NA"] == 0)["NA"]);
            }
        }
        #endregion

        #region Staff
        /// <summary>
        /// The staff tab lists each member of staff once, by surname; a member of staff shows their
        /// groups, then a group's authorisations with their status.
        /// </summary>
        [Fact]
        public void StaffAuthorisationsListsTheStaffAndTheirAuthorisations()
        {
            using (AppHarness app = new AppHarness(s_Data))
            {
                OpenAuthorisations(app);

                app.Run("tap " + app.Item("Staff Authorisations"));
                // Listed by surname, each member once, although the second member listed has two
                // assigns.
                Assert.Contains("[2] Dan Cole\n[3] Priya Shah\n", app.Until(s => s.Contains("Priya Shah")).Replace("\r", ""));

                app.Run("tap " + app.Item("Priya Shah"));
                // Waits for the page name, since both group names also appear on the staff list's
                // screen.
                Assert.Contains("[1] Front of House\n[2] Food Safety\n", app.Until(s => s.Contains("(StaffAuthorisations)")).Replace("\r", ""));
                app.Run("tap " + app.Item("Food Safety"));

                // Assign 52 has an AuthorisedDate, so the status reads Authorised; the staff view
                // shows no switches.
                Assert.Contains("Temperature probes\nAuthorised 12/06/2024\n", app.Until(s => s.Contains("Temperature probes")).Replace("\r", ""));
                Assert.DoesNotContain("switch", app.Screen);
            }
        }

        /// <summary>
        /// With no authorisations of the user's staff the staff tab says so.
        /// </summary>
        [Fact]
        public void StaffAuthorisationsSaysWhenThereAreNone()
        {
            using (AppHarness app = new AppHarness(s_Data))
            {
                lock (app.Service.Tables)
                {
                    // The JToken indexer gives null for a missing property, so only staff rows are
                    // changed; 20009 matches no user, so the guest manages nobody while the
                    // hierarchy rows stay as they are.
                    foreach (JObject o_Staff in app.Service.Tables["AuthorisationAssigns"].Where(r => r["ManagerMultiUserId"] != null))
                        o_Staff["ManagerMultiUserId"] = 20009;
                }
                OpenAuthorisations(app);

                app.Run("tap " + app.Item("Staff Authorisations"));

                Assert.Contains("No Staff Authorisations", app.Until(s => s.Contains("No Staff Authorisations")));
            }
        }
        #endregion

        #region Helpers
        /// <summary>
        /// Signs in as the guest and opens the Authorisations tile, waiting for the text (the first group).
        /// </summary>
        private static void OpenAuthorisations(AppHarness app, string text = "Food Safety")
        {
            // The first SignIn overload taps Log In from the landing page, which is where each new
            // harness starts.
            app.SignIn("guestuser", "gupass");
            // Tile throws when its label line is missing, so the menu must be on the screen first.
            app.Until(s => s.Contains("(Menu)") && s.Contains("Authorisations"));
            app.Run("tap " + app.Tile("Authorisations"));
            // Until gives up after twenty tries without failing; the test's own assertions then
            // report a missing screen.
            app.Until(s => s.Contains(text));
        }

        /// <summary>
        /// The service's authorisation assign (a copy) once it meets the condition (waiting up to ten seconds).
        /// </summary>
        private static JObject Until(AppHarness app, int assignId, Func<JObject, bool> condition)
        {
            // Stays null only if the loop never runs; otherwise holds the latest copy.
            JObject o_Assign = null;
            for (int i = 0; i < 20; i++)
            {
                lock (app.Service.Tables)
                {
                    // Single throws when the id is absent or repeated; DeepClone under the lock
                    // gives the condition a snapshot the service cannot change while it is read.
                    o_Assign = (JObject)app.Service.Tables["AuthorisationAssigns"].Single(r => (int)r["AuthorisationAssignId"] == assignId).DeepClone();
                }
                if (condition(o_Assign))
                    break;
                // Twenty tries half a second apart make the ten-second limit.
                System.Threading.Thread.Sleep(500);
            }

            // Returns the last copy even when the condition never held, so the caller's assertions
            // show what the service stored.
            return o_Assign;
        }
        #endregion
    }
}
