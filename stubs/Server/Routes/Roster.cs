// Stand-in for the back-end's roster: the company's calendar setting, a unit's calendar events, the shifts of a day
// (ScheduleModel rows) and the labor forecast (scheduled hours and dollars summed from those shifts).
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Routing;

namespace Server
{
    public static class Roster
    {
        public static void Map(RouteGroupBuilder api, State state)
        {
            var manager = state.Manager(api);
            manager.MapGet("getcalendarsetting", (HttpContext context) =>
                State.Json(state.Companies.First(c => c.CompanyID == state.SessionOf(context).CompanyID).CalendarSetting));
            // Events that overlap the days from..to.
            manager.MapGet("getcalendarevents", (short unitID, string from, string to) =>
            {
                lock (state)
                {
                    return State.Json(state.CalendarEvents.Where(e => e.UnitID == unitID && e.StartDateTime < Day(to).AddDays(1) && e.EndDateTime >= Day(from))
                        .OrderBy(e => e.StartDateTime).Select(e => new
                        {
                            CompanyID = Unit(state, e.UnitID).CompanyID, e.UnitID, e.Title, e.PromoTypeName, e.VisibilityDescription, e.Description,
                            e.IsAllDay, IsRecurring = "N", e.StartDateTime, e.EndDateTime, e.UserFirstName, e.UserLastName, e.CreatedOn
                        }).ToList());
                }
            });
            manager.MapGet("getemployeeworkingondate", (int unitID, string date) =>
            {
                lock (state)
                {
                    return State.Json(state.Shifts.Where(s => s.UnitID == unitID && s.StartTime.Date == Day(date)).Select(s => Row(state, s)).ToList());
                }
            });
            // One row per forecast day in from..to; the scheduled figures are those of the day's working shifts.
            manager.MapGet("getlaborforecast", (short unitID, string from, string to) =>
            {
                lock (state)
                {
                    return State.Json(state.LaborForecasts.Where(f => f.UnitID == unitID && f.BusinessDate >= Day(from) && f.BusinessDate <= Day(to)).Select(f =>
                    {
                        var shifts = state.Shifts.Where(s => s.UnitID == unitID && s.IsWorking && s.StartTime.Date == f.BusinessDate).ToList();
                        var hours = shifts.Sum(s => (s.EndTime - s.StartTime).TotalHours);
                        var dollars = shifts.Sum(s => double.Parse(s.ShiftCost ?? "0", CultureInfo.InvariantCulture));
                        return new
                        {
                            CompanyID = Unit(state, unitID).CompanyID, f.UnitID, WeekStartDate = f.BusinessDate.AddDays(-(int)f.BusinessDate.DayOfWeek), f.BusinessDate,
                            ScheduledRegularHours = hours, ScheduledOvertimeHours = 0.0, ScheduledTotalHours = hours,
                            ScheduledRegularDollars = dollars, ScheduledOvertimeDollars = 0.0, ScheduledTotalDollars = dollars, f.ForeCastSales
                        };
                    }).ToList());
                }
            });
        }

        /// <summary>A date as the app sends it ("MM-dd-yyyy").</summary>
        public static DateTime Day(string date) => DateTime.ParseExact(date, "MM-dd-yyyy", CultureInfo.InvariantCulture);

        static Company Unit(State state, int unitID) => state.Companies.First(c => c.Units.Any(u => u.MemberID == unitID));

        /// <summary>
        /// A shift as a ScheduleModel, its fields in the model's order (IsWorking after the times and JobID, since its setter
        /// reads them). EmployeeID 0 is the open shift "Unassigned".
        /// </summary>
        public static Dictionary<string, object> Row(State state, Shift s)
        {
            var e = state.Employees.FirstOrDefault(x => x.EmployeeID == s.EmployeeID);
            var row = new Dictionary<string, object>
            {
                ["ScheduleID"] = s.ScheduleID, ["CompanyID"] = Unit(state, s.UnitID).CompanyID, ["UnitID"] = s.UnitID,
                ["UnitName"] = Unit(state, s.UnitID).Units.First(u => u.MemberID == s.UnitID).MemberName, ["EmployeeID"] = s.EmployeeID,
                ["EmployeeName"] = e == null ? "Unassigned" : e.FirstName + " " + e.LastName, ["FirstName"] = e?.FirstName, ["LastName"] = e?.LastName,
                ["JobID"] = s.JobID, ["JobName"] = state.Jobs.FirstOrDefault(j => j.JobID == s.JobID)?.JobName, ["BusinessDate"] = s.StartTime.Date,
                ["StartTime"] = s.StartTime, ["EndTime"] = s.EndTime, ["CellPhone"] = e?.CellPhone, ["MgrApps_Notes"] = e?.MgrApps_Notes,
                ["IsWorking"] = s.IsWorking, ["Comments"] = s.Comments, ["ShiftCost"] = s.ShiftCost, ["HideBreakTimes"] = s.HideBreakTimes,
                ["NumberOfBreaks"] = s.Breaks.Count
            };
            AddBreaks(row, s);
            return row;
        }

        /// <summary>The shift's breaks as the models' Break1..Break5 fields.</summary>
        public static void AddBreaks(IDictionary<string, object> row, Shift s)
        {
            for (int i = 0; i < s.Breaks.Count && i < 5; i++)
            {
                var b = s.Breaks[i];
                row["Break" + (i + 1) + "StartMinute"] = b.StartMinute;
                row["Break" + (i + 1) + "EndMinute"] = b.StartMinute.AddMinutes(b.Length);
                row["Break" + (i + 1) + "Length"] = b.Length;
                row["Break" + (i + 1) + "IsPaid"] = b.IsPaid;
            }
        }
    }
}
