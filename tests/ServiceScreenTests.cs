/*
 * Drives the special reset page and the SIM field edit page through Phones.Run commands, then
 * inspects static state left behind: App.ViewModel, the Device.Uicc array and mvsim.mxl in
 * isolated storage. In classic mode the selected config's target is written to that file before a
 * reset is printed. New-target mode needs both SimWriterSupported=true and the targeting registry
 * key, and writes SIM fields instead. Because the tests read shared static state after Run, they
 * rely on the assembly-wide non-parallel setting.
 */
using System.Collections.Generic;
using System.IO;
using System.IO.IsolatedStorage;
using System.Linq;
using Regulatory;
using Stubs;
using Xunit;

namespace Tests
{
    public class ServiceScreenTests
    {
        const string Reset = "launch /SpecialPhoneReset.xaml";

        static string NewTargetDevice()
        {
            // SimWriterSupported is only the first condition for new-target mode; the second is
            // the registry key that WithoutNewTargetKeyASimWriterStaysInClassicMode removes.
            return Phones.Device().Edit("device.txt", "SimWriterSupported=false", "SimWriterSupported=true");
        }

        static string TargetFile()
        {
            // FileMode.Open throws if the run did not create the file, so each test that calls
            // this also proves the app wrote it.
            using (var file = IsolatedStorageFile.GetUserStoreForApplication().OpenFile("mvsim.mxl", FileMode.Open))
                return new StreamReader(file).ReadToEnd();
        }

        [Fact]
        public void ClassicResetWritesSelectedTargetAndAsksForReset()
        {
            // Selecting index 1 and then index 2 leaves only the third config on, so selection is
            // single. Its target 24412 ends up in the file, and the screen marks Operator C with
            // *.
            var output = Phones.Device().Run(Reset, "select listOfConfig 1", "select listOfConfig 2", "tap ResetButton");

            Assert.Equal(new[] { false, false, true }, App.ViewModel.CustomConfigInfoList.Select(c => c.IsOn));
            Assert.Equal("24412", TargetFile());
            Assert.Contains("reset: [Unknown]\n", output);
            Assert.Equal("page: /SpecialPhoneReset.xaml\nNumber of variants: 3\nOperator B\n  Operator A\n  Operator B\n* Operator C\n"
                + "[ResetButton: reset]\n[CancelButton: cancel]\n", output.Screen());
        }

        [Fact]
        public void ClassicResetWithNothingSelectedWritesEmptyTarget()
        {
            // Even with nothing selected, the reset still writes the file, but with empty content.
            var output = Phones.Device().Run(Reset, "tap ResetButton");

            Assert.Equal("", TargetFile());
            Assert.Contains("reset: [Unknown]\n", output);
        }

        [Fact]
        public void SimNotStartingWithTheCodeShowsNoConfigurations()
        {
            // With an IMSI not starting with the expected code, neither the variant count nor the
            // operator list is printed.
            var screen = Phones.Device().Edit("uicc.txt", "244070000000001", "310260000000001").Run(Reset).Screen();

            Assert.Equal("page: /SpecialPhoneReset.xaml\nOperator B\n[ResetButton: reset]\n[CancelButton: cancel]\n", screen);
        }

        [Fact]
        public void WithoutNewTargetKeyASimWriterStaysInClassicMode()
        {
            // Renaming the targeting key keeps classic mode: all three operators are listed and
            // there are no edit or save buttons.
            var screen = NewTargetDevice().Edit("registry.reg", "MVSIMTargetTargeting]", "Other]").Run(Reset).Screen();

            Assert.Contains("  Operator A\n  Operator B\n  Operator C\n[ResetButton: reset]\n", screen);
        }

        [Fact]
        public void NewTargetModeListsDecodedTargetsAndSaveWritesSim()
        {
            var output = NewTargetDevice().Run(Reset, "select listOfConfig 0", "tap SaveButton");

            // New-target mode lists only the configs that carry a target (A and C).
            // ConfigNewTargetValue keeps every line, while Save writes IMSI, SPN, PNN and GID1 and
            // leaves the backup IMSI in slot 4 untouched.
            Assert.Contains("  Operator A\n  Operator C\n[EditButton: edit]\n[SaveButton: save]\n", output.Screen());
            Assert.Equal("IMSI=24491-1,SPN=Operator A,PNN=Alpha,GID1=12FF\nsecond line", App.ViewModel.CustomConfigInfoList[0].ConfigNewTargetValue);
            Assert.Equal(new[] { "24491", "Operator A", "Alpha", "12FF", "244070000000001" }, Device.Uicc);
        }

        [Fact]
        public void NewTargetModeResetWritesSimFromMccMncThenResetsWithEmptyTarget()
        {
            // The card IMSI becomes 244990000000007 and the blank backup line gets
            // 244070000000001. Config 1 (MCC 244, MNC 12) replaces the first five digits, giving
            // 244120000000007. Its empty GID1 is stored as ffff, and the reset writes an empty
            // target.
            var output = NewTargetDevice().Edit("uicc.txt", "244070000000001", "244990000000007").Edit("uicc.txt", "\n\n", "\n244070000000001\n")
                .Run(Reset, "select listOfConfig 1", "tap ResetButton");

            Assert.Equal(new[] { "244120000000007", "Operator & C", "", "ffff", "244070000000001" }, Device.Uicc);
            Assert.Equal("", TargetFile());
            Assert.Contains("reset: [Unknown]\n", output);
        }

        [Fact]
        public void SaveWithNothingSelectedFailsAndWritesNothing()
        {
            // Saving with no selection reports failure and leaves the card's IMSI as loaded from
            // uicc.txt.
            var output = NewTargetDevice().Run(Reset, "tap SaveButton");

            Assert.Contains("message: Save SIM failed!\n", output);
            Assert.Equal("244070000000001", Device.Uicc[0]);
        }

        [Fact]
        public void EditPageSavesRestoresAndCancels()
        {
            // GID1 on the card is 12FFff, but the edit page shows 12. The commands save a new SPN,
            // reopen the page, restore defaults and then cancel twice. The first cancel returns to
            // the reset page and the second one terminates the app.
            var device = NewTargetDevice().Edit("uicc.txt", "12ffff", "12FFff");
            var output = device.Run(Reset, "tap EditButton", "type 1 New name", "tap SaveButton", "tap EditButton", "tap RestoreButton", "tap CancelButton", "tap CancelButton");

            Assert.Contains("page: /Regulatory;component/EditSIMFieldPage.xaml\nIMSI\n244070000000001\nSPN\nSample operator\nPNN\nSample network\nGID1\n12\nIMSI backup\n", output);
            Assert.Contains("SPN\nNew name\nPNN\nSample network\nGID1\n12\nIMSI backup\n244070000000001\n", output);
            Assert.Contains("page: /Regulatory;component/EditSIMFieldPage.xaml\nIMSI\n244070000000001\nSPN\nNOKIA\nPNN\nGID1\nIMSI backup\n244070000000001\n", output);
            // Restore writes to the card as well: the final card has the restored SPN, an empty
            // PNN and GID1 stored as ffff.
            Assert.Equal(new[] { "244070000000001", "NOKIA", "", "ffff", "244070000000001" }, Device.Uicc);
            Assert.EndsWith("page: /SpecialPhoneReset.xaml\nNumber of variants: 3\nOperator B\n  Operator A\n  Operator C\n[EditButton: edit]\n[SaveButton: save]\n[ResetButton: reset]\n[CancelButton: cancel]\napp: terminated\n", output);
            Assert.DoesNotContain("message:", output);
        }

        [Fact]
        public void EditPageWithoutSimSaysSoAndSavesNothing()
        {
            var device = Phones.Device();
            File.Delete(Path.Combine(device, "uicc.txt"));

            var output = device.Run("launch /EditSIMFieldPage.xaml", "type 0 123", "tap SaveButton");

            // Without uicc.txt, both opening the page and saving report a read failure, so the
            // split finds exactly two occurrences and Device.Uicc stays null.
            Assert.Equal(2, output.Split("message: SIM Reading failed!\n").Length - 1);
            Assert.Null(Device.Uicc);
        }

        [Theory]
        [InlineData("00FFff", "00", "")]
        [InlineData("ffff", "ffff", "")]
        [InlineData("0fff", "0f", "244990000000001")]
        public void EditSaveNormalisesGid1AndKeepsBackupRule(string typed, string written, string cardImsi)
        {
            // In the first two cases the backup line stays blank and is filled from the card's
            // IMSI on save. In the third case an existing backup 244070000000009 survives a
            // different card IMSI. GID1 is expected as 00FFff to 00, ffff kept, and 0fff to 0f.
            var device = NewTargetDevice().Edit("uicc.txt", "\n\n", "\n" + (cardImsi == "" ? "" : "244070000000009") + "\n");
            if (cardImsi != "")
                device.Edit("uicc.txt", "244070000000001", cardImsi);

            device.Run(Reset, "tap EditButton", "type 3 " + typed, "tap SaveButton");

            Assert.Equal(written, Device.Uicc[3]);
            Assert.Equal(cardImsi == "" ? "244070000000001" : "244070000000009", Device.Uicc[4]);
        }

        [Fact]
        public void TargetParsingReadsOnlyTheFirstLineAndSkipsPairsWithoutEquals()
        {
            // Run is only needed to create App.ViewModel before the handler is attached.
            Phones.Device().Run();
            var changed = new List<string>();
            App.ViewModel.PropertyChanged += (sender, e) => changed.Add(e.PropertyName);

            // Only the first line is parsed. The junk item has no equals sign and is skipped, "12
            // " is trimmed to 12, SPN=a=b yields a, and the IMSI on the second line is ignored, so
            // it stays empty.
            App.ViewModel.LoadSIMInfo("MCC=244,junk,MNC=12 ,SPN=a=b\nIMSI=1");

            Assert.Contains("SIMFieldInfo", changed);
            Assert.Equal(new[] { "244", "12", "a", "" }, new[] { App.ViewModel.SIMFieldInfo.ConfigMvSimMCC, App.ViewModel.SIMFieldInfo.ConfigMvSimMNC,
                App.ViewModel.SIMFieldInfo.ConfigMvSimSPN, App.ViewModel.SIMFieldInfo.ConfigMvSimIMSI });
        }

        [Fact]
        public void NewTargetValuesDecodeEntities()
        {
            // The registry value is decoded exactly once: &quot; and &apos; become quotes, and
            // &amp;lt; becomes &lt; rather than <.
            var device = NewTargetDevice().Edit("registry.reg", "SPN=Operator &amp; C", "SPN=&quot;C&apos;s&quot; &amp;lt;");

            device.Run(Reset);

            Assert.Equal("MCC=244,MNC=12,SPN=\"C's\" &lt;,GID1=", App.ViewModel.CustomConfigInfoList[1].ConfigNewTargetValue);
        }
    }
}
