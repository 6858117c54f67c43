/*
 * Drives the career pathway screens against one JSON seed of service tables. Each test either
 * passes the seed as it is or parses it, edits it with JObject operations and serialises it back.
 * It then signs in, taps through the screens, and asserts on the screen text and on rows the
 * service stored. In the seed, user 10002 is a member of group 21 but not group 22. Folder 32
 * depends on folder 31, and item 62 depends on item 61, so whether something is locked turns on
 * which resources or courses the seed or the test marks as done. The helpers build on each other:
 * SignIn, then OpenFolder on top of it, then OpenInduction on top of OpenFolder.
 */
using System;
using System.Linq;
using Bravatec.Xamarin.Shell.Menu;
using Newtonsoft.Json.Linq;
using Xamarin.Forms;
using Xunit;

namespace GarteNo.Tests
{
    /// <summary>
    /// Career pathways, from the guest menu's Career Pathway tile.
    /// </summary>
    public class PathwayTests
    {
        /// <summary>
        /// A brand on the shell's circle menu that congratulates on a finished pathway stage.
        /// </summary>
        public class CongratsBrand : Default_Settings
        {
            /// <summary>The brand's settings.</summary>
            public CongratsBrand()
            {
                // The login page type is set to this brand's own type, the same way TestBrand does
                // it in the sign-in tests.
                LoginPageType = typeof(CongratsBrand);
                // Turns on the congratulations that FinishingAStageIsCongratulated expects once
                // the last Service Basics resource has been viewed.
                ShowCongratsPathway = true;
                // The circle-grid menu is built for this instance and handed this brand's
                // settings.
                MenuData = new ThreeGridCircleLayout(this);
            }
        }

        // Group 21 (member) has the folders Service Basics (two resources) and Induction (one item of
        // each kind, opened once Service Basics is done); group 22 (not a member) has Bar Management.
        private const string s_Data = @"{
            ""Users"": [ { ""Username"": ""guestuser"", ""Password"": ""gupass"", ""MultiUserId"": 10002 },
                         { ""Username"": ""gail"", ""Password"": ""gailpass"", ""MultiUserId"": 10002 } ],
            ""MultiUser"": [ { ""MultiUserId"": 10002, ""MultiId"": 5002, ""UserName"": ""guestuser"", ""Firstname"": ""Gail"", ""Surname"": ""Hart"", ""PositionId"": 302, ""SiteId"": 402, ""DivisionId"": 502 } ],
            ""Generic_Configuration"": [ { ""Id"": 1, ""Generic_Configuration_Table_Id"": 1, ""Generic_Configuration_Key_Id"": 445, ""Parent_Id"": 5002, ""Value"": ""1"" } ],
            ""Pathway"": [ { ""Id"": 1, ""Description"": ""Front of House Pathway"" }, { ""Id"": 2, ""Description"": ""Kitchen Pathway"" } ],
            ""Pathway_Group"": [
                { ""Id"": 21, ""Pathway_Id"": 1, ""Pathway_Group_Id"": 21, ""Group_Id"": 21, ""Description"": ""Front of House Team"", ""Is_Member"": true, ""Is_Authoriser"": true,
                  ""l_PathwayAssigns"": [ { ""Id"": 41, ""Pathway_Group_Id"": 21, ""Authorisation_Group_Id"": 812, ""User_Id"": 10002, ""Forename"": ""Gail"", ""Surname"": ""Hart"", ""Status"": ""Awaiting authorisation"" } ] },
                { ""Id"": 22, ""Pathway_Id"": 1, ""Pathway_Group_Id"": 22, ""Group_Id"": 22, ""Description"": ""Bar Supervisor"", ""Is_Member"": false } ],
            ""Pathway_Folder"": [
                { ""Id"": 31, ""Pathway_Id"": 1, ""Pathway_Group_Id"": 21, ""Authorisation_Group_Id"": 811, ""Description"": ""Service Basics"" },
                { ""Id"": 32, ""Pathway_Id"": 1, ""Pathway_Group_Id"": 21, ""Authorisation_Group_Id"": 812, ""Description"": ""Induction"" },
                { ""Id"": 33, ""Pathway_Id"": 1, ""Pathway_Group_Id"": 22, ""Authorisation_Group_Id"": 813, ""Description"": ""Bar Management"" } ],
            ""Pathway_Item"": [
                { ""Id"": 51, ""Pathway_Id"": 1, ""Parent_Id"": 31, ""Pathway_Group_Id"": 21, ""Description"": ""Taking Orders"", ""Action"": ""Resource"", ""Action_Data"": ""206"" },
                { ""Id"": 52, ""Pathway_Id"": 1, ""Parent_Id"": 31, ""Pathway_Group_Id"": 21, ""Description"": ""Table Settings"", ""Action"": ""Resource"", ""Action_Data"": ""207"" },
                { ""Id"": 61, ""Pathway_Id"": 1, ""Parent_Id"": 32, ""Pathway_Group_Id"": 21, ""Description"": ""Food Hygiene"", ""Action"": ""Elearning"", ""Action_Data"": ""101"", ""Order_Index"": 1 },
                { ""Id"": 62, ""Pathway_Id"": 1, ""Parent_Id"": 32, ""Pathway_Group_Id"": 21, ""Description"": ""Allergen Awareness"", ""Action"": ""Elearning"", ""Action_Data"": ""102"", ""Order_Index"": 2 },
                { ""Id"": 63, ""Pathway_Id"": 1, ""Parent_Id"": 32, ""Pathway_Group_Id"": 21, ""Description"": ""Licensing Law"", ""Action"": ""Elearning"", ""Action_Data"": ""103"", ""Order_Index"": 3 },
                { ""Id"": 64, ""Pathway_Id"": 1, ""Parent_Id"": 32, ""Pathway_Group_Id"": 21, ""Description"": ""Food Safety"", ""Action"": ""Resource Category"", ""Action_Data"": ""11"" },
                { ""Id"": 65, ""Pathway_Id"": 1, ""Parent_Id"": 32, ""Pathway_Group_Id"": 21, ""Description"": ""Customer Service Workshop"", ""Action"": ""Event"", ""Action_Data"": ""6002"" },
                { ""Id"": 66, ""Pathway_Id"": 1, ""Parent_Id"": 32, ""Pathway_Group_Id"": 21, ""Description"": ""Wine Tasting"", ""Action"": ""Event"", ""Action_Data"": ""6009"" },
                { ""Id"": 67, ""Pathway_Id"": 1, ""Parent_Id"": 32, ""Pathway_Group_Id"": 21, ""Description"": ""Staff Portal"", ""Action"": ""NavigateNewWindowWithSSO"", ""Action_Data"": ""https://portal.example/staff"" },
                { ""Id"": 68, ""Pathway_Id"": 1, ""Parent_Id"": 32, ""Pathway_Group_Id"": 21, ""Description"": ""Probation Review"", ""Action"": ""Appraisals"", ""Action_Data"": ""902"" },
                { ""Id"": 69, ""Pathway_Id"": 1, ""Parent_Id"": 32, ""Pathway_Group_Id"": 21, ""Description"": ""Front of House Survey"", ""Action"": ""Generic Survey"", ""Action_Data"": ""3010"" },
                { ""Id"": 70, ""Pathway_Id"": 1, ""Parent_Id"": 32, ""Pathway_Group_Id"": 21, ""Description"": ""Induction sign-off"", ""Action"": ""AuthorisationGroups"", ""Action_Data"": ""812"" },
                { ""Id"": 71, ""Pathway_Id"": 1, ""Parent_Id"": 32, ""Pathway_Group_Id"": 21, ""Description"": ""Supervisor sign-off"", ""Action"": ""Authorisations"", ""Action_Data"": ""10002"" },
                { ""Id"": 81, ""Pathway_Id"": 1, ""Parent_Id"": 33, ""Pathway_Group_Id"": 22, ""Description"": ""Licensing Guide"", ""Action"": ""NavigateNewWindowWithSSO"", ""Action_Data"": ""https://portal.example/licensing"" },
                { ""Id"": 82, ""Pathway_Id"": 1, ""Parent_Id"": 33, ""Pathway_Group_Id"": 22, ""Description"": ""Cellar Management"", ""Action"": ""Event"", ""Action_Data"": ""6002"" } ],
            ""Generic_Dependency"": [
                { ""Object_Id"": 32, ""Dependency_Generic_Configuration_Table_Id"": 87, ""Dependency_Value"": 31 },
                { ""Object_Id"": 62, ""Dependency_Generic_Configuration_Table_Id"": 112, ""Dependency_Value"": 61, ""Item_Type"": ""PathwayItem"", ""Item_Id"": 62 } ],
            ""Resources"": [
                { ""ResourceId"": 201, ""ResourceCategoryId"": 11, ""Description"": ""Kitchen Cleaning Guide"", ""FileName"": ""cleaning-guide.pdf"", ""ResourceType"": ""pdf"" },
                { ""ResourceId"": 206, ""ResourceCategoryId"": 13, ""Description"": ""Taking Orders"", ""FileName"": ""taking-orders.png"", ""ResourceType"": ""Image"" },
                { ""ResourceId"": 207, ""ResourceCategoryId"": 13, ""Description"": ""Table Settings"", ""FileName"": ""table-settings.png"", ""ResourceType"": ""Image"" } ],
            ""ResourceCategories"": [ { ""ResourceCategoryId"": 11, ""ParentCategoryId"": 0, ""Description"": ""Food Safety"" } ],
            ""ResourcesViewed"": [],
            ""ProductsUsed"": [
                { ""ProductId"": 101, ""CustomCourseId"": 0, ""Title"": ""Food Hygiene"", ""HTML5Live"": 1, ""Enabled"": true },
                { ""ProductId"": 102, ""CustomCourseId"": 0, ""Title"": ""Allergen Awareness"", ""HTML5Live"": 1, ""Enabled"": true },
                { ""ProductId"": 103, ""CustomCourseId"": 0, ""Title"": ""Licensing Law"", ""HTML5Live"": 0, ""Enabled"": false } ],
            ""ValidProducts"": [
                { ""MultiUserId"": 10002, ""ProductId"": 101, ""CurrentStatus"": ""Incomplete"", ""PercentageComplete"": 40 },
                { ""MultiUserId"": 10002, ""ProductId"": 102, ""CurrentStatus"": ""Not Started"", ""PercentageComplete"": 0 },
                { ""MultiUserId"": 10002, ""ProductId"": 103, ""CurrentStatus"": ""Not Started"", ""PercentageComplete"": 0 } ],
            ""EventCourseNames"": [ { ""EventCourseNamesId"": 6002, ""MultiId"": 5002, ""Description"": ""Customer Service Workshop"", ""CourseType"": ""Workshop"" } ],
            ""EventConfig"": [ { ""MultiUserId"": 10002, ""EventCourseNameId"": 6002, ""SiteId"": 0, ""PositionId"": 0, ""DivisionId"": 0 } ],
            ""EventCoursesPassed"": [ { ""MultiUserId"": 10002, ""EventCourseNamesId"": 6002 } ],
            ""AppraisalAssignView"": [ { ""AppraisalAssignId"": 2, ""AppraisalId"": 902, ""Title"": ""Probation Review"", ""AppraisalStatus"": ""Awaiting Employee"", ""AssignDate"": ""2024-06-01T09:00:00"", ""EmployeeMultiUserId"": 10002, ""EmployeeMultiId"": 5002, ""ManagerMultiUserId"": 10001 } ],
            ""Generic_SurveyAssign"": [ { ""SurveyAssignId"": 4010, ""SurveyId"": 3010, ""MultiUserId"": 10002, ""Title"": ""Front of House Survey"", ""Status"": ""Not Started"", ""LiveStartDate"": ""2024-01-01T00:00:00"", ""LiveEndDate"": ""2030-12-31T00:00:00"" } ],
            ""AuthorisationAssigns"": [ { ""Id"": 41, ""AuthorisationAssignId"": 41, ""Pathway_Group_Id"": 21, ""Authorisation_Group_Id"": 812, ""MultiUserId"": 10002, ""User_Id"": 10002, ""Forename"": ""Gail"", ""Surname"": ""Hart"", ""Name"": ""Front of House Team"", ""Pending_Name"": ""Front of House Team"", ""Status"": ""Awaiting authorisation"" } ]
        }";

        #region Opening a pathway

        /// <summary>
        /// The tile lists the pathways (Get_Pathway), a pathway its groups, a member's
        /// group its folders, and the folder whose dependency is not done is locked.
        /// </summary>
        [Fact]
        public void OpensAPathwayItsGroupsAndFoldersAndLocksADependentFolder()
        {
            // The using block disposes the harness even when an assertion throws partway through
            // the taps.
            using (AppHarness app = SignIn(s_Data))
            {
                app.TapTile("Career Pathway");
                app.WaitFor("(PathwayMenu)");
                // Kitchen Pathway is the second Pathway row, so waiting for it shows that the menu
                // lists more than the first pathway.
                app.WaitFor("Kitchen Pathway");

                app.Tap("Front of House Pathway");
                // Both groups of pathway 1 are expected, including group 22, which the user is not
                // a member of. Captions are matched in upper case, not as the Description is
                // stored.
                app.WaitFor("FRONT OF HOUSE TEAM");
                app.WaitFor("BAR SUPERVISOR");

                app.TapTile("FRONT OF HOUSE TEAM");
                // Service Basics is folder 31, which belongs to member group 21.
                app.WaitFor("SERVICE BASICS");
                app.TapTile("INDUCTION");
                // Induction is folder 32. The first Generic_Dependency row ties it to folder 31,
                // and ResourcesViewed is empty, so the lock message must show instead of the
                // folder.
                app.WaitFor("This item is dependent on you completing the Service Basics item");
            }
        }

        /// <summary>
        /// Configuration key 509 ("1" with one pathway: straight in;
        /// "2": the first pathway the user is a member of) opens the pathway's folders without the
        /// pathway menu; "2" with no membership tells the user, and the tile stays inert.
        /// </summary>
        [Theory]
        [InlineData("1", true, "SERVICE BASICS")]
        [InlineData("2", true, "SERVICE BASICS")]
        [InlineData("2", false, "No Pathway has been assigned to you")]
        public void Config509OpensThePathwayStraightIn(string value, bool member, string expected)
        {
            // The seed is parsed into a mutable JObject so that this case's rows can be added or
            // removed before sign-in.
            JObject o_Data = JObject.Parse(s_Data);
            ((JArray)o_Data["Generic_Configuration"]).Add(Config(509, value));
            // For value "1" the second pathway row is dropped, because the straight-in case needs
            // exactly one pathway.
            if (value == "1")
            {
                ((JArray)o_Data["Pathway"]).Last.Remove();
            }
            foreach (JObject o_Group in o_Data["Pathway_Group"])
            {
                // Only group 21 becomes a member, and only when member is true. Group 22 is always
                // set false, so the false cases leave the user in no group at all.
                o_Group["Is_Member"] = member && (int)o_Group["Id"] == 21;
            }

            // The edited object is serialised back to text because SignIn takes the seed as a JSON
            // string.
            using (AppHarness app = SignIn(o_Data.ToString()))
            {
                app.TapTile("Career Pathway");

                // The screen is checked straight after the tap, so the pathway menu must never
                // appear on the way to the folders or the message.
                Assert.DoesNotContain("(PathwayMenu)", app.Screen);
                app.WaitFor(expected);
                if (!member)
                {
                    // Dismisses the no-pathway message before the tile is tapped a second time.
                    app.Run("answer OK");
                    app.TapTile("Career Pathway");
                    app.WaitFor("(Menu)");
                    // After the second tap the main menu is still shown and the message is not
                    // raised again.
                    Assert.DoesNotContain("No Pathway has been assigned", app.Screen);
                }
            }
        }

        /// <summary>
        /// Opened straight in (key 509), a pathway of one group with one folder loads
        /// what its items' kinds need and opens the folder's pages.
        /// </summary>
        [Fact]
        public void Config509OpensTheOnlyFolderOfTheOnlyGroup()
        {
            // Builds a seed with one pathway, one group and one folder, so that key 509 has
            // nothing left to choose between.
            JObject o_Data = JObject.Parse(s_Data);
            ((JArray)o_Data["Generic_Configuration"]).Add(Config(509, "1"));
            ((JArray)o_Data["Pathway"]).Last.Remove();
            ((JArray)o_Data["Pathway_Group"]).Last.Remove();
            // Replaces the folder array with a new one holding only its first row, Service Basics
            // (folder 31).
            o_Data["Pathway_Folder"] = new JArray(o_Data["Pathway_Folder"].First);

            using (AppHarness app = SignIn(o_Data.ToString()))
            {
                app.TapTile("Career Pathway");

                // No folder tile is tapped; the folder's action page opens directly from the menu
                // tile.
                app.WaitFor("(PathwayAction)");
                app.WaitFor("Taking Orders");
                app.Tap("Table Settings");
                app.WaitFor("== Table Settings");
                // ResourcesViewed starts empty, so Single passes only if this one tap stored
                // exactly one view. The expected id 207 is the Table Settings item's Action_Data.
                Assert.Equal(207, (int)app.Service.Tables["ResourcesViewed"].Single()["ResourceId"]);
            }
        }

        /// <summary>
        /// With key 546 set, a user in exactly one of several groups sees that group's
        /// folders under its root folder; in none or several, "Your account hasn't been allocated
        /// correctly".
        /// </summary>
        [Theory]
        [InlineData(false, "WINE SERVICE")]
        [InlineData(true, "Your account hasn't been allocated correctly")]
        public void Config546NeedsExactlyOneGroup(bool bothGroups, string expected)
        {
            // Both configuration keys go to the user's company through Config, and the second
            // pathway is removed so that only pathway 1 remains.
            JObject o_Data = JObject.Parse(s_Data);
            ((JArray)o_Data["Generic_Configuration"]).Add(Config(509, "1"));
            ((JArray)o_Data["Generic_Configuration"]).Add(Config(546, "1"));
            ((JArray)o_Data["Pathway"]).Last.Remove();
            ((JArray)o_Data["Pathway_Folder"]).Add(JObject.Parse(@"{ ""Id"": 34, ""Pathway_Id"": 1, ""Parent_Id"": 31, ""Pathway_Group_Id"": 21, ""Description"": ""Wine Service"" }"));
            // Index 1 is group 22 (Bar Supervisor). When bothGroups is true the user belongs to
            // two groups, which key 546 is expected to refuse.
            o_Data["Pathway_Group"][1]["Is_Member"] = bothGroups;

            using (AppHarness app = SignIn(o_Data.ToString()))
            {
                app.TapTile("Career Pathway");

                // The expected text is either Wine Service, folder 34 added under root folder 31,
                // or the allocation error.
                app.WaitFor(expected);
                // Bar Management is folder 33 of group 22, and it must stay hidden in both cases.
                Assert.DoesNotContain("BAR MANAGEMENT", app.Screen);
            }
        }

        /// <summary>
        /// The pathway's progression (Get_Pathway_Progression) pops up over its
        /// folders when they are opened straight from the menu.
        /// </summary>
        [Fact]
        public void TheProgressionPopsUpOverTheFolders()
        {
            JObject o_Data = JObject.Parse(s_Data);
            ((JArray)o_Data["Generic_Configuration"]).Add(Config(509, "1"));
            ((JArray)o_Data["Pathway"]).Last.Remove();
            // The icon row's Id 1 is what the progression row names in its Icon_Id.
            o_Data["Pathway_Icon"] = JArray.Parse(@"[ { ""Id"": 1, ""Pathway_Id"": 1, ""CDN_Address"": ""pathway-front.png"" } ]");
            // The progression row's Object_Id 1 matches pathway Id 1, the only pathway left after
            // the removal above.
            o_Data["Pathway_Progression"] = JArray.Parse(@"[ { ""Object_Id"": 1, ""Generic_Configuration_Table_Id"": 108, ""Active"": true, ""Icon_Id"": 1, ""Title"": ""Welcome to Front of House"", ""Information"": ""Work through each area in turn."" } ]");

            using (AppHarness app = SignIn(o_Data.ToString()))
            {
                app.TapTile("Career Pathway");

                // The pop-up page must open over the folders, and then show the progression's
                // Information text.
                app.WaitFor("(CustomisedPopUp)");
                app.WaitFor("Work through each area in turn.");
            }
        }

        /// <summary>
        /// A folder whose items have categories opens the category menu, and a
        /// category the carousel of its items.
        /// </summary>
        [Fact]
        public void CategorisedItemsOpenTheCategoryMenu()
        {
            // Folder 35 is added to group 22 beside Bar Management.
            JObject o_Data = JObject.Parse(s_Data);
            ((JArray)o_Data["Pathway_Folder"]).Add(JObject.Parse(@"{ ""Id"": 35, ""Pathway_Id"": 1, ""Pathway_Group_Id"": 22, ""Description"": ""Cellar"" }"));
            // A single category, Id 5, on pathway 1.
            o_Data["Pathway_Category"] = JArray.Parse(@"[ { ""Id"": 5, ""Pathway_Id"": 1, ""Description"": ""Licensing"" } ]");
            // Tags both items of folder 33 (81 and 82) with category 5. The filtered tokens are
            // copied with ToList first, because ForEach is a List method.
            o_Data["Pathway_Item"].Where(w => (int)w["Parent_Id"] == 33).ToList().ForEach(f => f["Category_Id"] = 5);

            using (AppHarness app = SignIn(o_Data.ToString()))
            {
                app.TapTile("Career Pathway");
                app.Tap("Front of House Pathway");
                app.TapTile("BAR SUPERVISOR");
                app.TapTile("BAR MANAGEMENT");
                // The category's Description is expected on its tile in upper case.
                app.WaitFor("LICENSING");

                app.TapTile("LICENSING");
                app.WaitFor("(PathwayAction)");
                // Licensing Guide is item 81, one of the two items tagged with category 5.
                app.WaitFor("Licensing Guide");
            }
        }

        #endregion

        #region Pathway pages

        /// <summary>
        /// A resource opens and is marked viewed; once both of
        /// Service Basics are viewed, Induction opens (its dependency done).
        /// </summary>
        [Fact]
        public void ViewingTheResourcesOfAFolderUnlocksTheNextFolder()
        {
            // Signs in and taps through pathway 1 and group 21 into Service Basics.
            using (AppHarness app = OpenFolder(s_Data, "SERVICE BASICS"))
            {
                app.WaitFor("Taking Orders");

                app.Tap("Taking Orders");
                app.WaitFor("== Taking Orders");
                // Each back leaves the resource that was opened. The third back leaves the folder,
                // so the group's folder tiles are on screen again for the INDUCTION tap.
                app.Run("back");
                app.Tap("Table Settings");
                app.Run("back");
                app.Run("back");

                // The stored ids are sorted before the comparison, so the order in which the two
                // resources were viewed does not matter.
                Assert.Equal(new[] { 206, 207 }, app.Service.Tables["ResourcesViewed"].Select(r => (int)r["ResourceId"]).OrderBy(i => i));
                app.TapTile("INDUCTION");
                // Opening Induction now proves that folder 32's dependency on folder 31 counts as
                // done.
                app.WaitFor("Food Hygiene");
                // Food Hygiene's product row is Incomplete at 40 percent, which is the state this
                // test expects to show Resume.
                app.WaitFor("Resume");
            }
        }

        /// <summary>
        /// The Courses tab lists the pathway's courses with their status (the slip
        /// that listed none is mended); a course launches in the viewer through single sign-on, a
        /// course whose dependency is not done is locked, and one not on this platform says so.
        /// </summary>
        [Fact]
        public void CoursesLaunchAreLockedOrUnavailable()
        {
            // Starts on Induction's Courses tab, with both Service Basics resources already marked
            // as viewed.
            using (AppHarness app = OpenInduction(s_Data))
            {
                app.TapTile("Allergen Awareness");
                // Item 62 depends on item 61 through the second dependency row, and product 101
                // has not passed, so Allergen Awareness is locked.
                app.WaitFor("This item is dependent on you completing the Food Hygiene element");
                app.Run("answer OK");

                app.TapTile("Licensing Law");
                // Product 103 has HTML5Live 0 and Enabled false, and those are the values this
                // test expects to give the unavailable message.
                app.WaitFor("This course is not yet available on this platform.");
                app.Run("answer OK");

                app.TapTile("Food Hygiene");
                app.WaitFor("(CourseViewer)");
                // The last SsoTokens row is the token issued for this launch. The screen's web
                // line must carry exactly that token.
                JObject o_Token = app.Service.Tables["SsoTokens"].Last();
                Assert.Contains("web: https://course.coursehost.example/?SSO=" + (string)o_Token["Token"], app.Screen);
                // The token's key begins with the product id 101, the custom course id 0 and the
                // user id 10002, joined by tildes.
                Assert.StartsWith("101~0~10002~", (string)o_Token["Key"]);
            }
        }

        /// <summary>
        /// A passed course whose order index leaves a gap unlocks the course that depends on it,
        /// under the built-in status icons and under the brand's own.
        /// </summary>
        [Theory]
        [InlineData(false)]
        [InlineData(true)]
        public void APassedCourseUnlocksItsDependantWhateverItsIndex(bool bespoke)
        {
            JObject o_Data = JObject.Parse(s_Data);
            // Index 0 is product 101 (Food Hygiene), which is now marked as passed.
            o_Data["ValidProducts"][0]["CurrentStatus"] = "Pass";
            // Order_Index 5 places Food Hygiene after Allergen Awareness (2) and Licensing Law
            // (3), and no item holds 4. This puts the dependency out of order and leaves a gap.
            o_Data["Pathway_Item"].Single(w => (int)w["Id"] == 61)["Order_Index"] = 5;
            // Both Service Basics resources are seeded as viewed, so Induction is open without
            // viewing them first.
            o_Data["ResourcesViewed"] = JArray.Parse(@"[ { ""MultiUserId"": 10002, ""ResourceId"": 206 }, { ""MultiUserId"": 10002, ""ResourceId"": 207 } ]");

            using (AppHarness app = SignIn(o_Data.ToString()))
            {
                app.TapTile("Career Pathway");
                app.Tap("Front of House Pathway");
                ((Bravatec.Xamarin.Shell.DataManager)Bravatec.Xamarin.Forms.Menu.Menu.DataManager).Options.BespokeCourseStatusIcons = bespoke;
                app.TapTile("FRONT OF HOUSE TEAM");
                app.TapTile("INDUCTION");
                app.TapTile("Allergen Awareness");

                // Allergen Awareness must launch the course viewer instead of showing the
                // dependency message.
                app.WaitFor("(CourseViewer)");
            }
        }

        /// <summary>
        /// A passed custom course whose pathway item names it only by its id is listed and opens.
        /// </summary>
        [Fact]
        public void ACustomCourseMatchedByItsIdAloneOpens()
        {
            JObject o_Data = JObject.Parse(s_Data);
            ((JArray)o_Data["Pathway_Item"]).Add(JObject.Parse(@"{ ""Id"": 72, ""Pathway_Id"": 1, ""Parent_Id"": 32, ""Pathway_Group_Id"": 21, ""Description"": ""Till training"", ""Action"": ""Elearning"", ""Action_Data"": ""501"", ""Order_Index"": 4 }"));
            ((JArray)o_Data["ProductsUsed"]).Add(JObject.Parse(@"{ ""ProductId"": 0, ""CustomCourseId"": 501, ""Title"": ""Till Basics"", ""HTML5Live"": 0, ""Enabled"": false }"));
            // The custom course's status row is keyed by CustomCoursesId 501, the value the new
            // item 72 carries in its Action_Data. It is marked as passed at 100 percent.
            o_Data["ValidCustomCourses"] = JArray.Parse(@"[ { ""MultiUserId"": 10002, ""CustomCoursesId"": 501, ""CurrentStatus"": ""Pass"", ""PercentageComplete"": 100 } ]");

            using (AppHarness app = OpenInduction(o_Data.ToString()))
            {
                // The tile is found by the product's Title, Till Basics, not by the item's
                // Description, Till training.
                app.TapTile("Till Basics");

                // The product row added for 501 has HTML5Live 0 and Enabled false, and the
                // assertion expects the unavailable message for it.
                app.WaitFor("This course is not yet available on this platform.");
            }
        }

        /// <summary>
        /// A resource category lists its resources.
        /// </summary>
        [Fact]
        public void AResourceCategoryListsItsResources()
        {
            using (AppHarness app = OpenInduction(s_Data))
            {
                app.Tap("Resource Category");
                // Food Safety is item 64, and its Action_Data 11 is ResourceCategoryId 11.
                app.Tap("Food Safety");

                // Resource 201 is the only resource in category 11.
                app.WaitFor("Kitchen Cleaning Guide");
            }
        }

        /// <summary>
        /// An event opens its dates; one with no course scheduled says so.
        /// </summary>
        [Fact]
        public void EventsOpenTheirDatesOrSayNoneAreScheduled()
        {
            using (AppHarness app = OpenInduction(s_Data))
            {
                app.Tap("Event");
                // Wine Tasting points at event course 6009, which has no EventCourseNames row.
                app.Tap("Wine Tasting");
                app.WaitFor("No future events have been scheduled for this course at present");
                // Dismisses the message so the next event can be tapped.
                app.Run("answer OK");

                // Customer Service Workshop points at 6002, which has a course-name row and a
                // config row for the user.
                app.Tap("Customer Service Workshop");
                app.WaitFor("(EventDates)");
                app.Settle();
            }
        }

        /// <summary>
        /// An external link opens with a single sign-on token; an appraisal opens the
        /// appraisal and a survey the survey's page.
        /// </summary>
        [Fact]
        public void LinksAppraisalsAndSurveysOpen()
        {
            using (AppHarness app = OpenInduction(s_Data))
            {
                app.Tap("External Links");
                app.Tap("Staff Portal");
                // The link must carry the user's id, 10002, and an SSO parameter. The exact token
                // is checked below, once the screen has it.
                app.WaitFor("open uri: https://portal.example/staff?multiuserid=10002&SSO=");
                JObject o_Token = app.Service.Tables["SsoTokens"].Last();
                Assert.Contains("open uri: https://portal.example/staff?multiuserid=10002&SSO=" + (string)o_Token["Token"], app.Screen);

                app.Tap("Appraisals");
                // Probation Review's Action_Data 902 is the AppraisalId of the user's appraisal
                // assign.
                app.Tap("Probation Review");
                app.WaitFor("(AppraisalsContent)");
                // Back returns to the pathway page so that its Survey tab can be tapped.
                app.Run("back");

                app.Tap("Survey");
                // The survey item's Action_Data 3010 is the SurveyId of the user's survey assign.
                app.Tap("Front of House Survey");
                app.WaitFor("(SurveyInfo)");
                app.Settle();
            }
        }

        /// <summary>
        /// The member's assign of the group has the authorise control, which opens
        /// AuthoriseUser; Authorise authorises the assign, and the pathway page shows it authorised.
        /// </summary>
        [Fact]
        public void AuthorisesTheGroupsAssign()
        {
            using (AppHarness app = OpenInduction(s_Data))
            {
                app.Tap("Authorisations");
                // Assign 41 is listed with the forename, surname and status from the group's
                // l_PathwayAssigns row.
                app.WaitFor("Gail Hart - Awaiting authorisation");
                app.WaitFor("Authorisation Unavailable");

                // The arrow_down.png control is what opens AuthoriseUser.
                app.Tap("arrow_down.png");
                app.WaitFor("(AuthoriseUser)");
                app.WaitFor("Front of House Team");
                app.Tap("Authorise");

                app.WaitFor("Gail Hart - Authorised");
                // The seed has exactly one AuthorisationAssigns row, so Single reads back the row
                // whose Status the Authorise tap changed.
                Assert.Equal("Authorised", (string)app.Service.Tables["AuthorisationAssigns"].Single()["Status"]);
            }
        }

        /// <summary>
        /// In a group the user is not a member of, evidence and
        /// events are refused.
        /// </summary>
        [Fact]
        public void ANonMembersGroupRefusesItsItems()
        {
            using (AppHarness app = SignIn(s_Data))
            {
                app.TapTile("Career Pathway");
                app.Tap("Front of House Pathway");
                // Bar Supervisor is group 22, and Is_Member is false for it.
                app.TapTile("BAR SUPERVISOR");

                // Licensing Guide is item 81, an evidence link in group 22.
                app.Tap("Licensing Guide");
                app.WaitFor("You must be assigned this section before accessing this evidence");
                app.Run("answer OK");
                app.Tap("Event");
                // Cellar Management uses event course 6002, which exists for the user, so the
                // refusal here rests on group membership alone.
                app.Tap("Cellar Management");
                app.WaitFor("You must be assigned this section before accessing this event");
            }
        }

        /// <summary>
        /// With a brand that congratulates, finishing the folder's items shows the
        /// congratulations and records the group as completed (Create_Generic_Link).
        /// </summary>
        [Fact]
        public void FinishingAStageIsCongratulated()
        {
            // The harness is built directly, without SignIn, because the brand has to be swapped
            // in before anyone signs in.
            using (AppHarness app = new AppHarness(s_Data))
            {
                // Logout runs on the main thread and shows CongratsBrand's first page, where the
                // sign-in then happens.
                Device.BeginInvokeOnMainThread(() => BaseMenuData.Logout(new CongratsBrand()));
                app.Run("show");
                // The gail account maps to MultiUserId 10002, the same user the rest of the seed
                // describes.
                app.SignIn("gail", "gailpass");
                app.TapTile("Career Pathway");
                app.Tap("Front of House Pathway");
                app.TapTile("FRONT OF HOUSE TEAM");
                app.TapTile("SERVICE BASICS");

                app.Tap("Taking Orders");
                app.Run("back");
                // After only one of the two resources, the folder is not finished, so no
                // congratulations may show yet.
                Assert.DoesNotContain("Congratulations", app.Screen);
                app.Tap("Table Settings");
                app.Run("back");

                // The message is built from the group's Description and the pathway's Description.
                // Because the pathway's name already ends in Pathway, the word appears twice.
                app.WaitFor("Congratulations for completing the Front of House Team phase of the Front of House Pathway pathway!");
                // GenericLink is expected to hold exactly one row, with the completed group 21 as
                // its Object_Id and the user 10002 as its Link_Id.
                JObject o_Link = app.Service.Tables["GenericLink"].Single();
                Assert.Equal(21, (int)o_Link["Object_Id"]);
                Assert.Equal(458, (int)o_Link["Generic_Configuration_Key_Id"]);
                Assert.Equal(10002, (int)o_Link["Link_Id"]);
            }
        }

        #endregion

        #region Helpers

        /// <summary>
        /// Signs in as guestuser, whose seed row maps to MultiUserId 10002. The caller owns the
        /// returned harness and must dispose of it.
        /// </summary>
        private static AppHarness SignIn(string data)
        {
            AppHarness app = new AppHarness(data);
            app.SignIn("guestuser", "gupass");
            return app;
        }

        /// <summary>
        /// Opens the named folder of group 21 in pathway 1. It only works for folders that are
        /// unlocked in the given data.
        /// </summary>
        private static AppHarness OpenFolder(string data, string folder)
        {
            AppHarness app = SignIn(data);
            app.TapTile("Career Pathway");
            app.Tap("Front of House Pathway");
            app.TapTile("FRONT OF HOUSE TEAM");
            app.TapTile(folder);
            return app;
        }

        /// <summary>Service Basics done, then Induction open on its first tab (Courses).</summary>
        private static AppHarness OpenInduction(string data)
        {
            // The data is parsed again so that the caller's string stays unchanged.
            JObject o_Data = JObject.Parse(data);
            // Marks both Service Basics resources (206 and 207) as viewed, which satisfies
            // Induction's dependency on folder 31.
            o_Data["ResourcesViewed"] = JArray.Parse(@"[ { ""MultiUserId"": 10002, ""ResourceId"": 206 }, { ""MultiUserId"": 10002, ""ResourceId"": 207 } ]");
            AppHarness app = OpenFolder(o_Data.ToString(), "INDUCTION");
            // Returns only once the Courses tab lists its first course.
            app.WaitFor("Food Hygiene");
            return app;
        }

        private static JObject Config(int key, string value)
        {
            // The Id of 100 plus the key keeps the row clear of the seed's own Id 1; for key 509
            // it gives 609. Parent_Id 5002 is the user's MultiId, the same as in the seed's
            // existing configuration row.
            return new JObject { ["Id"] = 100 + key, ["Generic_Configuration_Table_Id"] = 1, ["Generic_Configuration_Key_Id"] = key, ["Parent_Id"] = 5002, ["Value"] = value };
        }

        #endregion
    }
}
