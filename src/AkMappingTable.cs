/*
 * Maps an installed version to one of three fixed color entries, or to null. GetColorForAkVersion
 * checks the major version first and then ranges of the build number. It returns entries by their
 * position in the static list, so that list's order is part of the lookup.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Media;


namespace Regulatory
{
    public class AkMappingTable
    {
        // If anyone needs to add new color scheme in SWUpdates please update following constants
        private const int THRESHOLD_MAJOR_VERSION = 10, CYAN_AKVERSION = 12000, DENIM_AKVERSION = 14000;

        /// We assume that nobody will ever overwrite this anymore..
        private static readonly List<AkMapping> Mappings = new List<AkMapping>
            {
                // Cyan Mapping
                new AkMapping
                    {
                        // Entries are read by index. Index 0 serves builds 12000 to 13999, index 1
                        // serves builds of 14000 and above, and index 2 serves major version 10.
                        // Inserting or reordering entries changes those results.
                        AkVersion = new Version("8.10.12000.000"),
                        Color = Color.FromArgb(255, 0, 255, 255),
                        Name  = "Cyan",
                        ColorHex = "#00FFFF"
                    },
                // Denim Mapping
                new AkMapping
                    {
                        AkVersion = new Version("8.10.14000.000"),
                        Color = Color.FromArgb(255, 21, 096, 189),
                        Name  = "Denim",
                        ColorHex = "#1560BD"
                    },

                // SABA 10 Mapping
                new AkMapping
                    {
                        AkVersion = new Version("10.0.12000.000"),
                        Color = Color.FromArgb(255, 128, 128, 128),
                        Name  = "Windows 10",
                        ColorHex = "#808080"
                    }
            };

        /// <summary>
        /// AK Version currently installed
        /// </summary>
        public static AkMapping GetColorForAkVersion(Version version)
        {
            if (version == null)
            {
                return null;
            }
            // Major version 10 is checked before any build range, so 10.0.5000.0 still gets the
            // gray entry.
            if (version.Major == THRESHOLD_MAJOR_VERSION)
            {
                return Mappings[2];
            }
            // Example: 8.10.14250.0 has Build 14250, which is at least 14000, so the second entry
            // is returned. A version parsed without a build part has Build -1 and falls into the
            // null branch below.
            if (version.Build >= DENIM_AKVERSION)
            {
                return Mappings[1];
            }
            if (version.Build >= CYAN_AKVERSION && version.Build < DENIM_AKVERSION)
            {
                return Mappings[0];
            }
            if (version.Build < CYAN_AKVERSION)
            {
                return null;
            }

            return Mappings.Select(akMapping => new {akMapping, versionKey = akMapping.AkVersion})
                .Where(e =>
                    (Math.Abs(Math.Ceiling(e.versionKey.Build/1000.0) - Math.Round(version.Build/1000.0)) <
                     double.Epsilon)
                    && version.Major == e.versionKey.Major
                    && version.Minor == e.versionKey.Minor
                )
                .Select(e => e.akMapping)
                .FirstOrDefault();
        }
    }
}
