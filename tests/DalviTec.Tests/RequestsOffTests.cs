/*
 * Exercises the Requests Off screens and the Manage Request Dates page. The list checks cover the
 * pending and full views with paging, sorting and job filters, and approving and denying with
 * their date choices. The dates page sets the earliest allowed date and the maximum days, and
 * blocks or unblocks dates. xUnit builds a new instance for each test, so the constructor reloads
 * the requests off and each unit's date settings from seed.json before every test; these tests
 * change the shared server State. Rows are found by dates counted from today, through Day, so the
 * checks follow the run date.
 */
using System;
using System.IO;
using System.Linq;
using Headless;
using Xunit;

namespace DalviTec.Tests
{
    public class RequestsOffTests : AppTest
    {
        public RequestsOffTests()
        {
            // Each test starts from the seeded requests off and request dates.
            var seed = Server.State.Load(Path.Combine(Path.GetDirectoryName(typeof(Server.State).Assembly.Location), "seed.json"));
            State.RequestsOff = seed.RequestsOff;
            // Units are matched by MemberID, and only their three date settings are reset; other
            // unit fields keep whatever earlier tests left. First throws if a seeded unit has no
            // match in the current State.
            foreach (var unit in seed.Companies.SelectMany(c => c.Units))
            {
                var now = State.Companies.SelectMany(c => c.Units).First(u => u.MemberID == unit.MemberID);
                now.EarliestAllowedRequestOffDate = unit.EarliestAllowedRequestOffDate;
                now.MaximumRequestOffDays = unit.MaximumRequestOffDays;
                now.BlockedDates = unit.BlockedDates;
            }
        }

        /// <summary>
        /// The date tests change the first unit of the first company, and their assertions read its
        /// values straight from State rather than from the screen.
        /// </summary>
        static Server.Unit Downtown => State.Companies[0].Units[0];

        /// <summary>
        /// This matches the list's short day label: an abbreviated weekday, then month/day without
        /// leading zeros.
        /// </summary>
        static string Day(int days) => DateTime.Today.AddDays(days).ToString("ddd M/d");

        /// <summary>
        /// Reads a request's status from the server, not the screen, so it shows whether a post
        /// actually arrived. First throws if no request has that ScheduleID.
        /// </summary>
        static string Status(int scheduleID) => State.RequestsOff.First(r => r.ScheduleID == scheduleID).Status;

        /// <summary>
        /// The default company opens the unit that has requests; tests pass the other company to
        /// reach a unit that has none.
        /// </summary>
        static void OpenRequestsOff(string company = "FenviLia Diner")
        {
            SignIn(company: company);
            Screen.Menu();
            Screen.Tap("Requests Off");
        }

        [Fact]
        public void ListShowsPendingRequestsThenAllThenMore()
        {
            OpenRequestsOff();

            Assert.Equal("Requests Off - Downtown", Screen.Title);
            Assert.True(Screen.Shows("# Ben Clark"));
            // The first page lists only pending requests. The vacation row, although still
            // pending, appears only after Load More, and that button then disappears because
            // nothing is left to load.
            Assert.True(Screen.Shows(Day(6) + " All Day | Requested at: "));
            Assert.False(Screen.Shows("Denied"));
            Assert.False(Screen.Shows("Vacation"));

            Screen.Tap("All Requests");
            Assert.True(Screen.Shows("Denied | Wedding"));
            Assert.True(Screen.Shows("Approved | Exam"));

            Screen.Tap("Load More");
            Assert.True(Screen.Shows("Not yet approved | Vacation"));
            Assert.False(Screen.Shows("Load More"));
        }

        [Fact]
        public void SortsAndFiltersKeepThePendingFilterAndTimeOrder()
        {
            OpenRequestsOff();

            // Within a date, the 9 AM request comes before the 1 PM one.
            Screen.Pick("1", "Date");
            var screen = Screen.Render();
            // The Date sort groups rows under long date headings. The date nine days out is the
            // one holding both timed requests.
            Assert.Contains("# " + DateTime.Today.AddDays(9).ToString("D"), screen);
            Assert.True(screen.IndexOf("Ann Baker | Requested") < screen.IndexOf("Cara Diaz | Requested"));

            // The job filter keeps to the pending requests while Pending is on.
            Screen.Pick("1", "Job Name");
            Screen.Pick("2", "Server");
            Assert.True(Screen.Shows("Ben Clark"));
            Assert.False(Screen.Shows("Eva Fox"));
            Assert.False(Screen.Shows("Cara Diaz"));
            // Leaving the pending view drops the pending filter. The job filter is picked again so
            // the non-pending server request shows up.
            Screen.Tap("All Requests");
            Screen.Pick("2", "Server");
            Assert.True(Screen.Shows("Eva Fox | Requested"));
        }

        [Fact]
        public void AUnitWithoutRequestsShowsNoRequestsOff()
        {
            OpenRequestsOff("FenviLia Express");

            Assert.True(Screen.Shows("No Requests Off"));
            Assert.False(Screen.Shows("Load More"));
        }

        [Fact]
        public void ApprovingARequestWithItsOtherDateShowsTheNewStatus()
        {
            OpenRequestsOff();

            // Tapping the row dated six days ahead opens the approval page for that request.
            Screen.Tap(Day(6));
            Assert.Equal("Approve Request Off", Screen.Title);
            Assert.True(Screen.Shows("Comment: Family trip"));
            Screen.Tap("Approve");
            Assert.True(Screen.Shows("Select the dates to approve"));
            // Ticking the seventh day adds the request's other date, so both dates are approved,
            // which the count of two at the end confirms.
            Screen.Toggle(Day(7));
            Screen.Tap("OK");
            Assert.Equal("This request off has been approved!", Screen.Dialog.Message);
            Screen.Answer("OK");

            Assert.Equal("Requests Off - Downtown", Screen.Title);
            Assert.False(Screen.Shows("Ben Clark"));
            Screen.Tap("All Requests");
            // Splitting on the status text yields one piece more than the number of matches, so 2
            // means both dates now show as approved.
            Assert.Equal(2, Screen.Render().Split("Approved | Family trip").Length - 1);
        }

        [Fact]
        public void DenyingDecidesOnlyTheChosenDatesAfterConfirmation()
        {
            OpenRequestsOff();

            // Cancel in the popup posts nothing; OK with no other date ticked denies this one alone.
            Screen.Tap(Day(6));
            Screen.Tap("Deny");
            Screen.Tap("Cancel");
            // The status is read from State, so Not yet approved proves Cancel posted nothing.
            Assert.Equal("Not yet approved", Status(501));
            Screen.Tap("Deny");
            Screen.Tap("OK");
            Screen.Answer("OK");
            Assert.Equal("Denied", Status(501));
            // Request 502 is still pending, so only the shown date was denied.
            Assert.Equal("Not yet approved", Status(502));

            // A request of one date asks first; No posts nothing.
            Screen.Tap("Dentist");
            Screen.Tap("Deny");
            // Answering No leaves the server status untouched.
            Screen.Answer("No");
            Assert.Equal("Not yet approved", Status(507));
            Screen.Tap("Deny");
            Screen.Answer("Yes");
            Assert.Equal("This request off has been denied!", Screen.Dialog.Message);
            Assert.Equal("Denied", Status(507));
        }

        [Fact]
        public void ManageRequestDatesSetsTheEarliestDateAndMaximumDays()
        {
            OpenRequestsOff();
            Screen.Tap("Manage Request Dates");
            Assert.Equal("Manage Request Dates - Downtown", Screen.Title);

            // The earliest-date row is found by its current value, three days from today, in the
            // page's ddd MM/dd/yy form.
            Screen.Tap(DateTime.Today.AddDays(3).ToString("ddd MM/dd/yy"));
            // Changing the date asks for confirmation; Yes saves it and OK closes the message that
            // follows.
            Screen.Date("1", DateTime.Today.AddDays(5));
            Screen.Answer("Yes");
            Screen.Answer("OK");
            Assert.Equal(DateTime.Today.AddDays(5), Downtown.EarliestAllowedRequestOffDate);
            Assert.True(Screen.Shows(DateTime.Today.AddDays(5).ToString("ddd MM/dd/yy")));

            // The maximum-days row shows its current value, 60, and tapping it opens the editor.
            Screen.Tap("60");
            Screen.Type("1", "90");
            Screen.Tap("OK");
            Screen.Answer("OK");
            Assert.Equal(90, Downtown.MaximumRequestOffDays);
            Assert.True(Screen.Shows("90"));
        }

        [Fact]
        public void BadMaximumDaysAndAnEarliestDateAnsweredNoChangeNothing()
        {
            OpenRequestsOff();
            Screen.Tap("Manage Request Dates");

            // An out-of-range value and a decimal value get the same message. Cancel closes the
            // editor, so each attempt starts afresh.
            foreach (var bad in new[] { "400", "7.5" })
            {
                Screen.Tap("60");
                Screen.Type("1", bad);
                Screen.Tap("OK");
                Assert.Equal("Please enter a non-decimal number between 1 & 365", Screen.Dialog.Message);
                Screen.Answer("OK");
                Screen.Tap("Cancel");
            }
            // Neither bad value reached the server, so the maximum stays at 60.
            Assert.Equal(60, Downtown.MaximumRequestOffDays);

            Screen.Tap(DateTime.Today.AddDays(3).ToString("ddd MM/dd/yy"));
            Screen.Date("1", DateTime.Today.AddDays(5));
            // No refuses the new earliest date, leaving both State and the screen on the old one.
            Screen.Answer("No");
            Assert.Equal(DateTime.Today.AddDays(3), Downtown.EarliestAllowedRequestOffDate);
            Assert.True(Screen.Shows(DateTime.Today.AddDays(3).ToString("ddd MM/dd/yy")));
        }

        [Fact]
        public void BlockingAndUnblockingADate()
        {
            OpenRequestsOff();
            Screen.Tap("Manage Request Dates");

            // Picking a date that is not blocked offers a notes field and Block. Yes confirms the
            // block and OK closes the message.
            Screen.Date("1", DateTime.Today.AddDays(8));
            Screen.Type("1", "Holiday party");
            Screen.Tap("Block");
            Screen.Answer("Yes");
            Assert.Equal("New requests off for this date will be blocked", Screen.Dialog.Message);
            Screen.Answer("OK");
            Assert.Equal("Holiday party", Downtown.BlockedDates.Single(b => b.Date == DateTime.Today.AddDays(8)).Notes);
            // The calendar shows one month at a time. When eight days ahead falls in the next
            // month, the arrow moves there so the lock icon can be seen.
            if (DateTime.Today.AddDays(8).Month != DateTime.Today.Month)
            {
                Screen.Tap("❱");
            }
            // A blocked day is rendered as its day number followed by the lock image's name.
            Assert.True(Screen.Shows(" " + DateTime.Today.AddDays(8).Day + "(yellowlocked.png)"));

            // A blocked date shows its reason read-only and offers Unblock.
            Screen.Date("1", DateTime.Today.AddDays(12));
            Assert.True(Screen.Shows("\"Inventory count\" (disabled)"));
            Screen.Tap("Unblock");
            Screen.Answer("Yes");
            Screen.Answer("OK");
            Assert.DoesNotContain(Downtown.BlockedDates, b => b.Date == DateTime.Today.AddDays(12));
        }

        [Fact]
        public void AUnitWithoutBlockedDatesIsShadedAndLosesTheLockOfItsOnlyBlockedDate()
        {
            OpenRequestsOff("FenviLia Express");
            Screen.Tap("Manage Request Dates");
            // Today's cell carries an asterisk in this unit, which is the shading the test name
            // refers to.
            Assert.True(Screen.Shows(" " + DateTime.Today.Day + "*"));

            var day = DateTime.Today.AddDays(2);
            // Two days ahead can fall in the next month, so the calendar is moved there before the
            // date is picked.
            if (day.Month != DateTime.Today.Month)
            {
                Screen.Tap("❱");
            }
            Screen.Date("1", day);
            Screen.Tap("Block");
            Screen.Answer("Yes");
            Screen.Answer("OK");
            Assert.True(Screen.Shows(" " + day.Day + "(yellowlocked.png)"));
            // Picking the same day again, now blocked, offers Unblock instead of Block.
            Screen.Date("1", day);
            Screen.Tap("Unblock");
            Screen.Answer("Yes");
            Screen.Answer("OK");
            // After unblocking, the unit has no blocked date left and the lock no longer appears.
            Assert.False(Screen.Shows(" " + day.Day + "(yellowlocked.png)"));
        }
    }
}
