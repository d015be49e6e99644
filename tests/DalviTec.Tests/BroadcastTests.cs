using System;
using System.Globalization;
using System.Linq;
using Headless;
using Xamarin.Forms;
using Xunit;

namespace DalviTec.Tests
{
    public class BroadcastTests : AppTest
    {
        static void OpenList()
        {
            SignIn();
            Screen.Menu();
            Screen.Tap("Broadcast Message");
        }

        /// <summary>
        /// List lines render with a leading "- "; headers ("#") and buttons ("[ ]") are dropped.
        /// </summary>
        static string[] Rows() => Screen.Render().Split('\n').Where(l => l.StartsWith("- ")).Select(l => l.Trim()).ToArray();

        /// <summary>Runs the test and then drops the messages it sent.</summary>
        static void Sending(Action test)
        {
            int last;
            // Max needs State to hold at least one message; any message sent during the test gets
            // an ID above this and is removed in finally.
            lock (State) last = State.BroadcastMessages.Max(m => m.MessageID);
            try
            {
                test();
            }
            finally
            {
                lock (State) State.BroadcastMessages.RemoveAll(m => m.MessageID > last);
            }
        }

        /// <summary>Runs the test with older messages of Sam Carter's in the unit, one a day from five days ago back, and then drops them.</summary>
        static void WithOlderNotes(int count, Action test)
        {
            // IDs run from 901 to 900+count in unit 101, and dates run back from six days ago:
            // with count 3 they are 6, 7 and 8 days old, so they list after the seeded messages.
            var older = Enumerable.Range(1, count).Select(i => new Server.Broadcast
            {
                MessageID = 900 + i, UnitID = 101, FirstName = "Sam", LastName = "Carter", MessageSubject = "Old note " + i, MessageBody = "Old",
                SentDate = DateTime.Today.AddDays(-5 - i), Recipients = new System.Collections.Generic.List<Server.Recipient>()
            }).ToList();
            lock (State) State.BroadcastMessages.AddRange(older);
            try
            {
                test();
            }
            finally
            {
                // Contains matches by reference, so only the objects added here are removed.
                lock (State) State.BroadcastMessages.RemoveAll(m => older.Contains(m));
            }
        }

        [Fact]
        public void TheListShowsTheUnitsMessagesByDayNewestFirst()
        {
            OpenList();

            var screen = Screen.Render();
            Assert.Contains("== Broadcast Messages ==", screen);
            // Each day gets a group header with its long date.
            Assert.Contains("# " + DateTime.Today.AddDays(-1).ToString("dddd, MMMM dd, yyyy"), screen);
            Assert.Contains("# " + DateTime.Today.AddDays(-3).ToString("dddd, MMMM dd, yyyy"), screen);
            var rows = Rows();
            // Only this unit's two messages are listed; the message named below is not among them.
            Assert.Equal(2, rows.Length);
            Assert.StartsWith("- Maria | Lopez | Schedule posted | ", rows[0]);
            // A row ends with its recipient count and an image.
            Assert.EndsWith(" | 5 | (image employees.png)", rows[0]);
            Assert.StartsWith("- Maria | Lopez | Uniform reminder | ", rows[1]);
            Assert.DoesNotContain("Badge renewal", screen);
        }

        [Fact]
        public void TenMessagesComeAtATimeAndAUnitWithoutAnySaysSo()
        {
            // 11 notes plus 2 seeded messages make 13: the first page holds the 2 seeded messages
            // and notes 1 to 8, and a scroll loads the last 3, ending with note 11.
            WithOlderNotes(11, () =>
            {
                OpenList();
                Assert.Equal(10, Rows().Length);
                Assert.Contains("Old note 8 |", Rows()[9]);
                Screen.Scroll();
                Assert.Equal(13, Rows().Length);
                Assert.Contains("Old note 11 |", Rows()[12]);
            });

            Screen.Menu();
            Screen.Tap("Logout");
            // After logout only the password is typed again; the second company has no messages,
            // so the empty text shows and no row appears.
            Screen.Type("Password", "manager123");
            Screen.Tap("Sign In");
            Screen.Answer("FenviLia Express");
            Screen.Menu();
            Screen.Tap("Broadcast Message");
            Assert.Contains("No broadcast messages", Screen.Render());
            Assert.Empty(Rows());
        }

        /// <summary>The list's last row comes into view again (scrolled up and down) before the page it asked for arrives.</summary>
        static void LastRowAppearsTwice() => Phone.Run(() =>
        {
            // The casts follow the page tree: a master-detail root, a navigation detail, then a
            // content page whose RelativeLayout holds one StackLayout with one ListView; Single
            // throws if there are more or fewer.
            var page = (ContentPage)((NavigationPage)((MasterDetailPage)Application.Current.MainPage).Detail).CurrentPage;
            var list = ((RelativeLayout)page.Content).Children.OfType<StackLayout>().Single().Children.OfType<ListView>().Single();
            var rows = (ITemplatedItemsList<Cell>)list.TemplatedItems;
            // The list is grouped by day, so the last cell is the last item of the last group.
            var group = rows.GetGroup(rows.Count - 1);
            // Two appearing events for the same cell arrive back to back, before the requested
            // page has come.
            list.SendCellAppearing(group[group.Count - 1]);
            list.SendCellAppearing(group[group.Count - 1]);
        });

        [Fact]
        public void TheLastRowSeenAgainWhileItsPageLoadsAsksForThatPageOnce()
        {
            WithOlderNotes(25, () =>
            {
                OpenList();
                LastRowAppearsTwice();
                // 27 messages in total, yet only 20 rows load, so the double event fetched one
                // page and not two; row 20 is note 18, after the 2 seeded messages.
                Assert.Equal(20, Rows().Length);
                Assert.Contains("Old note 18 |", Rows()[19]);

                Screen.Tap("Search");
                Screen.Type("anything", "old note");
                Screen.Tap("Search #2");
                Assert.Equal(10, Rows().Length);
                LastRowAppearsTwice();
                Assert.Equal(20, Rows().Length);
                // Search results page the same way: 10 at first, 20 after the double event, none
                // repeated.
                Assert.Equal(20, Rows().Distinct().Count());
            });
        }

        [Fact]
        public void ASendTimeShowsInTheDevicesZoneAtTheMessagesOwnDate()
        {
            // 09:00 in Chicago in July is daylight time (UTC-5): 14:00 UTC.
            var sent = new DateTime(DateTime.Today.Year - 1, 7, 15, 9, 0, 0);
            var summer = new Server.Broadcast
            {
                MessageID = 950, UnitID = 101, FirstName = "Sam", LastName = "Carter", MessageSubject = "Summer hours", MessageBody = "Open till 11.",
                SentDate = sent, Recipients = new System.Collections.Generic.List<Server.Recipient>()
            };
            // Adds 5 hours for Chicago's summer offset to reach UTC (09:00 becomes 14:00), then
            // converts that to the machine's zone.
            var local = new DateTimeOffset(sent.AddHours(5), TimeSpan.Zero).ToLocalTime().DateTime;
            lock (State) State.BroadcastMessages.Add(summer);
            try
            {
                OpenList();
                // Dated last year, the message is the third row, after the two seeded ones.
                Assert.Contains("Summer hours | " + local.ToString("h:mm tt", CultureInfo.InvariantCulture) + " |", Rows()[2]);
                Screen.Tap("Summer hours");
                Assert.Equal("Sent on " + local.ToString("ddd, MMMM dd, yyyy h:mm tt", CultureInfo.InvariantCulture), Screen.Title);
            }
            finally
            {
                lock (State) State.BroadcastMessages.Remove(summer);
            }
        }

        [Fact]
        public void SearchFindsMessagesByTextAndRecipient()
        {
            OpenList();
            Screen.Tap("Search");
            Screen.Type("anything", "n");
            // The toolbar's Search comes first; the form's button is the second.
            Screen.Tap("Search #2");
            // A single character is below the search minimum.
            Assert.Contains("Enter at least 2 characters to search", Screen.Render());

            Screen.Type("anything", "ne");
            Screen.Tap("Search #2");
            // "ne" matches both seeded messages.
            Assert.Equal(2, Rows().Length);

            Screen.Tap("any employee");
            Screen.Answer("Cara Diaz");
            Screen.Tap("Search #2");
            // Choosing one recipient narrows the results to the one message sent to that employee.
            Assert.Single(Rows());
            Assert.Contains("Schedule posted", Rows()[0]);

            Screen.Tap("Cancel");
            // Cancel brings back the full list and the New Broadcast Message button.
            Assert.Equal(2, Rows().Length);
            Assert.Contains("[ New Broadcast Message ]", Screen.Render());
        }

        [Fact]
        public void AMessageShowsWhoItWasSentToAndWhoReadIt()
        {
            OpenList();
            Screen.Tap("Schedule posted");
            var screen = Screen.Render();
            Assert.Contains("Maria Lopez", screen);
            Assert.Contains("5 employees", screen);
            Assert.Contains("\"Next week's schedule is posted.\"", screen);

            Screen.Tap("5 employees");
            screen = Screen.Render();
            Assert.Contains("Message Sent To", screen);
            Assert.Contains("[ All(5) ]\n[ Read(2) ]\n[ Unread(3) ]", screen.Replace("\r", ""));
            // Every recipient is listed in this order, and the checked image marks the two who
            // read it.
            Assert.Equal(new[] { "- Ann Baker | (image checked.png)", "- Ben Clark", "- Cara Diaz | (image checked.png)", "- Dan Evans", "- Eva Fox" }, Rows());
            Screen.Tap("Read(2)");
            Assert.Equal(new[] { "- Ann Baker | (image checked.png)", "- Cara Diaz | (image checked.png)" }, Rows());
            Screen.Tap("OK");
            Assert.Contains("5 employees", Screen.Render());
        }

        [Fact]
        public void AllShowsEveryoneAgainAfterAnEmptyFilter()
        {
            OpenList();
            Screen.Tap("Uniform reminder");
            Screen.Tap("3 employees");
            Screen.Tap("Unread(0)");
            // A filter with a zero count gives an empty list, and All then shows all three
            // recipients again.
            Assert.Empty(Rows());

            Screen.Tap("All(3)");
            Assert.Equal(3, Rows().Length);
        }

        [Fact]
        public void ANewMessageGoesToTheChosenJobsAndIsUnread() => Sending(() =>
        {
            OpenList();
            Screen.Tap("New Broadcast Message");
            // The unit opens already ticked in the new-message form.
            Assert.Contains("- [x] | Downtown", Screen.Render());
            Screen.Type("Subject", "Fryer cleaning");
            Screen.Type("Message", "Clean the fryers before close.");
            Screen.Toggle("Cook");
            Screen.Toggle("Server");
            Screen.Tap("Send");
            Assert.Equal("Message Sent", Screen.Dialog.Title);
            Screen.Answer("OK");

            Assert.StartsWith("- Maria | Lopez | Fryer cleaning | ", Rows()[0]);
            // Cook and Server in the ticked unit reach three employees.
            Assert.EndsWith(" | 3 | (image employees.png)", Rows()[0]);
            Screen.Tap("Fryer cleaning");
            Screen.Tap("3 employees");
            Assert.Contains("[ Unread(3) ]", Screen.Render());
            // A new message starts unread by every recipient.
            Assert.Equal(new[] { "- Ann Baker", "- Ben Clark", "- Eva Fox" }, Rows());
        });

        [Fact]
        public void SendingNeedsTheFieldsAndReachesOnlyThoseScheduledOnTheDates() => Sending(() =>
        {
            OpenList();
            Screen.Tap("New Broadcast Message");
            Screen.Tap("Send");
            Assert.Equal("Please fill in the subject and the message", Screen.Dialog.Message);
            Screen.Answer("OK");
            Screen.Type("Subject", "Busy day");
            Screen.Type("Message", "Expect a rush.");
            Screen.Tap("Send");
            // A subject and a message are not enough without a job chosen.
            Assert.Equal("Please choose at least one unit and one job", Screen.Dialog.Message);
            Screen.Answer("OK");

            Screen.Toggle("Cook");
            Screen.Toggle("Server");
            Screen.Toggle("Airport");
            Screen.Pick("Send to", "Employees scheduled");
            Screen.Date("From:", DateTime.Today.AddDays(5));
            Screen.Date("To:", DateTime.Today.AddDays(5));
            Screen.Tap("Send");
            // No one works on the day five days ahead, so there are no recipients.
            Assert.Equal("No employee matches the units, jobs and dates chosen", Screen.Dialog.Message);
            Screen.Answer("OK");

            Screen.Date("From:", DateTime.Today.AddDays(1));
            Screen.Date("To:", DateTime.Today.AddDays(1));
            Screen.Tap("Send");
            Screen.Answer("OK");
            // On tomorrow's date two employees match.
            Assert.EndsWith(" | 2 | (image employees.png)", Rows()[0]);
            // Airport's cook and server work no shift that day: it gets no message.
            lock (State) Assert.DoesNotContain(State.BroadcastMessages, m => m.UnitID == 102 && m.MessageSubject == "Busy day");
        });
    }
}
