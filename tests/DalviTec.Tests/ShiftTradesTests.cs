/*
 * Tests the Shift Trades list and its Approve Shift Trade page. The checks cover pending trades
 * grouped by shift date, the review details and hours, approval and rejection, an overtime notice,
 * a trade decided elsewhere in the meantime, and the page without calendar events or pending
 * trades. The server State outlives each test, so the constructor snapshots trade statuses by
 * position and shift owners by ScheduleID. Dispose writes them back under State's lock and
 * switches the calendar setting on again before the remaining clean-up.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Headless;
using Xunit;

namespace DalviTec.Tests
{
    public class ShiftTradesTests : AppTest, IDisposable
    {
        // The server's state outlives a test: the trades' statuses and the shifts' owners are put back after each.
        readonly List<string> statuses;
        readonly Dictionary<int, int> owners;

        public ShiftTradesTests()
        {
            // Statuses are kept by list position and restored by index, which works because tests
            // here change statuses but never add or remove trades.
            statuses = State.ShiftTrades.Select(t => t.Status).ToList();
            // ToDictionary throws on a repeated ScheduleID, and Dispose looks each shift up by
            // that ID.
            owners = State.Shifts.ToDictionary(s => s.ScheduleID, s => s.EmployeeID);
        }

        void IDisposable.Dispose()
        {
            lock (State)
            {
                for (int i = 0; i < statuses.Count; i++) State.ShiftTrades[i].Status = statuses[i];
                State.Shifts.ForEach(s => s.EmployeeID = owners[s.ScheduleID]);
                State.Companies[0].CalendarSetting = true;
            }
            // An explicit interface method can't be called by its simple name, so this call
            // reaches the class's other Dispose rather than recursing into itself.
            Dispose();
        }

        static void OpenShiftTrades()
        {
            SignIn();
            Screen.Menu();
            Screen.Tap("Shift Trades");
        }

        [Fact]
        public void PendingTradesAreGroupedByShiftDate()
        {
            OpenShiftTrades();

            var screen = Screen.Render();
            Assert.Contains("== Shift Trades - Downtown ==", screen);
            var today = screen.IndexOf("# " + DateTime.Today.ToString("ddd, MMM dd, yyyy"));
            var tomorrow = screen.IndexOf("# " + DateTime.Today.AddDays(1).ToString("ddd, MMM dd, yyyy"));
            // The first trade must appear after today's heading and before tomorrow's, which shows
            // the trades are grouped by date.
            Assert.True(today >= 0 && tomorrow > screen.IndexOf("- Ben Clark to Eva Fox | ", today));
            Assert.True(screen.IndexOf("- Ann Baker to Cara Diaz | ", tomorrow) > tomorrow);
            Assert.Contains("- Open shift to Eva Fox | ", screen);
            Assert.DoesNotContain("Ivy Jones", screen);
        }

        [Fact]
        public void ReviewShowsTheShiftTheHoursAndTheDaysEvents()
        {
            OpenShiftTrades();
            Screen.Tap("Ben Clark to Eva Fox");

            var screen = Screen.Render();
            Assert.Contains("Break: 45 min(15 min paid)", screen);
            Assert.Contains("Comment: Ben has a dentist appointment", screen);
            // The posting time is shown with a short weekday, month/day and 12-hour time; the
            // seeded trade was posted at 6 PM yesterday.
            Assert.Contains("Posted on: " + DateTime.Today.AddDays(-1).AddHours(18).ToString("ddd M/d h:mmtt"), screen);
            // Carriage returns are removed so the check works with either line ending. 8.5 hours
            // with a 45-minute break, 15 minutes of it paid, leaves 30 minutes unpaid, which gives
            // 8 paid hours.
            Assert.Contains("8.5 hrs\n(8 paid hours)", screen.Replace("\r", ""));
            // The giving-up employee's current hours are shown as they are, not less the unpaid break.
            var hours = DateTime.Now < DateTime.Today.AddHours(11) ? "8.5" : "0";
            Assert.Contains("Ben Clark\ngiving up shift:\nClocked hours:\n0\nRemaining hours:\n" + hours + "\n▼ 0\nTotal hours:\n" + hours + "\n", screen.Replace("\r", ""));
            Assert.Contains("Eva Fox\nrequesting shift:", screen.Replace("\r", ""));
            Assert.DoesNotContain("Notice:", screen);

            Screen.Tap("Happy hour promo");
            screen = Screen.Render();
            // The event opens a popup over the review page; OK closes it and the review page is
            // still there.
            Assert.Contains("+-- popup --", screen);
            Assert.Contains("Description: Half-price appetizers", screen);
            Screen.Tap("OK");
            Assert.Contains("== Approve Shift Trade ==", Screen.Render());
        }

        [Fact]
        public void ApprovingGivesTheShiftToTheRequestingEmployee()
        {
            OpenShiftTrades();
            Screen.Tap("Ann Baker to Cara Diaz");
            Screen.Tap("Approve");
            // Approving asks for confirmation first, in a Notice dialog.
            Assert.Equal("Notice", Screen.Dialog.Title);
            Screen.Answer("Yes");
            Assert.Contains("This pending shift trade has been approved!", Screen.Render());
            Screen.Answer("OK");

            Assert.DoesNotContain("Ann Baker to Cara Diaz", Screen.Render());
            Screen.Menu();
            Screen.Tap("Roster");
            // The traded shift is on tomorrow's roster, now under the requesting employee.
            Screen.Tap(">");
            var screen = Screen.Render();
            Assert.Contains("- Cara Diaz | ", screen);
            Assert.DoesNotContain("Ann Baker", screen);
        }

        [Fact]
        public void RejectingLeavesTheShiftWhereItWas()
        {
            OpenShiftTrades();
            Screen.Tap("Ann Baker to Cara Diaz");
            Screen.Tap("Reject");
            Screen.Answer("Yes");
            Assert.Contains("This pending shift trade has been rejected!", Screen.Render());
            Screen.Answer("OK");

            Assert.DoesNotContain("Ann Baker to Cara Diaz", Screen.Render());
            // The shift stays with employee 1, and the server records the trade as Rejected.
            Assert.Equal(1, State.Shifts.First(s => s.ScheduleID == 9).EmployeeID);
            Assert.Equal("Rejected", State.ShiftTrades.First(t => t.ScheduleID == 9).Status);
        }

        [Fact]
        public void AnOverlapWarnsAndATradeDecidedMeanwhileCannotBeApproved()
        {
            OpenShiftTrades();
            Screen.Tap("Open shift to Eva Fox");
            var screen = Screen.Render();
            Assert.Contains("Notice: Eva Fox would work over 40 hours this week.", screen);
            Assert.DoesNotContain("giving up shift", screen);

            Screen.Tap("Approve");
            Assert.Equal("Warning", Screen.Dialog.Title);
            // The trade is rejected on the server between the warning and the Yes, so the approval
            // is refused and the page stays open.
            State.ShiftTrades.First(t => t.ScheduleID == 11).Status = "Rejected";
            Screen.Answer("Yes");
            Assert.Contains("Can't submit your approval. Please try again later", Screen.Render());
            Screen.Answer("OK");
            Assert.Contains("== Approve Shift Trade ==", Screen.Render());
            // The open shift keeps EmployeeID 0, the value it had before the attempt.
            Assert.Equal(0, State.Shifts.First(s => s.ScheduleID == 11).EmployeeID);
        }

        [Fact]
        public void WithoutTheCalendarSettingOrPendingTrades()
        {
            // This is set before sign-in so the review page loads without events; Dispose switches
            // it back on.
            State.Companies[0].CalendarSetting = false;
            OpenShiftTrades();
            Screen.Tap("Ben Clark to Eva Fox");
            Assert.DoesNotContain("Calendar events:", Screen.Render());

            // Every trade is marked approved on the server, so going back reloads a list with no
            // pending trades.
            State.ShiftTrades.ForEach(t => t.Status = "Approved");
            Screen.Back();
            var screen = Screen.Render();
            Assert.Contains("No Pending Shift Trades", screen);
            Assert.DoesNotContain("Ben Clark", screen);
        }
    }
}
