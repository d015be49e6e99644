/*
 * Drives the app's Reports screens through the headless Screen and Phone doubles, checking the
 * list of reports, yesterday's HTML in the web view, the emailed copy in the app's cache,
 * refusals, and the download progress. Most tests sign in and open Reports through OpenReports.
 * The progress test instead calls the report service directly inside Phone.Run. Tests that change
 * the shared server State take its lock and restore the company setting and shift list in a
 * finally block, so later tests still see the seeded data.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading;
using DalviTec.Helpers;
using DalviTec.Services;
using Headless;
using Xunit;

namespace DalviTec.Tests
{
    public class ReportsTests : AppTest
    {
        /// <summary>
        /// Reports cover the previous day. The email file name uses this month-day-year form with
        /// dashes, and so does the date argument the service test passes.
        /// </summary>
        static string Yesterday => DateTime.Today.AddDays(-1).ToString("MM-dd-yyyy");

        /// <summary>
        /// Sign-in has to come first, because the Reports item is only reachable from the signed-in
        /// app's menu.
        /// </summary>
        static void OpenReports()
        {
            SignIn();
            Screen.Menu();
            Screen.Tap("Reports");
        }

        [Fact]
        public void ReportListOffersTheThreeReports()
        {
            OpenReports();

            Assert.Equal("Reports", Screen.Title);
            Assert.True(Screen.Shows("Clock In Clock Out Exceptions Report") && Screen.Shows("Employee Overtime Report") && Screen.Shows("No Clock Out Report"));
            // The reporting app's button stays hidden.
            Assert.False(Screen.Shows("FenviLia Reporting app"));
        }

        [Fact]
        public void OpeningAReportShowsYesterdaysHtml()
        {
            OpenReports();
            Screen.Tap("No Clock Out Report");

            Assert.Equal("No Clock Out Report", Screen.Title);
            // The heading joins the report name to yesterday's weekday name, so the expected text
            // follows the day the test runs on.
            Assert.True(Screen.Shows("WebView: html") && Screen.Shows("No Clock Out Report FenviLia Diner, " + DateTime.Today.AddDays(-1).ToString("dddd")));
            // No progress text is left on screen once the download has finished.
            Assert.False(Screen.Shows("% completed"));
        }

        [Fact]
        public void EmailWritesTheReportToTheAppsCacheAndSharesItThroughAContentUri()
        {
            OpenReports();
            Screen.Tap("Clock In Clock Out Exceptions Report");
            Screen.Tap("Email");

            var name = "Clock In Clock Out Exceptions Report " + Yesterday + ".html";
            // The email path writes to the app's private cache folder under its package name. The
            // next line checks that nothing went to the public Download folder.
            var file = Path.Combine(Phone.Folder, "data", "data", "com.fenvilia.dalvitec", "cache", name);
            Assert.False(File.Exists(Path.Combine(Phone.Folder, "storage", "emulated", "0", "Download", name)));
            var html = File.ReadAllText(file);
            Assert.Contains("<tr><td>Ben Clark</td><td>Server</td><td>11:00 AM - 7:00 PM</td><td>11:05 AM</td><td>-</td><td>No clock out</td></tr>", html);
            Assert.Contains("<td>Dan Evans</td><td>Shift Lead</td><td>2:00 PM - 10:00 PM</td><td>1:55 PM</td><td>9:30 PM</td><td>Early clock out (30 min)</td>", html);
            Assert.DoesNotContain("Ann Baker", html);
            // The chooser wraps a SEND intent whose stream is a content URI from the file
            // provider. The file name is percent-escaped in that URI, so its spaces appear as %20.
            Assert.Equal("android.intent.action.CHOOSER android.intent.extra.INTENT={android.intent.action.SEND type=text/html android.intent.extra.SUBJECT=FenviLia Report "
                + "android.intent.extra.STREAM=content://com.fenvilia.dalvitec.fileprovider/cache/" + Uri.EscapeDataString(name) + "} android.intent.extra.TITLE=Share via", Phone.Opened.Last());
        }

        [Fact]
        public void ARefusedReportGoesBackAndAnEmptyOneIsADownloadError()
        {
            OpenReports();
            var company = State.Companies.First(c => c.CompanyID == 1);
            // A copy of the shift list is taken first, because removing yesterday's shifts below
            // would break later tests unless the list is put back in finally.
            var shifts = State.Shifts.ToList();
            try
            {
                // Switched off after the list was shown: the report is refused and the list drops its button.
                lock (State) company.NoCOReportSetting = false;
                Screen.Tap("No Clock Out Report");
                Assert.Equal("Reports", Screen.Title);
                Assert.False(Screen.Shows("No Clock Out Report"));

                // Nobody was scheduled yesterday: there is no report.
                lock (State) State.Shifts.RemoveAll(s => s.StartTime.Date == DateTime.Today.AddDays(-1));
                // With no shifts yesterday, the overtime report comes back empty, and the app
                // shows a download error instead of a page.
                Screen.Tap("Employee Overtime Report");
                Assert.Equal("Download Error", Screen.Dialog.Title);
                Screen.Answer("OK");
                Assert.Equal("Reports", Screen.Title);
            }
            finally
            {
                // The restore takes the same lock that guarded the changes above. It runs even
                // when an assertion failed, so the setting and the shifts are always put back.
                lock (State)
                {
                    company.NoCOReportSetting = true;
                    State.Shifts.Clear();
                    State.Shifts.AddRange(shifts);
                }
            }
        }

        [Fact]
        public void TheDownloadReportsItsProgressThenHandsOverTheWholeReport()
        {
            SignIn();
            var reports = new List<DownloadBytesProgress>();
            ServiceResult<string> result = null;
            // The call runs inside Phone.Run so it has completed before the assertions. Each
            // progress report is appended to reports through the Progress callback.
            Phone.Run(async () => result = await ServiceController.GetReportHtml<string>(null, "37", Yesterday, new Progress<DownloadBytesProgress>(reports.Add), CancellationToken.None));

            Assert.True(result.IsOK);
            Assert.Contains("Employee Overtime Report", result.Result);
            // Fractions of the announced length, climbing; only the last report is finished, with every byte.
            Assert.True(reports.Count > 1);
            Assert.All(reports.SkipLast(1), r => Assert.False(r.IsFinished || r.PercentComplete <= 0 || r.PercentComplete > 1));
            // The sorted and unsorted sequences must be equal, so the percentage never drops from
            // one report to the next.
            Assert.Equal(reports.Select(r => r.PercentComplete).OrderBy(p => p), reports.Select(r => r.PercentComplete));
            Assert.True(reports.Last().IsFinished && reports.Last().PercentComplete == 1);
            // The finished report carries the whole body, so decoding its bytes as UTF-8 must give
            // exactly the returned string.
            Assert.Equal(result.Result, Encoding.UTF8.GetString(reports.Last().SourceBytes));
        }
    }
}
