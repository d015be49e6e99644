using System;
using System.Linq;
using Headless;
using Server;
using Xunit;

namespace DalviTec.Tests
{
    public class AvailabilityTests : AppTest
    {
        /// <summary>
        /// Day codes in week order, Sunday first; Pending builds one row per entry, so each planted
        /// request carries seven rows.
        /// </summary>
        static readonly string[] Days = { "SUN", "MON", "TUE", "WED", "THU", "FRI", "SAT" };

        /// <summary>The employee's request waiting for the manager: unavailable on Sunday, else 3 PM to 10 PM.</summary>
        static AvailabilityRequest Pending(int employeeID)
        {
            // Sunday is Available "N" from 04:00 to 03:59 and every other day runs 15:00 to 22:00;
            // setting RequestedAt an hour back gives the list a time to show.
            var request = new AvailabilityRequest
            {
                EmployeeID = employeeID, RequestedAt = DateTime.Now.AddHours(-1),
                AvailabilityListModel = Days.Select(d => new Server.Availability
                {
                    EmployeeID = employeeID, DOW = d, Available = d == "SUN" ? "N" : "Y",
                    StartTime = d == "SUN" ? new TimeSpan(4, 0, 0) : new TimeSpan(15, 0, 0), EndTime = d == "SUN" ? new TimeSpan(3, 59, 0) : new TimeSpan(22, 0, 0)
                }).ToList()
            };
            lock (State)
            {
                // Removes only this employee's unanswered requests (Approved null), so calling
                // Pending twice still leaves exactly one waiting; answered requests stay.
                State.PendingAvailability.RemoveAll(r => r.EmployeeID == employeeID && r.Approved == null);
                State.PendingAvailability.Add(request);
            }
            // The returned object is the instance held in State, so a caller that sets its fields
            // changes what the back-end serves next.
            return request;
        }

        /// <summary>
        /// Each row becomes day code, Y or N, then start-end in 24-hour hh:mm, joined by spaces: a
        /// Monday 3 PM to 10 PM row reads "MONY15:00-22:00". An employee with no rows gives an
        /// empty string.
        /// </summary>
        static string Week(int employeeID)
        {
            lock (State)
            {
                return string.Join(" ", State.Availability.Where(a => a.EmployeeID == employeeID).Select(a => a.DOW + a.Available + a.StartTime.ToString(@"hh\:mm") + "-" + a.EndTime.ToString(@"hh\:mm")));
            }
        }

        static void OpenAvailability()
        {
            SignIn();
            Screen.Menu();
            Screen.Tap("Employee Availability");
        }

        [Fact]
        public void PendingRequestsOfTheUnitAreListed()
        {
            lock (State)
            {
                // The ??= leaves answered requests alone and marks every waiting one rejected, so
                // the page first shows its empty-list text.
                State.PendingAvailability.ForEach(r => r.Approved ??= false);
            }
            OpenAvailability();
            Assert.Contains("No Pending Request", Screen.Render());

            // The list reloads whenever the page shows again.
            Pending(2);
            // Opening the editor and cancelling returns to the list, and that reload picks up the
            // request just planted.
            Screen.Tap("Manage Availability");
            Screen.Tap("Cancel");
            Assert.Matches(@"- Ben Clark \| Requested at: \d\d/\d\d/\d{4} \d\d:\d\d [AP]M", Screen.Render());
            Assert.False(Screen.Shows("No Pending Request"));

            // The server's time is Chicago's (here in summer time), shown in the phone's zone.
            var requested = new DateTime(2026, 7, 1, 10, 0, 0);
            // This second Pending replaces the first waiting request, and setting RequestedAt on
            // the returned instance is enough because State holds that same object.
            Pending(2).RequestedAt = requested;
            Screen.Tap("Manage Availability");
            Screen.Tap("Cancel");
            // Reads the stored value as Chicago wall time, converts it to the machine's zone and
            // formats it with invariant culture, so the AM/PM text does not depend on locale.
            var shown = TimeZoneInfo.ConvertTime(requested, TimeZoneInfo.FindSystemTimeZoneById("America/Chicago"), TimeZoneInfo.Local);
            Assert.True(Screen.Shows("Ben Clark | Requested at: " + shown.ToString("MM/dd/yyyy hh:mm tt", System.Globalization.CultureInfo.InvariantCulture)));
        }

        [Fact]
        public void ApprovingMakesTheRequestedWeekCurrent()
        {
            Pending(3);
            // Snapshot of the stored week, so the test can show that approval replaces it.
            var before = Week(3);
            OpenAvailability();
            Screen.Tap("Cara Diaz");
            Assert.Contains("MON | Availability: <Available between...> (disabled) | 3:00 PM - 10:00 PM", Screen.Render());

            // The Current Availability tab shows the stored week rather than the requested hours,
            // and it offers no Approve button.
            Screen.Tap("Current Availability");
            Assert.DoesNotContain("3:00 PM - 10:00 PM", Screen.Render());
            Assert.False(Screen.Shows("[ Approve ]"));

            Screen.Tap("Requested Availability");
            Screen.Tap("Approve");
            Screen.Answer("Yes");
            Assert.Contains("Pending Requests", Screen.Render());
            Assert.False(Screen.Shows("Cara Diaz"));
            Assert.NotEqual(before, Week(3));
            // The stored rows are now exactly the request's seven rows, with Sunday as "N".
            Assert.Equal("SUNN04:00-03:59 MONY15:00-22:00 TUEY15:00-22:00 WEDY15:00-22:00 THUY15:00-22:00 FRIY15:00-22:00 SATY15:00-22:00", Week(3));
        }

        [Fact]
        public void RejectingWithAReasonKeepsTheCurrentWeek()
        {
            var request = Pending(5);
            var before = Week(5);
            OpenAvailability();
            Screen.Tap("Eva Fox");
            Screen.Tap("Reject");
            // A 1001-character reason is refused as a whole: the field keeps its previous value,
            // empty here, so no run of x shows.
            Screen.Type("1", new string('x', 1001));
            Assert.DoesNotContain("xxx", Screen.Render());
            Screen.Type("1", "Not enough closers");
            // The same overlong input after a valid reason leaves that reason intact, so the limit
            // rejects the change instead of truncating it.
            Screen.Type("1", new string('x', 1001));
            Assert.Contains("\"Not enough closers\"", Screen.Render());

            Screen.Tap("Cancel");
            Assert.True(Screen.Shows("[ Approve ]"));
            // Cancelling the reject popup leaves the request unanswered in State and the detail
            // page open.
            Assert.Null(request.Approved);

            Screen.Tap("Reject");
            Screen.Type("1", "Not enough closers");
            Screen.Tap("Reject");
            Assert.Contains("Pending Requests", Screen.Render());
            Assert.False(Screen.Shows("Eva Fox"));
            // Rejecting stores false and the reason on the request itself and leaves the stored
            // week as it was.
            Assert.False(request.Approved);
            Assert.Equal("Not enough closers", request.ManagerComment);
            Assert.Equal(before, Week(5));
        }

        [Fact]
        public void ARequestAnsweredElsewhereCannotBeApproved()
        {
            var request = Pending(4);
            OpenAvailability();
            Screen.Tap("Dan Evans");
            // Answering the request in State after the page has loaded makes it look answered
            // elsewhere.
            request.Approved = false;

            Screen.Tap("Approve");
            Screen.Answer("Yes");
            // The page stays on the detail with Approve still offered, instead of returning to the
            // list as a successful approval does.
            Assert.True(Screen.Shows("[ Approve ]"));
        }

        [Fact]
        public void ManagerEditsAndSavesAnEmployeesWeek()
        {
            OpenAvailability();
            Screen.Tap("Manage Availability");
            Assert.True(Screen.Shows("[ Ann Baker ]"));

            // Eva Fox, the last name, has no stored rows: her week is placeholders with her id.
            Screen.Tap("<");
            // Stepping back from the first employee wraps around to the last.
            Assert.True(Screen.Shows("[ Eva Fox ]"));
            Screen.Tap("MON");
            Screen.Pick("1", "Available between...");
            Screen.Time("1", new TimeSpan(9, 0, 0));
            Screen.Time("2", new TimeSpan(17, 0, 0));
            Screen.Tap("OK");
            // "+" adds a second Monday row, whose times are set in the same popup.
            Screen.Tap("+");
            Screen.Time("1", new TimeSpan(18, 0, 0));
            Screen.Time("2", new TimeSpan(21, 0, 0));
            Screen.Tap("OK");

            Screen.Tap("Save");
            Assert.Contains("Success", Screen.Render());
            Screen.Answer("OK");
            var screen = Screen.Render();
            Assert.Contains("MON | Availability: <Available between...> | 9:00 AM - 5:00 PM", screen);
            Assert.Contains("MON | Availability: <Available between...> | 6:00 PM - 9:00 PM", screen);
            // Saving writes all seven days for the employee: untouched days become available 04:00
            // to 03:59, and Monday gets both ranges in the order they were entered.
            Assert.Equal("SUNY04:00-03:59 MONY09:00-17:00 MONY18:00-21:00 TUEY04:00-03:59 WEDY04:00-03:59 THUY04:00-03:59 FRIY04:00-03:59 SATY04:00-03:59", Week(5));
        }

        [Fact]
        public void EditorPopupChecksTheRangeAndDeletesOnlyExtraRows()
        {
            OpenAvailability();
            Screen.Tap("Manage Availability");
            Screen.Tap("TUE");
            // A day's first row offers no Delete; only rows added with "+" can be removed.
            Assert.False(Screen.Shows("[ Delete ]"));
            // A 2:00 AM start makes the range run past the 3:59 AM end of the business day, so OK
            // is refused with an alert and the popup is then cancelled.
            Screen.Time("1", new TimeSpan(2, 0, 0));
            Screen.Tap("OK");
            Assert.Contains("extends past the end of the business day (3:59 AM)", Screen.Render());
            Screen.Answer("OK");
            Screen.Tap("Cancel");

            Screen.Tap("+");
            Screen.Tap("OK");
            // The row added by "+" and accepted unchanged reads 4:00 PM to 5:00 PM on Monday.
            Assert.Contains("MON | Availability: <Available between...> | 4:00 PM - 5:00 PM", Screen.Render());
            Screen.Tap("MON");
            Screen.Tap("Delete");
            Screen.Answer("Yes");
            // Exactly one Monday line is left after the delete, and it still reads 4:00 PM to 5:00
            // PM.
            Assert.Contains("4:00 PM - 5:00 PM", Assert.Single(Screen.Render().Split('\n'), l => l.StartsWith("- MON")));

            // A follow-on to a range ending at 11 PM starts past midnight; 0:00 to 0:00 is the whole day.
            Screen.Tap("FRI");
            Screen.Time("2", new TimeSpan(23, 0, 0));
            Screen.Tap("OK");
            // Tap numbers repeated labels, so "+ #5" means the fifth "+" on the page.
            Screen.Tap("+ #5");
            // Against an 11 PM end, the follow-on range is one hour from 12:00 AM to 1:00 AM.
            Assert.Contains("<12:00 AM>\n-\n<1:00 AM>", Screen.Render().Replace("\r", ""));
            Screen.Tap("Cancel");
            Screen.Tap("TUE");
            Screen.Time("1", TimeSpan.Zero);
            Screen.Time("2", TimeSpan.Zero);
            Screen.Tap("OK");
            Screen.Tap("TUE");
            Assert.Contains("Select an option: <Available all day>", Screen.Render());
        }

        [Fact]
        public void LeavingWithUnsavedEditsAsksToSave()
        {
            OpenAvailability();
            Screen.Tap("Manage Availability");
            Screen.Back();
            // With no edits, Back returns straight to the list without asking.
            Assert.True(Screen.Shows("[ Pending Requests ]"));

            // A row added in the list counts as a change for Back and Cancel.
            Screen.Tap("Manage Availability");
            Screen.Tap("+");
            Screen.Tap("OK");
            Screen.Back();
            Screen.Answer("No");
            Assert.True(Screen.Shows("[ Pending Requests ]"));

            // A save the back-end refuses (Ann Baker moved to another company meanwhile) keeps the page and the edit.
            var ann = State.Employees.First(e => e.EmployeeID == 1);
            Screen.Tap("Manage Availability");
            Screen.Tap("+");
            Screen.Tap("OK");
            try
            {
                // The +100 shift is undone in finally, so later tests see the original company.
                lock (State) ann.CompanyID += 100;
                Screen.Tap("Cancel");
                Screen.Answer("Yes");
                // After the refused save, the editor and its added row are still there.
                Assert.Contains("4:00 PM - 5:00 PM", Screen.Render());
                Screen.Tap("Ann Baker");
                Screen.Tap("Ben Clark");
                // Switching employee through the name list asks to save again; that save is also
                // refused, so the first employee stays shown.
                Screen.Answer("Yes");
                Assert.True(Screen.Shows("[ Ann Baker ]"));
            }
            finally
            {
                lock (State) ann.CompanyID -= 100;
            }
        }

        [Fact]
        public void SteppingAwayFromUnsavedEditsAsksToSave()
        {
            var before = Week(1);
            OpenAvailability();
            Screen.Tap("Manage Availability");
            Screen.Tap("Save");
            // Save with nothing changed only shows a message.
            Assert.Contains("There are no changes to save.", Screen.Render());
            Screen.Answer("OK");

            Screen.Tap("SAT");
            Screen.Pick("1", "Unavailable all day");
            Screen.Tap("OK");
            Screen.Tap(">");
            Assert.Contains("Save Changes?", Screen.Render());
            // Answering No to the step's prompt discards the edit and moves to the next employee.
            Screen.Answer("No");
            Assert.True(Screen.Shows("[ Ben Clark ]"));
            Screen.Tap("<");
            Assert.Contains("SAT | Availability: <Available all day>", Screen.Render());
            // Going back shows Saturday as before, and the stored week is unchanged.
            Assert.Equal(before, Week(1));

            Screen.Tap("SAT");
            Screen.Pick("1", "Unavailable all day");
            Screen.Tap("OK");
            Screen.Tap(">");
            Screen.Answer("Yes");
            Assert.True(Screen.Shows("[ Ben Clark ]"));
            // Answering Yes saves before stepping, and the stored Saturday becomes unavailable.
            Assert.Contains("SATN04:00-03:59", Week(1));

            // After a step the name button's first tap opens the search list; a name there switches to that employee.
            Screen.Tap("Ben Clark");
            Assert.True(Screen.Shows("Search Employee:"));
            Screen.Tap("Dan Evans");
            Assert.True(Screen.Shows("[ Dan Evans ]\n[ > ]\nWeekday"));
        }

        [Fact]
        public void UnitSettingLetsEmployeesEditTheirAvailability()
        {
            // This unit is the one named in the confirmation text below.
            var downtown = State.Companies[0].Units[0];
            OpenAvailability();
            Screen.Tap("Settings");
            Assert.Contains("Switch: on", Screen.Render());
            Screen.Toggle("Allow employees");
            Screen.Tap("OK");
            Assert.Contains("turn off the employee availability feature for the store Downtown", Screen.Render());
            Screen.Answer("Yes");
            // Turning the switch off and confirming stores DisableEditAvailability as true; the
            // switch shows the inverse of the flag.
            Assert.True(downtown.Disable.DisableEditAvailability);

            Screen.Tap("Settings");
            Assert.Contains("Switch: off", Screen.Render());
            Screen.Toggle("Allow employees");
            Screen.Tap("OK");
            Screen.Answer("No");
            // Declining the confirmation leaves the stored flag as it was.
            Assert.True(downtown.Disable.DisableEditAvailability);

            Screen.Tap("Settings");
            Assert.Contains("Switch: off", Screen.Render());
            Screen.Toggle("Allow employees");
            Screen.Tap("OK");
            Screen.Answer("Yes");
            Assert.False(downtown.Disable.DisableEditAvailability);
            Screen.Tap("Settings");
            // OK with the switch unchanged closes the settings without a prompt.
            Screen.Tap("OK");
            Assert.Contains("Pending Requests", Screen.Render());
        }
    }
}
