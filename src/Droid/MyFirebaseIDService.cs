/*
 * When Firebase issues a new instance token, this service queues RegistrationIntentService work,
 * which sends the token to the app server.
 */
using Android.App;
using Android.Content;
using Firebase.Iid;

namespace DalviTec.Droid
{
    [Service]
    [IntentFilter(new[] { "com.google.firebase.INSTANCE_ID_EVENT" })]
    public class MyFirebaseIDService : FirebaseInstanceIdService
    {
        public override void OnTokenRefresh()
        {
            var intent = new Intent(this, typeof(RegistrationIntentService));
            intent.AddFlags(ActivityFlags.IncludeStoppedPackages);

            RegistrationIntentService.EnqueueWork(this, intent);
        }
    }
}
