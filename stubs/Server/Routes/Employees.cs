// Stand-in for the back-end's employee calls: a unit's employees, one employee's schedule, phone number, note,
// app privileges, termination and activity log (requests off, shift trades, requests to work).
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Routing;
using Newtonsoft.Json.Linq;

namespace Server
{
    /// <summary>
    /// Every route works on the shared State under a lock on it. The phone, note, termination and
    /// privilege posts go through Change, which finds the employee by the posted EmployeeID and
    /// UnitID and answers true or false. The privilege get and post copy the seven AllowTo flags by
    /// reflection over the allow names, so each name there must match a public field of Privilege.
    /// Query dates are parsed as MM-dd-yyyy, and one in another format throws.
    /// </summary>
    public static class Employees
    {
        static readonly string[] allow = { "AllowToRequestOff", "AllowToTradeShift", "AllowToRequestToWork", "AllowToViewOtherSchedules", "AllowToEditAvailability", "AllowToChat", "AllowToCreateNewChat" };

        public static void Map(RouteGroupBuilder api, State state)
        {
            var manager = state.Manager(api);

            // ManagerEmployeeModel without IconSource: its setter would overwrite the phone.
            manager.MapGet("getemployeelist", (int unitID) =>
            {
                lock (state)
                {
                    return State.Json(state.Employees.Where(e => e.UnitID == unitID && !e.Terminated).Select(e => new
                    {
                        e.EmployeeID, e.UnitID, e.CompanyID, UnitName = UnitOf(state, e.UnitID).MemberName, e.FirstName, e.LastName,
                        EmployeeFullName = e.FirstName + " " + e.LastName, JobName = JobName(state, e.JobID), CellPhone = e.CellPhone ?? "", MgrApps_Notes = e.MgrApps_Notes ?? ""
                    }).ToList());
                }
            });

            // ScheduleModel rows, as the roster sends them.
            manager.MapGet("getemployeeschedule", (short unitID, int employeeID, string from, string to) =>
            {
                DateTime first = Day(from), last = Day(to);
                lock (state)
                {
                    return State.Json(state.Shifts.Where(s => s.UnitID == unitID && s.EmployeeID == employeeID && s.StartTime.Date >= first && s.StartTime.Date <= last)
                        .OrderBy(s => s.StartTime).Select(s => Roster.Row(state, s)).ToList());
                }
            });

            manager.MapPost("postphonenumber", async (HttpRequest request) => Change(state, await State.Body<JObject>(request), (e, body) => e.CellPhone = (string)body["CellPhone"]));
            manager.MapPost("postnotes", async (HttpRequest request) => Change(state, await State.Body<JObject>(request), (e, body) => e.MgrApps_Notes = (string)body["MgrApps_Notes"]));
            manager.MapPost("postterminateemployee", async (HttpRequest request) => Change(state, await State.Body<JObject>(request), (e, body) => e.Terminated = true));

            // The employee's AllowTo* flags with the unit's Disable* flags.
            manager.MapGet("getemployeeprivilege", (int unitID, int employeeID) =>
            {
                lock (state)
                {
                    var employee = state.Employees.FirstOrDefault(e => e.UnitID == unitID && e.EmployeeID == employeeID);
                    var unit = UnitOf(state, unitID);
                    if (employee == null || unit == null)
                    {
                        return Results.NotFound();
                    }
                    var answer = JObject.FromObject(unit.Disable);
                    foreach (var name in allow)
                    {
                        answer[name] = (bool)typeof(Privilege).GetField(name).GetValue(employee.Privilege);
                    }
                    answer["UnitID"] = unitID;
                    answer["EmployeeID"] = employeeID;
                    answer["FirstName"] = employee.FirstName;
                    answer["LastName"] = employee.LastName;
                    return State.Json(answer);
                }
            });
            // Only the AllowTo* flags are the employee's; the Disable* ones arrive false and are the unit's.
            manager.MapPost("postemployeeprivilege", async (HttpRequest request) => Change(state, await State.Body<JObject>(request), (e, body) =>
            {
                foreach (var name in allow)
                {
                    typeof(Privilege).GetField(name).SetValue(e.Privilege, (bool)body[name]);
                }
            }));

            // EmployeeActivityModel items of the three Types the activity page splits on; times are naive server time.
            manager.MapGet("getemployeeactivity", (int unitID, int employeeID) =>
            {
                lock (state)
                {
                    var name = NameOf(state, employeeID);
                    var items = new List<object>();
                    items.AddRange(state.RequestsOff.Where(r => r.UnitID == unitID && r.EmployeeID == employeeID).Select(r => new
                    {
                        Type = "Request Off", StartTimeRequestOff = Time(r.StartTime), EndTimeRequestOff = Time(r.EndTime), r.Status,
                        CommentRequestOff = r.Comment, RequestedAt = "Requested: " + Time(r.RequestedAt)
                    }));
                    items.AddRange(state.ShiftTrades.Select(t => (Trade: t, Shift: state.Shifts.First(s => s.ScheduleID == t.ScheduleID)))
                        .Where(x => x.Shift.UnitID == unitID && (x.Shift.EmployeeID == employeeID || x.Trade.RequestingEmployeeID == employeeID)).Select(x => new
                        {
                            Type = "Shift Trade", StartTimeShiftTrade = Time(x.Shift.StartTime), EndTimeShiftTrade = Time(x.Shift.EndTime), JobName = JobName(state, x.Shift.JobID),
                            EmployeeName = NameOf(state, x.Shift.EmployeeID), RequestingEmployeeName = NameOf(state, x.Trade.RequestingEmployeeID), MainEmployeeName = name,
                            CommentShiftTrade = x.Trade.Comments, RequestedAtShiftTrade = Time(x.Trade.DateRequested)
                        }));
                    items.AddRange(state.RequestsToWork.Where(r => r.UnitID == unitID && r.EmployeeID == employeeID).Select(r => new
                    {
                        Type = "Request To Work", RequestedDate = r.RequestedDate.ToString("ddd M/d/yy", CultureInfo.InvariantCulture), r.MsgBody, SentDate = Time(r.SentDate)
                    }));
                    return State.Json(items);
                }
            });
        }

        /// <summary>Applies a change to the employee the posted model names; true when there is one.</summary>
        static IResult Change(State state, JObject body, Action<Employee, JObject> change)
        {
            lock (state)
            {
                var employee = state.Employees.FirstOrDefault(e => e.EmployeeID == (int)body["EmployeeID"] && e.UnitID == (short)body["UnitID"]);
                if (employee != null)
                {
                    change(employee, body);
                }
                return State.Json(employee != null);
            }
        }

        static Unit UnitOf(State state, int unitID) => state.Companies.SelectMany(c => c.Units).FirstOrDefault(u => u.MemberID == unitID);

        static string JobName(State state, int jobID) => state.Jobs.FirstOrDefault(j => j.JobID == jobID)?.JobName ?? "";

        /// <summary>An employee's full name; an open shift (EmployeeID 0) has none.</summary>
        static string NameOf(State state, int employeeID) =>
            state.Employees.Where(e => e.EmployeeID == employeeID).Select(e => e.FirstName + " " + e.LastName).FirstOrDefault() ?? "Open shift";

        static string Time(DateTime time) => time.ToString("yyyy-MM-ddTHH:mm:ss", CultureInfo.InvariantCulture);

        static DateTime Day(string date) => DateTime.ParseExact(date, "MM-dd-yyyy", CultureInfo.InvariantCulture);
    }
}
