/*
 * Drives the survey screens end to end through an AppHarness seeded from one JSON fixture. Each
 * test builds a fresh harness, may edit the service tables under a lock before signing in, then
 * taps, types and waits on the rendered screen text. It checks both what is shown and the rows the
 * app writes back to the tables. Shared helpers sign in and open the list, start the Welcome
 * survey, and turn screen lines of the form "[n] text" into the item number n that commands take.
 * Every test relies on the fixture's ids linking user, assignments, sections, questions and
 * answers.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Bravatec.Xamarin.Forms;
using Newtonsoft.Json.Linq;
using Xamarin.Forms;
using Xunit;

namespace GarteNo.Tests
{
    /// <summary>
    /// Surveys, from the shell menu's Surveys tile (the guest's menu).
    /// </summary>
    public class SurveysTests
    {
        /// <summary>
        /// One guest user, MultiUserId 20002, in MultiId 7002, with assignments 4001 to 4004 of
        /// surveys 3001 to 3004. Welcome (3001) has two sections and six questions, and 6203 is
        /// asked only when 6201 is answered "Yes". Induction's assignment 4003 is already Submitted
        /// with two stored answers, and Winter Poll's end date has passed. Config keys 278 and 674
        /// hang off MultiId 7002; key 675 hangs off survey 3001 through Parent_Id.
        /// </summary>
        private const string s_Data = @"{
            ""Users"": [ { ""Username"": ""guestuser"", ""Password"": ""gupass"", ""MultiUserId"": 20002, ""SingleId"": 0 } ],
            ""MultiUser"": [ { ""MultiUserId"": 20002, ""MultiId"": 7002, ""UserName"": ""guestuser"", ""Firstname"": ""Guest"", ""Surname"": ""User"", ""SiteId"": 402 } ],
            ""Features"": [ { ""MultiUserId"": 20002, ""FeatureName"": ""Surveys"", ""Applicable"": 1 } ],
            ""Generic_Configuration"": [
                { ""Id"": 1, ""Generic_Configuration_Table_Id"": 1, ""Generic_Configuration_Key_Id"": 278, ""Parent_Id"": 7002, ""Value"": ""1"" },
                { ""Id"": 2, ""Generic_Configuration_Table_Id"": 1, ""Generic_Configuration_Key_Id"": 674, ""Parent_Id"": 7002, ""Value"": ""1"" },
                { ""Id"": 3, ""Generic_Configuration_Table_Id"": 75, ""Generic_Configuration_Key_Id"": 675, ""Parent_Id"": 3001, ""Value"": ""1"" }
            ],
            ""Sites"": [
                { ""SiteId"": 402, ""SiteName"": ""York Kitchen"", ""MultiId"": 7002 },
                { ""SiteId"": 403, ""SiteName"": ""York Cafe"", ""MultiId"": 7002 }
            ],
            ""Generic_Survey"": [
                { ""Id"": 3001, ""Title"": ""Welcome"", ""Description"": ""How your first weeks went."", ""LiveStartDate"": ""2024-01-01T00:00:00"", ""LiveEndDate"": ""2030-12-31T00:00:00"" },
                { ""Id"": 3002, ""Title"": ""Safety"", ""Description"": ""Safety in the kitchen."", ""LiveStartDate"": ""2024-01-01T00:00:00"", ""LiveEndDate"": ""2030-12-31T00:00:00"" },
                { ""Id"": 3003, ""Title"": ""Induction"", ""Description"": ""The induction day."", ""LiveStartDate"": ""2024-01-01T00:00:00"", ""LiveEndDate"": ""2030-12-31T00:00:00"" },
                { ""Id"": 3004, ""Title"": ""Winter Poll"", ""Description"": ""The winter menu."", ""LiveStartDate"": ""2023-11-01T00:00:00"", ""LiveEndDate"": ""2024-02-01T00:00:00"" }
            ],
            ""Generic_SurveyAssign"": [
                { ""SurveyAssignId"": 4001, ""SurveyId"": 3001, ""MultiUserId"": 20002, ""Title"": ""Welcome"", ""Status"": ""Not Started"", ""Active"": ""1"", ""LiveStartDate"": ""2024-01-01T00:00:00"", ""LiveEndDate"": ""2030-12-31T00:00:00"" },
                { ""SurveyAssignId"": 4002, ""SurveyId"": 3002, ""MultiUserId"": 20002, ""Title"": ""Safety"", ""Status"": ""Part Complete"", ""Active"": ""1"", ""LiveStartDate"": ""2024-01-01T00:00:00"", ""LiveEndDate"": ""2030-06-30T00:00:00"" },
                { ""SurveyAssignId"": 4003, ""SurveyId"": 3003, ""MultiUserId"": 20002, ""Title"": ""Induction"", ""Status"": ""Submitted"", ""Active"": ""1"", ""LiveStartDate"": ""2024-01-01T00:00:00"", ""LiveEndDate"": ""2030-12-31T00:00:00"" },
                { ""SurveyAssignId"": 4004, ""SurveyId"": 3004, ""MultiUserId"": 20002, ""Title"": ""Winter Poll"", ""Status"": ""Not Started"", ""Active"": ""1"", ""LiveStartDate"": ""2023-11-01T00:00:00"", ""LiveEndDate"": ""2024-02-01T00:00:00"" }
            ],
            ""Generic_SurveySection"": [
                { ""Id"": 6101, ""SurveyId"": 3001, ""Order"": 1, ""Title"": ""About you"", ""Description"": ""Your role."" },
                { ""Id"": 6102, ""SurveyId"": 3001, ""Order"": 2, ""Title"": ""Your first weeks"", ""Description"": ""Your first weeks."" },
                { ""Id"": 6103, ""SurveyId"": 3003, ""Order"": 1, ""Title"": ""Induction"", ""Description"": """" },
                { ""Id"": 6104, ""SurveyId"": 3004, ""Order"": 1, ""Title"": ""Menu"", ""Description"": """" }
            ],
            ""Generic_SurveyQuestion"": [
                { ""Id"": 6201, ""SurveyId"": 3001, ""SectionId"": 6101, ""QuestionOrder"": 1, ""QuestionTypeId"": 5, ""QuestionDescription"": ""Have you worked in a kitchen before?"", ""QuestionParameters"": ""1:Yes;2:No;"", ""Mandatory"": ""True"" },
                { ""Id"": 6202, ""SurveyId"": 3001, ""SectionId"": 6101, ""QuestionOrder"": 2, ""QuestionTypeId"": 19, ""QuestionDescription"": ""Which site do you work at?"", ""QuestionParameters"": ""4:GetSites;"", ""Mandatory"": ""True"" },
                { ""Id"": 6203, ""SurveyId"": 3001, ""SectionId"": 6101, ""QuestionOrder"": 3, ""QuestionTypeId"": 1, ""QuestionDescription"": ""Where did you work before?"", ""QuestionParameters"": ""Max:20;"", ""Mandatory"": ""True"", ""Dependancy_Id"": 6201, ""Dependancy_Value"": ""Yes"" },
                { ""Id"": 6204, ""SurveyId"": 3001, ""SectionId"": 6102, ""QuestionOrder"": 1, ""QuestionTypeId"": 8, ""QuestionDescription"": ""How confident are you?"", ""QuestionParameters"": ""Min:1;Max:10;"", ""Mandatory"": ""True"" },
                { ""Id"": 6205, ""SurveyId"": 3001, ""SectionId"": 6102, ""QuestionOrder"": 2, ""QuestionTypeId"": 3, ""QuestionDescription"": ""Which equipment are you trained on?"", ""QuestionParameters"": ""Knives;Ovens;Fryers;"", ""Mandatory"": ""True"" },
                { ""Id"": 6206, ""SurveyId"": 3001, ""SectionId"": 6102, ""QuestionOrder"": 3, ""QuestionTypeId"": 2, ""QuestionDescription"": ""How helpful was your buddy?"", ""QuestionParameters"": ""Very helpful;Helpful;"", ""Mandatory"": ""False"" },
                { ""Id"": 6207, ""SurveyId"": 3003, ""SectionId"": 6103, ""QuestionOrder"": 1, ""QuestionTypeId"": 9, ""QuestionDescription"": ""Rate the induction day"", ""QuestionParameters"": ""Max:5;Min:1;"", ""Mandatory"": ""True"" },
                { ""Id"": 6208, ""SurveyId"": 3003, ""SectionId"": 6103, ""QuestionOrder"": 2, ""QuestionTypeId"": 1, ""QuestionDescription"": ""What would you change?"", ""QuestionParameters"": """", ""Mandatory"": ""False"" },
                { ""Id"": 6209, ""SurveyId"": 3004, ""SectionId"": 6104, ""QuestionOrder"": 1, ""QuestionTypeId"": 2, ""QuestionDescription"": ""Which dish?"", ""QuestionParameters"": ""Soup;Stew;"", ""Mandatory"": ""True"" }
            ],
            ""Generic_SurveyAnswer"": [
                { ""Id"": 7001, ""SurveyAssignId"": 4003, ""SurveyQuestionId"": 6207, ""Answer"": ""4"" },
                { ""Id"": 7002, ""SurveyAssignId"": 4003, ""SurveyQuestionId"": 6208, ""Answer"": ""More time in the kitchen."" }
            ]
        }";

        #region List
        /// <summary>
        /// The Surveys tile lists the user's surveys by title with their end date and status; the
        /// status tabs and the search narrow the list.
        /// </summary>
        [Fact]
        public void SurveysListsTheUsersSurveysAndFilters()
        {
            // The using block disposes the harness, so each test starts from the unedited fixture.
            using (AppHarness app = new AppHarness(s_Data))
            {
                OpenSurveys(app);

                // Item returns a row's item number, so comparing numbers checks the listed order:
                // Induction, Safety, Welcome, Winter Poll. Each row reads "title | end date |
                // status".
                Assert.True(app.Item("row: Induction | 31/12/2030 | Submitted") < app.Item("row: Safety | 30/06/2030 | Part Complete"));
                // A shorter text such as "row: Safety" finds the same row as its full form, so
                // only the first check of each row needs the date and status.
                Assert.True(app.Item("row: Safety") < app.Item("row: Welcome | 31/12/2030 | Not Started"));
                Assert.True(app.Item("row: Welcome") < app.Item("row: Winter Poll | 01/02/2024 | Not Started"));

                // The Part Complete tab keeps only assignment 4002.
                app.Run("tap " + app.Item("Part Complete"));
                Assert.Equal(new[] { "Safety" }, RowTitles(app));
                // Exact is needed here, because "Complete" also appears inside "Part Complete" and
                // in row text; it matches only a line that ends in "] Complete".
                app.Run("tap " + Exact(app, "Complete"));
                Assert.Equal(new[] { "Induction" }, RowTitles(app));
                // Tapping the same tab a second time is followed by a search that finds the Not
                // Started Winter Poll, so the Complete filter no longer applies. "WIN" matches
                // "Winter Poll" whatever the case, and it does not match "Welcome".
                app.Run("tap " + Exact(app, "Complete"));
                app.Run("type " + app.Item("Search") + " WIN");
                Assert.Equal(new[] { "Winter Poll" }, RowTitles(app));
            }
        }

        /// <summary>
        /// A user with no surveys is told so.
        /// </summary>
        [Fact]
        public void SurveysSaysWhenThereAreNone()
        {
            using (AppHarness app = new AppHarness(s_Data))
            {
                // The table is edited before sign-in, so the list is built from the emptied table.
                // The lock is taken on Tables, as in every test that edits the data.
                lock (app.Service.Tables)
                {
                    app.Service.Tables["Generic_SurveyAssign"].Clear();
                }

                // Signs in inline rather than through OpenSurveys, because that helper waits for a
                // "] row: " line that never appears when there are no surveys.
                app.SignIn("guestuser", "gupass");
                app.Until(s => s.Contains("(Menu)") && s.Contains("Surveys"));
                app.Run("tap " + app.Tile("Surveys"));

                Assert.Contains("No Surveys", app.Until(s => s.Contains("No Surveys")));
            }
        }
        #endregion

        #region Take
        /// <summary>
        /// Start opens the first section, the questions (yes/no, a list of the company's sites, a
        /// slider, a multiple choice and an optional single choice) follow with the next section's introduction
        /// between them, each answer is stored, and the last one submits the survey, which is assigned again as its
        /// configuration (key 675) asks; Back to Menu leaves.
        /// </summary>
        [Fact]
        public void TakingASurveyStoresEachAnswerAndSubmitsIt()
        {
            using (AppHarness app = new AppHarness(s_Data))
            {
                OpenSurveys(app);
                StartWelcome(app);

                // Answering "No" to 6201 means 6203, which depends on "Yes", is skipped.
                app.Run("tap " + app.Item("button \"No\""));
                app.Run("tap " + app.Item("Submit"));
                // The site question's parameters ask for a lookup, so the picker fills only after
                // it loads. The wait stops the pick from running against an empty list.
                app.Until(s => s.Contains("York Kitchen"));
                // Both sites with MultiId 7002 are offered, sorted by name.
                Assert.Contains("picker \"Select\": York Cafe | York Kitchen", app.Screen);
                app.Run("pick " + app.Item("picker") + " York Kitchen");
                app.Run("tap " + app.Item("Submit"));

                // Section 6101 has no more questions, so section 6102's introduction comes before
                // its first question.
                Assert.Contains("== Welcome (SurveySectionIntro) ==", app.Screen);
                Assert.Contains("Your first weeks", app.Screen);
                app.Run("tap " + app.Item("Resume Survey"));
                // The slider's range comes from the parameters "Min:1;Max:10;".
                Assert.Contains("slider 1..10", app.Screen);
                app.Run("slide " + app.Item("slider") + " 7");
                app.Run("tap " + app.Item("Submit"));
                // Choice labels are covered by separate tap areas, so Option finds the area after
                // the label instead of tapping the label.
                app.Run("tap " + Option(app, "Knives"));
                app.Run("tap " + Option(app, "Fryers"));
                app.Run("tap " + app.Item("Submit"));
                Assert.Contains("How helpful was your buddy?", app.Screen);
                // 6206 is optional, so Next moves on without a choice. Its answer is then stored
                // as an empty string, as the check on 149 shows.
                app.Run("tap " + app.Item("Next"));

                Assert.Contains("Survey complete!", app.Until(s => s.Contains("(SurveyComplete)")));
                // Submitting makes the app create a second assignment for survey 3001, as its key
                // 675 configuration asks. The wait stops the checks from reading the table before
                // that row exists.
                app.Until(s => app.Rows("Generic_SurveyAssign", r => (int)r["SurveyId"] == 3001).Count == 2);
                // Answers are stored in question order, and 6203 is missing because it was
                // skipped. A multiple choice is stored as each chosen option followed by ';'.
                Assert.Equal(new[] { "6201:No", "6202:York Kitchen", "6204:7", "6205:Knives;Fryers;", "6206:" },
                    app.Rows("Generic_SurveyAnswer", r => (int)r["SurveyAssignId"] == 4001).Select(r => (int)r["SurveyQuestionId"] + ":" + (string)r["Answer"]));
                // The original assignment comes first and is now Submitted; the new one follows as
                // Not Started.
                Assert.Equal(new[] { "Submitted", "Not Started" }, app.Rows("Generic_SurveyAssign", r => (int)r["SurveyId"] == 3001).Select(r => (string)r["Status"]));

                app.Run("tap " + app.Item("Back to Menu"));
                Assert.Contains("(Menu)", app.Until(s => s.Contains("(Menu)")));
            }
        }

        /// <summary>
        /// An answer the next question depends on jumps to it; Submit waits for an answer, the phone's
        /// back button asks for Save and Quit once a question is answered, and a free text stops at its maximum.
        /// </summary>
        [Fact]
        public void AQuestionWaitsForItsAnswerJumpsOnItAndLimitsText()
        {
            using (AppHarness app = new AppHarness(s_Data))
            {
                OpenSurveys(app);
                StartWelcome(app);

                // Submit stays disabled until the question is answered.
                Assert.Contains("button \"Submit\" (disabled)", app.Screen);
                app.Run("tap " + app.Item("button \"Yes\""));
                // Once an answer is given, the phone's back button raises the Save and Quit notice
                // instead of leaving. "answer Close" dismisses it, and the survey stays on the
                // question.
                app.Run("back");
                Assert.Contains("Please save and quit to return to the main menu", app.Screen);
                app.Run("answer Close");
                app.Run("tap " + app.Item("Submit"));

                Assert.Contains("Where did you work before?", app.Screen);
                // "Yes" opens 6203, the third of Welcome's six questions.
                Assert.Contains("Survey Question - 3/6", app.Screen);
                // The typed text is 23 characters, against a limit of 20 from "Max:20;".
                app.Run("type " + app.Item("editor") + " The Old Mill Restaurant");
                Assert.Contains("You have hit the max character length", app.Screen);
                // Only the first 20 characters are kept, and the editor's label is empty.
                Assert.Contains("editor \"\": The Old Mill Restaur", app.Screen);
            }
        }

        /// <summary>
        /// A jump to a question in another section shows that section's introduction first.
        /// </summary>
        [Fact]
        public void AJumpIntoAnotherSectionShowsItsIntroduction()
        {
            using (AppHarness app = new AppHarness(s_Data))
            {
                lock (app.Service.Tables)
                {
                    // Moves 6203 into section 6102, so the jump that "Yes" triggers crosses into
                    // another section.
                    app.Service.Tables["Generic_SurveyQuestion"].Single(r => (int)r["Id"] == 6203)["SectionId"] = 6102;
                }
                OpenSurveys(app);
                StartWelcome(app);
                app.Run("tap " + app.Item("button \"Yes\""));
                app.Run("tap " + app.Item("Submit"));

                Assert.Contains("== Welcome (SurveySectionIntro) ==", app.Screen);
            }
        }

        /// <summary>
        /// A single choice that shows the text after '~' (type 12) submits the chosen text.
        /// </summary>
        [Fact]
        public void AChoiceShowingTheTextAfterItsMarkIsSubmitted()
        {
            using (AppHarness app = new AppHarness(s_Data))
            {
                lock (app.Service.Tables)
                {
                    JObject o_Question = app.Service.Tables["Generic_SurveyQuestion"].Single(r => (int)r["Id"] == 6201);
                    // Type 12 takes "id~text" pairs, and the answer stored is the text after '~':
                    // "No", not "2".
                    o_Question["QuestionTypeId"] = 12;
                    o_Question["QuestionParameters"] = "1~Yes;2~No;";
                }
                OpenSurveys(app);
                StartWelcome(app);
                app.Run("tap " + Option(app, "No"));
                app.Run("tap " + app.Item("Submit"));

                Assert.Contains("Which site do you work at?", app.Screen);
                // Waits for the stored row, because the next screen can appear before the answer
                // is written.
                app.Until(s => app.Rows("Generic_SurveyAnswer", r => (int)r["SurveyAssignId"] == 4001).Count == 1);
                Assert.Equal("No", (string)app.Rows("Generic_SurveyAnswer", r => (int)r["SurveyAssignId"] == 4001).Single()["Answer"]);
            }
        }

        /// <summary>
        /// Back to a question and Submit again: the site list is looked up again, and a multiple
        /// choice is stored once.
        /// </summary>
        [Fact]
        public void AQuestionSubmittedAgainAfterBackKeepsItsAnswersAndLookups()
        {
            using (AppHarness app = new AppHarness(s_Data))
            {
                lock (app.Service.Tables)
                {
                    JObject o_Question = app.Service.Tables["Generic_SurveyQuestion"].Single(r => (int)r["Id"] == 6201);
                    // Turns 6201 into a multiple choice, so the test can go back over a multiple
                    // choice that is followed by the site lookup.
                    o_Question["QuestionTypeId"] = 3;
                    o_Question["QuestionParameters"] = "Knives;Ovens;";
                }
                OpenSurveys(app);
                StartWelcome(app);
                app.Run("tap " + Option(app, "Knives"));
                app.Run("tap " + app.Item("Submit"));
                app.Until(s => s.Contains("York Kitchen"));
                // Back returns to 6201 with its choice still set. The second Submit then writes
                // another row.
                app.Run("tap " + app.Item("button \"Back\""));
                app.Run("tap " + app.Item("Submit"));

                Assert.Contains("picker \"Select\": York Cafe | York Kitchen", app.Until(s => s.Contains("York Kitchen")));
                app.Until(s => app.Rows("Generic_SurveyAnswer", r => (int)r["SurveyAssignId"] == 4001).Count == 2);
                // There is one row per Submit, and the second holds "Knives;" rather than the
                // option repeated.
                Assert.Equal(new[] { "Knives;", "Knives;" }, app.Rows("Generic_SurveyAnswer", r => (int)r["SurveyAssignId"] == 4001).Select(r => (string)r["Answer"]));
            }
        }

        /// <summary>
        /// A survey can't be started without a connection, nor after its end date.
        /// </summary>
        [Theory]
        [InlineData("Welcome", true, "No internet connection was detected. You cannot proceed")]
        [InlineData("Winter Poll", false, "The End Date has passed to be able to complete this survey")]
        public void ASurveyIsRefusedOfflineOrAfterItsEndDate(string survey, bool offline, string notice)
        {
            using (AppHarness app = new AppHarness(s_Data))
            {
                OpenSurveys(app);
                // A using on a null expression is allowed and disposes nothing, so only the
                // offline case runs inside a connection override.
                using (offline ? app.Connection("no connection") : null)
                {
                    app.Run("tap " + app.Item("row: " + survey));
                    // Offline, the notice comes as an alert when the row is tapped, before Start
                    // Survey shows. Online, Winter Poll shows Start Survey and is refused only
                    // when it is tapped.
                    app.Until(s => s.Contains("button \"Start Survey\"") || s.Contains("-- alert:"));
                    if (!offline)
                    {
                        app.Run("tap " + app.Item("Start Survey"));
                    }

                    Assert.Contains(notice, app.Screen);
                    // Only assignment 4003's fixture answers may exist, which proves the refusal
                    // stored nothing.
                    Assert.Empty(app.Rows("Generic_SurveyAnswer", r => (int)r["SurveyAssignId"] != 4003));
                }
            }
        }
        #endregion

        #region Save and quit
        /// <summary>
        /// Save and Quit asks first (Cancel stays on the question), then stores the answer and
        /// returns to the menu; the survey is listed Part Complete and resumes after the answered question.
        /// </summary>
        [Fact]
        public void SaveAndQuitStoresTheAnswerAndTheSurveyResumes()
        {
            using (AppHarness app = new AppHarness(s_Data))
            {
                OpenSurveys(app);
                StartWelcome(app);
                app.Run("tap " + app.Item("button \"No\""));

                app.Run("tap " + app.Item("Save and Quit"));
                // Cancel keeps the question open.
                app.Run("answer CANCEL");
                Assert.Contains("(SurveyQuestion)", app.Screen);
                // The answer is not stored until Save and Quit is confirmed.
                Assert.Empty(app.Rows("Generic_SurveyAnswer", r => (int)r["SurveyAssignId"] == 4001));
                app.Run("tap " + app.Item("Save and Quit"));
                app.Run("answer OK");

                app.Until(s => s.Contains("(Menu)"));
                Assert.Equal(new[] { "6201:No" }, app.Rows("Generic_SurveyAnswer", r => (int)r["SurveyAssignId"] == 4001).Select(r => (int)r["SurveyQuestionId"] + ":" + (string)r["Answer"]));
                app.Run("tap " + app.Tile("Surveys"));
                // Waits on a prefix of the row, because the list may first show the status from
                // before the save.
                Assert.Contains("row: Welcome | 31/12/2030 | Part Complete", app.Until(s => s.Contains("row: Welcome | 31/12/2030 | Part")));
                app.Run("tap " + app.Item("row: Welcome"));
                app.Until(s => s.Contains("Resume Survey"));
                // Two taps pass through the survey's information page and the section
                // introduction, as in StartWelcome.
                app.Run("tap " + app.Item("Resume Survey"));
                app.Run("tap " + app.Item("Resume Survey"));

                // Resumes at 6202. This is the question after the saved 6201, because "No" skips
                // 6203.
                Assert.Contains("Which site do you work at?", app.Until(s => s.Contains("(SurveyQuestion)")));
            }
        }

        /// <summary>
        /// A survey resumed after a saved answer that opened a later question still asks that
        /// question (the saved answer is matched to the question it answers).
        /// </summary>
        [Fact]
        public void AResumedSurveyStillAsksTheQuestionASavedAnswerOpened()
        {
            using (AppHarness app = new AppHarness(s_Data))
            {
                lock (app.Service.Tables)
                {
                    // Adds a saved "Yes" for 6201 on assignment 4001, so the resumed survey starts
                    // at 6202. The "Yes" should still open 6203.
                    app.Service.Tables["Generic_SurveyAnswer"].Add(JObject.Parse(@"{ ""Id"": 7003, ""SurveyAssignId"": 4001, ""SurveyQuestionId"": 6201, ""Answer"": ""Yes"" }"));
                }
                OpenSurveys(app);
                app.Run("tap " + app.Item("row: Welcome"));
                app.Until(s => s.Contains("Resume Survey"));
                app.Run("tap " + app.Item("Resume Survey"));
                app.Run("tap " + app.Item("Resume Survey"));
                app.Until(s => s.Contains("York Kitchen"));
                app.Run("pick " + app.Item("picker") + " York Cafe");

                app.Run("tap " + app.Item("Submit"));

                // 6203 follows 6202 only if the saved "Yes" is read as the answer to 6201.
                Assert.Contains("Where did you work before?", app.Screen);
            }
        }
        #endregion

        #region Summary
        /// <summary>
        /// A submitted survey shows its questions and answers when the company's configuration
        /// (key 674) allows, otherwise a notice.
        /// </summary>
        [Theory]
        [InlineData(true)]
        [InlineData(false)]
        public void ASubmittedSurveyShowsItsAnswersWhenConfigured(bool summary)
        {
            using (AppHarness app = new AppHarness(s_Data))
            {
                if (!summary)
                {
                    lock (app.Service.Tables)
                    {
                        // Removing the key 674 row for the company turns the summary off.
                        app.Service.Tables["Generic_Configuration"].RemoveAll(r => (int)r["Generic_Configuration_Key_Id"] == 674);
                    }
                }
                OpenSurveys(app);

                app.Run("tap " + app.Item("row: Induction"));

                if (summary)
                {
                    string s_Screen = app.Until(s => s.Contains("Q2:"));
                    // Carriage returns are stripped, so the expected text can use plain '\n' line
                    // ends.
                    Assert.Contains("Q1: Rate the induction day\nAns: 4\nQ2: What would you change?\nAns: More time in the kitchen.", s_Screen.Replace("\r", ""));
                }
                else
                {
                    Assert.Contains("This survey has already been Submitted", app.Screen);
                    // The notice is shown over the Surveys list, which stays open.
                    Assert.Contains("(Surveys)", app.Screen);
                }
            }
        }
        #endregion

        #region Helpers
        /// <summary>
        /// Signs in as the guest and opens the Surveys tile.
        /// </summary>
        private static void OpenSurveys(AppHarness app)
        {
            app.SignIn("guestuser", "gupass");
            app.Until(s => s.Contains("(Menu)") && s.Contains("Surveys"));
            app.Run("tap " + app.Tile("Surveys"));
            // Waits until at least one survey row is listed, so callers can look rows up at once.
            app.Until(s => s.Contains("] row: "));
        }

        /// <summary>
        /// Opens the Welcome survey and starts it: its information, the first section's introduction, the first
        /// question.
        /// </summary>
        private static void StartWelcome(AppHarness app)
        {
            app.Run("tap " + app.Item("row: Welcome"));
            app.Until(s => s.Contains("button \"Start Survey\""));
            // The first tap leaves the survey's information page, and the second leaves the first
            // section's introduction.
            app.Run("tap " + app.Item("Start Survey"));
            app.Run("tap " + app.Item("Start Survey"));
            app.Until(s => s.Contains("(SurveyQuestion)"));
        }

        /// <summary>
        /// The number of the tap area laid over the choice's label.
        /// </summary>
        private static int Option(AppHarness app, string text)
        {
            // Splits the screen into lines with any '\r' removed, so that a label can match a
            // whole line.
            List<string> l_Lines = app.Screen.Split('\n').Select(s => s.TrimEnd('\r')).ToList();
            // Finds the line that equals the label, then the first "[" line from there on, which
            // is the tap area over it. If the label is missing, IndexOf gives -1, Skip(-1) skips
            // nothing, and the search starts at the top of the screen.
            string s_Tap = l_Lines.Skip(l_Lines.IndexOf(text)).First(s => s.StartsWith("["));
            // Reads the number between '[' and ']'; for "[12] ..." it returns 12.
            return int.Parse(s_Tap.Substring(1, s_Tap.IndexOf(']') - 1));
        }

        /// <summary>
        /// The number of the item whose text is exactly text.
        /// </summary>
        private static int Exact(AppHarness app, string text)
        {
            // Needs the whole line to end in "] " plus the text, so "[5] Part Complete" does not
            // match "Complete", while "[6] Complete" does.
            string s_Line = app.Screen.Split('\n').Select(s => s.TrimEnd('\r')).First(s => s.StartsWith("[") && s.EndsWith("] " + text));
            return int.Parse(s_Line.Substring(1, s_Line.IndexOf(']') - 1));
        }

        /// <summary>
        /// The titles of the list's rows.
        /// </summary>
        private static string[] RowTitles(AppHarness app)
        {
            // Takes the text after "row: " up to the first " | ", so "row: Safety | ... | Part
            // Complete" gives "Safety".
            return app.Screen.Split('\n').Where(l => l.Contains("] row: ")).Select(l => l.Substring(l.IndexOf("row: ") + 5).Split(" | ")[0]).ToArray();
        }
        #endregion
    }
}
