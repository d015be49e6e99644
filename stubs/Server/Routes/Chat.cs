// Stand-in for the back-end's chat calls: a unit's chat setting, the chat users (registered per username, the key
// of the group chats' unread counts, with the device key of their last registration and their display name), the
// request token that opens a unit's chat for a user, and the chat push setting of a device.
using System;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Routing;
using Newtonsoft.Json.Linq;

namespace Server
{
    public static class Chat
    {
        public static void Map(RouteGroupBuilder api, State state)
        {
            var manager = state.Manager(api);
            manager.MapGet("getchatsetting", (int unitID, HttpContext context) => State.Json(UnitOf(state, context, unitID)?.ChatSetting == true));

            // ALUserCreatedModel. Only the signed-in user registers, for the company's chat application; a new
            // registration gives a new device key (the old authorization stops working).
            manager.MapPost("registeruser", async (HttpContext context) =>
            {
                var register = await State.Body<JObject>(context.Request);
                var username = state.SessionOf(context).Username;
                if ((string)register["applicationId"] != state.ChatAppID || (string)register["userId"] != username)
                {
                    return Results.BadRequest();
                }
                lock (state)
                {
                    var user = state.ChatUsers.FirstOrDefault(u => u.userId == username);
                    if (user == null)
                    {
                        state.ChatUsers.Add(user = new ChatUser { userId = username });
                    }
                    user.deviceKey = Convert.ToHexString(RandomNumberGenerator.GetBytes(16)).ToLower();
                    return State.Json(new { message = "REGISTERED", user.userId, user.deviceKey, userKey = user.userId, user.displayName, newUser = user.displayName == null });
                }
            });

            // ALResponseModel: the display name of the signed-in chat user.
            manager.MapPost("updateuserdetail", async (string username, HttpContext context) =>
            {
                var detail = await State.Body<JObject>(context.Request);
                lock (state)
                {
                    var user = state.ChatUsers.FirstOrDefault(u => u.userId == username && username == state.SessionOf(context).Username);
                    if (user == null)
                    {
                        return Results.NotFound();
                    }
                    user.displayName = (string)detail["displayName"];
                    return State.Json(new { status = "success", generatedAt = DateTimeOffset.UtcNow.ToUnixTimeMilliseconds(), response = "success" });
                }
            });

            // A JSON string: the token the chat plug-in page opens the unit's chat with, one per unit and user. The
            // authorization is Base64 of "username:deviceKey" of the signed-in user's last registration.
            manager.MapGet("getchaturl", (int unitID, string appLozicUserAuthorization, HttpContext context) =>
            {
                var username = state.SessionOf(context).Username;
                string auth;
                try
                {
                    auth = Encoding.UTF8.GetString(Convert.FromBase64String(appLozicUserAuthorization ?? ""));
                }
                catch (FormatException)
                {
                    auth = "";
                }
                lock (state)
                {
                    var user = state.ChatUsers.FirstOrDefault(u => u.userId == username && auth == u.userId + ":" + u.deviceKey);
                    if (user == null || UnitOf(state, context, unitID)?.ChatSetting != true)
                    {
                        return Results.StatusCode(403);
                    }
                    if (!user.Requests.TryGetValue(unitID, out var request))
                    {
                        user.Requests[unitID] = request = Convert.ToHexString(RandomNumberGenerator.GetBytes(16)).ToLower();
                    }
                    return State.Json(request);
                }
            });

            // NotificationSettingModel: one setting per device and client (the keys of the push registration).
            manager.MapPost("postchatnotificationsetting", async (HttpContext context) =>
            {
                var setting = await State.Body<JObject>(context.Request);
                setting["Username"] = state.SessionOf(context).Username;
                lock (state)
                {
                    state.ChatNotificationSettings.RemoveAll(s => (string)s["DeviceID"] == (string)setting["DeviceID"] && (string)s["TokenType"] == (string)setting["TokenType"]
                        && (string)s["DevicePlatform"] == (string)setting["DevicePlatform"]);
                    state.ChatNotificationSettings.Add(setting);
                }
                return State.Json(true);
            });
        }

        /// <summary>The unit if it is one of the signed-in company's, else null.</summary>
        static Unit UnitOf(State state, HttpContext context, int unitID) =>
            state.Companies.First(c => c.CompanyID == state.SessionOf(context).CompanyID).Units.FirstOrDefault(u => u.MemberID == unitID);
    }
}
