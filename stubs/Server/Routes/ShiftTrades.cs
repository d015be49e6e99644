// Stand-in for the back-end's shift trades: the unit's pending trades (ShiftTradeModel, built on the shifts they
// trade, with each employee's hours of that week), and approving (the shift passes to the requesting employee)
// or rejecting one. A trade has no id on the wire: it is found by its shift's unit, owner, job and times and by
// the requesting employee.
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Routing;
using Newtonsoft.Json.Linq;

namespace Server
{
    public static class ShiftTrades
    {
        public static void Map(RouteGroupBuilder api, State state)
        {
            var manager = state.Manager(api);
            manager.MapGet("getpendingshifttrade", (int unitID) =>
            {
                lock (state)
                {
                    return State.Json(state.ShiftTrades.Where(t => t.Status == "Pending")
                        .Select(t => (Trade: t, Shift: state.Shifts.First(s => s.ScheduleID == t.ScheduleID)))
                        .Where(p => p.Shift.UnitID == unitID).Select(p => Model(state, p.Trade, p.Shift)).ToList());
                }
            });
            manager.MapPost("postapproveshifttrade", async (HttpRequest request) => Decide(state, await State.Body<JObject>(request), "Approved"));
            manager.MapPost("postrejectshifttrade", async (HttpRequest request) => Decide(state, await State.Body<JObject>(request), "Rejected"));
        }

        /// <summary>Marks the pending trade the model names; an approved one gives its shift to the requesting employee.
        /// False when no pending trade matches (e.g. it was decided meanwhile).</summary>
        static IResult Decide(State state, JObject model, string status)
        {
            lock (state)
            {
                var trade = state.ShiftTrades.FirstOrDefault(t => t.Status == "Pending" && t.RequestingEmployeeID == (int)model["RequestingEmployeeID"]
                    && state.Shifts.Any(s => s.ScheduleID == t.ScheduleID && s.UnitID == (short)model["UnitID"] && s.EmployeeID == (int)model["EmployeeID"]
                        && s.JobID == (int)model["JobID"] && s.StartTime == (DateTime)model["StartTime"] && s.EndTime == (DateTime)model["EndTime"]));
                if (trade == null)
                {
                    return State.Json(false);
                }
                trade.Status = status;
                if (status == "Approved")
                {
                    state.Shifts.First(s => s.ScheduleID == trade.ScheduleID).EmployeeID = trade.RequestingEmployeeID;
                }
                return State.Json(true);
            }
        }

        static Dictionary<string, object> Model(State state, ShiftTrade trade, Shift shift)
        {
            var giver = state.Employees.FirstOrDefault(e => e.EmployeeID == shift.EmployeeID);
            var taker = state.Employees.First(e => e.EmployeeID == trade.RequestingEmployeeID);
            var model = new Dictionary<string, object>
            {
                ["CompanyID"] = state.Companies.First(c => c.Units.Any(u => u.MemberID == shift.UnitID)).CompanyID,
                ["UnitID"] = shift.UnitID,
                ["EmployeeID"] = shift.EmployeeID,
                ["RequestingEmployeeID"] = taker.EmployeeID,
                ["JobID"] = shift.JobID,
                ["JobName"] = state.Jobs.First(j => j.JobID == shift.JobID).JobName,
                ["Comments"] = trade.Comments,
                ["StartTime"] = shift.StartTime,
                ["EndTime"] = shift.EndTime,
                ["DatePosted"] = trade.DatePosted,
                ["DateRequested"] = trade.DateRequested,
                ["FirstName"] = giver?.FirstName,
                ["LastName"] = giver?.LastName,
                ["RequestingFirstName"] = taker.FirstName,
                ["RequestingLastName"] = taker.LastName,
                ["OverlapMessage"] = trade.OverlapMessage,
                ["ListBoxName"] = (giver == null ? "Open shift" : giver.FirstName + " " + giver.LastName) + " to " + taker.FirstName + " " + taker.LastName,
                ["HideBreakTimes"] = shift.HideBreakTimes,
                ["NumberOfBreaks"] = shift.Breaks.Count
            };
            Hours(state, shift, shift.EmployeeID, "EmployeeTradingHour", model);
            Hours(state, shift, taker.EmployeeID, "EmployeeRequestingHour", model);
            Roster.AddBreaks(model, shift);
            return model;
        }

        /// <summary>An employee's hours in the week (Sunday to Saturday) of the traded shift: Sofar the clocked hours,
        /// Remaining those of the shifts not yet started, Total both.</summary>
        static void Hours(State state, Shift traded, int employeeID, string prefix, Dictionary<string, object> model)
        {
            var week = traded.StartTime.Date.AddDays(-(int)traded.StartTime.DayOfWeek);
            var shifts = state.Shifts.Where(s => s.EmployeeID == employeeID && employeeID != 0 && s.IsWorking && s.UnitID == traded.UnitID
                && s.StartTime >= week && s.StartTime < week.AddDays(7)).ToList();
            var sofar = Math.Round(shifts.Where(s => s.ClockIn != null && s.ClockOut != null).Sum(s => (s.ClockOut.Value - s.ClockIn.Value).TotalHours), 2);
            var remaining = Math.Round(shifts.Where(s => s.StartTime > DateTime.Now).Sum(s => (s.EndTime - s.StartTime).TotalHours), 2);
            model[prefix + "Sofar"] = sofar;
            model[prefix + "Remaining"] = remaining;
            model[prefix + "Total"] = Math.Round(sofar + remaining, 2);
        }
    }
}
