// Stand-in for the back-end's menu calls: the user's group chats with their unread counts (the chat badge)
// and the feedback sent from About. The units and announcements are served with the sign-in (SignIn.cs).
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Routing;
using Newtonsoft.Json.Linq;

namespace Server
{
    public static class Menu
    {
        public static void Map(RouteGroupBuilder api, State state)
        {
            var manager = state.Manager(api);
            // The group chats of the units of the company signed in to, in ALGroupChatExistingModel's shape.
            manager.MapGet("getgroupchatlist", (HttpContext context) =>
            {
                var session = state.SessionOf(context);
                var units = state.Companies.First(c => c.CompanyID == session.CompanyID).Units.Select(u => u.MemberID).ToList();
                lock (state)
                {
                    return State.Json(new
                    {
                        status = "success",
                        generatedAt = DateTimeOffset.UtcNow.ToUnixTimeMilliseconds(),
                        response = state.ChatGroups.Where(g => units.Contains(g.UnitID))
                            .Select(g => new { g.id, g.name, unreadCount = g.Unread.GetValueOrDefault(session.Username), userCount = g.Members.Count }).ToList()
                    });
                }
            });
            // Kept with the sender's username; refused (false) without an email or a message.
            manager.MapPost("postfeedback", async (HttpContext context) =>
            {
                var feedback = await State.Body<JObject>(context.Request);
                var ok = !string.IsNullOrWhiteSpace((string)feedback["Email"]) && !string.IsNullOrWhiteSpace((string)feedback["Message"]);
                if (ok)
                {
                    feedback["Username"] = state.SessionOf(context).Username;
                    lock (state)
                    {
                        state.Feedback.Add(feedback);
                    }
                }
                return State.Json(ok);
            });
        }
    }
}
