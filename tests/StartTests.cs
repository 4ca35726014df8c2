/*
 * Tests the first launch: a new Phone opens StartScreen, whose sign-in button leads to
 * AuthorizationActivity, and on a second new phone the key button leads to PayActivity.
 */
using Xunit;

namespace Velbera.Tests
{
    public class StartTests
    {
        [Fact]
        public void FirstLaunchOpensStartScreenWhoseButtonsOpenSignInAndKey()
        {
            var phone = new Phone();
            var shown = phone.Run("wait StartScreen", "screen", "tap buttonStartScreenAuthorization", "screen");
            Assert.Contains("activity: StartScreen", shown);
            Assert.Contains("activity: AuthorizationActivity", shown);

            shown = new Phone().Run("wait StartScreen", "tap buttonStartScreenBuyKey", "screen");
            Assert.Contains("activity: PayActivity", shown);
        }
    }
}
