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
    }
}
