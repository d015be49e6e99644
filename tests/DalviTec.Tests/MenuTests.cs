/*
 * Checks the side menu and the screens it leads to: the list of screens, switching unit, pages
 * opened from a launch redirect or a notification, announcements, the chat badge, and the About
 * and feedback screens. MenuRows turns the rendered menu into its item texts, keeping any " | new"
 * mark, so tests can compare them with expected arrays. Tests that add to State or set
 * App.AllowChat undo that in finally blocks, because both outlive a single test.
 */
using System.Collections.Generic;
using System.Linq;
using Headless;
using Xunit;

namespace DalviTec.Tests
{
    public class MenuTests : AppTest
    {
        /// <summary>
        /// Menu items render as "- text" lines; the marker and the surrounding spaces are removed.
        /// </summary>
        static string[] MenuRows() => Screen.Render().Split('\n').Where(l => l.StartsWith("- ")).Select(l => l.Substring(2).Trim()).ToArray();

        [Fact]
        public void MenuListsTheScreensAndOpensTheChosenOne()
        {
            SignIn();
            Assert.Equal("Roster - Downtown", Screen.Title);

            Screen.Menu();
            // The announcements item carries "new" while there are announcements the user has not
            // read.
            Assert.Equal(new[] { "Announcements | new", "Roster", "Chat", "Reports", "LogBook", "Employees", "Employee Availability",
                "Broadcast Message", "Shift Trades", "Requests Off", "About", "Logout" }, MenuRows());
            Screen.Tap("About");

            Assert.Equal("About", Screen.Title);
            // The About page renders no "- " rows once the menu is closed.
            Assert.Empty(MenuRows());
        }

        [Fact]
        public void PickingAUnitRebuildsTheScreenForItAndDropsTheCachedEmployees()
        {
            SignIn();
            // A non-null cached list is set so that the test can see the unit change clear it.
            App.listEmployee = new List<Models.ManagerEmployeeModel>();

            Screen.Menu();
            // Picking a unit name that is not offered throws, and the screen stays as it was.
            Assert.Throws<ScreenException>(() => Screen.Pick("Unit", "Mall Kiosk"));
            Screen.Pick("Unit", "Airport");

            Assert.Equal("Roster - Airport", Screen.Title);
            // The current unit's member ID becomes 102, the ID the Airport unit has.
            Assert.Equal(102, App.CurrentUnit.MemberID);
            Assert.Null(App.listEmployee);
        }

        [Fact]
        public void AnUnknownRedirectOpensTheRosterAndAScreenChosenAfterARedirectFollowsTheUnit()
        {
            SignIn();
            Screen.Back();
            // A launch that redirects to a page name the app does not know falls back to the
            // roster of the current unit.
            Phone.Launch(typeof(App).Assembly, new Android.Content.Intent(Android.Content.Intent.ActionMain).PutExtra("redirectPage", "DalviTec.Pages.RemovedPage"));
            Assert.Equal("Roster - Downtown", Screen.Title);

            Screen.Back();
            // Opening the pushed notification goes to the availability page; picking a unit
            // afterwards must still rebuild the roster for that unit.
            Phone.Push("{'title':'Availability','message':'Cara changed hers','redirectPage':'DalviTec.Pages.EmployeeAvailabilityPage'}");
            Phone.OpenNotification(Phone.Notifications.Single());
            Assert.StartsWith("Employee Availability", Screen.Title);
            Screen.Menu();
            Screen.Tap("Roster");
            Screen.Menu();
            Screen.Pick("Unit", "Airport");
            Assert.Equal("Roster - Airport", Screen.Title);
        }

        [Fact]
        public void AnnouncementsAreShownOneByOneAndStayReadAfterARestart()
        {
            SignIn();
            Screen.Menu();
            Screen.Tap("Announcements");
            Assert.True(Screen.Shows("Welcome to FenviLia Managing"));
            Screen.Tap("OK");
            // Announcements are shown one at a time: OK moves to the next one, and after the last
            // the roster returns.
            Assert.True(Screen.Shows("Holiday hours"));
            Screen.Tap("OK");
            Assert.Equal("Roster - Downtown", Screen.Title);

            // After a restart the item has no new mark, so the read state is kept across launches.
            Launch();
            Screen.Menu();
            Assert.Equal("Announcements", MenuRows()[0]);

            // A new announcement on the server marks the item new again.
            var added = new Server.UserMessage { UserMessageID = 90, CompanyID = 1, TitleText = "Added", MessageText = "<p>Added</p>" };
            // Added under the lock and removed in finally, so other tests keep the seeded
            // announcements.
            lock (State) State.UserMessages.Add(added);
            try
            {
                // Moving to another screen and reopening the menu is enough to pick up the added
                // announcement.
                Screen.Tap("Roster");
                Screen.Menu();
                Assert.Equal("Announcements | new", MenuRows()[0]);
            }
            finally
            {
                lock (State) State.UserMessages.Remove(added);
            }
        }

        [Fact]
        public void ChatIsMarkedNewWhileAGroupChatHasUnreadMessages()
        {
            SignIn();
            var group = State.ChatGroups.First(g => g.id == 1);
            try
            {
                // The badge runs once Chat has been opened in a unit with chat.
                Screen.Menu();
                Screen.Tap("Chat");
                Screen.Menu();
                // Index 2 is the Chat row, which is marked new while the group has unread messages
                // for the manager.
                Assert.Equal("Chat | new", MenuRows()[2]);

                // With the unread count at zero, the mark is gone the next time the menu is shown.
                lock (State) group.Unread["manager"] = 0;
                Screen.Tap("Reports");
                Screen.Menu();
                Assert.Equal("Chat", MenuRows()[2]);
            }
            finally
            {
                // AllowChat stays set in the app's statics after Chat is opened, so it is reset
                // together with the seeded unread count of 2.
                App.AllowChat = false;
                lock (State) group.Unread["manager"] = 2;
            }
        }

        [Fact]
        public void AboutShowsTheVersionAndOpensContactsTermsAndTheStore()
        {
            SignIn();
            Screen.Menu();
            Screen.Tap("About");
            Assert.True(Screen.Shows("Version " + Phone.VersionName));

            // Each contact line opens a URI; all of them are checked together below through the
            // last four entries of Phone.Opened.
            Screen.Tap("go.fenvilia.example");
            Screen.Tap("(555) 010-0200");
            Screen.Tap("feedback@fenvilia.example");
            Screen.Tap("Terms of Service");
            Assert.Equal("ZENMEREXOnline Terms of Service", Screen.Title);
            Screen.Tap("OK");
            Assert.Equal("About", Screen.Title);
            Screen.Tap("Rate the app");
            // Two positive answers open the store listing.
            Screen.Answer("Yes I do");
            Screen.Answer("Yes");

            // The mailto subject carries the app's version name.
            Assert.Equal(new[] { "http://go.fenvilia.example", "tel:(555) 010-0200", "mailto:feedback@fenvilia.example?subject=Feedback on DalviTec app version " + Phone.VersionName,
                "https://play.google.com/store/apps/details?id=YOUR_PACKAGE_NAME" }, Phone.Opened.TakeLast(4));
        }

        [Fact]
        public void FeedbackIsCheckedThenSent()
        {
            SignIn();
            Screen.Menu();
            Screen.Tap("About");
            Screen.Tap("Rate the app");
            // A negative answer opens the feedback form instead of the store.
            Screen.Answer("Not really");

            Screen.Tap("Send");
            // Both fields are validated at once, so both messages show together.
            Assert.True(Screen.Shows("Please enter your email") && Screen.Shows("Please enter your message"));
            Screen.Type("1", "not-an-address");
            // A padded two-letter message is rejected along with the malformed address.
            Screen.Type("2", " ok ");
            Screen.Tap("Send");
            Assert.True(Screen.Shows("Please enter a VALID email address") && Screen.Shows("Please enter your message correctly"));
            // The count before the valid send, used to show that exactly one record is added.
            var sent = State.Feedback.Count;
            Screen.Type("1", "maria@example.com");
            Screen.Type("2", "Please add a dark mode");
            Screen.Tap("Send");

            Assert.Equal("Success", Screen.Dialog.Title);
            var feedback = State.Feedback.Last();
            Assert.Equal(sent + 1, State.Feedback.Count);
            // The feedback records the unit selected after sign-in, 101.
            Assert.Equal(("maria@example.com", "Please add a dark mode", 101), ((string)feedback["Email"], (string)feedback["Message"], (int)feedback["UnitID"]));
        }
    }
}
