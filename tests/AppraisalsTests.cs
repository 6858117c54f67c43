using System;
using System.Linq;
using System.Text.RegularExpressions;
using Bravatec.Xamarin.Shell.Menu;
using Newtonsoft.Json.Linq;
using Xunit;

namespace GarteNo.Tests
{
    /// <summary>
    /// Appraisals (AppraisalsPage, UserAppraisals, StaffAppraisalsList, StaffAppraisals,
    /// AppraisalsContent, AppraisalObjectiveNew), 360 forms (Form360, Form360AppraiserList,
    /// SearchList) and Mojo (Mojo, MojoView, MojoSearchUser, MojoQuestion), from the guest menu.
    /// </summary>
    public class AppraisalsTests
    {
        #region Data
        // The guest (10002) has an annual review, a Care Certificate and a 360 review of their own,
        // and as manager Nia Cole's (10005) review and 360, Priya Shah's (10007) Care Certificate,
        // and Mojos; Owen Hart (10006) is the guest's manager.
        private const string s_Data = @"{
              ""Users"": [
                { ""Username"": ""guestuser"", ""Password"": ""gupass"", ""MultiUserId"": 10002, ""SingleId"": 0 }
              ],
              ""MultiUser"": [
                { ""MultiUserId"": 10002, ""MultiId"": 5002, ""UserName"": ""guestuser"", ""Firstname"": ""Guest"", ""Surname"": ""User"", ""PositionId"": 303, ""SiteId"": 403 },
                { ""MultiUserId"": 10005, ""MultiId"": 5002, ""Firstname"": ""Nia"", ""Surname"": ""Cole"", ""PositionId"": 303, ""SiteId"": 403 },
                { ""MultiUserId"": 10006, ""MultiId"": 5002, ""Firstname"": ""Owen"", ""Surname"": ""Hart"", ""PositionId"": 303, ""SiteId"": 403 },
                { ""MultiUserId"": 10007, ""MultiId"": 5002, ""Firstname"": ""Priya"", ""Surname"": ""Shah"", ""PositionId"": 303, ""SiteId"": 403 },
                { ""MultiUserId"": 10008, ""MultiId"": 5002, ""Firstname"": ""Ravi"", ""Surname"": ""Patel"", ""PositionId"": 303, ""SiteId"": 403 },
                { ""MultiUserId"": 10009, ""MultiId"": 5002, ""Firstname"": ""Ella"", ""Surname"": ""Wood"", ""PositionId"": 303, ""SiteId"": 403 },
                { ""MultiUserId"": 10010, ""MultiId"": 5002, ""Firstname"": ""Jack"", ""Surname"": ""Moss"", ""PositionId"": 303, ""SiteId"": 403 },
                { ""MultiUserId"": 10011, ""MultiId"": 5002, ""Firstname"": ""Kim"", ""Surname"": ""Lee"", ""PositionId"": 303, ""SiteId"": 403 }
              ],
              ""Features"": [
                { ""MultiUserId"": 10002, ""FeatureName"": ""Appraisals"", ""Applicable"": 1 },
                { ""MultiUserId"": 10002, ""FeatureName"": ""Staff Appraisals"", ""Applicable"": 1 }
              ],
              ""Position"": [
                { ""PositionId"": 303, ""Description"": ""Barista"" }
              ],
              ""Sites"": [
                { ""SiteId"": 403, ""SiteName"": ""York Cafe"", ""MultiId"": 5002 }
              ],
              ""Hierarchy"": [
                { ""ParentMultiUserId"": 10002, ""MultiUserId"": 10005, ""Firstname"": ""Nia"", ""Surname"": ""Cole"", ""Position"": ""Barista"", ""SiteId"": 403 },
                { ""ParentMultiUserId"": 10002, ""MultiUserId"": 10007, ""Firstname"": ""Priya"", ""Surname"": ""Shah"", ""Position"": ""Barista"", ""SiteId"": 403 }
              ],
              ""Generic_Configuration"": [
                { ""Id"": 1, ""Generic_Configuration_Table_Id"": 2, ""Generic_Configuration_Key_Id"": 213, ""Parent_Id"": 10002, ""Value"": ""1"" },
                { ""Id"": 2, ""Generic_Configuration_Table_Id"": 31, ""Generic_Configuration_Key_Id"": 214, ""Parent_Id"": 4, ""Value"": ""10005-ApprovedById:10006"" },
                { ""Id"": 3, ""Generic_Configuration_Table_Id"": 31, ""Generic_Configuration_Key_Id"": 214, ""Parent_Id"": 4, ""Value"": ""10007"" },
                { ""Id"": 4, ""Generic_Configuration_Table_Id"": 31, ""Generic_Configuration_Key_Id"": 214, ""Parent_Id"": 13, ""Value"": ""10007"" },
                { ""Id"": 5, ""Generic_Configuration_Table_Id"": 31, ""Generic_Configuration_Key_Id"": 214, ""Parent_Id"": 13, ""Value"": ""10009"" },
                { ""Id"": 6, ""Generic_Configuration_Table_Id"": 31, ""Generic_Configuration_Key_Id"": 214, ""Parent_Id"": 13, ""Value"": ""10008-ApprovedById:10002"" }
              ],
              ""AppraisalAssignView"": [
                { ""AppraisalAssignId"": 2, ""AppraisalId"": 1001, ""Title"": ""Annual Review 2024"", ""AppraisalTerm"": ""Annual"", ""AppraisalStatus"": ""Awaiting Employee"", ""Introduction"": ""<p>Rate each area.</p>"", ""AssignDate"": ""2024-04-01T09:00:00"", ""EmployeeMultiUserId"": 10002, ""EmployeeMultiId"": 5002, ""Employee"": ""Guest User"", ""ManagerMultiUserId"": 10006, ""Manager"": ""Owen Hart"" },
                { ""AppraisalAssignId"": 3, ""AppraisalId"": 389, ""Title"": ""Care Certificate"", ""AppraisalTerm"": ""Care"", ""AppraisalStatus"": ""Awaiting Employee"", ""AssignDate"": ""2024-03-01T09:00:00"", ""EmployeeMultiUserId"": 10002, ""EmployeeMultiId"": 5002, ""Employee"": ""Guest User"", ""ManagerMultiUserId"": 10006, ""Manager"": ""Owen Hart"" },
                { ""AppraisalAssignId"": 4, ""AppraisalId"": 1002, ""Title"": ""360 Review 2024"", ""AppraisalTerm"": ""360"", ""AppraisalStatus"": ""Awaiting Employee"", ""Introduction"": ""<p>Choose your appraisers.</p>"", ""AssignDate"": ""2024-05-01T09:00:00"", ""EmployeeMultiUserId"": 10002, ""EmployeeMultiId"": 5002, ""Employee"": ""Guest User"", ""ManagerMultiUserId"": 0, ""Manager"": """" },
                { ""AppraisalAssignId"": 6, ""AppraisalId"": 1001, ""Title"": ""Annual Review 2024"", ""AppraisalTerm"": ""Annual"", ""AppraisalStatus"": ""Awaiting Manager"", ""AssignDate"": ""2024-04-02T09:00:00"", ""EmployeeMultiUserId"": 10005, ""EmployeeMultiId"": 5002, ""Employee"": ""Nia Cole"", ""ManagerMultiUserId"": 10002, ""Manager"": ""Guest User"" },
                { ""AppraisalAssignId"": 12, ""AppraisalId"": 389, ""Title"": ""Care Certificate"", ""AppraisalTerm"": ""Care"", ""AppraisalStatus"": ""Awaiting Manager"", ""AssignDate"": ""2024-03-15T09:00:00"", ""EmployeeMultiUserId"": 10007, ""EmployeeMultiId"": 5002, ""Employee"": ""Priya Shah"", ""ManagerMultiUserId"": 10002, ""Manager"": ""Guest User"" },
                { ""AppraisalAssignId"": 13, ""AppraisalId"": 1002, ""Title"": ""360 Review 2024"", ""AppraisalTerm"": ""360"", ""AppraisalStatus"": ""Awaiting Manager"", ""Introduction"": ""<p>Choose your appraisers.</p>"", ""AssignDate"": ""2024-05-02T09:00:00"", ""EmployeeMultiUserId"": 10005, ""EmployeeMultiId"": 5002, ""Employee"": ""Nia Cole"", ""ManagerMultiUserId"": 0, ""Manager"": """" },
                { ""AppraisalAssignId"": 8, ""AppraisalId"": 901, ""Title"": ""Service Mojo"", ""AppraisalTerm"": ""Mojo"", ""AppraisalStatus"": ""Awaiting Manager"", ""AssignDate"": ""2024-06-01T09:00:00"", ""EmployeeMultiUserId"": 10005, ""Employee"": ""Nia Cole"", ""ManagerMultiUserId"": 10002, ""Manager"": ""Guest User"" },
                { ""AppraisalAssignId"": 9, ""AppraisalId"": 901, ""Title"": ""Service Mojo"", ""AppraisalTerm"": ""Mojo"", ""AppraisalStatus"": ""Awaiting Manager"", ""AssignDate"": ""2024-06-02T09:00:00"", ""EmployeeMultiUserId"": 10002, ""Employee"": ""Guest User"", ""ManagerMultiUserId"": 10006, ""Manager"": ""Owen Hart"" },
                { ""AppraisalAssignId"": 10, ""AppraisalId"": 901, ""Title"": ""Service Mojo"", ""AppraisalTerm"": ""Mojo"", ""AppraisalStatus"": ""Awaiting Employee"", ""AssignDate"": ""2024-06-03T09:00:00"", ""EmployeeMultiUserId"": 10007, ""Employee"": ""Priya Shah"", ""ManagerMultiUserId"": 10002, ""Manager"": ""Guest User"" },
                { ""AppraisalAssignId"": 11, ""AppraisalId"": 901, ""Title"": ""Service Mojo"", ""AppraisalTerm"": ""Mojo"", ""AppraisalStatus"": ""Complete"", ""AssignDate"": ""2024-05-01T09:00:00"", ""CompleteDate"": ""2024-05-03T09:00:00"", ""EmployeeMultiUserId"": 10002, ""Employee"": ""Guest User"", ""ManagerMultiUserId"": 10006, ""Manager"": ""Owen Hart"" }
              ],
              ""AppraisalSections"": [
                { ""AppraisalSectionId"": 11, ""AppraisalId"": 1001, ""SectionOrder"": 1, ""Title"": ""Performance"" },
                { ""AppraisalSectionId"": 12, ""AppraisalId"": 1001, ""SectionOrder"": 2, ""Title"": ""Objectives"" },
                { ""AppraisalSectionId"": 13, ""AppraisalId"": 1001, ""SectionOrder"": 3, ""Title"": ""Sign Off"" },
                { ""AppraisalSectionId"": 21, ""AppraisalId"": 1002, ""SectionOrder"": 1, ""Title"": ""Feedback"" },
                { ""AppraisalSectionId"": 22, ""AppraisalId"": 1002, ""SectionOrder"": 2, ""Title"": ""Results"" },
                { ""AppraisalSectionId"": 1, ""AppraisalId"": 901, ""SectionOrder"": 1, ""Title"": ""Service"" }
              ],
              ""AppraisalQuestions"": [
                { ""AppraisalQuestionId"": 111, ""AppraisalId"": 1001, ""AppraisalSectionId"": 11, ""QuestionOrder"": 1, ""Title"": ""Quality of work"", ""Description"": ""<p>See the <a href=\""https://www.example.com/xconsole/resources/guide.pdf\"">guide</a>.</p>"", ""QuestionType"": ""StarRating"", ""QuestionParameters"": ""5"", ""Target"": ""EmployeeAndManager"", ""Mandatory"": ""EmployeeAndManager"" },
                { ""AppraisalQuestionId"": 112, ""AppraisalId"": 1001, ""AppraisalSectionId"": 11, ""QuestionOrder"": 2, ""Title"": ""Area to develop"", ""QuestionType"": ""MultipleChoiceSingleSelection"", ""QuestionParameters"": ""Leadership;Customer service"", ""Target"": ""Employee"", ""Mandatory"": ""Employee"" },
                { ""AppraisalQuestionId"": 121, ""AppraisalId"": 1001, ""AppraisalSectionId"": 12, ""QuestionOrder"": 1, ""Title"": ""Business objectives"", ""QuestionType"": ""Objectives"", ""QuestionParameters"": ""EATBusinessPeople"", ""Target"": ""EmployeeAndManager"" },
                { ""AppraisalQuestionId"": 131, ""AppraisalId"": 1001, ""AppraisalSectionId"": 13, ""QuestionOrder"": 1, ""Title"": ""Employee sign off"", ""QuestionType"": ""AutomateSubmission"", ""QuestionParameters"": ""Yes;Sign it off?"", ""Target"": ""Employee"" },
                { ""AppraisalQuestionId"": 211, ""AppraisalId"": 1002, ""AppraisalSectionId"": 21, ""QuestionOrder"": 1, ""Title"": ""Communication"", ""QuestionType"": ""StarRating"", ""QuestionParameters"": ""5"", ""Target"": ""EmployeeAndManager"" },
                { ""AppraisalQuestionId"": 212, ""AppraisalId"": 1002, ""AppraisalSectionId"": 21, ""QuestionOrder"": 2, ""Title"": ""Strengths"", ""QuestionType"": ""Text"", ""QuestionParameters"": """", ""Target"": ""EmployeeAndManager"" },
                { ""AppraisalQuestionId"": 221, ""AppraisalId"": 1002, ""AppraisalSectionId"": 22, ""QuestionOrder"": 1, ""Title"": ""Your results"", ""QuestionType"": ""Text"", ""QuestionParameters"": """", ""Target"": ""Employee"" },
                { ""AppraisalQuestionId"": 1, ""AppraisalId"": 901, ""AppraisalSectionId"": 1, ""QuestionOrder"": 0, ""Title"": ""Mojo Score"", ""QuestionType"": ""MojoScore"", ""QuestionParameters"": """" },
                { ""AppraisalQuestionId"": 2, ""AppraisalId"": 901, ""AppraisalSectionId"": 1, ""QuestionOrder"": 1, ""Title"": ""Greeting"", ""QuestionType"": ""MultipleChoiceMultipleSelection"", ""QuestionParameters"": ""Smiled;Offered help"" },
                { ""AppraisalQuestionId"": 4, ""AppraisalId"": 901, ""AppraisalSectionId"": 1, ""QuestionOrder"": 2, ""Title"": ""Feedback"", ""QuestionType"": ""Text"", ""QuestionParameters"": """" }
              ],
              ""AppraisalAnswers"": [
                { ""AppraisalAnswerId"": 1, ""AppraisalAssignId"": 6, ""AppraisalQuestionId"": 111, ""MultiUserId"": 10005, ""AnswerValue"": ""4"", ""Comments"": ""Kept the counter spotless."", ""AnswerOveridden"": 0 },
                { ""AppraisalAnswerId"": 2, ""AppraisalAssignId"": 4, ""AppraisalQuestionId"": 211, ""MultiUserId"": 10005, ""AnswerValue"": ""5"", ""Comments"": ""Always clear."", ""AnswerOveridden"": 0 },
                { ""AppraisalAnswerId"": 3, ""AppraisalAssignId"": 11, ""AppraisalQuestionId"": 1, ""MultiUserId"": 10006, ""AnswerValue"": ""2"", ""Comments"": """", ""AnswerOveridden"": 0 },
                { ""AppraisalAnswerId"": 4, ""AppraisalAssignId"": 11, ""AppraisalQuestionId"": 2, ""MultiUserId"": 10006, ""AnswerValue"": ""Smiled;Offered help;"", ""Comments"": """", ""AnswerOveridden"": 0 }
              ],
              ""AppraisalObjectives"": [
                { ""AppraisalObjectiveId"": 501, ""CreatedOnAppraisalAssignId"": 2, ""MultiUserId"": 10002, ""Active"": 1, ""ObjectiveType"": ""EATBusinessPeople"", ""ObjectiveTitle"": ""Train two new starters"", ""ActionsFuture"": ""Run the induction"", ""Measure"": ""Both signed off"", ""SupportRequired"": ""Owen Hart"" },
                { ""AppraisalObjectiveId"": 502, ""CreatedOnAppraisalAssignId"": 2, ""MultiUserId"": 10002, ""Active"": 1, ""ObjectiveType"": ""EATBusinessPeople"", ""ObjectiveTitle"": ""Cut food waste"", ""ActionsFuture"": ""Log waste daily"", ""Measure"": ""Down a tenth"", ""SupportRequired"": ""Kitchen team"" }
              ]
            }";
        #endregion

        #region Helpers
        /// <summary>Starts the app on the data (the class's when null) and signs the guest in.</summary>
        private static AppHarness Start(string data = null)
        {
            // A null data falls back to the class's s_Data, so the tests that need no change just
            // call Start().
            AppHarness app = new AppHarness(data ?? s_Data);
            // Signing in here puts every caller on the guest's menu, where app.Tile can find the
            // Appraisals tile or OpenMojo can fire the Mojo click.
            app.SignIn("guestuser", "gupass");
            return app;
        }

        /// <summary>The class's data, changed.</summary>
        private static string Data(Action<JObject> change)
        {
            // A new JObject is parsed on each call, so one test's change reaches only the string
            // it gets back and never the const s_Data.
            JObject o_Data = JObject.Parse(s_Data);
            change(o_Data);
            // The changed tree goes back to JSON text because AppHarness takes the data as the
            // text it writes to data.json.
            return o_Data.ToString();
        }

        /// <summary>The number of the nth item holding text after the first line holding the anchor.</summary>
        private static int ItemAfter(AppHarness app, string anchor, string text, int nth = 1)
        {
            // Lines are split on '\n' and have their '\r' trimmed, so the regex's '$' also matches
            // at the end of a line that ended in "\r\n".
            string[] sa_Lines = app.Screen.Split('\n').Select(s => s.TrimEnd('\r')).ToArray();
            // FindIndex gives -1 when no line holds the anchor, so the +1 makes the search start
            // at the top of the screen rather than fail. nth counts from 1: ItemAfter(app,
            // "Teamwork", "Star1.png", 5) skips every line up to the first "Teamwork" line and
            // returns the number of the fifth "[n] ..." line below it that holds "Star1.png".
            // ElementAt throws when fewer than nth such lines follow.
            return sa_Lines.Skip(Array.FindIndex(sa_Lines, s => s.Contains(anchor)) + 1)
                .Select(s => Regex.Match(s, @"^\[(\d+)\] (.*)$"))
                .Where(m => m.Success && m.Groups[2].Value.Contains(text))
                .Select(m => int.Parse(m.Groups[1].Value))
                .ElementAt(nth - 1);
        }

        /// <summary>Does the command on the first item holding text, once the screen shows it.</summary>
        private static string Do(AppHarness app, string verb, string text, string argument = null)
        {
            // WaitFor asserts that the text shows up within about fifty refreshes, so Do fails the
            // test straight away instead of tapping an item from a stale screen.
            app.WaitFor(text);
            // app.Item takes the first item anywhere on the screen that holds the text. That is
            // why the tests quote button captions ("button \"Save\"") when other lines hold the
            // same word. The argument follows after one space, so Do(app, "pick", "Area to
            // develop", "Customer service") runs "pick n Customer service".
            return app.Run(verb + " " + app.Item(text) + (argument == null ? "" : " " + argument));
        }

        /// <summary>The service's row of the table.</summary>
        private static JObject Row(AppHarness app, string table, Func<JObject, bool> match)
        {
            // Single throws when no row matches or when more than one does, so a duplicated answer
            // or objective row fails the assertion instead of reading an arbitrary one.
            return app.Service.Tables[table].Single(match);
        }

        /// <summary>The guest's annual review opened, as employee, at the section.</summary>
        private static AppHarness OpenReview(string section, string data = null)
        {
            // OpenReview works only for the guest's own list, where "Annual Review 2024" is
            // assignment 2 (AppraisalId 1001); the staff assignment 6 with that title lists only
            // under Staff Appraisals.
            AppHarness app = Start(data);
            app.Run("tap " + app.Tile("Appraisals"));
            Do(app, "tap", "Annual Review 2024");
            // The section is found by its title: "Introduction" (assignment 2 has an
            // introduction), or one of AppraisalSections 11 to 13 (Performance, Objectives, Sign
            // Off).
            Do(app, "tap", section);
            return app;
        }
        #endregion

        #region My appraisals
        /// <summary>The Appraisals tile lists my appraisals newest first, a 360 and a Care Certificate among them; the Care Certificate doesn't open.</summary>
        [Fact]
        public void ListsMyAppraisalsAndStopsTheCareCertificate()
        {
            // Uses the unchanged data, in which the guest is the employee on five assignments: 2,
            // 3 and 4, plus the Mojos 9 and 11.
            using (AppHarness app = Start())
            {
                app.Run("tap " + app.Tile("Appraisals"));

                Assert.Contains("(UserAppraisals)", app.Screen);
                // Each card is one line holding "| Assigned:", so this counts the listed
                // appraisals and keeps them in screen order.
                string[] sa_Cards = app.Screen.Split('\n').Where(s => s.Contains("| Assigned:")).ToArray();
                // Three cards are expected, for assignments 2, 3 and 4. The test expects them
                // ordered by AssignDate, newest first, so the 360 (assignment 4) comes first and
                // the Care Certificate (assignment 3, the oldest) comes last.
                Assert.Equal(3, sa_Cards.Length);
                Assert.Contains("360 Review 2024 - Awaiting Employee | Assigned: 01/05/2024", sa_Cards[0]);
                Assert.Contains("Care Certificate - Awaiting Employee | Assigned: 01/03/2024", sa_Cards[2]);
                // The guest's Mojo assignments 9 and 11 (AppraisalTerm "Mojo") must stay off this
                // list; Mojos are reached only through the Mojo page.
                Assert.DoesNotContain("Mojo", app.Screen);

                // Assignment 3 belongs to AppraisalId 389. The test expects the tap to raise an
                // alert rather than open the appraisal, and "answer OK" then leaves the list on
                // screen.
                Do(app, "tap", "Care Certificate");
                Assert.Contains("You cannot access the Care Certificate on a mobile device", app.Screen);
                app.Run("answer OK");
                Assert.Contains("(UserAppraisals)", app.Screen);
            }
        }

        /// <summary>Someone with no appraisals of their own sees "No Appraisals".</summary>
        [Fact]
        public void ShowsNoAppraisals()
        {
            // Clearing AppraisalAssignView leaves the guest with no assignment of any kind, so the
            // list has nothing to show but its empty message.
            using (AppHarness app = Start(Data(o => ((JArray)o["AppraisalAssignView"]).Clear())))
            {
                app.Run("tap " + app.Tile("Appraisals"));

                Assert.Contains("No Appraisals", app.Screen);
            }
        }

        /// <summary>The employee rates, comments and chooses, edits an objective and saves; the answers, the stars' average and the objective reach the service, and the reopened review has nothing unsaved; an override of the average (a tap on its stars) is saved, kept and changed again.</summary>
        [Fact]
        public void AnswersAndSavesMyAppraisal()
        {
            // Adds question 113 "Teamwork" and question 114 "Overall rating" to the Performance
            // section. Question 114 is a StarRatingAverage over questions 111 and 113. Because of
            // QuestionOrder the screen runs Quality of work (1), Area to develop (2), Overall
            // rating (3), Teamwork (4).
            string s_Data = Data(o => ((JArray)o["AppraisalQuestions"]).Merge(JArray.Parse(@"[
                { 'AppraisalQuestionId': 113, 'AppraisalId': 1001, 'AppraisalSectionId': 11, 'QuestionOrder': 4, 'Title': 'Teamwork', 'QuestionType': 'StarRating', 'QuestionParameters': '5', 'Target': 'Employee' },
                { 'AppraisalQuestionId': 114, 'AppraisalId': 1001, 'AppraisalSectionId': 11, 'QuestionOrder': 3, 'Title': 'Overall rating', 'QuestionType': 'StarRatingAverage', 'QuestionParameters': '111,113', 'Target': 'Employee' } ]")));
            using (AppHarness app = OpenReview("Performance", s_Data))
            {
                Assert.Contains("Quality of work", app.Screen);
                // Before any edit the Save button has to be disabled; the same line is checked
                // again after the review is reopened.
                Assert.Contains("button \"Save\" (disabled)", app.Screen);
                // The third empty star after the question title sets the guest's "Quality of work"
                // rating to 3. The service row checked later must hold "3".
                app.Run("tap " + ItemAfter(app, "Quality of work", "Star1.png", 3));
                // The fifth star below "Teamwork" rates it 5, so the average over questions 111
                // and 113 becomes (3 + 5) / 2 = 4.
                app.Run("tap " + ItemAfter(app, "Teamwork", "Star1.png", 5));
                // The first "Comments" item after the question title is the guest's own comment
                // box for question 111; its text reaches the row's Comments.
                app.Run("type " + ItemAfter(app, "Quality of work", "Comments") + " Kept the counter clean every day.");
                // "pick" chooses one of the options the question lists in QuestionParameters
                // ("Leadership;Customer service"), which becomes the AnswerValue of question 112.
                Do(app, "pick", "Area to develop", "Customer service");
                // Twelve "Star2.png" lines follow from the ratings so far: 3 for Quality of work,
                // 5 for Teamwork and 4 for the average (3 + 5) / 2 = 4, giving 3 + 5 + 4 = 12.
                Assert.Equal(12, app.Screen.Split('\n').Count(s => s.Contains("Star2.png")));
                // A tap on the average's stars overrides it, and a later star tap keeps the override.
                app.Run("tap " + ItemAfter(app, "Overall rating", "Star", 3));
                // The marker appears once the guest has tapped the average's own third star, which
                // sets its value to 3 by hand.
                Assert.Contains("* Answer Overidden", app.Screen);
                // Teamwork drops to 4, which would make the average (3 + 4) / 2 = 3.5. The
                // override must hold, so question 114 is still saved as "3" with AnswerOveridden
                // 1.
                app.Run("tap " + ItemAfter(app, "Teamwork", "Star", 4));

                // Next Section moves from section order 1 to order 2, the Objectives section,
                // where question 121 shows the guest's active objectives 501 and 502.
                Do(app, "tap", "Next Section");
                Assert.Contains("Business objectives", app.Screen);
                // The third editor below "Cut food waste" belongs to objective 502; the test
                // expects that row's Measure to hold exactly the typed text once saved.
                app.Run("type " + ItemAfter(app, "Cut food waste", "editor", 3) + " Down a fifth");
                Do(app, "tap", "button \"Save\"");

                // One Save sends the answers, the override and the objective edit together; the
                // checks below read each of them back from the service.
                Assert.Contains("Appraisal answers saved", app.Screen);
                JObject o_Rating = Row(app, "AppraisalAnswers", r => (int)r["AppraisalAssignId"] == 2 && (int)r["AppraisalQuestionId"] == 111);
                Assert.Equal("3", (string)o_Rating["AnswerValue"]);
                JObject o_Overall = Row(app, "AppraisalAnswers", r => (int)r["AppraisalAssignId"] == 2 && (int)r["AppraisalQuestionId"] == 114);
                Assert.Equal("3", (string)o_Overall["AnswerValue"]);
                Assert.Equal(1, (int)o_Overall["AnswerOveridden"]);
                Assert.Equal("Kept the counter clean every day.", (string)o_Rating["Comments"]);
                // Answers are stored under the person who gave them, so the guest's rating carries
                // MultiUserId 10002 rather than the employee or manager of the assignment.
                Assert.Equal(10002, (int)o_Rating["MultiUserId"]);
                Assert.Equal("Customer service", (string)Row(app, "AppraisalAnswers", r => (int)r["AppraisalAssignId"] == 2 && (int)r["AppraisalQuestionId"] == 112)["AnswerValue"]);
                Assert.Equal("Down a fifth", (string)Row(app, "AppraisalObjectives", r => (int)r["AppraisalObjectiveId"] == 502)["Measure"]);
                // Saving moves assignment 2 from "Awaiting Employee" to "Edited by Employee";
                // SubmitsMyAppraisal relies on that status for its final-comments case.
                Assert.Equal("Edited by Employee", (string)Row(app, "AppraisalAssignView", r => (int)r["AppraisalAssignId"] == 2)["AppraisalStatus"]);

                // OK closes the "saved" alert; back returns to the list, and opening the review
                // again reloads it from the service.
                app.Run("answer OK");
                app.Run("back");
                Do(app, "tap", "Annual Review 2024");
                Do(app, "tap", "Performance");
                // A disabled Save after the reload shows that the saved answers came back as the
                // page's starting point, with no edit left pending.
                Assert.Contains("button \"Save\" (disabled)", app.Screen);
                // The override flag comes back from the stored AnswerOveridden of question 114,
                // not only from the earlier session's screen.
                Assert.Contains("* Answer Overidden", app.Screen);
                // The second star changes the restored override to 2. The screen must show no
                // "error:" line, so changing an override that came back from the service has to
                // work too.
                app.Run("tap " + ItemAfter(app, "Overall rating", "Star", 2));
                Assert.DoesNotContain("error:", app.Screen);
                Do(app, "tap", "button \"Save\"");
                // The new override replaces the stored value: question 114 of assignment 2 still
                // has one row, now "2".
                Assert.Equal("2", (string)Row(app, "AppraisalAnswers", r => (int)r["AppraisalAssignId"] == 2 && (int)r["AppraisalQuestionId"] == 114)["AnswerValue"]);
                app.Run("answer OK");
                // Submitting right after a save must not be refused for unsaved edits.
                Do(app, "tap", "Submit to Manager");
                Assert.DoesNotContain("Please save before submitting", app.Screen);
            }
        }

        /// <summary>A question's description links a stored file, which a tap asks the storage address of and opens.</summary>
        [Fact]
        public void OpensTheFileADescriptionLinks()
        {
            // Opens at Performance because question 111's Description holds the link to guide.pdf.
            using (AppHarness app = OpenReview("Performance"))
            {
                Do(app, "tap", "guide.pdf");

                Assert.Contains("open uri: " + app.Service.Address + "/files/resources/guide.pdf", app.Screen);
            }
        }

        /// <summary>Submit refuses unsaved edits and unanswered mandatory questions; otherwise the caption's status goes to the service (final comments once the manager has answered).</summary>
        [Theory]
        [InlineData("unsaved", "Awaiting Employee", "Submit to Manager", "Please save before submitting", "Edited by Employee")]
        [InlineData("incomplete", "Awaiting Employee", "Submit to Manager", "Question: Quality of work", "Awaiting Employee")]
        [InlineData("answered", "Awaiting Employee", "Submit to Manager", "Appraisal submitted", "Awaiting Manager")]
        [InlineData("manager answered", "Awaiting Employee", "Agree", "Appraisal submitted", "Awaiting Manager")]
        [InlineData("manager answered", "Edited by Employee", "Submit to Manager", "Appraisal submitted", "Awaiting Manager Final Comments")]
        public void SubmitsMyAppraisal(string s_Case, string s_Status, string s_Caption, string s_Shown, string s_NewStatus)
        {
            // Contains("answered") matches both "answered" and "manager answered", so every case
            // except "unsaved" and "incomplete" starts with the guest's answers to the mandatory
            // questions 111 and 112.
            string s_Answers = s_Case.Contains("answered") ? @"[
                { 'AppraisalAnswerId': 21, 'AppraisalAssignId': 2, 'AppraisalQuestionId': 111, 'MultiUserId': 10002, 'AnswerValue': '4', 'Comments': 'Kept the counter clean.' },
                { 'AppraisalAnswerId': 22, 'AppraisalAssignId': 2, 'AppraisalQuestionId': 112, 'MultiUserId': 10002, 'AnswerValue': 'Leadership', 'Comments': 'Ready to lead a shift.' } ]" : "[]";
            string s_Data = Data(o =>
            {
                // Row 0 of AppraisalAssignView is assignment 2, the review OpenReview opens, so
                // s_Status sets the status the page starts from.
                o["AppraisalAssignView"][0]["AppraisalStatus"] = s_Status;
                foreach (JToken t in JArray.Parse(s_Answers))
                {
                    ((JArray)o["AppraisalAnswers"]).Add(t);
                }
                // Only "manager answered" adds answer 23 from 10006, the assignment's manager. The
                // two cases with that answer differ only in status and caption: "Agree" from
                // "Awaiting Employee" gives "Awaiting Manager", while "Submit to Manager" from
                // "Edited by Employee" gives "Awaiting Manager Final Comments".
                if (s_Case == "manager answered")
                {
                    ((JArray)o["AppraisalAnswers"]).Add(JObject.Parse("{ 'AppraisalAnswerId': 23, 'AppraisalAssignId': 2, 'AppraisalQuestionId': 111, 'MultiUserId': 10006, 'AnswerValue': '3', 'Comments': 'Good.' }"));
                }
            });
            // The page opens at Introduction, which holds no questions, so in every case except
            // "unsaved" nothing has been edited before the submit.
            using (AppHarness app = OpenReview("Introduction", s_Data))
            {
                // This case opens Performance and taps the second star without saving. The test
                // expects the submit to be refused and the status to read "Edited by Employee"
                // even so.
                if (s_Case == "unsaved")
                {
                    Do(app, "tap", "Performance");
                    app.Run("tap " + ItemAfter(app, "Quality of work", "Star1.png", 2));
                }

                // The caption is quoted as a button so that "Agree" or "Submit to Manager" cannot
                // match a text line first.
                Do(app, "tap", "button \"" + s_Caption + "\"");

                // In the "incomplete" case no answers exist, and the message names "Quality of
                // work", the first mandatory question of the first section.
                Assert.Contains(s_Shown, app.Screen);
                Assert.Equal(s_NewStatus, (string)Row(app, "AppraisalAssignView", r => (int)r["AppraisalAssignId"] == 2)["AppraisalStatus"]);
            }
        }

        /// <summary>Turning the sign-off switch on asks the question's prompt; Yes saves the answer, completes the appraisal and locks the switch, No turns it back off (opening the section has marked the appraisal edited).</summary>
        [Theory]
        [InlineData("Yes", "switch: on (disabled)", "Complete")]
        [InlineData("No", "switch: off", "Edited by Employee")]
        public void SignsOffMyAppraisal(string s_Answer, string s_Switch, string s_Status)
        {
            using (AppHarness app = OpenReview("Sign Off"))
            {
                // Question 131 is an AutomateSubmission question with QuestionParameters "Yes;Sign
                // it off?". The prompt that the next assertion expects is the text after the ';'.
                Do(app, "toggle", "switch");
                Assert.Contains("action sheet: Sign it off?", app.Screen);

                // The answer is one of the action sheet's buttons; each InlineData gives the
                // switch state and status that answer must leave.
                app.Run("answer " + s_Answer);

                Assert.Contains(s_Switch, app.Screen);
                Assert.Equal(s_Status, (string)Row(app, "AppraisalAssignView", r => (int)r["AppraisalAssignId"] == 2)["AppraisalStatus"]);
                // Exactly one stored "Yes" answer to question 131 is expected after Yes, and none
                // after No, so declining must not store the answer.
                Assert.Equal(s_Answer == "Yes" ? 1 : 0, app.Service.Tables["AppraisalAnswers"].Count(r => (int)r["AppraisalQuestionId"] == 131 && (string)r["AnswerValue"] == "Yes"));
                if (s_Answer == "Yes")
                {
                    // After Yes the appraisal is completed and reported as submitted.
                    Assert.Contains("Appraisal submitted", app.Screen);
                }
                else
                {
                    // After No the switch is off again and Save is enabled, because opening Sign
                    // Off already marked the appraisal as edited ("Edited by Employee").
                    Assert.Contains("button \"Save\"", app.Screen);
                    Assert.DoesNotContain("button \"Save\" (disabled)", app.Screen);
                }
            }
        }

        /// <summary>Remove Objective deactivates it in the service; opened again, the appraisal no longer shows it.</summary>
        [Fact]
        public void RemovesAnObjective()
        {
            // Objectives is section 12, whose question 121 lists the guest's active objectives 501
            // and 502.
            using (AppHarness app = OpenReview("Objectives"))
            {
                // The first "Remove Objective" below objective 501's title belongs to 501, so 502
                // is left untouched.
                app.Run("tap " + ItemAfter(app, "Train two new starters", "Remove Objective"));

                Assert.Contains("Objective deleted", app.Screen);
                // The objective is deactivated (Active 0), not deleted: the row still exists for
                // Row to find, and 502 stays active.
                Assert.Equal(0, (int)Row(app, "AppraisalObjectives", r => (int)r["AppraisalObjectiveId"] == 501)["Active"]);
                Assert.Equal(1, (int)Row(app, "AppraisalObjectives", r => (int)r["AppraisalObjectiveId"] == 502)["Active"]);

                app.Run("answer OK");
                app.Run("back");
                Do(app, "tap", "Annual Review 2024");
                Do(app, "tap", "Objectives");
                // Reopening reloads the objectives from the service, so the deactivated 501 must
                // be gone from the list and 502 still shown.
                Assert.DoesNotContain("Train two new starters", app.Screen);
                Assert.Contains("Cut food waste", app.Screen);
            }
        }

        /// <summary>Add Objective opens the new objective page, whose Save Objective stores it under the question's type and shows it on the appraisal.</summary>
        [Fact]
        public void AddsAnObjective()
        {
            using (AppHarness app = OpenReview("Objectives"))
            {
                // Add Objective opens from question 121, whose QuestionParameters
                // "EATBusinessPeople" gives the new objective its ObjectiveType.
                Do(app, "tap", "Add Objective");
                Assert.Contains("(AppraisalObjectiveNew)", app.Screen);
                // "Add Title here" is the text that identifies the title field on the new
                // objective page.
                Do(app, "type", "Add Title here", "Open the terrace on Sundays");
                Do(app, "tap", "Save Objective");

                Assert.Contains("Objective Created", app.Screen);
                JObject o_New = Row(app, "AppraisalObjectives", r => (string)r["ObjectiveTitle"] == "Open the terrace on Sundays");
                Assert.Equal("EATBusinessPeople", (string)o_New["ObjectiveType"]);
                Assert.Equal(10002, (int)o_New["MultiUserId"]);
                // The new objective is tied to the assignment it was created on:
                // CreatedOnAppraisalAssignId 2 and the guest's MultiUserId 10002.
                Assert.Equal(2, (int)o_New["CreatedOnAppraisalAssignId"]);

                app.Run("answer OK");
                app.Run("back");
                // Going back, the appraisal lists the new objective without being opened again.
                Assert.Contains("Open the terrace on Sundays", app.Screen);
            }
        }

        /// <summary>The one sign-off process "Man - Emp" of the appraisal lets the employee complete it.</summary>
        [Fact]
        public void TheManagerThenEmployeeSignOffProcessLetsMeComplete()
        {
            // GenericLink row 1 ties Object_Id 1001, the annual review's AppraisalId, to the link
            // described 'Man - Emp'; the other ids in the row are taken as they stand.
            string s_Data = Data(o => o["GenericLink"] = JArray.Parse("[ { 'Id': 1, 'Object_Id': 1001, 'Object_Generic_Configuration_Table_Id': 54, 'Generic_Configuration_Key_Id': 616, 'Link_Id': 3, 'Link_Generic_Configuration_Table_Id': 72, 'Link_Description': 'Man - Emp' } ]"));
            // Opens at Performance so that one typed comment can make the page set its submit
            // caption again.
            using (AppHarness app = OpenReview("Performance", s_Data))
            {
                // The caption is set again as I answer (the link comes in beside the answers).
                app.Run("type " + ItemAfter(app, "Quality of work", "Comments") + " Kept the counter clean every day.");

                // With this link the caption is "Complete Appraisal", and no "Submit to Manager"
                // button shows.
                Assert.Contains("button \"Complete Appraisal\"", app.Screen);
                Assert.DoesNotContain("Submit to Manager", app.Screen);
            }
        }

        /// <summary>Where the appraisal has one appraiser picker (company 67479), a section shows how much of it I have answered.</summary>
        [Fact]
        public void ShowsHowMuchOfASectionIsAnswered()
        {
            string s_Data = Data(o =>
            {
                // MultiUser row 0 is the guest, so setting MultiId to 67479 applies only to the
                // signed-in user.
                o["MultiUser"][0]["MultiId"] = 67479;
                ((JArray)o["AppraisalQuestions"]).Add(JObject.Parse("{ 'AppraisalQuestionId': 113, 'AppraisalId': 1001, 'AppraisalSectionId': 11, 'QuestionOrder': 3, 'Title': 'Appraiser', 'QuestionType': 'AppraiserPicker', 'QuestionParameters': '', 'Target': 'Employee' }"));
                ((JArray)o["AppraisalAnswers"]).Add(JObject.Parse("{ 'AppraisalAnswerId': 21, 'AppraisalAssignId': 2, 'AppraisalQuestionId': 111, 'MultiUserId': 10002, 'AnswerValue': '4', 'Comments': '' }"));
            });
            using (AppHarness app = OpenReview("Performance", s_Data))
            {
                // Section 11 now has three questions (111, 112 and the added 113) and the guest
                // has answered only 111, so the expected share is 1 / 3, shown as 33%.
                Assert.Contains("Percentage Section Complete", app.Screen);
                Assert.Contains("33%", app.Screen);
            }
        }
        #endregion

        #region My staff's appraisals
        /// <summary>The staff tab lists my staff; a Care Certificate doesn't open; a staff member's appraisal opens as manager, their answers shown and mine to give.</summary>
        [Fact]
        public void AppraisesMyStaff()
        {
            // Uses the unchanged data, in which the guest (10002) is the manager on assignments 6,
            // 8, 10 and 12, and the Hierarchy rows make 10005 and 10007 the guest's staff.
            using (AppHarness app = Start())
            {
                app.Run("tap " + app.Tile("Appraisals"));
                // Staff Appraisals is the second tab of the appraisals page; the Features rows
                // give the guest both "Appraisals" and "Staff Appraisals".
                Do(app, "tap", "Staff Appraisals");

                // The card is expected to show 10005 with the assign date of assignment 13, their
                // 360.
                Assert.Contains("Nia Cole | Assigned: 02/05/2024", app.Screen);
                // 10007's card leads to their Care Certificate (assignment 12, AppraisalId 389),
                // which is refused with the same alert as the guest's own certificate.
                Do(app, "tap", "Priya Shah");
                Assert.Contains("You cannot access the Care Certificate on a mobile device", app.Screen);
                app.Run("answer OK");

                Do(app, "tap", "Nia Cole");
                Assert.Contains("Nia Cole (StaffAppraisals)", app.Screen);
                // Opens assignment 6, the annual review of 10005, on which the guest is the
                // manager.
                Do(app, "tap", "Annual Review 2024 - Awaiting Manager");

                Assert.Contains("Quality of work", app.Screen);
                // The employee's answer 1 (from 10005) shows read-only: the manager can see the
                // comment but cannot edit it.
                Assert.Contains("editor \"Comments\": Kept the counter spotless. (disabled)", app.Screen);
                Assert.Contains("button \"Submit\"", app.Screen);
                Assert.Contains("button \"Complete\"", app.Screen);
                // The first "Comments" after the "Manager:" line is the guest's own box; the saved
                // row for assignment 6 must then carry MultiUserId 10002 and this text.
                app.Run("type " + ItemAfter(app, "Manager:", "Comments") + " Spotless, every single day.");
                Do(app, "tap", "button \"Save\"");
                Assert.Equal("Spotless, every single day.", (string)Row(app, "AppraisalAnswers", r => (int)r["AppraisalAssignId"] == 6 && (int)r["MultiUserId"] == 10002)["Comments"]);
            }
        }

        /// <summary>As manager, Submit sends the appraisal to the employee and Complete (captioned "Agree and Sign Off" once I have answered) completes it, once saved.</summary>
        [Theory]
        [InlineData("Submit", false, "Appraisal submitted", "Awaiting Employee")]
        [InlineData("Agree and Sign Off", false, "Appraisal submitted", "Complete")]
        [InlineData("Agree and Sign Off", true, "Please save before sign off", "Awaiting Manager")]
        public void SubmitsOrCompletesAsManager(string s_Button, bool b_Unsaved, string s_Shown, string s_Status)
        {
            // The guest's own answer to question 111 on assignment 6 is what, as the summary says,
            // changes the Complete caption to "Agree and Sign Off".
            string s_Data = Data(o => ((JArray)o["AppraisalAnswers"]).Add(JObject.Parse("{ 'AppraisalAnswerId': 21, 'AppraisalAssignId': 6, 'AppraisalQuestionId': 111, 'MultiUserId': 10002, 'AnswerValue': '4', 'Comments': 'Spotless, every day.' }")));
            using (AppHarness app = Start(s_Data))
            {
                app.Run("tap " + app.Tile("Appraisals"));
                Do(app, "tap", "Staff Appraisals");
                Do(app, "tap", "Nia Cole");
                // Under staff member 10005 only assignment 6 has this title, so the first match is
                // the annual review and not the 360.
                Do(app, "tap", "Annual Review 2024");
                // In the unsaved case, the fifth star after "Manager:" changes the guest's stored
                // rating of 4 to 5 without saving, so sign-off must be refused and assignment 6
                // must stay "Awaiting Manager".
                if (b_Unsaved)
                {
                    app.Run("tap " + ItemAfter(app, "Manager:", "Star", 5));
                }

                Do(app, "tap", "button \"" + s_Button + "\"");

                Assert.Contains(s_Shown, app.Screen);
                // Submit sends assignment 6 back to "Awaiting Employee"; Agree and Sign Off after
                // a save completes it ("Complete").
                Assert.Equal(s_Status, (string)Row(app, "AppraisalAssignView", r => (int)r["AppraisalAssignId"] == 6)["AppraisalStatus"]);
            }
        }
        #endregion
        #region 360 forms
        /// <summary>An appraisal without a manager opens the 360 menu; Results waits until it is with the manager.</summary>
        [Fact]
        public void OpensTheThreeSixtyMenu()
        {
            using (AppHarness app = Start())
            {
                app.Run("tap " + app.Tile("Appraisals"));
                // Assignment 4 has ManagerMultiUserId 0, and opening it leads to the 360 menu
                // (Form360) rather than to the sections.
                Do(app, "tap", "360 Review 2024");

                Assert.Contains("360 Form Menu (Form360)", app.Screen);
                Assert.Contains("Appraiser List", app.Screen);
                Assert.Contains("The Form", app.Screen);
                // Results is disabled while assignment 4 is "Awaiting Employee";
                // ShowsTheThreeSixtyResultsAndForm opens it on assignment 13, which is "Awaiting
                // Manager".
                Assert.Contains("Results (disabled)", app.Screen);
            }
        }

        /// <summary>The appraisee sees approved appraisers with their answers and proposed ones with a remove; adds one found by name and removes one after confirming.</summary>
        [Fact]
        public void ChoosesMyAppraisers()
        {
            using (AppHarness app = Start())
            {
                app.Run("tap " + app.Tile("Appraisals"));
                Do(app, "tap", "360 Review 2024");
                Do(app, "tap", "Appraiser List");
                // Generic_Configuration rows 2 and 3 (Parent_Id 4, the assignment's id) are the
                // guest's appraisers: "10005-ApprovedById:10006" is approved and a bare "10007" is
                // proposed, which gives "Currently: 2".
                Assert.Contains("Currently: 2", app.Screen);
                // 10005, the approved appraiser, has one answer (row 2, question 211) on
                // assignment 4. The list is expected to show it as 33%, one of the 360's three
                // questions.
                Assert.Contains("33%", app.Screen);
                // The delete image shows for the proposed appraiser 10007; removing one goes
                // through a confirm, as the steps further down show.
                Assert.Contains("ELROREN_delete.png", app.Screen);

                Do(app, "tap", "Add Appraiser");
                Do(app, "type", "Search", "Jack");
                // The search works on the typed text: "Jack" finds 10010 and leaves 10011 out.
                Assert.Contains("Jack Moss", app.Screen);
                Assert.DoesNotContain("Kim Lee", app.Screen);
                Do(app, "tap", "Jack Moss");
                // Found again by a new search, he is still chosen: a tap takes him off the list.
                Do(app, "type", "Search", "Jac");
                // A new search "Jac" finds 10010 again, still chosen, so this tap takes him off
                // the choice and Add to List is disabled until the next tap chooses him again.
                Do(app, "tap", "Jack Moss");
                Assert.Contains("button \"Add to List\" (disabled)", app.Screen);
                Do(app, "tap", "Jack Moss");
                Do(app, "tap", "Add to List");
                // Add to List stores a new row with Parent_Id 4 and the bare id "10010" as Value,
                // with Create_Id set to the guest, 10002.
                Assert.Equal(10002, (int)Row(app, "Generic_Configuration", r => (int)r["Parent_Id"] == 4 && (string)r["Value"] == "10010")["Create_Id"]);
                app.Run("back");
                Assert.Contains("Jack Moss", app.Screen);
                // With 10010 proposed next to 10005 and 10007 the count goes from 2 to 3.
                Assert.Contains("Currently: 3", app.Screen);

                // The row that gets rejected is Id 7, the one just added, so the first delete
                // image on the screen belongs to 10010.
                Do(app, "tap", "ELROREN_delete.png");
                Assert.Contains("Are you sure you want to remove this appraiser from the list?", app.Screen);
                app.Run("answer Remove");
                Assert.Contains("Saved", app.Screen);
                // Removing keeps the row and rewrites its Value as
                // "<appraiser>-RejectedById:<person removing>", here "10010-RejectedById:10002".
                Assert.Equal("10010-RejectedById:10002", (string)Row(app, "Generic_Configuration", r => (int)r["Id"] == 7)["Value"]);
            }
        }

        /// <summary>A stored appraiser who is no longer a user is left out, and the list is drawn.</summary>
        [Fact]
        public void LeavesOutAStoredAppraiserWhoIsNoLongerAUser()
        {
            // Row Id 8 adds appraiser 10099 to assignment 4, and no MultiUser row has that id.
            using (AppHarness app = Start(Data(o => ((JArray)o["Generic_Configuration"]).Add(JObject.Parse(@"{ ""Id"": 8, ""Generic_Configuration_Table_Id"": 31, ""Generic_Configuration_Key_Id"": 214, ""Parent_Id"": 4, ""Value"": ""10099"" }")))))
            {
                app.Run("tap " + app.Tile("Appraisals"));
                Do(app, "tap", "360 Review 2024");
                Do(app, "tap", "Appraiser List");

                // The list must still be drawn around the unknown id, so WaitFor for the proposed
                // appraiser 10007 has to succeed.
                app.WaitFor("Priya Shah");
            }
        }

        /// <summary>A decision the service refuses is not reported as saved.</summary>
        [Fact]
        public void ARefusedDecisionIsNotReportedAsSaved()
        {
            using (AppHarness app = Start())
            {
                app.Run("tap " + app.Tile("Appraisals"));
                Do(app, "tap", "Staff Appraisals");
                Do(app, "tap", "Nia Cole");
                // Under staff member 10005 the 360 is assignment 13, whose rows (Parent_Id 13) are
                // 10007 and 10009 proposed and 10008 approved by the guest.
                Do(app, "tap", "360 Review 2024");
                Do(app, "tap", "Appraiser List");
                app.Run("tap " + ItemAfter(app, "Priya Shah", "Approve"));
                // Sessions is cleared under the lock on Service.Tables, the same lock
                // AppHarness.Rows takes. Without a session the service refuses the next call, as
                // if the sign-in had lapsed.
                lock (app.Service.Tables)
                {
                    app.Service.Tables["Sessions"].Clear();
                }
                Do(app, "tap", "button \"Submit\"");

                // Until refreshes the screen for up to ten seconds while the reply comes in, and
                // the alert must report the expired session.
                Assert.Contains("your session expired", app.Until(s => s.Contains("-- alert:")));
                // The refused approval must not be reported as "Saved".
                Assert.DoesNotContain("Saved", app.Screen);
            }
        }

        /// <summary>More than five appraisers in all reach the maximum allocation, and none is added.</summary>
        [Fact]
        public void StopsAtTheMostAppraisers()
        {
            using (AppHarness app = Start())
            {
                app.Run("tap " + app.Tile("Appraisals"));
                Do(app, "tap", "360 Review 2024");
                Do(app, "tap", "Appraiser List");
                Do(app, "tap", "Add Appraiser");
                // Together with the two appraisers already stored (10005 and 10007), these four
                // choices make six, one more than the five allowed.
                foreach (string s_Name in new[] { "Jack Moss", "Kim Lee", "Ella Wood", "Ravi Patel" })
                {
                    // The first four letters ("Jack", "Kim ", "Ella", "Ravi") are enough to find
                    // each person by name.
                    Do(app, "type", "Search", s_Name.Substring(0, 4));
                    Do(app, "tap", s_Name);
                }

                Do(app, "tap", "Add to List");

                Assert.Contains("You have reached the maximum allocation. Please deselect at least one user", app.Screen);
                // The table still holds only the six seeded rows, so going over the limit stores
                // none of the four chosen appraisers.
                Assert.Equal(6, app.Service.Tables["Generic_Configuration"].Count);
            }
        }

        /// <summary>As approver, Approve and Decline on proposed appraisers are submitted with my id; approved ones show their answers.</summary>
        [Fact]
        public void ApprovesAndDeclinesAppraisers()
        {
            using (AppHarness app = Start())
            {
                app.Run("tap " + app.Tile("Appraisals"));
                Do(app, "tap", "Staff Appraisals");
                Do(app, "tap", "Nia Cole");
                Do(app, "tap", "360 Review 2024");
                Do(app, "tap", "Appraiser List");
                // 10008, already approved by the guest on assignment 13, is listed too; Submit is
                // disabled until a decision is made.
                Assert.Contains("Ravi Patel", app.Screen);
                Assert.Contains("button \"Submit\" (disabled)", app.Screen);

                // Approve and Decline are found as the first such item below each person's name,
                // so each decision applies to the right row.
                app.Run("tap " + ItemAfter(app, "Priya Shah", "Approve"));
                app.Run("tap " + ItemAfter(app, "Ella Wood", "Decline"));
                Do(app, "tap", "button \"Submit\"");

                Assert.Contains("Saved", app.Screen);
                // Row 4 (10007) becomes "10007-ApprovedById:10002" and row 5 (10009) becomes
                // "10009-RejectedById:10002": the decision and the guest's id are written into the
                // bare id.
                Assert.Equal("10007-ApprovedById:10002", (string)Row(app, "Generic_Configuration", r => (int)r["Id"] == 4)["Value"]);
                Assert.Equal("10009-RejectedById:10002", (string)Row(app, "Generic_Configuration", r => (int)r["Id"] == 5)["Value"]);
            }
        }

        /// <summary>Once with the manager, Results opens the form at its Results section, and The Form opens it as manager.</summary>
        [Fact]
        public void ShowsTheThreeSixtyResultsAndForm()
        {
            using (AppHarness app = Start())
            {
                app.Run("tap " + app.Tile("Appraisals"));
                Do(app, "tap", "Staff Appraisals");
                Do(app, "tap", "Nia Cole");
                // This is assignment 13, the 360 of 10005, which is "Awaiting Manager", so Results
                // is enabled.
                Do(app, "tap", "360 Review 2024");

                Do(app, "tap", "Results");
                // Results opens the form at section 22 (Results), showing question 221 and none of
                // section 21's questions.
                Assert.Contains("Your results", app.Screen);
                Assert.DoesNotContain("Communication", app.Screen);

                app.Run("back");
                Do(app, "tap", "The Form");
                Do(app, "tap", "Feedback");
                // The Form opens as manager: Feedback (section 21) shows questions 211 and 212,
                // and Save is available.
                Assert.Contains("Communication", app.Screen);
                Assert.Contains("Strengths", app.Screen);
                Assert.Contains("button \"Save\"", app.Screen);
            }
        }
        #endregion

        #region Mojo
        /// <summary>Opens the Mojo page as the menu's Mojo tile does.</summary>
        private static void OpenMojo(AppHarness app)
        {
            // Takes the first click handler the menu data generates for "Mojo" and calls it with a
            // null sender, as a tap on the tile would. The "show" after it reads the screen it
            // pushed.
            BaseMenuData.GenerateButtonClicks("Mojo", (BaseMenuData)Bravatec.Xamarin.Forms.Menu.Menu.Instance.MenuData)[0](null, EventArgs.Empty);
            app.Run("show");
        }

        /// <summary>A Mojo with the other party doesn't open.</summary>
        [Theory]
        [InlineData("My Mojo", "Awaiting Manager", "This Mojo is currently with your manager")]
        [InlineData("Staff Mojo", "Awaiting Employee", "This Mojo is currently with your employee")]
        public void KeepsAMojoWithTheOtherParty(string s_List, string s_Status, string s_Shown)
        {
            using (AppHarness app = Start())
            {
                // The guest is employee on Mojos 9 (Awaiting Manager) and 11 (Complete), and
                // manager on Mojos 8 (Awaiting Manager) and 10 (Awaiting Employee).
                OpenMojo(app);
                Do(app, "tap", s_List);

                // Tapping by status picks the Mojo waiting on the other party: 9 in My Mojo, 10 in
                // Staff Mojo.
                Do(app, "tap", s_Status);

                Assert.Contains(s_Shown, app.Screen);
                // The message shows while the page stays on MojoView; the Mojo's questions are not
                // opened.
                Assert.Contains("(MojoView)", app.Screen);
            }
        }

        /// <summary>My completed Mojo shows the tally my manager ticked and the pass.</summary>
        [Fact]
        public void ShowsMyMojoScore()
        {
            using (AppHarness app = Start())
            {
                OpenMojo(app);
                Do(app, "tap", "My Mojo");
                // "Complete" picks Mojo 11, the only completed one, whose manager 10006 ticked
                // both Greeting options ("Smiled;Offered help;").
                Do(app, "tap", "Complete");
                Do(app, "tap", "Next");

                Do(app, "tap", "View Score");
                // The Greeting question lists two options and both are in the stored answer, so 2
                // out of 2 gives 100%.
                Assert.Contains("Your manager has checked 2 out of 2", app.Screen);
                app.Run("answer See Results");
                Assert.Contains("You have passed your mojo, with a score of 100%", app.Screen);
            }
        }

        /// <summary>As manager I tick my staff member's Mojo (its first tick starts the score), see the score and submit it back to them.</summary>
        [Fact]
        public void CompletesAStaffMojo()
        {
            using (AppHarness app = Start())
            {
                OpenMojo(app);
                Do(app, "tap", "Staff Mojo");
                // "Awaiting Manager" under Staff Mojo is Mojo 8 (employee 10005), which opens at
                // its questions because it is waiting on the guest.
                Do(app, "tap", "Awaiting Manager");
                Assert.Contains("(MojoQuestion)", app.Screen);
                // The first "tap:" view below "Greeting" is its first option, "Smiled".
                app.Run("tap " + ItemAfter(app, "Greeting", "tap:"));
                Do(app, "tap", "Next");
                app.Run("type " + ItemAfter(app, "Manager Comments", "editor") + " Warm greeting, offer help too.");

                Do(app, "tap", "View Score");
                // One of the two options ticked gives 1 out of 2, so 50%, which the screen marks
                // as a fail.
                Assert.Contains("You have checked 1 out of 2", app.Screen);
                Assert.Contains("50% (Fail)", app.Screen);
                app.Run("answer Back");
                Do(app, "tap", "Save & Submit");
                // Yes confirms the submit; the page then returns to the menu.
                app.Run("answer Yes");

                // "Mojo submitted" shows if the reply is in before the page has gone back to the menu.
                Assert.Contains("(Menu)", app.Screen);
                Assert.Equal("Awaiting Employee", (string)Row(app, "AppraisalAssignView", r => (int)r["AppraisalAssignId"] == 8)["AppraisalStatus"]);
                // The ticked options are stored with a ';' after each one, so one tick gives
                // "Smiled;", the same form as answer 4's "Smiled;Offered help;".
                Assert.Equal("Smiled;", (string)Row(app, "AppraisalAnswers", r => (int)r["AppraisalAssignId"] == 8 && (int)r["AppraisalQuestionId"] == 2)["AnswerValue"]);
                // The MojoScore question (1) is saved as the number of ticks, "1", next to the
                // options themselves.
                Assert.Equal("1", (string)Row(app, "AppraisalAnswers", r => (int)r["AppraisalAssignId"] == 8 && (int)r["AppraisalQuestionId"] == 1)["AnswerValue"]);
            }
        }

        /// <summary>New Mojo picks a Mojo, finds a member of staff (their position looked up by its id) and, confirmed, assigns it to them (named, as the Staff Mojo list shows it) and opens it.</summary>
        [Fact]
        public void AssignsANewMojo()
        {
            // Hierarchy row 0 (10005) loses its Position text and gets PositionId 303, so
            // "Barista" can come only from the Position table lookup.
            using (AppHarness app = Start(Data(o => { o["Hierarchy"][0]["Position"] = null; o["Hierarchy"][0]["PositionId"] = 303; })))
            {
                OpenMojo(app);
                Do(app, "tap", "New Mojo");
                // The answer picks AppraisalId 901 by its title, the only Mojo appraisal in the
                // data.
                app.Run("answer Service Mojo");
                app.WaitFor("Nia Cole | Barista");
                Do(app, "type", "Employee Name", "nia");
                Do(app, "tap", "Search");
                // The name search "nia" must leave the other report, 10007, off the list.
                Assert.DoesNotContain("Priya Shah", app.Screen);

                Do(app, "tap", "Nia Cole");
                // The confirmation names both the Mojo's title and the person, as the summary's
                // assignment does.
                Assert.Contains("Assign the Service Mojo Mojo to Nia Cole", app.Screen);
                app.Run("answer Assign");

                Assert.Contains("New Mojo (MojoQuestion)", app.Screen);
                // The new Mojo opens with the employee's position and site, both looked up by id
                // (PositionId 303, SiteId 403).
                Assert.Contains("Barista, York Cafe", app.Screen);
                // The test takes the table's last row as the new assignment.
                JObject o_Assign = app.Service.Tables["AppraisalAssignView"].Last();
                Assert.Equal(901, (int)o_Assign["AppraisalId"]);
                Assert.Equal(10005, (int)o_Assign["EmployeeMultiUserId"]);
                // The employee name is stored on the row, so the Staff Mojo list can show the new
                // Mojo by name.
                Assert.Equal("Nia Cole", (string)o_Assign["Employee"]);
                Assert.Equal(10002, (int)o_Assign["ManagerMultiUserId"]);
                // A new Mojo starts with the manager, "Awaiting Manager", so the guest is the one
                // to answer it first.
                Assert.Equal("Awaiting Manager", (string)o_Assign["AppraisalStatus"]);
            }
        }
        #endregion
    }
}
