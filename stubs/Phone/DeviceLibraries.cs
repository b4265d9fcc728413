// Stand-in for the phone's device libraries: the native runtime (registry, SIM card, DPP files,
// memory, special reset), the OBA framework agent and the analytics library, all working on the
// device folder that Stubs.Device read. Analytics calls are recorded, nothing is sent.
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.IsolatedStorage;
using System.Linq;
using Stubs;

namespace NrsRuntime
{
    public class CNrsRuntime
    {
        public bool RegKeyExists(string key)
        {
            return Device.Registry.ContainsKey(key);
        }

        public bool FindRegStringValue(string key, string name)
        {
            return Device.RegistryValue(key, name) is string;
        }

        public string GetRegStringValue(string key, string name)
        {
            return Device.RegistryValue(key, name) as string ?? string.Empty;
        }

        public bool FindRegDwordValue(string key, string name)
        {
            return Device.RegistryValue(key, name) is uint;
        }

        public uint GetRegDwordValue(string key, string name)
        {
            var value = Device.RegistryValue(key, name);
            return value is uint ? (uint)value : 0;
        }

        /// <summary>The key's own string values in file order; false without the key.</summary>
        public bool GetRegStringValues(string key, ref string[] names, ref string[] values)
        {
            List<KeyValuePair<string, object>> all;
            if (!Device.Registry.TryGetValue(key, out all))
                return false;
            var strings = all.Where(v => v.Value is string).ToList();
            names = strings.Select(v => v.Key).ToArray();
            values = strings.Select(v => (string)v.Value).ToArray();
            return true;
        }

        public void SetRegDwordString(string key, string name, string value)
        {
            Device.Registry[key].Add(new KeyValuePair<string, object>(name, value));
        }

        /// <summary>Total memory in KB.</summary>
        public ulong GetTotalMemory()
        {
            return ulong.Parse(Device.Setting("TotalMemory") ?? "0");
        }

        /// <summary>Copies the device's DPP file into the app's isolated storage when it exists.</summary>
        public bool NCopyFile(string name)
        {
            var source = Path.Combine(Device.Folder, "dpp", name);
            if (!File.Exists(source))
                return false;
            using (var target = IsolatedStorageFile.GetUserStoreForApplication().CreateFile(name))
                target.Write(File.ReadAllBytes(source));
            return true;
        }

        public string ReadSIMInformation()
        {
            return Device.Uicc == null ? string.Empty : Device.Uicc[0];
        }

        public bool GetUiccInfo(ref string[] info, ref bool blacklisted)
        {
            if (Device.Uicc == null)
                return false;
            info = (string[])Device.Uicc.Clone();
            blacklisted = Device.Blacklisted;
            return true;
        }

        /// <summary>Slots 0-3 are written; the backup slot 4 only when it is not empty.</summary>
        public bool SetUiccInfo(string[] info, bool blacklisted)
        {
            if (Device.Uicc == null)
                return false;
            for (int i = 0; i < 5; i++)
            {
                if (i < 4 || !string.IsNullOrEmpty(info[i]))
                    Device.Uicc[i] = info[i];
            }
            Device.Blacklisted = blacklisted;
            return true;
        }

        public bool IsSimWriterSupported()
        {
            return Device.Setting("SimWriterSupported") == "true";
        }

        public void SpecialPhoneReset(string file)
        {
            Device.Record("reset: " + file);
        }
    }
}

namespace obaframework
{
    public class ObaFrameworkAgent
    {
        public Dictionary<string, string> ObaVersions()
        {
            return new Dictionary<string, string>(Device.ObaVersions);
        }
    }
}

namespace Nokia.Analytics
{
    public enum AnalyticsConsentStatus { Disabled, Enabled }

    public class AnalyticsHandleAsyncInstanceArgs : EventArgs
    {
    }

    public class AnalyticsHandleAsyncProxy
    {
        public AnalyticsHandle Handle { get; internal set; }

        public event Action<AnalyticsHandleAsyncInstanceArgs> HandleConstructionNotification;

        internal void Constructed()
        {
            if (HandleConstructionNotification != null)
                HandleConstructionNotification(new AnalyticsHandleAsyncInstanceArgs());
        }

        public void Start(string screen, IDictionary<string, string> parameters)
        {
            Device.Record("analytics: Start " + screen);
        }

        public void Stop(string screen)
        {
            Device.Record("analytics: Stop " + screen);
        }
    }

    public class AnalyticsHandle
    {
        public Logging Logging { get; } = new Logging();
        public PrivacyInfo PrivacyInfo { get; } = new PrivacyInfo();

        public static void BeginGetInstanceAsync(string appKey, string appName, string appVersion, AnalyticsHandleAsyncProxy proxy)
        {
            Device.Record("analytics: BeginGetInstanceAsync " + appName);
            proxy.Handle = new AnalyticsHandle();
            proxy.Constructed();
        }

        public static void Activate(string screen)
        {
            Device.Record("analytics: Activate " + screen);
        }

        public static void Deactivate(string screen)
        {
            Device.Record("analytics: Deactivate " + screen);
        }
    }

    public class Logging
    {
        public void LogUserActivity(string screen, string eventId)
        {
            Device.Record("analytics: LogUserActivity " + screen + " " + eventId);
        }
    }

    public class PrivacyInfo
    {
        public AnalyticsConsentStatus ApplicationSpecificConsent
        {
            get { return consent; }
            set { consent = value; Device.Record("analytics: ApplicationSpecificConsent " + value); }
        }

        AnalyticsConsentStatus consent;
    }
}
