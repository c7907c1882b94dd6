// Stand-in for Ellavan.Common.Services.Threading: the infinite timeout and the watchdog that runs a program with a time limit.
using System;
using System.Diagnostics;
using System.Threading;
using Ellavan.StandIn;

namespace Ellavan.Common.Services.Threading
{
    public static class TimeSpanTimeout
    {
        public static readonly TimeSpan InfiniteTimeSpan = Timeout.InfiniteTimeSpan;
    }

    public static class WatchDog
    {
        // Runs the program (no shell) and waits up to timeoutSeconds (<= 0: no limit), killing it then.
        // failed = true when the program could not start, was killed on the timeout or exited with a non-zero code.
        public static void StartProcessAndWait(string fileName, string arguments, int timeoutSeconds, out bool failed)
        {
            try
            {
                int? exitCode = ProcessRunner.RunAndWait(new ProcessStartInfo(fileName, arguments ?? string.Empty),
                    timeoutSeconds > 0 ? TimeSpan.FromSeconds(timeoutSeconds) : Timeout.InfiniteTimeSpan);
                failed = exitCode != 0;
            }
            catch (Exception ex)
            {
                Trace.TraceError("WatchDog: {0} could not run: {1}", fileName, ex.Message);
                failed = true;
            }
        }
    }
}
