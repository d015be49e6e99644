/*
 * Once the device finishes booting, this receiver hands RegistrationIntentService a work intent
 * with a maxCountValue extra of 1000. That service queues the work under its single fixed job ID.
 */
using System;
using Android.App;
using Android.Content;

namespace DalviTec.Droid
{
    [BroadcastReceiver(Enabled = true, Exported = true)]
    [IntentFilter(new[] { "android.intent.action.BOOT_COMPLETED" })]
    internal class BootCompleteReceiver : BroadcastReceiver
    {
        public override void OnReceive(Context context, Intent intent)
        {
            // The filter admits only this action, so the check matches every delivered intent
            // unless the receiver is called directly.
            if (intent.Action.Equals("android.intent.action.BOOT_COMPLETED"))
            {
                Intent i = new Intent(context, typeof(RegistrationIntentService));
                i.PutExtra("maxCountValue", 1000);

                RegistrationIntentService.EnqueueWork(context, i);
            }
        }
    }
}
