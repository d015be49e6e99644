/*
 * Wraps each back-end call in a typed method. Each method funnels into Call, which sends through
 * WebService.Instance and turns a success response into a ServiceResult. Get and Post receive the
 * public method's name through CallerMemberName, and Route turns that name into the URL. Renaming
 * a public method therefore changes the endpoint it calls: GetJobList, for example, requests
 * api/manager/getjoblist. GetTokenLogin posts a form to "token" instead. GetReportHtml streams its
 * body and reports progress as it reads. Every failure path returns the default result rather than
 * throwing.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Runtime.CompilerServices;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Newtonsoft.Json;
using DalviTec.Helpers;
using DalviTec.Models;
using Xamarin.Forms;

namespace DalviTec.Services
{
    /// <summary>
    /// One method per back-end call, each on the route api/manager/&lt;its name in lower case&gt;.
    /// Get... methods send their scalar parameters as query values named as the parameters; the
    /// others post their model as JSON. Every call answers a ServiceResult, IsOK false on failure.
    /// </summary>
    public static class ServiceController
    {
        public static Task<ServiceResult<T>> GetAvailabilityFillList<T>(Page caller, int unitID)
        {
            // The anonymous object's property name becomes the query key: unitID 5 gives
            // "?unitID=5".
            return Get<T>(caller, new { unitID });
        }

        public static Task<ServiceResult<T>> GetBlockedDates<T>(Page caller, short unitID, string date)
        {
            // date is sent as the caller formatted it, only escaped for the URL.
            return Get<T>(caller, new { unitID, date });
        }

        /// <summary>
        /// A null text or name is sent as an empty value, for example "text=", rather than being
        /// left out.
        /// </summary>
        public static Task<ServiceResult<T>> GetBroadcastMessage<T>(Page caller, int unitID, int employeeID, int pageSize, int pageNumber, string text, string firstName, string lastName)
        {
            return Get<T>(caller, new { unitID, employeeID, pageSize, pageNumber, text, firstName, lastName });
        }

        public static Task<ServiceResult<T>> GetCalendarEvents<T>(Page caller, short unitID, string from, string to)
        {
            return Get<T>(caller, new { unitID, from, to });
        }

        public static Task<ServiceResult<T>> GetCalendarSetting<T>(Page caller)
        {
            // A null query gives the bare route, with no "?" added.
            return Get<T>(caller, null);
        }

        public static Task<ServiceResult<T>> GetChatSetting<T>(Page caller, int unitID)
        {
            return Get<T>(caller, new { unitID });
        }

        public static Task<ServiceResult<T>> GetChatURL<T>(Page caller, int unitID, string appLozicUserAuthorization)
        {
            return Get<T>(caller, new { unitID, appLozicUserAuthorization });
        }

        public static Task<ServiceResult<T>> GetEarliestAllowedRequestOffDate<T>(Page caller, short unitID)
        {
            return Get<T>(caller, new { unitID });
        }

        public static Task<ServiceResult<T>> GetEmployeeActivity<T>(Page caller, int unitID, int employeeID, string firstName, string lastName)
        {
            return Get<T>(caller, new { unitID, employeeID, firstName, lastName });
        }

        public static Task<ServiceResult<T>> GetEmployeeAvailability<T>(Page caller, int unitID)
        {
            return Get<T>(caller, new { unitID });
        }

        public static Task<ServiceResult<T>> GetEmployeeAvailabilitySetting<T>(Page caller, int unitID)
        {
            return Get<T>(caller, new { unitID });
        }

        public static Task<ServiceResult<T>> GetEmployeeList<T>(Page caller, int unitID)
        {
            return Get<T>(caller, new { unitID });
        }

        public static Task<ServiceResult<T>> GetEmployeeListMessageRead<T>(Page caller, short unitID, int messageID, string sentDate)
        {
            return Get<T>(caller, new { unitID, messageID, sentDate });
        }

        public static Task<ServiceResult<T>> GetEmployeePrivilege<T>(Page caller, int unitID, int employeeID, string firstName, string lastName)
        {
            return Get<T>(caller, new { unitID, employeeID, firstName, lastName });
        }

        public static Task<ServiceResult<T>> GetEmployeeSchedule<T>(Page caller, short unitID, int employeeID, string from, string to, string firstName, string lastName)
        {
            return Get<T>(caller, new { unitID, employeeID, from, to, firstName, lastName });
        }

        public static Task<ServiceResult<T>> GetEmployeeWorkingOnDate<T>(Page caller, int unitID, string date)
        {
            return Get<T>(caller, new { unitID, date });
        }

        public static Task<ServiceResult<T>> GetFirstHourOfBusinessDay<T>(Page caller)
        {
            return Get<T>(caller, null);
        }

        /// <summary>
        /// The group chats of the signed-in user, each with the user's unread count.
        /// </summary>
        public static Task<ServiceResult<T>> GetGroupChatList<T>(Page caller)
        {
            return Get<T>(caller, null);
        }

        public static Task<ServiceResult<T>> GetJobList<T>(Page caller)
        {
            return Get<T>(caller, null);
        }

        public static Task<ServiceResult<T>> GetLaborForecast<T>(Page caller, short unitID, string from, string to)
        {
            return Get<T>(caller, new { unitID, from, to });
        }

        public static Task<ServiceResult<T>> GetLogBook<T>(Page caller, short unitID, string from, string to)
        {
            return Get<T>(caller, new { unitID, from, to });
        }

        public static Task<ServiceResult<T>> GetLogBookSearch<T>(Page caller, short unitID, string keyWord, int pageSize, int pageNumber)
        {
            return Get<T>(caller, new { unitID, keyWord, pageSize, pageNumber });
        }

        public static Task<ServiceResult<T>> GetMaximumRequestOffDays<T>(Page caller, short unitID)
        {
            return Get<T>(caller, new { unitID });
        }

        public static Task<ServiceResult<T>> GetMultiCompanyUserList<T>(Page caller, string username, string passwordHash, string databaseServerName)
        {
            // Sent with authorized false, as GetTokenLogin is, since that is the call that asks
            // for a token.
            return Get<T>(caller, new { username, passwordHash, databaseServerName }, false);
        }

        public static Task<ServiceResult<T>> GetNoCOReportSetting<T>(Page caller)
        {
            return Get<T>(caller, null);
        }

        public static Task<ServiceResult<T>> GetPendingEmployeeAvailability<T>(Page caller, int unitID)
        {
            return Get<T>(caller, new { unitID });
        }

        public static Task<ServiceResult<T>> GetPendingShiftTrade<T>(Page caller, int unitID)
        {
            return Get<T>(caller, new { unitID });
        }

        /// <summary>
        /// The report arrives through progress: one report per chunk read, then one with
        /// IsFinished and the whole body.
        /// </summary>
        public static async Task<ServiceResult<T>> GetReportHtml<T>(Page caller, string reportID, string reportDate, IProgress<DownloadBytesProgress> progress, CancellationToken cancellationToken)
        {
            // Starts with IsOK false, so a failed status, a cancellation or any exception returns
            // it unchanged.
            var result = new ServiceResult<T>();
            try
            {
                // The name "GetReportHtml" is passed explicitly because this method does not go
                // through Get; Route lower-cases it.
                var response = await WebService.Instance.Send(caller, HttpMethod.Get, Route("GetReportHtml", new { reportID, reportDate }), null, true, false, cancellationToken);
                if (response != null && response.IsSuccessStatusCode)
                {
                    // Without a Content-Length header the total is 0. Each chunk then reports 0%,
                    // and only the final report says 1.
                    var total = response.Content.Headers.ContentLength ?? 0;
                    var bytes = new MemoryStream();
                    // Reads up to 8 KiB per chunk and produces one progress report per chunk.
                    var buffer = new byte[8192];
                    var stream = await response.Content.ReadAsStreamAsync();
                    int count;
                    // The loop ends when a read returns 0 bytes. A cancelled token ends it by
                    // throwing, which the catch turns into IsOK false.
                    while ((count = await stream.ReadAsync(buffer, 0, buffer.Length, cancellationToken)) > 0)
                    {
                        bytes.Write(buffer, 0, count);
                        // With a 20,000-byte body, the reports run 0.41, 0.82, then 1.0 for the
                        // last 3,616 bytes.
                        progress.Report(new DownloadBytesProgress { PercentComplete = total > 0 ? (double)bytes.Length / total : 0 });
                    }
                    // The finished report goes out before parsing, so the caller receives the
                    // bytes even if Parse then throws and IsOK stays false.
                    progress.Report(new DownloadBytesProgress { PercentComplete = 1, IsFinished = true, SourceBytes = bytes.ToArray() });
                    // The whole body is decoded as UTF-8 and parsed as one piece once reading is
                    // done.
                    result.Result = Parse<T>(Encoding.UTF8.GetString(bytes.ToArray()));
                    result.IsOK = true;
                }
            }
            catch (Exception)
            {
            }
            return result;
        }

        public static Task<ServiceResult<T>> GetRequestOffList<T>(Page caller, int unitID, int days)
        {
            return Get<T>(caller, new { unitID, days });
        }

        public static Task<ServiceResult<T>> GetServiceInfo<T>(Page caller, string username, string passwordHash)
        {
            return Get<T>(caller, new { username, passwordHash }, false);
        }

        public static Task<ServiceResult<T>> GetServiceInfoList<T>(Page caller, string username, string passwordHash)
        {
            return Get<T>(caller, new { username, passwordHash }, false);
        }

        /// <summary>
        /// The token form: a password grant for the company picked (or "" for a user of one).
        /// </summary>
        public static Task<ServiceResult<T>> GetTokenLogin<T>(Page caller, string username, string passwordHash, string selectedCompany, string databaseServerName)
        {
            // This call is not under api/manager. Its body is form-encoded rather than JSON, and
            // it is sent with authorized false.
            return Call<T>(caller, HttpMethod.Post, "token", new FormUrlEncodedContent(new Dictionary<string, string>
            {
                { "grant_type", "password" },
                { "username", username },
                { "password", passwordHash },
                { "client_id", Constant.ClientId },
                { "client_secret", Constant.ClientSecret },
                { "company", selectedCompany },
                { "servername", databaseServerName }
            }), false);
        }

        /// <summary>
        /// The units (MemberType "U") of the company signed in to.
        /// </summary>
        public static Task<ServiceResult<T>> GetUnitList<T>(Page caller)
        {
            // The filtering to units is done by the callers, not here.
            return Get<T>(caller, null);
        }

        public static Task<ServiceResult<T>> GetUserMessage<T>(Page caller)
        {
            return Get<T>(caller, null);
        }

        public static Task<ServiceResult<T>> ManageEmployeeAvailability<T>(Page caller, EmployeeAvailabilityManagerModel model)
        {
            // Post methods use the same name-to-route rule, posting to
            // api/manager/manageemployeeavailability.
            return Post<T>(caller, model);
        }

        public static Task<ServiceResult<T>> PostApproveShiftTrade<T>(Page caller, ShiftTradeModel model)
        {
            return Post<T>(caller, model);
        }

        public static Task<ServiceResult<T>> PostBlockRequestOff<T>(Page caller, BlockRequestOffModel model)
        {
            return Post<T>(caller, model);
        }

        public static Task<ServiceResult<T>> PostBroadcastMessage<T>(Page caller, BroadcastMessageModel model)
        {
            return Post<T>(caller, model);
        }

        public static Task<ServiceResult<T>> PostChatNotificationSetting<T>(Page caller, NotificationSettingModel model)
        {
            return Post<T>(caller, model);
        }

        public static Task<ServiceResult<T>> PostEarliestAllowedRequestOff<T>(Page caller, BlockRequestOffModel model)
        {
            return Post<T>(caller, model);
        }

        public static Task<ServiceResult<T>> PostEmployeeAvailabilitySetting<T>(Page caller, EmployeeAvailabilitySettingModel model)
        {
            return Post<T>(caller, model);
        }

        public static Task<ServiceResult<T>> PostEmployeePrivilege<T>(Page caller, EmployeePrivilegeModel model)
        {
            return Post<T>(caller, model);
        }

        public static Task<ServiceResult<T>> PostFeedback<T>(Page caller, FeedbackModel model)
        {
            return Post<T>(caller, model);
        }

        public static Task<ServiceResult<T>> PostManageRequestOff<T>(Page caller, List<ManagerRequestOffModel> model)
        {
            return Post<T>(caller, model);
        }

        public static Task<ServiceResult<T>> PostMaximumAdvanceRequestOffDays<T>(Page caller, BlockRequestOffModel model)
        {
            return Post<T>(caller, model);
        }

        public static Task<ServiceResult<T>> PostNotes<T>(Page caller, ManagerEmployeeModel model)
        {
            return Post<T>(caller, model);
        }

        public static Task<ServiceResult<T>> PostPhoneNumber<T>(Page caller, ManagerEmployeeModel model)
        {
            return Post<T>(caller, model);
        }

        /// <summary>
        /// Called from an Android service, so there is no page to tell of a failure.
        /// </summary>
        public static Task<ServiceResult<T>> PostPushNotificationToken<T>(PushModel model)
        {
            // The caller is null, so WebService.Instance.Send is given no page.
            return Post<T>(null, model);
        }

        public static Task<ServiceResult<T>> PostRejectShiftTrade<T>(Page caller, ShiftTradeModel model)
        {
            return Post<T>(caller, model);
        }

        public static Task<ServiceResult<T>> PostTerminateEmployee<T>(Page caller, ManagerEmployeeModel model)
        {
            return Post<T>(caller, model);
        }

        public static Task<ServiceResult<T>> RegisterUser<T>(Page caller, ALUserRegisterModel model)
        {
            return Post<T>(caller, model);
        }

        public static Task<ServiceResult<T>> UpdateLogBook<T>(Page caller, LogBookModel model)
        {
            return Post<T>(caller, model);
        }

        public static Task<ServiceResult<T>> UpdateUserDetail<T>(Page caller, ALUserModel model, string username)
        {
            // Combines a query and a body: the route becomes
            // api/manager/updateuserdetail?username=…, and the model goes as JSON.
            return Post<T>(caller, model, new { username });
        }

        /// <summary>
        /// The compiler fills in name with the calling method's name. A caller must not pass it, or
        /// the route would change.
        /// </summary>
        private static Task<ServiceResult<T>> Get<T>(Page caller, object query, bool authorized = true, [CallerMemberName] string name = null)
        {
            return Call<T>(caller, HttpMethod.Get, Route(name, query), null, authorized);
        }

        /// <summary>
        /// Always sent with authorized true; no Post method calls without authorization.
        /// </summary>
        private static Task<ServiceResult<T>> Post<T>(Page caller, object model, object query = null, [CallerMemberName] string name = null)
        {
            return Call<T>(caller, HttpMethod.Post, Route(name, query), WebService.Json(model), true);
        }

        /// <summary>
        /// The query values are the properties of an anonymous object, named as the parameters.
        /// </summary>
        private static string Route(string name, object query)
        {
            // The lower-case route makes, for example, PostNotes call api/manager/postnotes.
            var url = "api/manager/" + name.ToLowerInvariant();
            if (query == null)
            {
                return url;
            }
            // Each value is formatted with the invariant culture and then escaped. For example,
            // unitID 12 and text "a&b" give "?unitID=12&text=a%26b".
            return url + "?" + string.Join("&", query.GetType().GetProperties().Select(p => p.Name + "=" + Uri.EscapeDataString(Convert.ToString(p.GetValue(query), CultureInfo.InvariantCulture) ?? "")));
        }

        private static async Task<ServiceResult<T>> Call<T>(Page caller, HttpMethod method, string url, HttpContent content, bool authorized)
        {
            // Starts with IsOK false and Result at T's default. Only a success response changes
            // it.
            var result = new ServiceResult<T>();
            try
            {
                // A null response or a non-success status leaves the result untouched, and the
                // body is not read.
                var response = await WebService.Instance.Send(caller, method, url, content, authorized);
                if (response != null && response.IsSuccessStatusCode)
                {
                    result.Result = Parse<T>(await response.Content.ReadAsStringAsync());
                    result.IsOK = true;
                }
            }
            catch (Exception)
            {
            }
            // Also reached after any exception, whether from the network or from JSON parsing,
            // which is caught and not rethrown.
            return result;
        }

        /// <summary>
        /// A string result is the body as it came; the callers strip the quotes of a JSON string.
        /// </summary>
        private static T Parse<T>(string body)
        {
            // Any other T is parsed as JSON. For the bool of PostBroadcastMessage, a body of
            // "true" becomes true.
            return typeof(T) == typeof(string) ? (T)(object)body : JsonConvert.DeserializeObject<T>(body);
        }
    }
}
