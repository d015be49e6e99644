// Stand-in for the back-end's database: all its data in memory, seeded from seed.json at start.
// Field names are those of the app's models (src/Models), so that answers serialise to what the app reads.
// In seed.json a date is a day offset from today, optionally with a time: "-1", "+2 14:30".
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Routing;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace Server
{
    public class State
    {
        public string ClientId, DatabaseServerName, MinimumAppVersion, ChatAppID;
        public int TokenMinutes;
        public List<Company> Companies;
        public List<User> Users;
        public List<Job> Jobs;
        public List<Employee> Employees;
        public List<Shift> Shifts;
        public List<RequestOff> RequestsOff;
        public List<ShiftTrade> ShiftTrades;
        public List<Availability> Availability;
        public List<AvailabilityRequest> PendingAvailability;
        public List<RequestToWork> RequestsToWork;
        public List<LogEntry> LogBook;
        public List<Broadcast> BroadcastMessages;
        public List<UserMessage> UserMessages;
        public List<CalendarEvent> CalendarEvents;
        public List<Forecast> LaborForecasts;
        public List<ChatGroup> ChatGroups;

        // Received at run time.
        public List<Session> Sessions = new List<Session>();
        public List<JObject> ErrorLog = new List<JObject>();
        public List<JObject> PushTokens = new List<JObject>();
        public List<JObject> Feedback = new List<JObject>();
        public List<ChatUser> ChatUsers = new List<ChatUser>();
        public List<JObject> ChatNotificationSettings = new List<JObject>();

        static readonly JsonSerializerSettings settings = new JsonSerializerSettings { Converters = { new DayOffsetConverter() } };

        public static State Load(string path) => JsonConvert.DeserializeObject<State>(File.ReadAllText(path), settings);

        /// <summary>An answer in Newtonsoft JSON, as the app reads it.</summary>
        public static IResult Json(object value) => Results.Text(JsonConvert.SerializeObject(value), "application/json");

        public static async Task<T> Body<T>(HttpRequest request) => JsonConvert.DeserializeObject<T>(await new StreamReader(request.Body).ReadToEndAsync(), settings);

        /// <summary>The session of the request's bearer token, or null when it has none that is valid.</summary>
        public Session SessionOf(HttpContext context)
        {
            var token = context.Request.Headers.Authorization.ToString().Replace("Bearer ", "");
            lock (this)
            {
                return Sessions.FirstOrDefault(s => s.AccessToken == token && s.Expires > DateTime.UtcNow);
            }
        }

        /// <summary>The group "api/manager" whose routes need a valid bearer token (401 otherwise).</summary>
        public RouteGroupBuilder Manager(RouteGroupBuilder api)
        {
            var group = api.MapGroup("api/manager");
            group.AddEndpointFilter(async (context, next) => SessionOf(context.HttpContext) == null ? Results.Unauthorized() : await next(context));
            return group;
        }

        public User FindUser(string username, string passwordHash) =>
            Users.FirstOrDefault(u => u.Username == (username ?? "").ToLower() && SignIn.HashPassword(u.Password, u.Username) == passwordHash);
    }

    public class Company { public short CompanyID; public string Name; public bool CalendarSetting, NoCOReportSetting; public short FirstHourOfBusinessDay; public List<Unit> Units; }

    /// <summary>A UnitModel (MemberType "U") with the unit's settings.</summary>
    public class Unit
    {
        public int MemberID; public string MemberName, MemberType, ParentsList;
        public bool ChatSetting;
        public DateTime EarliestAllowedRequestOffDate; public short MaximumRequestOffDays;
        public List<BlockedDate> BlockedDates;
        public Privilege Disable;
    }

    public class BlockedDate { public DateTime Date; public string Notes; }

    /// <summary>The Disable* flags of a unit, or the AllowTo* flags of an employee (EmployeePrivilegeModel).</summary>
    public class Privilege
    {
        public bool AllowToRequestOff = true, AllowToTradeShift = true, AllowToRequestToWork = true, AllowToViewOtherSchedules = true, AllowToEditAvailability = true, AllowToChat = true, AllowToCreateNewChat = true;
        public bool DisableShiftTrade, DisableRequestOff, DisableRequestToWork, DisableViewOtherSchedules, DisableEditAvailability, DisableChat, DisableCreateNewChat;
    }

    /// <summary>A sign-in. SchedulerAccess false: the token is refused. Companies: their CompanyIDs.</summary>
    public class User { public string Username, Password, FirstName, LastName; public bool SchedulerAccess; public List<short> Companies; }

    public class Session { public string Username, AccessToken, RefreshToken, ServerName; public short CompanyID; public DateTime Issued, Expires; }

    public class Job { public int JobID; public string JobName; }

    public class Employee
    {
        public int EmployeeID; public short CompanyID, UnitID; public string FirstName, LastName, CellPhone, MgrApps_Notes; public int JobID;
        public bool Terminated; public Privilege Privilege = new Privilege();
    }

    /// <summary>A ScheduleModel row. EmployeeID 0 is an open (unassigned) shift; IsWorking false a day OFF.
    /// ClockIn/ClockOut are the punches of past shifts (the reports).</summary>
    public class Shift
    {
        public int ScheduleID, EmployeeID, JobID; public short UnitID; public DateTime StartTime, EndTime; public bool IsWorking = true;
        public string Comments, ShiftCost; public bool HideBreakTimes; public List<Break> Breaks = new List<Break>();
        public DateTime? ClockIn, ClockOut;
    }

    public class Break { public DateTime StartMinute; public int Length; public bool IsPaid; }

    /// <summary>A ManagerRequestOffModel row: one per requested date; the dates of one request share EmployeeID and RequestedAt.</summary>
    public class RequestOff { public int ScheduleID, EmployeeID; public short UnitID; public DateTime Date, StartTime, EndTime, RequestedAt; public string Comment, Status, RejectReason; }

    /// <summary>A trade of a shift (ScheduleID) to RequestingEmployeeID; Status "Pending", "Approved" or "Rejected".</summary>
    public class ShiftTrade { public int ScheduleID, RequestingEmployeeID; public DateTime DatePosted, DateRequested; public string Comments, OverlapMessage, Status; }

    /// <summary>An EmployeeAvailabilityModel row (DOW "SUN".."SAT"; all day is 04:00-03:59).</summary>
    public class Availability { public int EmployeeID; public string DOW, Available, Comments; public TimeSpan StartTime, EndTime; }

    /// <summary>A change of availability an employee asked for; Approved null while it waits for the manager.</summary>
    public class AvailabilityRequest { public int EmployeeID; public DateTime RequestedAt; public string ManagerComment; public bool? Approved; public List<Availability> AvailabilityListModel; }

    public class RequestToWork { public int EmployeeID; public short UnitID; public DateTime RequestedDate, SentDate; public string MsgBody; }

    public class LogEntry { public short UnitID; public DateTime Date; public string EntryType, Subject, Body, FullName; public DateTime? CreatedOn; }

    /// <summary>A BroadcastMessageModel with its recipients (MessageModel.New: "Y" unread, "N" read).</summary>
    public class Broadcast { public int MessageID; public short UnitID; public string FirstName, LastName, MessageSubject, MessageBody; public DateTime SentDate; public List<Recipient> Recipients; }

    public class Recipient { public int EmployeeID; public string New; }

    public class UserMessage { public short UserMessageID, CompanyID; public string TitleText, MessageURL, MessageText; }

    public class CalendarEvent
    {
        public short UnitID; public string Title, PromoTypeName, VisibilityDescription, Description, IsAllDay, UserFirstName, UserLastName;
        public DateTime StartDateTime, EndDateTime, CreatedOn;
    }

    public class Forecast { public short UnitID; public DateTime BusinessDate; public double ForeCastSales; }

    /// <summary>A group chat of a unit; Unread: the count of unread messages per chat user (username).</summary>
    public class ChatGroup { public int id; public string name; public short UnitID; public List<int> Members; public Dictionary<string, int> Unread = new Dictionary<string, int>(); }

    /// <summary>A chat user (userId: the username) with the device key of its last registration; Requests: its request token per unit.</summary>
    public class ChatUser { public string userId, deviceKey, displayName; public Dictionary<int, string> Requests = new Dictionary<int, string>(); }

    /// <summary>Reads seed dates given as day offsets from today ("-1", "+2 14:30"); any other date as usual.</summary>
    class DayOffsetConverter : JsonConverter
    {
        public override bool CanConvert(Type type) => type == typeof(DateTime) || type == typeof(DateTime?);

        public override bool CanWrite => false;

        public override object ReadJson(JsonReader reader, Type type, object existing, JsonSerializer serializer)
        {
            if (reader.Value == null || reader.Value is DateTime)
            {
                return reader.Value;
            }
            var text = reader.Value.ToString();
            var m = Regex.Match(text, @"^([+-]?\d+)(?: (\d+):(\d+))?$");
            if (!m.Success)
            {
                return DateTime.Parse(text, CultureInfo.InvariantCulture);
            }
            var date = DateTime.SpecifyKind(DateTime.Today, DateTimeKind.Unspecified).AddDays(int.Parse(m.Groups[1].Value));
            return m.Groups[2].Success ? date.AddHours(int.Parse(m.Groups[2].Value)).AddMinutes(int.Parse(m.Groups[3].Value)) : date;
        }

        public override void WriteJson(JsonWriter writer, object value, JsonSerializer serializer) => throw new NotSupportedException();
    }
}
