using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;

namespace NOMBA.Powershell.Settings
{
    // The program's own settings in the archive's settings folder: NOMBA.settings (Name=Value lines) and the
    // exclusion lists beside it. Loaded once at start; Current is the loaded instance.
    internal sealed class NombaSettingsManager
    {
        private readonly string folder;
        private readonly Dictionary<string, string> values = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);

        public NombaSettingsManager(string shortTermArchivePath)
        {
            folder = new ArchivePaths(shortTermArchivePath).GetSettingsFolder();
        }

        public static NombaSettingsManager Current { get; private set; }

        public string GetSettingsFolder() => folder;

        public void Load()
        {
            foreach (string line in TextFileHelper.ReadLines(Path.Combine(folder, "NOMBA.settings")))
            {
                int index = line.IndexOf('=');
                if (index > 0)
                {
                    values[line.Substring(0, index).Trim()] = line.Substring(index + 1).Trim();
                }
            }
            Trace.TraceInformation("NOMBA settings loaded from {0}: {1} value(s)", folder, values.Count);
            Current = this;
        }

        public string GetValue(string name, string defaultValue) => values.TryGetValue(name, out string value) ? value : defaultValue;
    }
}
