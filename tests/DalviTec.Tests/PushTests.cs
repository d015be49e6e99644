/*
 * Checks push notifications through the headless Phone: registering the device token with the
 * server at sign-in, at token refresh and after a reboot, building the notification shade from
 * pushed messages, opening a notification, and the per-category switches in Settings. Trade,
 * Availability and Chat build the JSON payloads, written with single quotes. Registered reads the
 * server's token rows for this device, and Shade renders each notification as "title: line / line"
 * for comparison.
 */
using System.Linq;
using System.Reflection;
using DalviTec.Helpers;
using DalviTec.Models;
using DalviTec.Services;
using Firebase.Iid;
using Headless;
using Newtonsoft.Json.Linq;
using Xunit;

namespace DalviTec.Tests
{
    public class PushTests : AppTest
    {
        const string Trade = "{'title':'Trade','message':'Ben wants to trade','redirectPage':'DalviTec.Pages.ShiftTradePage','redirectParams':''}";
        const string Availability = "{'title':'Availability','message':'Cara changed hers','redirectPage':'DalviTec.Pages.EmployeeAvailabilityPage'}";

        static string Chat(string message) => "{'title':'Ann Baker','message':'" + message + "','redirectPage':'DalviTec.Pages.ChatPage'}";

        /// <summary>What the server keeps for this device.</summary>
        static JObject[] Registered()
        {
            // Rows are filtered and copied to an array inside the lock, so callers do not
            // enumerate the shared list afterwards.
            lock (State) return State.PushTokens.Where(p => (string)p["DeviceID"] == App.DeviceID).ToArray();
        }

        /// <summary>
        /// Lines holds the lines of a merged summary; for a single message it is just that
        /// message's text.
        /// </summary>
        static string Shade() => string.Join("\n", Phone.Notifications.Select(n => n.Notification.Extras.GetCharSequence("android.title") + ": " + string.Join(" / ", n.Notification.Lines)));

        [Fact]
        public void SignInRegistersTheDeviceTokenAndSubscribesToGlobal()
        {
            SignIn();

            var push = Registered().Single();
            // The server row holds the current Firebase token, the session's refresh token and the
            // user name.
            Assert.Equal(FirebaseInstanceId.Instance.Token, (string)push["PushNotificationToken"]);
            Assert.Equal(App.UserToken.RefreshToken, (string)push["TokenID"]);
            Assert.Equal("manager", (string)push["Username"]);
            // Only the "global" topic is subscribed.
            Assert.Equal(new[] { "global" }, Phone.Topics);
        }

        [Fact]
        public void ScheduleMessagesMergeRepeatsAreDroppedAndResumingClearsThem()
        {
            SignIn();
            Phone.Push(Trade);
            Assert.Equal("Trade: Ben wants to trade", Shade());

            // A second, different message merges both into a summary titled with the count;
            // repeating the first one adds nothing.
            Phone.Push(Trade.Replace("Ben", "Eva"));
            Phone.Push(Trade);
            Assert.Equal("2 new messages: Trade: Ben wants to trade / Trade: Eva wants to trade", Shade());
            Phone.Push(Trade.Replace("Ben", "Dan"));
            // A third distinct message raises the count to 3.
            Assert.StartsWith("3 new messages: ", Shade());

            // Leaving and launching again resumes the app, which clears the schedule
            // notifications.
            Screen.Back();
            Launch();
            Assert.Empty(Phone.Notifications);
        }

        [Fact]
        public void AMessageWithoutTextDoesNotStopTheNextOnes()
        {
            SignIn();
            // A payload without a message is shown with empty text and must not stop the next push
            // from being handled.
            Phone.Push("{'title':'Trade','redirectPage':'DalviTec.Pages.ShiftTradePage'}");
            Phone.Push(Trade);

            Assert.Empty(Phone.Crashes);
            // The summary keeps an empty line for the message that had no text.
            Assert.Equal("2 new messages: Trade:  / Trade: Ben wants to trade", Shade());
        }

        [Fact]
        public void OpeningANotificationOpensItsPage()
        {
            SignIn();
            // Back leaves the app, so the chat push below is shown as a notification.
            Screen.Back();
            Phone.Push(Chat("Can I swap Friday?"));
            Phone.Push(Availability);
            Assert.Equal(2, Phone.Notifications.Length);

            // The availability notification is chosen by its title; opening it goes to that page
            // and clears the shade, including the chat notification.
            Phone.OpenNotification(Phone.Notifications.First(n => n.Notification.Extras.GetCharSequence("android.title") == "Availability"));

            Assert.StartsWith("Employee Availability", Screen.Title);
            Assert.Empty(Phone.Notifications);
        }

        [Fact]
        public void TokenRefreshPostsTheNewToken()
        {
            SignIn();
            Screen.Back();
            var old = FirebaseInstanceId.Instance.Token;

            // NewToken issues a different token, and the app posts it so that this device's single
            // row holds the new value.
            Phone.NewToken();

            Assert.NotEqual(old, FirebaseInstanceId.Instance.Token);
            Assert.Equal(FirebaseInstanceId.Instance.Token, (string)Registered().Single()["PushNotificationToken"]);
        }

        [Fact]
        public void BootRegistersWithTheStoredSessionAndNoActivity()
        {
            SignIn();
            // The row is removed first, so the row found after Boot must come from the boot path.
            lock (State) State.PushTokens.RemoveAll(p => (string)p["DeviceID"] == App.DeviceID);
            // The process after a reboot starts empty, and App's static constructor fills its statics
            // from storage alone (called here as that constructor does: this process has run it).
            App.UserToken = null;
            // Clearing UserToken and ServiceInfo leaves the statics as an empty process has them;
            // RestoreSession is private and static, so it is reached by reflection.
            WebService.Instance.ServiceInfo = new ServiceInfoModel();
            typeof(App).GetMethod("RestoreSession", BindingFlags.NonPublic | BindingFlags.Static).Invoke(null, null);

            // Boot starts no activity, yet the device token is registered again.
            Phone.Boot();

            Assert.Null(Phone.CurrentActivity);
            Assert.Equal(FirebaseInstanceId.Instance.Token, (string)Registered().Single()["PushNotificationToken"]);
        }

        [Fact]
        public void ChatNotifiesOnlyInTheBackgroundAndEachCategoryHasItsSwitch()
        {
            SignIn();
            // While the app is in front, a chat push shows nothing.
            Phone.Push(Chat("in front"));
            Assert.Empty(Phone.Notifications);

            Screen.Back();
            // With both switches off, the chat, trade and log messages below all show nothing.
            Settings.SettingChatPushNotificationSwitch = false;
            Settings.SettingSchedulePushNotificationSwitch = false;
            Phone.Push(Chat("chat off"));
            Phone.Push(Trade);
            Phone.Push("{'title':'Log','message':'New entry','redirectPage':'DalviTec.Pages.LogPage'}");
            Assert.Empty(Phone.Notifications);

            Settings.SettingChatPushNotificationSwitch = true;
            // With chat back on, only the new chat message shows; the messages pushed while the
            // switches were off do not appear later.
            Phone.Push(Chat("chat on"));
            Assert.Equal("Ann Baker: chat on", Shade());
        }
    }
}
