// Stand-in for the back-end's log book: a unit's entries by day, the search of their text, and new entries.
// Dates are naive midnights and CreatedOn the server's wall time (UTC-5), as the app reads them.
using System;
using System.Globalization;
using System.Linq;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Routing;

namespace Server
{
    public static class LogBook
    {
        public static void Map(RouteGroupBuilder api, State state)
        {
            var manager = state.Manager(api);
            // Every day of the range answers: its entries (newest first), or one placeholder row (date only) that the page shows as "No entry".
            manager.MapGet("getlogbook", (short unitID, string from, string to) =>
            {
                var first = DateTime.ParseExact(from, "MM-dd-yyyy", CultureInfo.InvariantCulture);
                var last = DateTime.ParseExact(to, "MM-dd-yyyy", CultureInfo.InvariantCulture);
                lock (state)
                {
                    var days = Enumerable.Range(0, Math.Max(0, (last - first).Days + 1)).Select(d => first.AddDays(d));
                    return State.Json(days.SelectMany(day =>
                    {
                        var entries = state.LogBook.Where(e => e.UnitID == unitID && e.Date == day).OrderByDescending(e => e.CreatedOn).Select(e => Row(state, e)).ToList();
                        return entries.Count > 0 ? entries : new[] { (object)new { Date = day, Subject = (string)null, Body = (string)null, CreatedOn = (string)null } }.ToList();
                    }).ToList());
                }
            });
            // Entries whose title or text holds the key word (ignoring case), newest first, one page.
            manager.MapGet("getlogbooksearch", (short unitID, string keyWord, int pageSize, int pageNumber) =>
            {
                lock (state)
                {
                    return State.Json(state.LogBook
                        .Where(e => e.UnitID == unitID && ((e.Subject ?? "") + "\n" + e.Body).Contains(keyWord ?? "", StringComparison.OrdinalIgnoreCase))
                        .OrderByDescending(e => e.Date).ThenByDescending(e => e.CreatedOn)
                        .Skip((pageNumber - 1) * pageSize).Take(pageSize).Select(e => Row(state, e)).ToList());
                }
            });
            // The model has no entry id, so every save adds an entry, by the signed-in user, now.
            manager.MapPost("updatelogbook", async (HttpContext context) =>
            {
                var entry = await State.Body<LogEntry>(context.Request);
                var user = state.Users.First(u => u.Username == state.SessionOf(context).Username);
                entry.Date = entry.Date.Date;
                entry.FullName = user.FirstName + " " + user.LastName;
                entry.CreatedOn = DateTime.SpecifyKind(DateTime.UtcNow.AddHours(-5), DateTimeKind.Unspecified);
                lock (state)
                {
                    state.LogBook.Add(entry);
                }
                return State.Json(true);
            });
        }

        static object Row(State state, LogEntry e) => new
        {
            CompanyID = state.Companies.First(c => c.Units.Any(u => u.MemberID == e.UnitID)).CompanyID,
            e.UnitID, e.Date, e.EntryType, e.Subject, e.Body, e.FullName, e.CreatedOn
        };
    }
}
