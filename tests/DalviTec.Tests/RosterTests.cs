/*
 * Checks the Roster page that opens after sign-in. The checks cover the day's labor and sales
 * figures, calendar events and shifts, day changes through the arrows and the date picker, sorting
 * and shift cost, the detail popups, and the feedback prompt counted across sign-ins. The nested
 * Requests listener counts the HTTP requests the app starts, so a test can check that each day
 * change loads the day exactly once.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics.Tracing;
using System.Linq;
using Headless;
using Xunit;

namespace DalviTec.Tests
{
    public class RosterTests : AppTest
    {
        [Fact]
        public void TheRosterOfTodayOpensAfterSignIn()
        {
            SignIn();

            var screen = Screen.Render();
            Assert.Contains("== Roster - Downtown ==", screen);
            // The date header sits between the arrows in a weekday, month and day form, so it
            // follows the run day.
            Assert.Contains("<" + DateTime.Today.ToString("ddd, MMM dd") + ">", screen);
            // Labor cost, its share of the forecast and the scheduled hours appear together; for
            // example, 369.5 of 2400 is 15.4 percent, shown as 15.
            Assert.Contains("Scheduled labor: $369.5  15%  28.5 hrs", screen);
            Assert.Contains("Sales forecast: $2400", screen);
            Assert.Contains("Happy hour promo", screen);
            Assert.Contains("- Ben Clark | ", screen);
            Assert.Contains("Comment: Cover the patio | Break: 45 min(15 min paid) | (details)", screen);
            Assert.Contains("- Unassigned | ", screen);
            Assert.Contains("- Cara Diaz | OFF | Cashier", screen);
        }

        [Fact]
        public void ArrowsAndThePickerChangeTheDayLoadingItOnce()
        {
            SignIn();
            // Listening starts only here, so requests made during sign-in are not counted.
            using var requests = new Requests();

            Screen.Tap(">");
            // Each arrow tap fetches the new day's employees with exactly one request.
            Assert.Equal(1, requests.Count("getemployeeworkingondate"));
            var screen = Screen.Render();
            Assert.Contains("<" + DateTime.Today.AddDays(1).ToString("ddd, MMM dd") + ">", screen);
            Assert.Contains("Health inspection", screen);
            Assert.Contains("- Eva Fox | ", screen);
            Assert.Contains("Sales forecast: $2100", screen);

            Screen.Tap("<");
            Assert.Equal(2, requests.Count("getemployeeworkingondate"));
            Assert.Contains("Happy hour promo", Screen.Render());

            // Nothing is scheduled four days ahead, so the labor and forecast lines are left out
            // entirely rather than shown as zero.
            Screen.Date("1", DateTime.Today.AddDays(4));
            screen = Screen.Render();
            Assert.Contains("No Employees Scheduled", screen);
            Assert.Contains("No Calendar Events", screen);
            Assert.DoesNotContain("Sales forecast: $", screen);
            Assert.DoesNotContain("Scheduled labor: $", screen);
        }

        [Fact]
        public void SortAndShiftCostFromTheToolbarMenu()
        {
            SignIn();

            Screen.Tap("Sort By...");
            Screen.Answer("Employee Name");
            // AssertOrder compares where each row appears on the rendered screen; sorted by name,
            // the unassigned shift comes last.
            AssertOrder("Ann Baker", "Ben Clark", "Cara Diaz", "Dan Evans", "Unassigned");
            Screen.Tap("Sort By...");
            Screen.Answer("Job Name");
            // Job Name ordering puts rows into their job groups, which moves the unassigned shift
            // up among the named employees.
            AssertOrder("Cara Diaz", "Unassigned", "Ann Baker", "Ben Clark", "Dan Evans");

            Screen.Tap("Show Shift Cost");
            // With costs shown, each row adds its shift cost after the job, with two decimals.
            Assert.Contains("Server | Cost: $93.50", Screen.Render());
            Screen.Tap("Hide Shift Cost");
            Assert.DoesNotContain("Cost: $", Screen.Render());
            // Hiding the costs turns the toolbar item back into Show Shift Cost.
            Assert.Contains("[ Show Shift Cost ]", Screen.Render());
        }

        [Fact]
        public void BreakAndCalendarEventDetailsOpenInPopups()
        {
            SignIn();

            Screen.Tap("(details)");
            var popup = Screen.Render();
            Assert.Contains("Break Detail", popup);
            // The break popup lists each break with a time in parentheses, and the paid break is
            // marked as paid.
            Assert.Contains("15 min (", popup);
            Assert.Contains("), paid", popup);
            Assert.Contains("30 min (", popup);
            Screen.Tap("OK");
            Assert.Contains("== Roster - Downtown ==", Screen.Render());

            Screen.Tap("Happy hour promo");
            popup = Screen.Render();
            Assert.Contains("Calendar Event Detail", popup);
            Assert.Contains("Event Type: Promotion", popup);
            Assert.Contains("Event Visibility: All employees", popup);
            Assert.Contains("Description: Half-price appetizers", popup);
            Assert.Contains("By: Maria Lopez on ", popup);
            Screen.Tap("OK");
            Assert.Contains("== Roster - Downtown ==", Screen.Render());
        }

        [Fact]
        public void AnOpenShiftRowOpensNoEmployee()
        {
            SignIn();

            // An unassigned shift has no employee to open, so the tap leaves the roster in place.
            Screen.Tap("Unassigned");
            Assert.Contains("== Roster - Downtown ==", Screen.Render());
        }

        [Fact]
        public void FeedbackIsAskedOnTheFifthAndEleventhSignIn()
        {
            // Eleven sign-ins in a row; the prompt must appear on exactly the fifth and the
            // eleventh.
            for (int i = 1; i <= 11; i++)
            {
                if (i == 1 || i == 4)
                {
                    // A new start in between: the count is kept.
                    SignIn();
                }
                else
                {
                    // The other rounds sign in from the login page that Logout left, typing only
                    // the password and picking the first company from the sheet.
                    Screen.Type("Password", "manager123");
                    Screen.Tap("Sign In");
                    Screen.Answer("FenviLia Diner");
                }
                // Dialog is null when no dialog is open, which counts as no prompt.
                Assert.Equal(i == 5 || i == 11, Screen.Dialog?.Title == "Feedback");
                if (i == 5)
                {
                    Screen.Answer("Yes");
                    // Yes opens a mail link whose subject names the app version.
                    Assert.Contains("mailto:feedback@company.example?subject=Feedback on DalviTec app version ", Phone.Opened.Last());
                    // Once the prompt is answered, moving to the next day leaves no dialog open.
                    Screen.Tap(">");
                    Assert.Null(Screen.Dialog);
                }
                else if (i == 11)
                {
                    Screen.Answer("No");
                }
                // Logging out each round lets the next round sign in again from the login page.
                Screen.Menu();
                Screen.Tap("Logout");
            }
        }

        [Fact]
        public void TheCalendarBlockFollowsTheCompanySetting()
        {
            SignIn(company: "FenviLia Express");

            var screen = Screen.Render();
            Assert.Contains("== Roster - Mall Kiosk ==", screen);
            // The second company's roster carries no calendar block.
            Assert.DoesNotContain("Calendar events:", screen);
            // 66 of 900 is 7.3%: a whole number, not 7.000000000000001.
            Assert.Contains("Scheduled labor: $66  7%  6 hrs", screen);
            Assert.Contains("- Kai Lee | ", screen);
        }

        /// <summary>
        /// Finds each name's row marker, dash, name and bar, on the rendered screen. Every row must
        /// exist, and the positions must rise in the order given.
        /// </summary>
        static void AssertOrder(params string[] names)
        {
            var screen = Screen.Render();
            var at = names.Select(n => screen.IndexOf("- " + n + " | ")).ToList();
            Assert.DoesNotContain(-1, at);
            Assert.Equal(at.OrderBy(i => i), at);
        }

        /// <summary>Counts the app's requests by path, as the HTTP client reports them.</summary>
        sealed class Requests : EventListener
        {
            /// <summary>
            /// The event callbacks and the test both touch this list, so every access is made under
            /// its lock.
            /// </summary>
            readonly List<string> paths = new List<string>();

            public int Count(string route)
            {
                lock (paths)
                {
                    // A path counts only if it holds the manager API route followed directly by a
                    // question mark. That way a route that is the prefix of a longer one is not
                    // counted for it.
                    return paths.Count(p => p.Contains("/api/manager/" + route + "?"));
                }
            }

            /// <summary>
            /// This is called for each event source, including sources created before the listener.
            /// Only the HTTP client's source is switched on, at Informational, which is enough to
            /// receive its request-start events.
            /// </summary>
            protected override void OnEventSourceCreated(EventSource source)
            {
                if (source.Name == "System.Net.Http")
                {
                    EnableEvents(source, EventLevel.Informational);
                }
            }

            protected override void OnEventWritten(EventWrittenEventArgs e)
            {
                if (e.EventName == "RequestStart")
                {
                    lock (paths)
                    {
                        // The path and query are taken by their payload name rather than by a
                        // fixed position.
                        paths.Add((string)e.Payload[e.PayloadNames.IndexOf("pathAndQuery")]);
                    }
                }
            }
        }
    }
}
