using System;
using System.Collections.Generic;
using System.Net;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Newtonsoft.Json;
using Plugin.SecureStorage;
using DalviTec.Helpers;
using DalviTec.Models;
using Xamarin.Essentials;
using Xamarin.Forms;

namespace DalviTec.Services
{
    /// <summary>
    /// The app's one HTTP client. Relative urls are resolved against ServiceInfo.ApiUrl, and every
    /// request carries the app's version in X-App-Version.
    /// </summary>
    public class WebService
    {
        public static WebService Instance { get; } = new WebService();

        private readonly HttpClient client = new HttpClient();
        private Task<bool> refreshing;

        public ServiceInfoModel ServiceInfo { get; set; } = new ServiceInfoModel
        {
            DatabaseServerName = Constant.DefaultDatabaseServerName,
            ApiUrl = Constant.DefaultApiUrl
        };

        public static StringContent Json(object model)
        {
            return new StringContent(JsonConvert.SerializeObject(model), Encoding.UTF8, "application/json");
        }

        /// <summary>
        /// isLoaderNeeded is accepted for the callers' sake; the pages show their own indicators.
        /// </summary>
        public Task<HttpResponseMessage> Post(string url, HttpContent content, bool isLoaderNeeded = true, bool isSendingErrorLog = false)
        {
            return Send(null, HttpMethod.Post, url, content, !isSendingErrorLog, isSendingErrorLog);
        }

        /// <summary>
        /// Returns the response (its body not yet read), or null when no answer came. A failed call
        /// is reported to the error log, except the error log's own; a call that got no answer is
        /// also told to the caller page. 426 means the app is too old: the user must update.
        /// </summary>
        public async Task<HttpResponseMessage> Send(Page caller, HttpMethod method, string url, HttpContent content, bool authorized, bool isSendingErrorLog = false, CancellationToken cancellationToken = default(CancellationToken))
        {
            if (authorized && !await RefreshTokenIfExpired(caller))
            {
                return null;
            }
            try
            {
                var context = Android.App.Application.Context;
                var request = new HttpRequestMessage(method, new Uri(new Uri(ServiceInfo.ApiUrl), url)) { Content = content };
                request.Headers.Add("X-App-Version", context.PackageManager.GetPackageInfo(context.PackageName, 0).VersionName);
                if (authorized && App.UserToken != null)
                {
                    request.Headers.Authorization = new AuthenticationHeaderValue("Bearer", App.UserToken.AccessToken);
                }
                var response = await client.SendAsync(request, HttpCompletionOption.ResponseHeadersRead, cancellationToken);
                if (response.StatusCode == HttpStatusCode.UpgradeRequired)
                {
                    // The first 426 signs out; calls of the same session answered after it only return.
                    if (!authorized || App.UserToken != null)
                    {
                        App.LoginManager?.Logout(true);
                    }
                }
                else if (!response.IsSuccessStatusCode && !isSendingErrorLog)
                {
                    await LogError((int)response.StatusCode + " " + response.ReasonPhrase + " from " + method + " " + url.Split('?')[0]);
                }
                return response;
            }
            catch (Exception ex)
            {
                if (!isSendingErrorLog)
                {
                    await LogError(ex.Message + " on " + method + " " + url.Split('?')[0]);
                    if (caller != null)
                    {
                        await caller.DisplayAlert("Connection Error", "The connection to the server failed. Please try again later.", "OK");
                    }
                }
                return null;
            }
        }

        private Task LogError(string status)
        {
            var errorModel = new ErrorModel
            {
                RefreshToken = App.UserToken?.RefreshToken ?? "",
                GrantType = "Web Service Log",
                ClientID = Constant.ClientId,
                DeviceID = App.DeviceID,
                DeviceModel = App.DeviceModel,
                DevicePlatform = App.DevicePlatform,
                ServerName = ServiceInfo.DatabaseServerName,
                WebServiceResponseStatusCode = status
            };
            return Send(null, HttpMethod.Post, "api/manager/errorlog", Json(errorModel), false, true);
        }

        /// <summary>
        /// Calls made while a refresh runs wait for it, so the refresh token is used once.
        /// </summary>
        private Task<bool> RefreshTokenIfExpired(Page caller)
        {
            if (App.UserToken == null || !App.UserToken.IsExpired())
            {
                return Task.FromResult(true);
            }
            if (refreshing == null || refreshing.IsCompleted)
            {
                refreshing = RefreshToken(caller);
            }
            return refreshing;
        }

        /// <summary>
        /// A refused refresh ends the session; no answer at all keeps it for the next call.
        /// </summary>
        private async Task<bool> RefreshToken(Page caller)
        {
            var response = await Send(caller, HttpMethod.Post, "token", new FormUrlEncodedContent(new Dictionary<string, string>
            {
                { "grant_type", "refresh_token" },
                { "refresh_token", App.UserToken.RefreshToken },
                { "client_id", Constant.ClientId },
                { "client_secret", Constant.ClientSecret }
            }), false);
            if (response == null || response.StatusCode == HttpStatusCode.UpgradeRequired)
            {
                return false;
            }
            if (!response.IsSuccessStatusCode)
            {
                App.LoginManager?.Logout(false);
                return false;
            }
            App.UserToken = JsonConvert.DeserializeObject<TokenModel>(await response.Content.ReadAsStringAsync());
            var tokenJSON = JsonConvert.SerializeObject(App.UserToken);
            CrossSecureStorage.Current.SetValue("token", tokenJSON);
            try
            {
                await SecureStorage.SetAsync("token", tokenJSON);
            }
            catch (Exception)
            {
            }
            return true;
        }
    }
}
