/*
 * Starts the app. It records screen size and orientation in App's static fields, sets up the
 * libraries, the notification channel and crash reporting, and loads the Forms App. It also copies
 * a tapped notification's redirect page and params into Settings, and empties the shared
 * push-message list so messages already seen can notify again. Unhandled and unobserved-task
 * exceptions are posted to the server's error log. On resume all of the app's notifications are
 * cleared, and phones are kept in portrait.
 */
using System;
using System.Diagnostics;
using System.Linq;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Threading.Tasks;
using Android;
using Android.App;
using Android.Content;
using Android.Content.PM;
using Android.Content.Res;
using Android.Graphics;
using Android.OS;
using Android.Runtime;
using Android.Views;
using Android.Widget;
using Plugin.CurrentActivity;
using Plugin.SecureStorage;
using DalviTec.Droid.DependencyServices;
using DalviTec.Helpers;
using DalviTec.Models;
using DalviTec.Services;
using Rg.Plugins.Popup;
using XamForms.Controls.Droid;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.PlatformConfiguration.AndroidSpecific;

namespace DalviTec.Droid
{
    [Activity(Label = "DalviTec", MainLauncher = true, Icon = "@drawable/icon", ConfigurationChanges = ConfigChanges.ScreenSize | ConfigChanges.Orientation)]
    public class MainActivity : global::Xamarin.Forms.Platform.Android.FormsAppCompatActivity
    {
        protected override void OnCreate(Bundle bundle)
        {
            // Set before base.OnCreate so the Forms activity is created with these tab and toolbar
            // layouts.
            Xamarin.Forms.Platform.Android.FormsAppCompatActivity.TabLayoutResource = Resource.Layout.Tabbar;
            Xamarin.Forms.Platform.Android.FormsAppCompatActivity.ToolbarResource = Resource.Layout.Toolbar;

            // Sizes are stored in density-independent units; for example, 1080 px wide at density
            // 3.0 gives 360.
            App.DeviceWidth = (int)(Resources.DisplayMetrics.WidthPixels / Resources.DisplayMetrics.Density);
            App.DeviceHeight = (int)(Resources.DisplayMetrics.HeightPixels / Resources.DisplayMetrics.Density);

            // The status bar height is found by its system resource name and converted to dp,
            // while the navigation bar height below stays in raw pixels. Each value is left
            // unchanged when its resource ID is 0.
            int resourceStatusBarID = this.Resources.GetIdentifier("status_bar_height", "dimen", "android");
            if (resourceStatusBarID > 0)
            {
                App.StatusBarHeight = (int)(this.Resources.GetDimensionPixelSize(resourceStatusBarID) / Resources.DisplayMetrics.Density);
            }

            int resourceNavigationBarID = this.Resources.GetIdentifier("navigation_bar_height", "dimen", "android");
            if (resourceNavigationBarID > 0)
            {
                App.NavigationBarHeight = this.Resources.GetDimensionPixelSize(resourceNavigationBarID);
            }

            App.IsPortrait = true;

            // Only the major version is compared, so "7.1.1" gives "7". A version string without a
            // dot is treated as new enough.
            string androidVersion = Plugin.DeviceInfo.CrossDeviceInfo.Current.Version;
            if (androidVersion.Contains("."))
            {
                int dotIndex = androidVersion.IndexOf(".");
                var androidVersionShort = androidVersion.Substring(0, dotIndex);
                if (SafeConvert.SafeInt16(androidVersionShort) >= 5)
                {
                    Window.AddFlags(WindowManagerFlags.DrawsSystemBarBackgrounds);
                }
            }
            else
            {
                Window.AddFlags(WindowManagerFlags.DrawsSystemBarBackgrounds);
            }

            // After the swap DeviceWidth always holds the shorter side, and IsPortrait records
            // that the activity started in landscape.
            if (App.DeviceWidth > App.DeviceHeight)
            {
                int temp = App.DeviceWidth;
                App.DeviceWidth = App.DeviceHeight;
                App.DeviceHeight = temp;
                App.IsPortrait = false;
            }

            base.OnCreate(bundle);

            CreateNotificationChannel();

            // The handlers are static and removed first, so a new activity adds them only once.
            AppDomain.CurrentDomain.UnhandledException -= CurrentDomain_UnhandledException;
            TaskScheduler.UnobservedTaskException -= TaskScheduler_UnobservedTaskException;
            AppDomain.CurrentDomain.UnhandledException += CurrentDomain_UnhandledException;
            TaskScheduler.UnobservedTaskException += TaskScheduler_UnobservedTaskException;

            CrossCurrentActivity.Current.Init(this, bundle);
            Rg.Plugins.Popup.Popup.Init(this, bundle);

            // Values kept by the secure storage plugin go to a password-protected file.
            SecureStorageImplementation.StorageType = Plugin.SecureStorage.StorageTypes.PasswordProtectedFile;

            global::Xamarin.Forms.Forms.Init(this, bundle);
            global::XamForms.Controls.Droid.Calendar.Init();
            Messier16.Forms.Android.Controls.CheckboxRenderer.Init();
            global::Xamarin.Essentials.Platform.Init(this, bundle);

            Microsoft.AppCenter.AppCenter.Start("YOUR_APP_CENTER_SECRET",
                                                typeof(Microsoft.AppCenter.Analytics.Analytics), typeof(Microsoft.AppCenter.Crashes.Crashes));

            // Crash reports are sent without asking the user.
            Microsoft.AppCenter.Crashes.Crashes.NotifyUserConfirmation(Microsoft.AppCenter.Crashes.UserConfirmation.AlwaysSend);

            CheckAppPermissions();

            // An empty VM policy replaces any strict-mode VM checks that were set, along with
            // their penalties.
            StrictMode.SetVmPolicy(new StrictMode.VmPolicy.Builder().Build());

            LoadApplication(new App());

            global::Xamarin.Forms.DependencyService.Register<OpenAppService>();
            // Resize lets pages shrink when the soft keyboard opens.
            Xamarin.Forms.Application.Current.On<Xamarin.Forms.PlatformConfiguration.Android>().UseWindowSoftInputModeAdjust(WindowSoftInputModeAdjust.Resize);
            // Phones are fixed to portrait, while other devices follow the sensor and the user's
            // rotation setting.
            if (Device.Idiom == TargetIdiom.Phone)
            {
                this.RequestedOrientation = ScreenOrientation.Portrait;
            }
            else
            {
                this.RequestedOrientation = ScreenOrientation.FullUser;
            }

            // The extras come from a tap on a notification built by FcmListenerService. Without
            // them both settings are reset to empty, so an earlier redirect is not reused.
            DalviTec.Helpers.Settings.RedirectPage = this.Intent.HasExtra("redirectPage") ? this.Intent.GetStringExtra("redirectPage") : "";
            DalviTec.Helpers.Settings.RedirectParams = this.Intent.HasExtra("redirectParams") ? this.Intent.GetStringExtra("redirectParams") : "";

            // Clearing the list lets identical title and text notify again, and later summaries
            // are rebuilt only from messages received after this start.
            if (App.listPushNotification != null && App.listPushNotification.Count > 0)
            {
                App.listPushNotification.Clear();
            }
        }

        /// <summary>
        /// Before Android M, permissions are granted at install time. From M on, storage access is
        /// requested at runtime with request code 1, but only when both read and write are denied;
        /// the answer arrives in OnRequestPermissionsResult.
        /// </summary>
        private void CheckAppPermissions()
        {
            if (Build.VERSION.SdkInt < BuildVersionCodes.M)
            {
                return;
            }
            else
            {
                if (PackageManager.CheckPermission(Manifest.Permission.ReadExternalStorage, PackageName) != Permission.Granted
                    && PackageManager.CheckPermission(Manifest.Permission.WriteExternalStorage, PackageName) != Permission.Granted)
                {
                    var permissions = new string[]
                    {
                        Manifest.Permission.ReadExternalStorage,
                        Manifest.Permission.WriteExternalStorage
                    };

                    RequestPermissions(permissions, 1);
                }
            }
        }

        /// <summary>
        /// The exception is wrapped so the log names the hook that caught it.
        /// </summary>
        private static void TaskScheduler_UnobservedTaskException(object sender, UnobservedTaskExceptionEventArgs e)
        {
            LogUnhandledExceptionAsync(new Exception("TaskSchedulerOnUnobservedTaskException", e.Exception));
        }

        private static void CurrentDomain_UnhandledException(object sender, UnhandledExceptionEventArgs e)
        {
            // If ExceptionObject is not an Exception, the cast yields null and the log carries
            // only the handler's message.
            LogUnhandledExceptionAsync(new Exception("CurrentDomainOnUnhandledException", e.ExceptionObject as Exception));
        }

        /// <summary>
        /// Declared async void so the event handlers can start it without awaiting. Every failure,
        /// including one from the web call, is swallowed, so logging cannot raise a second
        /// unhandled exception.
        /// </summary>
        internal static async void LogUnhandledExceptionAsync(Exception exception)
        {
            try
            {
                ErrorModel errorModel = new ErrorModel();
                errorModel.RefreshToken = "";
                errorModel.GrantType = "Exception Log";
                errorModel.ClientID = Constant.ClientId;
                errorModel.DeviceID = App.DeviceID;
                errorModel.DeviceModel = App.DeviceModel;
                errorModel.DevicePlatform = App.DevicePlatform;
                errorModel.ServerName = WebService.Instance.ServiceInfo.DatabaseServerName;
                // The exception text, the handler's and then the real one's, travels in the
                // status-code field.
                errorModel.WebServiceResponseStatusCode = "Exception in the Managing app on MainActivity.cs: " + exception.Message + ": " + exception.InnerException?.Message;

                string url = "api/manager/errorlog";
                var Content = new StringContent(Newtonsoft.Json.JsonConvert.SerializeObject(errorModel));
                Content.Headers.ContentType = new MediaTypeHeaderValue("application/json");
                await WebService.Instance.Post(url, Content, isLoaderNeeded: false, isSendingErrorLog: true);
            }
            catch (Exception)
            {
            }
        }

        protected override void OnResume()
        {
            // Every app notification is removed once the user returns, which also ends any merged
            // summary, so the next message starts a fresh one.
            base.OnResume();
            (this.GetSystemService("notification") as NotificationManager).CancelAll();
        }

        /// <summary>
        /// From Android O the channel shared with FcmListenerService is created at start-up. That
        /// service reuses it by the same ID and creates its own copy only when the channel is
        /// missing.
        /// </summary>
        void CreateNotificationChannel()
        {
            if (Build.VERSION.SdkInt < Android.OS.BuildVersionCodes.O)
            {
                return;
            }

            var channel = new NotificationChannel("my_notification_channel", "GCM Notifications", NotificationImportance.Default)
            {
                Description = "Channel description"
            };

            channel.EnableLights(true);
            channel.LightColor = (int)Android.Graphics.Color.YellowGreen;
            channel.SetVibrationPattern(new long[] { 0, 1000, 500, 1000 });
            channel.EnableVibration(true);

            var notificationManager = (NotificationManager)GetSystemService(NotificationService);

            notificationManager.CreateNotificationChannel(channel);
        }

        /// <summary>
        /// Because ConfigurationChanges covers size and orientation, the activity is not recreated
        /// on rotation. The orientation lock is applied again and IsPortrait updated; any other
        /// orientation value leaves IsPortrait unchanged.
        /// </summary>
        public override void OnConfigurationChanged(Configuration newConfig)
        {
            base.OnConfigurationChanged(newConfig);

            if (Device.Idiom == TargetIdiom.Phone)
            {
                this.RequestedOrientation = ScreenOrientation.Portrait;
            }
            else
            {
                this.RequestedOrientation = ScreenOrientation.FullUser;
            }

            switch (newConfig.Orientation)
            {
                case Android.Content.Res.Orientation.Portrait:
                    App.IsPortrait = true;
                    break;
                case Android.Content.Res.Orientation.Landscape:
                    App.IsPortrait = false;
                    break;
            }
        }

        public override void OnRequestPermissionsResult(int requestCode, string[] permissions, [GeneratedEnum] Permission[] grantResults)
        {
            // Results are forwarded to Xamarin.Essentials so its pending permission requests
            // complete.
            Xamarin.Essentials.Platform.OnRequestPermissionsResult(requestCode, permissions, grantResults);
            base.OnRequestPermissionsResult(requestCode, permissions, grantResults);
        }
    }
}
