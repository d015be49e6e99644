// Stand-in for the core Android types (Android.Content, Android.OS, Android.App): contexts, intents, activities,
// services, receivers, dialogs and the attributes that register them. The device in Headless runs them.
using System;
using System.Collections.Generic;
using System.Linq;
using Headless;

namespace Android.Content
{
    public class Context
    {
        public const string NotificationService = "notification";
        public const string ActivityService = "activity";

        public virtual PM.PackageManager PackageManager => PM.PackageManager.Instance;
        public virtual string PackageName => Phone.PackageName;
        public virtual Android.Content.Res.Resources Resources => Android.Content.Res.Resources.System;

        /// <summary>The app's own cache folder (data/data/PACKAGE/cache in the device folder): no other app reads it.</summary>
        public virtual Java.IO.File CacheDir
        {
            get
            {
                var path = System.IO.Path.Combine(Phone.Folder, "data", "data", PackageName, "cache");
                System.IO.Directory.CreateDirectory(path);
                return new Java.IO.File(path);
            }
        }

        /// <summary>
        /// Only the notification service is known to this stub: any other name, ActivityService
        /// included, gives null, where Android returns the matching manager (an ActivityManager for
        /// "activity").
        /// </summary>
        public virtual object GetSystemService(string name)
        {
            if (name == NotificationService)
            {
                return Android.App.NotificationManager.Instance;
            }
            return null;
        }

        public virtual void StartActivity(Intent intent)
        {
            Phone.StartActivity(this, intent, -1);
        }

        public virtual void StartService(Intent intent)
        {
            Phone.StartService(this, intent);
        }

        public virtual void SendBroadcast(Intent intent)
        {
            Phone.SendBroadcast(intent);
        }
    }

    public class ContextWrapper : Context
    {
    }

    [Flags]
    public enum ActivityFlags
    {
        GrantReadUriPermission = 1,
        NewTask = 268435456,
        ClearTop = 67108864,
        SingleTop = 536870912,
        IncludeStoppedPackages = 32,
    }

    public class Intent
    {
        public const string ActionView = "android.intent.action.VIEW";
        public const string ActionSend = "android.intent.action.SEND";
        public const string ActionChooser = "android.intent.action.CHOOSER";
        public const string ActionMain = "android.intent.action.MAIN";
        public const string ActionBootCompleted = "android.intent.action.BOOT_COMPLETED";
        public const string ExtraEmail = "android.intent.extra.EMAIL";
        public const string ExtraSubject = "android.intent.extra.SUBJECT";
        public const string ExtraText = "android.intent.extra.TEXT";
        public const string ExtraStream = "android.intent.extra.STREAM";
        public const string ExtraIntent = "android.intent.extra.INTENT";
        public const string ExtraTitle = "android.intent.extra.TITLE";

        internal readonly Dictionary<string, object> Extras = new Dictionary<string, object>();

        public Intent()
        {
        }

        public Intent(string action)
        {
            Action = action;
        }

        public Intent(string action, Android.Net.Uri uri)
        {
            Action = action;
            Data = uri;
        }

        /// <summary>
        /// The context is ignored here and Component holds the bare type; on Android the context
        /// supplies the package of the ComponentName that the intent names.
        /// </summary>
        public Intent(Context context, Type type)
        {
            Component = type;
        }

        public Intent(Intent other)
        {
            Action = other.Action;
            Data = other.Data;
            Type = other.Type;
            Component = other.Component;
            Flags = other.Flags;
            foreach (var pair in other.Extras)
            {
                Extras[pair.Key] = pair.Value;
            }
        }

        public string Action { get; set; }
        public Android.Net.Uri Data { get; set; }
        public string Type { get; private set; }
        public ActivityFlags Flags { get; set; }

        /// <summary>The class an explicit intent names (Intent(Context, Type)); null for an implicit one.</summary>
        public Type Component { get; set; }

        public Intent SetType(string type)
        {
            Type = type;
            return this;
        }

        public Intent AddFlags(ActivityFlags flags)
        {
            Flags |= flags;
            return this;
        }

        public Intent PutExtra(string name, string value) { Extras[name] = value; return this; }
        public Intent PutExtra(string name, string[] value) { Extras[name] = value; return this; }
        public Intent PutExtra(string name, int value) { Extras[name] = value; return this; }
        public Intent PutExtra(string name, bool value) { Extras[name] = value; return this; }
        public Intent PutExtra(string name, long value) { Extras[name] = value; return this; }
        public Intent PutExtra(string name, Android.Net.Uri value) { Extras[name] = value; return this; }
        public Intent PutExtra(string name, Intent value) { Extras[name] = value; return this; }

        public bool HasExtra(string name) => Extras.ContainsKey(name);

        public string GetStringExtra(string name) => Extras.TryGetValue(name, out var v) ? v as string : null;

        public static Intent CreateChooser(Intent target, string title)
        {
            var chooser = new Intent(ActionChooser);
            chooser.PutExtra(ExtraIntent, target);
            chooser.PutExtra(ExtraTitle, title);
            return chooser;
        }

        /// <summary>Intent.filterEquals: action, data, type and class; extras are not compared.</summary>
        internal bool FilterEquals(Intent other)
        {
            return Action == other.Action && Data?.ToString() == other.Data?.ToString() && Type == other.Type && Component == other.Component;
        }

        public override string ToString()
        {
            var parts = new List<string>();
            parts.Add(Action ?? Component?.FullName);
            if (Data != null) parts.Add(Data.ToString());
            if (Type != null) parts.Add("type=" + Type);
            foreach (var pair in Extras)
            {
                var value = pair.Value is string[] list ? "[" + string.Join(",", list) + "]" : pair.Value is Intent inner ? "{" + inner + "}" : Convert.ToString(pair.Value);
                parts.Add(pair.Key + "=" + value);
            }
            return string.Join(" ", parts.Where(p => p != null));
        }
    }

    public abstract class BroadcastReceiver
    {
        public abstract void OnReceive(Context context, Intent intent);
    }

    [AttributeUsage(AttributeTargets.Class)]
    public sealed class BroadcastReceiverAttribute : Attribute
    {
        public bool Enabled { get; set; } = true;
        public bool Exported { get; set; }
        public string Name { get; set; }
        public string Label { get; set; }
        public string Permission { get; set; }
    }

    public class ActivityNotFoundException : Exception
    {
        public ActivityNotFoundException(string message) : base(message)
        {
        }
    }

    public interface IDialogInterface
    {
        void Dismiss();
    }

    public class DialogClickEventArgs : EventArgs
    {
        public DialogClickEventArgs(int which)
        {
            Which = which;
        }

        public int Which { get; }
    }
}

namespace Android.OS
{
    public class Bundle
    {
        readonly Dictionary<string, object> values = new Dictionary<string, object>();

        public string GetString(string key) => values.TryGetValue(key, out var v) ? v as string : null;
        public void PutCharSequence(string key, string value) => values[key] = value;
        public string GetCharSequence(string key) => values.TryGetValue(key, out var v) ? v as string : null;
        public bool ContainsKey(string key) => values.ContainsKey(key);
    }

    public enum BuildVersionCodes
    {
        Lollipop = 21,
        M = 23,
        N = 24,
        O = 26,
        P = 28,
        Q = 29,
    }

    public static class Build
    {
        /// <summary>
        /// These are fixed values, so every run reports the same model, API level 28 and release;
        /// Android reads them from the device it runs on.
        /// </summary>
        public static string Model => "Pixel 3";

        public static class VERSION
        {
            public static BuildVersionCodes SdkInt => BuildVersionCodes.P;
            public static string Release => "9";
        }
    }

    public static class Process
    {
        public static int MyPid() => Phone.Pid;

        /// <summary>Ends the app's process: the device stops running it (Phone.ProcessEnded).</summary>
        public static void KillProcess(int pid)
        {
            if (pid == Phone.Pid)
            {
                Phone.EndProcess("killed by Process.KillProcess");
            }
        }
    }

    public static class Environment
    {
        public static string DirectoryDownloads => "Download";

        /// <summary>The device's shared storage folders live inside the device folder (storage/emulated/0/...).</summary>
        public static Java.IO.File GetExternalStoragePublicDirectory(string type)
        {
            var path = System.IO.Path.Combine(ExternalStorageDirectory.AbsolutePath, type);
            System.IO.Directory.CreateDirectory(path);
            return new Java.IO.File(path);
        }

        public static Java.IO.File ExternalStorageDirectory => new Java.IO.File(System.IO.Path.Combine(Phone.Folder, "storage", "emulated", "0"));
    }

    public class FileUriExposedException : Exception
    {
        public FileUriExposedException(string message) : base(message)
        {
        }
    }

    public sealed class StrictMode
    {
        internal static VmPolicy Policy;

        public static void SetVmPolicy(VmPolicy policy)
        {
            Policy = policy;
        }

        public sealed class VmPolicy
        {
            internal bool DetectFileUriExposure;

            public sealed class Builder
            {
                readonly VmPolicy policy = new VmPolicy();

                public Builder DetectFileUriExposure()
                {
                    policy.DetectFileUriExposure = true;
                    return this;
                }

                public VmPolicy Build() => policy;
            }
        }
    }
}

namespace Android.App
{
    using Android.Content;
    using Android.Content.PM;
    using Android.Content.Res;
    using Android.OS;

    public enum Result
    {
        Canceled = 0,
        FirstUser = 1,
        Ok = -1,
    }

    public class Activity : ContextWrapper
    {
        internal bool finishing;

        public Intent Intent { get; set; }
        public Android.Views.Window Window { get; } = new Android.Views.Window();
        ScreenOrientation requestedOrientation = ScreenOrientation.Unspecified;

        public ScreenOrientation RequestedOrientation
        {
            get { return requestedOrientation; }
            set
            {
                requestedOrientation = value;
                Phone.Orient(this, value);
            }
        }
        public bool IsFinishing => finishing;

        /// <summary>
        /// These bodies are empty, so an override that leaves out the base call goes unnoticed
        /// here; Android throws SuperNotCalledException when OnCreate, OnStart, OnRestart,
        /// OnResume, OnPause, OnStop or OnDestroy skips its base.
        /// </summary>
        protected virtual void OnCreate(Bundle savedInstanceState) { }
        protected virtual void OnStart() { }
        protected virtual void OnRestart() { }
        protected virtual void OnResume() { }
        protected virtual void OnPause() { }
        protected virtual void OnStop() { }
        protected virtual void OnDestroy() { }
        protected virtual void OnActivityResult(int requestCode, Result resultCode, Intent data) { }

        public virtual void OnConfigurationChanged(Configuration newConfig) { }

        public virtual void OnRequestPermissionsResult(int requestCode, string[] permissions, [Android.Runtime.GeneratedEnum] Permission[] grantResults) { }

        /// <summary>Back with nothing left to go back to: the activity finishes and the app goes to the background.</summary>
        public virtual void OnBackPressed()
        {
            Finish();
        }

        public virtual void Finish()
        {
            Phone.FinishActivity(this);
        }

        public void StartActivityForResult(Intent intent, int requestCode)
        {
            Phone.StartActivity(this, intent, requestCode);
        }

        public void RequestPermissions(string[] permissions, int requestCode)
        {
            Phone.RequestPermissions(this, permissions, requestCode);
        }

        // The device calls the lifecycle through these.
        internal void DoCreate(Bundle b) => OnCreate(b);
        internal void DoStart() => OnStart();
        internal void DoRestart() => OnRestart();
        internal void DoResume() => OnResume();
        internal void DoPause() => OnPause();
        internal void DoStop() => OnStop();
        internal void DoDestroy() => OnDestroy();
        internal void DoActivityResult(int code, Result result, Intent data) => OnActivityResult(code, result, data);
    }

    public class Application : ContextWrapper
    {
        static Context context;

        /// <summary>The application context; it exists whenever the app's process runs, with or without an activity.</summary>
        public static Context Context => context ?? (context = new Application());
    }

    public class Service : ContextWrapper
    {
        public virtual void OnCreate() { }
        public virtual void OnDestroy() { }
    }

    [AttributeUsage(AttributeTargets.Class)]
    public sealed class ActivityAttribute : Attribute
    {
        public string Label { get; set; }
        public string Icon { get; set; }
        public string Name { get; set; }
        public bool MainLauncher { get; set; }
        public bool Exported { get; set; }
        public LaunchMode LaunchMode { get; set; }
        public ScreenOrientation ScreenOrientation { get; set; }
        public ConfigChanges ConfigurationChanges { get; set; }
    }

    public enum LaunchMode
    {
        Multiple = 0,
        SingleTop = 1,
        SingleTask = 2,
        SingleInstance = 3,
    }

    [AttributeUsage(AttributeTargets.Class)]
    public sealed class ServiceAttribute : Attribute
    {
        public string Name { get; set; }
        public string Permission { get; set; }
        public bool Exported { get; set; }
        public bool Enabled { get; set; } = true;
        public string Label { get; set; }
    }

    [AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
    public sealed class IntentFilterAttribute : Attribute
    {
        public IntentFilterAttribute(string[] actions)
        {
            Actions = actions;
        }

        public string[] Actions { get; }
        public int Priority { get; set; }
    }

    public enum Importance
    {
        Foreground = 100,
        Visible = 200,
        Service = 300,
        Cached = 400,
        Gone = 1000,
    }

    public class ActivityManager
    {
        public class RunningAppProcessInfo
        {
            public Importance Importance { get; set; }
        }

        /// <summary>Foreground while an activity of the app is resumed; else cached.</summary>
        public static void GetMyMemoryState(RunningAppProcessInfo outState)
        {
            outState.Importance = Phone.IsForeground ? Importance.Foreground : Importance.Cached;
        }
    }

    public class AlertDialog : IDialogInterface
    {
        internal Headless.Dialog Shown;

        public void Dismiss()
        {
            Phone.CloseDialog(Shown);
        }

        public class Builder
        {
            readonly Context context;
            string title;
            string message;
            bool cancelable = true;
            string positive, negative;
            EventHandler<DialogClickEventArgs> onPositive, onNegative;

            public Builder(Context context)
            {
                this.context = context;
            }

            public Builder SetTitle(string value) { title = value; return this; }
            public Builder SetMessage(string value) { message = value; return this; }
            public Builder SetCancelable(bool value) { cancelable = value; return this; }
            public Builder SetPositiveButton(string text, EventHandler<DialogClickEventArgs> handler) { positive = text; onPositive = handler; return this; }
            public Builder SetNegativeButton(string text, EventHandler<DialogClickEventArgs> handler) { negative = text; onNegative = handler; return this; }

            /// <summary>
            /// Create keeps none of the builder's settings and shows nothing. The dialog it gives
            /// has no Show method and no Shown record, so its Dismiss passes null to the device. On
            /// Android, Create returns the dialog built from the settings, and that dialog is shown
            /// later.
            /// </summary>
            public AlertDialog Create() => new AlertDialog();

            /// <summary>Shows the dialog on the screen; Android lays the buttons out negative, positive.</summary>
            public AlertDialog Show()
            {
                var dialog = new AlertDialog();
                var buttons = new List<string>();
                var handlers = new Dictionary<string, Action>();
                void Add(string text, EventHandler<DialogClickEventArgs> handler, int which)
                {
                    if (text == null) return;
                    buttons.Add(text);
                    handlers[text] = () => handler?.Invoke(dialog, new DialogClickEventArgs(which));
                }
                Add(negative, onNegative, -2);
                Add(positive, onPositive, -1);
                dialog.Shown = new Headless.Dialog
                {
                    Title = title,
                    Message = message,
                    Buttons = buttons,
                    Cancelable = cancelable,
                    OnAnswer = answer =>
                    {
                        if (answer != null && handlers.TryGetValue(answer, out var run)) run();
                    },
                };
                Phone.ShowDialog(dialog.Shown);
                return dialog;
            }
        }
    }
}
