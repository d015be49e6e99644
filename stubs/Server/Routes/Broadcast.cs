// Stand-in for the back-end's broadcast messages: a unit's messages by day (newest first, paged by message count,
// filtered by text and recipient), who a message went to and who read it, the company's jobs, and sending a message
// to the employees of the chosen units and jobs (and, when dates are given, scheduled in them).
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Routing;

namespace Server
{
    public static class BroadcastMessages
    {
        public static void Map(RouteGroupBuilder api, State state)
        {
            var manager = state.Manager(api);
            manager.MapGet("getbroadcastmessage", (int unitID, int employeeID, int pageSize, int pageNumber, string text, string firstName, string lastName) =>
            {
                lock (state)
                {
                    var page = state.BroadcastMessages
                        .Where(m => m.UnitID == unitID && (employeeID == 0 || m.Recipients.Any(r => r.EmployeeID == employeeID))
                                    && (string.IsNullOrEmpty(text) || (m.MessageSubject + "\n" + m.MessageBody).Contains(text, StringComparison.OrdinalIgnoreCase)))
                        .OrderByDescending(m => m.SentDate).Skip((pageNumber - 1) * pageSize).Take(pageSize);
                    return State.Json(page.GroupBy(m => m.SentDate.ToString("dddd, MMMM dd, yyyy")).Select(day => new
                    {
                        Title = day.Key,
                        messages = day.Select(m => new { m.MessageID, m.FirstName, m.LastName, m.MessageSubject, m.MessageBody, m.SentDate, NumberOfEmployees = m.Recipients.Count })
                    }).ToList());
                }
            });
            // The message is known by its ID; the sent date the app adds names the same message.
            manager.MapGet("getemployeelistmessageread", (short unitID, int messageID, string sentDate) =>
            {
                lock (state)
                {
                    var message = state.BroadcastMessages.FirstOrDefault(m => m.MessageID == messageID && m.UnitID == unitID);
                    return State.Json((message?.Recipients ?? new List<Recipient>()).Join(state.Employees, r => r.EmployeeID, e => e.EmployeeID, (r, e) =>
                        new { MessageID = messageID, e.CompanyID, e.UnitID, e.EmployeeID, EmployeeName = e.FirstName + " " + e.LastName, r.New }).OrderBy(r => r.EmployeeName).ToList());
                }
            });
            manager.MapGet("getjoblist", () => { lock (state) return State.Json(state.Jobs.Select(j => new { JobCode = j.JobID, j.JobName }).ToList()); });
            // One message per chosen unit, to its employees of the chosen jobs, all unread; false when nobody is reached.
            manager.MapPost("postbroadcastmessage", async (HttpContext context) =>
            {
                var sent = await State.Body<Sent>(context.Request);
                var user = state.Users.First(u => u.Username == state.SessionOf(context).Username);
                var now = TimeZoneInfo.ConvertTime(DateTime.UtcNow, TimeZoneInfo.FindSystemTimeZoneById("America/Chicago"));
                lock (state)
                {
                    var messages = sent.listUnitID.Select(unit => new Broadcast
                    {
                        MessageID = state.BroadcastMessages.Max(m => m.MessageID) + 1 + sent.listUnitID.IndexOf(unit), UnitID = unit,
                        FirstName = user.FirstName, LastName = user.LastName, MessageSubject = sent.MessageSubject, MessageBody = sent.MessageBody,
                        SentDate = now,
                        Recipients = state.Employees.Where(e => e.UnitID == unit && !e.Terminated && sent.listJobID.Contains((short)e.JobID)
                                && (sent.FromDate == default || state.Shifts.Any(s => s.EmployeeID == e.EmployeeID && s.UnitID == unit && s.IsWorking
                                    && s.StartTime.Date >= sent.FromDate.Date && s.StartTime.Date <= sent.ToDate.Date)))
                            .Select(e => new Recipient { EmployeeID = e.EmployeeID, New = "Y" }).ToList()
                    }).Where(m => m.Recipients.Count > 0).ToList();
                    state.BroadcastMessages.AddRange(messages);
                    return State.Json(messages.Count > 0);
                }
            });
        }

        /// <summary>The send fields of a BroadcastMessageModel.</summary>
        class Sent
        {
            public string MessageSubject, MessageBody;
            public DateTime FromDate, ToDate;
            public List<short> listUnitID, listJobID;
        }
    }
}
