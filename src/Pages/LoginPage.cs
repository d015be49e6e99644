/*
 * Builds the sign-in screen in code and runs the whole login flow from the Sign In button or the
 * password field's Completed event. A sign-in checks connectivity, then either treats a password
 * with a fixed prefix as a server-switch code or hashes it and asks ServiceController in turn for
 * the service list, the active service info, the user's companies and finally a token. Results are
 * written under the same keys to both CrossSecureStorage and Xamarin.Essentials SecureStorage.
 * WebService.Instance.ServiceInfo is shared state: the server-switch path and SetServiceInfo
 * replace it, and every later request reads its DatabaseServerName. EnableLoginUI(false) locks the
 * form at the start of an attempt, and each early return after that re-enables it.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.AppCenter.Analytics;
using Microsoft.AppCenter.Crashes;
using Newtonsoft.Json;
using Plugin.Connectivity;
using Plugin.SecureStorage;
using DalviTec.Controls;
using DalviTec.Helpers;
using DalviTec.Models;
using DalviTec.Services;
using Rg.Plugins.Popup.Contracts;
using Rg.Plugins.Popup.Services;
using Xamarin.Essentials;
using Xamarin.Forms;
using Settings = DalviTec.Helpers.Settings;

namespace DalviTec.Pages
{
    public class LoginPage : ContentPage
    {
        /// <summary>
        /// Popup navigation service that pushes the server picker and pops it from either of its
        /// buttons.
        /// </summary>
        private IPopupNavigation navPopup;
        /// <summary>
        /// Only set when the picker opens, so BtnOK_Clicked can read the typed ServerUrl
        /// afterwards.
        /// </summary>
        private ServerUrlPopupPage popup;
        /// <summary>
        /// Host used when the picker opens with no override, and when the picker is confirmed with
        /// an empty field.
        /// </summary>
        private string defaultLoginApiHostname = "www5.fenvilia.example";
        /// <summary>
        /// Empty means no override. Once set, SetServiceInfo builds the API URL from it, and the
        /// post-login step keeps that URL unless the server reports the same one.
        /// </summary>
        private string customLoginApiHostname = "";
        /// <summary>
        /// Working copy of the host chosen in the picker; BtnOK_Clicked overwrites it before
        /// customLoginApiHostname is set.
        /// </summary>
        private string newHostname = "";
        private StackLayout mainLayout;
        private StackLayout logoLayout;
        private ExtendedEntry entryUsername;
        private ExtendedEntry entryPassword;
        private CustomActivityIndicator loginIndicator;
        private Button btnSignIn;
        /// <summary>
        /// Copied from the constructor argument as the last constructor step and read on every
        /// OnAppearing.
        /// </summary>
        private bool showUpdatePopup;
        public static string UserPassword = "";
        public static string UserName = "";

        /// <summary>
        /// When the flag is set, every appearance ends the app: the alert's only button leads to
        /// the store page and then the process is killed.
        /// </summary>
        protected async override void OnAppearing()
        {
            base.OnAppearing();

            if (showUpdatePopup)
            {
                await DisplayAlert("Update Available", "A new version of FenviLia Managing is available. Update to the lastest version to continue using services.", "Update");

                // Reads the package name through the Android context, so this branch only runs on
                // Android.
                var context = Xamarin.Forms.Forms.Context;
                var packageName = context.PackageManager.GetPackageInfo(context.PackageName, 0).PackageName.ToString();
                // Tries the store app's market scheme first. If no app handles it and
                // StartActivity throws, the web listing for the same package id opens instead.
                try
                {
                    Xamarin.Forms.Forms.Context.StartActivity(new Android.Content.Intent(Android.Content.Intent.ActionView, Android.Net.Uri.Parse("market://details?id=" + packageName)));
                }
                catch
                {
                    Xamarin.Forms.Device.OpenUri(new Uri("https://play.google.com/store/apps/details?id=" + packageName));
                }
                // Ends the process right after the store page opens, so the login form is never
                // reached in this state.
                Android.OS.Process.KillProcess(Android.OS.Process.MyPid());
            }
        }

        /// <summary>
        /// Controls are created first, and the SizeChanged handler is attached before the layouts
        /// exist. That is why the handler null-checks mainLayout and logoLayout.
        /// </summary>
        public LoginPage(bool showUpdatePopup = false)
        {
            // login page controls
            entryUsername = new ExtendedEntry
            {
                Placeholder = "Username",
                PlaceholderTextColor = Color.Gray,
                HasBorder = true,
                PlaceholderColor = Color.Gray,
                BackgroundColor = Color.White,
            };
            entryPassword = new ExtendedEntry
            {
                Placeholder = "Password",
                PlaceholderTextColor = Color.Gray,
                HasBorder = true,
                IsPassword = true,
                PlaceholderColor = Color.Gray,
                BackgroundColor = Color.White,
            };
            // Starts visible but not running; EnableLoginUI later sets both values together.
            loginIndicator = new CustomActivityIndicator()
            {
                IsVisible = true,
                IsRunning = false
            };
            btnSignIn = new Button
            {
                Text = "Sign In",
                BackgroundColor = CustomColor.lime_300.ToFormsColor(),
                TextColor = Color.White
            };

            Title = "Login";
            BackgroundColor = CustomColor.gray_100.ToFormsColor();
            navPopup = PopupNavigation.Instance;

            // Force change layout when rotate screen, only for phones
            this.SizeChanged += (object sender, EventArgs e) =>
            {
                // Padding scales with App.DeviceWidth. With a width of 360 in portrait, the logo
                // gets 36 on the left, top and right and 20 at the bottom, and the form gets 60
                // horizontally and 36 vertically. In landscape the logo gets 45 on the sides and
                // 18 on top, and the form gets 90 by 18.
                if (mainLayout != null && logoLayout != null && Device.Idiom == TargetIdiom.Phone)
                {
                    if (App.IsPortrait)
                    {
                        logoLayout.Padding = new Thickness(App.DeviceWidth / 10, App.DeviceWidth / 10, App.DeviceWidth / 10, 20);
                        mainLayout.Padding = new Thickness(App.DeviceWidth / 6, App.DeviceWidth / 10);
                    }
                    else
                    {
                        logoLayout.Padding = new Thickness(App.DeviceWidth / 8, App.DeviceWidth / 20, App.DeviceWidth / 8, 20);
                        mainLayout.Padding = new Thickness(App.DeviceWidth / 4, App.DeviceWidth / 20);
                    }
                }
            };

            mainLayout = new StackLayout()
            {
                Spacing = 20
            };
            logoLayout = new StackLayout();

            // Uses the same values as the SizeChanged handler, since that handler only runs on a
            // later size change. Non-phone idioms get fixed padding that never changes.
            if (Device.Idiom == TargetIdiom.Phone)
            {
                if (App.IsPortrait)
                {
                    logoLayout.Padding = new Thickness(App.DeviceWidth / 10, App.DeviceWidth / 10, App.DeviceWidth / 10, 20);
                    mainLayout.Padding = new Thickness(App.DeviceWidth / 6, App.DeviceWidth / 10);
                }
                else
                {
                    logoLayout.Padding = new Thickness(App.DeviceWidth / 8, App.DeviceWidth / 20, App.DeviceWidth / 8, 20);
                    mainLayout.Padding = new Thickness(App.DeviceWidth / 4, App.DeviceWidth / 20);
                }
            }
            else
            {
                logoLayout.Padding = new Thickness(50, 30, 50, 0);
                mainLayout.Padding = new Thickness(10);
            }

            var image = new Image
            {
                Source = "ZENMEREXLogo.png",
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.FillAndExpand
            };
            logoLayout.Children.Add(image);

            // Pressing Enter in the password field runs the same sign-in path; the handler never
            // reads sender or e, so passing nulls is harmless.
            entryPassword.Completed += (object sender, EventArgs e) =>
            {
                btnSignIn_Clicked(null, null);
            };
            btnSignIn.Clicked += btnSignIn_Clicked;

            // The username is prefilled from Settings.Username, which is only saved after a token
            // is obtained. The password always starts empty.
            entryUsername.Text = "";
            entryPassword.Text = "";
            if (!String.IsNullOrEmpty(Settings.Username))
            {
                entryUsername.Text = Settings.Username;
            }

            // prepare layout
            mainLayout.Children.Add(logoLayout);
            mainLayout.Children.Add(new StackLayout()
            {
                Children = {
                    entryUsername,
                    entryPassword
                }
            });
            mainLayout.Children.Add(new StackLayout()
            {
                Children = {
                    btnSignIn
                }
            });
            mainLayout.Children.Add(new Label
            {
                Text = "(Current FenviLia customers can sign in using existing credentials)",
                HorizontalOptions = LayoutOptions.CenterAndExpand,
                FontAttributes = FontAttributes.Bold,
                HorizontalTextAlignment = TextAlignment.Center,
            });

            var lblTermOfService = new Label
            {
                Text = "Terms of Service",
                HorizontalOptions = LayoutOptions.CenterAndExpand,
                FontAttributes = FontAttributes.Bold,
                HorizontalTextAlignment = TextAlignment.Center,
                TextColor = Color.Blue,
            };
            // Tapping the label hands off to the login manager to show the terms page.
            lblTermOfService.GestureRecognizers.Add(new TapGestureRecognizer
            {
                Command = new Command(() =>
                {
                    App.LoginManager.ShowTermPage();
                })
            });

            mainLayout.Children.Add(new StackLayout()
            {
                Children =
                {
                    new Label
                    {
                        Text = "By logging into FenviLia, you agree to our",
                        HorizontalOptions = LayoutOptions.CenterAndExpand,
                        FontAttributes = FontAttributes.Bold,
                        HorizontalTextAlignment = TextAlignment.Center,
                        TextColor = Color.Black
                    },
                    lblTermOfService
                },
                HorizontalOptions = LayoutOptions.CenterAndExpand
            });
            mainLayout.Children.Add(loginIndicator);

            // Wrapped in a ScrollView so the stacked form can scroll when it is taller than the
            // visible area.
            Content = new ScrollView
            {
                Content = mainLayout
            };

            this.showUpdatePopup = showUpdatePopup;
        }

        /// <summary>
        /// Runs the login stages in order: service list, service info, companies, token. Each
        /// stage's outcome decides whether the next one runs, and only a non-null token leads to
        /// the main page.
        /// </summary>
        async void btnSignIn_Clicked(Object sender, EventArgs e)
        {
            // Checked before the form is locked, so this return needs no EnableLoginUI(true).
            if (!CrossConnectivity.Current.IsConnected)
            {
                await DisplayAlert("Secure Connection Failed", "The connection to the server failed. Please check your Internet connection.", "OK");
                return;
            }
            EnableLoginUI(false);

            // show server picker popup
            if (!string.IsNullOrEmpty(entryPassword.Text) && entryPassword.Text.StartsWith(Constant.first8DigitsOfHostChangeCode))
            {
                // The last two characters pick the target: "00" opens the server picker, anything
                // else becomes a numbered host, e.g. "07" gives "www7.fenvilia.example" because
                // Convert.ToInt32 drops the leading zero. A suffix that is not two digits makes
                // Convert.ToInt32 throw.
                var last2digit = entryPassword.Text.Substring(entryPassword.Text.Length - 2);
                // The "00" code opens the picker. newHostname is first set to the current override
                // if there is one, otherwise to the default host.
                if (last2digit == "00")
                {
                    newHostname = defaultLoginApiHostname;
                    if (customLoginApiHostname != string.Empty)
                    {
                        newHostname = customLoginApiHostname;
                    }
                    popup = new ServerUrlPopupPage();
                    popup.CloseWhenBackgroundIsClicked = false;
                    popup.btnOK.Clicked += BtnOK_Clicked;
                    popup.btnCancel.Clicked += BtnCancel_Clicked;
                    // The host is changed only through the popup's OK handler; Cancel leaves
                    // everything as it was.
                    await navPopup.PushAsync(popup, true);
                }
                else
                {
                    var serverNumber = Convert.ToInt32(last2digit).ToString();
                    var serverName = "www" + serverNumber;
                    customLoginApiHostname = serverName + ".fenvilia.example";
                    // Applies the numbered host at once and clears both entries, so the code
                    // itself is never sent as a password.
                    SetServiceInfo();
                }
                EnableLoginUI(true);
                return;
            }

            // An empty field after the server-code check means missing credentials; no request is
            // made.
            if (String.IsNullOrEmpty(entryUsername.Text) || String.IsNullOrEmpty(entryPassword.Text))
            {
                EnableLoginUI(true);
                await DisplayAlert("Validation Error", "Username and Password are required.", "OK");
                return;
            }

            // The username is trimmed and lowercased once here and reused for hashing, every
            // service call and Settings.Username, so all of them see the same value.
            var username = entryUsername.Text.Trim().ToLower();
            var password = entryPassword.Text.Trim();

            // A password that already starts with "~~ENC~~" and contains "zenmerex" is sent as-is
            // minus its last three characters instead of being hashed; every other password is
            // hashed with the lowercased username, so the username must be normalised before this
            // point.
            if (password.Length >= 7 && password.Substring(0, 7) == "~~ENC~~" && password.Contains("zenmerex"))
            {
                password = password.Substring(0, password.Length - 3);
            }
            else
            {
                password = Utility.HashPassword(password, username);
            }

            // check multiple service info
            var lstServiceInfoModel = new List<ServiceInfoModel>();
            // A failed list request is reported as wrong credentials. A successful but null or
            // empty list skips the next block and keeps the current ServiceInfo for the later
            // calls.
            var serviceResListServiceInfo = await ServiceController.GetServiceInfoList<List<ServiceInfoModel>>(this, username, password);

            if (serviceResListServiceInfo.IsOK)
            {
                lstServiceInfoModel = serviceResListServiceInfo.Result;
                if (lstServiceInfoModel != null && lstServiceInfoModel.Count > 0)
                {
                    // clear service info from previous login
                    Constant.ApiUrlByDatabaseServerName.Clear();
                    foreach (var info in lstServiceInfoModel)
                    {
                        Constant.ApiUrlByDatabaseServerName.Add(info.DatabaseServerName, info.ApiUrl);
                    }

                    var serviceInfoListJSON = JsonConvert.SerializeObject(lstServiceInfoModel);
                    // The same JSON goes to both stores. Errors from Essentials SecureStorage are
                    // swallowed so a storage failure doesn't block login.
                    CrossSecureStorage.Current.SetValue("serviceInfoList", serviceInfoListJSON);
                    try
                    {
                        await SecureStorage.SetAsync("serviceInfoList", serviceInfoListJSON);
                    }
                    catch (Exception)
                    {

                    }

                    var serviceResServiceInfo = await ServiceController.GetServiceInfo<ServiceInfoModel>(this, username, password);
                    if (serviceResServiceInfo.IsOK)
                    {
                        ServiceInfoModel serviceInfoModel;

                        if (String.IsNullOrEmpty(customLoginApiHostname))
                        {
                            serviceInfoModel = serviceResServiceInfo.Result;
                        }
                        else
                        {
                            if (WebService.Instance.ServiceInfo.ApiUrl == serviceResServiceInfo.Result.ApiUrl)
                            {
                                serviceInfoModel = serviceResServiceInfo.Result;
                            }
                            else
                            {
                                serviceInfoModel = WebService.Instance.ServiceInfo;
                            }
                        }

                        WebService.Instance.ServiceInfo = serviceInfoModel;

                        // set UtcHourOffset
                        Settings.UtcHourOffset = TimeZoneInfo.Local.BaseUtcOffset.Hours.ToString();

                        var serviceInfoJSON = JsonConvert.SerializeObject(serviceInfoModel);
                        CrossSecureStorage.Current.SetValue("serviceInfo", serviceInfoJSON);

                        try
                        {
                            await SecureStorage.SetAsync("serviceInfo", serviceInfoJSON);
                        }
                        catch (Exception)
                        {

                        }
                    }
                    else
                    {
                        // A failed service-info request returns without an alert, after the
                        // service list has already been stored.
                        EnableLoginUI(true);
                        return;
                    }
                }
            }
            else
            {
                // user not found
                EnableLoginUI(true);
                await DisplayAlert("Authentication Error", "The username or password you entered is incorrect.", "OK");
                return;
            }

            // check multi-company user list
            var selectedCompany = "";
            var lstCompany = new List<string>();

            // Sent to whichever database server ServiceInfo names at this point. A failed request
            // ends the attempt silently.
            var serviceResMultiCo = await ServiceController.GetMultiCompanyUserList<List<string>>(this, username, password, WebService.Instance.ServiceInfo.DatabaseServerName);

            if (serviceResMultiCo.IsOK)
            {
                lstCompany = serviceResMultiCo.Result;
            }
            else
            {
                EnableLoginUI(true);
                return;
            }


            // With no companies, selectedCompany stays empty and the empty string is sent with the
            // token request.
            if (lstCompany.Count > 0)
            {
                // The picked company name is passed unchanged to the token request; choosing the
                // "Cancel" button aborts the attempt.
                selectedCompany = await DisplayActionSheet("Select company to login", "Cancel", null, lstCompany.ToArray());
                if (selectedCompany == "Cancel")
                {
                    EnableLoginUI(true);
                    return;
                }
            }

            TokenModel userToken = null;

            try
            {
                // A failed token request shows a notice and leaves userToken null; an exception is
                // logged; in both cases the form is enabled again and the method falls through
                // without navigating.
                var serviceResToken = await ServiceController.GetTokenLogin<TokenModel>(this, username, password, selectedCompany, WebService.Instance.ServiceInfo.DatabaseServerName);
                if (serviceResToken.IsOK)
                {
                    userToken = serviceResToken.Result;
                }
                else
                {
                    var noticeAlert = new CustomDisplayAlert(this, "Notice", "In order to use the Managing app, you need to have access to the Scheduler. Please contact your manager to solve this issue.", "OK");
                    noticeAlert.Show();
                    EnableLoginUI(true);
                }
            }
            catch (Exception ex)
            {
                // Only crash reporting sees these properties; the user gets no message for an
                // exception.
                var properties = new Dictionary<string, string>
                        {
                            { "Location", "OnAppearing in Login page" },
                            { "Username", username },
                            { "DeviceID", App.DeviceID },
                            { "Device model", App.DeviceModel },
                        };
                Crashes.TrackError(ex, properties);
                // It's OK. Let user continue.
                EnableLoginUI(true);
            }

            // A non-null token means success. The app-wide token and user state are set before
            // storage and navigation, and the token JSON is stored in both stores.
            if (userToken != null)
            {
                // save user token
                var tokenJSON = JsonConvert.SerializeObject(userToken);

                App.UserToken = userToken;
                App.UserState = UserState.IsZenmerexUser;
                CrossSecureStorage.Current.SetValue("token", tokenJSON);
                try
                {
                    await SecureStorage.SetAsync("token", tokenJSON);
                    // Marks this as a non-demo session alongside the token, inside the same
                    // swallowed-error block.
                    await SecureStorage.SetAsync("demo", "N");
                }
                catch (Exception)
                {

                }
                // Saving the username here is what prefills the field on the next visit to this
                // page.
                Settings.Username = username;

                // enable login button
                EnableLoginUI(true);

                // clear password entry
                entryPassword.ClearValue(Entry.TextProperty);

                // register push
                App.RegisterPushNotification();

                // Push registration runs first, then the login manager switches to the main page.
                App.LoginManager.ShowMainPage();
            }
        }

        /// <summary>
        /// Closes the picker without touching the host. The stack check means a second tap, or a
        /// popup already closed, doesn't cause a pop on an empty stack.
        /// </summary>
        async void BtnCancel_Clicked(object sender, EventArgs e)
        {
            if (PopupNavigation.Instance.PopupStack.Any())
            {
                await navPopup.PopAsync(true);
            }
        }

        async void BtnOK_Clicked(object sender, EventArgs e)
        {
            // set new server url for login
            if (string.IsNullOrEmpty(popup.ServerUrl))
            {
                newHostname = "";
            }
            else
            {
                newHostname = popup.ServerUrl.Trim();
            }

            if (newHostname == string.Empty)
            {
                customLoginApiHostname = defaultLoginApiHostname;
            }
            else
            {
                customLoginApiHostname = newHostname;
            }

            // set service infomation
            SetServiceInfo();

            // close popup
            if (PopupNavigation.Instance.PopupStack.Any())
            {
                await navPopup.PopAsync(true);
            }
        }

        /// <summary>
        /// Does nothing while the override is empty. Otherwise it replaces the shared ServiceInfo
        /// with a fixed database server name and clears both entries, so the user signs in again
        /// against the new host.
        /// </summary>
        private void SetServiceInfo()
        {
            if (!string.IsNullOrEmpty(customLoginApiHostname))
            {
                WebService.Instance.ServiceInfo = new ServiceInfoModel
                {
                    ApiUrl = (customLoginApiHostname.StartsWith("192") ? "http://" : "https://") + customLoginApiHostname + "/qsrmobileapi/",
                    DatabaseServerName = "QSRSQL01"
                };

                entryUsername.Text = "";
                entryPassword.Text = "";
            }
        }

        /// <summary>
        /// The indicator is shown and spinning only while the form is locked. The chained
        /// assignment sets IsRunning first and then gives IsVisible the same value.
        /// </summary>
        void EnableLoginUI(bool enabled)
        {
            if (enabled)
            {
                loginIndicator.IsVisible = this.loginIndicator.IsRunning = false;
                this.entryUsername.IsEnabled = true;
                this.entryPassword.IsEnabled = true;
                this.btnSignIn.IsEnabled = true;
            }
            else
            {
                loginIndicator.IsVisible = this.loginIndicator.IsRunning = true;
                this.entryUsername.IsEnabled = false;
                this.entryPassword.IsEnabled = false;
                this.btnSignIn.IsEnabled = false;
            }
        }
    }
}
