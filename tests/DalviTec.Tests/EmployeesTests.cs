/*
 * Drives the Employees list and the employee detail screen through the headless Screen, and checks
 * both the rendered text and the server records in State. OpenEmployee signs in and walks the
 * menu, picking a unit first when one is given; with a null name it stops at the list. Tests that
 * change a phone number, a note, privileges, a termination or a unit's disabled features first
 * keep the record. They then write the seeded values back under lock(State) in a finally block, so
 * other tests see unchanged data. Employee finds a record by EmployeeID and throws if the id is
 * absent.
 */
using System.Linq;
using Headless;
using Xunit;

namespace DalviTec.Tests
{
    public class EmployeesTests : AppTest
    {
        /// <summary>
        /// First throws if no employee has this id, so a typo in a test fails before any screen
        /// work.
        /// </summary>
        static Server.Employee Employee(int id) => State.Employees.First(e => e.EmployeeID == id);

        /// <summary>Signs in and opens the detail of an employee of the first unit (Downtown), or of the unit picked in the menu.</summary>
        static void OpenEmployee(string name, string unit = null)
        {
            SignIn();
            Screen.Menu();
            // Picking a unit rebuilds the screen for that unit, so the menu has to be opened again
            // before Employees can be tapped.
            if (unit != null)
            {
                Screen.Pick("Unit", unit);
                Screen.Menu();
            }
            Screen.Tap("Employees");
            if (name != null)
            {
                Screen.Tap(name);
            }
        }

        [Fact]
        public void ListIsGroupedByLetterAndSearchMatchesFirstOrLastName()
        {
            OpenEmployee(null);
            // Render returns the screen as text: headers are "# " lines and rows are "- name |
            // role", which is the format the assertions below match.
            var screen = Screen.Render();
            Assert.Contains("== Employees - Downtown ==", screen);
            // Carriage returns are removed so the two-line match works whatever line endings
            // Render produces.
            Assert.Contains("# A\n- Ann Baker | Cook", screen.Replace("\r", ""));
            // An employee of another unit must not appear in the Downtown list.
            Assert.DoesNotContain("Gus Hill", screen);

            // "CL" matches a last name regardless of case, and while a search is active the rows
            // are not grouped, so the "# B" header under which that employee normally sits is
            // gone.
            Screen.Type("Search", "CL");
            screen = Screen.Render();
            Assert.Contains("Ben Clark", screen);
            Assert.DoesNotContain("Ann Baker", screen);
            Assert.DoesNotContain("# B", screen);
            // Back from a detail the list reloads and keeps the search.
            Screen.Tap("Ben Clark");
            Screen.Back();
            Assert.Contains("- Ben Clark | Server", Screen.Render());
            Assert.DoesNotContain("Ann Baker", Screen.Render());
            // "e" matches one employee by first name and another by last name, so both parts of
            // the name are searched.
            Screen.Type("Search", "e");
            Assert.Contains("Eva Fox", Screen.Render());
            Assert.Contains("Dan Evans", Screen.Render());
            // A search of just a space brings the letter headers back, so blank text counts as no
            // search.
            Screen.Type("Search", " ");
            Assert.Contains("# E", Screen.Render());
        }

        [Fact]
        public void DetailFromTheRosterOrTheListShowsPhoneNoteAndTwoWeeksWithOffDays()
        {
            SignIn();
            // Right after sign-in the roster is shown, and tapping an employee there opens the
            // same detail screen as the list does.
            Screen.Tap("Ann Baker");
            var screen = Screen.Render();
            Assert.Contains("Prefers morning shifts", screen);
            Assert.Contains("555-123-4501", screen);
            Assert.Contains("Break: 30 min", screen);

            Screen.Menu();
            Screen.Tap("Employees");
            Screen.Tap("Cara Diaz");
            screen = Screen.Render();
            Assert.Contains("Employee's Detail", screen);
            Assert.Contains("Cashier", screen);
            Assert.Contains("No phone number", screen);
            // With no phone number, the call icon is not rendered at all.
            Assert.DoesNotContain("phone.png", screen);
            Assert.Contains("Student, no Tuesdays", screen);
            Assert.Contains("- OFF", screen);
            // The detail shows fourteen day headers, one for each day of two weeks, and a day with
            // no shift has a "- OFF" row.
            Assert.Equal(14, screen.Split('\n').Count(l => l.StartsWith("# ")));
        }

        [Fact]
        public void CallAndTextOpenTheDialerAndMessages()
        {
            OpenEmployee("Ann Baker");
            Screen.Tap("phone.png");
            Screen.Tap("sms.png");
            // Phone.Opened records the launched URIs in order: the dialer gets a tel: URI and
            // messaging gets an smsto: URI with the same number.
            Assert.Equal(new[] { "tel:555-123-4501", "smsto:555-123-4501" }, Phone.Opened);
        }

        [Fact]
        public void EditedPhoneAndNoteShowInDetailAndList()
        {
            var cara = Employee(3);
            try
            {
                OpenEmployee("Cara Diaz");
                Screen.Tap("edit.png");
                // Ten digits typed into field 1 are shown in the formatted form 555-123-4599
                // afterwards.
                Screen.Type("1", "5551234599");
                Screen.Tap("Save");
                // "#2" selects the second edit icon on the page, which edits the note; the first
                // one edits the phone.
                Screen.Tap("edit.png #2");
                // The trailing newline submits the note; no Save tap follows.
                Screen.Type("1", "Can close on Fridays\n");
                Assert.Contains("555-123-4599", Screen.Render());
                Assert.Contains("phone.png", Screen.Render());

                Screen.Back();
                // Back in the list, the employee's row no longer carries the no-phone icon, so the
                // list reloads the edited phone.
                Assert.DoesNotContain("nophone.png", Screen.Render());
                Screen.Tap("Cara Diaz");
                Assert.Contains("555-123-4599", Screen.Render());
                Assert.Contains("Can close on Fridays", Screen.Render());
            }
            finally
            {
                // Restores the seeded empty phone and note under the lock, so later tests start
                // from the same record.
                lock (State) (cara.CellPhone, cara.MgrApps_Notes) = ("", "Student, no Tuesdays");
            }
        }

        [Fact]
        public void PrivilegesAreSavedAndShownAgain()
        {
            var ben = Employee(2);
            try
            {
                OpenEmployee("Ben Clark");
                Screen.Tap("Settings");
                Assert.Contains("Ben Clark can:", Screen.Render());
                // Only the trade switch is turned off, and the assertions below check that the
                // other privileges were saved unchanged.
                Screen.Toggle("Trade shifts");
                Screen.Tap("Save");
                Screen.Answer("OK");
                Assert.False(ben.Privilege.AllowToTradeShift);
                Assert.True(ben.Privilege.AllowToRequestOff);

                Screen.Tap("Settings");
                // Disable All changes its label to Enable All, but Cancel drops that change, so
                // reopening shows the saved switches.
                Screen.Tap("Disable All");
                Assert.Contains("Enable All", Screen.Render());
                Screen.Tap("Cancel");
                Screen.Tap("Settings");
                var screen = Screen.Render().Replace("\r", "");
                Assert.Contains("Trade shifts\nSwitch: off", screen);
                Assert.Contains("Request off\nSwitch: on", screen);
            }
            finally
            {
                // Replaces the saved privileges with a new Privilege under the lock, so later
                // tests do not inherit the change.
                lock (State) ben.Privilege = new Server.Privilege();
            }
        }

        [Fact]
        public void TerminatedEmployeeLeavesTheList()
        {
            var eva = Employee(5);
            try
            {
                OpenEmployee("Eva Fox");
                Screen.Tap("terminate.png");
                // Answering No to the confirmation leaves the server record untouched.
                Screen.Answer("No");
                Assert.False(eva.Terminated);
                Screen.Tap("terminate.png");
                Screen.Answer("Yes");
                Assert.Contains("terminated successfully", Screen.Render());
                // After the success message the list returns without the terminated employee,
                // while others remain.
                Screen.Answer("OK");
                Assert.Contains("Dan Evans", Screen.Render());
                Assert.DoesNotContain("Eva Fox", Screen.Render());
            }
            finally
            {
                lock (State) eva.Terminated = false;
            }
        }

        [Fact]
        public void ActivityLogHasThreeTabsAndATradeFilter()
        {
            OpenEmployee("Eva Fox");
            Screen.Tap("Activity Log");
            Assert.Contains("Eva Fox's Activity Log", Screen.Render());
            Assert.Contains("Denied | Wedding", Screen.Render());
            Screen.Tap("Shift Trade");
            // Trades are listed as "from --> to"; filtering to shifts given up removes the trade
            // that went to this employee.
            Assert.Contains("Open shift --> Eva Fox", Screen.Render());
            Screen.Tap("All shift trades");
            Screen.Pick("1", "Employee gave up shift");
            Assert.DoesNotContain("--> Eva Fox", Screen.Render());
            Screen.Tap("Request To Work");
            Assert.Contains("I can work Saturday evening if needed.", Screen.Render());

            // The first Back returns to the detail and the second to the list.
            Screen.Back();
            Screen.Back();
            Screen.Tap("Dan Evans");
            Screen.Tap("Activity Log");
            // An employee with no requests off gets the empty text on the first tab.
            Assert.Contains("No requests off", Screen.Render());
        }

        [Fact]
        public void AvailabilityOpensTheEmployeesAvailability()
        {
            OpenEmployee("Ann Baker");
            Screen.Tap("available.png");
            Assert.Equal("Employee Availability", Screen.Title);
            Assert.Contains("Ann Baker", Screen.Render());
        }

        [Fact]
        public void PrivilegeRowsFollowTheUnitsDisabledFeatures()
        {
            var ivy = Employee(7);
            // The unit at Companies[0].Units[1] is treated here as Airport, and its Disable set is
            // kept so the finally block can restore it.
            var airport = State.Companies[0].Units[1];
            var disabled = airport.Disable;
            try
            {
                OpenEmployee("Ivy Jones", "Airport");
                Screen.Tap("Settings");
                var screen = Screen.Render();
                // Rows for features the unit disables are not rendered, so the trade and chat rows
                // are absent.
                Assert.Contains("Request off", screen);
                Assert.DoesNotContain("Trade shifts", screen);
                Assert.DoesNotContain("Chat", screen);
                Screen.Tap("Save");
                Screen.Answer("OK");
                // Hidden chat rows are saved off; a hidden trade row keeps its switch.
                Assert.False(ivy.Privilege.AllowToChat);
                Assert.False(ivy.Privilege.AllowToCreateNewChat);
                Assert.True(ivy.Privilege.AllowToTradeShift);

                // With every feature disabled, Settings shows a notice instead of rows, and OK
                // leaves the user on the detail screen.
                lock (State) airport.Disable = new Server.Privilege { DisableRequestOff = true, DisableRequestToWork = true, DisableShiftTrade = true, DisableViewOtherSchedules = true, DisableEditAvailability = true, DisableChat = true };
                Screen.Tap("Settings");
                Assert.Contains("All Scheduling app settings are disabled for the unit", Screen.Render());
                Screen.Answer("OK");
                Assert.Equal("Employee's Detail", Screen.Title);
            }
            finally
            {
                lock (State)
                {
                    ivy.Privilege = new Server.Privilege();
                    airport.Disable = disabled;
                }
            }
        }

        [Fact]
        public void NoteEditingOfAnEmployeeWithNoNoteOpensAgainAfterACancel()
        {
            var ben = Employee(2);
            // A null note, not an empty one, is the case under test; the finally block sets it
            // back to empty.
            lock (State) ben.MgrApps_Notes = null;
            try
            {
                SignIn();
                Screen.Tap("Ben Clark");
                Screen.Tap("edit.png #2");
                Screen.Type("1", "Can open");
                Screen.Tap("Cancel");
                Screen.Tap("edit.png #2");
                // Reopening the note editor after a cancel must not end the process and must show
                // Save again.
                Assert.False(Phone.ProcessEnded);
                Assert.Contains("[ Save ]", Screen.Render());
            }
            finally
            {
                lock (State) ben.MgrApps_Notes = "";
            }
        }

        [Fact]
        public void PhoneNeedsTenDigitsAndAnEmptyNoteIsNotSent()
        {
            OpenEmployee("Dan Evans");
            Screen.Tap("edit.png");
            // Six digits are shown as 555-123 while typing, and the Save tap throws, so a number
            // shorter than ten digits cannot be saved.
            Screen.Type("1", "555123");
            Assert.Contains("555-123", Screen.Render());
            Assert.Throws<ScreenException>(() => Screen.Tap("Save"));
            Screen.Tap("Cancel");
            Screen.Tap("edit.png #2");
            // Saving an empty note sends nothing: the old note stays both on screen and on the
            // server.
            Screen.Type("1", "");
            Screen.Tap("Save");
            Assert.Contains("Key holder", Screen.Render());
            // The phone edit that was cancelled left the server's number unchanged.
            Assert.Equal("555-123-4504", Employee(4).CellPhone);
            Assert.Equal("Key holder", Employee(4).MgrApps_Notes);
        }
    }
}
