/*
 * Tests the chat screen that is opened from the side menu. Each test signs in, opens Chat through
 * OpenChat, and then checks the rendered screen, the shared server State and the device's secure
 * storage. ChatUser looks up the server's chat record for the manager account, so a test can
 * compare what the app stored with what the server issued. Dispose clears App.AllowChat before the
 * base teardown because the flag is held in the app's statics. One test swaps the chat application
 * ID on State and restores it in a finally block, so later tests see the seeded value.
 */
using System;
using System.Linq;
using System.Text;
using Headless;
using Plugin.SecureStorage;
using Xunit;

namespace DalviTec.Tests
{
    public class ChatTests : AppTest, IDisposable
    {
        /// <summary>The chat setting of the last unit opened stays in the app's statics: other tests start without it.</summary>
        public new void Dispose()
        {
            App.AllowChat = false;
            base.Dispose();
        }

        /// <summary>
        /// First throws if no chat user "manager" exists, so this is only called after OpenChat has
        /// registered one.
        /// </summary>
        static Server.ChatUser ChatUser() => State.ChatUsers.First(u => u.userId == "manager");

        static void OpenChat()
        {
            Screen.Menu();
            Screen.Tap("Chat");
        }

        [Fact]
        public void OpeningChatRegistersTheUserOnceAndShowsTheUnitsChat()
        {
            SignIn();
            OpenChat();

            var user = ChatUser();
            // The expected web view address carries the request the server recorded under unit
            // 101, the unit selected after sign-in, so the view is tied to that unit.
            var chat = "WebView: https://chatplugin.example/sidebox.html?request=" + user.Requests[101];
            Assert.True(Screen.Shows(chat));
            Assert.Equal("Maria Lopez", user.displayName);
            // The stored authorization is the Base64 of the UTF-8 text "manager:" followed by the
            // device key the server issued; a key K is stored as the Base64 of "manager:K".
            Assert.Equal(Convert.ToBase64String(Encoding.UTF8.GetBytes("manager:" + user.deviceKey)), CrossSecureStorage.Current.GetValue("ALUserAuth_manager"));

            // The key is kept so that reopening Chat after visiting Roster can be shown to reuse
            // the registration rather than obtain a new key.
            var deviceKey = user.deviceKey;
            Screen.Menu();
            Screen.Tap("Roster");
            OpenChat();
            Assert.True(Screen.Shows(chat));
            Assert.Equal(deviceKey, ChatUser().deviceKey);
        }

        [Fact]
        public void BackInTheChatEndsTheAppWhenNoChatBoxOrListIsOpen()
        {
            SignIn();
            OpenChat();

            // With no chat box or list open in the web view, Back ends the process instead of
            // returning to an earlier screen.
            Screen.Back();

            Assert.True(Phone.ProcessEnded);
        }

        [Fact]
        public void ChatNotificationsAreSwitchedForThisDevice()
        {
            SignIn();
            OpenChat();
            // The notification icon opens the settings dialog, with the chat switch on.
            Screen.Tap("notification.png");
            Assert.True(Screen.Shows("Switch: on"));

            Screen.Toggle("Chat Notifications");
            Assert.False(Helpers.Settings.SettingChatPushNotificationSwitch);
            // The server keeps one setting per device, and Single fails if toggling left two rows
            // for this DeviceID.
            var setting = State.ChatNotificationSettings.Single(s => (string)s["DeviceID"] == App.DeviceID);
            Assert.False((bool)setting["SettingValue"]);
            Screen.Toggle("Chat Notifications");
            Assert.True((bool)State.ChatNotificationSettings.Single(s => (string)s["DeviceID"] == App.DeviceID)["SettingValue"]);
            // For the schedule switch, only the local setting is checked.
            Screen.Toggle("Schedule Notification");
            Assert.False(Helpers.Settings.SettingSchedulePushNotificationSwitch);
            Screen.Tap("OK");
            Assert.Equal("Chat", Screen.Title);
        }

        [Fact]
        public void AUnitWithoutChatGetsTheNotice()
        {
            SignIn();
            Screen.Menu();
            // The Airport unit is the one without chat, so opening Chat there must give the notice
            // and leave AllowChat false.
            Screen.Pick("Unit", "Airport");
            OpenChat();

            Assert.StartsWith("This unit doesn't have access to the chat feature", Screen.Dialog.Message);
            Assert.False(App.AllowChat);
        }

        [Fact]
        public void ARefusedRegistrationOrAStaleAuthorizationBuildsNoChatWithoutRequest()
        {
            SignIn();
            // A chat application the back-end does not know: the registration is refused.
            var appID = State.ChatAppID;
            // The swap is undone in finally because State is shared, and a failed assertion would
            // otherwise leave every later registration refused.
            State.ChatAppID = "another-app";
            try
            {
                OpenChat();
                Assert.Equal("Oops! Something went wrong when registering user chat", Screen.Dialog.Title);
                Screen.Answer("OK");
                Assert.False(Screen.Shows("WebView"));
            }
            finally
            {
                State.ChatAppID = appID;
            }
            // With the ID restored, opening Chat again registers and shows the web view, so a
            // refused attempt does not block the next one.
            OpenChat();
            Assert.True(Screen.Shows("WebView: https://chatplugin.example/sidebox.html?request=" + ChatUser().Requests[101]));

            // A stored authorization without a device key in it (S6) or one the back-end does not know.
            foreach (var stored in new[] { "manager", "manager:unknown" })
            {
                CrossSecureStorage.Current.SetValue("ALUserAuth_manager", Convert.ToBase64String(Encoding.UTF8.GetBytes(stored)));
                // The device key entry is emptied so the app must use the authorization value:
                // "manager" holds no key after a colon, and "manager:unknown" holds one the server
                // does not know.
                CrossSecureStorage.Current.SetValue("ALUserDeviceKey_manager", "");
                OpenChat();
                Assert.Equal("Oops! Something went wrong when loading the chat", Screen.Dialog.Title);
                Screen.Answer("OK");
                Assert.False(Screen.Shows("WebView"));
            }
        }
    }
}
