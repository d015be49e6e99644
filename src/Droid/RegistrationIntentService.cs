/*
 * Job work that sends the current Firebase token, with user and device details, to the app server
 * and then subscribes to the global topic. EnqueueWork is called by the boot receiver and the
 * token service and queues every request under one job ID. OnHandleWork uses a static flag, so a
 * request that arrives while a registration is running is skipped, not queued.
 */
using System.Threading;
using System.Threading.Tasks;
using Android.App;
using Android.Content;
using Android.Util;
using Firebase.Iid;
using Firebase.Messaging;
using Java.Lang;
using DalviTec.Helpers;
using DalviTec.Models;
using DalviTec.Services;
using Xamarin.Forms;

namespace DalviTec.Droid
{
    [Service(Name = "com.fenvilia.dalvitec.RegistrationIntentService", Permission = "android.permission.BIND_JOB_SERVICE", Exported = true)]
    class RegistrationIntentService : MyServiceImpl
    {
        /// <summary>
        /// The flag is 0 when free and 1 while a registration runs, and is changed only through
        /// Interlocked.
        /// </summary>
        private static int usingResource = 0;
        private static int MY_JOB_ID = 1000;

        /// <summary>
        /// A failure to queue the work is only written to the console.
        /// </summary>
        public static void EnqueueWork(Context context, Intent work)
        {
            Java.Lang.Class serviceClass = Java.Lang.Class.FromType(typeof(RegistrationIntentService));

            try
            {
                EnqueueWork(context, serviceClass, MY_JOB_ID, work);
            }
            catch (System.Exception ex)
            {
                System.Console.WriteLine("Exception: {0}", ex.Message);
            }
        }

        protected override void OnHandleWork(Intent intent)
        {
            try
            {
                // Exchange sets the flag and returns its old value, so only a caller that saw 0
                // proceeds.
                if (Interlocked.Exchange(ref usingResource, 1) == 0)
                {
                    var t = Task.Run(async () =>
                    {
                        var newPushNotificationToken = FirebaseInstanceId.Instance.Token;
                        Log.Info("RegistrationIntentServiceFCM", "FCM Registration Token received");

                        await SendRegistrationToAppServer(newPushNotificationToken);

                        Subscribe(newPushNotificationToken);
                    });

                    // The work ends, and its failure reaches the catch below, before the flag is
                    // released.
                    try
                    {
                        t.Wait();
                    }
                    finally
                    {
                        Interlocked.Exchange(ref usingResource, 0);
                    }
                }
            }
            catch (System.Exception e)
            {
                // The exception from Wait is an AggregateException, so the message logged here is
                // that wrapper's and not the inner failure's.
                Log.Debug("RegistrationIntentService", "Failed to get a registration token. Exception messgae: " + e.Message);
            }
        }

        /// <summary>
        /// If App.UserToken is null, reading RefreshToken throws inside the task, and the failure
        /// ends up in OnHandleWork's log.
        /// </summary>
        public async Task<ServiceResult<string>> SendRegistrationToAppServer(string token)
        {
            return await ServiceController.PostPushNotificationToken<string>(new PushModel
            {
                TokenID = App.UserToken.RefreshToken,
                TokenType = Constant.ClientId,
                DeviceID = App.DeviceID,
                DevicePlatform = App.DevicePlatform,
                PushNotificationToken = token
            });
        }

        void Subscribe(string token)
        {
            FirebaseMessaging.Instance.SubscribeToTopic("global");
        }
    }
}
