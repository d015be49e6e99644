/*
 * Checks through the AppTest harness that launching shows the sign-in screen, and that an
 * unhandled exception raised after PointAtServer reaches the shared error log with its own
 * message.
 */
using Headless;
using Xunit;

namespace DalviTec.Tests
{
    public class StartTests : AppTest
    {
        [Fact]
        public void LaunchShowsTheLoginPage()
        {
            Launch();

            var screen = Screen.Render();
            Assert.Contains("Username", screen);
            Assert.Contains("Password", screen);
            Assert.Contains("Sign In", screen);
            Assert.Contains("Terms of Service", screen);
        }

        [Fact]
        public void AnUnhandledExceptionIsLoggedWithItsOwnMessage()
        {
            Launch();
            PointAtServer();

            System.Runtime.ExceptionServices.ExceptionHandling.RaiseAppDomainUnhandledExceptionEvent(new System.InvalidOperationException("The roster could not be read"));
            // Runs the phone's pending work before the error log is checked.
            Phone.RunUntilIdle();

            // Holds the lock on State while scanning ErrorLog; the expected entry ends with the
            // raised exception's message.
            lock (State) Assert.Contains(State.ErrorLog, e => (string)e["WebServiceResponseStatusCode"] == "Exception in the Managing app on MainActivity.cs: CurrentDomainOnUnhandledException: The roster could not be read");
        }
    }
}
