// Stand-in for the Xamarin.Forms Android platform (Xamarin.Forms.Platform.Android): Forms.Init, Forms.Context and
// FormsAppCompatActivity with LoadApplication. Pages are not drawn; the device's Headless.Display shows them.
using System;
using Headless;

namespace Xamarin.Forms
{
    public static class Forms
    {
        /// <summary>The activity Forms was initialised with.</summary>
        [Obsolete("Context is obsolete as of version 2.5. Please use a local context instead.")]
        public static global::Android.Content.Context Context { get; private set; }

        public static bool IsInitialized { get; private set; }

        /// <summary>Sets Device.PlatformServices, Device.Info and the phone idiom, and registers the system resources.</summary>
        public static void Init(global::Android.App.Activity activity, global::Android.OS.Bundle bundle)
        {
            Context = activity;
            Display.InitForms();
            IsInitialized = true;
        }
    }
}

namespace Xamarin.Forms.Platform.Android
{
    /// <summary>The activity that hosts a Forms Application; its lifecycle drives the Application's start, sleep and resume.</summary>
    public class FormsAppCompatActivity : global::Android.App.Activity
    {
        public static int TabLayoutResource { get; set; }
        public static int ToolbarResource { get; set; }

        Application application;
        bool started, stopped;

        protected void LoadApplication(Application application)
        {
            if (application == null)
            {
                throw new ArgumentNullException(nameof(application));
            }
            this.application = application;
            Application.SetCurrentApplication(application);
            Display.Load(application);
        }

        protected override void OnStart()
        {
            base.OnStart();
            if (!started)
            {
                started = true;
                application?.SendStart();
            }
            else if (stopped)
            {
                stopped = false;
                application?.SendResume();
            }
        }

        protected override void OnStop()
        {
            base.OnStop();
            stopped = true;
            application?.SendSleep();
        }

        /// <summary>Back goes to the Forms pages first (popups, modals, navigation); only if nothing handles it does the activity finish.</summary>
        public override void OnBackPressed()
        {
            if (!Display.SendBackButtonPressed())
            {
                base.OnBackPressed();
            }
        }
    }
}
