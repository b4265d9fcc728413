/*
 * Checks that starting the app opens an analytics session and screen before the main page appears
 * with its policies button.
 */
using Xunit;

namespace Tests
{
    public class StartTests
    {
        [Fact]
        public void PhoneStartsAppOnMainPageWithAnalyticsSession()
        {
            var output = Phones.Device().Run();

            Assert.StartsWith("analytics: BeginGetInstanceAsync RegulatoryDual\nanalytics: ApplicationSpecificConsent Enabled\nanalytics: Start AppScreen\npage: /MainPage.xaml\n", output);
            Assert.Contains("[PoliciesAndAgreements: policies and agreements]", output);
        }
    }
}
