/*
 * Checks the LogBook screen: browsing day by day, jumping to a date, the compact and expanded
 * views, search, reading and sharing an entry, and writing one. The constructor copies
 * State.LogBook, and Dispose removes every entry not in that copy, so entries added by the app or
 * by a test are gone before the next test. Day formats a date the way day headers show it, Days
 * reads the headers from the rendered screen, and DaysFrom builds the expected newest-first run of
 * headers. Most assertions compare those two arrays.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text.RegularExpressions;
using System.Threading;
using Headless;
using Xunit;

namespace DalviTec.Tests
{
    public class LogBookTests : AppTest, IDisposable
    {
        /// <summary>
        /// A snapshot taken under the lock when the test instance is built; Dispose compares
        /// against it.
        /// </summary>
        readonly List<Server.LogEntry> seeded;

        public LogBookTests()
        {
            lock (State) seeded = State.LogBook.ToList();
        }

        /// <summary>Entries written or added by a test are dropped again.</summary>
        public new void Dispose()
        {
            // Any entry not in the snapshot is removed, whatever its unit or date, including those
            // the app saved during the test.
            lock (State) State.LogBook.RemoveAll(e => !seeded.Contains(e));
            base.Dispose();
        }

        /// <summary>
        /// Formats in the current culture to match the header text; for example 14 February 2026
        /// becomes "Sat, February 14, 2026".
        /// </summary>
        static string Day(DateTime date) => date.ToString("ddd, MMMM dd, yyyy");

        static string Day(int offset) => Day(DateTime.Today.AddDays(offset));

        /// <summary>The day headers on screen, top down.</summary>
        static string[] Days() => Screen.Render().Split('\n').Where(l => l.StartsWith("# ")).Select(l => l.Substring(2).Split(" | ")[0]).ToArray();

        /// <summary>
        /// Counts down from offset, newest first: DaysFrom(3, 14) runs from today+3 back to
        /// today-10.
        /// </summary>
        static string[] DaysFrom(int offset, int count) => Enumerable.Range(0, count).Select(d => Day(offset - d)).ToArray();

        static void OpenLogBook()
        {
            SignIn();
            Screen.Menu();
            Screen.Tap("LogBook");
        }

        [Fact]
        public void BrowsingShowsEightDaysNewestFirstAndLoadsOlderDaysAtTheEndAndNewerOnAPull()
        {
            OpenLogBook();
            // The first load is eight days, from today back to seven days ago.
            Assert.Equal(DaysFrom(0, 8), Days());
            // Each header carries the new-entry image and is followed by that day's entries as "-
            // subject | body" rows.
            Assert.True(Screen.Shows("# " + Day(-1) + " | (image newEntry.png)\n- Cash drawer | Register 2 was $5 short at close.\n- Walk-in cooler"));
            // A day without entries gets a single "No entry" row.
            Assert.True(Screen.Shows("# " + Day(-2) + " | (image newEntry.png)\n- No entry\n"));

            // Scrolling to the end appends three older days, so 8 headers become 11.
            Screen.Scroll();
            Assert.Equal(DaysFrom(0, 11), Days());
            // A pull refresh adds three newer days on top and keeps the older ones: 11 + 3 = 14
            // headers, starting at today+3.
            Screen.Refresh();
            Assert.Equal(DaysFrom(3, 14), Days());
        }

        [Fact]
        public void JumpingToADateLoadsItsEightDaysUnlessItIsOnScreen()
        {
            OpenLogBook();
            var weekday = DateTime.Today.DayOfWeek;
            // Each pair is a jump button and the date expected at the top after tapping it; 364
            // days back is 52 whole weeks, so it falls on the same weekday as today.
            foreach (var (button, date) in new[] { ("Same date last year", DateTime.Today.AddYears(-1)), ("Same " + weekday + " last year", DateTime.Today.AddDays(-364)),
                                                   ("Yesterday", DateTime.Today.AddDays(-1)), ("Last " + weekday, DateTime.Today.AddDays(-1)), ("Today", DateTime.Today) })
            {
                Screen.Tap("Jump to date");
                Screen.Tap(button);
                // Only the top header is compared: after each jump, the chosen date heads the
                // list.
                Assert.Equal(Day(date), Days()[0]);
            }

            Screen.Tap("Jump to date");
            Screen.Tap("Pick a date");
            Screen.Date("1", new DateTime(2026, 2, 14));
            // A picked date loads that day and the seven days before it, newest first.
            Assert.Equal(Enumerable.Range(0, 8).Select(d => Day(new DateTime(2026, 2, 14).AddDays(-d))), Days());
            Screen.Tap("Jump to date");
            // Cancelling the jump choices leaves the LogBook screen open.
            Screen.Tap("Cancel");
            Assert.Equal("LogBook", Screen.Title);
        }

        [Fact]
        public void SwitchingToTheCompactViewShowsOneLineBodiesAndKeepsTheDaysLoadedSince()
        {
            OpenLogBook();
            Assert.True(Screen.Shows("- Walk-in cooler | 42F at opening.\nService called, fixed by noon."));
            Screen.Scroll();

            Screen.Tap("Switch");
            // The compact view joins the lines of a multi-line body with a space.
            Assert.True(Screen.Shows("- Walk-in cooler | 42F at opening. Service called, fixed by noon."));
            // Switching keeps the 11 days that the scroll loaded instead of reloading the first
            // eight.
            Assert.Equal(DaysFrom(0, 11), Days());
            Assert.True(Screen.Shows("Switched to compact view"));
            // Waits just over a second, then lets the app's pending work run, after which the
            // switch notice must be gone.
            Thread.Sleep(1100);
            Phone.RunUntilIdle();
            Assert.False(Screen.Shows("Switched to"));

            Screen.Tap("Switch");
            Assert.True(Screen.Shows("Switched to expanded view"));
            Assert.True(Screen.Shows("- Walk-in cooler | 42F at opening.\nService called, fixed by noon."));
        }

        [Fact]
        public void SearchNeedsTwoCharactersLoadsPagesOfEightAndCancelReturnsToTheDays()
        {
            lock (State)
            {
                // Ten matching entries for unit 101, one a day from 21 to 30 days ago, plus one
                // matching entry for unit 102 that must stay out of the results.
                State.LogBook.AddRange(Enumerable.Range(1, 10).Select(i => new Server.LogEntry
                {
                    UnitID = 101, Date = DateTime.Today.AddDays(-20 - i), EntryType = "Notes", Subject = "Fryer " + i, Body = "Changed the fryer oil.",
                    FullName = "Ann Baker", CreatedOn = DateTime.Today.AddDays(-20 - i).AddHours(9)
                }));
                State.LogBook.Add(new Server.LogEntry { UnitID = 102, Date = DateTime.Today, Subject = "Fryer", Body = "Another unit's fryer oil.", CreatedOn = DateTime.Today });
            }
            OpenLogBook();
            Screen.Tap("Search");
            // One character followed by Enter is refused with a hint, and the list is left empty.
            Screen.Type("Search", "o\n");
            Assert.True(Screen.Shows("Enter at least 2 characters to search"));
            Assert.Empty(Days());

            // Upper-case input matches the lower-case body text, and the first page holds eight
            // days, starting 21 days ago.
            Screen.Type("Search", "FRYER OIL\n");
            Assert.Equal(DaysFrom(-21, 8), Days());
            // The next page brings the remaining two matches, 10 days in all, and the other unit's
            // entry is still excluded.
            Screen.Scroll();
            Assert.Equal(DaysFrom(-21, 10), Days());
            Assert.False(Screen.Shows("Another unit"));

            // Cancel leaves search and shows the default eight days again.
            Screen.Tap("Cancel");
            Assert.Equal(DaysFrom(0, 8), Days());
        }

        [Fact]
        public void AnEntryOpensReadOnlyAndSharesItsTitleBodyAndAuthor()
        {
            OpenLogBook();
            Screen.Tap("Cash drawer");
            Assert.Equal("Logbook Entry for " + Day(-1), Screen.Title);
            // Title and body are rendered disabled, and the author line starts with "By: " and the
            // writer's name.
            Assert.True(Screen.Shows("\"Cash drawer\" (disabled)\nBody:\n\"Register 2 was $5 short at close.\" (disabled)\nBy: Sam Carter on "));

            Screen.Tap("Share");
            // Share sends a chooser that wraps a SEND intent of type text/html; the subject is the
            // screen title, and the text holds the title, the body and the author line.
            var shared = Phone.Opened.Last();
            Assert.StartsWith("android.intent.action.CHOOSER android.intent.extra.INTENT={android.intent.action.SEND type=text/html", shared);
            Assert.Contains("android.intent.extra.SUBJECT=Logbook Entry for " + Day(-1), shared);
            Assert.Contains("android.intent.extra.TEXT=Title: Cash drawer\n\nBody:\nRegister 2 was $5 short at close.\n\nBy: Sam Carter on ", shared);
        }

        [Fact]
        public void WritingAnEntryNeedsTitleAndBodyAndAnEditIsSavedAsANewerEntry()
        {
            OpenLogBook();
            Screen.Tap("No entry");
            Assert.Equal("Logbook Entry for " + Day(-2), Screen.Title);
            // The title is checked first, so an empty form reports only the missing title.
            Screen.Tap("Save");
            Assert.Equal(("Notice", "Please fill in the title"), (Screen.Dialog.Title, Screen.Dialog.Message));
            Screen.Answer("OK");
            Screen.Type("1", "Slow day");
            Screen.Tap("Save");
            Assert.Equal("Please fill in the notes", Screen.Dialog.Message);
            Screen.Answer("OK");
            Screen.Type("2", "Rain all day.");
            Screen.Tap("Save");
            Assert.Equal("Entry Saved", Screen.Dialog.Title);
            Screen.Answer("OK");

            Assert.Equal("LogBook", Screen.Title);
            // The saved entry is listed under the day it was written for, two days ago, not under
            // today.
            Assert.True(Screen.Shows("# " + Day(-2) + " | (image newEntry.png)\n- Slow day | Rain all day.\n"));
            var saved = State.LogBook.Last();
            // The entry takes the signed-in user's full name, the chosen day and the Notes type.
            Assert.Equal(("Maria Lopez", DateTime.Today.AddDays(-2), "Notes"), (saved.FullName, saved.Date, saved.EntryType));

            Screen.Tap("Slow day");
            // The entry was written just now, by the device's clock.
            var by = Regex.Match(Screen.Render(), "By: Maria Lopez on (.+) at (.+)\n").Groups;
            // The screen's date and time are parsed with en-US names, for example "Sat, February
            // 14, 2026 09:05 AM".
            var written = DateTime.ParseExact(by[1].Value + " " + by[2].Value, "ddd, MMMM dd, yyyy hh:mm tt", CultureInfo.GetCultureInfo("en-US"));
            // The write time must fall within the last two minutes.
            Assert.InRange(DateTime.Now - written, TimeSpan.Zero, TimeSpan.FromMinutes(2));
            // An edit is saved as a new entry rather than changing the old one, so both bodies are
            // listed, with the edit first.
            Screen.Tap("Edit");
            Screen.Type("2", "Rain all day; patio closed.");
            Screen.Tap("Save");
            Screen.Answer("OK");
            Assert.True(Screen.Shows("- Slow day | Rain all day; patio closed.\n- Slow day | Rain all day.\n"));

            // The day's "+" and an entry's New open an empty entry of that day.
            Screen.Tap("newEntry.png");
            // The entry page opens for the same day with an empty title and body.
            Assert.True(Screen.Shows("Logbook Entry for " + Day(-2) + " ==\n-"));
            Assert.True(Screen.Shows("Title:\n\"\"\nBody:\n\"\"\n[ Save ]"));
            Screen.Back();
            Screen.Tap("Slow day");
            Screen.Tap("New");
            Assert.True(Screen.Shows("Title:\n\"\"\nBody:\n\"\"\n[ Save ]"));
        }
    }
}
