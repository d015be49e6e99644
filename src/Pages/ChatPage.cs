/*
 * Shows a chat screen: a spinner is shown until the unit's chat permission is checked, and then a
 * full-page web view points at a chat URL fetched from the service. OnAppearing loads the current
 * unit if it has none and asks whether chat is allowed. When it is, OnAppearing calls LoadChat
 * once for the page, guarded by a static flag. LoadChat reads the chat credentials stored for the
 * username, registers the user when none are stored, requests the chat URL and swaps the page
 * content. A toolbar button opens a push-notification settings popup, which closes through its OK
 * event. The back button is routed into the web page's own close controls.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Android.App;
using Plugin.SecureStorage;
using DalviTec.Controls;
using DalviTec.Helpers;
using DalviTec.Models;
using DalviTec.Services;
using Rg.Plugins.Popup.Contracts;
using Rg.Plugins.Popup.Services;
using Xamarin.Forms;

namespace DalviTec.Pages
{
    public class ChatPage : ContentPage
    {
        /// <summary>
        /// Static, so every ChatPage instance shares it: 0 means free and 1 means a LoadChat is
        /// running. Interlocked.Exchange in OnAppearing swaps in 1, and only the caller that gets 0
        /// back loads the chat. A second appearance during the await therefore skips the load.
        /// </summary>
        private static int usingResource = 0;

        IPopupNavigation navSetting;
        ToolbarItem tbiSetting;
        /// <summary>
        /// One popup instance is kept so that TbiSetting_Clicked can check whether this same
        /// instance is already on the popup stack.
        /// </summary>
        PopupPushNotificationSettingPage pageSetting;
        StackLayout mainLayout;
        /// <summary>
        /// Stays null until LoadChat succeeds. OnAppearing relies on that to build the chat only
        /// once, and OnBackButtonPressed uses it to decide whether to talk to the page.
        /// </summary>
        ChatWebView wv;
        CustomActivityIndicator loadingIndicator;
        public ChatPage()
        {
            tbiSetting = new ToolbarItem()
            {
                Icon = "notification.png"
            };
            loadingIndicator = new CustomActivityIndicator
            {
                IsRunning = true,
                IsEnabled = true,
            };

            Title = "Chat";
            navSetting = PopupNavigation.Instance;

            ToolbarItems.Add(tbiSetting);
            tbiSetting.Clicked += TbiSetting_Clicked;
            pageSetting = new PopupPushNotificationSettingPage();
            pageSetting.PopupPushNotificationSettingPageOK += PageSetting_PopupPushNotificationSettingPageOK;
            // Holds only the spinner at first; LoadChat clears it and then replaces Content with
            // the web view layout.
            mainLayout = new StackLayout
            {
                HorizontalOptions = LayoutOptions.CenterAndExpand,
                VerticalOptions = LayoutOptions.Center,
                Children = { loadingIndicator }
            };

            Content = mainLayout;
        }

        /// <summary>
        /// Raised when the settings popup is confirmed. It pops the top popup and skips PopAsync
        /// when the popup stack is empty.
        /// </summary>
        private async void PageSetting_PopupPushNotificationSettingPageOK()
        {
            if (navSetting.PopupStack.Any())
            {
                await navSetting.PopAsync();
            }
        }

        private async void TbiSetting_Clicked(object sender, EventArgs e)
        {
            // Repeated taps do not push the same popup instance a second time.
            if (!navSetting.PopupStack.Contains(pageSetting))
            {
                await navSetting.PushAsync(pageSetting);
            }
        }

        protected async override void OnAppearing()
        {
            base.OnAppearing();
            // With no current unit, the unit list is refreshed first. If there is still no unit,
            // nothing else happens and the spinner stays.
            if (App.CurrentUnit == null)
            {
                await App.UpdateUnitList();
            }
            if (App.CurrentUnit != null)
            {
                ServiceResult<bool> retResult = await ServiceController.GetChatSetting<bool>(this, App.CurrentUnit.MemberID);
                if (retResult.IsOK)
                {
                    // The permission is kept on App. When the call fails, the previous value stays
                    // and no message is shown.
                    App.AllowChat = retResult.Result;

                    if (App.AllowChat)
                    {
                        // Only the first successful appearance builds the web view. Later
                        // appearances keep it and only clear the redirect settings and refresh the
                        // menu icon.
                        if (wv == null)
                        {
                            if (0 == Interlocked.Exchange(ref usingResource, 1))
                            {
                                Console.WriteLine("{0} acquired the lock", Thread.CurrentThread.Name);
                                await LoadChat();

                                Console.WriteLine("{0} exiting lock", Thread.CurrentThread.Name);

                                // Reset after the await, so the flag is freed whether LoadChat
                                // finished, returned early or caught an exception.
                                Interlocked.Exchange(ref usingResource, 0);
                            }
                        }

                        // Any pending redirect target is cleared once the chat page has been
                        // reached.
                        Settings.RedirectPage = string.Empty;
                        Settings.RedirectParams = string.Empty;

                        if (App.AllowChat)
                        {
                            await App.UpdateMenuIcon();
                        }
                    }
                    else
                    {
                        CustomDisplayAlert alert = new CustomDisplayAlert(this, "Notice", "This unit doesn't have access to the chat feature. Please contact your manager.", "OK");
                        alert.Show();
                    }
                }
            }
        }

        async Task LoadChat()
        {
            try
            {
                // Credentials are stored per username under prefixed keys. A missing or empty
                // value becomes an empty string, so the checks below only test for emptiness.
                App.AppLozicUserAuthorization = string.IsNullOrEmpty(CrossSecureStorage.Current.GetValue("ALUserAuth_" + Settings.Username)) ? "" : CrossSecureStorage.Current.GetValue("ALUserAuth_" + Settings.Username);
                App.AppLozicDeviceKey = string.IsNullOrEmpty(CrossSecureStorage.Current.GetValue("ALUserDeviceKey_" + Settings.Username)) ? "" : CrossSecureStorage.Current.GetValue("ALUserDeviceKey_" + Settings.Username);

                // When only the authorization is stored, the device key is recovered from it. The
                // authorization is the Base64 of the "username:deviceKey" text built below, so
                // decoding it and splitting on ':' gives the key as the second part, which is then
                // saved.
                if (string.IsNullOrEmpty(App.AppLozicDeviceKey) && !string.IsNullOrEmpty(App.AppLozicUserAuthorization))
                {
                    byte[] token = Convert.FromBase64String(App.AppLozicUserAuthorization);
                    string[] user = System.Text.Encoding.UTF8.GetString(token).Split(':');
                    if (user.Length > 1)
                    {
                        App.AppLozicDeviceKey = user[1];
                        CrossSecureStorage.Current.SetValue("ALUserDeviceKey_" + Settings.Username, App.AppLozicDeviceKey);

                    }
                }

                // With no stored authorization, the user is registered, and registration produces
                // both the device key and the authorization.
                if (string.IsNullOrEmpty(App.AppLozicUserAuthorization))
                {
                    ALUserRegisterModel userRegisterModel = new ALUserRegisterModel
                    {
                        applicationId = App.AppLozicAppID,
                        userId = Settings.Username,
                    };

                    ServiceResult<ALUserCreatedModel> retResult = await ServiceController.RegisterUser<ALUserCreatedModel>(this, userRegisterModel);
                    if (retResult.IsOK)
                    {
                        ALUserCreatedModel UserCreatedModel = retResult.Result;

                        App.AppLozicDeviceKey = UserCreatedModel.deviceKey;
                        CrossSecureStorage.Current.SetValue("ALUserDeviceKey_" + Settings.Username, App.AppLozicDeviceKey);

                        // For example, username "u1" and device key "k1" give "u1:k1", and its
                        // Base64 form is kept both in memory and in secure storage.
                        string combination = Settings.Username + ":" + UserCreatedModel.deviceKey;
                        App.AppLozicUserAuthorization = Convert.ToBase64String(Encoding.UTF8.GetBytes(combination));
                        CrossSecureStorage.Current.SetValue("ALUserAuth_" + Settings.Username, Convert.ToBase64String(Encoding.UTF8.GetBytes(combination)));

                        ALUserModel userModel = new ALUserModel
                        {
                            displayName = App.userFullName
                        };

                        // The result of setting the display name is not checked, so the chat still
                        // loads if this update fails.
                        await ServiceController.UpdateUserDetail<ALResponseModel>(this, userModel, Settings.Username);
                    }
                    else
                    {
                        // When registration fails, no chat URL is requested and no web view is
                        // built, so the next appearance tries again.
                        CustomDisplayAlert alert = new CustomDisplayAlert(this, "Oops! Something went wrong when registering user chat", "Please try again later", "OK");
                        alert.Show();
                        return;
                    }
                }

                string chatURL = "";
                // The URL request carries the authorization, so it has to run after registration
                // has filled that value in.
                ServiceResult<string> retResultURL = await ServiceController.GetChatURL<string>(this, App.CurrentUnit.MemberID, App.AppLozicUserAuthorization);
                if (retResultURL.IsOK)
                {
                    // The service returns the URL as a quoted string, so the quotes are removed
                    // before it goes into the query string.
                    chatURL = retResultURL.Result.Replace("\"", "");
                }
                else
                {
                    // No web view is built without a URL, so the next appearance tries again.
                    CustomDisplayAlert alert = new CustomDisplayAlert(this, "Oops! Something went wrong when loading the chat", "Please try again later", "OK");
                    alert.Show();
                    return;
                }

                mainLayout.Children.Clear();

                var relativeLayout = new RelativeLayout
                {
                    HorizontalOptions = LayoutOptions.FillAndExpand,
                    VerticalOptions = LayoutOptions.FillAndExpand,
                };

                // The cleaned chat URL goes in whole as the request query parameter of the
                // embedded page.
                wv = new ChatWebView()
                {
                    Source = new UrlWebViewSource { Url = $"https://chatplugin.example/sidebox.html?request={chatURL}" }
                };

                // Pinned at 0,0 and sized to the parent's width and height, so the web view fills
                // the page.
                relativeLayout.Children.Add(wv,
                                xConstraint: Constraint.Constant(0),
                                yConstraint: Constraint.Constant(0),
                                widthConstraint: Constraint.RelativeToParent(parent => parent.Width),
                                heightConstraint: Constraint.RelativeToParent(parent => parent.Height));

                Content = relativeLayout;
            }
            catch (Exception ex)
            {
                // Any failure during the load is reported to App Center along with unit, user and
                // device context, and the user is told. The flag in OnAppearing is still reset.
                var properties = new Dictionary<string, string> {
                    { "Location", "LoadChat in Chat page"},
                    { "UnitID", App.CurrentUnit.MemberID.ToString()},
                    { "Username", Settings.Username},
                    { "DeviceID", App.DeviceID},
                    { "Device model", App.DeviceModel},
                    { "StackTrace", ex.StackTrace}
                };
                Microsoft.AppCenter.Crashes.Crashes.TrackError(ex, properties);
                CustomDisplayAlert alert = new CustomDisplayAlert(this, "Oops! Something went wrong when loading the chat", "Please try again later", "OK");
                alert.Show();
            }

        }

        /// <summary>
        /// Always returns true, so the system back action never pops this page. The web page's
        /// state is queried on the main thread instead.
        /// </summary>
        protected override bool OnBackButtonPressed()
        {
            if (wv != null)
            {
                Device.BeginInvokeOnMainThread(async () =>
                {
                    // The script result is the string "true" when the element is visible. An open
                    // chat box is closed first by clicking its close item.
                    var chatBoxState = await wv.EvaluateJavaScriptAsync("$applozic(\".fancybox-item\").is(\":visible\")");
                    if (chatBoxState == "true")
                    {
                        wv.Eval("$applozic(\".fancybox-item\").click();");
                    }
                    else
                    {
                        // With no chat box open, a visible conversation tab link is clicked to
                        // return to the conversation list.
                        var conversationTabState = await wv.EvaluateJavaScriptAsync("$applozic(\".mck-conversation-tab-link\").is(\":visible\")");
                        if (conversationTabState == "true")
                        {
                            wv.Eval("$applozic(\".mck-conversation-tab-link\").click();");
                        }
                        else
                        {
                            // When neither control is visible, the app's own process is ended,
                            // which closes the app.
                            var pid = Android.OS.Process.MyPid();
                            Android.OS.Process.KillProcess(pid);
                        }

                    }
                });
            }

            // Before the web view exists, back presses are swallowed and do nothing.
            return true;
        }
    }
}
