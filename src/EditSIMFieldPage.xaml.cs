/*
 * Lets the user edit SIM fields held in App.ViewModel.SIMFieldInfo and write them back through
 * CNrsRuntime. Each handler reads the card with GetUiccInfo into an array whose five slots are
 * IMSI, SPN, PNN, GID1 and IMSI backup. Loading fills the view model from that array; Save writes
 * the edited values with SetUiccInfo, and Restore writes the card's backup IMSI with fixed SPN,
 * PNN and GID1 values. GID1 is shown without trailing "ff" pairs and written as "ffff" when left
 * empty. Failures are reported with a message box through the view model.
 */
using System;
using System.Windows;
using System.Windows.Navigation;
using Microsoft.Phone.Controls;
using Microsoft.Phone.Shell;
using NrsRuntime;
using System.Linq;

namespace Regulatory
{
    public partial class EditSIMFieldPage : PhoneApplicationPage 
    {
        /// <summary>
        /// Prefix an IMSI must begin with before Save copies it into the backup slot; see
        /// IsValidImsiForBackup.
        /// </summary>
        private const string NtnMccMnc = "24407";
        /// <summary>
        /// Slot indices shared by the array read from GetUiccInfo and the array passed to
        /// SetUiccInfo, so both must keep the same five-slot order.
        /// </summary>
        private const int UiccInfoMvSimIMSI = 0;
        private const int UiccInfoMvSimSPN = 1;
        private const int UiccInfoMvSimPNN = 2;
        private const int UiccInfoMvSimGID1 = 3;
        private const int UiccInfoMvSimIMSIBackup = 4;

 

        public EditSIMFieldPage()
        {
            this.InitializeComponent();
            // Binding to the shared view model means the page shows the SIMInfo that
            // LayoutRootLoaded stores and the buttons edit.
            this.DataContext = App.ViewModel;
        }

        /// <summary>
        /// The card is read again before writing, both to confirm it is reachable and to learn
        /// whether it already holds a backup IMSI.
        /// </summary>
        private void SaveButtonClick(object sender, RoutedEventArgs e)
        {
            bool lSucceeded = false;
            bool lBlacklisted = false;
            CNrsRuntime lNrsRuntime = new CNrsRuntime();
 
            if (lNrsRuntime != null && App.ViewModel.SIMFieldInfo != null)
            {
                // The array is passed by ref; the Count() == 5 checks below are how the code tells
                // that a full set of slots came back.
                string[] lImsiInfo = { "" };

                lSucceeded = lNrsRuntime.GetUiccInfo(ref lImsiInfo, ref lBlacklisted);

                if (lSucceeded)
                {
                    string[] lTreatmentCodes = new string[] { string.Empty, string.Empty, string.Empty, string.Empty, string.Empty };

                    lTreatmentCodes[UiccInfoMvSimIMSI] = App.ViewModel.SIMFieldInfo.ConfigMvSimIMSI;
                    lTreatmentCodes[UiccInfoMvSimSPN] = App.ViewModel.SIMFieldInfo.ConfigMvSimSPN;
                    lTreatmentCodes[UiccInfoMvSimPNN] = App.ViewModel.SIMFieldInfo.ConfigMvSimPNN;
                    // GID1 is normalised again here because the user may have typed trailing
                    // pairs: "12FFFF" becomes "12". If nothing is left, as with "ffff", it is
                    // written as "ffff" instead of an empty string.
                    lTreatmentCodes[UiccInfoMvSimGID1] = ValidateConfigMvSimGID1(App.ViewModel.SIMFieldInfo.ConfigMvSimGID1);

                    if(string.IsNullOrEmpty(lTreatmentCodes[UiccInfoMvSimGID1]))
                    {
                        lTreatmentCodes[UiccInfoMvSimGID1] = "ffff";
                    }

                    if (lImsiInfo != null && lImsiInfo.Count() == 5)
                    {
                        string IMSI = lImsiInfo[UiccInfoMvSimIMSI];
                        // Slot 4 is filled only when the card reports no backup and the current
                        // IMSI starts with NtnMccMnc, so this method never puts a new value over
                        // an existing backup.
                        if (string.IsNullOrEmpty(lImsiInfo[UiccInfoMvSimIMSIBackup]) && IsValidImsiForBackup(IMSI))
                        {
                            lTreatmentCodes[UiccInfoMvSimIMSIBackup] = IMSI;
                        }
                    }

                    // Save passes false as the second argument, whereas Restore passes the
                    // blacklisted flag it read from the card.
                    lSucceeded = lNrsRuntime.SetUiccInfo(lTreatmentCodes, false);

                    // Shown only once written; an empty slot keeps the card's backup, so the shown
                    // one stays.
                    if (lSucceeded && !string.IsNullOrEmpty(lTreatmentCodes[UiccInfoMvSimIMSIBackup]))
                        App.ViewModel.SIMFieldInfo.ConfigMvSimImsiBackup = lTreatmentCodes[UiccInfoMvSimIMSIBackup];

                    if (!lSucceeded)
                    {
                        App.ViewModel.DisplayMessageBox("Save SIM failed!");
                    }
                }
                else
                {
                    App.ViewModel.DisplayMessageBox("SIM Reading failed!");
                }
            }

            // Navigation back happens only on success, leaving the user on the page after a
            // failure message.
            if (lSucceeded)
            {
                if (this.NavigationService.CanGoBack)
                {
                    this.NavigationService.GoBack();
                }
            }
        }

        /// <summary>
        /// Restore needs a backup IMSI on the card; when the read succeeds but no backup or no full
        /// array is returned, nothing is written and no message is shown.
        /// </summary>
        private void RestoreButtonClick(object sender, RoutedEventArgs e)
        {
            bool lSucceeded = false;
            bool lBlacklisted = false;
            CNrsRuntime lNrsRuntime = new CNrsRuntime();

            if (lNrsRuntime != null)
            {
                string[] lTreatmentCodes = { string.Empty, string.Empty, string.Empty, string.Empty, string.Empty };
                string[] lImsiInfo = { "" };

                lSucceeded = lNrsRuntime.GetUiccInfo(ref lImsiInfo, ref lBlacklisted);
                if (lSucceeded)
                {
                    if (lImsiInfo != null && lImsiInfo.Count() == 5)
                    {
                        if (!string.IsNullOrEmpty(lImsiInfo[UiccInfoMvSimIMSIBackup]))
                        {
                            // The backup IMSI becomes the active IMSI, with a fixed SPN string, an
                            // empty PNN and GID1 "ffff".
                            lTreatmentCodes[UiccInfoMvSimIMSI] = lImsiInfo[UiccInfoMvSimIMSIBackup];
                            lTreatmentCodes[UiccInfoMvSimSPN] = @"NOKIA";
                            lTreatmentCodes[UiccInfoMvSimPNN] = "";
                            lTreatmentCodes[UiccInfoMvSimGID1] = "ffff";

                            lSucceeded = lNrsRuntime.SetUiccInfo(lTreatmentCodes, lBlacklisted);

                            // The view model is updated only after the write succeeds; GID1 "ffff"
                            // is normalised to "" for display, and the backup field shows the
                            // restored IMSI, which equals the card's backup.
                            if (lSucceeded && App.ViewModel.SIMFieldInfo != null)
                            {
                                App.ViewModel.SIMFieldInfo.ConfigMvSimIMSI = lTreatmentCodes[UiccInfoMvSimIMSI];
                                App.ViewModel.SIMFieldInfo.ConfigMvSimSPN = lTreatmentCodes[UiccInfoMvSimSPN];
                                App.ViewModel.SIMFieldInfo.ConfigMvSimPNN = lTreatmentCodes[UiccInfoMvSimPNN];
                                App.ViewModel.SIMFieldInfo.ConfigMvSimGID1 = ValidateConfigMvSimGID1(lTreatmentCodes[UiccInfoMvSimGID1]);
                                App.ViewModel.SIMFieldInfo.ConfigMvSimImsiBackup = lTreatmentCodes[UiccInfoMvSimIMSI];
                            }
                        }
                    }
                }

                if (!lSucceeded)
                {
                    App.ViewModel.DisplayMessageBox("Restore SIM failed!");
                }
            }
        }

        private void CancelButtonClick(object sender, RoutedEventArgs e)
        {
            if (this.NavigationService.CanGoBack)
            {
                this.NavigationService.GoBack();
            }
        }

        /// <summary>
        /// Runs each time the layout loads and replaces SIMFieldInfo with a fresh SIMInfo,
        /// discarding any unsaved edits; when the read fails, all fields are set empty and a
        /// message is shown.
        /// </summary>
        private void LayoutRootLoaded(object sender, RoutedEventArgs e)
        {
            bool lBlacklisted = false;
            CNrsRuntime lNrsRuntime = new CNrsRuntime();

            if (lNrsRuntime != null)
            {
                string[] lImsiInfo = { "" };

                if (lNrsRuntime.GetUiccInfo(ref lImsiInfo, ref lBlacklisted) && lImsiInfo != null)
                {
                    App.ViewModel.SIMFieldInfo = new SIMInfo
                                                    {
                                                        ConfigMvSimIMSI = lImsiInfo[UiccInfoMvSimIMSI],
                                                        ConfigMvSimSPN = lImsiInfo[UiccInfoMvSimSPN],
                                                        ConfigMvSimPNN = lImsiInfo[UiccInfoMvSimPNN],
                                                        ConfigMvSimGID1 = ValidateConfigMvSimGID1(lImsiInfo[UiccInfoMvSimGID1]),
                                                    };
                    // The backup field is filled only when all five slots came back; otherwise it
                    // is left unset here.
                    if (lImsiInfo.Count() == 5)
                        App.ViewModel.SIMFieldInfo.ConfigMvSimImsiBackup = lImsiInfo[UiccInfoMvSimIMSIBackup];
                }
                else
                {
                    App.ViewModel.SIMFieldInfo = new SIMInfo
                    {
                        ConfigMvSimIMSI = string.Empty,
                        ConfigMvSimSPN = string.Empty,
                        ConfigMvSimPNN = string.Empty,
                        ConfigMvSimGID1 = string.Empty,
                    };
                    App.ViewModel.DisplayMessageBox("SIM Reading failed!");
                }
            }
        }

        /// <summary>
        /// Lowercases, then removes trailing "ff" pairs one at a time: "01FFFF" becomes "01ffff",
        /// then "01ff", then "01"; "ffff" becomes ""; "0fff" becomes "0f".
        /// </summary>
        private string ValidateConfigMvSimGID1(string configMvSimGID1)
        {
            var lConfigMvSimGID1 = configMvSimGID1.ToLower();

            while (lConfigMvSimGID1.EndsWith("ff"))
            {
                lConfigMvSimGID1 = lConfigMvSimGID1.Remove(lConfigMvSimGID1.Length - 2);
            }

            return lConfigMvSimGID1;
        }

        /// <summary>
        /// True when imsi begins with NtnMccMnc; Save uses this to decide whether the current IMSI
        /// may be copied into the empty backup slot.
        /// </summary>
        private bool IsValidImsiForBackup(string imsi)
        {
            return imsi.StartsWith(NtnMccMnc);
        }
    }
}
