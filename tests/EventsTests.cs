/*
 * Drives the app through AppHarness screen commands to check the Events, Trainer and Chunks
 * features reached from the guest menu, against a service whose tables are seeded from s_Data.
 * Each test builds its own harness in a using block and edits app.Service.Tables under a lock
 * before or during the run. It then steers the screen with Run commands such as tap, type, pick,
 * answer and back, aimed at item numbers found by Item, Tile and Numbers. Until waits for the
 * screen to change before the asserts, which read both app.Screen and the rows the app wrote back
 * to the service tables.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Threading.Tasks;
using Bravatec.Xamarin.Shell.Menu;
using Newtonsoft.Json.Linq;
using Xamarin.Forms;
using Xamarin.Forms.Internals;
using Xunit;

namespace GarteNo.Tests
{
    /// <summary>
    /// Events, bookings, the trainer register and chunks, from the guest menu's Events and Trainer tiles
    /// (and the Chunks page as the menu opens it).
    /// </summary>
    public class EventsTests
    {
        /// <summary>
        /// Seed tables keyed by the service table names. The guest is MultiUserId 30002 of company
        /// 8002 at site 80. Ben and Cara are the guest's staff through Hierarchy and sit at site
        /// 81, whose ExternalReference QK1 also marks events 1001 and 1005. Ann (site 80) and Dan
        /// (site 0) have Admin 1. Event 1004 has one place, taken by booking 92, and booking 91
        /// puts the guest on 1001. Courses 101 and 102 have 2030 dates, chunk 103 only a 2020 one.
        /// The empty tables are there for the app to write into.
        /// </summary>
        private const string s_Data = @"{
            ""Users"": [ { ""Username"": ""guestuser"", ""Password"": ""gupass"", ""MultiUserId"": 30002, ""SingleId"": 0 } ],
            ""MultiUser"": [
                { ""MultiUserId"": 30002, ""MultiId"": 8002, ""Firstname"": ""Guest"", ""Surname"": ""User"", ""Email"": ""guest@example.com"", ""Admin"": 0, ""SiteId"": 80 },
                { ""MultiUserId"": 30010, ""MultiId"": 8002, ""Firstname"": ""Ann"", ""Surname"": ""Baker"", ""Email"": ""ann@example.com"", ""Admin"": 1, ""SiteId"": 80 },
                { ""MultiUserId"": 30011, ""MultiId"": 8002, ""Firstname"": ""Ben"", ""Surname"": ""Cole"", ""Email"": """", ""Admin"": 0, ""PositionId"": 1, ""SiteId"": 81 },
                { ""MultiUserId"": 30012, ""MultiId"": 8002, ""Firstname"": ""Cara"", ""Surname"": ""Dale"", ""Email"": """", ""Admin"": 0, ""PositionId"": 1, ""SiteId"": 81 },
                { ""MultiUserId"": 30013, ""MultiId"": 8002, ""Firstname"": ""Dan"", ""Surname"": ""Ellis"", ""Email"": ""dan@example.com"", ""Admin"": 1, ""SiteId"": 0 }
            ],
            ""Hierarchy"": [
                { ""ParentMultiUserId"": 30002, ""MultiUserId"": 30011, ""Firstname"": ""Ben"", ""Surname"": ""Cole"", ""Position"": ""Cook"" },
                { ""ParentMultiUserId"": 30002, ""MultiUserId"": 30012, ""Firstname"": ""Cara"", ""Surname"": ""Dale"", ""Position"": ""Cook"" }
            ],
            ""Position"": [ { ""PositionId"": 1, ""Description"": ""Cook"" } ],
            ""Sites"": [ { ""SiteId"": 81, ""SiteName"": ""Quay Kitchen"", ""MultiId"": 8002, ""ExternalReference"": ""QK1"" } ],
            ""Generic_Configuration"": [
                { ""Id"": 1, ""Generic_Configuration_Table_Id"": 1, ""Generic_Configuration_Key_Id"": 215, ""Parent_Id"": 8002, ""Value"": ""1"" },
                { ""Id"": 2, ""Generic_Configuration_Table_Id"": 1, ""Generic_Configuration_Key_Id"": 769, ""Parent_Id"": 8002, ""Value"": ""1"" },
                { ""Id"": 3, ""Generic_Configuration_Table_Id"": 107, ""Generic_Configuration_Key_Id"": 768, ""Parent_Id"": 0, ""Value"": ""Sickness"" },
                { ""Id"": 4, ""Generic_Configuration_Table_Id"": 107, ""Generic_Configuration_Key_Id"": 768, ""Parent_Id"": 0, ""Value"": ""Annual leave"" }
            ],
            ""EventTrainer"": [ { ""EventTrainerId"": 7, ""MultiId"": 8002, ""MultiUserId"": 30002 } ],
            ""EventCourseNames"": [
                { ""EventCourseNamesId"": 101, ""MultiId"": 8002, ""Description"": ""Fire Marshal Training"", ""CourseType"": ""Course"", ""What_To_Expect"": ""<p>A drill.</p>"", ""DisplayOrder"": 2 },
                { ""EventCourseNamesId"": 102, ""MultiId"": 8002, ""Description"": ""Allergen Awareness"", ""CourseType"": ""Course"", ""DisplayOrder"": 1 },
                { ""EventCourseNamesId"": 103, ""MultiId"": 8002, ""Description"": ""Barista Basics"", ""CourseType"": ""Chunk"" }
            ],
            ""Events"": [
                { ""EventCourseId"": 1001, ""EventCourseNamesId"": 101, ""CourseName"": ""Fire Marshal Training"", ""MultiId"": 8002, ""EventDate"": ""2030-03-10T09:00:00"", ""EventVenueId"": 1, ""VenueName"": ""Quay Kitchen"", ""Town"": ""Whitby"", ""Postcode"": ""YO1 1AA"", ""Organiser"": ""Dan Ellis"", ""EventOrganiser"": 30013, ""MaxAttendees"": 10, ""ExternalReference"": ""QK1"" },
                { ""EventCourseId"": 1002, ""EventCourseNamesId"": 101, ""CourseName"": ""Fire Marshal Training"", ""MultiId"": 8002, ""EventDate"": ""2030-04-14T09:00:00"", ""EventVenueId"": 1, ""VenueName"": ""Quay Kitchen"", ""Town"": ""Whitby"", ""Postcode"": ""YO1 1AA"", ""Organiser"": ""Dan Ellis"", ""EventOrganiser"": 30013, ""MaxAttendees"": 10 },
                { ""EventCourseId"": 1003, ""EventCourseNamesId"": 101, ""CourseName"": ""Fire Marshal Training"", ""MultiId"": 8002, ""EventDate"": ""2030-05-01T13:00:00"", ""EventVenueId"": 2, ""VenueName"": ""Pier Bar"", ""Town"": ""Whitby"", ""Postcode"": ""YO2 2BB"", ""Organiser"": ""Dan Ellis"", ""EventOrganiser"": 30013, ""MaxAttendees"": 10 },
                { ""EventCourseId"": 1004, ""EventCourseNamesId"": 102, ""CourseName"": ""Allergen Awareness"", ""MultiId"": 8002, ""EventDate"": ""2030-02-01T09:00:00"", ""EventVenueId"": 1, ""VenueName"": ""Quay Kitchen"", ""Town"": ""Whitby"", ""Postcode"": ""YO1 1AA"", ""Organiser"": ""Dan Ellis"", ""EventOrganiser"": 30013, ""MaxAttendees"": 1 },
                { ""EventCourseId"": 1005, ""EventCourseNamesId"": 103, ""CourseName"": ""Barista Basics"", ""MultiId"": 8002, ""EventDate"": ""2020-01-06T09:00:00"", ""EventVenueId"": 1, ""VenueName"": ""Quay Kitchen"", ""Town"": ""Whitby"", ""Postcode"": ""YO1 1AA"", ""ExternalReference"": ""QK1"" }
            ],
            ""Locations"": [
                { ""Postcode"": ""YO1 1AA"", ""Latitude"": 54.48, ""Longitude"": -0.62, ""Altitude"": 0 },
                { ""Postcode"": ""YO2 2BB"", ""Latitude"": 54.49, ""Longitude"": -0.61, ""Altitude"": 0 }
            ],
            ""EventBooking"": [
                { ""EventBookingId"": 91, ""EventCourseId"": 1001, ""MultiUserId"": 30002, ""BookingDate"": ""2026-01-01T09:00:00"", ""AttendanceConfirmed"": 1 },
                { ""EventBookingId"": 92, ""EventCourseId"": 1004, ""MultiUserId"": 30011, ""BookingDate"": ""2026-01-01T09:00:00"", ""AttendanceConfirmed"": 1 }
            ],
            ""EventPendingBooking"": [],
            ""Documents"": [],
            ""Messages"": [],
            ""Mail"": []
        }";

        #region Events list and documents
        /// <summary>
        /// The Events tile lists the company's course names by display order, then name; the search
        /// filters them.
        /// </summary>
        [Fact]
        public void EventsListsTheCourseNamesInOrderAndSearches()
        {
            // A new harness built from s_Data for each block keeps one test's table edits out of
            // the next.
            using (AppHarness app = new AppHarness(s_Data))
            {
                OpenEvents(app);

                // Item numbers are compared to check the order the rows appear in: Allergen
                // Awareness has DisplayOrder 1 and Fire Marshal Training has 2.
                Assert.True(app.Item("row: Allergen Awareness") < app.Item("row: Fire Marshal Training"));
                // Barista Basics has no DisplayOrder and comes after both ordered course names.
                Assert.True(app.Item("row: Fire Marshal Training") < app.Item("row: Barista Basics"));

                // Typing upper-case FIRE into item 1 still keeps Fire Marshal Training, so the
                // match does not depend on case.
                app.Run("type 1 FIRE");

                // The row shows the course's CourseType after a bar.
                Assert.Contains("row: Fire Marshal Training | Course", app.Screen);
                Assert.DoesNotContain("row: Allergen Awareness", app.Screen);
                Assert.DoesNotContain("row: Barista Basics", app.Screen);
            }
        }

        /// <summary>
        /// A company with no course names shows "No Events"; the application 1078 shows only the
        /// "coming soon" image and asks the service nothing.
        /// </summary>
        [Fact]
        public void EventsShowsNoEventsOrComingSoon()
        {
            using (AppHarness app = new AppHarness(s_Data))
            {
                // Clearing the course names leaves company 8002 with nothing to list.
                lock (app.Service.Tables)
                {
                    app.Service.Tables["EventCourseNames"].Clear();
                }
                OpenEvents(app);

                Assert.Contains("No Events", app.Screen);
            }

            using (AppHarness app = new AppHarness(s_Data))
            {
                // Logging out with ComingSoonOptions switches the shell to application 1078; it is
                // queued on the main thread, and the show command then takes the screen it leads
                // to.
                Device.BeginInvokeOnMainThread(() => BaseMenuData.Logout(new ComingSoonOptions()));
                app.Run("show");
                lock (app.Service.Tables)
                {
                    // A second login mapped to the guest's MultiUserId 30002, so the signed-in
                    // user has the same company and course names as the guest.
                    app.Service.Tables["Users"].Add(JObject.Parse(@"{ ""Username"": ""cara"", ""Password"": ""carapass"", ""MultiUserId"": 30002 }"));
                }
                SignIn(app, "cara", "carapass");
                app.Run("tap " + app.Tile("Events"));

                Assert.Contains("== Course Bookings (Events) ==", app.Screen);
                Assert.Contains("image: Bravatec.Xamarin.Shell.Images.coming_soon1.png", app.Screen);
                // With no Search entry the page holds no list, only the image.
                Assert.DoesNotContain("entry \"Search\"", app.Screen);
            }
        }

        /// <summary>
        /// A course name's documents open from its icon; with ten or more the chooser's tenth entry
        /// opens the tenth document (not the first, as matching on the entry's first digit did).
        /// </summary>
        [Fact]
        public void EventDocumentsOpenTheChosenDocument()
        {
            using (AppHarness app = new AppHarness(s_Data))
            {
                lock (app.Service.Tables)
                {
                    // Eleven documents on course 101 take the chooser past nine entries, so
                    // entries 10 and 11 have two digits.
                    for (int i = 1; i <= 11; i++)
                    {
                        // ItemId 101 ties each document to Fire Marshal Training; DocumentId and
                        // the number in FileName are both i, so the opened URI shows which
                        // document was chosen.
                        app.Service.Tables["Documents"].Add(JObject.Parse(@"{ ""DocumentId"": " + i + @", ""DocumentType"": ""EventCourseName"", ""ItemId"": 101, ""MultiUserId"": -1, ""FileName"": ""sheet" + i + @".pdf"" }"));
                    }
                }
                OpenEvents(app);

                // Tapping the row's icon opens the action sheet listing the documents.
                app.Run("tap " + app.Item("row tap:"));
                Assert.Contains("-- action sheet: Choose --", app.Screen);
                app.Run("answer 10). PDF Document");

                // The URI appears only after the choice is handled, so the test waits for it.
                app.Until(s => s.Contains("open uri:"));
                // The path joins DocumentId and FileName with an underscore: the tenth document
                // gives 10_sheet10.pdf.
                Assert.Contains("open uri: " + app.Service.Address + "/files/documents/10_sheet10.pdf", app.Screen);
            }
        }
        #endregion

        #region Dates, map and directions
        /// <summary>
        /// A course's dates from today on, each venue's pin on the map (two venues, two pins); a
        /// course with only past dates shows "No dates"; no venue found on the map shows "Map Unavailable".
        /// </summary>
        [Fact]
        public void EventDatesListTheDatesAndPinTheVenues()
        {
            using (AppHarness app = new AppHarness(s_Data))
            {
                OpenEvents(app);
                // Waiting for the first 2030 date ensures the dates page has loaded before
                // asserting.
                OpenRow(app, "Fire Marshal Training", "row: Sun 10 Mar 2030");

                // A date reads as day name, day, month and year, then the town and a 12-hour time:
                // 2030-03-10T09:00:00 becomes Sun 10 Mar 2030 | Whitby - 09:00 AM.
                Assert.Contains("row: Sun 10 Mar 2030 | Whitby - 09:00 AM", app.Screen);
                Assert.Contains("row: Sun 14 Apr 2030", app.Screen);
                Assert.Contains("row: Wed 1 May 2030", app.Screen);
                app.Run("tap " + app.Item("Map View"));
                // Counting lines holding "] pin: " counts pins: events 1001 and 1002 share venue 1
                // and 1003 is at venue 2, so three dates give two pins.
                Assert.Equal(2, app.Screen.Split('\n').Count(l => l.Contains("] pin: ")));
                Assert.Contains("pin: Pier Bar", app.Screen);
                Assert.DoesNotContain("Map Unavailable", app.Screen);

                app.Run("back");
                // Barista Basics has only event 1005 from 2020, so no date from today on is left
                // to list.
                OpenRow(app, "Barista Basics", "No dates");
                Assert.Contains("No dates", app.Screen);
            }

            using (AppHarness app = new AppHarness(s_Data))
            {
                lock (app.Service.Tables)
                {
                    // Without Locations neither postcode has coordinates, so no venue can be
                    // placed on the map.
                    app.Service.Tables["Locations"].Clear();
                }
                OpenEvents(app);
                OpenRow(app, "Fire Marshal Training", "row: Sun 10 Mar 2030");
                app.Run("tap " + app.Item("Map View"));

                Assert.Contains("Map Unavailable", app.Screen);
                Assert.DoesNotContain("] pin: ", app.Screen);
            }
        }

        /// <summary>
        /// A venue's pin offers its dates, then Directions opens the maps app at the venue; on
        /// a platform other than Android and iOS the pin says directions are not supported.
        /// </summary>
        [Fact]
        public void EventPinGivesDirectionsToTheVenue()
        {
            using (AppHarness app = new AppHarness(s_Data))
            {
                OpenEvents(app);
                OpenRow(app, "Fire Marshal Training", "row: Sun 10 Mar 2030");
                app.Run("tap " + app.Item("Map View"));

                // The Quay Kitchen pin carries both venue 1 dates, 10 March and 14 April, so the
                // app asks which one.
                app.Run("tap " + app.Item("pin: Quay Kitchen"));
                Assert.Contains("-- action sheet: Choose a date for the Event --", app.Screen);
                // The sheet names dates in long form, Sunday, 14 April 2030, unlike the short form
                // on the rows.
                app.Run("answer Sunday, 14 April 2030");
                app.Run("answer Directions");

                // The destination is the latitude and longitude of Quay Kitchen's postcode YO1 1AA
                // in Locations, 54.48 and -0.62.
                Assert.Contains("open uri: https://maps.google.com/?daddr=54.48,-0.62", app.Screen);

                // Device.PlatformServices is static, so the swapped platform applies to the whole
                // app until it is put back.
                IPlatformServices ips_Phone = Device.PlatformServices;
                Device.PlatformServices = new OtherPlatform(ips_Phone);
                try
                {
                    // Under the other platform the Pier Bar pin gives the notice checked below.
                    app.Run("tap " + app.Item("pin: Pier Bar"));
                }
                finally
                {
                    // Restoring in finally keeps the real platform for the asserts and later tests
                    // even if the tap throws.
                    Device.PlatformServices = ips_Phone;
                }

                Assert.Contains("-- alert: Notice --", app.Screen);
                Assert.Contains("Directions are currently not supported on your platform.", app.Screen);
            }
        }
        #endregion

        #region Requests and bookings
        /// <summary>
        /// In the "pending system only" setting: Request Place lists the managers at the user's site; the
        /// request is stored for the chosen manager, who gets a message and an e-mail (after a refused send has
        /// said so and let it be sent again); with no manager the page says so and can't be sent.
        /// </summary>
        [Fact]
        public void RequestPlaceGoesToTheLineManager()
        {
            using (AppHarness app = new AppHarness(s_Data))
            {
                // The setting goes in before sign-in, ahead of opening Events.
                PendingConfig(app, "Pending System Only");
                OpenEvents(app);
                OpenRow(app, "Fire Marshal Training", "row: Sun 10 Mar 2030");
                // 14 April (event 1002) is used because the guest's booking 91 on 10 March makes
                // that date offer Cancel Booking.
                OpenRow(app, "Sun 14 Apr 2030", "Request Place");

                app.Run("tap " + app.Item("button \"Request Place\""));
                // Ann Baker is picked: she has Admin 1 and the guest's site 80, while Dan, also
                // Admin 1, is at site 0.
                app.Run("pick " + app.Item("picker") + " Ann Baker");
                JObject[] oa_Sessions;
                lock (app.Service.Tables)
                {
                    // Taking and clearing the sessions makes the first Submit fail as an expired
                    // session; the saved rows are put back so the second Submit goes through.
                    oa_Sessions = app.Service.Tables["Sessions"].ToArray();
                    app.Service.Tables["Sessions"].Clear();
                }
                app.Run("tap " + app.Item("Submit"));
                app.Until(s => s.Contains("-- alert: Oops --"));
                app.Run("answer OK");
                lock (app.Service.Tables)
                {
                    app.Service.Tables["Sessions"].AddRange(oa_Sessions);
                }
                // The second Submit on the same page sends the request again without re-entering
                // the manager.
                app.Run("tap " + app.Item("Submit"));
                app.Until(s => s.Contains("-- alert: Request sent --"));

                Assert.Contains("Your request has gone to your line manager", app.Screen);
                // Single proves only the retried send stored a request, not the refused one.
                JObject o_Request = app.Service.Tables["EventPendingBooking"].Single();
                Assert.Equal(1002, (int)o_Request["EventCourseId"]);
                Assert.Equal(30002, (int)o_Request["MultiUserId"]);
                Assert.Equal(30010, (int)o_Request["ManagerMultiUserId"]);
                Assert.Equal(30010, (int)app.Service.Tables["Messages"].Last()["MultiUserId"]);
                // The mail row is waited for on its own, since it can arrive after the alert.
                app.Until(s => app.Service.Tables["Mail"].Count > 0);
                // To_Addresses is Ann's Email from MultiUser.
                Assert.Equal("ann@example.com", (string)app.Service.Tables["Mail"].Single()["To_Addresses"]);
            }

            using (AppHarness app = new AppHarness(s_Data))
            {
                PendingConfig(app, "Pending System Only");
                lock (app.Service.Tables)
                {
                    // Removing every Admin 1 row drops Ann and Dan, the only managers in the data.
                    app.Service.Tables["MultiUser"].RemoveAll(r => (int)r["Admin"] == 1);
                }
                OpenEvents(app);
                OpenRow(app, "Fire Marshal Training", "row: Sun 10 Mar 2030");
                OpenRow(app, "Sun 14 Apr 2030", "Request Place");
                app.Run("tap " + app.Item("button \"Request Place\""));

                Assert.Contains("No Manager is available", app.Screen);
                Assert.Contains("button \"Submit\" (disabled)", app.Screen);
            }
        }

        /// <summary>
        /// From the booking form: the manager found by search gets the request and its message.
        /// </summary>
        [Fact]
        public void RequestPlaceMessagesTheManagerFoundBySearch()
        {
            using (AppHarness app = new AppHarness(s_Data))
            {
                PendingConfig(app, "Pending System With Booking Form");
                OpenEvents(app);
                OpenRow(app, "Fire Marshal Training", "row: Sun 10 Mar 2030");
                OpenRow(app, "Sun 14 Apr 2030", "Request Place");

                app.Run("tap " + app.Item("button \"Request Place\""));
                // The search finds Dan though his SiteId 0 differs from the guest's 80, so this
                // form's search is not limited to the user's site.
                app.Run("type " + app.Item("Search Manager") + " Dan");
                app.Until(s => s.Contains("row: Dan Ellis"));
                app.Run("tap " + app.Item("row: Dan Ellis"));
                app.Run("tap " + app.Item("Submit"));
                app.Until(s => s.Contains("-- alert: Request sent --"));

                // The request and the message both go to 30013, the Dan Ellis row tapped in the
                // search results.
                Assert.Equal(30013, (int)app.Service.Tables["EventPendingBooking"].Single()["ManagerMultiUserId"]);
                Assert.Equal(30013, (int)app.Service.Tables["Messages"].Last()["MultiUserId"]);
            }
        }

        /// <summary>
        /// A manager books one of their staff (attendance confirmed) and the staff member gets
        /// a message; a staff member already booked on the date is "Double Booked", a full event "Fully
        /// Booked", and a booking the service refuses "Oops", with nothing stored.
        /// </summary>
        [Theory]
        [InlineData("Fire Marshal Training", "Sun 14 Apr 2030", "Cara Dale", "Request sent")]
        [InlineData("Fire Marshal Training", "Sun 14 Apr 2030", "Cara Dale", "Oops")]
        [InlineData("Fire Marshal Training", "Sun 14 Apr 2030", "Ben Cole", "Double Booked")]
        [InlineData("Allergen Awareness", "Fri 1 Feb 2030", "Cara Dale", "Fully Booked")]
        public void BookStaffBooksAStaffMember(string course, string date, string staff, string alert)
        {
            using (AppHarness app = new AppHarness(s_Data))
            {
                // This setting shows the Book Staff button the guest uses as manager of Ben and
                // Cara through Hierarchy.
                PendingConfig(app, "Pending System With Booking Form And Book Staff Button");
                lock (app.Service.Tables)
                {
                    // Booking 93 puts Ben on event 1002, so booking him on 14 April gives Double
                    // Booked; Cara has no booking there.
                    app.Service.Tables["EventBooking"].Add(JObject.Parse(@"{ ""EventBookingId"": 93, ""EventCourseId"": 1002, ""MultiUserId"": 30011 }"));
                }
                OpenEvents(app);
                OpenRow(app, course, "row: " + date);
                OpenRow(app, date, "Book Staff");

                app.Run("tap " + app.Item("button \"Book Staff\""));
                // The first three letters are enough for the search: Car for Cara Dale and Ben for
                // Ben Cole.
                app.Run("type " + app.Item("Search Staff") + " " + staff.Substring(0, 3));
                app.Until(s => s.Contains("row: " + staff));
                app.Run("tap " + app.Item("row: " + staff));
                if (alert == "Oops")
                {
                    lock (app.Service.Tables)
                    {
                        // Clearing Sessions just before Submit makes the service refuse the
                        // booking, which the app reports as Oops.
                        app.Service.Tables["Sessions"].Clear();
                    }
                }
                app.Run("tap " + app.Item("Submit"));
                // Any alert ends the wait, since each case ends in a different one.
                app.Until(s => s.Contains("-- alert: "));

                Assert.Contains("-- alert: " + alert + " --", app.Screen);
                if (alert == "Request sent")
                {
                    Assert.Contains("This booking has been made, and the staff member has been notified", app.Screen);
                    JObject o_Booking = app.Service.Tables["EventBooking"].Last();
                    Assert.Equal(1002, (int)o_Booking["EventCourseId"]);
                    Assert.Equal(30012, (int)o_Booking["MultiUserId"]);
                    Assert.Equal(1, (int)o_Booking["AttendanceConfirmed"]);
                    Assert.Equal(30012, (int)app.Service.Tables["Messages"].Last()["MultiUserId"]);
                }
                else
                {
                    // The three bookings are 91, 92 and the seeded 93: a refused, double or full
                    // booking adds none. Fully Booked comes from event 1004, whose single place
                    // booking 92 already holds.
                    Assert.Equal(3, app.Service.Tables["EventBooking"].Count);
                    // No message is stored when no booking was made.
                    Assert.Empty(app.Service.Tables["Messages"]);
                }
            }
        }

        /// <summary>
        /// The reason given is stored on the user's booking, and the date then offers a place
        /// again (its places count the bookings not cancelled); an empty reason is sent as it is.
        /// </summary>
        [Theory]
        [InlineData("Shift clash", "Shift clash")]
        [InlineData(null, "")]
        public void CancelBookingStoresTheReason(string reason, string stored)
        {
            using (AppHarness app = new AppHarness(s_Data))
            {
                OpenEvents(app);
                OpenRow(app, "Fire Marshal Training", "row: Sun 10 Mar 2030");
                // The guest's booking 91 on event 1001 is what makes 10 March offer Cancel
                // Booking.
                OpenRow(app, "Sun 10 Mar 2030", "Cancel Booking");
                // Event 1001 holds ten places and booking 91 takes one, so 9 of 10 are available.
                Assert.Contains("9 of 10 available", app.Screen);

                app.Run("tap " + app.Item("Cancel Booking"));
                // With a null reason nothing is typed, so the editor's empty text is what gets
                // stored.
                if (reason != null)
                {
                    app.Run("type " + app.Item("editor") + " " + reason);
                }
                app.Run("tap " + app.Item("Submit Reason"));
                app.Until(s => s.Contains("-- alert: Notice --"));
                app.Run("answer OK");

                // Answering the notice returns to the menu, so Events is opened again below to see
                // the new count.
                Assert.Contains("(Menu)", app.Screen);
                // First is booking 91, the guest's booking on event 1001.
                Assert.Equal(stored, (string)app.Service.Tables["EventBooking"].First()["NotAttendingReason"]);
                app.Run("tap " + app.Tile("Events"));
                app.Until(s => s.Contains("] row: "));
                OpenRow(app, "Fire Marshal Training", "row: Sun 10 Mar 2030");
                // Once booking 91 carries a reason it no longer counts, so the places return to 10
                // of 10.
                OpenRow(app, "Sun 10 Mar 2030", "10 of 10 available");
                Assert.Contains("10 of 10 available", app.Screen);
            }
        }

        /// <summary>
        /// A reason the service refuses (the session has expired) is not reported as submitted.
        /// </summary>
        [Fact]
        public void CancelBookingRefusedIsNotReportedAsDone()
        {
            using (AppHarness app = new AppHarness(s_Data))
            {
                OpenEvents(app);
                OpenRow(app, "Fire Marshal Training", "row: Sun 10 Mar 2030");
                OpenRow(app, "Sun 10 Mar 2030", "Cancel Booking");
                app.Run("tap " + app.Item("Cancel Booking"));
                // Sessions are cleared after the cancel page opens, so only Submit Reason meets
                // the expired session.
                lock (app.Service.Tables)
                {
                    app.Service.Tables["Sessions"].Clear();
                }
                app.Run("tap " + app.Item("Submit Reason"));
                // The Oops... alert is the refused path; the success text must not appear
                // alongside it.
                app.Until(s => s.Contains("-- alert: Oops... --"));

                Assert.Contains("your session expired", app.Screen);
                Assert.DoesNotContain("successfully submitted", app.Screen);
            }
        }
        #endregion

        #region Pending approvals
        /// <summary>
        /// The manager's Pending Approval tab lists their staff's requests; an approval is stored
        /// with a booking and tells the organiser (message and e-mail), a decline is stored alone; neither is listed
        /// again.
        /// </summary>
        [Fact]
        public void PendingApprovalsAreApprovedAndDeclined()
        {
            using (AppHarness app = new AppHarness(s_Data))
            {
                lock (app.Service.Tables)
                {
                    // Two requests from the guest's staff name the guest as manager: Ben for event
                    // 1002 on 14 April and Cara for 1003 on 1 May.
                    app.Service.Tables["EventPendingBooking"].Add(JObject.Parse(@"{ ""Id"": 1, ""EventCourseId"": 1002, ""MultiUserId"": 30011, ""EmployeeFirstname"": ""Ben"", ""EmployeeSurname"": ""Cole"", ""ManagerMultiUserId"": 30002, ""ManagerFirstname"": ""Guest"", ""ManagerSurname"": ""User"" }"));
                    app.Service.Tables["EventPendingBooking"].Add(JObject.Parse(@"{ ""Id"": 2, ""EventCourseId"": 1003, ""MultiUserId"": 30012, ""EmployeeFirstname"": ""Cara"", ""EmployeeSurname"": ""Dale"", ""ManagerMultiUserId"": 30002, ""ManagerFirstname"": ""Guest"", ""ManagerSurname"": ""User"" }"));
                }
                OpenEvents(app);

                app.Run("tap " + app.Item("Pending Approval"));
                // Each row gives the employee, the course and the event date as dd/MM/yy.
                Assert.Contains("Ben Cole - Fire Marshal Training (14/04/30)", app.Screen);
                Assert.Contains("Cara Dale - Fire Marshal Training (01/05/30)", app.Screen);
                // Before any decision is marked there is no Submit button to press.
                Assert.DoesNotContain("button \"Submit\"", app.Screen);

                List<int> l_Approve = app.Numbers("button \"Approve\"");
                List<int> l_Decline = app.Numbers("button \"Decline\"");
                // The first Approve belongs to Ben's request and the second Decline to Cara's,
                // following the list order.
                app.Run("tap " + l_Approve[0]);
                app.Run("tap " + l_Decline[1]);
                app.Run("tap " + app.Item("button \"Submit\""));
                app.Until(s => s.Contains("-- alert: Success --"));

                Assert.Contains("Your Pending Events have been actioned", app.Screen);
                List<JObject> l_Pending = app.Service.Tables["EventPendingBooking"];
                // Approval writes ManagerApprovedDate to request 1 and declining writes
                // ManagerRejectedDate to request 2; the other date stays unset on each.
                Assert.NotNull((string)l_Pending[0]["ManagerApprovedDate"]);
                Assert.Null((string)l_Pending[0]["ManagerRejectedDate"]);
                Assert.NotNull((string)l_Pending[1]["ManagerRejectedDate"]);
                Assert.Null((string)l_Pending[1]["ManagerApprovedDate"]);
                JObject o_Booking = app.Service.Tables["EventBooking"].Last();
                Assert.Equal(1002, (int)o_Booking["EventCourseId"]);
                Assert.Equal(30011, (int)o_Booking["MultiUserId"]);
                // Three bookings: 91, 92 and the one made for Ben's approval; the declined request
                // adds none.
                Assert.Equal(3, app.Service.Tables["EventBooking"].Count);
                // The organiser told is EventOrganiser 30013 of event 1002, whose Email is the
                // single mail's address.
                Assert.Equal(30013, (int)app.Service.Tables["Messages"].Last()["MultiUserId"]);
                Assert.Equal("dan@example.com", (string)app.Service.Tables["Mail"].Single()["To_Addresses"]);

                app.Run("answer OK");
                app.Run("tap " + app.Tile("Events"));
                app.Until(s => s.Contains("] row: "));

                // With both requests actioned the tab is no longer drawn.
                Assert.DoesNotContain("Pending Approval", app.Screen);
            }
        }
        #endregion

        #region Trainer register
        /// <summary>
        /// Today's date of the trainer's event takes the register: Attended is saved at once,
        /// Not Attended is saved and shows the reason picker, and the reason is saved only once picked; marking
        /// one attendee leaves the others' marks as they are (booking ids 21 and 1).
        /// </summary>
        [Fact]
        public void TrainerTakesTheRegister()
        {
            using (AppHarness app = new AppHarness(s_Data))
            {
                // The guest is trainer 7 through EventTrainer, so events 2001 to 2003 are the
                // guest's and 2004 is not.
                AddTrainerEvents(app);
                app.SignInAsGuest();
                app.Run("tap " + app.Tile("Trainer"));
                app.Until(s => s.Contains("] row: "));
                // York belongs only to event 2004 of trainer 8, which must not be listed.
                Assert.DoesNotContain("York", app.Screen);

                // The first row is today's event 2001, whose register lists Ben and Cara.
                OpenRow(app, "row: ", "Ben Cole");
                Assert.Contains("[1] Register", app.Screen);
                // Each attendee has two radios, Attended then Not Attended, so index 0 is Ben's
                // Attended and index 3 Cara's Not Attended.
                List<int> l_Radios = app.Numbers("radio.png");
                app.Run("tap " + l_Radios[0]);
                app.Run("tap " + l_Radios[3]);

                // Bookings are read after both taps, so Ben's mark is checked after Cara's save;
                // bookings 21 and 1 are separate rows.
                JObject o_Ben = Booking(app, 30011);
                JObject o_Cara = Booking(app, 30012);
                Assert.Contains("[" + l_Radios[0] + "] image: Bravatec.Xamarin.Shell.Images.radioSel.png", app.Screen);
                Assert.Contains("[" + l_Radios[3] + "] image: Bravatec.Xamarin.Shell.Images.radioSel.png", app.Screen);
                Assert.Equal(1, (int)o_Ben["Attended"]);
                Assert.Equal(0, (int)o_Cara["Attended"]);
                Assert.Null((string)o_Cara["NotAttendingReason"]);
                // The reasons are the Generic_Configuration values Sickness and Annual leave,
                // listed alphabetically, with none chosen yet.
                Assert.Contains("picker \"Please give a Reason\": Annual leave | Sickness > (none)", app.Screen);

                app.Run("pick " + app.Item("picker") + " Sickness");

                // Picking the reason stores it on Cara's booking together with a CancelledDate.
                Assert.Equal("Sickness", (string)Booking(app, 30012)["NotAttendingReason"]);
                Assert.NotNull((string)Booking(app, 30012)["CancelledDate"]);
            }
        }

        /// <summary>
        /// A past date opens on the Outcome tab with the attended only, whose Pass is saved; a
        /// future date lists its attendees read-only.
        /// </summary>
        [Fact]
        public void TrainerRecordsOutcomesOfPastDates()
        {
            using (AppHarness app = new AppHarness(s_Data))
            {
                AddTrainerEvents(app);
                app.SignInAsGuest();
                app.Run("tap " + app.Tile("Trainer"));
                app.Until(s => s.Contains("] row: "));

                // Last 0 Days lists past dates; the first row opened is yesterday's event 2002.
                app.Run("tap " + app.Item("Last 0 Days"));
                OpenRow(app, "row: ", "Ben Cole");
                Assert.Contains("Pass", app.Screen);
                // Cara's booking 14 has Attended 0, so she is left out of the outcomes.
                Assert.DoesNotContain("Cara Dale", app.Screen);
                // The first radio is Ben's Pass; saving it sets Passed 1 and Failed 0 on booking
                // 13.
                app.Run("tap " + app.Numbers("radio.png")[0]);
                Assert.Equal(1, (int)Booking(app, 30011, 2002)["Passed"]);
                Assert.Equal(0, (int)Booking(app, 30011, 2002)["Failed"]);

                app.Run("back");
                // Next 0 Days lists the future date, event 2003, where only Cara is booked.
                app.Run("tap " + app.Item("Next 0 Days"));
                OpenRow(app, "row: ", "Cara Dale");
                Assert.Contains("[1] Attendees", app.Screen);
                Assert.DoesNotContain("Outcome", app.Screen);
                Assert.DoesNotContain("radio.png", app.Screen);
            }
        }
        #endregion

        #region Chunks
        /// <summary>
        /// A chunk's attendees are picked from the staff of its site and saved as attended bookings;
        /// Add with nobody selected asks for an employee, a selected attendee can't be added twice, and
        /// one already booked can't be removed.
        /// </summary>
        [Fact]
        public void ChunksAddAttendees()
        {
            using (AppHarness app = new AppHarness(s_Data))
            {
                app.SignInAsGuest();
                // Runs, on the main thread, the first click handler generated for the Chunks
                // button of the most recent menu, which opens the Chunks page.
                Device.BeginInvokeOnMainThread(() => BaseMenuData.GenerateButtonClicks("Chunks", (BaseMenuData)Bravatec.Xamarin.Forms.Menu.Menu.MostRecentMenu.MenuData)[0](null, EventArgs.Empty));
                app.Until(s => s.Contains("(Chunks)") && s.Contains("picker"));
                // Barista Basics on 6 January 2020 is event 1005, the one Chunk course, at QK1.
                app.Run("pick " + app.Item("picker") + " Barista Basics - 6 Jan 2020 09:00");
                // The empty-label entry holds the attendee count, 0 before any is added.
                Assert.Contains("entry \"\": 0", app.Screen);

                // Staff come from site 81, whose ExternalReference QK1 matches event 1005, so Ben
                // and Cara are listed.
                app.Run("tap " + app.Item("Select Attendees"));
                app.Until(s => s.Contains("row: Ben Cole"));
                app.Run("tap " + app.Item("button \"Add\""));
                Assert.Contains("Please select an employee!", app.Screen);
                app.Run("answer Close");

                app.Run("tap " + app.Item("row: Ben Cole"));
                app.Run("tap " + app.Item("button \"Add\""));
                // An added attendee leaves the staff list, and item 1 now shows a count of 1.
                Assert.DoesNotContain("row: Ben Cole", app.Screen);
                Assert.Contains("[1] 1", app.Screen);

                app.Run("tap 1");
                app.Run("tap " + app.Item("row: Ben Cole"));
                app.Run("tap 1");
                app.Run("tap " + app.Item("button \"Add\""));
                // Adding Ben a second time is refused with a notice.
                Assert.Contains("This user has alread been added to this chunk!", app.Screen);
                app.Run("answer Close");

                app.Run("tap " + app.Item("Confirm"));
                // Confirm carries the one attendee back, so the count reads 1.
                Assert.Contains("entry \"\": 1", app.Screen);
                app.Run("tap " + app.Item("button \"Submit\""));
                app.Until(s => s.Contains("-- alert: Success --"));

                // Ben's stored booking on event 1005 is attended and carries the event's
                // ExternalReference QK1.
                JObject o_Booking = Booking(app, 30011, 1005);
                Assert.Equal(1, (int)o_Booking["Attended"]);
                Assert.Equal("QK1", (string)o_Booking["ExternalReference"]);

                app.Run("answer OK");
                app.Run("tap " + app.Item("Select Attendees"));
                app.Until(s => s.Contains("row: Cara Dale"));
                app.Run("tap 1");
                app.Run("tap " + app.Item("row: Ben Cole"));
                app.Run("tap " + app.Item("button \"Remove\""));
                // Ben now has a stored booking on the chunk, so removing him here is refused.
                Assert.Contains("This user is already booked on this chunk and can't be removed here!", app.Screen);
            }
        }
        #endregion

        #region Helpers
        /// <summary>
        /// The shell's guest options as the application 1078 has them (its sign-in keeps them).
        /// </summary>
        private sealed class ComingSoonOptions : Bravatec.Xamarin.Shell.GuestOptions
        {
            /// <summary>
            /// Setting the values in the constructor gives every instance passed to Logout
            /// application 1078.
            /// </summary>
            public ComingSoonOptions()
            {
                ApplicationId = 1078;
                LoginPageType = typeof(ComingSoonOptions);
            }
        }

        /// <summary>
        /// The phone's platform, reported as another one (neither Android nor iOS).
        /// </summary>
        private sealed class OtherPlatform : IPlatformServices
        {
            private readonly IPlatformServices ips_Phone;
            public OtherPlatform(IPlatformServices phone) { ips_Phone = phone; }
            /// <summary>
            /// Only RuntimePlatform differs, reporting Device.UWP; every other member passes
            /// through to the phone's services so the app keeps running during the tap.
            /// </summary>
            public string RuntimePlatform => Device.UWP;
            public bool IsInvokeRequired => ips_Phone.IsInvokeRequired;
            public OSAppTheme RequestedTheme => ips_Phone.RequestedTheme;
            public void BeginInvokeOnMainThread(Action action) => ips_Phone.BeginInvokeOnMainThread(action);
            public Ticker CreateTicker() => ips_Phone.CreateTicker();
            public Assembly[] GetAssemblies() => ips_Phone.GetAssemblies();
            public string GetHash(string input) => ips_Phone.GetHash(input);
            public string GetMD5Hash(string input) => ips_Phone.GetMD5Hash(input);
            public double GetNamedSize(NamedSize size, Type targetElementType, bool useOldSizes) => ips_Phone.GetNamedSize(size, targetElementType, useOldSizes);
            public Color GetNamedColor(string name) => ips_Phone.GetNamedColor(name);
            public SizeRequest GetNativeSize(VisualElement view, double widthConstraint, double heightConstraint) => ips_Phone.GetNativeSize(view, widthConstraint, heightConstraint);
            public Task<Stream> GetStreamAsync(Uri uri, CancellationToken cancellationToken) => ips_Phone.GetStreamAsync(uri, cancellationToken);
            public IIsolatedStorageFile GetUserStoreForApplication() => ips_Phone.GetUserStoreForApplication();
            public void OpenUriAction(Uri uri) => ips_Phone.OpenUriAction(uri);
            public void QuitApplication() => ips_Phone.QuitApplication();
            public void StartTimer(TimeSpan interval, Func<bool> callback) => ips_Phone.StartTimer(interval, callback);
        }

        /// <summary>
        /// Sets the company's pending-approvals setting (config key 317).
        /// </summary>
        private static void PendingConfig(AppHarness app, string value)
        {
            lock (app.Service.Tables)
            {
                // The value is spliced into the JSON text as it stands, so it must contain no
                // double quotes.
                app.Service.Tables["Generic_Configuration"].Add(JObject.Parse(@"{ ""Id"": 9, ""Generic_Configuration_Table_Id"": 1, ""Generic_Configuration_Key_Id"": 317, ""Parent_Id"": 8002, ""Value"": """ + value + @""" }"));
            }
        }

        /// <summary>
        /// The trainer's dates: today's (Ben and Cara booked), yesterday's (Ben attended, Cara not) and
        /// tomorrow's (Cara booked), and another trainer's date today.
        /// </summary>
        private static void AddTrainerEvents(AppHarness app)
        {
            lock (app.Service.Tables)
            {
                // The times are 10:00 today, yesterday and tomorrow in the sortable s format,
                // giving the register, outcome and read-only cases one date each.
                string[] sa_Dates = { DateTime.Today.AddHours(10).ToString("s"), DateTime.Today.AddDays(-1).AddHours(10).ToString("s"), DateTime.Today.AddDays(1).AddHours(10).ToString("s") };
                for (int i = 0; i < 3; i++)
                {
                    // Events 2001, 2002 and 2003 follow the dates' order and belong to trainer 7,
                    // the guest.
                    app.Service.Tables["Events"].Add(JObject.Parse(@"{ ""EventCourseId"": " + (2001 + i) + @", ""EventCourseNamesId"": 103, ""CourseName"": ""Barista Basics"", ""MultiId"": 8002, ""EventDate"": """ + sa_Dates[i] + @""", ""Town"": ""Whitby"", ""EventTrainerId"": 7 }"));
                }
                // Event 2004 is also today but belongs to trainer 8 and is in York, so it shows
                // whether the list keeps to the trainer's own events.
                app.Service.Tables["Events"].Add(JObject.Parse(@"{ ""EventCourseId"": 2004, ""EventCourseNamesId"": 103, ""CourseName"": ""Cellar Care"", ""MultiId"": 8002, ""EventDate"": """ + sa_Dates[0] + @""", ""Town"": ""York"", ""EventTrainerId"": 8 }"));
                // Bookings 21 and 1 put Ben and Cara on today's event, the unordered ids checking
                // that each mark reaches its own row.
                app.Service.Tables["EventBooking"].Add(JObject.Parse(@"{ ""EventBookingId"": 21, ""EventCourseId"": 2001, ""MultiUserId"": 30011, ""BookingDate"": ""2026-01-01T09:00:00"" }"));
                app.Service.Tables["EventBooking"].Add(JObject.Parse(@"{ ""EventBookingId"": 1, ""EventCourseId"": 2001, ""MultiUserId"": 30012, ""BookingDate"": ""2026-01-01T09:00:00"" }"));
                // Yesterday's event has Ben attended and Cara not; tomorrow's has Cara alone.
                app.Service.Tables["EventBooking"].Add(JObject.Parse(@"{ ""EventBookingId"": 13, ""EventCourseId"": 2002, ""MultiUserId"": 30011, ""Attended"": 1 }"));
                app.Service.Tables["EventBooking"].Add(JObject.Parse(@"{ ""EventBookingId"": 14, ""EventCourseId"": 2002, ""MultiUserId"": 30012, ""Attended"": 0 }"));
                app.Service.Tables["EventBooking"].Add(JObject.Parse(@"{ ""EventBookingId"": 15, ""EventCourseId"": 2003, ""MultiUserId"": 30012 }"));
            }
        }

        /// <summary>
        /// The stored booking of the user on the event (today's trainer date unless given).
        /// </summary>
        private static JObject Booking(AppHarness app, int multiUserId, int eventCourseId = 2001)
        {
            lock (app.Service.Tables)
            {
                // Last returns the latest stored matching row and throws InvalidOperationException
                // when none matches.
                return app.Service.Tables["EventBooking"].Last(r => (int)r["MultiUserId"] == multiUserId && (int)r["EventCourseId"] == eventCourseId);
            }
        }

        /// <summary>
        /// Signs in on the Login page.
        /// </summary>
        private static void SignIn(AppHarness app, string username, string password)
        {
            // Log In is tapped only when the Login page is not already showing.
            if (!app.Screen.Contains("(Login)"))
            {
                app.Run("tap " + app.Item("Log In"));
            }
            app.Run("type " + app.Item("Username") + " " + username);
            app.Run("type " + app.Item("Password") + " " + password);
            app.Run("tap " + app.Item("Sign in"));
            // Sign-in is complete once the Menu page appears.
            app.Until(s => s.Contains("(Menu)"));
        }

        /// <summary>
        /// Signs in as the guest and opens the Events tile, once its list (or "No Events") is drawn.
        /// </summary>
        private static void OpenEvents(AppHarness app)
        {
            app.SignInAsGuest();
            app.Run("tap " + app.Tile("Events"));
            // Either text ends the wait, so a company with no course names does not stall it.
            app.Until(s => s.Contains("] row: ") || s.Contains("No Events"));
        }

        /// <summary>
        /// Taps the first row holding the text and waits for the next page to show the text expected.
        /// </summary>
        private static void OpenRow(AppHarness app, string row, string expected)
        {
            app.Run("tap " + app.Item(row));
            // The wait ensures the next command runs on the new page, not the one just left.
            app.Until(s => s.Contains(expected));
        }
        #endregion
    }
}
