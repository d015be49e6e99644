// Stand-in for the back-end's sign-in: service info, companies, the OAuth token (password and
// refresh grants), the error log, push registration, the user's units and announcements.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Routing;
using Newtonsoft.Json.Linq;

namespace Server
{
    public static class SignIn
    {
        public static void Map(RouteGroupBuilder api, State state)
        {
            api.MapPost("token", async (HttpRequest request) => Token(state, await request.ReadFormAsync()));

            // Before sign-in: no bearer token; the user is known by name and password hash.
            api.MapGet("api/manager/getserviceinfolist", (string username, string passwordHash, HttpRequest request) =>
                state.FindUser(username, passwordHash) == null ? Results.Unauthorized() : State.Json(new[] { ServiceInfo(state, request) }));
            api.MapGet("api/manager/getserviceinfo", (string username, string passwordHash, HttpRequest request) =>
                state.FindUser(username, passwordHash) == null ? Results.Unauthorized() : State.Json(ServiceInfo(state, request)));
            // Only a user of several companies gets their names (the app then asks which one).
            api.MapGet("api/manager/getmulticompanyuserlist", (string username, string passwordHash, string databaseServerName) =>
            {
                var user = state.FindUser(username, passwordHash);
                if (user == null)
                {
                    return Results.Unauthorized();
                }
                return State.Json(user.Companies.Count < 2 ? new List<string>() : user.Companies.Select(id => state.Companies.First(c => c.CompanyID == id).Name).ToList());
            });

            api.MapPost("api/manager/errorlog", async (HttpRequest request) =>
            {
                var error = await State.Body<JObject>(request);
                error["Received"] = DateTime.Now;
                lock (state)
                {
                    state.ErrorLog.Add(error);
                }
                return State.Json(true);
            });
            api.MapGet("api/manager/errorlog", () => { lock (state) return State.Json(state.ErrorLog); });

            var manager = state.Manager(api);
            manager.MapPost("postpushnotificationtoken", async (HttpContext context) =>
            {
                var push = await State.Body<JObject>(context.Request);
                push["Username"] = state.SessionOf(context).Username;
                lock (state)
                {
                    state.PushTokens.RemoveAll(p => (string)p["DeviceID"] == (string)push["DeviceID"] && (string)p["TokenType"] == (string)push["TokenType"]);
                    state.PushTokens.Add(push);
                }
                return State.Json("Registered");
            });
            api.MapGet("api/manager/pushtokens", () => { lock (state) return State.Json(state.PushTokens); });
            manager.MapGet("getunitlist", (HttpContext context) =>
                State.Json(state.Companies.First(c => c.CompanyID == state.SessionOf(context).CompanyID).Units.Select(u => new { u.MemberID, u.MemberName, u.MemberType, u.ParentsList })));
            manager.MapGet("getusermessage", (HttpContext context) =>
                State.Json(state.UserMessages.Where(m => m.CompanyID == state.SessionOf(context).CompanyID).Select(m => new { m.UserMessageID, m.TitleText, m.MessageURL, m.MessageText })));
        }

        /// <summary>This server itself is the user's database server.</summary>
        static object ServiceInfo(State state, HttpRequest request) =>
            new { state.DatabaseServerName, ApiUrl = request.Scheme + "://" + request.Host + "/mobileapi/" };

        static IResult Token(State state, IFormCollection form)
        {
            if (form["client_id"] != state.ClientId)
            {
                return Refuse("invalid_client", "The client is not known.");
            }
            Session session;
            lock (state)
            {
                if (form["grant_type"] == "password")
                {
                    var user = state.FindUser(form["username"], form["password"]);
                    if (user == null || !user.SchedulerAccess)
                    {
                        return Refuse("invalid_grant", user == null ? "The user name or password is incorrect." : "The user has no access to the Scheduler.");
                    }
                    var company = form["company"].ToString() == "" ? user.Companies[0] : state.Companies.FirstOrDefault(c => c.Name == form["company"] && user.Companies.Contains(c.CompanyID))?.CompanyID;
                    if (company == null)
                    {
                        return Refuse("invalid_grant", "The user is not in that company.");
                    }
                    session = new Session { Username = user.Username, CompanyID = company.Value, ServerName = form["servername"] };
                }
                else if (form["grant_type"] == "refresh_token")
                {
                    // A refresh token is used once: the old session ends and a new one begins.
                    var old = state.Sessions.FirstOrDefault(s => s.RefreshToken == form["refresh_token"]);
                    if (old == null)
                    {
                        return Refuse("invalid_grant", "The refresh token is not valid.");
                    }
                    state.Sessions.Remove(old);
                    session = new Session { Username = old.Username, CompanyID = old.CompanyID, ServerName = old.ServerName };
                }
                else
                {
                    return Refuse("unsupported_grant_type", "");
                }
                var now = DateTime.UtcNow;
                session.Issued = new DateTime(now.Ticks - now.Ticks % TimeSpan.TicksPerSecond, DateTimeKind.Utc);
                session.Expires = session.Issued.AddMinutes(state.TokenMinutes);
                session.AccessToken = Convert.ToHexString(RandomNumberGenerator.GetBytes(24));
                session.RefreshToken = Guid.NewGuid().ToString("N");
                state.Sessions.Add(session);
            }
            var person = state.Users.First(u => u.Username == session.Username);
            return State.Json(new Dictionary<string, object>
            {
                ["access_token"] = session.AccessToken,
                ["token_type"] = "bearer",
                ["expires_in"] = state.TokenMinutes * 60,
                ["refresh_token"] = session.RefreshToken,
                ["as:client_id"] = state.ClientId,
                [".issued"] = session.Issued,
                [".expires"] = session.Expires,
                ["as:servername"] = session.ServerName,
                // The session's user, for the chat: the display name and the company's chat application.
                ["as:userfullname"] = person.FirstName + " " + person.LastName,
                ["as:applozicappid"] = state.ChatAppID
            });
        }

        static IResult Refuse(string error, string description) =>
            Results.Json(new Dictionary<string, string> { ["error"] = error, ["error_description"] = description }, statusCode: 400);

        /// <summary>The app's hash (Utility.HashPassword): SHA-1 of MD5(upper-case name) + SHA-1(password).</summary>
        public static string HashPassword(string password, string username)
        {
            string Hex(byte[] bytes) => Convert.ToHexString(bytes).ToLower();
            var passwordHashed = Hex(SHA1.HashData(Encoding.ASCII.GetBytes(password)));
            var usernameHashed = Hex(MD5.HashData(Encoding.ASCII.GetBytes(username.ToUpper())));
            return "~~ENC~~" + Convert.ToHexString(SHA1.HashData(Encoding.ASCII.GetBytes(usernameHashed + passwordHashed)));
        }
    }
}
