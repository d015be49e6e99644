// Stand-in for the Xamarin.Essentials members the app calls on Android: Platform.Init and
// OnRequestPermissionsResult, Launcher.OpenAsync, DeviceInfo. (SecureStorage is in Libraries.)
using System;
using System.Threading.Tasks;
using Headless;

namespace Xamarin.Essentials
{
    public static class Platform
    {
        public static global::Android.App.Activity CurrentActivity => Phone.CurrentActivity;

        public static void Init(global::Android.App.Activity activity, global::Android.OS.Bundle bundle)
        {
        }

        /// <summary>Essentials' own permission requests would complete here; the app makes none through it.</summary>
        public static void OnRequestPermissionsResult(int requestCode, string[] permissions, global::Android.Content.PM.Permission[] grantResults)
        {
        }
    }

    public static class Launcher
    {
        /// <summary>Opens the URI with the app that handles it (an ACTION_VIEW intent).</summary>
        public static Task OpenAsync(Uri uri)
        {
            return OpenAsync(uri.OriginalString);
        }

        public static Task OpenAsync(string uri)
        {
            var intent = new global::Android.Content.Intent(global::Android.Content.Intent.ActionView, global::Android.Net.Uri.Parse(uri));
            intent.AddFlags(global::Android.Content.ActivityFlags.NewTask);
            global::Android.App.Application.Context.StartActivity(intent);
            return Task.CompletedTask;
        }
    }

    public static class DeviceInfo
    {
        public static Version Version => new Version(global::Android.OS.Build.VERSION.Release.Contains(".") ? global::Android.OS.Build.VERSION.Release : global::Android.OS.Build.VERSION.Release + ".0");
    }
}
