using Xunit;

namespace BrabeBex.Tests
{
    /// <summary>
    /// The app's start in the stand-in phone: splash, the minimum-version check against the
    /// server, then the PIN page.
    /// </summary>
    public class AppStartTests : AppTestBase
    {
        [Fact]
        public void StartChecksTheMinimumVersionAndShowsThePinPage()
        {
            var screen = Phone.Start();

            Assert.Contains("FirstPinPage", screen);
            Assert.Contains("Generate PIN", screen);
        }

        [Fact]
        public void AppBelowTheMinimumVersionStaysOnTheSplashWithTheUpdateMessage()
        {
            State.MinimumAppVersion = "99.0";

            var screen = Phone.Start();

            Assert.Contains("AppUpdatePage", screen);
            Assert.Contains(Constant.MINIMUM_APP_VERSION_MESSAGE, screen);
            screen = Phone.Answer("OK");
            Assert.Contains("open store", string.Join("\n", Phone.DeviceLog));
            Assert.DoesNotContain("FirstPinPage", screen);
        }
    }
}
