// The phone this app runs on when there is no Android: its folder, its log, its main thread, the installed app
// (package, version, permissions from the app's AndroidManifest.xml), the activity in front, dialogs, the system's
// notifications, and the events from outside (push messages, token refresh, boot).
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Threading.Tasks;
using System.Xml.Linq;
using Android.App;
using Android.Content;

namespace Headless
{
    public static partial class Phone
    {
        static string folder;
        static readonly object logLock = new object();
        static bool resumed;
        static bool started;
        static HashSet<string> declaredPermissions;
        static readonly HashSet<string> DangerousPermissions = new HashSet<string>
        {
            Android.Manifest.Permission.ReadExternalStorage,
            Android.Manifest.Permission.WriteExternalStorage,
        };

        internal static MainLoop Loop;
        internal static readonly int Pid = Environment.ProcessId;

        /// <summary>Every URI or external intent the device was asked to open (tel:, mailto:, web, store, share chooser), in order.</summary>
        public static readonly List<string> Opened = new List<string>();

        /// <summary>Exceptions that ended the app (uncaught on the main thread or in a service), in order.</summary>
        public static readonly List<Exception> Crashes = new List<Exception>();

        /// <summary>FCM topics the app subscribed to.</summary>
        public static readonly List<string> Topics = new List<string>();

        /// <summary>Open dialogs (alerts, action sheets, Android dialogs, permission requests); the last is in front.</summary>
        public static readonly List<Dialog> Dialogs = new List<Dialog>();

        /// <summary>The screen: 1080x1920 px at density 2.625 (411x731 dp) in portrait.</summary>
        public static readonly Android.Util.DisplayMetrics Metrics = new Android.Util.DisplayMetrics { WidthPixels = 1080, HeightPixels = 1920, Density = 2.625f };

        /// <summary>How long Run/RunUntilIdle wait at most for the main loop to become idle.</summary>
        public static TimeSpan IdleTimeout { get; set; } = TimeSpan.FromSeconds(30);

        /// <summary>True once the app's process has ended (Process.KillProcess, a crash), until something starts it again.</summary>
        public static bool ProcessEnded { get; private set; }

        /// <summary>The app's assembly (set by Launch).</summary>
        public static Assembly App { get; private set; }

        /// <summary>From the app's AndroidManifest.xml when Launch finds it; may be set before Launch (Use clears them).</summary>
        public static string PackageName { get; set; }
        public static string VersionName { get; set; }
        public static int VersionCode { get; set; }
        public static string AppLabel { get; set; }

        /// <summary>The activity in front, or null (home screen).</summary>
        public static Activity CurrentActivity { get; private set; }

        /// <summary>An activity of the app is started (between OnStart and OnStop): its pages are on screen.</summary>
        internal static bool IsStarted => CurrentActivity != null && started && !ProcessEnded;

        /// <summary>An activity of the app is resumed (the app is in the foreground).</summary>
        public static bool IsForeground => CurrentActivity != null && resumed && !ProcessEnded;

        /// <summary>All device state lives here: DALVITEC_DEVICE if set, else a folder under the user's home.</summary>
        public static string Folder
        {
            get
            {
                if (folder == null)
                {
                    folder = Environment.GetEnvironmentVariable("DALVITEC_DEVICE");
                    if (string.IsNullOrEmpty(folder))
                        folder = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.UserProfile), ".dalvitec-device");
                }
                Directory.CreateDirectory(folder);
                return folder;
            }
        }

        /// <summary>Appends a line to the device log.</summary>
        public static void Log(string line)
        {
            lock (logLock)
            {
                File.AppendAllText(Path.Combine(Folder, "device.log"), DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss ") + line + Environment.NewLine);
            }
        }

        /// <summary>Switches to a fresh device folder and clears all device state (for tests).</summary>
        public static void Use(string deviceFolder)
        {
            Loop?.Stop();
            Loop = null;
            folder = deviceFolder;
            Directory.CreateDirectory(folder);
            lock (Opened) Opened.Clear();
            lock (Crashes) Crashes.Clear();
            lock (Topics) Topics.Clear();
            lock (Dialogs) Dialogs.Clear();
            NotificationManager.Instance = new NotificationManager();
            PendingIntent.Reset();
            CurrentActivity = null;
            resumed = false;
            started = false;
            Android.OS.StrictMode.Policy = null;
            ProcessEnded = false;
            PackageName = VersionName = AppLabel = null;
            VersionCode = 0;
            Metrics.WidthPixels = 1080;
            Metrics.HeightPixels = 1920;
            Headless.Display.Reset();
        }

        /// <summary>
        /// Starts the app as its launcher icon does: the activity marked [Activity(MainLauncher = true)] gets OnCreate,
        /// OnStart, OnResume on the main thread (with the given intent, e.g. extras). Returns when the app is idle.
        /// </summary>
        public static void Launch(Assembly app, Intent intent = null)
        {
            App = app;
            ReadManifest(app);
            Revive();
            if (intent == null && CurrentActivity != null)
            {
                // The app's task exists: the launcher icon just brings it to the front.
                RunUntilIdle();
                return;
            }
            var launcher = app.GetTypes().FirstOrDefault(t => t.GetCustomAttribute<ActivityAttribute>()?.MainLauncher == true);
            if (launcher == null)
            {
                throw new InvalidOperationException("The app has no activity marked [Activity(MainLauncher = true)]: nothing to launch.");
            }
            intent = intent ?? new Intent(Intent.ActionMain);
            intent.Component = launcher;
            Log("launch " + launcher.FullName);
            Run(() => StartOwnActivity(launcher, intent));
        }

        /// <summary>Runs the action on the main thread and returns when the loop is idle (nothing runs once the process has ended).</summary>
        public static void Run(Action action)
        {
            if (Loop != null && Loop.IsMainThread)
            {
                action();
                return;
            }
            Loop = Loop ?? new MainLoop();
            Loop.Enqueue(action);
            RunUntilIdle();
        }

        /// <summary>Waits until the main loop is idle (nothing queued, no HTTP or background work, a short quiet time); false on timeout.</summary>
        public static bool RunUntilIdle()
        {
            return Loop == null || Loop.WaitIdle(IdleTimeout);
        }

        /// <summary>Queues an action on the main thread (dropped once the process has ended).</summary>
        public static void Post(Action action)
        {
            Loop = Loop ?? new MainLoop();
            Loop.Enqueue(action);
        }

        internal static bool IsMainThread => Loop != null && Loop.IsMainThread;

        /// <summary>Runs the action on the main thread and waits for it (not for idle).</summary>
        internal static void Send(Action action)
        {
            if (Loop == null || Loop.IsMainThread || ProcessEnded)
            {
                action();
                return;
            }
            Loop.Send(_ => action(), null);
        }

        /// <summary>Starts the app's process again after it ended (an intent, a push or a broadcast for it).</summary>
        static void Revive()
        {
            if (Loop == null)
            {
                Loop = new MainLoop();
            }
            if (ProcessEnded)
            {
                ProcessEnded = false;
                Log("process started");
            }
        }

        internal static void EndProcess(string reason)
        {
            if (ProcessEnded) return;
            ProcessEnded = true;
            Log("process ended: " + reason);
            CurrentActivity = null;
            resumed = false;
            started = false;
            Android.OS.StrictMode.Policy = null;
            lock (Dialogs) Dialogs.Clear();
            Headless.Display.Reset();
        }

        /// <summary>As on Xamarin.Android, the app's AppDomain.UnhandledException handlers run before the process ends.</summary>
        internal static void Crash(Exception e)
        {
            if (ProcessEnded) return;
            lock (Crashes) Crashes.Add(e);
            Log("FATAL EXCEPTION: " + e);
            Console.Error.WriteLine("app crashed: " + e);
            System.Runtime.ExceptionServices.ExceptionHandling.RaiseAppDomainUnhandledExceptionEvent(e);
            EndProcess("crashed");
        }

        // ---------------- the installed app ----------------

        static void ReadManifest(Assembly app)
        {
            var dir = Path.GetDirectoryName(app.Location);
            string path = null;
            while (dir != null && path == null)
            {
                foreach (var candidate in new[] { Path.Combine(dir, "Properties", "AndroidManifest.xml"), Path.Combine(dir, "src", "Properties", "AndroidManifest.xml"), Path.Combine(dir, "AndroidManifest.xml") })
                {
                    if (File.Exists(candidate))
                    {
                        path = candidate;
                        break;
                    }
                }
                dir = Path.GetDirectoryName(dir);
            }
            if (path == null)
            {
                PackageName = PackageName ?? app.GetName().Name.ToLowerInvariant();
                VersionName = VersionName ?? "1.0";
                AppLabel = AppLabel ?? app.GetName().Name;
                return;
            }
            XNamespace android = "http://schemas.android.com/apk/res/android";
            var root = XDocument.Load(path).Root;
            PackageName = PackageName ?? (string)root.Attribute("package");
            VersionName = VersionName ?? (string)root.Attribute(android + "versionName");
            if (VersionCode == 0)
            {
                VersionCode = int.TryParse((string)root.Attribute(android + "versionCode"), out var code) ? code : 1;
            }
            AppLabel = AppLabel ?? (string)root.Element("application")?.Attribute(android + "label") ?? app.GetName().Name;
            declaredPermissions = new HashSet<string>(root.Elements("uses-permission").Select(e => (string)e.Attribute(android + "name")));
        }

        static string PermissionsFile => Path.Combine(Folder, "granted-permissions.txt");

        static bool Declared(string permission) => declaredPermissions == null || declaredPermissions.Contains(permission);

        /// <summary>Normal permissions are granted at install when declared; dangerous ones once the user allowed them.</summary>
        internal static bool HasPermission(string permission)
        {
            if (!Declared(permission)) return false;
            if (!DangerousPermissions.Contains(permission)) return true;
            return File.Exists(PermissionsFile) && File.ReadAllLines(PermissionsFile).Contains(permission);
        }

        /// <summary>Grants runtime permissions as if the user had allowed them; with none given, all of them (like installing with adb install -g).</summary>
        public static void Grant(params string[] permissions)
        {
            if (permissions.Length == 0) permissions = DangerousPermissions.ToArray();
            var granted = File.Exists(PermissionsFile) ? File.ReadAllLines(PermissionsFile).ToList() : new List<string>();
            granted.AddRange(permissions.Where(p => !granted.Contains(p)));
            File.WriteAllLines(PermissionsFile, granted);
        }

        /// <summary>Asks the user with the system permission dialog for those not yet granted, then reports to the activity.</summary>
        internal static void RequestPermissions(Activity activity, string[] permissions, int requestCode)
        {
            void Report()
            {
                var results = permissions.Select(p => HasPermission(p) ? Android.Content.PM.Permission.Granted : Android.Content.PM.Permission.Denied).ToArray();
                activity.OnRequestPermissionsResult(requestCode, permissions, results);
            }
            var ask = permissions.Where(p => Declared(p) && !HasPermission(p)).ToArray();
            if (ask.Length == 0)
            {
                Post(Report);
                return;
            }
            var storage = ask.All(p => p.EndsWith("_EXTERNAL_STORAGE"));
            ShowDialog(new Dialog
            {
                Message = "Allow " + AppLabel + " to " + (storage ? "access photos, media, and files on your device?" : "use " + string.Join(", ", ask) + "?"),
                Buttons = new List<string> { "Deny", "Allow" },
                Cancelable = true,
                OnAnswer = answer =>
                {
                    if (answer == "Allow") Grant(ask);
                    Report();
                },
            });
        }

        // ---------------- activities ----------------

        static void StartOwnActivity(Type type, Intent intent)
        {
            var old = CurrentActivity;
            if (old != null)
            {
                if (resumed) old.DoPause();
                resumed = false;
                old.DoStop();
                started = false;
                old.finishing = true;
                old.DoDestroy();
            }
            var activity = (Activity)Activator.CreateInstance(type, true);
            activity.Intent = intent;
            CurrentActivity = activity;
            activity.DoCreate(null);
            if (CurrentActivity != activity) return;
            activity.DoStart();
            started = true;
            activity.DoResume();
            resumed = true;
        }

        internal static void StartActivity(Context from, Intent intent, int requestCode)
        {
            if (intent.Component != null && typeof(Activity).IsAssignableFrom(intent.Component))
            {
                Revive();
                Post(() => StartOwnActivity(intent.Component, intent));
                return;
            }
            var exposed = FileUri(intent);
            if (exposed != null && (Android.OS.StrictMode.Policy == null || Android.OS.StrictMode.Policy.DetectFileUriExposure))
            {
                throw new Android.OS.FileUriExposedException(exposed + " exposed beyond app through Intent.getData()");
            }
            if (!CanHandle(intent))
            {
                throw new ActivityNotFoundException("No Activity found to handle Intent { " + intent + " }");
            }
            var what = intent.Action == Intent.ActionView && intent.Data != null ? intent.Data.ToString() : intent.ToString();
            lock (Opened) Opened.Add(what);
            Log("open " + what);
            // The other app comes to the front; when the user returns, the activity resumes (with a result if asked for).
            var activity = CurrentActivity;
            if (activity != null && resumed)
            {
                activity.DoPause();
                resumed = false;
                Post(() =>
                {
                    if (CurrentActivity != activity) return;
                    activity.DoStop();
                    started = false;
                });
                Post(() =>
                {
                    if (CurrentActivity != activity) return;
                    if (requestCode >= 0) activity.DoActivityResult(requestCode, Result.Canceled, null);
                    activity.DoRestart();
                    activity.DoStart();
                    started = true;
                    activity.DoResume();
                    resumed = true;
                });
            }
        }

        /// <summary>A file:// URI the intent (or the one it wraps) hands to another app; API 24+ forbids it unless StrictMode's VM policy was relaxed.</summary>
        static string FileUri(Intent intent)
        {
            foreach (var value in new object[] { intent.Data }.Concat(intent.Extras.Values))
            {
                if (value is Android.Net.Uri uri && uri.Scheme == "file") return uri.ToString();
                if (value is Intent inner && FileUri(inner) is string found) return found;
            }
            return null;
        }

        /// <summary>What other apps on this phone handle: web, phone, mail, SMS and sharing. There is no store app.</summary>
        static bool CanHandle(Intent intent)
        {
            switch (intent.Action)
            {
                case Intent.ActionView:
                    return new[] { "http", "https", "tel", "mailto", "sms", "smsto", "geo" }.Contains(intent.Data?.Scheme?.ToLowerInvariant());
                case Intent.ActionSend:
                case Intent.ActionChooser:
                case "android.intent.action.SENDTO":
                case "android.intent.action.DIAL":
                    return true;
                default:
                    return false;
            }
        }

        internal static void FinishActivity(Activity activity)
        {
            if (CurrentActivity != activity) return;
            if (resumed) activity.DoPause();
            resumed = false;
            activity.DoStop();
            started = false;
            activity.finishing = true;
            activity.DoDestroy();
            CurrentActivity = null;
            Log("activity finished; home screen");
        }

        /// <summary>
        /// Turns the phone to the other orientation. An activity that fixed its orientation (RequestedOrientation
        /// Portrait or Landscape) stays as it is, as on Android; otherwise the display turns and the activity gets
        /// OnConfigurationChanged, and the pages are laid out again at the new size.
        /// </summary>
        public static void Rotate()
        {
            Run(() =>
            {
                var activity = CurrentActivity;
                var wantLandscape = Metrics.WidthPixels < Metrics.HeightPixels;
                var locked = activity?.RequestedOrientation;
                if (locked == Android.Content.PM.ScreenOrientation.Portrait && wantLandscape || locked == Android.Content.PM.ScreenOrientation.Landscape && !wantLandscape)
                {
                    Log("rotate: the activity keeps its fixed orientation " + locked);
                    return;
                }
                Turn(activity);
            });
        }

        static void Turn(Activity activity)
        {
            var w = Metrics.WidthPixels;
            Metrics.WidthPixels = Metrics.HeightPixels;
            Metrics.HeightPixels = w;
            var landscape = w < Metrics.WidthPixels;
            Log("rotate: " + (landscape ? "landscape" : "portrait"));
            if (Xamarin.Forms.Forms.IsInitialized)
            {
                Xamarin.Forms.Device.Info.CurrentOrientation = landscape ? Xamarin.Forms.Internals.DeviceOrientation.Landscape : Xamarin.Forms.Internals.DeviceOrientation.Portrait;
            }
            activity?.OnConfigurationChanged(activity.Resources.Configuration);
            Headless.Display.Relayout();
        }

        /// <summary>An activity in front fixes an orientation the display is not in: the display turns to it.</summary>
        internal static void Orient(Activity activity, Android.Content.PM.ScreenOrientation wanted)
        {
            var landscape = Metrics.WidthPixels > Metrics.HeightPixels;
            if (wanted == Android.Content.PM.ScreenOrientation.Portrait && landscape || wanted == Android.Content.PM.ScreenOrientation.Landscape && !landscape)
            {
                Post(() =>
                {
                    if (CurrentActivity == activity) Turn(activity);
                });
            }
        }

        /// <summary>The Back key.</summary>
        public static void Back()
        {
            Run(() =>
            {
                var top = TopDialog;
                if (top != null)
                {
                    if (top.Cancelable) AnswerDialog(top, null);
                    return;
                }
                CurrentActivity?.OnBackPressed();
            });
        }

        // ---------------- dialogs ----------------

        internal static Dialog TopDialog
        {
            get { lock (Dialogs) return Dialogs.LastOrDefault(); }
        }

        internal static void ShowDialog(Dialog dialog)
        {
            lock (Dialogs) Dialogs.Add(dialog);
            Log("dialog: " + dialog.Title + " " + dialog.Message + " [" + string.Join("] [", dialog.Buttons) + "]");
        }

        internal static void CloseDialog(Dialog dialog)
        {
            lock (Dialogs) Dialogs.Remove(dialog);
        }

        /// <summary>Closes the dialog with that button (null: cancelled) and runs what it does, on the main thread.</summary>
        internal static void AnswerDialog(Dialog dialog, string button)
        {
            CloseDialog(dialog);
            dialog.Result = button;
            dialog.OnAnswer?.Invoke(button);
            Headless.Display.Sync();
        }

        // ---------------- services, receivers, FCM ----------------

        static IEnumerable<Type> Components<TAttribute>(string action) where TAttribute : Attribute
        {
            if (App == null) return Enumerable.Empty<Type>();
            return App.GetTypes().Where(t => !t.IsAbstract && t.GetCustomAttribute<TAttribute>() != null
                                             && t.GetCustomAttributes<IntentFilterAttribute>().Any(f => f.Actions.Contains(action)));
        }

        static T Create<T>(Type type) where T : class => (T)Activator.CreateInstance(type, true);

        /// <summary>Runs work on a worker thread, counted as busy until it ends; an exception ends the app as on Android.</summary>
        static void Background(Type serial, Action work)
        {
            Interlocked.Increment(ref MainLoop.Busy);
            Task.Run(() =>
            {
                try
                {
                    lock (serial)
                    {
                        work();
                    }
                }
                catch (Exception e)
                {
                    Crash(e);
                }
                finally
                {
                    MainLoop.Activity();
                    Interlocked.Decrement(ref MainLoop.Busy);
                }
            });
        }

        internal static void EnqueueWork(Type type, int jobId, Intent work)
        {
            Revive();
            Log("job " + jobId + " enqueued for " + type.Name);
            Background(type, () =>
            {
                var service = Create<Android.Support.V4.App.JobIntentService>(type);
                service.OnCreate();
                service.HandleWork(work);
                service.OnDestroy();
            });
        }

        /// <summary>From Android O a JobIntentService started with StartService gets no work (only EnqueueWork runs it).</summary>
        internal static void StartService(Context from, Intent intent)
        {
            var type = intent.Component;
            Log("startService " + type?.FullName);
            if (type == null || !typeof(Service).IsAssignableFrom(type)) return;
            Post(() =>
            {
                var service = Create<Service>(type);
                service.OnCreate();
                if (service is Android.Support.V4.App.JobIntentService && Android.OS.Build.VERSION.SdkInt >= Android.OS.BuildVersionCodes.O)
                {
                    Log("W/JobIntentService: " + type.Name + " started with startService on API " + (int)Android.OS.Build.VERSION.SdkInt + ": no work is run");
                }
            });
        }

        internal static void SendBroadcast(Intent intent)
        {
            foreach (var type in Components<BroadcastReceiverAttribute>(intent.Action))
            {
                if (type.GetCustomAttribute<BroadcastReceiverAttribute>().Enabled)
                {
                    Post(() => Create<BroadcastReceiver>(type).OnReceive(Application.Context, intent));
                }
            }
        }

        /// <summary>
        /// Restarts the phone: the app's process and all notifications are gone; then android.intent.action.BOOT_COMPLETED
        /// goes to the app's registered receivers (if the app holds RECEIVE_BOOT_COMPLETED), with no activity running.
        /// </summary>
        public static void Boot()
        {
            EndProcess("reboot");
            NotificationManager.Instance.CancelAll();
            PendingIntent.Reset();
            lock (Dialogs) Dialogs.Clear();
            Revive();
            if (!HasPermission(Android.Manifest.Permission.ReceiveBootCompleted))
            {
                Log("boot: the app does not hold RECEIVE_BOOT_COMPLETED");
                return;
            }
            SendBroadcast(new Intent(Intent.ActionBootCompleted));
            RunUntilIdle();
        }

        static string TokenFile => Path.Combine(Folder, "fcm-token.txt");

        internal static string FcmToken
        {
            get
            {
                lock (logLock)
                {
                    if (!File.Exists(TokenFile))
                    {
                        File.WriteAllText(TokenFile, NewTokenText());
                    }
                    return File.ReadAllText(TokenFile);
                }
            }
        }

        static string NewTokenText()
        {
            var bytes = new byte[96];
            Random.Shared.NextBytes(bytes);
            return Guid.NewGuid().ToString("N").Substring(0, 11) + ":APA91b" + Convert.ToBase64String(bytes).Replace('+', '-').Replace('/', '_').TrimEnd('=');
        }

        /// <summary>The Android id of this device (Settings.Secure.ANDROID_ID), kept in the device folder.</summary>
        public static string AndroidId
        {
            get
            {
                var file = Path.Combine(Folder, "android-id.txt");
                lock (logLock)
                {
                    if (!File.Exists(file))
                    {
                        File.WriteAllText(file, Guid.NewGuid().ToString("N").Substring(0, 16));
                    }
                    return File.ReadAllText(file);
                }
            }
        }

        /// <summary>FCM issues a new token: it is stored and com.google.firebase.INSTANCE_ID_EVENT reaches the app's service (OnTokenRefresh).</summary>
        public static void NewToken()
        {
            Revive();
            lock (logLock)
            {
                File.WriteAllText(TokenFile, NewTokenText());
            }
            Log("fcm: new token");
            foreach (var type in Components<ServiceAttribute>("com.google.firebase.INSTANCE_ID_EVENT"))
            {
                Background(type, () =>
                {
                    var service = Create<Firebase.Iid.FirebaseInstanceIdService>(type);
                    service.OnCreate();
                    service.OnTokenRefresh();
                });
            }
            RunUntilIdle();
        }

        /// <summary>An FCM data message arrives: Data holds the JSON object's values as strings; the app's messaging service gets OnMessageReceived on a worker thread.</summary>
        public static void Push(string json)
        {
            Revive();
            var data = new Dictionary<string, string>();
            foreach (var property in Newtonsoft.Json.Linq.JObject.Parse(json).Properties())
            {
                var value = property.Value;
                data[property.Name] = value.Type == Newtonsoft.Json.Linq.JTokenType.String ? (string)value : value.ToString(Newtonsoft.Json.Formatting.None);
            }
            var message = new Firebase.Messaging.RemoteMessage(data) { From = "/topics/global" };
            Log("fcm: message " + json);
            foreach (var type in Components<ServiceAttribute>("com.google.firebase.MESSAGING_EVENT"))
            {
                Background(type, () =>
                {
                    var service = Create<Firebase.Messaging.FirebaseMessagingService>(type);
                    service.OnCreate();
                    service.OnMessageReceived(message);
                });
            }
            RunUntilIdle();
        }

        internal static void SubscribeToTopic(string topic)
        {
            lock (Topics)
            {
                if (!Topics.Contains(topic)) Topics.Add(topic);
            }
            Log("fcm: subscribed to topic " + topic);
        }

        /// <summary>The notifications in the shade, newest first.</summary>
        public static Android.Service.Notification.StatusBarNotification[] Notifications =>
            NotificationManager.Instance.GetActiveNotifications().OrderByDescending(n => n.PostTime).ToArray();

        /// <summary>Taps a notification: an auto-cancel one is removed, and its PendingIntent is sent (a cancelled one does nothing).</summary>
        public static void OpenNotification(Android.Service.Notification.StatusBarNotification notification)
        {
            if (notification.Notification.AutoCancel)
            {
                NotificationManager.Instance.Cancel(notification.Id);
            }
            try
            {
                notification.Notification.ContentIntent?.Send();
            }
            catch (PendingIntent.CanceledException)
            {
                Log("notification " + notification.Id + ": its PendingIntent was cancelled; nothing happens");
            }
            RunUntilIdle();
        }
    }

    /// <summary>A dialog on the screen: title, message, list items (action sheet) and buttons; Result is the button it was closed with (null: cancelled).</summary>
    public sealed class Dialog
    {
        public string Title { get; internal set; }
        public string Message { get; internal set; }
        public List<string> Items { get; internal set; } = new List<string>();
        public List<string> Buttons { get; internal set; } = new List<string>();
        public bool Cancelable { get; internal set; }
        public string Result { get; internal set; }
        internal Action<string> OnAnswer;
        internal Xamarin.Forms.VisualElement Target;
    }
}
