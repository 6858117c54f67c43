/*
 * Drives the Incidents feature end to end through AppHarness against a seeded service. Each test
 * builds its data with Data(), signs in through OpenSites, drills down with OpenList and
 * OpenIncident, then taps, types, picks and answers alerts before checking both the screen text
 * and the service's tables. The helpers must run in that order, because each one waits for the
 * screen that the next one taps into. Photos reach the camera and gallery through the
 * BRAVATEC_MEDIA_FILE environment variable, which UploadPhoto sets and clears again in a finally
 * block.
 */
using System;
using System.IO;
using System.Linq;
using Newtonsoft.Json.Linq;
using Xamarin.Forms;
using Xunit;

namespace GarteNo.Tests
{
    /// <summary>
    /// Incidents, from the guest menu's Incidents tile: a site's incidents, reporting and editing one
    /// (IncidentAddEdit) and its photos.
    /// </summary>
    public class IncidentsTests
    {
        /// <summary>
        /// Both users belong to company 9002, which owns sites 91 and 92; site 93 belongs to 9003.
        /// An incident belongs to the site whose SiteMultiUserId equals the incident's MultiUserId,
        /// so incidents 1 to 3 are Harbour Kitchen's (49001) and incident 4 is Anchor Bar's
        /// (49002). Document 7 is tied to incident 1 through ItemId. The {-n} dates are filled in
        /// by Data().
        /// </summary>
        private const string s_Data = @"{
            ""Users"": [
                { ""Username"": ""guestuser"", ""Password"": ""gupass"", ""MultiUserId"": 40002, ""SingleId"": 0 },
                { ""Username"": ""lou"", ""Password"": ""loupass"", ""MultiUserId"": 40003, ""SingleId"": 0 }
            ],
            ""MultiUser"": [
                { ""MultiUserId"": 40002, ""MultiId"": 9002, ""Firstname"": ""Guest"", ""Surname"": ""User"" },
                { ""MultiUserId"": 40003, ""MultiId"": 9002, ""Firstname"": ""Lou"", ""Surname"": ""Gray"" }
            ],
            ""Features"": [
                { ""MultiUserId"": 40002, ""FeatureName"": ""Incidents"", ""Applicable"": 1 },
                { ""MultiUserId"": 40003, ""FeatureName"": ""Incidents"", ""Applicable"": 1 }
            ],
            ""Generic_Configuration"": [ { ""Id"": 1, ""Generic_Configuration_Table_Id"": 1, ""Generic_Configuration_Key_Id"": 435, ""Parent_Id"": 9002, ""Value"": ""1"" } ],
            ""Sites"": [
                { ""SiteId"": 91, ""SiteName"": ""Harbour Kitchen"", ""SiteNo"": ""91"", ""Address"": ""3 Quay Street, Whitby"", ""MultiId"": 9002, ""SiteMultiUserId"": 49001 },
                { ""SiteId"": 92, ""SiteName"": ""Anchor Bar"", ""SiteNo"": ""92"", ""MultiId"": 9002, ""SiteMultiUserId"": 49002 },
                { ""SiteId"": 93, ""SiteName"": ""Elsewhere Cafe"", ""SiteNo"": ""93"", ""MultiId"": 9003, ""SiteMultiUserId"": 49003 }
            ],
            ""Incidents"": [
                { ""IncidentId"": 1, ""MultiUserId"": 49001, ""IncidentDate"": ""{-5}"", ""IncidentTime"": ""14:30"", ""TypeOfIncident"": ""Fire"", ""IncidentLocation"": ""Kitchen"", ""IncidentDescription"": ""Pan fire on the hob"", ""CreateDate"": ""{-5}"", ""EnteredBy"": ""Guest User"" },
                { ""IncidentId"": 2, ""MultiUserId"": 49001, ""IncidentDate"": ""{-100}"", ""TypeOfIncident"": ""Health & Safety Accident/Incident"", ""InjuredPartyName"": ""Ben Cole"", ""CreateDate"": ""{-100}"" },
                { ""IncidentId"": 3, ""MultiUserId"": 49001, ""IncidentDate"": ""{-400}"", ""TypeOfIncident"": ""Crime/Violence"", ""IncidentDescription"": ""Broken window"", ""CreateDate"": ""{-400}"" },
                { ""IncidentId"": 4, ""MultiUserId"": 49002, ""IncidentDate"": ""{-2}"", ""TypeOfIncident"": ""Food Related"", ""IncidentDescription"": ""Hair in a sandwich"", ""CreateDate"": ""{-2}"" }
            ],
            ""IncidentExtras"": [],
            ""Documents"": [
                { ""DocumentId"": 7, ""DocumentType"": ""Incident"", ""ItemId"": 1, ""MultiUserId"": 49001, ""FileName"": ""MobileUpload.jpg"", ""AzureUrl"": ""https://storage.example.com/documents/7.jpg"", ""Active"": 1 }
            ]
        }";

        #region Sites and lists
        /// <summary>
        /// The Incidents tile lists the company's sites by name, the search filters them ("No search
        /// results" when none matches), and a company without sites sees "No sites".
        /// </summary>
        [Fact]
        public void IncidentSitesListAndSearch()
        {
            // The first harness checks listing and search on the full data. A second harness with
            // fresh data is used below for the empty case, so its removal never touches this one.
            using (AppHarness app = new AppHarness(Data()))
            {
                OpenSites(app);

                // Item numbers grow down the screen, so a smaller number means a higher row.
                // Anchor Bar is listed above Harbour Kitchen, and only Harbour Kitchen's row
                // carries an address after the bar.
                Assert.True(app.Item("row: Anchor Bar") < app.Item("row: Harbour Kitchen | 3 Quay Street, Whitby"));
                // Elsewhere Cafe belongs to company 9003, not the signed-in user's 9002.
                Assert.DoesNotContain("Elsewhere Cafe", app.Screen);

                // "HARB" still finds Harbour Kitchen, so the site search ignores case.
                app.Run("type " + app.Item("Search") + " HARB");
                Assert.Contains("row: Harbour Kitchen", app.Screen);
                Assert.DoesNotContain("row: Anchor Bar", app.Screen);

                app.Run("type " + app.Item("Search") + " zzz");
                Assert.Contains("No search results", app.Screen);
            }

            using (AppHarness app = new AppHarness(Data()))
            {
                // Every direct edit of the service's tables in these tests is done under a lock on
                // Tables.
                lock (app.Service.Tables)
                {
                    // Removing both of company 9002's sites leaves the sign-in working but the
                    // site list empty.
                    app.Service.Tables["Sites"].RemoveAll(r => (int)r["MultiId"] == 9002);
                }
                OpenSites(app);

                Assert.Contains("No sites", app.Screen);
            }
        }

        /// <summary>
        /// A site's incidents (only its own) on the Last 30 Days, Last 6 Months and All tabs, newest
        /// first, searched by text; a site without incidents shows "No incidents".
        /// </summary>
        [Fact]
        public void IncidentListFiltersByTabAndSearch()
        {
            using (AppHarness app = new AppHarness(Data()))
            {
                // The list opens on Last 30 Days. Incident 1 (5 days old) shows with its date as
                // dd/MM/yyyy. Incident 2 (100 days) is outside the range, and incident 4 belongs
                // to another site.
                OpenList(app, "Harbour Kitchen");

                Assert.Contains("row: 1 - Pan fire on the hob | " + DateTime.Today.AddDays(-5).ToString("dd/MM/yyyy"), app.Screen);
                Assert.DoesNotContain("row: 2 - ", app.Screen);
                Assert.DoesNotContain("Hair in a sandwich", app.Screen);

                app.Run("tap " + app.Item("Last 6 Months"));
                // The 100-day incident 2 joins below incident 1 because the list is newest first;
                // its row shows Ben Cole, its injured party. Incident 3, at 400 days, is still
                // outside the range.
                Assert.True(app.Item("row: 1 - ") < app.Item("row: 2 - Ben Cole"));
                Assert.DoesNotContain("row: 3 - ", app.Screen);

                app.Run("tap " + app.Item("All"));
                Assert.Contains("row: 3 - Broken window", app.Screen);

                // The search matches description text and hides incident 1.
                app.Run("type " + app.Item("Search") + " window");
                Assert.Contains("row: 3 - Broken window", app.Screen);
                Assert.DoesNotContain("row: 1 - ", app.Screen);
            }

            using (AppHarness app = new AppHarness(Data()))
            {
                lock (app.Service.Tables)
                {
                    // This removes incident 4, Anchor Bar's only incident.
                    app.Service.Tables["Incidents"].RemoveAll(r => (int)r["MultiUserId"] == 49002);
                }
                OpenList(app, "Anchor Bar");

                Assert.Contains("No incidents", app.Screen);
            }
        }
        #endregion

        #region Reporting and editing
        /// <summary>
        /// A new report warns to save first; its tabs and its Save need a type of incident first
        /// ("Required Field"); the Guest tab shows each question's picker under it; once saved it is stored for the site with its number shown and listed, newest
        /// first, and reopens entered by its creator today.
        /// </summary>
        [Fact]
        public void ReportIncidentIsSavedForTheSite()
        {
            using (AppHarness app = new AppHarness(Data()))
            {
                OpenList(app, "Harbour Kitchen");
                app.Run("tap " + app.Item("Report Incident"));
                // A new report opens with a notice to save before going back; Close dismisses it.
                Assert.Contains("Please ensure that all changes are saved before navigating back.", app.Screen);
                app.Run("answer Close");

                // Switching tabs before a type of incident is picked is refused with a Required
                // Field alert.
                app.Run("tap " + app.Item("Description"));
                Assert.Contains("-- alert: Required Field --", app.Screen);
                app.Run("answer OK");
                app.Run("tap " + app.Item("Save Changes"));
                Assert.Contains("Please select 'Type of Incident'", app.Screen);
                app.Run("answer OK");
                // The Description tab's content is absent after OK, which shows the tab switch was
                // refused.
                Assert.DoesNotContain("Incident description:", app.Screen);

                // The first empty entry is the telephone field, as the stored Telephone below
                // confirms.
                app.Run("type " + app.Item("entry \"\"") + " 01947 600100");
                app.Run("pick " + app.Item("picker") + " Health & Safety Accident/Incident");
                app.Run("tap " + app.Item("Guest"));
                // The pattern requires each question line to be followed directly by its own
                // picker.
                Assert.Matches(@"contacted\?\r?\n\[\d+\] picker.*\r?\nNumber of guests fallen ill:[^?]*together\?\r?\n\[\d+\] picker.*\r?\nNumber of guests in the party:", app.Screen);
                app.Run("tap " + app.Item("Description"));
                // Choosing the Other option makes the entry that is labelled Other the source of
                // the stored IncidentType ("Scald").
                app.Run("pick " + app.Item("picker") + " Other (please specify)");
                app.Run("type " + app.Item("entry \"Other\"") + " Scald");
                // The Description tab's second picker is the location, which is stored as
                // IncidentLocation.
                app.Run("pick " + app.Numbers("picker")[1] + " Kitchen");
                app.Run("type " + app.Item("editor") + " Hot water from the urn");
                app.Run("tap " + app.Item("Save Changes"));
                // Saving finishes asynchronously, so the test waits for the Success alert before
                // reading the table.
                app.Until(s => s.Contains("-- alert: Success --"));

                Assert.Contains("Changes Saved", app.Screen);
                // The new row is appended, so Last() is the new incident. Its id 5 is one past the
                // highest id, 4. MultiUserId is the site's 49001, AmendId is the guest's 40002,
                // and Submitted stays 0 because the incident was only saved.
                JObject o_Incident = app.Service.Tables["Incidents"].Last();
                Assert.Equal(5, (int)o_Incident["IncidentId"]);
                Assert.Equal(49001, (int)o_Incident["MultiUserId"]);
                Assert.Equal(40002, (int)o_Incident["AmendId"]);
                Assert.Equal("01947 600100", (string)o_Incident["Telephone"]);
                Assert.Equal("Health & Safety Accident/Incident", (string)o_Incident["TypeOfIncident"]);
                Assert.Equal("Scald", (string)o_Incident["IncidentType"]);
                Assert.Equal("Kitchen", (string)o_Incident["IncidentLocation"]);
                Assert.Equal("Hot water from the urn", (string)o_Incident["IncidentDescription"]);
                Assert.Equal(0, (int)o_Incident["Submitted"]);

                app.Run("answer OK");
                app.Run("tap " + app.Item("General"));
                // After the save, the General tab shows the number the service gave.
                Assert.Contains("Incident No: 5", app.Screen);
                app.Run("back");
                app.Until(s => s.Contains("(IncidentsList)"));
                app.Run("tap " + app.Item("All"));
                // In the All list, the new incident sits above incident 1 because it is the
                // newest.
                Assert.True(app.Item("row: 5 - Hot water from the urn") < app.Item("row: 1 - "));
                OpenIncident(app, "row: 5 - ");
                // The detail page formats the date as dd-MM-yyyy, unlike the list's dd/MM/yyyy.
                app.Shows("Entered by Guest User on " + DateTime.Today.ToString("dd-MM-yyyy"));
            }
        }

        /// <summary>
        /// An incident opens with its answers; with the Loungers branding its Submit stores it
        /// as submitted and the Submit row goes; a save the service doesn't number says "Error saving changes".
        /// </summary>
        [Fact]
        public void EditIncidentIsSubmitted()
        {
            using (AppHarness app = new AppHarness(Data()))
            {
                // Under the Loungers branding the sign-in is as lou (40003), and this incident
                // page shows a Submit button.
                OpenList(app, "Harbour Kitchen", new LoungersOptions());
                OpenIncident(app, "row: 1 - ");

                Assert.Contains("== Edit Incident (IncidentAddEdit) ==", app.Screen);
                Assert.Contains("Incident No: 1", app.Screen);
                Assert.Contains("> Fire", app.Screen);
                app.Run("tap " + app.Item("Description"));
                Assert.Contains("editor \"\": Pan fire on the hob", app.Screen);
                Assert.Contains("> Kitchen", app.Screen);
                app.Run("type " + app.Item("editor") + " Pan fire on the hob, put out with a blanket");

                app.Run("tap " + app.Item("button \"Submit\""));
                app.Until(s => s.Contains("-- alert: Success --"));

                Assert.Contains("Changes Submitted", app.Screen);
                Assert.DoesNotContain("button \"Submit\"", app.Screen);
                // Incident 1 is updated in place: Submitted is 1, AmendId is lou's 40003, and the
                // count stays at 4.
                JObject o_Incident = app.Service.Tables["Incidents"].First();
                Assert.Equal(1, (int)o_Incident["Submitted"]);
                Assert.Equal("Pan fire on the hob, put out with a blanket", (string)o_Incident["IncidentDescription"]);
                Assert.Equal(40003, (int)o_Incident["AmendId"]);
                Assert.Equal(4, app.Service.Tables["Incidents"].Count);
            }

            using (AppHarness app = new AppHarness(Data()))
            {
                lock (app.Service.Tables)
                {
                    // With its id set to -1, incident 1's row reads "-1 - " and its save ends in
                    // the Error alert checked below.
                    app.Service.Tables["Incidents"].First()["IncidentId"] = -1;
                }
                OpenList(app, "Harbour Kitchen");
                OpenIncident(app, "row: -1 - ");

                app.Run("tap " + app.Item("Save Changes"));
                app.Until(s => s.Contains("-- alert: "));

                Assert.Contains("-- alert: Error --", app.Screen);
                Assert.Contains("Error saving changes", app.Screen);
            }
        }
        #endregion

        #region Photos
        /// <summary>
        /// A photo picked for an incident being edited is uploaded, tied to it at once and shown
        /// with its other photos; tapped, it opens on the image page.
        /// </summary>
        [Fact]
        public void PhotoIsUploadedToTheIncident()
        {
            using (AppHarness app = new AppHarness(Data()))
            {
                OpenList(app, "Harbour Kitchen");
                OpenIncident(app, "row: 1 - ");
                app.Run("tap " + app.Item("Documents"));
                // The existing document 7 already shows on the Documents tab before anything is
                // uploaded.
                Assert.Contains("image: https://storage.example.com/documents/7.jpg", app.Screen);

                UploadPhoto(app, "Gallery");

                JObject o_Doc = app.Service.Tables["Documents"].Last();
                int i_Doc = (int)o_Doc["DocumentId"];
                // The new document takes id 8, after 7. It is named MobileUpload with the photo's
                // .png extension and tied at once to incident 1 (ItemId 1, Active 1) under the
                // site's 49001.
                Assert.Equal(8, i_Doc);
                Assert.Equal("MobileUpload.png", (string)o_Doc["FileName"]);
                Assert.Equal(1, (int)o_Doc["ItemId"]);
                Assert.Equal(1, (int)o_Doc["Active"]);
                Assert.Equal(49001, (int)o_Doc["MultiUserId"]);
                // The service stores the uploaded bytes unchanged as documents/8.png in its upload
                // folder.
                Assert.Equal(File.ReadAllBytes(Photo()), File.ReadAllBytes(Path.Combine(app.Service.UploadFolder, "documents", "8.png")));
                string s_Url = app.Service.Address + "/files/documents/8.png";
                // AzureUrl holds the service's own /files address rather than the storage host
                // used for document 7.
                Assert.Equal(s_Url, (string)o_Doc["AzureUrl"]);
                Assert.Contains("image: " + s_Url, app.Screen);
                Assert.Contains("image: https://storage.example.com/documents/7.jpg", app.Screen);

                app.Run("tap " + app.Item("image: " + s_Url));
                Assert.Contains("== View Image (ContentPage) ==", app.Screen);
            }
        }

        /// <summary>
        /// A photo taken for a new report waits, inactive, until the report is saved, then is tied to
        /// it.
        /// </summary>
        [Fact]
        public void PhotoOfANewReportIsTiedOnSave()
        {
            using (AppHarness app = new AppHarness(Data()))
            {
                // Anchor Bar is used so the new report's number is checked against that site's
                // 49002.
                OpenList(app, "Anchor Bar");
                app.Run("tap " + app.Item("Report Incident"));
                app.Run("answer Close");
                // A type of incident is picked first because the tabs, Documents included, need
                // one.
                app.Run("pick " + app.Item("picker") + " Fire");
                app.Run("tap " + app.Item("Documents"));

                UploadPhoto(app, "Camera");

                JObject o_Doc = app.Service.Tables["Documents"].Last();
                // Without an incident number yet, the photo is stored with ItemId 0 and is
                // inactive.
                Assert.Equal(0, (int)o_Doc["ItemId"]);
                Assert.Equal(0, (int)o_Doc["Active"]);

                app.Run("tap " + app.Item("Save Changes"));
                // The wait covers both the alert and the document turning active, so the checks
                // below don't run before the photo is tied.
                app.Until(s => s.Contains("-- alert: Success --") && (int)app.Service.Tables["Documents"].Last()["Active"] == 1);

                // 5 is the new report's number (one past 4), and 49002 is Anchor Bar's
                // SiteMultiUserId.
                Assert.Equal(5, (int)o_Doc["ItemId"]);
                Assert.Equal(49002, (int)o_Doc["MultiUserId"]);
            }
        }

        /// <summary>
        /// Without a camera the upload says "Cannot access device camera"; a pick that gives no image
        /// says "Please select an image"; nothing is stored.
        /// </summary>
        [Theory]
        [InlineData("Camera", "Cannot access device camera")]
        [InlineData("Gallery", "Please select an image")]
        public void PhotoNeedsACameraAndAnImage(string source, string message)
        {
            using (AppHarness app = new AppHarness(Data()))
            {
                OpenList(app, "Harbour Kitchen");
                OpenIncident(app, "row: 1 - ");
                app.Run("tap " + app.Item("Documents"));

                // With the variable cleared, the camera reports that it cannot be reached and the
                // gallery returns no image.
                Environment.SetEnvironmentVariable("BRAVATEC_MEDIA_FILE", null);
                app.Run("tap " + app.Item("Upload Image"));
                app.Run("answer " + source);

                Assert.Contains(message, app.Screen);
                // Only the seeded document 7 remains, so nothing was stored.
                Assert.Single(app.Service.Tables["Documents"]);
            }
        }
        #endregion

        #region Helpers
        /// <summary>
        /// The shell's guest options with the Loungers branding (its sign-in keeps them).
        /// </summary>
        private sealed class LoungersOptions : Bravatec.Xamarin.Shell.GuestOptions
        {
            public LoungersOptions()
            {
                BrandingName = "Loungers";
                // LoginPageType is set to this options type itself.
                LoginPageType = typeof(LoungersOptions);
            }
        }

        /// <summary>
        /// The test data, its incident dates ({-n}) n days before today.
        /// </summary>
        private static string Data()
        {
            // Each {-n} placeholder becomes today minus n days in the sortable "s" format; for
            // example, {-5} becomes midnight five days ago. The array must list every n used in
            // s_Data, or a placeholder is left in the JSON.
            string s_Json = s_Data;
            foreach (int i in new[] { 2, 5, 100, 400 })
            {
                s_Json = s_Json.Replace("{-" + i + "}", DateTime.Today.AddDays(-i).ToString("s"));
            }
            return s_Json;
        }

        /// <summary>
        /// A photo file (.png), the camera's and gallery's picture (BRAVATEC_MEDIA_FILE).
        /// </summary>
        private static string Photo()
        {
            // The same fixed bytes are rewritten to one temp file on every call.
            // PhotoIsUploadedToTheIncident compares the stored upload against these bytes.
            string s_File = Path.Combine(Path.GetTempPath(), "incident-photo.png");
            File.WriteAllBytes(s_File, new byte[] { 0x89, 0x50, 0x4E, 0x47, 0x0D, 0x0A, 0x1A, 0x0A, 1, 2, 3 });
            return s_File;
        }

        /// <summary>
        /// Uploads the photo from the source (Camera or Gallery) and waits until it is drawn.
        /// </summary>
        private static void UploadPhoto(AppHarness app, string source)
        {
            // The variable is set before the tap, because the camera and gallery read the picture
            // from it.
            Environment.SetEnvironmentVariable("BRAVATEC_MEDIA_FILE", Photo());
            try
            {
                app.Run("tap " + app.Item("Upload Image"));
                app.Run("answer " + source);
                // The wait ends once an image address under /files/documents/ is drawn, meaning
                // the upload has finished.
                app.Until(s => s.Contains("/files/documents/"));
            }
            finally
            {
                // The variable is cleared even on failure, so later tests don't pick up this
                // photo.
                Environment.SetEnvironmentVariable("BRAVATEC_MEDIA_FILE", null);
            }
        }

        /// <summary>
        /// Signs in (the guest, or "lou" with the brand's options) and opens the Incidents tile's sites.
        /// </summary>
        private static void OpenSites(AppHarness app, Bravatec.Xamarin.Shell.Options brand = null)
        {
            // With no brand given, the guest signs in with the default options.
            if (brand == null)
            {
                app.SignIn("guestuser", "gupass");
            }
            else
            {
                app.SignIn(brand, "lou", "loupass");
            }
            // The Incidents tile appears only once the menu has loaded with the user's Incidents
            // feature.
            app.Until(s => s.Contains("(Menu)") && s.Contains("Incidents"));
            app.Run("tap " + app.Tile("Incidents"));
            // The wait ends when any list row or the empty message is shown.
            app.Until(s => s.Contains("] row: ") || s.Contains("No sites"));
        }

        /// <summary>
        /// Opens the site's incident list.
        /// </summary>
        private static void OpenList(AppHarness app, string site, Bravatec.Xamarin.Shell.Options brand = null)
        {
            OpenSites(app, brand);
            app.Run("tap " + app.Item("row: " + site));
            app.Until(s => s.Contains("] row: ") || s.Contains("No incidents"));
        }

        /// <summary>
        /// Opens the incident of the row, closes the save notice and waits for its answers.
        /// </summary>
        private static void OpenIncident(AppHarness app, string row)
        {
            app.Run("tap " + app.Item(row));
            // An existing incident also opens with the save notice, which is closed here.
            app.Run("answer Close");
            // Save Changes stays disabled until the incident's answers have loaded, so the test
            // waits for it to be enabled.
            app.Until(s => s.Contains("button \"Save Changes\"") && !s.Contains("Save Changes\" (disabled)"));
        }
        #endregion
    }
}
