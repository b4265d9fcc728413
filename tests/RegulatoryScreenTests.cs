/*
 * Runs the regulatory screen end to end. Each test copies the sample device, edits its registry,
 * device or dpp files, runs the phone (sometimes under a temporary culture) and checks the last
 * printed screen. The calls must come in the order Device, Edit, Run, Screen, because Run reads
 * the edited files while it starts and Screen keeps only the text from the last "page: " marker
 * onwards. The full-HD test reads controls back from the static App.RootFrame after Run. The
 * mapping theory calls AkMappingTable directly, with no device.
 */
using System;
using System.IO;
using System.Windows.Controls;
using Regulatory;
using Xunit;

namespace Tests
{
    public class RegulatoryScreenTests
    {
        const string Variant = "[Software\\OEM\\Nokia\\Variant]";
        const string Sar = "[Software\\OEM\\Nokia\\SAR]";

        [Fact]
        public void SettingsLaunchShowsEverySectionFromTheDevice()
        {
            string screen;
            // The culture has to be set before Run, because the build date is formatted while the
            // page is built. Here en-US turns the stored date into 1/31/2014. Disposing the scope
            // afterwards puts the earlier culture back for later tests.
            using (Phones.Culture("en-US"))
                screen = Phones.Device().Run().Screen();

            // The trailing empty string makes the joined text end in a newline, so it matches the
            // printed screen exactly up to the end of output.
            Assert.Equal(string.Join("\n",
                "page: /MainPage.xaml",
                "SETTINGS",
                "about",
                "[PoliciesAndAgreements: policies and agreements]",
                "Release information #FF999999",
                "Lumia Amber #FFFF8000",
                "Tap to read about the enhancements in this update",
                "  RAM 1 GB",
                "  Manufacturer Name RM-0000_1000",
                "  Mobile Operator 000-88",
                "  Configuration ID 059A1B2",
                "  Core Build ID 8.10.14219.341",
                "  Build ID 02540.00019.14484.37001",
                "  IMEI-SV 3549870512345601",
                "  BSP Release BSP 3051.50009.1424.0005",
                "  Global Settings DB Release Identifier GSDB 1.2",
                "  Active Customer Configuration 000-88",
                "  Master Configuration Label MCL 1.0.1",
                "  Preloaded Content Label PCL 2.4",
                "  Application Version 1.0.0.0",
                "  Build Creation Date 1/31/2014",
                "  Nokia.NPS 1.0.0.0",
                "  Nokia.SimUnlock 1.0.0.0",
                "  OBA Framework 2.1.0.0",
                "  Sample OBA 1.0.2.0",
                "Made in China",
                "image: 72 bytes",
                "This device meets the international guidelines for exposure to radio waves.",
                "Max SAR ICNIRP: 0.87 W/kg in 10g tissue mass",
                "This device meets the Indian limits for exposure to radio waves.",
                "Max SAR India: 1.05 W/kg in 1g tissue mass",
                ""), screen);
        }

        [Fact]
        public void OutsideLaunchShowsOnlyDppImageAndSar()
        {
            // The launch=outside query selects the reduced layout, so the screen starts straight
            // after the page line with the image and SAR text.
            var screen = Phones.Device().Run("launch /MainPage.xaml?launch=outside").Screen();

            Assert.StartsWith("page: /MainPage.xaml?launch=outside\nimage: 72 bytes\nThis device meets", screen);
            Assert.DoesNotContain("about", screen);
            Assert.DoesNotContain("RAM", screen);
        }

        [Fact]
        public void OutsideLaunchWithoutDppOrSarShowsSettingsLayoutWithoutThem()
        {
            var device = Phones.Device();
            // Deleting both dpp files and switching ShowSAR from 1 to 0 leaves the outside layout
            // with nothing of its own to show, and the page falls back to the settings rows.
            File.Delete(Path.Combine(device, "dpp", "imagelabel_dark.png"));
            File.Delete(Path.Combine(device, "dpp", "sar.txt"));
            device.Edit("registry.reg", "\"ShowSAR\"=dword:00000001", "\"ShowSAR\"=dword:00000000");

            var screen = device.Run("launch /MainPage.xaml?launch=outside").Screen();

            Assert.Contains("about\n[PoliciesAndAgreements: policies and agreements]\n", screen);
            Assert.Contains("RAM 1 GB", screen);
            Assert.DoesNotContain("image:", screen);
            Assert.DoesNotContain("SAR", screen);
        }

        [Fact]
        public void DeviceNamedByHardwareVariantAndFirmwareIsCyan()
        {
            // The hardware variant is lowercased and the firmware value is padded with spaces, yet
            // the test still expects the cyan name and colour. Lookup must therefore tolerate case
            // and surrounding whitespace.
            var device = Phones.Device()
                .Edit("registry.reg", "\"PhoneHardwareVariant\"=\"RM-0000\"", "\"PhoneHardwareVariant\"=\"rm-1045\"")
                .Edit("registry.reg", "01000.00010.10000.10001", " 02061.00066.14353.31001 ");

            Assert.Contains("Lumia Cyan #FF00FFFF", device.Run());
        }

        [Fact]
        public void BuildCreationDateNotInYearMonthDayDropsOnlyThatRow()
        {
            // 31.01.2014 is not in year-month-day form. The second assertion checks that
            // Application Version is still directly followed by the next row, so only the date row
            // disappears.
            var screen = Phones.Device().Edit("registry.reg", "20140131", "31.01.2014").Run().Screen();

            Assert.DoesNotContain("Build Creation Date", screen);
            Assert.Contains("  Application Version 1.0.0.0\n  Nokia.NPS", screen);
        }

        [Fact]
        public void LightThemeShowsLightImageLabelAndDarkerHeader()
        {
            var device = Phones.Device().Edit("device.txt", "Theme=Dark", "Theme=Light");
            // Renaming the dark png to a light jpg means the image row can only appear if the
            // light file was found. The header colour is expected to change from #FF999999 to
            // #FF666666.
            File.Move(Path.Combine(device, "dpp", "imagelabel_dark.png"), Path.Combine(device, "dpp", "imagelabel_light.jpg"));

            var screen = device.Run().Screen();

            Assert.Contains("Release information #FF666666", screen);
            Assert.Contains("image: 72 bytes", screen);
        }

        [Fact]
        public void FullHdScreenScalesFontsAndInfoRectangle()
        {
            Phones.Device().Edit("device.txt", "720x1280", "1080x1920").Run();

            // Run leaves the page in the static App.RootFrame, which is safe to read here because
            // test parallelization is disabled for the assembly. The third argument of
            // Assert.Equal compares the doubles to 6 decimal places.
            var page = (MainPage)App.RootFrame.Content;
            Assert.Equal(16, ((TextBlock)page.FindName("ReleaseInfoHeader")).FontSize, 6);
            Assert.Equal(16, ((TextBlock)page.FindName("MaxSARIndia")).FontSize, 6);
            Assert.Equal(24, ((System.Windows.FrameworkElement)page.FindName("InfoRectangle")).Width, 6);
        }

        [Theory]
        [InlineData("TotalMemory=400000", "RAM 512 MB")]
        [InlineData("TotalMemory=2621440", "RAM 3 GB")]
        [InlineData("TotalMemory=3670016", "RAM 4 GB")]
        public void RamIsShownInGigabytesWithItsRules(string memory, string row)
        {
            // The default TotalMemory of 1048576 shows RAM 1 GB. Read in the same unit, 2621440 is
            // 2.5 GB and shows 3 GB, 3670016 is 3.5 GB and shows 4 GB, and 400000 (about 0.38 GB)
            // shows 512 MB.
            Assert.Contains(row, Phones.Device().Edit("device.txt", "TotalMemory=1048576", memory).Run());
        }

        [Theory]
        [InlineData("fr-FR", "China", "Fabriqué en Chine", "31/01/2014")]
        [InlineData("en-US", "Atlantis", "Atlantis", "1/31/2014")]
        public void CountryOfOriginAndDateFollowTheUserLanguage(string culture, string coo, string shown, string date)
        {
            // Under fr-FR, China is shown localised, while the unknown name Atlantis is shown as
            // written. Wrapping the expected text in newlines makes the check match a whole row.
            var device = Phones.Device().Edit(Path.Combine("dpp", "coo.txt"), "China", coo);

            string screen;
            using (Phones.Culture(culture))
                screen = device.Run().Screen();

            Assert.Contains("\n" + shown + "\n", screen);
            Assert.Contains("Build Creation Date " + date, screen);
        }

        [Theory]
        [InlineData(null, null, "Max SAR ICNIRP: 0.98 W/kg in 10g tissue mass")]
        [InlineData("\"ShowSAR\"=dword:00000001", "\"ShowSAR\"=dword:00000002", null)]
        [InlineData("\"MaxSARIndia\"=\"1.12\"", "", null)]
        public void SarFromRegistryOnlyWithShowSarAndBothValues(string old, string replacement, string shown)
        {
            var device = Phones.Device();
            // Without sar.txt, SAR text can only come from registry values. With no edit, ICNIRP
            // 0.98 is shown. ShowSAR set to 2 hides every SAR line, and so does blanking
            // MaxSARIndia.
            File.Delete(Path.Combine(device, "dpp", "sar.txt"));
            // A null old value leaves the registry unchanged. The empty replacement in the third
            // case is not null, so Edit removes only that value's text and keeps the line.
            if (old != null)
                device.Edit("registry.reg", old, replacement);

            var screen = device.Run().Screen();

            // A null expected row means no text containing SAR may appear anywhere on the screen.
            if (shown == null)
                Assert.DoesNotContain("SAR", screen);
            else
                Assert.Contains(shown, screen);
        }

        [Theory]
        [InlineData("8.10.14157.0", "Denim")]
        [InlineData("8.10.12397.0", "Cyan")]
        [InlineData("8.10.11000.0", null)]
        [InlineData("10.0.10586.0", "Windows 10")]
        [InlineData(null, null)]
        public void AkMappingTableNamesTheColourScheme(string version, string name)
        {
            // A null version goes straight to the lookup, and both it and 8.10.11000.0 are
            // expected to give no mapping.
            var mapping = AkMappingTable.GetColorForAkVersion(version == null ? null : new Version(version));

            Assert.Equal(name, mapping == null ? null : mapping.Name);
        }
    }
}
