using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Android.Content;
using Firebase.Messaging;
using Newtonsoft.Json;
using Plugin.DeviceInfo;
using Plugin.SecureStorage;
using DalviTec.Droid;
using DalviTec.Helpers;
using DalviTec.Models;
using DalviTec.Pages;
using DalviTec.Services;
using Xamarin.Forms;

namespace DalviTec
{
    /// <summary>
    /// Switches between the login page, the terms page and the main page.
    /// </summary>
    public interface ILoginManager
    {
        void ShowMainPage();
        void ShowLoginPage();
        void ShowTermPage();
        void Logout(bool showUpdatePopup);
    }

    /// <summary>
    /// The application. Its statics are read by pages and by the Android services, which run with
    /// no App instance, so the stored session is restored when the class is first used.
    /// </summary>
    public class App : Application, ILoginManager
    {
        public static ILoginManager LoginManager;
        public static UnitModel CurrentUnit;
        public static int DeviceWidth;
        public static int DeviceHeight;
        public static int StatusBarHeight;
        public static int NavigationBarHeight;
        public static bool IsPortrait = true;
        public static Thickness PagePadding = new Thickness(10, 10, 10, 10);
        public static TokenModel UserToken;
        public static UserState UserState;
        public static List<short> listMessageRead = new List<short>();
        public static List<RemoteMessage> listPushNotification = new List<RemoteMessage>();
        public static int previousChatNotificationID;
        public static int previousScheduleNotificationID;
        public static List<ManagerEmployeeModel> listEmployee;
        public static bool AllowChat;
        // The chat application and the user's name come with the session's token.
        public static string AppLozicAppID
        {
            get { return UserToken?.AppLozicAppID; }
        }
        public static string AppLozicDeviceKey;
        public static string AppLozicUserAuthorization;
        public static string userFullName
        {
            get { return UserToken?.UserFullName; }
        }

        public static string DeviceID
        {
            get { return CrossDeviceInfo.Current.Id; }
        }

        public static string DeviceModel
        {
            get { return CrossDeviceInfo.Current.Model; }
        }

        public static string DevicePlatform
        {
            get { return CrossDeviceInfo.Current.Platform.ToString(); }
        }

        /// <summary>
        /// The number of this sign-in; RosterPage moves it on once it has asked for feedback.
        /// </summary>
        public static int countLoginTimes;

        static App()
        {
            RestoreSession();
        }

        public App()
        {
            LoginManager = this;
            MainPage = new LoadingPage();
        }

        protected override void OnStart()
        {
            base.OnStart();
            RestoreSession();
            if (UserToken != null && !string.IsNullOrEmpty(UserToken.AccessToken))
            {
                MainPage = new RootPage();
            }
            else
            {
                MainPage = new LoginPage();
            }
        }

        /// <summary>
        /// Reads the session that LoginPage and UserMessagePage store.
        /// </summary>
        static void RestoreSession()
        {
            UserToken = Restore<TokenModel>("token");
            listMessageRead = Restore<List<short>>("listUserMessageID") ?? new List<short>();
            var serviceInfoList = Restore<List<ServiceInfoModel>>("serviceInfoList");
            if (serviceInfoList != null && serviceInfoList.Count > 0)
            {
                Constant.ApiUrlByDatabaseServerName.Clear();
                foreach (var info in serviceInfoList)
                {
                    Constant.ApiUrlByDatabaseServerName[info.DatabaseServerName] = info.ApiUrl;
                }
            }
            var serviceInfo = Restore<ServiceInfoModel>("serviceInfo");
            if (serviceInfo != null)
            {
                WebService.Instance.ServiceInfo = serviceInfo;
            }
        }

        static T Restore<T>(string key) where T : class
        {
            var json = CrossSecureStorage.Current.GetValue(key);
            return string.IsNullOrEmpty(json) ? null : JsonConvert.DeserializeObject<T>(json);
        }

        public void ShowMainPage()
        {
            // Sign-ins on this device are kept across starts.
            Settings.CountLoginTimes = Settings.CountLoginTimes + 1;
            countLoginTimes = Settings.CountLoginTimes;
            MainPage = new RootPage();
        }

        public void ShowLoginPage()
        {
            MainPage = new LoginPage();
        }

        public void ShowTermPage()
        {
            MainPage = new TermPage("LoginPage");
        }

        /// <summary>
        /// Drops the stored token; the username stays for the next sign-in.
        /// </summary>
        public void Logout(bool showUpdatePopup)
        {
            UserToken = null;
            CrossSecureStorage.Current.SetValue("token", "");
            Xamarin.Essentials.SecureStorage.Remove("token");
            MainPage = new LoginPage(showUpdatePopup);
        }

        /// <summary>
        /// Enqueues the FCM token registration for the signed-in user.
        /// </summary>
        public static void RegisterPushNotification()
        {
            var context = Android.App.Application.Context;
            RegistrationIntentService.EnqueueWork(context, new Intent(context, typeof(RegistrationIntentService)));
        }

        /// <summary>
        /// Loads the user's units into the menu and keeps the current unit, or takes the first one.
        /// </summary>
        public static async Task UpdateUnitList()
        {
            var menuPage = (Current?.MainPage as RootPage)?.Master as MenuPage;
            var result = await ServiceController.GetUnitList<List<UnitModel>>(Current?.MainPage);
            if (!result.IsOK || result.Result == null)
            {
                return;
            }

            var units = result.Result.Where(u => u.MemberType == "U").ToList();
            CurrentUnit = units.FirstOrDefault(u => u.MemberID == CurrentUnit?.MemberID) ?? units.FirstOrDefault();
            // The picker is filled once; clearing a filled picker would select no unit.
            if (menuPage != null && menuPage.PickerUnit.Items.Count == 0)
            {
                menuPage.ListUnits = units;
                foreach (var unit in units)
                {
                    menuPage.PickerUnit.Items.Add(unit.MemberName);
                }
                menuPage.PickerUnit.SelectedIndex = units.IndexOf(CurrentUnit);
            }
        }

        /// <summary>
        /// Marks the Chat menu item new while a group chat of the user has unread messages.
        /// </summary>
        public static async Task UpdateMenuIcon()
        {
            var result = await ServiceController.GetGroupChatList<ALGroupChatExistingModel>(Current?.MainPage);
            var menuPage = (Current?.MainPage as RootPage)?.Master as MenuPage;
            if (result.IsOK && result.Result?.response != null && menuPage != null)
            {
                menuPage.HasUnreadChat = result.Result.response.Any(g => g.unreadCount > 0);
                menuPage.LoadMenuItem();
            }
        }
    }
}
