/*
 * A view model for a regulatory and device information page that gathers values from the device
 * registry through CNrsRuntime, from small files placed in the application's isolated storage, and
 * from the app manifest. It turns them into display strings, lists, brushes and Visibility values
 * for data binding. Each Load method rebuilds one backing field from scratch and then raises
 * PropertyChanged for the list and its visibility, so views refresh only after the Load call
 * returns. The release-info getters hold no state: they query the registry again on every read.
 * All change notifications go through NotifyPropertyChanged.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.IO.IsolatedStorage;
using System.Linq;
using System.Text;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Ink;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Animation;
using System.Windows.Media.Imaging;
using System.Collections.ObjectModel;
using System.Reflection;
using System.Text.RegularExpressions;
using System.Xml;
using NrsRuntime;
using Nokia.SimUnlock;
using Nokia.NPS;

namespace Regulatory
{
    /// <summary>
    /// Implements INotifyPropertyChanged so that bindings refresh when a Load method finishes.
    /// There is no constructor, so every list stays null, and every list visibility stays
    /// Collapsed, until its Load method is called.
    /// </summary>
    public class NrsViewModel : INotifyPropertyChanged
    {
#region Common Constants

        /// <summary>
        /// File names passed to LoadDPPFile, which fetches them into isolated storage through
        /// CNrsRuntime when they are missing.
        /// </summary>
        private const string CooFileName = "coo.txt";
        private const string SarFileName = "sar.txt";
        /// <summary>
        /// Upper limit in bytes on what ReadDPPFile reads from a file. Anything past 4096 bytes is
        /// ignored.
        /// </summary>
        private const long MaxLengthDppFile = 4096;

        /// <summary>
        /// Registry key that holds the release string, its hex colour and several build
        /// identifiers. LoadIdList reads most of its rows from this key.
        /// </summary>
        private const string ReleaseInfoKey = @"Software\OEM\Nokia\Variant";
        private const string ReleaseInfoValue = @"swid";
        private const string ReleaseInfoColor = @"swid_hex";

        /// <summary>
        /// SAR registry key. LoadSARInfo falls back to it when no SAR file can be loaded, and
        /// always reads its ShowSAR DWORD.
        /// </summary>
        private const string RegistryKeyNokiaSar = @"Software\OEM\Nokia\SAR";
        private const string ValueDwordShowsar = "ShowSAR";
        private const string ValueStrMaxsaricnirp = "MaxSARICNIRP";
        private const string ValueStrMaxsarindia = "MaxSARIndia";

        /// <summary>
        /// Device targeting key. It holds the preview flag and the hardware and firmware values,
        /// and serves as the alternate key for two ID rows.
        /// </summary>
        private const string DeviceManufacturerNameAltKey = @"System\Platform\DeviceTargetingInfo";

        private const string DevOsPreviewEnableValue = @"DevOSPreviewEnable";

        private const string PhoneHardwareVariant = "PhoneHardwareVariant";
        private const string PhoneFirmwareRevision = "PhoneFirmwareRevision";
#endregion

#region View Properties
#region [Release information]

        public Visibility ReleaseInfoVisibility
        {
            get
            {
                // On OS major version 10 or later the section is always shown. On older versions
                // it is shown only when the release string in the registry is present and not
                // blank after trimming.
                bool showReleaseInfo = true;
                var currentAkVersion = System.Environment.OSVersion.Version;
                if (currentAkVersion.Major >= 10)
                {
                    showReleaseInfo = true;
                }
                else
                {
                    CNrsRuntime nrt = new CNrsRuntime();
                    string value = string.Empty;
                    if (nrt.FindRegStringValue(ReleaseInfoKey, ReleaseInfoValue))
                        value = nrt.GetRegStringValue(ReleaseInfoKey, ReleaseInfoValue).Trim();

                    showReleaseInfo = (!string.IsNullOrWhiteSpace(value)) ? true : false;
                }
                return (showReleaseInfo ? Visibility.Visible : Visibility.Collapsed);
            }
        }

        public Visibility SoftwareReleaseInfoVisibility
        {
            get
            {
                // Collapsed when ReleaseInfoTextValue is empty. This happens when no release
                // string is found and none of the overrides in that getter supply one.
                return (string.IsNullOrWhiteSpace(ReleaseInfoTextValue.ToString()) ? Visibility.Collapsed : Visibility.Visible);
            }
        }   

        public SolidColorBrush ReleaseInfoHeaderBrush
        {
            get
            {
                // The header grey depends on the theme: 0x66 (102) on the light theme and 0x99
                // (153) on the dark theme. Alpha is fixed at 0xFF.
                var grey = (byte)(UsesLightTheme ? 0x66 : 0x99);
                return new SolidColorBrush(Color.FromArgb(0xFF, grey, grey, grey));
            }
        }

#region [DisplayMessageBox]
        public void DisplayMessageBox(string bodyText)
        {
            MessageBox.Show(bodyText);
        }
#endregion

        /// <summary>
        /// Turns a "#RRGGBB" string into an opaque Color, or returns null for blank or malformed
        /// input. For example, "#1A2B3C" gives r=26, g=43, b=60 and alpha 255.
        /// </summary>
        private Color? ColorFromHex(string hexColor)
        {
            if (string.IsNullOrWhiteSpace(hexColor))
                return null;

            // The pattern allows exactly '#' followed by six hex digits. Shorthand "#ABC" and
            // eight-digit ARGB forms do not match and return null.
            var regex = new System.Text.RegularExpressions.Regex(@"^[#][0-9A-Fa-f]{6}$");
            if (regex.IsMatch(hexColor.Trim()))
            {
                // Each pair of characters after '#' is parsed as one hex byte. Characters 1–2 give
                // red, 3–4 green and 5–6 blue.
                var r = byte.Parse(hexColor.Substring(1, 2), System.Globalization.NumberStyles.AllowLeadingWhite | System.Globalization.NumberStyles.AllowTrailingWhite | System.Globalization.NumberStyles.AllowHexSpecifier);
                var g = byte.Parse(hexColor.Substring(3, 2), System.Globalization.NumberStyles.AllowLeadingWhite | System.Globalization.NumberStyles.AllowTrailingWhite | System.Globalization.NumberStyles.AllowHexSpecifier);
                var b = byte.Parse(hexColor.Substring(5, 2), System.Globalization.NumberStyles.AllowLeadingWhite | System.Globalization.NumberStyles.AllowTrailingWhite | System.Globalization.NumberStyles.AllowHexSpecifier);
                return System.Windows.Media.Color.FromArgb(0xFF, r, g, b);
            }
            else
                return null;
        }

        /// <summary>
        /// Release text is chosen by precedence. The registry string is the default. A device
        /// matched by IsMartiniPr15Device always gets "Cyan". Otherwise, when the preview flag is
        /// not 1, a name from AkMappingTable for the OS version replaces the registry value if the
        /// table has one.
        /// </summary>
        public string ReleaseInfoTextValue
        {
            get
            {
                string value = string.Empty;
                CNrsRuntime nrt = new CNrsRuntime();
                if (nrt.FindRegStringValue(ReleaseInfoKey, ReleaseInfoValue))
                {
                    value = nrt.GetRegStringValue(ReleaseInfoKey, ReleaseInfoValue);
                }

                // The DevOSPreviewEnable DWORD set to 1 marks a preview software update. In that
                // case the AkMappingTable lookup is skipped and the registry string is kept.
                var isSoftwareUpdate = false;
                if (nrt.FindRegDwordValue(DeviceManufacturerNameAltKey, DevOsPreviewEnableValue))
                {
                    isSoftwareUpdate = nrt.GetRegDwordValue(DeviceManufacturerNameAltKey, DevOsPreviewEnableValue) == 1;
                }

                // Checked before the version lookup because the fixed value for these devices must
                // win over the table.
                var isMarintiPr15Device = IsMartiniPr15Device(nrt);
                
                if (isMarintiPr15Device)
                {
                    // The Marinti PR1.5 device is Cyan updated device and too early to use Nrs dll correctly; Otherwise, we will still get the Amber on this update device!
                    value = "Cyan";
                }
                else if (!isSoftwareUpdate && !isMarintiPr15Device)
                {
                    // AkMappingTable may return null for an unmapped OS version, and then the
                    // registry value stays.
                    var currentAkVersion = System.Environment.OSVersion.Version;
                    var currentColorInfo = AkMappingTable.GetColorForAkVersion(currentAkVersion);
                    if (currentColorInfo != null)
                    {
                        value = currentColorInfo.Name;
                    }
                }
                
                // A non-empty name gets a fixed prefix. For example, a mapped name "Cyan" gives
                // the label plus " Cyan", and a blank value gives an empty string.
                return (string.IsNullOrWhiteSpace(value) ? string.Empty : "Lumia " + value);
            }
        }

        /// <summary>
        /// Returns true only when PhoneHardwareVariant equals one of the two listed codes, ignoring
        /// case, and PhoneFirmwareRevision, after trimming, starts with the listed prefix. A
        /// missing or blank value at either step gives false.
        /// </summary>
        private static bool IsMartiniPr15Device(CNrsRuntime nrsPrt)
        {
            var result=false;
            var phoneHardwareVariant = string.Empty;
                            
            if (nrsPrt.FindRegStringValue(DeviceManufacturerNameAltKey, PhoneHardwareVariant))
            {
                phoneHardwareVariant = nrsPrt.GetRegStringValue(DeviceManufacturerNameAltKey, PhoneHardwareVariant);
            }

            // Comparison uses InvariantCultureIgnoreCase, so the case of the letters in the
            // registry value does not matter.
            if (string.Equals(phoneHardwareVariant, "RM-1045", StringComparison.InvariantCultureIgnoreCase) || string.Equals(phoneHardwareVariant, "RM-1087", StringComparison.InvariantCultureIgnoreCase))
            {
                if (nrsPrt.FindRegStringValue(DeviceManufacturerNameAltKey, PhoneFirmwareRevision))
                {
                    var phoneFirmwareRevision = nrsPrt.GetRegStringValue(DeviceManufacturerNameAltKey, PhoneFirmwareRevision);
                    if (!string.IsNullOrWhiteSpace(phoneFirmwareRevision))
                    {
                        // This is a prefix test, so any revision that starts with this string
                        // matches, whatever follows it.
                        if (phoneFirmwareRevision.Trim().StartsWith("02061.00066.14353.31", StringComparison.InvariantCultureIgnoreCase))
                        {
                            result = true;
                        }
                    }
                }
            }
            return result;
        }

        /// <summary>
        /// Builds the release text brush with the same precedence as ReleaseInfoTextValue, so text
        /// and colour always come from the same source. The registry hex colour comes first, then
        /// fixed cyan for the matched devices, then the AkMappingTable colour when the preview flag
        /// is not 1.
        /// </summary>
        public SolidColorBrush ReleaseInfoTextBrush
        {
            get
            {
                Color? color = null;
                CNrsRuntime nrt = new CNrsRuntime();
        
                var isSoftwareUpdate = false;
                if (nrt.FindRegDwordValue(DeviceManufacturerNameAltKey, DevOsPreviewEnableValue))
                {
                    isSoftwareUpdate = nrt.GetRegDwordValue(DeviceManufacturerNameAltKey, DevOsPreviewEnableValue) == 1;
                }

                var softwareInfoTitleColour = string.Empty;
                if(nrt.FindRegStringValue(ReleaseInfoKey, ReleaseInfoColor))
                {
                    softwareInfoTitleColour = nrt.GetRegStringValue(ReleaseInfoKey, ReleaseInfoColor);
                }
                
                // A missing or malformed swid_hex value leaves color null, so a later step or the
                // theme fallback decides.
                var softwareInfoColor = ColorFromHex(softwareInfoTitleColour);
                if(softwareInfoColor.HasValue)
                    color = softwareInfoColor.Value;

                // Evaluated after the registry colour so that it can override it.
                var isMarintiPr15Device = IsMartiniPr15Device(nrt);

                if (isMarintiPr15Device)
                {
                    // The Marinti PR1.5 device is Cyan updated device and too early to use Nrs dll correctly; Otherwise, we will still get the Amber on this update device!
                    color = Color.FromArgb(0xFF, 0x00, 0xFF, 0xFF); // Cyan
                }
                else if(!isSoftwareUpdate)
                {
                    // As in ReleaseInfoTextValue, a table hit replaces the registry colour and a
                    // null result keeps it.
                    var currentAkVersion = System.Environment.OSVersion.Version;
                    var currentColorInfo = AkMappingTable.GetColorForAkVersion(currentAkVersion);
                    if(currentColorInfo != null)
                    {
                        color = currentColorInfo.Color;
                    }
                }

                // When no source produced a colour, the theme's PhoneForegroundBrush resource is
                // used, so the text keeps normal foreground styling.
                if (color.HasValue)
                    return new SolidColorBrush(color.Value);
                else
                    return Application.Current.Resources["PhoneForegroundBrush"] as SolidColorBrush;
            }
        }

#endregion

#region [OBA List]
    /// <summary>
    /// Backing list filled by LoadOBAList. It stays null until that call.
    /// </summary>
    private List<InfoListItem> _obaList = null;

    public List<InfoListItem> OBAInfoList
    {
        get
        {
            // Each read returns a new list sorted by ItemName. Callers therefore get a copy, and
            // changes to it do not reach _obaList. An empty list reads as null.
            return (_obaList != null && _obaList.Count > 0 ? new List<InfoListItem>(_obaList.OrderBy(i => i.ItemName)) : null);
        }

        private set
        {
            _obaList = value;
            NotifyPropertyChanged("OBAInfoList");
        }
    }

    public Visibility OBAListVisibility
    {
        get
        {
            return ((_obaList != null && _obaList.Count > 0) ? Visibility.Visible : Visibility.Collapsed);
        }
    }

    /// <summary>
    /// Builds the list in two stages. First come the name/version pairs reported by
    /// ObaFrameworkAgent. Then come the entries of each static version provider whose Shown
    /// property is true. Notifications are raised only at the end.
    /// </summary>
    public void LoadOBAList()
    {
        // Replaces any earlier list, so calling this again does not add duplicates from a previous
        // load.
        _obaList = new List<InfoListItem>() { };

        // Get the OBA Framework and Dynamic OBAs information
        obaframework.ObaFrameworkAgent obaFrameworkAgent = new obaframework.ObaFrameworkAgent();
        // Keys and values are trimmed. A null key or value from the agent would throw here.
        foreach (var itm in obaFrameworkAgent.ObaVersions())
        {
            _obaList.Add(new InfoListItem()
            {
                ItemName = itm.Key.Trim(),
                ItemValue = itm.Value.Trim()
            });
        }

        BindingFlags invokeAttr;

        // Providers are read by reflection through static properties named Shown, Name and
        // Version, so any type added here must expose those three public static properties.
        List<Type> versionProviders = new List<Type>() { typeof (Nokia.NPS.MPG), typeof (SimUnlockVersionProvider) };
        foreach (var providerType in versionProviders)
        {
            // FlattenHierarchy allows the static properties to be declared on a base class of the
            // provider type.
            invokeAttr = BindingFlags.FlattenHierarchy | BindingFlags.Public | BindingFlags.Static | BindingFlags.GetProperty;
            try
            {
                // Shown is read first, and Name and Version are read only when it is true. A
                // missing member raises MissingMethodException, which is swallowed, so that
                // provider is skipped and the others still load.
                if ((bool)providerType.InvokeMember("Shown", invokeAttr, null, null, null))
                {
                    string name = (string)providerType.InvokeMember("Name", invokeAttr, null, null, null);
                    string ver = (string)providerType.InvokeMember("Version", invokeAttr, null, null, null);

                    _obaList.Add(new InfoListItem()
                    {
                        ItemName = name.Trim(),
                        ItemValue = ver.Trim()
                    });
                }
            }
            catch(MissingMethodException) { }
        }

        // Two notifications are needed because OBAListVisibility is computed from _obaList and has
        // no setter of its own to raise one.
        NotifyPropertyChanged("OBAInfoList");
        NotifyPropertyChanged("OBAListVisibility");
    }
#endregion
#region [Configuration]
    /// <summary>
    /// Backing list filled by LoadCustomConfigInfoList.
    /// </summary>
    private List<CustomConfigurationListItem> _customConfigList = null;

    public List<CustomConfigurationListItem> CustomConfigInfoList
    {
        get
        {
            return _customConfigList;
        }

        private set
        {
            _customConfigList = value;
            NotifyPropertyChanged("CustomConfigInfoList");
        }
    }

    /// <summary>
    /// ConfigItemSelected and ConfigNoItemSelected are separate flags that the view sets. Nothing
    /// here keeps them opposite, so callers must set both.
    /// </summary>
    private bool _configItemSelected = false;

    public bool ConfigItemSelected
    {
        get
        {
            return _configItemSelected;
        }
        set
        {
            if (_configItemSelected != value)
            {
                _configItemSelected = value;
                NotifyPropertyChanged("ConfigItemSelected");
            }
        }
    }

    private bool _configNoItemSelected = true;

    public bool ConfigNoItemSelected
    {
        get
        {
            return _configNoItemSelected;
        }
        set
        {
            if (_configNoItemSelected != value)
            {
                _configNoItemSelected = value;
                NotifyPropertyChanged("ConfigNoItemSelected");
            }
        }
    }

    /// <summary>
    /// Set by the view. It raises a notification only when the value really changes.
    /// </summary>
    private bool _configRestoreEnabled = false;

    public bool ConfigRestoreEnabled
    {
        get
        {
            return _configRestoreEnabled;
        }
        set
        {
            if (_configRestoreEnabled != value)
            {
                _configRestoreEnabled = value;
                NotifyPropertyChanged("ConfigRestoreEnabled");
            }
        }
    }

    /// <summary>
    /// Replaced by LoadSIMInfo through the setter. A new instance always differs by reference, so
    /// every replacement notifies.
    /// </summary>
    private SIMInfo _simFieldInfo = null;

    public SIMInfo SIMFieldInfo
    {
        get
        {
            return _simFieldInfo;
        }
        set
        {
            if (_simFieldInfo != value)
            {
                _simFieldInfo = value;
                NotifyPropertyChanged("SIMFieldInfo");
            }
        }
    }

    /// <summary>
    /// Visible only when LoadCustomConfigInfoList produced at least one row.
    /// </summary>
    public Visibility CustomConfigInfoListVisibility
    {
        get
        {
            return ((_customConfigList != null && _customConfigList.Count > 0) ? Visibility.Visible : Visibility.Collapsed);
        }
    }

    /// <summary>
    /// The name and value lists are parallel by index, so configvalues must have at least as many
    /// entries as confignames or ElementAt throws. Target values are looked up by name through the
    /// first matching index in the old or new target names list. In new-config mode, rows without a
    /// new target value are left out. In the other mode, every name gets a row.
    /// </summary>
    public void LoadCustomConfigInfoList(List<string> confignames, List<string> configvalues, List<string> oldtargetnames, List<string> oldtargetvalues, List<string> newtargetnames, List<string> newtargetvalues, bool isnewconfig = false)
    {
        _customConfigList = new List<CustomConfigurationListItem>() { };
        
        // New-config mode fills ConfigNewTargetValue with decoded text. The other mode fills
        // ConfigTargetValue with the raw text, so the two modes set different properties on the
        // item.
        if (isnewconfig)
        {
            for (int i = 0; i < confignames.Count; i++)
            {
                var configname = confignames.ElementAt(i);
                var configvalue = configvalues.ElementAt(i);
                var configoldtargetvalue = string.Empty;
                var confignewtargetvalue = string.Empty;
                // IndexOf uses the first match. A duplicate name in newtargetnames therefore
                // always resolves to its first value.
                var configNewTargetNameIndex = newtargetnames.IndexOf((confignames.ElementAt(i)));
                if (configNewTargetNameIndex >= 0)
                {
                    // Guards against the values list being shorter than the names list. A name
                    // without a matching value behaves as if it had no target.
                    if (newtargetvalues.Count > configNewTargetNameIndex)
                    {
                        confignewtargetvalue = newtargetvalues.ElementAt(configNewTargetNameIndex);
                    }
                }

                // Only configurations that have a non-empty new target are listed in this mode.
                if (!String.IsNullOrEmpty(confignewtargetvalue))
                {
                    _customConfigList.Add(new CustomConfigurationListItem()
                    {
                        ConfigName = configname,
                        ConfigValue = configvalue,
                        ConfigNewTargetValue = FormatConfigNewTargetValue(confignewtargetvalue)
                    });
                }
            }
        }
        else
        {
            for (int i = 0; i < confignames.Count; i++)
            {
                var configname = confignames.ElementAt(i);
                var configvalue = configvalues.ElementAt(i);
                var configoldtargetvalue = string.Empty;
                // Same first-match lookup as above, against the old target lists.
                var configOldTargetNameIndex = oldtargetnames.IndexOf((confignames.ElementAt(i)));
                if (configOldTargetNameIndex >= 0)
                {
                    if (oldtargetvalues.Count > configOldTargetNameIndex)
                    {
                        configoldtargetvalue = oldtargetvalues.ElementAt(configOldTargetNameIndex);
                    }
                }

                // Every configuration name gets a row here, even one without a target value, which
                // is then shown as an empty string.
                _customConfigList.Add(new CustomConfigurationListItem()
                {
                    ConfigName = configname,
                    ConfigValue = configvalue,
                    ConfigTargetValue = configoldtargetvalue
                });
            }
        }

        NotifyPropertyChanged("CustomConfigInfoList");
        NotifyPropertyChanged("CustomConfigInfoListVisibility");
    }

    /// <summary>
    /// Decodes a small, fixed set of XML entities for display. Other entities, such as numeric
    /// ones, are left as they are.
    /// </summary>
    private string FormatConfigNewTargetValue(string configTargetValue)
    {
        string targetValueText = configTargetValue;

        // Order matters here. The "&gt;&lt;" pair becomes a line break before lone "&lt;" and
        // "&gt;" are stripped, so "&lt;a&gt;&lt;b&gt;" yields "a", a new line, then "b". "&amp;"
        // is decoded after the bracket entities, so "&amp;lt;" ends as the literal text "&lt;"
        // rather than being removed.
        if(targetValueText.Contains("&gt;&lt;"))
        {
            targetValueText = targetValueText.Replace("&gt;&lt;", Environment.NewLine);
        }

        if (targetValueText.Contains("&lt;"))
        {
            targetValueText = targetValueText.Replace("&lt;", "");
        }

        if (targetValueText.Contains("&gt;"))
        {
            targetValueText = targetValueText.Replace("&gt;", "");
        }

        if (targetValueText.Contains("&amp;"))
        {
            targetValueText = targetValueText.Replace("&amp;", "&");
        }

        if (targetValueText.Contains("&apos;"))
        {
            targetValueText = targetValueText.Replace("&apos;", "'");
        }

        if (targetValueText.Contains("&quot;"))
        {
            targetValueText = targetValueText.Replace("&quot;", @"""");
        }

        return targetValueText;
    }

    /// <summary>
    /// Parses "KEY=value" pairs and publishes MCC, MNC, IMSI, SPN, PNN and GID1 as one SIMInfo. A
    /// key that is absent comes back from TryGetValue as null, not empty.
    /// </summary>
    public void LoadSIMInfo(string simInfo)
    {
        if (!string.IsNullOrEmpty(simInfo))
        {
            IDictionary<string, string> mvSimTargetValues = ParsingMvSimTargetingValues(simInfo);
            // When no pairs are found, SIMFieldInfo is not replaced.
            if (mvSimTargetValues.Count() > 0)
            {
                string mcc = string.Empty;
                string mnc = string.Empty;
                string imsi = string.Empty;
                string spn = string.Empty;
                string pnn = string.Empty;
                string gid1 = string.Empty;

                // Keys are matched exactly, with case, so "mcc=..." would not fill MCC.
                mvSimTargetValues.TryGetValue("MCC", out mcc);
                mvSimTargetValues.TryGetValue("MNC", out mnc);
                mvSimTargetValues.TryGetValue("IMSI", out imsi);
                mvSimTargetValues.TryGetValue("SPN", out spn);
                mvSimTargetValues.TryGetValue("PNN", out pnn);
                mvSimTargetValues.TryGetValue("GID1", out gid1);

                // Set through the property, so views bound to SIMFieldInfo show the new fields.
                // Empty input, or input without pairs, leaves any previous value in place.
                SIMFieldInfo = new SIMInfo()
                {
                    ConfigMvSimMCC = mcc,
                    ConfigMvSimMNC = mnc,
                    ConfigMvSimIMSI = imsi,
                    ConfigMvSimSPN = spn,
                    ConfigMvSimPNN = pnn,
                    ConfigMvSimGID1 = gid1
                };
            }
        }
    }

    /// <summary>
    /// Builds a key/value map from comma-separated "KEY=value" pairs taken from the first line
    /// only. For example, "MCC=244, MNC=05" gives {MCC: "244", MNC: "05"}. Pieces without '=' are
    /// skipped.
    /// </summary>
    private IDictionary<string, string> ParsingMvSimTargetingValues(string mvSimInfo)
    {
        Dictionary<string, string> keysParameter = new Dictionary<string, string>();
        if (!string.IsNullOrEmpty(mvSimInfo))
        {
            // The default covers single-line input. The line splits below may replace it.
            string[] parameters = mvSimInfo.Split(',');
            // Splitting on each newline character separately makes "\r\n" produce an empty piece
            // as well. Only content[0] is used, so this does no harm.
            string[] content = mvSimInfo.Split(Environment.NewLine.ToCharArray());
            // With more than one piece there is at least one line break, and only the text before
            // the first break is parsed.
            if (content.Count() > 1)
            {
                parameters = content[0].Split(',');
            }

            if (parameters.Count() > 0)
            {
                foreach (string key in parameters)
                {
                    // Pieces such as a trailing blank after a final comma contain no '=' and are
                    // ignored.
                    if (key.Contains('='))
                    {
                        // Only the text up to a second '=' is kept as the value. "A=b=c" gives key
                        // "A" and value "b".
                        string[] keyvalue = key.Split('=');

                        if (keyvalue.Count() > 1)
                        {
                            string keyName = keyvalue[0].Trim();
                            string keyvalueName = keyvalue[1].Trim();
                            // Dictionary.Add throws ArgumentException on a repeated key, so input
                            // that repeats a key, such as "MCC=1,MCC=2", fails the whole parse.
                            keysParameter.Add(keyName, keyvalueName);
                        }
                    }
                }
            }
        }

        return keysParameter;
    }
#endregion
#region [IDs]

    /// <summary>
    /// Describes one ID row: a display Name, the registry value name RegName, and two keys to
    /// search. RegKey is tried first and AltKey second.
    /// </summary>
    private struct IdInfoItem
    {
        public string Name;
        public string RegKey;
        public string AltKey;
        public string RegName;
    }

    private List<InfoListItem> _idList = null;

    public List<InfoListItem> IdInfoList
    {
        get
        {
            return _idList;
        }

        private set
        {
            _idList = value;
            NotifyPropertyChanged("IdInfoList");
        }
    }

    public Visibility IdListVisibility
    {
        get
        {
            return ((_idList != null && _idList.Count>0) ? Visibility.Visible : Visibility.Collapsed);
        }
    }

    /// <summary>
    /// Rebuilds the ID list in a fixed order: RAM, the registry-backed rows that have values, the
    /// application version, then the build creation date when it can be read and converted. Rows
    /// without a valid value are left out, except the RAM and version rows.
    /// </summary>
    public void LoadIdList()
    {
        CNrsRuntime nrt = new CNrsRuntime();
        _idList = new List<InfoListItem>(){};

        List<IdInfoItem> regIdItems = new List<IdInfoItem>();

        // GetTotalMemory is divided by 1024², so the byte count becomes MiB and the thresholds
        // below compare against it.
        double ram = nrt.GetTotalMemory() / (1024 * 1024.0);
        string ramStr = String.Empty;
        // The value is banded: under 0.5 shows "512 MB", 2 to 3 inclusive shows "3 GB", and
        // anything else is rounded. For example, 0.9 gives "1 GB", 2.5 gives "3 GB" and 3.6 gives
        // "4 GB".
        if (ram < 0.5)
        {
            ramStr = "512 MB";
        }
        else if(2 <= ram && ram <=3)
        {
            ramStr = "3 GB";
        }
        else
        {
            ramStr = Math.Round(ram) + " GB";
        }

        // add RAM size list
        _idList.Add(new InfoListItem()
        {
            ItemName = "RAM",
            ItemValue = ramStr
        });

        // The first two rows have an alternate key to try. The others use String.Empty as AltKey,
        // so only RegKey supplies their value.
        regIdItems.Add(new IdInfoItem { Name = "Manufacturer Name", RegKey = @"System\DeviceTargetingInfo", AltKey = DeviceManufacturerNameAltKey, RegName = "PhoneManufacturerModelName" });
        regIdItems.Add(new IdInfoItem { Name = "Mobile Operator", RegKey = @"System\DeviceTargetingInfo", AltKey = DeviceManufacturerNameAltKey, RegName = "PhoneMobileOperatorName" });
        regIdItems.Add(new IdInfoItem { Name = "Configuration ID", RegKey = ReleaseInfoKey, AltKey = String.Empty, RegName = "ConfigurationID" });
        regIdItems.Add(new IdInfoItem { Name = "Core Build ID", RegKey = ReleaseInfoKey, AltKey = String.Empty, RegName = "LabelID" });
        regIdItems.Add(new IdInfoItem { Name = "Build ID", RegKey = ReleaseInfoKey, AltKey = String.Empty, RegName = "BuildID" });
        regIdItems.Add(new IdInfoItem { Name = "IMEI-SV", RegKey = @"Software\OEM\MMO\Variant", AltKey = String.Empty, RegName = "IMEISV" });
        regIdItems.Add(new IdInfoItem { Name = "BSP Release", RegKey = ReleaseInfoKey, AltKey = String.Empty, RegName = "BSPRelease" });
        regIdItems.Add(new IdInfoItem { Name = "Global Settings DB Release Identifier", RegKey = @"Software\OEM\MMO\Variant", AltKey = String.Empty, RegName = "GSDBRelease" });
        regIdItems.Add(new IdInfoItem { Name = "Active Customer Configuration", RegKey = @"Software\OEM\Nokia\MultiVariant", AltKey = String.Empty, RegName = "CustomerVariantID" });
        regIdItems.Add(new IdInfoItem { Name = "Master Configuration Label", RegKey = ReleaseInfoKey, AltKey = String.Empty, RegName = "MLCLabel" });
        regIdItems.Add(new IdInfoItem { Name = "Preloaded Content Label", RegKey = ReleaseInfoKey, AltKey = String.Empty, RegName = "PreloadedContentLabel" });

        // Rows are tested in list order, and valid ones are appended in that same order, which
        // sets their display order.
        foreach(var regIdItem in regIdItems)
        {
            InfoListItem item = new InfoListItem();
            item.ItemName = regIdItem.Name;
            item.ItemValue = string.Empty;

            // RegKey is read only while the item is not yet valid according to IsValid. Once it is
            // valid, the AltKey lookup below is skipped.
            if(!item.IsValid && nrt.FindRegStringValue(regIdItem.RegKey, regIdItem.RegName))
            {
                item.ItemValue = nrt.GetRegStringValue(regIdItem.RegKey, regIdItem.RegName);
            }
            if (!item.IsValid && nrt.FindRegStringValue(regIdItem.AltKey, regIdItem.RegName))
            {
                item.ItemValue = nrt.GetRegStringValue(regIdItem.AltKey, regIdItem.RegName);
            }

            // A row whose value is still not valid after both lookups is dropped, not shown blank.
            if (item.IsValid)
            {
                _idList.Add(item);
            }
        }

        // Always added, even when the manifest read fails and the version is empty.
        _idList.Add(new InfoListItem() 
        { 
            ItemName = "Application Version", 
            ItemValue = this.ApplicationVersion
        });
        
        InfoListItem buildDateItem = new InfoListItem();
        buildDateItem.ItemName = "Build Creation Date";
        buildDateItem.ItemValue = string.Empty;

        // BuildCreationDate is expected as "yyyyMMdd" text. MakeRegionalConvertion rewrites it.
        if (nrt.FindRegStringValue(ReleaseInfoKey, "BuildCreationDate"))
        {
            buildDateItem.ItemValue = nrt.GetRegStringValue(ReleaseInfoKey, "BuildCreationDate");
        }

        // A value that is too short or not a real date makes the conversion throw. The empty catch
        // then leaves the date row out of the list.
        if (buildDateItem.IsValid)
        {
            try
            {
                buildDateItem.ItemValue = MakeRegionalConvertion(buildDateItem.ItemValue);
                _idList.Add(buildDateItem);
            }
            catch { }
        }

        NotifyPropertyChanged("IdInfoList");
        NotifyPropertyChanged("IdListVisibility");
    }

    /// <summary>
    /// Reads the Version attribute of the first App element in WMAppManifest.xml through the XAP
    /// resolver. Any read or parse failure gives an empty string.
    /// </summary>
    public string ApplicationVersion
    {
        get
        {
            string appVersionNumber = String.Empty;

            XmlReaderSettings readerSettings = new XmlReaderSettings();
            readerSettings.XmlResolver = new XmlXapResolver();

            try
            {
                // ReadToDescendant positions the reader on App when it is found. If no App element
                // exists, GetAttribute yields null and the property returns null.
                using (XmlReader rdr = XmlReader.Create("WMAppManifest.xml", readerSettings))
                {
                    rdr.ReadToDescendant("App");
                    appVersionNumber = rdr.GetAttribute("Version");
                }
            }
            catch { }

            return appVersionNumber;
        }
    }

    /// <summary>
    /// Turns "yyyyMMdd" into the current culture's short date. For example, "20140315" becomes 15
    /// March 2014, shown as "3/15/2014" under en-US.
    /// </summary>
    private string MakeRegionalConvertion(string date)
    {
        // Fixed offsets: characters 0–3 are the year, 4–5 the month and 6–7 the day. Input shorter
        // than 8 characters throws.
        string cYear = date.Substring(0, 4);
        string cMonth = date.Substring(4, 2);
        string cDay = date.Substring(6, 2);

        DateTime dt = new DateTime(Convert.ToInt32(cYear), Convert.ToInt32(cMonth), Convert.ToInt32(cDay));
        // The "d" format with CurrentCulture gives the short date pattern of the user's region
        // setting.
        return dt.Date.ToString("d", System.Threading.Thread.CurrentThread.CurrentCulture);// Changing date format according to the user setting
    }
#endregion
#region [DPP]

    /// <summary>
    /// Set only by LoadCountryOfOriginInfo, which raises its notification explicitly.
    /// </summary>
    public string CountryOfOrigin
    {
        get;
        private set;
    }

    public Visibility CountryOfOriginVisibility
    {
        get;
        private set;
    }

    /// <summary>
    /// Reads the country of origin file and shows a localized "made in" text for seven known
    /// country names when the UI language is fr, es, pt or id. Other languages get English. An
    /// unknown name is shown as read.
    /// </summary>
    public void LoadCountryOfOriginInfo()
    {
        IsolatedStorageFile appStore = IsolatedStorageFile.GetUserStoreForApplication();

        // initialise the fields
        CountryOfOrigin = String.Empty;
        CountryOfOriginVisibility = Visibility.Collapsed;

        // Load the content of the COO File into a string array, one item per line
        string[] cooFileContents = this.ReadDPPFile(CooFileName);

        // ReadDPPFile drops empty lines, so only the first non-empty line is used. A missing file
        // or a blank line leaves the row collapsed.
        string cooStringValue = (cooFileContents != null && cooFileContents.Length > 0 ? cooFileContents[0].Trim() : null);
        if (!String.IsNullOrWhiteSpace(cooStringValue))
        {
            // Get the current two letter language name
            string language = System.Globalization.CultureInfo.CurrentUICulture.TwoLetterISOLanguageName;

            // Matches use ordinal, case-sensitive Equals, so "china" falls through to the verbatim
            // branch.
            if (cooStringValue.Equals("China"))
            {
                if (language.Equals("fr")) CountryOfOrigin = "Fabriqué en Chine";
                else if (language.Equals("es")) CountryOfOrigin = "Hecho en China";
                else if (language.Equals("pt")) CountryOfOrigin = "Origem: China";
                else if (language.Equals("id")) CountryOfOrigin = "Dibuat di China";
                else CountryOfOrigin = "Made in China";
            }
            else if (cooStringValue.Equals("Korea"))
            {
                if (language.Equals("fr")) CountryOfOrigin = "Fabriqué en Corée";
                else if (language.Equals("es")) CountryOfOrigin = "Hecho en Korea";
                else if (language.Equals("pt")) CountryOfOrigin = "Origem: Coréia";
                else if (language.Equals("id")) CountryOfOrigin = "Dibuat di Korea";
                else CountryOfOrigin = "Made in Korea";
            }
            else if (cooStringValue.Equals("Finland"))
            {
                if (language.Equals("fr")) CountryOfOrigin = "Fabriqué en Finlande";
                else if (language.Equals("es")) CountryOfOrigin = "Hecho en Finlandia";
                else if (language.Equals("pt")) CountryOfOrigin = "Origem: Finlândia";
                else if (language.Equals("id")) CountryOfOrigin = "Made in Finland";
                else CountryOfOrigin = "Made in Finland";
            }
            else if (cooStringValue.Equals("Hungary"))
            {
                if (language.Equals("fr")) CountryOfOrigin = "Fabriqué en Hongrie";
                else if (language.Equals("es")) CountryOfOrigin = "Hecho en Hungria";
                else if (language.Equals("pt")) CountryOfOrigin = "Origem: Hungria";
                else if (language.Equals("id")) CountryOfOrigin = "Made in Hungary";
                else CountryOfOrigin = "Made in Hungary";
            }
            else if (cooStringValue.Equals("India"))
            {
                if (language.Equals("fr")) CountryOfOrigin = "Fabriqué en Inde";
                else if (language.Equals("es")) CountryOfOrigin = "Hecho en India";
                else if (language.Equals("pt")) CountryOfOrigin = "Origem: Índia";
                else if (language.Equals("id")) CountryOfOrigin = "Dibuat di India";
                else CountryOfOrigin = "Made in India";
            }
            else if (cooStringValue.Equals("Mexico"))
            {
                if (language.Equals("fr")) CountryOfOrigin = "Fabriqué en Mexique";
                else if (language.Equals("es")) CountryOfOrigin = "Hecho en México";
                else if (language.Equals("pt")) CountryOfOrigin = "Origem: México";
                else if (language.Equals("id")) CountryOfOrigin = "Made in Mexico";
                else CountryOfOrigin = "Made in Mexico";
            }
            else if (cooStringValue.Equals("Brazil"))
            {
                if (language.Equals("fr")) CountryOfOrigin = "Fabriqué en Brésil";
                else if (language.Equals("es")) CountryOfOrigin = "Hecho en Brasil";
                else if (language.Equals("pt")) CountryOfOrigin = "Origem: Brasil";
                else if (language.Equals("id")) CountryOfOrigin = "Made in Brazil";
                else CountryOfOrigin = "Made in Brazil";
            }
            else
            {
                // A value that is not in the known set is shown exactly as written in the file.
                CountryOfOrigin = cooStringValue;
            }


            // Reached only when the trimmed line is non-blank, so this is Visible in practice.
            // Both properties start reset above, so a later failed load hides the row again.
            CountryOfOriginVisibility = (!String.IsNullOrWhiteSpace(CountryOfOrigin) ? Visibility.Visible : Visibility.Collapsed);
        }

        NotifyPropertyChanged("CountryOfOrigin");
        NotifyPropertyChanged("CountryOfOriginVisibility");
    }

    /// <summary>
    /// Makes sure the named file is in isolated storage. When it is missing, CNrsRuntime.NCopyFile
    /// is asked to provide it. With cleanup set, any existing copy is deleted first so a fresh one
    /// is fetched. The return value tells whether the file is present afterwards.
    /// </summary>
    bool LoadDPPFile(string name, bool cleanup = false)
    {
        CNrsRuntime nrt = new CNrsRuntime();
        IsolatedStorageFile appStore = IsolatedStorageFile.GetUserStoreForApplication();

        // Deleting before the existence check forces NCopyFile to run every time cleanup is set.
        if (cleanup == true)
        {
            if (appStore.FileExists(name)) appStore.DeleteFile(name);
        }

        if (appStore.FileExists(name) == false)
        {
            nrt.NCopyFile(name);
        }

        // Check if the file exists now
        return appStore.FileExists(name);
    }

    /// <summary>
    /// Returns the file as an array of non-empty lines, or null when LoadDPPFile cannot provide the
    /// file. Callers must handle null.
    /// </summary>
    string[] ReadDPPFile(string name, bool cleanup = false)
    {
        IsolatedStorageFile appStore = IsolatedStorageFile.GetUserStoreForApplication();

        if (LoadDPPFile(name, cleanup))
        {
            Stream myFileStream = appStore.OpenFile(name, FileMode.Open);
            // Reads at most 4096 bytes. Content past that limit is cut off and never appears among
            // the lines.
            int len = (int)Math.Min(myFileStream.Length, MaxLengthDppFile);
            byte[] data = new byte[len];
            myFileStream.Read(data, 0, len);
            myFileStream.Close();
            // These bytes are the UTF-8 byte order mark. Decoding them gives U+FEFF, which is
            // removed so it does not stick to the first line.
            string unicodeMarker = Encoding.UTF8.GetString(new byte[] { 0xEF, 0xBB, 0xBF }, 0, 3);
            var sourceContent = Encoding.UTF8.GetString(data, 0, len).Replace(unicodeMarker, "").Replace("\r", "");
            // Removing "\r" first and then splitting on "\n" handles both LF and CRLF files.
            // RemoveEmptyEntries drops blank lines, so line indexes do not match the lines of the
            // file.
            return sourceContent.Split(new[] { "\n" }, StringSplitOptions.RemoveEmptyEntries);
        }
        else
        {
            return null;
        }
    }

    /// <summary>
    /// Holds the decoded label image for the current theme, or null when none was found or it could
    /// not be read.
    /// </summary>
    private BitmapImage _dppImage = null;

    public BitmapImage DPPImageSource
    {
        get
        {
            return _dppImage;
        }

        private set
        {
            _dppImage = value;
            NotifyPropertyChanged("DPPImageSource");
        }
    }

    /// <summary>
    /// Computed from _dppImage and has no setter, so nothing raises a change notification for it.
    /// </summary>
    public bool DPPImage_Available
    {
        get
        {
            return (_dppImage != null);
        }
    }

    /// <summary>
    /// Picks the light or dark label base name and tries .gif, .jpg and .png in that order. Each
    /// try deletes and re-fetches the file through LoadDPPFile, and the first extension that ends
    /// up present wins. The bytes are then decoded into a BitmapImage.
    /// </summary>
    public void LoadDPPImage()
    {
        IsolatedStorageFile appStore = IsolatedStorageFile.GetUserStoreForApplication();

        // The theme decides which label image is looked for.
        var imageLabelFile = UsesLightTheme ? "imagelabel_light" : "imagelabel_dark";
        var exts = new List<string>();
        exts.Add(".gif");
        exts.Add(".jpg");
        exts.Add(".png");

        // We load what ever image file is there
        foreach (var ext in exts)
        {
            // Each try uses cleanup=true, so an earlier copy of that name is always replaced with
            // a fresh one.
            var inputFile = imageLabelFile + ext;
            if (LoadDPPFile(inputFile, true))
            {
                imageLabelFile = inputFile;
                break;
            }
        }

        // When no extension succeeded, imageLabelFile still holds the bare base name, so this
        // check looks for a file without an extension.
        if (appStore.FileExists(imageLabelFile))
        {
            byte[] data;
            try
            {
                // The whole file is read into memory before decoding, so the storage stream is
                // closed before the BitmapImage uses the data.
                var inputStream = appStore.OpenFile(imageLabelFile, FileMode.Open, FileAccess.Read);
                data = new byte[inputStream.Length];
                inputStream.Read(data, 0, data.Length);
                inputStream.Close();
            }
            catch (Exception)
            {
                // A read failure clears the image, so DPPImage_Available reports false.
                DPPImageSource = null;
                return;
            }
            // SetSource is outside the try block, so an image format that cannot be decoded throws
            // to the caller.
            var img = new BitmapImage();
            img.SetSource(new MemoryStream(data));
            DPPImageSource = img;
        }
        else
        {
            DPPImageSource = null;
        }

    }

#endregion
#region [SAR]

    /// <summary>
    /// Display text set by LoadSARInfo.
    /// </summary>
    public string MaxSAR_ICNIRP
    {
        get;
        private set;
    }

    public string MaxSAR_India
    {
        get;
        private set;
    }

    public bool SAR_Available
    {
        get;
        private set;
    }

    /// <summary>
    /// Reads the two SAR values from the SAR file when it can be loaded, otherwise from the
    /// registry. It then builds the display strings and decides SAR_Available.
    /// </summary>
    public void LoadSARInfo()
    {
        CNrsRuntime nrt = new CNrsRuntime();
        IsolatedStorageFile appStore = IsolatedStorageFile.GetUserStoreForApplication();

        var strMaxSarIcNirp = String.Empty;
        var strMaxSarIndia = String.Empty;

        // LoadDPPFile is called without cleanup, so an existing copy is reused. ReadDPPFile then
        // finds the file already present.
        if (LoadDPPFile(SarFileName))
        {
            // Load the content of the File into a string array, one item per line
            string[] fileContents = ReadDPPFile(SarFileName);

            
            // Each line has the form "Name value". For example, "MaxSARICNIRP 1.23" gives "1.23".
            // When a name appears on several lines, the last one wins.
            foreach (var itm in fileContents)
            {
                // The prefix includes a trailing space, so a line such as "MaxSARICNIRP=1.23" is
                // not recognized.
                if(itm.Trim().StartsWith("MaxSARICNIRP "))
                    strMaxSarIcNirp = itm.Trim().Substring("MaxSARICNIRP ".Length).Trim();
                else if (itm.Trim().StartsWith("MaxSARIndia "))
                    strMaxSarIndia = itm.Trim().Substring("MaxSARIndia ".Length).Trim();
            }
        }
        else
        {
            // The registry values are used only when both exist. If either is missing, both stay
            // empty and SAR is hidden.
            if (nrt.FindRegStringValue(RegistryKeyNokiaSar, ValueStrMaxsaricnirp) &&
                  nrt.FindRegStringValue(RegistryKeyNokiaSar, ValueStrMaxsarindia))
            {
                strMaxSarIcNirp = nrt.GetRegStringValue(RegistryKeyNokiaSar, ValueStrMaxsaricnirp);
                strMaxSarIndia = nrt.GetRegStringValue(RegistryKeyNokiaSar, ValueStrMaxsarindia);
            }
            else
            {
                strMaxSarIcNirp = string.Empty;
                strMaxSarIndia = string.Empty;
            }
        }
        
        // SAR is shown only when the ShowSAR DWORD equals 1 and both values are non-empty. Either
        // empty value forces false below, whatever the DWORD says.
        SAR_Available = nrt.GetRegDwordValue(RegistryKeyNokiaSar, ValueDwordShowsar) == 1;
        // The ICNIRP value is shown with a 10 g mass basis and the India value with a 1 g basis,
        // as the fixed texts say.
        if (String.IsNullOrEmpty(strMaxSarIcNirp))
            SAR_Available = false;
        else
            MaxSAR_ICNIRP = "Max SAR ICNIRP: " + strMaxSarIcNirp + " W/kg in 10g tissue mass";
        if (String.IsNullOrEmpty(strMaxSarIndia))
            SAR_Available = false;
        else
            MaxSAR_India = "Max SAR India: " + strMaxSarIndia + " W/kg in 1g tissue mass";
        NotifyPropertyChanged("SAR_Available");
        NotifyPropertyChanged("MaxSAR_ICNIRP");
        NotifyPropertyChanged("MaxSAR_India");
    }

    /// <summary>
    /// Reads the platform's PhoneLightThemeVisibility resource. It is Visible when the light theme
    /// is active and drives the grey level and the label image choice.
    /// </summary>
    private bool UsesLightTheme
    {
        get
        {
            return ((Visibility)Application.Current.Resources["PhoneLightThemeVisibility"]) == Visibility.Visible;
        }
    }


    /// <summary>
    /// The dark theme counterpart of UsesLightTheme, read from the PhoneDarkThemeVisibility
    /// resource.
    /// </summary>
    private bool UsesDarkTheme
    {
        get
        {
            return ((Visibility)Application.Current.Resources["PhoneDarkThemeVisibility"]) == Visibility.Visible;
        }
    }

#endregion

#region [ObservableCollection]
   /// <summary>
   /// Raised by NotifyPropertyChanged with the property name given as a string. A wrong name leaves
   /// bound views showing stale values.
   /// </summary>
   public event PropertyChangedEventHandler PropertyChanged;
   public void NotifyPropertyChanged(string propertyName)
   {
       // Copies the delegate to a local first, so a handler removed after the null check cannot
       // cause a null call.
       PropertyChangedEventHandler handler = PropertyChanged;
       if (null != handler)
       {
           handler(this, new PropertyChangedEventArgs(propertyName));
       }
   }
#endregion
#endregion
    }
}
