using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Documents;
using Regulatory;
using Xunit;

namespace Tests
{
    public class NavigationTests
    {
        [Fact]
        public void LeavingReturningAndBackSuspendResumeAndStopTheSession()
        {
            // Leave raises Deactivated, return raises Activated and shows the main page again, and
            // back on that first page raises Closing and ends the device. This gives the three
            // groups of calls expected below.
            var output = Phones.Device().Run("leave", "return", "back");

            // Only analytics and app lines are kept, and the first three are dropped so that the
            // list starts at the calls caused by leave.
            var calls = output.Split('\n').Where(l => l.StartsWith("analytics:") || l.StartsWith("app:")).Skip(3);
            Assert.Equal(new[]
            {
                "analytics: Deactivate AppScreen",
                "analytics: BeginGetInstanceAsync RegulatoryDual",
                "analytics: ApplicationSpecificConsent Enabled",
                "analytics: Activate AppScreen",
                "analytics: Stop AppScreen",
                "app: closed",
            }, calls);
        }

        /// <summary>
        /// Only the region-specific Arabic, Hebrew and Persian cultures are expected to flow
        /// right-to-left; the neutral "ar" stays left-to-right.
        /// </summary>
        [Theory]
        [InlineData("ar-SA", FlowDirection.RightToLeft)]
        [InlineData("he-IL", FlowDirection.RightToLeft)]
        [InlineData("fa-IR", FlowDirection.RightToLeft)]
        [InlineData("en-US", FlowDirection.LeftToRight)]
        [InlineData("ar", FlowDirection.LeftToRight)]
        public void RootFrameFlowsFromTheUiCulture(string culture, FlowDirection direction)
        {
            using (Phones.Culture(culture))
                Phones.Device().Run();

            // App.RootFrame is static, so it still holds the direction it got from the culture
            // after the using block has restored the culture.
            Assert.Equal(direction, App.RootFrame.FlowDirection);
        }

        [Theory]
        [InlineData("nokiafeedback://app/?a=1&b=2", "/NPSSurvey;component/NetPromoterScore.xaml?a=1&b=2", true)]
        [InlineData("nokiafeedback://consent", "/NPSSurvey;component/NetPromoterScore.xaml?launchNACConsent=true", true)]
        [InlineData("nokiafeedback://device/?x=1", "/NPSSurvey;component/NotificationPage.xaml?x=1", true)]
        [InlineData("nokiacommonui://reboot/?v=1.0", "/FUELib;component/Pages/NotePage.xaml?Reboot", false)]
        [InlineData("nokiacommonui://policies", "/Regulatory;component/privacy.xaml?purgeBackStack", true)]
        [InlineData("nokiacommonui://policies?legalnotice=abc", "/Regulatory;component/privacy.xaml?purgeBackStack&legalnotice=abc", true)]
        [InlineData("nokiacommonui://colorvariant", "/Regulatory;component/ColorVariantPage.xaml", true)]
        [InlineData("regui:ShowPage?Des=/regui;component/MainPage.xaml?operator=CMCC&path=SMS", "/regui;component/MainPage.xaml?operator=CMCC&path=SMS", false)]
        public void LaunchLinksForwardToTheirPages(string link, string page, bool backLeavesApp)
        {
            // The link travels escaped in the main page's encodedLaunchUri query, and the main
            // page forwards it to the page in the second column.
            var output = Phones.Device().Run("launch /MainPage.xaml?encodedLaunchUri=" + Uri.EscapeDataString(link), "back");

            // Splitting on "page: " leaves the text before the first page and then the main page.
            // The first element after Skip(2) is therefore the page forwarded to, for example
            // "/NPSSurvey;component/NotificationPage.xaml?x=1" for a device link.
            var screens = output.Split("page: ").Skip(2).ToArray();
            Assert.StartsWith(page, screens[0]);
            // Where true, back on the forwarded page closes the app, so nothing stays behind that
            // page in the journal; the false rows are not checked for this.
            if (backLeavesApp)
                Assert.EndsWith("analytics: Stop AppScreen\napp: closed\n", output);
        }

        [Fact]
        public void ReleaseInformationOpensUpdateSiteAndReturningLeavesIt()
        {
            var output = Phones.Device().Run("tap ReleaseInfoText", "return");

            // Assert.Single with a value checks that exactly one line equals it, so the browser
            // must open once and not again on return.
            Assert.Single(output.Split('\n'), "browser: http://www.microsoft.com/mobile/lumia-update");
            // WebBrowserTask records the address and then leaves the app, so Deactivate directly
            // follows the browser line.
            Assert.Contains("browser: http://www.microsoft.com/mobile/lumia-update\nanalytics: Deactivate AppScreen\npage: /UpdateInfo.xaml\n", output);
            Assert.StartsWith("page: /MainPage.xaml\n", output.Screen());
        }

        [Fact]
        public void PoliciesLinkHoversAndOpensPrivacyPageWithItsLinks()
        {
            var output = Phones.Device().Run("enter PoliciesAndAgreements", "leave-pointer PoliciesAndAgreements", "tap PoliciesAndAgreements",
                "link Improvement program", "back", "link service terms", "return", "link Copyright notices");

            // Pointer enter paints the link with the accent, #FF1BA1E2, and pointer leave restores
            // the dark theme's white foreground, #FFFFFFFF.
            Assert.Contains("[PoliciesAndAgreements: policies and agreements] #FF1BA1E2", output);
            Assert.Contains("[PoliciesAndAgreements: policies and agreements] #FFFFFFFF", output);
            Assert.Contains("analytics: LogUserActivity PoliciesAndAgreemenetsPage NokiaImprovementProgram_Click\n"
                + "analytics: LogUserActivity NokiaImprovementProgramPage PageOpened\npage: /nip.xaml\n", output);
            Assert.Contains("analytics: LogUserActivity PoliciesAndAgreemenetsPage NokiaTermsOfUse_Click\nbrowser: http://www.microsoft.com/mobile/serviceterms\n", output);
            Assert.Contains("browser: http://www.microsoft.com/mobile/opensource/legalnotice\n", output);
            // Return shows the privacy page again, so its text is what the screen holds at the
            // end, although later links open the browser.
            Assert.Equal("page: /privacy.xaml\n"
                + "We care about your privacy. Read the [service terms], the [privacy policy] and the [mobile privacy information] to learn how your information is used.\n"
                + "[Improvement program]\n[Software license terms]\n[Copyright notices]\n", output.Screen());
        }

        [Fact]
        public void LegalNoticeQueryNamesTheCopyrightPage()
        {
            var output = Phones.Device().Run("launch /privacy.xaml?legalnotice=abc", "link Copyright notices");

            Assert.Contains("browser: http://www.microsoft.com/mobile/opensource/abc\n", output);
        }

        [Fact]
        public void ImprovementProgramPageLinksToPrivacySite()
        {
            var output = Phones.Device().Run("launch /nip.xaml", "link Find out more online");

            Assert.Contains("page: /nip.xaml\nHelp improve this phone by letting it send anonymous usage and performance data. [Find out more online]\n", output);
            Assert.Contains("analytics: LogUserActivity NokiaImprovementProgramPage MoreInfoOnline_Click\nbrowser: http://www.microsoft.com/mobile/privacy\n", output);
        }

        [Fact]
        public void BuildParagraphReplacesKnownPlaceholdersKeepsUnknownOnes()
        {
            Phones.Device().Run();
            var items = new Dictionary<string, RichTextItem>
            {
                { "{0}", new RichTextItem { Text = "link", UriString = "/nip.xaml" } },
                { "{1}", new RichTextItem { Text = "plain", UriString = " " } },
            };
            // Only the linked item is initialized, which gives it the Link that replaces {0}; the
            // item whose UriString is blank stands for plain text.
            items["{0}"].Initialize();

            var inlines = RichTextItem.BuildParagraph("See {0}, {1} and {9}.", @"[{][^}]+[}]", items).Inlines;

            // Each known placeholder becomes its item's inline: the link shows as null because it
            // is not a Run, and {1} becomes the Run "plain". The unknown {9} stays as text, and a
            // LineBreak ends the paragraph.
            Assert.Equal(new[] { "See ", null, ", ", "plain", " and ", "{9}", ".", null }, inlines.Select(i => (i as Run)?.Text));
            Assert.Same(items["{0}"].Link, inlines[1]);
            Assert.IsType<LineBreak>(inlines.Last());
        }

        [Fact]
        public void ColorVariantPageShowsColourCounterModemAndErrors()
        {
            var output = Phones.Device().Run("launch /MainPage.xaml?encodedLaunchUri=nokiacommonui%3A%2F%2Fcolorvariant");

            Assert.Contains("analytics: LogUserActivity ColorVariantPage PageOpened\n", output);
            Assert.Equal("page: /Regulatory;component/ColorVariantPage.xaml\nRegulatory\ncolor and variant\nColor\nBlack\nLifetime counter\n01:02:05\n"
                + "Modem version\n2:1.4.0.10\nError count\n2\nFirst failed item\n/nv/item_files/modem/lte\n", output.Screen());
        }

        /// <summary>
        /// Each row edits one line of registry.reg. The counter's dword shows as seconds, with
        /// hours not wrapped at 24: 0x0e8d is 3725, shown as 01:02:05, and 0x15f90 is 90000, shown
        /// as 25:00:00. Setting Enabled to 0 drops the counter rows.
        /// </summary>
        [Theory]
        [InlineData("\"CounterValue\"=dword:00000e8d", "\"CounterValue\"=dword:00015f90", "Lifetime counter\n25:00:00\n")]
        [InlineData("\"Enabled\"=dword:00000001", "\"Enabled\"=dword:00000000", "page: /ColorVariantPage.xaml\nRegulatory\ncolor and variant\nColor\nBlack\nModem version")]
        [InlineData("\"Enabled\"=dword:00000001", null, "Lifetime counter\n01:02:05\n")]
        [InlineData("\"Qfe\"=dword:00000000", null, "01:02:05\nError count\n")]
        [InlineData("\"ErrorCount\"=dword:00000002", "\"ErrorCount\"=dword:00000000", "2:1.4.0.10\n")]
        public void ColorVariantPageRules(string old, string replacement, string shown)
        {
            var screen = Phones.Device().Edit("registry.reg", old, replacement).Run("launch /ColorVariantPage.xaml").Screen();

            Assert.Contains(shown, screen);
            // Modem version ends the screen only when the error rows are gone, which the
            // ErrorCount row alone brings about.
            Assert.Equal(shown.EndsWith("2:1.4.0.10\n"), screen.EndsWith("2:1.4.0.10\n"));
        }
    }
}
