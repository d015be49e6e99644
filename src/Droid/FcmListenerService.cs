/*
 * Receives Firebase data messages, drops ones already seen, and posts local notifications for chat
 * and schedule pages. Each accepted message is added to App.listPushNotification, a list shared
 * with MainActivity, which empties it on start. OnMessageReceived picks a category and a
 * notification ID that stays fixed for that category once drawn. SendNotification then builds a
 * notification whose tap opens MainActivity with the redirect extras. On Android N and later,
 * BuildNotification checks whether the app is already showing a notification under that ID, and if
 * so turns the new one into an inbox summary of recent messages for the same page.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Android.App;
using Android.Content;
using Android.Graphics;
using Android.Media;
using Android.Support.V4.App;
using Android.Support.V4.Content;
using Firebase.Messaging;
using DalviTec.Helpers;

namespace DalviTec.Droid
{
    [Service]
    [IntentFilter(new[] { "com.google.firebase.MESSAGING_EVENT" })]
    public class FcmListenerService : FirebaseMessagingService
    {
        public override void OnMessageReceived(RemoteMessage message)
        {
            // Only messages with data keys are handled; a message without data is neither stored
            // nor shown.
            if (message.Data.Count > 0)
            {
                // Each field stays empty when its key is absent, so later comparisons and intent
                // extras never see null.
                string title = "";
                string body = "";
                string redirectPage = "";
                string redirectParams = "";

                if (message.Data.ContainsKey("title"))
                {
                    title = message.Data["title"];
                }

                if (message.Data.ContainsKey("message"))
                {
                    body = message.Data["message"];
                }

                if (message.Data.ContainsKey("redirectPage"))
                {
                    redirectPage = message.Data["redirectPage"];
                }

                if (message.Data.ContainsKey("redirectParams"))
                {
                    redirectParams = message.Data["redirectParams"];
                }

                // The shared list is created on first use; MainActivity only clears it when it is
                // non-null.
                if (App.listPushNotification == null)
                {
                    App.listPushNotification = new List<RemoteMessage>();
                }

                bool repeatedMessage = false;

                // True when an earlier stored message has the same title and text (a missing key
                // counting as empty); a repeat is then dropped.
                if (App.listPushNotification.Count > 0 && App.listPushNotification.FirstOrDefault(m => (m.Data.ContainsKey("title") ? m.Data["title"] : "") == title && (m.Data.ContainsKey("message") ? m.Data["message"] : "") == body) != null)
                {
                    repeatedMessage = true;
                }

                // A message is stored and shown only when neither the same object nor one with
                // equal title and text is already listed. Because MainActivity.OnCreate empties
                // the list, identical text can notify again after the app restarts.
                if (!App.listPushNotification.Contains(message) && !repeatedMessage)
                {
                    App.listPushNotification.Add(message);

                    // Chat messages notify only when the chat switch is on and the app is not in
                    // the foreground. Messages for pages other than chat and the three schedule
                    // pages are stored but never shown.
                    if (redirectPage == "DalviTec.Pages.ChatPage" && Helpers.Settings.SettingChatPushNotificationSwitch)
                    {
                        // GetMyMemoryState fills in this process's state, whose Importance tells
                        // whether the app is currently in the foreground.
                        var appProcessInfo = new ActivityManager.RunningAppProcessInfo();
                        ActivityManager.GetMyMemoryState(appProcessInfo);

                        if (appProcessInfo.Importance != Importance.Foreground)
                        {
                            // Zero means no ID has been drawn yet. Next(8999) yields 0 to 8998, so
                            // the ID lies between 1000 and 9998, and every later chat notification
                            // reuses it to replace or merge with the one showing.
                            if (App.previousChatNotificationID == 0)
                            {
                                App.previousChatNotificationID = new System.Random().Next(8999) + 1000;
                            }
                            SendNotification(title, body, redirectPage, redirectParams, Resource.Drawable.icon_notification_chat, App.previousChatNotificationID);
                        }
                    }
                    else if (redirectPage == "DalviTec.Pages.ShiftTradePage" || redirectPage == "DalviTec.Pages.RequestOffPage" || redirectPage == "DalviTec.Pages.EmployeeAvailabilityPage")
                    {
                        // The three schedule pages share one ID and notify even while the app is
                        // in the foreground, as long as the schedule switch is on.
                        if (Helpers.Settings.SettingSchedulePushNotificationSwitch)
                        {
                            // Drawn once in the same 1000 to 9998 range and then reused for every
                            // schedule message.
                            if (App.previousScheduleNotificationID == 0)
                            {
                                App.previousScheduleNotificationID = new System.Random().Next(8999) + 1000;
                            }

                            SendNotification(title, body, redirectPage, redirectParams, Resource.Drawable.icon_notification_schedule, App.previousScheduleNotificationID);
                        }
                    }
                }
            }
        }

        // Posts one notification under notificationID, so a later call with the same ID replaces
        // it. Tapping it starts MainActivity with ClearTop and the redirect page and params as
        // extras, which MainActivity.OnCreate copies into Settings.
        void SendNotification(string title, string message, string redirectPage, string redirectParams, int icon, int notificationID)
        {
            var intent = new Intent(this, typeof(MainActivity));
            intent.AddFlags(ActivityFlags.ClearTop);
            intent.PutExtra("redirectPage", redirectPage);
            intent.PutExtra("redirectParams", redirectParams);
            // OneShot: the pending intent can be sent only once. The request code is the category's
            // notification ID and the extras are updated, so a tap opens that category's latest page.
            var pendingIntent = PendingIntent.GetActivity(this, notificationID, intent, PendingIntentFlags.OneShot | PendingIntentFlags.UpdateCurrent);

            // The accent colour keeps the RGB of lime_300 but, through Argb below, has an alpha of
            // 1 out of 255.
            Color color = CustomColor.lime_300;
            var notificationManager = (NotificationManager)GetSystemService("notification");

            // From Android O a channel ID is required. MainActivity normally creates this channel,
            // and it is created here only when GetNotificationChannel finds none, for example when
            // a message arrives before the app was ever opened.
            if (Android.OS.Build.VERSION.SdkInt >= Android.OS.BuildVersionCodes.O)
            {
                var builder = new NotificationCompat.Builder(this, "my_notification_channel")
                              .SetSmallIcon(icon)
                              .SetContentTitle(title)
                              .SetContentText(message)
                              .SetColor((int)Color.Argb(1, color.R, color.G, color.B))
                              .SetAutoCancel(true)
                              .SetContentIntent(pendingIntent);

                // This must run before Notify, because it reads the notification currently showing
                // under this ID to decide whether to merge the new message.
                builder = BuildNotification(notificationManager, builder, title, message, redirectPage, redirectParams, notificationID);

                if (notificationManager.GetNotificationChannel("my_notification_channel") != null)
                {
                    notificationManager.Notify(notificationID, builder.Build());
                    return;
                }

                var channel = new NotificationChannel("my_notification_channel", "FCM Notifications", NotificationImportance.Default)
                {
                    Description = "Channel description"
                };

                channel.EnableLights(true);
                channel.LightColor = (int)Color.Red;
                // The pattern is in milliseconds: no delay, then vibrate 1000, pause 500, vibrate
                // 1000.
                channel.SetVibrationPattern(new long[] { 0, 1000, 500, 1000 });
                channel.EnableVibration(true);

                notificationManager.CreateNotificationChannel(channel);

                notificationManager.Notify(notificationID, builder.Build());
            }
            else
            {
                var builder = new NotificationCompat.Builder(this)
                              .SetSmallIcon(icon)
                              .SetContentTitle(title)
                              .SetContentText(message)
                              .SetColor((int)Color.Argb(1, color.R, color.G, color.B))
                              .SetAutoCancel(true)
                              .SetContentIntent(pendingIntent);

                // On N the same merging applies; below N the notification always shows just the
                // single new message.
                if (Android.OS.Build.VERSION.SdkInt >= Android.OS.BuildVersionCodes.N)
                {
                    builder = BuildNotification(notificationManager, builder, title, message, redirectPage, redirectParams, notificationID);
                }

                notificationManager.Notify(notificationID, builder.Build());
            }
        }

        // Chooses the style of the new notification from what the app currently shows under
        // notificationID. With nothing showing, the full message appears as expanded text. With a
        // notification showing, it gathers earlier title and text pairs and switches to an inbox
        // summary titled with a message count. The builder passed in is changed in place and
        // returned.
        NotificationCompat.Builder BuildNotification(NotificationManager notificationManager, NotificationCompat.Builder notificationBuilder, string title, string message, string redirectPage, string redirectParams, int notificationID)
        {
            // Active notifications are sorted newest first and narrowed to this app's entries that
            // carry this ID.
            var orderingActiveNotifications = notificationManager.GetActiveNotifications().OrderByDescending(notif => notif.PostTime);
            var filteredActiveNotifications = orderingActiveNotifications.Where(notif => notif.PackageName == Android.App.Application.Context.PackageName &&
                                                                                                             notif.Id == notificationID);
            if (filteredActiveNotifications != null)
            {
                var androidActiveNotifications = filteredActiveNotifications.ToList();

                if (androidActiveNotifications != null)
                {
                    if (androidActiveNotifications.Count == 0)
                    {
                        var notificationStyle = new NotificationCompat.BigTextStyle();
                        notificationStyle.BigText(message);
                        notificationBuilder.SetStyle(notificationStyle);
                    }
                    else if (androidActiveNotifications.Count >= 1)
                    {
                        var oldMessage = false;
                        var lastMessages = new List<Dictionary<string, string>>();

                        var notificationWithSameId = androidActiveNotifications.FirstOrDefault(i => i.Id == notificationID);
                        if (notificationWithSameId != null)
                        {
                            // The showing notification may already be a summary, marked by the
                            // content text set below; its lines cannot be read back. In that case
                            // the history is rebuilt from the shared list, and the new message is
                            // included because OnMessageReceived added it before calling here.
                            if (notificationWithSameId.Notification.Extras.GetCharSequence("android.text").ToString() == "Touch to view messages")
                            {
                                foreach (var item in App.listPushNotification)
                                {
                                    var itemTitle = "";
                                    var itemMessage = "";
                                    var itemRedirectPage = "";

                                    if (item.Data.ContainsKey("title"))
                                    {
                                        itemTitle = item.Data["title"];
                                    }

                                    if (item.Data.ContainsKey("message"))
                                    {
                                        itemMessage = item.Data["message"];
                                    }

                                    if (item.Data.ContainsKey("redirectPage"))
                                    {
                                        itemRedirectPage = item.Data["redirectPage"];
                                    }

                                    // Only titled messages for the same redirect page are listed,
                                    // so the three schedule pages, which share one ID, do not mix
                                    // in a rebuilt summary.
                                    if (!string.IsNullOrEmpty(itemTitle) && itemRedirectPage == redirectPage)
                                    {
                                        Dictionary<string, string> dictionaryMessage = new Dictionary<string, string>();
                                        dictionaryMessage.Add(itemTitle, itemMessage);
                                        lastMessages.Add(dictionaryMessage);
                                    }
                                }
                            }
                            else
                            {
                                // Otherwise the showing notification holds one message, whose
                                // title and text are read back from its extras as the single
                                // earlier entry.
                                if (notificationWithSameId.Id == notificationID)
                                {
                                    // Each entry is a one-pair dictionary of title to text, so the
                                    // list keeps arrival order and can hold repeated titles.
                                    Dictionary<string, string> dictionaryMessage = new Dictionary<string, string>();
                                    dictionaryMessage.Add(notificationWithSameId.Notification.Extras.GetCharSequence("android.title").ToString(), notificationWithSameId.Notification.Extras.GetCharSequence("android.text").ToString());
                                    lastMessages.Add(dictionaryMessage);
                                }
                                else
                                {
                                    oldMessage = true;
                                }
                            }
                        }
                        else
                        {
                            oldMessage = true;
                        }

                        if (oldMessage)
                        {
                            var notificationStyle = new NotificationCompat.BigTextStyle();
                            notificationStyle.BigText(message);
                            notificationBuilder.SetStyle(notificationStyle);
                        }
                        else
                        {
                            // If the rebuild found no titled entries, the summary text and an
                            // empty inbox style are still applied, and the title stays the new
                            // message's own.
                            var notificationStyle = new NotificationCompat.InboxStyle();
                            notificationBuilder.SetContentText("Touch to view messages");
                            // One earlier entry means the showing notification held a single
                            // message, so the new message is added on top. For example, one prior
                            // entry gives the title "2 new messages" and two lines, old then new.
                            if (lastMessages.Count == 1)
                            {
                                notificationBuilder.SetContentTitle((lastMessages.Count + 1).ToString() + " new messages");
                                foreach (var messageDict in lastMessages)
                                {
                                    notificationStyle.AddLine(messageDict.Keys.First() + ": " + messageDict.Values.First());
                                }
                                notificationStyle.AddLine(title + ": " + message);
                            }
                            else if (lastMessages.Count > 1)
                            {
                                // When the list was rebuilt, the new message is already among the
                                // entries, so the count is the entry total. For example, 7 entries
                                // give "7 new messages" but only the last five lines.
                                notificationBuilder.SetContentTitle(lastMessages.Count.ToString() + " new messages");
                                foreach (var messageDict in lastMessages.TakeLast(5))
                                {
                                    notificationStyle.AddLine(messageDict.Keys.First() + ": " + messageDict.Values.First());
                                }
                            }
                            notificationBuilder.SetStyle(notificationStyle);
                        }
                    }
                }
            }

            return notificationBuilder;
        }
    }
}
