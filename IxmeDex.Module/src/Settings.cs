/*
 * Application settings held as JSON-serializable properties: recent paths, recent files and
 * addresses, page-size presets with their selected indexes, and a grid step index. The
 * parameterless constructor leaves every property at null or zero. The string constructor fills in
 * defaults.
 */
using IxmeDex.Culture;
using System;
using System.Collections.Generic;
using System.IO;
using Newtonsoft.Json;

namespace IxmeDex
{
    class Settings
    {
        [JsonIgnore]
        public const int MIN_PAGE_WIDTH = 100;
        [JsonIgnore]
        public const int MAX_PAGE_WIDTH = 5000;
        [JsonIgnore]
        public const int MIN_PAGE_HEIGHT = 100;
        [JsonIgnore]
        public const int MAX_PAGE_HEIGHT = 5000;
        [JsonIgnore]
        public static int[] PAGE_WIDTHS = { 800, 1200, 1366, 1600, 1900 };
        /// <summary>
        /// Heights pair with widths by index; for example, index 2 gives 1366 by 768.
        /// </summary>
        [JsonIgnore]
        public static int[] PAGE_HEIGHTS = { 600, 900, 768, 900, 1200 };
        [JsonIgnore]
        public static int[] GridSteps = { 4, 6, 8, 10, 12, 14, 16, 18, 20 };

        public string Created { get; private set; }
        public string OpenPath { get; set; }
        public List<string> OpenLastFiles { get; set; }

        public string NewPath { get; set; }
        public List<int> NewWidths { get; set; }
        public int NewWidthsIndex { get; set; }
        public List<int> NewHeights { get; set; }
        public int NewHeightsIndex { get; set; }
        public int NewGridStepsIndex { get; set; }

        public string SaveAsPath { get; set; }

        public string ManifestFile { get; set; }

        public string SavePageImagePath { get; set; }

        /// <summary>
        /// The constructor does not set this list, so it stays null, unlike OpenLastFiles.
        /// </summary>
        public List<string> OpenLastIPAddreses { get; set; }
        /// <summary>
        /// A UInt16 covers the whole TCP port range of 0 to 65535. The constructor leaves it at 0.
        /// </summary>
        public UInt16 OpenLastTCPPort { get; set; }

        public Settings() { }

        public Settings(string created)
        {
            // A missing creation stamp is replaced by the current local time, formatted for the
            // current culture.
            if (string.IsNullOrEmpty(created))
            {
                created = DateTime.Now.ToString();
            }
            Created = created;

            var path = AppDomain.CurrentDomain.BaseDirectory;

            OpenPath = path;
            OpenLastFiles = new List<string>();

            NewPath = path;
            // The preset arrays are copied into new lists, so editing the settings does not change
            // the shared static tables.
            NewWidths = new List<int>(PAGE_WIDTHS);
            NewWidthsIndex = 0;
            NewHeights = new List<int>(PAGE_HEIGHTS);
            NewHeightsIndex = 0;
            NewGridStepsIndex = 3;

            SaveAsPath = path;

            // The manifest file is looked up next to the application's executable, by a name taken
            // from the localized strings.
            ManifestFile = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, Strings.ManifestFileName);

            SavePageImagePath = path;
        }
    }
}
