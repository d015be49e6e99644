// Stand-in for the back-end's reports: the company's No Clock Out setting, and yesterday's labor reports
// (36 Clock In Clock Out Exceptions, 37 Employee Overtime, 40 No Clock Out) computed as HTML from the shifts
// and their punches (Shift.ClockIn/ClockOut), one section per unit of the company signed in to.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Net;
using System.Text;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Routing;

namespace Server
{
    /// <summary>
    /// Each report request finds the signed-in company and parses the date. Then, under the state
    /// lock, it gathers each unit's worked, assigned shifts that start in the seven days ending on
    /// that date, keeps only the units with a shift on the date itself, and passes them to Html
    /// with a row builder for that report. Exceptions rounds each punch's offset from its planned
    /// time to whole minutes: a clock in 12 minutes late reads "Late clock in (12 min)", while 5
    /// minutes passes. Overtime is the hours above 40 in that seven-day window.
    /// </summary>
    public static class Reports
    {
        /// <summary>Minutes a punch may be off the schedule before it is an exception.</summary>
        const int Grace = 5;

        public static void Map(RouteGroupBuilder api, State state)
        {
            var manager = state.Manager(api);
            // The call names no unit: the setting is the company's.
            manager.MapGet("getnocoreportsetting", (HttpContext context) => State.Json(Company(state, context).NoCOReportSetting));
            // The bytes go out with their Content-Length (the app's progress reads it). A day on which no unit of
            // the company had anyone scheduled has no report: an empty body.
            manager.MapGet("getreporthtml", (string reportID, string reportDate, HttpContext context) =>
            {
                var company = Company(state, context);
                if (!DateTime.TryParseExact(reportDate, "MM-dd-yyyy", CultureInfo.InvariantCulture, DateTimeStyles.None, out var date))
                {
                    return Results.BadRequest();
                }
                if (reportID == "40" && !company.NoCOReportSetting)
                {
                    return Results.StatusCode(StatusCodes.Status403Forbidden);
                }
                string html;
                lock (state)
                {
                    var units = company.Units.Select(u => (Unit: u, Shifts: state.Shifts
                        .Where(s => s.UnitID == u.MemberID && s.EmployeeID != 0 && s.IsWorking && s.StartTime.Date > date.AddDays(-7) && s.StartTime.Date <= date).ToList()))
                        .Where(u => u.Shifts.Any(s => s.StartTime.Date == date)).ToList();
                    switch (reportID)
                    {
                        case "36":
                            html = Html(state, company, "Clock In Clock Out Exceptions Report", date, units, "Employee|Job|Scheduled|Clock In|Clock Out|Exception",
                                shifts => shifts.Where(s => s.StartTime.Date == date).Select(s => (Shift: s, Text: Exceptions(s))).Where(p => p.Text != "")
                                    .Select(p => Row(state, p.Shift, Span(p.Shift.StartTime, p.Shift.EndTime), Time(p.Shift.ClockIn), Time(p.Shift.ClockOut), p.Text)), "No exceptions.");
                            break;
                        case "37":
                            html = Html(state, company, "Employee Overtime Report", date, units, "Employee|Job|Hours worked " + date.AddDays(-6).ToString("MM/dd", CultureInfo.InvariantCulture) + " - " + date.ToString("MM/dd", CultureInfo.InvariantCulture) + "|Overtime",
                                shifts => shifts.Where(s => s.ClockIn != null && s.ClockOut != null).GroupBy(s => s.EmployeeID)
                                    .Select(g => (Shift: g.Last(), Hours: g.Sum(s => (s.ClockOut.Value - s.ClockIn.Value).TotalHours))).OrderByDescending(p => p.Hours)
                                    .Select(p => Row(state, p.Shift, p.Hours.ToString("0.00", CultureInfo.InvariantCulture), Math.Max(0, p.Hours - 40).ToString("0.00", CultureInfo.InvariantCulture))), "No hours worked.");
                            break;
                        case "40":
                            html = Html(state, company, "No Clock Out Report", date, units, "Employee|Job|Scheduled|Clock In",
                                shifts => shifts.Where(s => s.StartTime.Date == date && s.ClockIn != null && s.ClockOut == null)
                                    .Select(s => Row(state, s, Span(s.StartTime, s.EndTime), Time(s.ClockIn))), "Everyone clocked out.");
                            break;
                        default:
                            return Results.NotFound();
                    }
                }
                return Results.Bytes(Encoding.UTF8.GetBytes(html), "text/html; charset=utf-8");
            });
        }

        static Company Company(State state, HttpContext context) => state.Companies.First(c => c.CompanyID == state.SessionOf(context).CompanyID);

        /// <summary>The punches of a shift against its schedule, e.g. "No clock out" or "Late clock in (12 min)".</summary>
        static string Exceptions(Shift s)
        {
            var found = new List<string>();
            foreach (var (name, punch, planned) in new[] { ("clock in", s.ClockIn, s.StartTime), ("clock out", s.ClockOut, s.EndTime) })
            {
                var minutes = (int)Math.Round(((punch ?? planned) - planned).TotalMinutes);
                if (punch == null || Math.Abs(minutes) > Grace)
                {
                    found.Add(punch == null ? "No " + name : (minutes < 0 ? "Early " : "Late ") + name + " (" + Math.Abs(minutes) + " min)");
                }
            }
            return string.Join(", ", found);
        }

        static string Row(State state, Shift s, params string[] cells)
        {
            var employee = state.Employees.First(e => e.EmployeeID == s.EmployeeID);
            var job = state.Jobs.FirstOrDefault(j => j.JobID == s.JobID)?.JobName;
            return "<tr>" + string.Concat(new[] { employee.FirstName + " " + employee.LastName, job }.Concat(cells).Select(c => "<td>" + WebUtility.HtmlEncode(c) + "</td>")) + "</tr>";
        }

        static string Html(State state, Company company, string title, DateTime date, List<(Unit Unit, List<Shift> Shifts)> units, string columns, Func<List<Shift>, IEnumerable<string>> rows, string none)
        {
            if (units.Count == 0)
            {
                return "";
            }
            var html = new StringBuilder("<html><head><meta charset=\"utf-8\"><style>body{font-family:sans-serif}table{border-collapse:collapse}th,td{border:1px solid #999;padding:4px}</style></head><body>");
            html.Append("<h2>" + title + "</h2><p>" + WebUtility.HtmlEncode(company.Name) + ", " + date.ToString("dddd, MMMM d, yyyy", CultureInfo.InvariantCulture) + "</p>");
            foreach (var (unit, shifts) in units)
            {
                var lines = rows(shifts).ToList();
                html.Append("<h3>" + WebUtility.HtmlEncode(unit.MemberName) + "</h3>");
                html.Append(lines.Count == 0 ? "<p>" + none + "</p>" : "<table><tr><th>" + columns.Replace("|", "</th><th>") + "</th></tr>" + string.Concat(lines) + "</table>");
            }
            return html.Append("</body></html>").ToString();
        }

        static string Time(DateTime? time) => time?.ToString("h:mm tt", CultureInfo.InvariantCulture) ?? "-";

        static string Span(DateTime start, DateTime end) => Time(start) + " - " + Time(end);
    }
}
