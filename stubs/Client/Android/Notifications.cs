// Stand-in for Android notifications: NotificationManager (the system's list of posted notifications and
// channels), Notification, NotificationChannel, PendingIntent, StatusBarNotification, and the support library's
// NotificationCompat builder and styles.
using System;
using System.Collections.Generic;
using System.Linq;
using Android.Content;
using Android.OS;
using Headless;

namespace Android.App
{
    public enum NotificationImportance
    {
        None = 0,
        Min = 1,
        Low = 2,
        Default = 3,
        High = 4,
    }

    public class Notification
    {
        public const string ExtraTitle = "android.title";
        public const string ExtraText = "android.text";

        public Bundle Extras { get; } = new Bundle();
        public string ChannelId { get; internal set; }
        public int SmallIcon { get; internal set; }
        public int Color { get; internal set; }
        public bool AutoCancel { get; internal set; }
        public PendingIntent ContentIntent { get; internal set; }

        /// <summary>Lines of an inbox style, or the big text, as the expanded notification shows them.</summary>
        public List<string> Lines { get; } = new List<string>();
    }

    public class NotificationChannel
    {
        public NotificationChannel(string id, string name, NotificationImportance importance)
        {
            Id = id;
            Name = name;
            Importance = importance;
        }

        public string Id { get; }
        public string Name { get; }
        public NotificationImportance Importance { get; }
        public string Description { get; set; }
        public int LightColor { get; set; }
        public bool Lights { get; private set; }
        public bool Vibration { get; private set; }
        public long[] VibrationPattern { get; private set; }

        public void EnableLights(bool lights) => Lights = lights;
        public void EnableVibration(bool vibration) => Vibration = vibration;
        public void SetVibrationPattern(long[] pattern) => VibrationPattern = pattern;
    }

    /// <summary>The system notification service; its state is the device's, not the app's.</summary>
    public class NotificationManager
    {
        internal static NotificationManager Instance = new NotificationManager();

        internal readonly List<Android.Service.Notification.StatusBarNotification> Active = new List<Android.Service.Notification.StatusBarNotification>();
        readonly Dictionary<string, NotificationChannel> channels = new Dictionary<string, NotificationChannel>();
        long lastPostTime;

        /// <summary>Posts or replaces the notification with this id. From Android O one naming no existing channel is dropped.</summary>
        public void Notify(int id, Notification notification)
        {
            lock (Active)
            {
                if (Build.VERSION.SdkInt >= BuildVersionCodes.O && (notification.ChannelId == null || !channels.ContainsKey(notification.ChannelId)))
                {
                    Phone.Log("E/NotificationService: No Channel found for pkg=" + Phone.PackageName + ", channelId=" + notification.ChannelId + ", id=" + id);
                    return;
                }
                Active.RemoveAll(n => n.Id == id);
                // Post times here always rise by at least a millisecond from one post to the next;
                // Android stamps each post with the current time, so two posts can share one.
                var time = Math.Max(DateTimeOffset.UtcNow.ToUnixTimeMilliseconds(), lastPostTime + 1);
                lastPostTime = time;
                Active.Add(new Android.Service.Notification.StatusBarNotification(id, Phone.PackageName, time, notification));
            }
            Phone.Log("notification " + id + ": " + notification.Extras.GetCharSequence(Notification.ExtraTitle) + " / " + notification.Extras.GetCharSequence(Notification.ExtraText));
        }

        public Android.Service.Notification.StatusBarNotification[] GetActiveNotifications()
        {
            lock (Active)
            {
                return Active.ToArray();
            }
        }

        public void Cancel(int id)
        {
            lock (Active)
            {
                Active.RemoveAll(n => n.Id == id);
            }
        }

        public void CancelAll()
        {
            lock (Active)
            {
                Active.Clear();
            }
        }

        /// <summary>Creating a channel that exists already changes only its name and description, as on Android.</summary>
        public void CreateNotificationChannel(NotificationChannel channel)
        {
            lock (Active)
            {
                // A second channel with a known id is ignored whole here, name and description
                // included; Android updates those two on the existing channel.
                if (!channels.ContainsKey(channel.Id))
                {
                    channels[channel.Id] = channel;
                }
            }
        }

        public NotificationChannel GetNotificationChannel(string channelId)
        {
            lock (Active)
            {
                return channels.TryGetValue(channelId, out var channel) ? channel : null;
            }
        }
    }

    [Flags]
    public enum PendingIntentFlags
    {
        Mutable = 33554432,
        Immutable = 67108864,
        UpdateCurrent = 134217728,
        CancelCurrent = 268435456,
        NoCreate = 536870912,
        OneShot = 1073741824,
    }

    /// <summary>
    /// A token the system keeps for an intent. As on Android, asking again for the same request code and an equal
    /// intent (extras not compared) gives the existing one, with its old extras, unless UpdateCurrent or
    /// CancelCurrent say otherwise; a OneShot one is cancelled once sent.
    /// </summary>
    public sealed class PendingIntent
    {
        static readonly List<PendingIntent> live = new List<PendingIntent>();

        readonly int requestCode;
        readonly PendingIntentFlags flags;
        Intent intent;
        bool cancelled;

        PendingIntent(int requestCode, Intent intent, PendingIntentFlags flags)
        {
            this.requestCode = requestCode;
            this.intent = intent;
            this.flags = flags;
        }

        public class CanceledException : Exception
        {
        }

        public static PendingIntent GetActivity(Context context, int requestCode, Intent intent, PendingIntentFlags flags)
        {
            lock (live)
            {
                var existing = live.FirstOrDefault(p => p.requestCode == requestCode && p.intent.FilterEquals(intent));
                if (existing != null && flags.HasFlag(PendingIntentFlags.CancelCurrent))
                {
                    existing.Cancel();
                    existing = null;
                }
                if (existing != null)
                {
                    if (flags.HasFlag(PendingIntentFlags.UpdateCurrent))
                    {
                        existing.intent = new Intent(intent);
                    }
                    return existing;
                }
                if (flags.HasFlag(PendingIntentFlags.NoCreate))
                {
                    return null;
                }
                var created = new PendingIntent(requestCode, new Intent(intent), flags);
                live.Add(created);
                return created;
            }
        }

        public void Cancel()
        {
            lock (live)
            {
                cancelled = true;
                live.Remove(this);
            }
        }

        /// <summary>Starts the activity it holds.</summary>
        public void Send()
        {
            Intent toSend;
            lock (live)
            {
                if (cancelled)
                {
                    throw new CanceledException();
                }
                toSend = new Intent(intent);
                if (flags.HasFlag(PendingIntentFlags.OneShot))
                {
                    cancelled = true;
                    live.Remove(this);
                }
            }
            Phone.StartActivity(Application.Context, toSend.AddFlags(ActivityFlags.NewTask), -1);
        }

        internal static void Reset()
        {
            lock (live)
            {
                live.Clear();
            }
        }

        public override string ToString() => intent.ToString();
    }
}

namespace Android.Service.Notification
{
    public class StatusBarNotification
    {
        internal StatusBarNotification(int id, string packageName, long postTime, Android.App.Notification notification)
        {
            Id = id;
            PackageName = packageName;
            PostTime = postTime;
            Notification = notification;
        }

        public int Id { get; }
        public string PackageName { get; }
        public long PostTime { get; }
        public Android.App.Notification Notification { get; }
    }
}

namespace Android.Support.V4.App
{
    using Android.App;

    public class NotificationCompat
    {
        public abstract class Style
        {
            internal abstract void Apply(Notification notification);
        }

        public class BigTextStyle : Style
        {
            string text;

            public BigTextStyle BigText(string value)
            {
                text = value;
                return this;
            }

            internal override void Apply(Notification notification)
            {
                notification.Extras.PutCharSequence("android.bigText", text);
                notification.Lines.Add(text);
            }
        }

        public class InboxStyle : Style
        {
            readonly List<string> lines = new List<string>();

            public InboxStyle AddLine(string line)
            {
                lines.Add(line);
                return this;
            }

            internal override void Apply(Notification notification)
            {
                // The lines go only into Lines here; the platform's inbox style also keeps them in
                // the extras under android.textLines.
                notification.Lines.AddRange(lines);
            }
        }

        public class Builder
        {
            readonly string channelId;
            string title, text;
            int smallIcon, color;
            bool autoCancel;
            PendingIntent contentIntent;
            Style style;

            public Builder(Android.Content.Context context, string channelId)
            {
                this.channelId = channelId;
            }

            public Builder(Android.Content.Context context)
            {
            }

            public Builder SetSmallIcon(int icon) { smallIcon = icon; return this; }
            public Builder SetContentTitle(string value) { title = value; return this; }
            public Builder SetContentText(string value) { text = value; return this; }
            public Builder SetColor(int argb) { color = argb; return this; }
            public Builder SetAutoCancel(bool value) { autoCancel = value; return this; }
            public Builder SetContentIntent(PendingIntent intent) { contentIntent = intent; return this; }
            public Builder SetStyle(Style value) { style = value; return this; }

            /// <summary>The notification keeps title and text in its extras as android.title / android.text.</summary>
            public Notification Build()
            {
                var notification = new Notification
                {
                    ChannelId = channelId,
                    SmallIcon = smallIcon,
                    Color = color,
                    AutoCancel = autoCancel,
                    ContentIntent = contentIntent,
                };
                notification.Extras.PutCharSequence(Notification.ExtraTitle, title);
                notification.Extras.PutCharSequence(Notification.ExtraText, text);
                style?.Apply(notification);
                return notification;
            }
        }
    }
}
