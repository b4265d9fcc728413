// Test helpers: a copy of the sample device to change, and the phone's part run on it.
using System;
using System.Globalization;
using System.IO;
using System.Linq;
using Example;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Tests
{
    static class Phones
    {
        /// <summary>A fresh copy of stubs/device.</summary>
        public static string Device()
        {
            var root = AppContext.BaseDirectory;
            while (!Directory.Exists(Path.Combine(root, "stubs", "device")))
                root = Path.GetDirectoryName(root);
            var copy = Path.Combine(Path.GetTempPath(), "device-" + Guid.NewGuid().ToString("N"));
            foreach (var file in Directory.GetFiles(Path.Combine(root, "stubs", "device"), "*", SearchOption.AllDirectories))
            {
                var target = Path.Combine(copy, Path.GetRelativePath(Path.Combine(root, "stubs", "device"), file));
                Directory.CreateDirectory(Path.GetDirectoryName(target));
                File.Copy(file, target);
            }
            return copy;
        }

        /// <summary>Replaces text in one of the device's files; with no new text, removes that line.</summary>
        public static string Edit(this string device, string file, string old, string replacement = null)
        {
            var path = Path.Combine(device, file);
            var text = File.ReadAllText(path);
            Assert.Contains(old, text);
            File.WriteAllText(path, replacement != null ? text.Replace(old, replacement)
                : string.Join("\n", text.Split('\n').Where(l => !l.Contains(old))));
            return device;
        }

        /// <summary>Starts the app as the phone does, runs the commands and returns all the phone printed.</summary>
        public static string Run(this string device, params string[] commands)
        {
            var output = new StringWriter();
            var phone = new Phone(device, output);
            phone.Start();
            foreach (var command in commands)
            {
                if (!phone.Do(command))
                    break;
            }
            return output.ToString();
        }

        /// <summary>Sets the user's culture for this test; disposing restores the one before.</summary>
        public static IDisposable Culture(string name)
        {
            return new CultureScope(name);
        }

        class CultureScope : IDisposable
        {
            readonly CultureInfo culture = CultureInfo.CurrentCulture, uiCulture = CultureInfo.CurrentUICulture;

            public CultureScope(string name)
            {
                CultureInfo.CurrentCulture = CultureInfo.CurrentUICulture = new CultureInfo(name);
            }

            public void Dispose()
            {
                CultureInfo.CurrentCulture = culture;
                CultureInfo.CurrentUICulture = uiCulture;
            }
        }

        /// <summary>The last screen printed.</summary>
        public static string Screen(this string output)
        {
            return output.Substring(output.LastIndexOf("page: "));
        }
    }
}
