/*
 * Checks sign-in and the session around it: a session kept across a restart, single-company users,
 * refused attempts, the server popup that changes the API host, terms of service, logout, token
 * refresh, a forced update, error logging and the portrait lock. Restart leaves the app with Back
 * and launches it again, so a test sees what survives a new start, such as the stored token and
 * the username.
 */
using System;
using System.Linq;
using DalviTec.Services;
using Headless;
using Plugin.SecureStorage;
using Xamarin.Forms;
using Xunit;

namespace DalviTec.Tests
{
    public class SignInTests : AppTest
    {
        /// <summary>Back leaves the app (its activity finishes); the launcher icon then starts it anew.</summary>
        static void Restart()
        {
            Screen.Back();
            Assert.Null(Phone.CurrentActivity);
            Launch();
        }

        [Fact]
        public void SignInOpensTheMainPageAndTheNextStartKeepsTheSession()
        {
            SignIn();
            Assert.Equal("Roster - Downtown", Screen.Title);
            // The server must hold a session for the app's current token under company 1.
            Assert.Contains(State.Sessions, s => s.AccessToken == App.UserToken.AccessToken && s.CompanyID == 1);

            Restart();
            Assert.Equal("Roster - Downtown", Screen.Title);
        }

        [Fact]
        public void AUserOfOneCompanyGetsNoCompanySheet()
        {
            // The null third argument picks no company; the user has only one, so no sheet
            // appears.
            SignIn("single", "single123", null);
            Assert.Equal("Roster - Downtown", Screen.Title);
        }

        [Fact]
        public void RefusalsLeaveTheFormUsable()
        {
            Launch();
            PointAtServer();
            // Empty fields fail validation before any request is made.
            Screen.Tap("Sign In");
            Assert.Equal("Validation Error", Screen.Dialog.Title);
            Screen.Answer("OK");

            void Try(string user, string password, string title)
            {
                Screen.Type("Username", user);
                Screen.Type("Password", password);
                Screen.Tap("Sign In");
                Assert.Equal(title, Screen.Dialog.Title);
                // The company sheet is cancelled and the other refusals are acknowledged. Either
                // way the form must be back on Login with no control left disabled.
                Screen.Answer(title == "Select company to login" ? "Cancel" : "OK");
                Assert.Equal("Login", Screen.Title);
                Assert.DoesNotContain("(disabled)", Screen.Render());
            }
            Try("manager", "wrong", "Authentication Error");
            // The staff account is refused with a Notice rather than an authentication error.
            Try("staff", "staff123", "Notice");
            // Correct credentials for a user with several companies bring up the sheet, and
            // cancelling it leaves the user on Login.
            Try("manager", "manager123", "Select company to login");
        }

        [Fact]
        public void ServerPopupSetsTheHostOfTheNextSignIn()
        {
            Launch();
            // This password does not sign in. Sign In opens the server popup instead, and Cancel
            // closes it, leaving no popups on the stack.
            Screen.Type("Password", "3610000000");
            Screen.Tap("Sign In");
            Screen.Tap("Cancel");
            Assert.Empty(Rg.Plugins.Popup.Services.PopupNavigation.Instance.PopupStack);

            Screen.Tap("Sign In");
            // OK in the popup applies the entered value to the API URL.
            Screen.Tap("OK");
            Assert.Equal("https://www5.fenvilia.example/qsrmobileapi/", WebService.Instance.ServiceInfo.ApiUrl);
            // A second entry changes the host again on Sign In alone.
            Screen.Type("Password", "3610000007");
            Screen.Tap("Sign In");
            Assert.Equal("https://www7.fenvilia.example/qsrmobileapi/", WebService.Instance.ServiceInfo.ApiUrl);

            // After PointAtServer the sign-in goes to the test Host, as the final URL check
            // confirms.
            PointAtServer();
            Screen.Type("Username", "single");
            Screen.Type("Password", "single123");
            Screen.Tap("Sign In");
            Assert.Equal("Roster - Downtown", Screen.Title);
            Assert.Equal("https://" + Host + "/qsrmobileapi/", WebService.Instance.ServiceInfo.ApiUrl);
        }

        [Fact]
        public void TermsOfServiceShowTheTermsAndOkReturns()
        {
            Launch();
            Screen.Tap("Terms of Service");
            Assert.Contains("DalviTec Terms of Service", Screen.Render());
            Screen.Tap("OK");
            Assert.Equal("Login", Screen.Title);
        }

        [Fact]
        public void LogoutDropsTheTokenAndKeepsTheUsername()
        {
            // The leading space and the capital are dropped, so the kept username is trimmed and
            // lower-cased.
            SignIn(" Manager");
            Screen.Menu();
            Screen.Tap("Logout");
            Assert.Contains("Username: \"manager\"", Screen.Render());
            // Logout stores an empty token, so the next start opens Login.
            Assert.Equal("", CrossSecureStorage.Current.GetValue("token"));

            Restart();
            Assert.Equal("Login", Screen.Title);
        }

        [Fact]
        public void AnExpiredTokenIsRefreshedAndARefusedRefreshSignsOut()
        {
            SignIn();
            // Expiry is set both in the app's token and in every server session, a minute in the
            // past, so the next request has to refresh.
            void Expire() => Phone.Run(() =>
            {
                App.UserToken.ExpiresTime = DateTime.UtcNow.AddMinutes(-1);
                lock (State) State.Sessions.ForEach(s => s.Expires = App.UserToken.ExpiresTime);
            });
            var old = App.UserToken.AccessToken;
            Expire();
            Screen.Menu();
            Screen.Tap("Roster");
            Assert.Equal("Roster - Downtown", Screen.Title);
            // Opening the roster with the lapsed token gets a new access token, and the server
            // holds an unexpired session for it.
            Assert.NotEqual(old, App.UserToken.AccessToken);
            Assert.Contains(State.Sessions, s => s.AccessToken == App.UserToken.AccessToken && s.Expires > DateTime.UtcNow);

            Expire();
            // With no sessions left, the refresh is refused; the app signs out and drops its
            // token.
            lock (State) State.Sessions.Clear();
            Screen.Menu();
            Screen.Tap("Roster");
            Assert.Equal("Login", Screen.Title);
            Assert.Null(App.UserToken);
        }

        [Fact]
        public void AnOldAppIsSentToTheStoreAndEnds()
        {
            SignIn();
            // A minimum version above the app's makes the next start offer only an update. The
            // finally block restores the value even if an assertion fails.
            State.MinimumAppVersion = "3.0";
            try
            {
                Restart();
                Assert.Equal("Update Available", Assert.Single(Phone.Dialogs).Title);
                Screen.Answer("Update");
            }
            finally
            {
                State.MinimumAppVersion = "1.0";
            }
            // Update opens the app's store page, ends the process and clears the stored token.
            Assert.Equal("https://play.google.com/store/apps/details?id=com.fenvilia.dalvitec", Phone.Opened.Last());
            Assert.True(Phone.ProcessEnded);
            Assert.Equal("", CrossSecureStorage.Current.GetValue("token"));
        }

        [Fact]
        public void ErrorsAreSentToTheErrorLog()
        {
            Launch();
            PointAtServer();
            // The log is counted first so the test can tell its own entries from earlier ones.
            var logged = State.ErrorLog.Count;
            Screen.Type("Username", "manager");
            Screen.Type("Password", "wrong");
            Screen.Tap("Sign In");
            // A refused request is logged with its status, method and path together in one field.
            Assert.Equal("401 Unauthorized from GET api/manager/getserviceinfolist", (string)State.ErrorLog.Last()["WebServiceResponseStatusCode"]);
            Assert.Equal(logged + 1, State.ErrorLog.Count);

            Screen.Answer("OK");
            // This entry throws inside the app; the process ends, and an exception entry naming
            // MainActivity.cs reaches the log.
            Screen.Type("Password", "36100000ab");
            Screen.Tap("Sign In");
            Assert.True(Phone.ProcessEnded);
            Assert.Contains(State.ErrorLog.Skip(logged), e => (string)e["GrantType"] == "Exception Log"
                && ((string)e["WebServiceResponseStatusCode"]).StartsWith("Exception in the Managing app on MainActivity.cs: "));
        }

        [Fact]
        public void TheLockToPortraitTurnsALandscapeStartAndTheLoginPageFollows()
        {
            // Rotating before Launch makes the app start in landscape.
            Phone.Rotate();
            Launch();
            Assert.True(App.IsPortrait);
            var form = (StackLayout)((ScrollView)((ContentPage)Application.Current.MainPage).Content).Content;
            // The page's content is a ScrollView holding a StackLayout, whose left padding is a
            // sixth of the device width as measured after the turn to portrait.
            Assert.Equal(App.DeviceWidth / 6, form.Padding.Left);
        }
    }
}
