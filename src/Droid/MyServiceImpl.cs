using Android.App;
using Android.Support.V4.App;
using Android.Annotation;
using Android.Content;

namespace DalviTec.Droid
{
    // --------------------------------WORKAROUND-------------------------------- //
    // PROBLEM: Android.Content.AmbiguousMatchException: The call is ambiguous between the following methods or properties: 'JobIntentService.DequeueWork()' and 'JobIntentService.DequeueWork(int)'
    // Reference: https://forums.xamarin.com/discussion/168182/amibiguousmatchexception-occurs-when-calling-the-dequeue-method
    //////////////////////////////////////////////////////////////////////////////

    public abstract class MyServiceImpl : JobIntentService
    {
        // Extension for colliding methods(C# part of the workaround)
        public JobIntentService.IGenericWorkItem DequeueWork()
        {
            try
            {
                return base.DequeueWork();
            }
            catch (System.Security.SecurityException)
            {
            }

            // Null from dequeue means no more work to JobIntentService, so a SecurityException
            // ends the work loop instead of crashing the service.
            return null;
        }
    }
}
