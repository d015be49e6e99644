// Stand-in for the back-end's employee availability: the unit's current weeks, the employees' pending change
// requests and the manager's answer to them, the manager's own changes, and the unit's setting that lets
// employees edit their availability (kept as the unit's DisableEditAvailability).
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
    /// <summary>(Named apart from the seed class Availability.)</summary>
    public static class EmployeeAvailability
    {
        static readonly List<string> days = new List<string> { "SUN", "MON", "TUE", "WED", "THU", "FRI", "SAT" };

        /// <summary>The comment of a change the manager made himself (AvailablePage), not an answer to a request.</summary>
        const string managerChange = "~Manager made this change~";

        /// <summary>An EmployeeAvailabilityManagerModel as posted.</summary>
        class Change { public string EmployeeName, ManagerComment; public bool Approved; public List<Availability> AvailabilityListModel; }

        public static void Map(RouteGroupBuilder api, State state)
        {
            var manager = state.Manager(api);
            manager.MapGet("getfirsthourofbusinessday", (HttpContext context) => State.Json(Company(state, context).FirstHourOfBusinessDay));

            manager.MapGet("getemployeeavailability", (int unitID) =>
            {
                lock (state)
                {
                    return State.Json(state.Employees.Where(e => e.UnitID == unitID && !e.Terminated)
                        .SelectMany(e => Week(state.Availability.Where(a => a.EmployeeID == e.EmployeeID)).Select(a => Row(e, a))).ToList());
                }
            });

            // RequestedAt is "label: time", the form the model's setter reads.
            manager.MapGet("getpendingemployeeavailability", (int unitID) =>
            {
                lock (state)
                {
                    return State.Json(state.PendingAvailability.Where(r => r.Approved == null).OrderBy(r => r.RequestedAt)
                        .Select(r => (Request: r, Employee: state.Employees.First(e => e.EmployeeID == r.EmployeeID))).Where(p => p.Employee.UnitID == unitID)
                        .Select(p => new
                        {
                            EmployeeName = p.Employee.FirstName + " " + p.Employee.LastName,
                            RequestedAt = "Requested at: " + p.Request.RequestedAt.ToString("yyyy-MM-dd HH:mm", CultureInfo.InvariantCulture),
                            p.Request.ManagerComment,
                            AvailabilityListModel = Week(p.Request.AvailabilityListModel).Select(a => Row(p.Employee, a))
                        }).ToList());
                }
            });

            // An answer to a request (approved: its week becomes the current one), or the manager's own week for an
            // employee. The rows' EmployeeID tells whose week it is.
            manager.MapPost("manageemployeeavailability", async (HttpContext context) =>
            {
                var change = await State.Body<Change>(context.Request);
                var company = state.SessionOf(context).CompanyID;
                var rows = change.AvailabilityListModel ?? new List<Availability>();
                var id = rows.Select(a => a.EmployeeID).FirstOrDefault(i => i > 0);
                lock (state)
                {
                    var employee = state.Employees.FirstOrDefault(e => e.CompanyID == company && e.EmployeeID == id);
                    var request = employee == null || change.ManagerComment == managerChange ? null
                        : state.PendingAvailability.FirstOrDefault(r => r.EmployeeID == employee.EmployeeID && r.Approved == null);
                    if (request == null && change.ManagerComment != managerChange || employee == null || rows.Any(a => !days.Contains(a.DOW)))
                    {
                        return State.Json(false);
                    }
                    if (request != null)
                    {
                        request.Approved = change.Approved;
                        request.ManagerComment = change.ManagerComment;
                    }
                    if (change.Approved)
                    {
                        state.Availability.RemoveAll(a => a.EmployeeID == employee.EmployeeID);
                        state.Availability.AddRange((request?.AvailabilityListModel ?? rows).Select(a => new Availability
                        {
                            EmployeeID = employee.EmployeeID, DOW = a.DOW, Available = a.Available, Comments = a.Comments, StartTime = a.StartTime, EndTime = a.EndTime
                        }));
                    }
                    return State.Json(true);
                }
            });

            manager.MapGet("getavailabilityfilllist", (int unitID, HttpContext context) =>
            {
                // An all-day option ends a minute before the business day starts again.
                var first = Company(state, context).FirstHourOfBusinessDay * 60;
                return State.Json(new[] { "Available between...", "Available all day", "Unavailable between...", "Unavailable all day" }.Select((d, i) => new
                {
                    SortOrder = i.ToString(), Description = d, StartTime = TimeSpan.FromMinutes(first).ToString(), EndTime = TimeSpan.FromMinutes(i % 2 == 1 ? (first + 1439) % 1440 : first).ToString()
                }));
            });

            manager.MapGet("getemployeeavailabilitysetting", (int unitID, HttpContext context) =>
                Company(state, context).Units.FirstOrDefault(u => u.MemberID == unitID) is Unit unit ? State.Json(!unit.Disable.DisableEditAvailability) : Results.NotFound());

            // Setting "Y": employees may edit their availability, as the app's switch reads it.
            manager.MapPost("postemployeeavailabilitysetting", async (HttpContext context) =>
            {
                var setting = await State.Body<JObject>(context.Request);
                var unit = Company(state, context).Units.FirstOrDefault(u => u.MemberID == (int)setting["UnitID"]);
                if (unit == null)
                {
                    return Results.NotFound();
                }
                lock (state)
                {
                    unit.Disable.DisableEditAvailability = (string)setting["Setting"] == "N";
                }
                return State.Json(true);
            });
        }

        static Company Company(State state, HttpContext context) => state.Companies.First(c => c.CompanyID == state.SessionOf(context).CompanyID);

        /// <summary>A week's rows in day order, the ranges of a day by start.</summary>
        static IEnumerable<Availability> Week(IEnumerable<Availability> rows) => rows.OrderBy(a => days.IndexOf(a.DOW)).ThenBy(a => a.StartTime);

        /// <summary>An EmployeeAvailabilityModel, in the model's order (Newtonsoft sets properties in JSON order).</summary>
        static object Row(Employee e, Availability a) => new
        {
            e.CompanyID, e.UnitID, e.EmployeeID, e.FirstName, e.LastName, a.DOW, StartHour = a.StartTime.Hours, StartMinute = a.StartTime.Minutes,
            EndHour = a.EndTime.Hours, EndMinute = a.EndTime.Minutes, a.Available, a.Comments
        };
    }
}
