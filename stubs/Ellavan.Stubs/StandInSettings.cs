// Stand-in for the hosts' settings and process start: the environment variables the stand-ins read (see the README's stand-ins table)
// with their defaults, and starting the programs the code starts on this machine.
using System;
using System.Diagnostics;
using System.IO;
using System.Runtime.InteropServices;

namespace Ellavan.StandIn
{
    internal static class StandInSettings
    {
        public static string ConfigPath => FullPath("NOMBA_CONFIG", "stubs/sample/nomba-config.xml");
        public static string Ldap => Value("NOMBA_LDAP", "127.0.0.1:3389");
        public static string Mail => Value("NOMBA_MAIL", ".run/mail");
        public static string HealthLog => FullPath("NOMBA_HEALTH_LOG", ".run/health.log");
        public static string AuditCore => FullPath("NOMBA_AUDITCORE", ".run/auditcore");

        public static string Value(string name, string defaultValue)
        {
            string value = Environment.GetEnvironmentVariable(name);
            return string.IsNullOrWhiteSpace(value) ? defaultValue : value.Trim();
        }

        public static string FullPath(string name, string defaultValue) => Path.GetFullPath(Value(name, defaultValue));
    }

    // Starting the programs the code starts (collector, a scope run of NOMBA itself) on this machine.
    internal static class ProcessRunner
    {
        // As the current user; a managed .dll through its apphost beside it, else through the dotnet host;
        // a ".exe" name falls back to the apphost without the extension.
        public static ProcessStartInfo Prepare(ProcessStartInfo info)
        {
            info.UserName = null;
            if (OperatingSystem.IsWindows())
            {
                info.Domain = null;
                info.Password = null;
            }
            info.UseShellExecute = false;
            string file = info.FileName;
            bool windows = RuntimeInformation.IsOSPlatform(OSPlatform.Windows);
            // Under a host such as `dotnet test` the caller's own folder is the dotnet host's: look beside this assembly too.
            string beside = Path.Combine(AppContext.BaseDirectory, Path.GetFileName(file));
            if (!File.Exists(file) && !File.Exists(file + ".dll") && (File.Exists(beside) || File.Exists(beside + ".dll")))
            {
                file = beside;
            }
            if (file.EndsWith(".exe", StringComparison.OrdinalIgnoreCase) && !File.Exists(file))
            {
                string bare = file.Substring(0, file.Length - 4);
                file = File.Exists(bare) ? bare : bare + ".dll";
            }
            if (file.EndsWith(".dll", StringComparison.OrdinalIgnoreCase))
            {
                string apphost = file.Substring(0, file.Length - 4) + (windows ? ".exe" : "");
                if (File.Exists(apphost))
                {
                    file = apphost;
                }
                else
                {
                    info.Arguments = "\"" + file + "\" " + info.Arguments;
                    file = "dotnet";
                }
            }
            info.FileName = file;
            return info;
        }

        // Starts the process and waits; kills it (with its children) when the timeout passes. Returns the exit code, or null on timeout.
        public static int? RunAndWait(ProcessStartInfo info, TimeSpan timeout)
        {
            Prepare(info);
            Trace.TraceInformation("Starting {0} {1}", info.FileName, info.Arguments);
            using (Process process = Process.Start(info))
            {
                int ms = timeout < TimeSpan.Zero || timeout.TotalMilliseconds >= int.MaxValue ? -1 : (int)timeout.TotalMilliseconds;
                if (!process.WaitForExit(ms))
                {
                    Trace.TraceError("{0} did not finish within {1}: killed.", info.FileName, timeout);
                    try { process.Kill(true); } catch (Exception ex) { Trace.TraceError("Kill failed: " + ex.Message); }
                    return null;
                }
                process.WaitForExit();
                Trace.TraceInformation("{0} exited with code {1}", info.FileName, process.ExitCode);
                return process.ExitCode;
            }
        }
    }
}
