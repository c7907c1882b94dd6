// Stand-in for Ellavan.Auditing.Services.EllaVanEventLog: the system health event log is a text file (NOMBA_HEALTH_LOG)
// and the trace: one line per event (local time, source, event, parameters joined with " | ").
using System;
using System.Diagnostics;
using System.IO;
using Ellavan.StandIn;

namespace Ellavan.Auditing.Services.EllaVanEventLog
{
    public enum SystemHealthLogEvents
    {
        GeneralFinish = 1000,
        GeneralFinishWithWarnings = 1001,
        GeneralWarning = 1002,
        GeneralWarningJIRA = 1003,
        GeneralError = 1004,
        GeneralErrorJIRA = 1005,
        GeneralCriticalError = 1006
    }

    public static class SystemHealthEventLogger
    {
        private static readonly object sync = new object();

        public static void WriteEvent(string source, SystemHealthLogEvents eventId, string[] parameters)
        {
            string line = string.Join("\t", DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss"), source, eventId,
                string.Join(" | ", parameters ?? Array.Empty<string>()));
            Trace.TraceInformation("Health log: " + line);
            string path = StandInSettings.HealthLog;
            lock (sync)
            {
                Directory.CreateDirectory(Path.GetDirectoryName(path));
                File.AppendAllText(path, line + Environment.NewLine);
            }
        }
    }
}
