/*
 * Code-behind for a reset page that decides at navigation whether the SIM counts as originally
 * NTN-coded, lists the registry customer configurations for such SIMs, and can write the chosen
 * configuration's SIM fields back to the card before a special phone reset. CheckNewTarget runs
 * first on each new navigation and sets isNewConfig plus the Edit/Save button visibility.
 * ShowConfigurations and DoReset both branch on isNewConfig. SaveCurrentSelectionToSIM builds a
 * five-slot UICC array from App.ViewModel.SIMFieldInfo. DoReset writes the active target to an
 * isolated-storage file on a thread-pool thread and passes that file's name to the runtime reset.
 */
using System;
using System.IO.IsolatedStorage;
using System.Linq;
using System.Windows.Controls;

namespace Regulatory
{
    public partial class SpecialPhoneReset : Microsoft.Phone.Controls.PhoneApplicationPage
    {
        /// <summary>
        /// Slot indexes into the string array exchanged with GetUiccInfo and SetUiccInfo;
        /// SaveCurrentSelectionToSIM always writes all five slots, with slot 4 holding a backup of
        /// the IMSI.
        /// </summary>
        private const int UiccInfoMvSimIMSI = 0;
        private const int UiccInfoMvSimSPN = 1;
        private const int UiccInfoMvSimPNN = 2;
        private const int UiccInfoMvSimGID1 = 3;
        private const int UiccInfoMvSimIMSIBackup = 4;
        private const string ConfigFileName = "mvsim.mxl";

        private readonly string MVSIM_TARGET_KEY = "Software\\OEM\\Nokia\\MultiVariant\\CustomerConfigurations\\MVSIMTarget";
        private readonly string MVSIM_NEW_TARGET_KEY = "Software\\OEM\\Nokia\\MultiVariant\\CustomerConfigurations\\MVSIMTargetTargeting";

        private readonly string CUSTOMER_CONFIGURATION_KEY = "Software\\OEM\\Nokia\\MultiVariant\\CustomerConfigurations";
        private static readonly string MULTIVARIANT_REG_KEY = "Software\\OEM\\Nokia\\MultiVariant";
        private static readonly string MVSIM_REG_VALUE = "MvSim";
        private static readonly string CVNUMBER_REG_VALUE = "NumberOfCustomerVariants";

        /// <summary>
        /// Prefix that CheckNewTarget and IsValidImsiForBackup test against the start of the SIM
        /// IMSI.
        /// </summary>
        private const string NTNCode = "24407";

        String securityKey = String.Empty;

        /// <summary>
        /// Set by CheckNewTarget: true when the new-target registry key exists and the SIM writer
        /// is supported, false on the read-only path; ShowConfigurations and DoReset read it
        /// afterwards.
        /// </summary>
        bool isNewConfig = false;

        // Constructor
        public SpecialPhoneReset()
        {
            InitializeComponent();

            DataContext = App.ViewModel;
        }

        private void ResetButtonClick(object sender, System.Windows.RoutedEventArgs e)
        {
            resetting.Visibility = System.Windows.Visibility.Visible;

            // A selection with a non-empty ConfigNewTargetValue is written to the SIM first; if
            // that write fails, the reset does not run.
            if (listOfConfig.SelectedItem is CustomConfigurationListItem &&
                !String.IsNullOrEmpty((listOfConfig.SelectedItem as CustomConfigurationListItem).ConfigNewTargetValue))
            {
                bool result = SaveCurrentSelectionToSIM();
                if (false == result)
                {
                    App.ViewModel.DisplayMessageBox("Save SIM failed!");
                    return;
                }
            }

            DoReset();
        }

        private void EditButtonClick(object sender, System.Windows.RoutedEventArgs e)
        {
            App.ViewModel.SIMFieldInfo = null;
            App.RootFrame.Navigate(new System.Uri("/Regulatory;component/EditSIMFieldPage.xaml", UriKind.Relative));
        }

        private void SaveButtonClick(object sender, System.Windows.RoutedEventArgs e)
        {
            bool result = SaveCurrentSelectionToSIM();
            if (result)
            {
                // Clearing the selection fires listOfConfig_SelectionChanged, which flips the view
                // model's selected/not-selected flags back.
                listOfConfig.SelectedIndex = -1;
            }
            else
            {
                App.ViewModel.DisplayMessageBox("Save SIM failed!");
            }
        }

        private void DoReset()
        {
            // Runs off the UI thread; any exception inside ends the attempt without a message, and
            // the page stays in its resetting state.
            Windows.System.Threading.ThreadPool.RunAsync(IAsyncAction =>
                {
                    try
                    {
                        NrsRuntime.CNrsRuntime nrsRuntime = new NrsRuntime.CNrsRuntime();
                        string configFileName = string.Empty;

                        // In new-config mode, no list item is consulted, so the file written below
                        // is always empty.
                        if (!isNewConfig)
                        {
                            if (App.ViewModel.CustomConfigInfoList != null && App.ViewModel.CustomConfigInfoList.Count > 0)
                            {
                                foreach (CustomConfigurationListItem lvi in App.ViewModel.CustomConfigInfoList)
                                {
                                    if (lvi.IsOn)
                                    {
                                        // Uses the first item whose IsOn is set; WriteToFileMVSIM
                                        // returns the stream name even for an empty value, so the
                                        // fallback below does not replace it.
                                        configFileName = WriteToFileMVSIM(lvi.ConfigTargetValue);
                                        break;
                                    }
                                }
                            }
                        }

                        // Reached when isNewConfig is true or no item is on; an empty file is
                        // still written so the reset always gets a file name.
                        if (string.IsNullOrEmpty(configFileName))
                        {
                            configFileName = WriteToFileMVSIM(string.Empty);
                        }

                        nrsRuntime.SpecialPhoneReset(configFileName);
                    }
                    catch (Exception)
                    {
                    }
                }
            );
        }

        private bool SaveCurrentSelectionToSIM()
        {
            bool isSucceed = false;

            if (!(listOfConfig.SelectedItem is CustomConfigurationListItem))
            {
                return isSucceed;
            }

            // The fields read below come from App.ViewModel.SIMFieldInfo, which this code reads
            // only after LoadSIMInfo has been given the selected ConfigNewTargetValue.
            App.ViewModel.LoadSIMInfo((listOfConfig.SelectedItem as CustomConfigurationListItem).ConfigNewTargetValue);

            NrsRuntime.CNrsRuntime NrsRuntime = new NrsRuntime.CNrsRuntime();

            if (null == NrsRuntime)
            {
                return isSucceed;
            }

            string[] simlData = new string[] { "" };
            bool bCardChanged = false;

            // The current card contents are read first: if this read fails, nothing is written and
            // false is returned.
            isSucceed = NrsRuntime.GetUiccInfo(ref simlData, ref bCardChanged);

            if (isSucceed)
            {
                // Adjust the length of array
                string[] newSimData = new string[5] { string.Empty, string.Empty, string.Empty, string.Empty, string.Empty };

                // IMSI priority: an explicit IMSI wins (text before the first '-', e.g.
                // "12345-6789" gives "12345"); otherwise MCC and MNC must both be set; with
                // neither, the IMSI slot stays empty.
                if (!string.IsNullOrEmpty(App.ViewModel.SIMFieldInfo.ConfigMvSimIMSI))
                {
                    string[] mccMnc = App.ViewModel.SIMFieldInfo.ConfigMvSimIMSI.Split('-');
                    // If the text starts with '-', the first part is empty and the whole string is
                    // kept unchanged.
                    if (mccMnc.Count() > 0 && !String.IsNullOrEmpty(mccMnc[0]))
                    {
                        newSimData[UiccInfoMvSimIMSI] = mccMnc[0];
                    }
                    else
                    {
                        newSimData[UiccInfoMvSimIMSI] = App.ViewModel.SIMFieldInfo.ConfigMvSimIMSI;
                    }
                }
                else if (!string.IsNullOrEmpty(App.ViewModel.SIMFieldInfo.ConfigMvSimMCC) && !string.IsNullOrEmpty(App.ViewModel.SIMFieldInfo.ConfigMvSimMNC))
                {
                    if (isSucceed && null != simlData && simlData.Count() > 0 && !string.IsNullOrEmpty(simlData[UiccInfoMvSimIMSI]))
                    {
                        // Overwrites the leading digits of the card's current IMSI: MCC "123", MNC
                        // "45" and IMSI "999881234567890" give "12345" plus "1234567890", which is
                        // "123451234567890".
                        newSimData[UiccInfoMvSimIMSI] = App.ViewModel.SIMFieldInfo.ConfigMvSimMCC + App.ViewModel.SIMFieldInfo.ConfigMvSimMNC + simlData[UiccInfoMvSimIMSI].Substring(App.ViewModel.SIMFieldInfo.ConfigMvSimMCC.Length + App.ViewModel.SIMFieldInfo.ConfigMvSimMNC.Length);
                    }
                    else
                    {
                        // With no IMSI on the card, only MCC and MNC are written.
                        newSimData[UiccInfoMvSimIMSI] = App.ViewModel.SIMFieldInfo.ConfigMvSimMCC + App.ViewModel.SIMFieldInfo.ConfigMvSimMNC;
                    }
                }

                newSimData[UiccInfoMvSimSPN] = App.ViewModel.SIMFieldInfo.ConfigMvSimSPN;
                newSimData[UiccInfoMvSimPNN] = App.ViewModel.SIMFieldInfo.ConfigMvSimPNN;
                newSimData[UiccInfoMvSimGID1] = App.ViewModel.SIMFieldInfo.ConfigMvSimGID1;

                // An empty GID1 is replaced by "ffff".
                if (string.IsNullOrEmpty(newSimData[UiccInfoMvSimGID1]))
                {
                    newSimData[UiccInfoMvSimGID1] = "ffff";
                }

                // Save all but IMSI four to five
                if (null != simlData && simlData.Count() == 5)
                {
                    var imsi = simlData[UiccInfoMvSimIMSI];
                    // The current IMSI is copied into the backup slot only when the card returned
                    // all five slots, its backup slot is empty, and the IMSI has the NTN prefix;
                    // otherwise the backup slot is sent as an empty string.
                    if (string.IsNullOrEmpty(simlData[UiccInfoMvSimIMSIBackup]) &&
                        IsValidImsiForBackup(imsi))
                    {
                        newSimData[UiccInfoMvSimIMSIBackup] = imsi;
                    }
                }

                // The second argument is passed as false, and the result of this write becomes the
                // method's result.
                isSucceed = NrsRuntime.SetUiccInfo(newSimData, false);
            }
            return isSucceed;
        }

        // load the SIM information when navigate to the current page
        protected override void OnNavigatedTo(System.Windows.Navigation.NavigationEventArgs e)
        {
            // CheckNewTarget must run before ShowConfigurations because it sets isNewConfig, which
            // ShowConfigurations reads.
            if (e.NavigationMode == System.Windows.Navigation.NavigationMode.New)
            {
                bool isOriginallyNtnSim = false;
                bool isDisplayListOfConfig = CheckNewTarget(out isOriginallyNtnSim);
                CheckActiveSimulatedTarget();
                if (isDisplayListOfConfig)
                {
                    ShowConfigurations(isOriginallyNtnSim);
                }
            }
            else if (e.NavigationMode == System.Windows.Navigation.NavigationMode.Back)
            {
                // Returning to the page clears the SIM field data so that the next save reloads it
                // through LoadSIMInfo.
                App.ViewModel.SIMFieldInfo = null;
            }

            base.OnNavigatedTo(e);

            App.CurrentScreen = "SpecialPhoneResetPage";

            // Clear pagestate 
            while (this.NavigationService.CanGoBack)
            {
                this.NavigationService.RemoveBackEntry();
            }
        }

        private void CancelButtonClick(object sender, System.Windows.RoutedEventArgs e)
        {
            System.Windows.Application.Current.Terminate();
        }

        private void LayoutRoot_SizeChanged(object sender, System.Windows.SizeChangedEventArgs e)
        {            
            // Each button gets half the layout width minus its own horizontal margins: for
            // example, a width of 480 with 12 + 12 margins gives 240 − 24 = 216.
            ResetButton.Width = LayoutRoot.ActualWidth / 2 - ResetButton.Margin.Left - ResetButton.Margin.Right;
            CancelButton.Width = LayoutRoot.ActualWidth / 2 - CancelButton.Margin.Left - CancelButton.Margin.Right;
        }

        private void listOfConfig_SelectionChanged(object sender, System.Windows.Controls.SelectionChangedEventArgs e)
        {
            // The two view-model flags are always set as opposites.
            if (listOfConfig.SelectedItem == null)
            {
                App.ViewModel.ConfigItemSelected = false;
                App.ViewModel.ConfigNoItemSelected = true;
            }
            else
            {
                App.ViewModel.ConfigItemSelected = true;
                App.ViewModel.ConfigNoItemSelected = false;
            }
        }

        // load the available configurations into the configuration list
        private void ShowConfigurations(bool isOriginallyNtnSim)
        {
            try
            {
                NrsRuntime.CNrsRuntime NrsRuntime = new NrsRuntime.CNrsRuntime();

                int numberOfConfig = 0;
                // The count defaults to 0 when the DWORD value is missing.
                if (NrsRuntime.FindRegDwordValue(MULTIVARIANT_REG_KEY, CVNUMBER_REG_VALUE))
                {
                    numberOfConfig = (int)NrsRuntime.GetRegDwordValue(MULTIVARIANT_REG_KEY, CVNUMBER_REG_VALUE);
                }
                NumberOfVariantsText.Text = string.Format("Number of variants: {0}", numberOfConfig);

                // Available Configurations are under key: Software\OEM\Nokia\MultiVariant\CustomerConfigurations
                // There may be non-target-related values in this key as a Variant situation
                // Some configuration has target value as 0, which also means no Target
                // The StringPath may be null
                if (isOriginallyNtnSim)
                {
                    this.optionalText.Visibility = System.Windows.Visibility.Visible;

                    bool isCustomConfigurationsSucceed = false;

                    string[] customConfigurationNames = { string.Empty };
                    string[] customConfigurationPaths = { string.Empty };
                    string[] targetConfigurationNames = { string.Empty };
                    string[] targetConfigurationValues = { string.Empty };
                    string[] newTargetConfigurationNames = { string.Empty };
                    string[] newTargetConfigurationValues = { string.Empty };

                    // Add New Config feature
                    if (this.isNewConfig)
                    {
                        // The new target configurations are under another reg key MVSIM_NEW_TARGET_KEY
                        isCustomConfigurationsSucceed = NrsRuntime.GetRegStringValues(MVSIM_NEW_TARGET_KEY, ref newTargetConfigurationNames, ref newTargetConfigurationValues);

                        // In new-config mode, nothing is bound unless the new-target values are
                        // read first.
                        if (isCustomConfigurationsSucceed)
                        {
                            isCustomConfigurationsSucceed = NrsRuntime.GetRegStringValues(CUSTOMER_CONFIGURATION_KEY, ref customConfigurationNames, ref customConfigurationPaths);

                            // Get configs with value which eaquals to corresponding path
                            if (isCustomConfigurationsSucceed && customConfigurationNames.Count() == customConfigurationPaths.Count())
                            {
                                // If the name and path counts differ, this read is skipped, the
                                // flag stays true, and the target arrays go on as their single
                                // empty-string placeholders.
                                isCustomConfigurationsSucceed = NrsRuntime.GetRegStringValues(MVSIM_TARGET_KEY, ref targetConfigurationNames, ref targetConfigurationValues);
                            }

                            if (isCustomConfigurationsSucceed)
                            {
                                App.ViewModel.LoadCustomConfigInfoList(customConfigurationNames.ToList(), customConfigurationPaths.ToList(), targetConfigurationNames.ToList(), targetConfigurationValues.ToList(), newTargetConfigurationNames.ToList(), newTargetConfigurationValues.ToList(), isNewConfig);
                            }
                            else
                            {
                                // If the customer or target read fails, the list is still loaded,
                                // but with null target lists.
                                App.ViewModel.LoadCustomConfigInfoList(customConfigurationNames.ToList(), customConfigurationPaths.ToList(), null, null, newTargetConfigurationNames.ToList(), newTargetConfigurationValues.ToList(), isNewConfig);
                            }

                            this.listOfConfig.ItemsSource = App.ViewModel.CustomConfigInfoList;
                        }
                    }
                    else
                    {
                        isCustomConfigurationsSucceed = NrsRuntime.GetRegStringValues(CUSTOMER_CONFIGURATION_KEY, ref customConfigurationNames, ref customConfigurationPaths);

                        // Get configs with value which eaquals to corresponding path
                        if (isCustomConfigurationsSucceed && customConfigurationNames.Count() == customConfigurationPaths.Count())
                        {
                            isCustomConfigurationsSucceed = NrsRuntime.GetRegStringValues(MVSIM_TARGET_KEY, ref targetConfigurationNames, ref targetConfigurationValues);

                            if (isCustomConfigurationsSucceed)
                            {
                                App.ViewModel.LoadCustomConfigInfoList(customConfigurationNames.ToList(), customConfigurationPaths.ToList(), targetConfigurationNames.ToList(), targetConfigurationValues.ToList(), newTargetConfigurationNames.ToList(), newTargetConfigurationValues.ToList(), isNewConfig);

                                this.listOfConfig.ItemsSource = App.ViewModel.CustomConfigInfoList;
                            }
                        }
                    }
                }
            }
            catch (System.Exception)
            {
            }
        }

        private void CheckActiveSimulatedTarget()
        {
            NrsRuntime.CNrsRuntime NrsRuntime = new NrsRuntime.CNrsRuntime();

            if (NrsRuntime.FindRegStringValue(MULTIVARIANT_REG_KEY, MVSIM_REG_VALUE))
            {
                string currentConfigTarger = NrsRuntime.GetRegStringValue(MULTIVARIANT_REG_KEY, MVSIM_REG_VALUE);

                // The current target is shown only when the MvSim value exists and is not empty;
                // otherwise it stays hidden.
                if (!string.IsNullOrEmpty(currentConfigTarger))
                {
                    this.currentConfig.Text = currentConfigTarger;
                    this.activedTarget.Visibility = System.Windows.Visibility.Visible;
                }
            }
        }

        /// <summary>
        /// Returns whether the configuration list should be shown, sets isOriginallyNtnSim, and
        /// chooses the mode: without the new-target key or SIM writer support, it uses the plain
        /// IMSI read with Edit/Save hidden; otherwise it reads the UICC slots with Edit/Save shown.
        /// </summary>
        private bool CheckNewTarget(out bool isOriginallyNtnSim)
        {
            NrsRuntime.CNrsRuntime NrsRuntime = new NrsRuntime.CNrsRuntime();

            isOriginallyNtnSim = false;

            if (null != NrsRuntime)
            {
                if (!NrsRuntime.RegKeyExists(MVSIM_NEW_TARGET_KEY) || !NrsRuntime.IsSimWriterSupported())
                {
                    string simImsi = NrsRuntime.ReadSIMInformation();
                    // The IMSI read here is tested without trimming, and it must begin with the
                    // NTN prefix at index 0.
                    isOriginallyNtnSim = (simImsi.IndexOf(NTNCode) == 0);
                    if (isOriginallyNtnSim)
                    {
                        this.isNewConfig = false;
                        this.EditButton.Visibility = System.Windows.Visibility.Collapsed;
                        this.SaveButton.Visibility = System.Windows.Visibility.Collapsed;
                        return true;
                    }
                    else
                    {
                        return false;
                    }
                }
                else
                {
                    string[] simlData = new string[] { "" };
                    bool bCardChanged = false;

                    bool IsSuccessful = NrsRuntime.GetUiccInfo(ref simlData, ref bCardChanged);

                    if (IsSuccessful && null != simlData)
                    {
                        // Use backup nsp data if it is valid
                        int index = 0;
                        // A non-blank backup IMSI takes priority over the live one; with no
                        // backup, a blank live IMSI returns false straight away.
                        if (simlData.Count() == 5 && simlData[UiccInfoMvSimIMSIBackup].Trim().Length > 0)
                        {
                            index = UiccInfoMvSimIMSIBackup;
                        }
                        else if (simlData[UiccInfoMvSimIMSI].Trim().Length == 0)
                        {
                            return false;
                        }
                        
                        var imsi = simlData[index];

                        // This check trims the chosen IMSI before testing the prefix.
                        isOriginallyNtnSim = imsi.Trim().StartsWith(NTNCode);
                        if (isOriginallyNtnSim)
                        {
                            this.isNewConfig = true;
                            this.EditButton.Visibility = System.Windows.Visibility.Visible;
                            this.SaveButton.Visibility = System.Windows.Visibility.Visible;
                            return true;
                        }
                    }
                }
            }

            // Also reached when the UICC read fails or the IMSI lacks the prefix, so the list is
            // then not shown.
            return false;
        }

        private string WriteToFileMVSIM(string keyValue)
        {
            string result = string.Empty;
            IsolatedStorageFile fileStore = IsolatedStorageFile.GetUserStoreForApplication();

            // FileMode.Create replaces any earlier contents, so the file holds only this call's
            // value.
            using (IsolatedStorageFileStream istream = new IsolatedStorageFileStream(ConfigFileName, System.IO.FileMode.Create, fileStore))
            {
                using (System.IO.StreamWriter writer = new System.IO.StreamWriter(istream))
                {
                    writer.Write(keyValue);
                    // The name is taken while the writer is still open and is returned even when
                    // the written value is empty.
                    result = istream.Name;
                }

                istream.Close();
            }

            return result;
        }

        private bool IsValidImsiForBackup(string imsi)
        {
            return imsi.StartsWith(NTNCode);
        }
    }
}
