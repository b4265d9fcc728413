// Stand-in for the phone itself: the device folder (registry, settings, SIM card, DPP files, OBA
// versions) read once when the phone starts, and what the phone shows outside the app (browser,
// message boxes, reset requests, analytics calls, the app ending), recorded in order.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using System.Threading.Tasks;

namespace Stubs
{
    public static class Device
    {
        public static string Folder;
        /// <summary>Registry keys, each with its values in file order.</summary>
        public static Dictionary<string, List<KeyValuePair<string, object>>> Registry;
        public static Dictionary<string, string> Settings;
        /// <summary>IMSI, SPN, PNN, GID1 and IMSI backup; null without a SIM.</summary>
        public static string[] Uicc;
        public static bool Blacklisted;
        public static Dictionary<string, string> ObaVersions;

        /// <summary>What the phone showed, in order, until the phone's part takes it.</summary>
        public static readonly List<string> Log = new List<string>();
        /// <summary>Work started on pool threads, which the phone's part can wait for.</summary>
        public static readonly List<Task> Pending = new List<Task>();
        /// <summary>"closed" or "terminated" once the app has ended.</summary>
        public static string Ended;

        public static void Load(string folder)
        {
            Folder = folder;
            Registry = new Dictionary<string, List<KeyValuePair<string, object>>>(StringComparer.OrdinalIgnoreCase);
            List<KeyValuePair<string, object>> key = null;
            foreach (var line in ReadLines("registry.reg"))
            {
                var m = Regex.Match(line.Trim(), "^\\[(.*)\\]$|^\"(.*?)\"=(?:\"(.*)\"|dword:([0-9a-fA-F]+))$");
                if (m.Groups[1].Success)
                {
                    if (!Registry.TryGetValue(m.Groups[1].Value, out key))
                        Registry[m.Groups[1].Value] = key = new List<KeyValuePair<string, object>>();
                }
                else if (m.Success && key != null)
                {
                    object value = m.Groups[3].Success ? m.Groups[3].Value : (object)Convert.ToUInt32(m.Groups[4].Value, 16);
                    key.Add(new KeyValuePair<string, object>(m.Groups[2].Value, value));
                }
            }
            Settings = Pairs("device.txt");
            ObaVersions = Pairs("oba.txt");
            var uicc = ReadLines("uicc.txt");
            Uicc = uicc == null ? null : uicc.Concat(Enumerable.Repeat(string.Empty, 6)).Take(5).ToArray();
            Blacklisted = uicc != null && uicc.Length > 5 && uicc[5].Trim() == "true";
            Log.Clear();
            Ended = null;
        }

        public static string Setting(string name)
        {
            string value;
            return Settings.TryGetValue(name, out value) ? value : null;
        }

        public static object RegistryValue(string key, string name)
        {
            List<KeyValuePair<string, object>> values;
            if (key == null || !Registry.TryGetValue(key, out values))
                return null;
            return values.LastOrDefault(v => string.Equals(v.Key, name, StringComparison.OrdinalIgnoreCase)).Value;
        }

        public static void Record(string line)
        {
            lock (Log)
                Log.Add(line);
        }

        public static void End(string how)
        {
            if (Ended == null)
                Ended = how;
        }

        static string[] ReadLines(string name)
        {
            var path = Path.Combine(Folder, name);
            return File.Exists(path) ? File.ReadAllText(path).Replace("\r", "").TrimEnd('\n').Split('\n') : null;
        }

        static Dictionary<string, string> Pairs(string name)
        {
            var pairs = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
            foreach (var line in ReadLines(name) ?? new string[0])
            {
                int at = line.IndexOf('=');
                if (at > 0)
                    pairs[line.Substring(0, at).Trim()] = line.Substring(at + 1).Trim();
            }
            return pairs;
        }
    }
}
