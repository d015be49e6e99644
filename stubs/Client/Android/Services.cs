// Stand-in for the background parts the app builds on: the support library's JobIntentService and Firebase
// Cloud Messaging (FirebaseInstanceId with its token, FirebaseMessaging topics, the messaging and instance-id
// services, RemoteMessage). The device delivers to them (Headless.Phone.Push, NewToken, Boot).
using System;
using System.Collections.Generic;
using System.IO;
using Android.App;
using Android.Content;
using Headless;

namespace Android.Support.V4.App
{
    /// <summary>Work enqueued for it runs OnHandleWork on a worker thread, one item after another.</summary>
    public abstract class JobIntentService : Android.App.Service
    {
        public interface IGenericWorkItem
        {
            Intent Intent { get; }
            void Complete();
        }

        internal sealed class WorkItem : IGenericWorkItem
        {
            public Intent Intent { get; set; }
            public void Complete() { }
        }

        internal readonly Queue<IGenericWorkItem> Work = new Queue<IGenericWorkItem>();

        public static void EnqueueWork(Context context, Java.Lang.Class cls, int jobId, Intent work)
        {
            Phone.EnqueueWork(cls.Type, jobId, work);
        }

        protected abstract void OnHandleWork(Intent intent);

        public virtual IGenericWorkItem DequeueWork()
        {
            lock (Work)
            {
                return Work.Count > 0 ? Work.Dequeue() : null;
            }
        }

        internal void HandleWork(Intent intent) => OnHandleWork(intent);
    }
}

namespace Firebase.Iid
{
    public class FirebaseInstanceId
    {
        public static FirebaseInstanceId Instance { get; } = new FirebaseInstanceId();

        /// <summary>This install's registration token: made once and kept in the device folder until refreshed.</summary>
        public string Token => Phone.FcmToken;
    }

    public class FirebaseInstanceIdService : Service
    {
        public virtual void OnTokenRefresh()
        {
        }
    }
}

namespace Firebase.Messaging
{
    public class FirebaseMessaging
    {
        public static FirebaseMessaging Instance { get; } = new FirebaseMessaging();

        /// <summary>Recorded in Phone.Topics (and the device log).</summary>
        public void SubscribeToTopic(string topic)
        {
            Phone.SubscribeToTopic(topic);
        }
    }

    public class RemoteMessage
    {
        public RemoteMessage(IDictionary<string, string> data)
        {
            Data = data;
        }

        public IDictionary<string, string> Data { get; }
        public string From { get; internal set; }
    }

    public class FirebaseMessagingService : Service
    {
        public virtual void OnMessageReceived(RemoteMessage message)
        {
        }
    }
}
