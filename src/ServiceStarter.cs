/*
 * Serves as the process entry point. Main hooks a logger for unhandled exceptions and hands the
 * arguments to EntryPoint, which calls back into ParseArguments. ParseArguments loads the
 * settings, then either runs one scope item job or runs the whole container workflow with a
 * configured timeout. The class also holds static caches and a lazily loaded timeout read from the
 * registry.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Text;
using System.Reflection;
using Microsoft.Win32;
using Ellavan.Auditing.Services;

using NOMBA.Powershell.Settings;
using Ellavan.Common.Services;

internal static class ServiceStarter
{
    /// <summary>
    /// TimeSpan.MinValue marks the timeout as not yet loaded, so the registry is read at most once
    /// per process unless it returns MinValue itself.
    /// </summary>
    private static TimeSpan _timeout = TimeSpan.MinValue;

    public static TimeSpan GetTimeout()
    {
        if (_timeout == TimeSpan.MinValue)
        {
            _timeout = GetTimeoutFromRegistry();
        }

        return _timeout;
    }

    public static Version AssemblyVersion = Assembly.GetExecutingAssembly().GetName().Version;

    public static string DefaultSettingsPath = "ADUMBlock";

    public static string DefaultLogPath = "AREXBlock";

    public static string[] StartupArguments = new[] { "STOP" };

    public static Dictionary<string, string> SettingsCache = new Dictionary<string, string>();

    public static Dictionary<string, string> ValueCache = new Dictionary<string, string>();

    public static Dictionary<string, byte[]> BytesCache = new Dictionary<string, byte[]>();

    public static Dictionary<string, DirectoryCacheEntry> MailboxOwnerCache = new Dictionary<string, DirectoryCacheEntry>();

    public static Dictionary<string, byte[]> CallerSidCache = new Dictionary<string, byte[]>();

    /// <summary>
    /// Byte array keys use the default reference equality, so two arrays with the same bytes are
    /// separate keys.
    /// </summary>
    public static Dictionary<byte[], List<byte[]>> SidHistoryMap = new Dictionary<byte[], List<byte[]>>();

    public static Dictionary<string, string> LookupTable = new Dictionary<string, string>();


    [STAThread]
    private static void Main(string[] args)
    {
        AppDomain.CurrentDomain.UnhandledException += OnUnhandledException;
        Trace.TraceInformation(ResourceStrings.GetString(884604580) + string.Join(" ", args));

        var entryPoint = new EntryPoint();
        entryPoint.Run(args, arg => ParseArguments(arg, args));
    }

    private static void ParseArguments(Arguments arg, string[] args)
    {
        var settingsManager = new NombaSettingsManager(ScopeSettingsBuilder.GetShortTermArchivePath());
        settingsManager.Load();
        // A non-empty ScopeItemId selects a single scope job with thread pool limits applied; an
        // empty one runs the container workflow with the timeout from ApplyScopeTimeout.
        if (arg.ScopeItemId != Guid.Empty)
        {
            TraceConfigurator.InitializeTracing(arg.ContainerId,
                ScopeSettingsBuilder.ApplyScopeSettings(arg.ContainerId, arg.ScopeItemId), null);
            ArgumentsTraceHelper.TraceArguments(args);
            StartupConfigurator.ApplyThreadPoolLimits();
            var worker = new ContainerScopeJob(arg.ContainerId, arg.ScopeItemId, arg.ErrorFileName);
            worker.Run();
        }
        else
        {
            TraceConfigurator.ConfigureTracing(arg.ContainerId, null);
            ArgumentsTraceHelper.TraceArguments(args);
            StartupConfigurator.ApplyScopeTimeout(out TimeSpan timeout);
            var task = new ContainerWorkflowRunner(arg.ContainerId, timeout);
            task.Execute();
        }
    }

    private static void OnUnhandledException(object sender, UnhandledExceptionEventArgs args)
    {
        Trace.TraceError($"ffffff{sender.ToString()}{Environment.NewLine}{args.ExceptionObject.ToString()}");
        // Logs whether the runtime will end the process after this exception.
        Trace.TraceInformation(args.IsTerminating.ToString());
    }

    private static TimeSpan GetTimeoutFromRegistry()
    {
        RegistryKey key = null;

        // An 8-byte pointer means a 64-bit process, which reads the Wow6432Node path directly. A
        // 32-bit process uses the plain path, which registry redirection maps to the same place on
        // 64-bit Windows.
        if (IntPtr.Size == 8)
        {
            key = Microsoft.Win32.Registry.LocalMachine.OpenSubKey(@"SOFTWARE\Wow6432Node\BlueAPI");
        }
        else
        {
            key = Microsoft.Win32.Registry.LocalMachine.OpenSubKey(@"SOFTWARE\BlueAPI");
        }

        TimeSpan result;
        if (key != null && key.GetValue("AD_TIMEOUT_MIN") != null)
        {
            // The stored value is read as whole minutes, so 3 gives a three-minute timeout. When
            // the key or value is missing, the fallback is five seconds.
            result = new TimeSpan(0
                , (int)key.GetValue("AD_TIMEOUT_MIN")
                , 0);
        }
        else
        {
            Trace.TraceInformation(ResourceStrings.GetString(884604294));
            result = new TimeSpan(0, 0, 5);
        }

        key?.Dispose();
        return result;
    }
}
