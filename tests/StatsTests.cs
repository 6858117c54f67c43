using System;
using System.Linq;
using System.Text.RegularExpressions;
using Bravatec.Xamarin.Forms;
using Bravatec.Xamarin.Shell;
using Newtonsoft.Json.Linq;
using Xamarin.Forms;
using Xunit;
using DataManager = Bravatec.Xamarin.Shell.DataManager;

namespace GarteNo.Tests
{
    /// <summary>
    /// Stats, training record and certificates, from the shell menu's Stats, Site Stats, Training Record
    /// and Certificates tiles (the guest's menu). Gina manages Raj, who manages Mia.
    /// </summary>
    public class StatsTests
    {
        private const string s_Data = @"{
            ""Users"": [ { ""Username"": ""guestuser"", ""Password"": ""gupass"", ""MultiUserId"": 30001, ""SingleId"": 0 } ],
            ""MultiUser"": [
                { ""MultiUserId"": 30001, ""MultiId"": 6001, ""UserName"": ""guestuser"", ""Firstname"": ""Gina"", ""Surname"": ""Hale"", ""Admin"": 0, ""ResitAdmin"": 1, ""PositionId"": 601, ""SiteId"": 701 },
                { ""MultiUserId"": 30002, ""MultiId"": 6001, ""UserName"": ""rpatel"", ""Firstname"": ""Raj"", ""Surname"": ""Patel"", ""Telephone"": ""01904 555 123"", ""Email"": ""raj.patel@example.com"", ""StartDate"": ""2022-09-05T00:00:00"", ""SiteId"": 701 }
            ],
            ""Position"": [ { ""PositionId"": 601, ""Description"": ""Manager"" } ],
            ""Hierarchy"": [
                { ""ParentMultiUserId"": 30001, ""MultiUserId"": 30002, ""Firstname"": ""Raj"", ""Surname"": ""Patel"", ""Position"": ""Chef"", ""HasChildren"": 1 },
                { ""ParentMultiUserId"": 30002, ""MultiUserId"": 30003, ""Firstname"": ""Mia"", ""Surname"": ""Cole"", ""Position"": ""Commis"", ""HasChildren"": 0 }
            ],
            ""Generic_Configuration"": [
                { ""Id"": 1, ""Generic_Configuration_Table_Id"": 1, ""Generic_Configuration_Key_Id"": 429, ""Parent_Id"": 6001, ""Value"": ""1"" },
                { ""Id"": 2, ""Generic_Configuration_Table_Id"": 1, ""Generic_Configuration_Key_Id"": 430, ""Parent_Id"": 6001, ""Value"": ""1"" },
                { ""Id"": 3, ""Generic_Configuration_Table_Id"": 1, ""Generic_Configuration_Key_Id"": 433, ""Parent_Id"": 6001, ""Value"": ""1"" },
                { ""Id"": 4, ""Generic_Configuration_Table_Id"": 1, ""Generic_Configuration_Key_Id"": 437, ""Parent_Id"": 6001, ""Value"": ""1"" }
            ],
            ""SiteDescendants"": [ { ""MultiUserId"": 30001, ""HasSiteDescendants"": 1 } ],
            ""Multi"": [ { ""MultiId"": 6001, ""CompanyName"": ""Hale Cafes"", ""ManagerOnlyOnlineCerts"": 0 } ],
            ""ProductsUsed"": [
                { ""ProductId"": 101, ""CustomCourseId"": 0, ""Title"": ""Food Hygiene"" },
                { ""ProductId"": 102, ""CustomCourseId"": 0, ""Title"": ""Allergen Awareness"" },
                { ""ProductId"": 103, ""CustomCourseId"": 0, ""Title"": ""Knife Skills"" }
            ],
            ""MultiUserStats"": [
                { ""MultiUserId"": 30001, ""ProductId"": 101, ""RecordType"": ""Product"", ""Description"": ""Food Hygiene"", ""CurrentStatus"": ""Pass"", ""ActionDate"": ""20240402103000"", ""LastQuestionDate"": ""20240402103000"", ""DaysSinceOnline"": 3, ""Attempts"": 1, ""Correct"": 18, ""TotalQuestions"": 20, ""PercentPagesComplete"": 100, ""PercentQuestionsCorrect"": 90, ""PassPercent"": 80, ""CourseTime"": 42, ""ExamTime"": 11 },
                { ""MultiUserId"": 30001, ""ProductId"": 102, ""RecordType"": ""Product"", ""Description"": ""Allergen Awareness"", ""CurrentStatus"": ""In Progress"", ""ActionDate"": ""20240510143000"", ""DaysSinceOnline"": 1, ""Attempts"": 0, ""Correct"": 0, ""TotalQuestions"": 15, ""PercentPagesComplete"": 40, ""PassPercent"": 80 },
                { ""MultiUserId"": 30002, ""ProductId"": 101, ""RecordType"": ""Product"", ""Description"": ""Food Hygiene"", ""CurrentStatus"": ""Fail"", ""ActionDate"": ""20240405120000"", ""DaysSinceOnline"": 9, ""Attempts"": 2, ""Correct"": 9, ""TotalQuestions"": 20, ""PercentPagesComplete"": 100, ""PercentQuestionsCorrect"": 45, ""PassPercent"": 80 }
            ],
            ""HierarchyStats"": [
                { ""HierarchyMultiUserId"": 30001, ""MultiUserId"": 30001, ""Firstname"": ""Gina"", ""Surname"": ""Hale"", ""Position"": ""Manager"", ""TotalCourses"": 2, ""CompletePercentage"": 50, ""PartCompletePercentage"": 50, ""NotStartedPercentage"": 0, ""FailPercentage"": 0 },
                { ""HierarchyMultiUserId"": 30001, ""MultiUserId"": 30002, ""Firstname"": ""Raj"", ""Surname"": ""Patel"", ""Position"": ""Chef"", ""TotalCourses"": 1, ""CompletePercentage"": 0, ""PartCompletePercentage"": 0, ""NotStartedPercentage"": 0, ""FailPercentage"": 100 },
                { ""HierarchyMultiUserId"": 30001, ""MultiUserId"": 30003, ""Firstname"": ""Mia"", ""Surname"": ""Cole"", ""Position"": ""Commis"", ""TotalCourses"": 1, ""CompletePercentage"": 0, ""PartCompletePercentage"": 0, ""NotStartedPercentage"": 100, ""FailPercentage"": 0 }
            ],
            ""SiteHierarchyStats"": [
                { ""MultiUserId"": 30001, ""Sitename"": ""York Cafe"", ""TotalCourses"": 4, ""CompletePercentage"": 50, ""PartCompletePercentage"": 25, ""NotStartedPercentage"": 0, ""FailPercentage"": 25 },
                { ""MultiUserId"": 30001, ""Sitename"": ""Harrogate Kitchen"", ""TotalCourses"": 2, ""CompletePercentage"": 100, ""PartCompletePercentage"": 0, ""NotStartedPercentage"": 0, ""FailPercentage"": 0 }
            ],
            ""TrainingRecords"": [
                { ""MultiUserId"": 30001, ""ProductId"": 101, ""Description"": ""Food Hygiene"", ""Supplier"": ""*BRAVATEC e-Learning"", ""StartDate"": ""20240401"", ""EndDate"": ""20240402"", ""Outcome"": ""Pass"" },
                { ""MultiUserId"": 30001, ""ProductId"": 9201, ""Description"": ""Kitchen Guide"", ""Supplier"": ""*BRAVATEC e-Learning Resource"", ""StartDate"": ""20240315"", ""EndDate"": ""20240315"", ""Outcome"": ""Viewed"" },
                { ""MultiUserId"": 30001, ""ProductId"": 901, ""Description"": ""First Aid at Work"", ""Supplier"": ""St John Ambulance"", ""StartDate"": ""2024-02-12T00:00:00"", ""EndDate"": ""2024-02-14T00:00:00"", ""Outcome"": ""Pass"", ""Department"": ""Kitchen"", ""Location"": ""York"", ""Comments"": ""Three days"" }
            ],
            ""Resources"": [ { ""ResourceId"": 9201, ""ResourceCategoryId"": 11, ""Description"": ""Kitchen Guide"", ""FileName"": ""kitchen-guide.pdf"", ""ResourceType"": ""pdf"" } ],
            ""TrainingRecordDocuments"": [ { ""MultiUserId"": 30001, ""TrainingRecordId"": 901, ""DocumentType"": ""TrainingRecord"" } ],
            ""Documents"": [ { ""DocumentId"": 5, ""DocumentType"": ""TrainingRecord"", ""ItemId"": 901, ""MultiUserId"": 30001, ""FileName"": ""first-aid.pdf"", ""Active"": 1 } ],
            ""MultiUserCerts"": [
                { ""MultiUserId"": 30001, ""ProductId"": 101, ""CustomCourseId"": 0, ""EventCourseId"": 0, ""CertId"": 1, ""PassDate"": ""2024-04-02T10:30:00"", ""FakedPass"": 0 },
                { ""MultiUserId"": 30001, ""ProductId"": 102, ""CustomCourseId"": 0, ""EventCourseId"": 0, ""CertId"": 2, ""PassDate"": ""2023-11-20T09:00:00"", ""FakedPass"": 1 },
                { ""MultiUserId"": 30001, ""ProductId"": 103, ""CustomCourseId"": 0, ""EventCourseId"": 0, ""CertId"": 3, ""PassDate"": ""2024-01-15T09:00:00"", ""FakedPass"": 0 }
            ],
            ""OnlineCertificates"": [
                { ""ProductId"": 101, ""CustomCourseId"": 0, ""HasOnlineCertificate"": 1 },
                { ""ProductId"": 103, ""CustomCourseId"": 0, ""HasOnlineCertificate"": 0 }
            ],
            ""AuditTrail"": [ { ""MultiUserId"": 30002, ""Id"": 1, ""ColumnName"": ""PositionId"", ""OldDescription"": ""Commis"", ""NewDescription"": ""Chef"", ""ChangeDate"": ""2024-01-08T00:00:00"" } ],
            ""CourseResets"": []
        }";

        #region Individual stats and the course reset
        /// <summary>
        /// The Stats tile shows my courses with their progress; a course opens its detail.
        /// </summary>
        [Fact]
        public void StatsShowMyCoursesAndACoursesDetail()
        {
            using (AppHarness app = new AppHarness(s_Data))
            {
                app.OpenTile("Stats", "Food Hygiene");

                Assert.Contains("Gina Hale", app.Screen);
                Assert.Contains("] Food Hygiene | 100%", app.Screen);
                Assert.Contains("] Allergen Awareness | 40%", app.Screen);
                Assert.Contains("button \"View Profile\"", app.Screen);

                app.Run("tap " + app.Item("Food Hygiene"));

                Assert.Contains("(StatsIndividualDetail)", app.Screen);
                Assert.Matches(@"Course Status\r?\nComplete", app.Screen);
                Assert.Matches(@"Correct Answers\r?\n18/20", app.Screen);
                Assert.Matches(@"Pass Date\r?\n02/04/24 10:30", app.Screen);
                Assert.DoesNotContain("Reset Course", app.Screen);
            }
        }

        /// <summary>
        /// With no course stats the page says "No Stats".
        /// </summary>
        [Fact]
        public void StatsWithoutCoursesSayNoStats()
        {
            using (AppHarness app = new AppHarness(s_Data))
            {
                lock (app.Service.Tables)
                {
                    app.Service.Tables["MultiUserStats"].Clear();
                }

                app.OpenTile("Stats", "No Stats");

                Assert.DoesNotContain("| 100%", app.Screen);
            }
        }

        /// <summary>
        /// A resit admin resets a report's failed course (Reset_Failed_Course with the fail threshold,
        /// or ScormCourseReset by the admin for a SCORM course); the button goes once used.
        /// </summary>
        [Theory]
        [InlineData(false, "Fail_Threshold", 10)]
        [InlineData(true, "CreateId", 30001)]
        public void ResitAdminResetsAReportsFailedCourse(bool scorm, string column, int value)
        {
            using (AppHarness app = new AppHarness(s_Data))
            {
                if (scorm)
                {
                    lock (app.Service.Tables)
                    {
                        app.Service.Tables["ProductsUsed"][0]["ScormLaunchUrl"] = "https://scorm.example/101";
                    }
                }

                OpenReportsStats(app);
                app.Run("tap " + app.Item("Food Hygiene"));
                app.Run("tap " + app.Item("Reset Course"));

                Assert.Contains("This course has been reset.", app.Screen);
                JObject o_Reset = app.Service.Tables["CourseResets"].Single();
                Assert.Equal(30002, (int)o_Reset["MultiUserId"]);
                Assert.Equal(101, (int)o_Reset["ProductId"]);
                Assert.Equal(value, (int)o_Reset[column]);

                app.Run("answer OK");
                app.Run("back");
                app.Run("tap " + app.Item("Food Hygiene"));

                Assert.DoesNotContain("Reset Course", app.Screen);
            }
        }

        /// <summary>
        /// No reset is offered without the resit admin right.
        /// </summary>
        [Fact]
        public void NoResetWithoutTheResitAdminRight()
        {
            using (AppHarness app = new AppHarness(s_Data.Replace(@"""ResitAdmin"": 1", @"""ResitAdmin"": 0")))
            {
                OpenReportsStats(app);
                app.Run("tap " + app.Item("Food Hygiene"));

                Assert.Matches(@"Course Status\r?\nFail", app.Screen);
                Assert.DoesNotContain("Reset Course", app.Screen);
            }
        }
        #endregion

        #region Hierarchy, descendants and sites
        /// <summary>
        /// The Hierarchy tab lists my reports; a report with reports opens a level down, the back bar
        /// goes up again, and a report's certificates icon switches the carousel to their certificates.
        /// </summary>
        [Fact]
        public void HierarchyWalksDownAndUpAndOpensAReportsCertificates()
        {
            using (AppHarness app = new AppHarness(s_Data))
            {
                app.OpenTile("Stats", "Food Hygiene");
                app.Run("tap " + app.Item("Hierarchy"));
                app.WaitFor("Raj Patel");

                Assert.DoesNotContain("Mia Cole", app.Screen);

                app.Run("tap " + RowItem(app, "Raj Patel", 0));
                app.WaitFor("Mia Cole");

                Assert.Matches(@"\[\d+\] Raj Patel", app.Screen);

                app.Run("tap " + app.Item("Raj Patel"));
                app.WaitFor("Chef");

                Assert.DoesNotContain("Mia Cole", app.Screen);

                app.Run("tap " + RowItem(app, "Raj Patel", 4));
                app.WaitFor("(StatsCertificates)");

                Assert.Contains("Raj Patel", app.Screen);
                Assert.Contains("No Certificates", app.Screen);
            }
        }

        /// <summary>
        /// The Descendant Stats tab lists everyone below me, me first; the Failed key sorts by failures;
        /// a row opens that person's individual stats.
        /// </summary>
        [Fact]
        public void DescendantStatsListEveryoneBelowSortAndOpenAPerson()
        {
            using (AppHarness app = new AppHarness(s_Data))
            {
                app.OpenTile("Stats", "Food Hygiene");
                app.Run("tap " + app.Item("Descendant Stats"));
                app.WaitFor("Raj Patel | Chef");

                Assert.True(app.Item("Gina Hale | Manager") < app.Item("Mia Cole | Commis") && app.Item("Mia Cole") < app.Item("Raj Patel"));

                app.Run("tap " + KeyItem(app, "Failed"));

                Assert.True(app.Item("Raj Patel | Chef") < app.Item("Gina Hale | Manager"));

                app.Run("tap " + app.Item("Raj Patel | Chef"));
                app.WaitFor("Food Hygiene | 100%");

                Assert.Contains("(StatsIndividual)", app.Screen);
                Assert.Contains("Raj Patel", app.Screen);
            }
        }

        /// <summary>
        /// With more than a page (100 people on Android): the search goes to the service when the box
        /// is left, and a person beyond the first page is found.
        /// </summary>
        [Fact]
        public void DescendantSearchOverMoreThanAPageAsksTheService()
        {
            using (AppHarness app = new AppHarness(s_Data))
            {
                lock (app.Service.Tables)
                {
                    for (int i = 1; i <= 100; i++)
                    {
                        app.Service.Tables["HierarchyStats"].Add(JObject.Parse(@"{ ""HierarchyMultiUserId"": 30001, ""MultiUserId"": " + (31000 + i) + @", ""Firstname"": ""Ann"", ""Surname"": ""Brown" + i.ToString("000") + @""", ""Position"": ""Porter"", ""TotalCourses"": 1, ""CompletePercentage"": 100, ""PartCompletePercentage"": 0, ""NotStartedPercentage"": 0, ""FailPercentage"": 0 }"));
                    }
                }

                app.OpenTile("Stats", "Food Hygiene");
                app.Run("tap " + app.Item("Descendant Stats"));
                app.WaitFor("Ann Brown001");

                Assert.DoesNotContain("Raj Patel", app.Screen);

                app.Run("type " + app.Item("Search") + " raj");
                app.WaitFor("Raj Patel | Chef");
            }
        }

        /// <summary>
        /// The Site Stats tile lists the sites by name; the Failed key puts the site with failures
        /// first.
        /// </summary>
        [Fact]
        public void SiteStatsListTheSitesAndSort()
        {
            using (AppHarness app = new AppHarness(s_Data))
            {
                app.OpenTile("Site Stats", "York Cafe");

                Assert.True(Line(app, "Harrogate Kitchen") < Line(app, "York Cafe"));

                app.Run("tap " + KeyItem(app, "Failed"));

                Assert.True(Line(app, "York Cafe") < Line(app, "Harrogate Kitchen"));
            }
        }

        /// <summary>
        /// A row whose figures can't be drawn says "Stats can't be shown at this
        /// point" (the Stats tile loads the descendant stats once my own are drawn).
        /// </summary>
        [Theory]
        [InlineData("Stats", "HierarchyStats")]
        [InlineData("Site Stats", "SiteHierarchyStats")]
        public void StatsThatCantBeDrawnSaySo(string tile, string table)
        {
            using (AppHarness app = new AppHarness(s_Data))
            {
                lock (app.Service.Tables)
                {
                    app.Service.Tables[table][0]["FailPercentage"] = -5;
                }

                app.OpenTile(tile, "Stats can't be shown at this point. Please try again");
            }
        }
        #endregion

        #region Training record
        /// <summary>
        /// The Training Record tile lists my records, newest first; a record with a document opens
        /// the document, a bookshelf resource's record the resource.
        /// </summary>
        [Fact]
        public void TrainingRecordListsMyRecordsAndOpensADocument()
        {
            using (AppHarness app = new AppHarness(s_Data))
            {
                app.OpenTile("Training Record", "First Aid at Work");

                Assert.Contains("row: 01 April 2024 - 02 April 2024 | Food Hygiene | e-Learning, Pass", app.Screen);
                Assert.True(app.Item("Food Hygiene") < app.Item("First Aid at Work"));

                app.Run("tap " + app.Item("First Aid at Work"));

                Assert.Contains("open uri: " + app.Service.Address + "/files/documents/5_first-aid.pdf", app.Screen);

                // The resource's id (9201) is this class's own: ResourceManager keeps each id's resource for the
                // app's life, and the tests share one app.
                app.Run("tap " + app.Item("Kitchen Guide"));

                Assert.Contains("open uri: " + app.Service.Address + "/files/resources/9201_kitchen-guide.pdf", app.Screen);
            }
        }

        /// <summary>
        /// A tap while another record is still opening (locked for 10 s) is dropped.
        /// </summary>
        [Fact]
        public void TrainingRecordDropsATapWhileAnotherOpens()
        {
            using (AppHarness app = new AppHarness(s_Data))
            {
                app.OpenTile("Training Record", "First Aid at Work");

                app.Run("tap " + app.Item("Food Hygiene"));
                app.Run("tap " + app.Item("First Aid at Work"));

                Assert.DoesNotContain("open uri:", app.Screen);
            }
        }

        /// <summary>
        /// With no records the page says "No Records".
        /// </summary>
        [Fact]
        public void TrainingRecordWithoutRecordsSaysNoRecords()
        {
            using (AppHarness app = new AppHarness(s_Data))
            {
                lock (app.Service.Tables)
                {
                    app.Service.Tables["TrainingRecords"].Clear();
                }

                app.OpenTile("Training Record", "No Records");
            }
        }

        /// <summary>
        /// The add/edit page (no screen opens it) loads the record it edits (GetTrainingRecord).
        /// </summary>
        [Fact]
        public void TrainingRecordEditLoadsTheRecord()
        {
            using (AppHarness app = new AppHarness(s_Data))
            {
                app.SignIn("guestuser", "gupass");
                app.Open(dm => new TrainingRecordAddEdit(dm, 30001, "Gina Hale", "Manager", 901));

                Assert.Contains("Edit Training Record", app.Screen);
                Assert.Contains("entry \"Description\": First Aid at Work", app.Screen);
                Assert.Contains("entry \"Supplier\": St John Ambulance", app.Screen);
                Assert.Contains("date: 2024-02-12", app.Screen);
            }
        }
        #endregion

        #region Certificates
        /// <summary>
        /// The Certificates tile lists my passes; one with an online certificate opens "View Certificate"
        /// through a single sign-on token, and Share shares its link.
        /// </summary>
        [Fact]
        public void CertificateOpensAndShares()
        {
            using (AppHarness app = new AppHarness(s_Data))
            {
                app.OpenTile("Certificates", "Knife Skills");

                Assert.Contains("row: Food Hygiene | 02/04/2024", app.Screen);

                app.Run("tap " + app.Item("Food Hygiene"));
                app.WaitFor("(ContentPage)");

                JObject o_Token = app.Service.Tables["SsoTokens"].Single();
                Assert.Equal("0-30001-101", (string)o_Token["Key"]);
                Assert.Equal("MobileConsoleToCertificateHandler", (string)o_Token["Guid"]);
                Assert.Contains("View Certificate", app.Screen);
                Assert.Contains("Certificate.ashx?SessionId=" + (string)o_Token["Token"], app.Screen);

                app.Run("tap " + app.Item("Share"));

                Assert.Contains("share: http://www.learning-portal.example/xconsole/Certificate.ashx?SessionId=" + (string)o_Token["Token"] + "&Share=true", app.Screen);
            }
        }

        /// <summary>
        /// A pass made elsewhere, a course without an online certificate, and (manager-only certificates)
        /// a user with no reports get no certificate.
        /// </summary>
        [Theory]
        [InlineData("Allergen Awareness", false, "This course was not completed on this platform.")]
        [InlineData("Knife Skills", false, "Certificate not available online for this course.")]
        [InlineData("Food Hygiene", true, "Only Managers are allowed to save your certificate")]
        public void CertificateRefusals(string course, bool managerOnly, string message)
        {
            using (AppHarness app = new AppHarness(s_Data))
            {
                if (managerOnly)
                {
                    lock (app.Service.Tables)
                    {
                        app.Service.Tables["Multi"][0]["ManagerOnlyOnlineCerts"] = 1;
                        app.Service.Tables["Hierarchy"].RemoveAll(r => (int)r["ParentMultiUserId"] == 30001);
                    }
                }

                // Manager-only certificates hide the tile from a user with no reports; the Stats tab still lists them.
                app.OpenTile("Stats", "Food Hygiene");
                app.Run("tap " + app.Item("Certificates"));
                app.WaitFor("Knife Skills");
                app.Run("tap " + app.Item(course));
                app.WaitFor(message);

                Assert.Empty(app.Service.Tables.ContainsKey("SsoTokens") ? app.Service.Tables["SsoTokens"] : new System.Collections.Generic.List<JObject>());
            }
        }
        #endregion

        #region Profile
        /// <summary>
        /// A colleague's profile (StatsIndividual opens it on Windows) shows their job title history
        /// and asks before calling or e-mailing them.
        /// </summary>
        [Fact]
        public void StatsProfileAsksBeforeCallingOrEmailing()
        {
            using (AppHarness app = new AppHarness(s_Data))
            {
                app.SignIn("guestuser", "gupass");
                app.Open(dm => new StatsProfile(dm, 30002));
                app.WaitFor("Telephone:");

                Assert.Matches(@"Current Job Title:\r?\nSince:\r?\nChef\r?\n08/01/24", app.Screen);
                Assert.Matches(@"Commis\r?\n05/09/22", app.Screen);

                app.Run("tap " + app.Item("Email:"));

                Assert.Contains("Send an email to Raj Patel?", app.Screen);

                app.Run("answer Cancel");

                Assert.DoesNotContain("open uri:", app.Screen);

                app.Run("tap " + app.Item("Telephone:"));
                app.Run("answer OK");

                Assert.Contains("open uri: tel:01904555123", app.Screen);
            }
        }
        #endregion

        #region Helpers

        /// <summary>
        /// Opens Raj's individual stats from the hierarchy.
        /// </summary>
        private static void OpenReportsStats(AppHarness app)
        {
            app.OpenTile("Stats", "Food Hygiene");
            app.Run("tap " + app.Item("Hierarchy"));
            app.WaitFor("Raj Patel");
            app.Run("tap " + RowItem(app, "Raj Patel", 1));
            app.WaitFor("Food Hygiene | 100%");
            app.WaitFor("Raj Patel");
        }

        /// <summary>
        /// The number of the index-th item after a hierarchy row's name (0: the name's drill-down area, then the
        /// individual stats, training record, descendant stats and certificates icons that can be tapped).
        /// </summary>
        private static int RowItem(AppHarness app, string name, int index)
        {
            string[] sa_Lines = app.Screen.Split('\n').Select(l => l.TrimEnd('\r')).ToArray();
            int i_Name = Array.FindIndex(sa_Lines, l => l == name);
            return sa_Lines.Skip(i_Name + 1).Select(l => Regex.Match(l, @"^\[(\d+)\]")).Where(m => m.Success).Select(m => int.Parse(m.Groups[1].Value)).ElementAt(index);
        }

        /// <summary>
        /// The tap area of a colour key (Passed, Failed, Incomplete, Not Started, in that order after the labels).
        /// </summary>
        private static int KeyItem(AppHarness app, string key)
        {
            string[] sa_Keys = { "Passed", "Failed", "Incomplete", "Not Started" };
            string[] sa_Lines = app.Screen.Split('\n').Select(l => l.TrimEnd('\r')).ToArray();
            int i_Last = Array.FindIndex(sa_Lines, l => l == "Not Started");
            return int.Parse(Regex.Match(sa_Lines[i_Last + 1 + Array.IndexOf(sa_Keys, key)], @"^\[(\d+)\]").Groups[1].Value);
        }

        /// <summary>
        /// The line number of the first line holding the text.
        /// </summary>
        private static int Line(AppHarness app, string text)
        {
            return Array.FindIndex(app.Screen.Split('\n'), l => l.Contains(text));
        }
        #endregion
    }
}
