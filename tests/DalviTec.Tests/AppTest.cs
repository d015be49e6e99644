using System;
using System.IO;
using System.Linq;
using Headless;
using Microsoft.AspNetCore.Builder;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace DalviTec.Tests
{
    /// <summary>
    /// Each test gets a fresh phone; the back-end stand-in runs once in this process on a free port.
    /// </summary>
    public abstract class AppTest : IDisposable
    {
        static WebApplication server;
        protected static string Host;

        protected static Server.State State => Server.BackEnd.State;

        protected AppTest()
        {
            if (server == null)
            {
                server = Server.BackEnd.Start("https://127.0.0.1:0");
                Host = new Uri(server.Urls.First()).Authority;
            }
            var folder = Path.Combine(Path.GetTempPath(), "dalvitec-test-" + Guid.NewGuid().ToString("N"));
            Phone.Use(folder);
            while (Rg.Plugins.Popup.Services.PopupNavigation.Instance.PopupStack.Count > 0)
            {
                Phone.Run(() => Rg.Plugins.Popup.Services.PopupNavigation.Instance.PopAsync());
            }
        }

        protected static void Launch()
        {
            Phone.Launch(typeof(App).Assembly);
            if (Screen.Shows("Allow DalviTec to access"))
            {
                Screen.Answer("Allow");
            }
        }

        /// <summary>Points the app at the stand-in through the login page's server popup.</summary>
        protected static void PointAtServer()
        {
            Screen.Type("Password", "3610000000");
            Screen.Tap("Sign In");
            Screen.Type("1", Host);
            Screen.Tap("OK");
        }

        /// <summary>Starts the app, points it at the stand-in and signs in; the manager picks the first company.</summary>
        protected static void SignIn(string user = "manager", string password = "manager123", string company = "FenviLia Diner")
        {
            Launch();
            PointAtServer();
            Screen.Type("Username", user);
            Screen.Type("Password", password);
            Screen.Tap("Sign In");
            if (Screen.Dialog != null && company != null)
            {
                Screen.Answer(company);
            }
        }

        public void Dispose()
        {
            Phone.Use(Path.Combine(Path.GetTempPath(), "dalvitec-test-idle"));
        }
    }
}
