using System.Threading.Tasks;
using Android.Content;
using DalviTec.Helpers;

namespace DalviTec.Droid.DependencyServices
{
    /// <summary>
    /// Opens an installed app by its package name through its launch intent.
    /// </summary>
    public class OpenAppService : IOpenAppService
    {
        public Task<bool> Launch(string packageName)
        {
            Context context = Android.App.Application.Context;
            // The package manager has no launch intent for a package that is not installed.
            Intent intent = context.PackageManager.GetLaunchIntentForPackage(packageName);
            if (intent == null)
            {
                return Task.FromResult(false);
            }
            intent.AddFlags(ActivityFlags.NewTask);
            context.StartActivity(intent);
            return Task.FromResult(true);
        }
    }
}
