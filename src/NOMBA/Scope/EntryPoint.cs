using System;
using System.Diagnostics;
using System.IO;
using System.Linq;

// The command line: /executorid:<container guid> [/scopeid:<scope guid> /filepath:<status file> /t], as
// ImpersonatedWorkflowRunner writes it for a scope run.
internal sealed class Arguments
{
    public Guid ContainerId { get; private set; }

    public Guid ScopeItemId { get; private set; }

    public string ErrorFileName { get; private set; }

    // /t: started by the container run (a child process).
    public bool IsChildProcess { get; private set; }

    public static Arguments Parse(string[] args)
    {
        var result = new Arguments();
        foreach (string arg in args)
        {
            int colon = arg.IndexOf(':');
            string name = (colon > 0 ? arg.Substring(0, colon) : arg).TrimStart('/', '-').ToLowerInvariant();
            string value = colon > 0 ? arg.Substring(colon + 1).Trim('"') : string.Empty;
            switch (name)
            {
                case "executorid":
                    result.ContainerId = Guid.Parse(value);
                    break;
                case "scopeid":
                    result.ScopeItemId = Guid.Parse(value);
                    break;
                case "filepath":
                    result.ErrorFileName = value;
                    break;
                case "t":
                    result.IsChildProcess = true;
                    break;
                default:
                    throw new ArgumentException("Unknown argument: " + arg);
            }
        }
        ArgumentValidator.ThrowIfEmptyGuid(result.ContainerId, "executorid");
        if (result.ScopeItemId != Guid.Empty)
        {
            ArgumentValidator.ThrowIfNullOrEmpty(result.ErrorFileName, "filepath");
        }
        return result;
    }
}

// Runs the program's start with its parsed arguments; a failure is traced and ends the process with exit code 1.
internal sealed class EntryPoint
{
    public void Run(string[] args, Action<Arguments> start)
    {
        try
        {
            start(Arguments.Parse(args));
        }
        catch (Exception ex)
        {
            Trace.TraceError("NOMBA failed: " + ex);
            Console.Error.WriteLine("NOMBA: " + ex.Message);
            Environment.ExitCode = 1;
        }
        finally
        {
            Trace.Flush();
        }
    }
}

internal static class ArgumentsTraceHelper
{
    public static void TraceArguments(string[] args)
    {
        Trace.TraceInformation("NOMBA {0} started with {1} argument(s): {2}", ServiceStarter.AssemblyVersion, args.Length, string.Join(" ", args));
    }
}

// Traces of a run go to a file in the archive: <archive>/Logs/NOMBA_<container>[_<scope>].log.
internal static class TraceConfigurator
{
    public static string LastTracePath { get; private set; } = string.Empty;

    public static void InitializeTracing(Guid containerId, AppSettings settings, string name)
    {
        AddListener(settings.GetCommonSettings().AuditArchive.ShortTermArchivePath, containerId.ToString("D") + "_" + (name ?? settings.GetScopeSettings().Id.ToString("D")));
    }

    public static void ConfigureTracing(Guid containerId, string name)
    {
        AddListener(ScopeSettingsBuilder.GetShortTermArchivePath(), containerId.ToString("D") + (name == null ? string.Empty : "_" + name));
    }

    private static void AddListener(string archivePath, string name)
    {
        string folder = Path.Combine(archivePath, "Logs");
        Directory.CreateDirectory(folder);
        LastTracePath = Path.Combine(folder, "NOMBA_" + name + ".log");
        if (!Trace.Listeners.OfType<TextWriterTraceListener>().Any(listener => listener.Name == LastTracePath))
        {
            Trace.Listeners.Add(new TextWriterTraceListener(LastTracePath, LastTracePath) { TraceOutputOptions = TraceOptions.DateTime | TraceOptions.ProcessId });
        }
        Trace.AutoFlush = true;
    }
}
