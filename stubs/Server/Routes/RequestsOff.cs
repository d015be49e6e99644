// Stand-in for the back-end's requests off: the unit's list (one row per date), approving and denying dates,
// and the unit's request dates (earliest allowed date, maximum days in advance, blocked dates).
using System;
using System.Globalization;
using System.Linq;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Routing;
using Newtonsoft.Json.Linq;

namespace Server
{
    public static class RequestsOff
    {
        public static void Map(RouteGroupBuilder api, State state)
        {
            var manager = state.Manager(api);

            // The requests off of the unit dated from today to days ahead, all statuses (the app filters the pending).
            manager.MapGet("getrequestofflist", (int unitID, int days, HttpContext context) =>
            {
                var company = state.SessionOf(context).CompanyID;
                lock (state)
                {
                    return State.Json(state.RequestsOff.Where(r => r.UnitID == unitID && r.Date >= DateTime.Today && r.Date < DateTime.Today.AddDays(days)
                        && state.Employees.Any(e => e.EmployeeID == r.EmployeeID && e.CompanyID == company)).OrderBy(r => r.Date).Select(r =>
                    {
                        var employee = state.Employees.First(e => e.EmployeeID == r.EmployeeID);
                        return new
                        {
                            r.ScheduleID, CompanyID = company, r.UnitID, r.EmployeeID, Date = Iso(r.Date), EmployeeName = employee.FirstName + " " + employee.LastName,
                            state.Jobs.First(j => j.JobID == employee.JobID).JobName, StartTime = Iso(r.StartTime), EndTime = Iso(r.EndTime),
                            RequestedAt = "Requested at: " + Iso(r.RequestedAt), r.Comment, r.RejectReason, r.Status, Approved = r.Status == "Approved"
                        };
                    }).ToList());
                }
            });

            // The dates posted (by ScheduleID) become "Approved" or "Denied" as their Approved flag says.
            manager.MapPost("postmanagerequestoff", async (HttpContext context) =>
            {
                var company = state.SessionOf(context).CompanyID;
                var rows = await State.Body<JArray>(context.Request);
                lock (state)
                {
                    var found = rows.Select(row => state.RequestsOff.FirstOrDefault(r => r.ScheduleID == (int)row["ScheduleID"]
                        && state.Employees.Any(e => e.EmployeeID == r.EmployeeID && e.CompanyID == company))).ToList();
                    if (found.Count == 0 || found.Contains(null))
                    {
                        return State.Json(false);
                    }
                    for (int i = 0; i < found.Count; i++)
                    {
                        found[i].Status = (bool)rows[i]["Approved"] ? "Approved" : "Denied";
                        found[i].RejectReason = (string)rows[i]["RejectReason"];
                    }
                }
                return State.Json(true);
            });

            manager.MapGet("getearliestallowedrequestoffdate", (short unitID, HttpContext context) =>
                Answer(state, context, unitID, unit => unit.EarliestAllowedRequestOffDate));
            manager.MapGet("getmaximumrequestoffdays", (short unitID, HttpContext context) =>
                Answer(state, context, unitID, unit => unit.MaximumRequestOffDays));
            // Blocked dates from the date given (MM-dd-yyyy) on, at midnight, with their reason in Notes.
            manager.MapGet("getblockeddates", (short unitID, string date, HttpContext context) =>
            {
                var from = DateTime.ParseExact(date, "MM-dd-yyyy", CultureInfo.InvariantCulture);
                return Answer(state, context, unitID, unit => unit.BlockedDates.Where(b => b.Date >= from).OrderBy(b => b.Date)
                    .Select(b => new { UnitID = unitID, b.Date, b.Notes, InfoKey = "BlockRequestOff", InfoValue = "Block" }).ToList());
            });

            manager.MapPost("postearliestallowedrequestoff", async (HttpContext context) =>
            {
                var model = await State.Body<JObject>(context.Request);
                return Answer(state, context, (short)model["UnitID"], unit =>
                {
                    unit.EarliestAllowedRequestOffDate = ((DateTime)model["Date"]).Date;
                    return true;
                });
            });
            manager.MapPost("postmaximumadvancerequestoffdays", async (HttpContext context) =>
            {
                var model = await State.Body<JObject>(context.Request);
                return Answer(state, context, (short)model["UnitID"], unit =>
                {
                    if (!short.TryParse((string)model["InfoValue"], out var days) || days < 1 || days > 365)
                    {
                        return false;
                    }
                    unit.MaximumRequestOffDays = days;
                    return true;
                });
            });
            // InfoValue "Block" blocks the date with Notes as its reason; "Allow" unblocks it.
            manager.MapPost("postblockrequestoff", async (HttpContext context) =>
            {
                var model = await State.Body<JObject>(context.Request);
                var date = ((DateTime)model["Date"]).Date;
                var action = (string)model["InfoValue"];
                return Answer(state, context, (short)model["UnitID"], unit =>
                {
                    if (date == DateTime.MinValue || action != "Block" && action != "Allow")
                    {
                        return false;
                    }
                    unit.BlockedDates.RemoveAll(b => b.Date == date);
                    if (action == "Block")
                    {
                        unit.BlockedDates.Add(new BlockedDate { Date = date, Notes = (string)model["Notes"] });
                    }
                    return true;
                });
            });
        }

        static string Iso(DateTime date) => date.ToString("yyyy-MM-ddTHH:mm:ss", CultureInfo.InvariantCulture);

        /// <summary>What the unit (of the signed-in company) gives, or 404 for a unit not found.</summary>
        static IResult Answer(State state, HttpContext context, short unitID, Func<Unit, object> answer)
        {
            var company = state.SessionOf(context).CompanyID;
            lock (state)
            {
                var unit = state.Companies.First(c => c.CompanyID == company).Units.FirstOrDefault(u => u.MemberID == unitID);
                return unit == null ? Results.NotFound() : State.Json(answer(unit));
            }
        }
    }
}
