using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Threading;
using NOMBA;
using NOMBA.Powershell.Settings;

// What one scope run collects and reports: the collected logs of each Exchange server (an index file a server,
// read by SourceScanner), the context entries (errors and warnings for the health log and the report) and the
// records already seen on the previous run (a state file a server, handed to the provider through the ResultSink).
internal sealed class AuditContext
{
    private const string StateFileName = "lastrecords.txt";
    private readonly AppSettings settings;
    private readonly List<ContextEntry> entries = new List<ContextEntry>();
    private readonly List<string> sourcePaths = new List<string>();
    private readonly List<NameMapEntry> collectedServers = new List<NameMapEntry>();

    public AuditContext(AppSettings settings)
    {
        this.settings = settings;
    }

    public string ErrorMessage { get; set; }

    public List<ContextEntry> GetEntries() => entries;

    public List<string> GetSourcePaths() => sourcePaths;

    // The servers whose logs this run collected.
    public List<NameMapEntry> GetCollectedServers() => collectedServers;

    public static string GetFileSuffix(bool hook) => hook ? ".evtidx" : ".idx";

    // The host a log index belongs to: its file name less the index suffix.
    public static string GetSourceName(string sourcePath)
    {
        string name = Path.GetFileName(sourcePath);
        foreach (string suffix in new[] { GetFileSuffix(true), GetFileSuffix(false) })
        {
            if (name.EndsWith(suffix, StringComparison.OrdinalIgnoreCase))
            {
                return name.Substring(0, name.Length - suffix.Length);
            }
        }
        return name;
    }

    // The time a log file name carries (FileTimeUtils.FormatRecord names), else the file's own time.
    public static DateTime ParseTimestamp(string fileName)
    {
        try
        {
            FileTimeUtils.ParseLogLine(fileName, out _, out _, out _, out _, out _, out DateTime time);
            return time;
        }
        catch (Exception)
        {
            return DateTime.MinValue;
        }
    }

    public string GetHostFolder(string host, bool hook)
    {
        string folder = Path.Combine(new ArchivePaths(settings.GetCommonSettings().AuditArchive.ShortTermArchivePath).GetStagingFolder(),
            settings.GetScopeSettings().Id.ToString("D"), host.ToLowerInvariant());
        Directory.CreateDirectory(folder);
        return folder;
    }

    public string GetLogIndexPath(string host, bool hook) => Path.Combine(GetHostFolder(host, hook), host.ToLowerInvariant() + GetFileSuffix(hook));

    // Runs the collector for every server (one ReportJob each, on the thread pool), lists the logs they wrote for
    // SourceScanner and hands the records seen on the previous run to the sink.
    public void CollectLogs(List<NameMapEntry> servers, ResultSink resultSink)
    {
        string script = NombaSettingsManager.Current?.GetValue("PowerShellScript", string.Empty) ?? string.Empty;
        var jobs = new List<ReportJob>();
        var events = new List<ManualResetEvent>();
        foreach (NameMapEntry server in servers)
        {
            var done = new ManualResetEvent(false);
            var job = new ReportJob(server.GetValue(), settings, done, script);
            jobs.Add(job);
            events.Add(done);
            ThreadPool.QueueUserWorkItem(job.Run);
        }
        events.ForEach(done => done.WaitOne());
        for (int i = 0; i < servers.Count; i++)
        {
            string host = servers[i].GetValue();
            sourcePaths.Add(jobs[i].GetReportPath());
            string eventLogIndex = WriteEventLogIndex(host);
            if (eventLogIndex != null)
            {
                sourcePaths.Add(eventLogIndex);
            }
            collectedServers.Add(servers[i]);
            resultSink.Add(ReadState(host));
        }
        Trace.TraceInformation("Collected the logs of {0} server(s): {1}", servers.Count, string.Join(", ", sourcePaths));
    }

    // Lists the event-log files the collector wrote beside its data files in an open index (read as ServerConfig lines).
    private string WriteEventLogIndex(string host)
    {
        string index = GetLogIndexPath(host, true);
        File.Delete(index);
        HashSet<string> listed;
        try
        {
            listed = new HashSet<string>(LogFile.ReadLogFile(GetLogIndexPath(host, false), LogGeneration.Simple).GetRelatedPaths());
        }
        catch (Exception ex)
        {
            Trace.TraceWarning("No event-log index for {0}: {1}", host, ex.Message);
            return null;
        }
        string[] files = listed.Select(path => path + ResourceStrings.GetString(884598052)).Where(path => File.Exists(path) && new FileInfo(path).Length > 0).ToArray();
        if (files.Length == 0)
        {
            return null;
        }
        var archive = new LogIndexWriter(index);
        foreach (string file in files)
        {
            archive.AddFile(Path.GetFileName(file), false);
        }
        archive.Close();
        return archive.FilePath;
    }

    private Dictionary<string, IDictionary<string, string>> ReadState(string host)
    {
        var state = new Dictionary<string, IDictionary<string, string>>(StringComparer.OrdinalIgnoreCase);
        foreach (string line in TextFileHelper.ReadLines(Path.Combine(GetHostFolder(host, false), StateFileName)))
        {
            string[] parts = line.Split('\t');
            if (parts.Length == 3)
            {
                state[parts[0]] = new Dictionary<string, string> { { ResultSink.TimestampKey, parts[1] }, { ResultSink.RecordKey, parts[2] } };
            }
        }
        return state;
    }

    // Saves the last record of each mailbox in the server's logs of this run (the next run's seen records) and
    // deletes the server's collected files older than the given number of days.
    public void SaveLastRecordsAndCleanUp(NameMapEntry server, int days, bool enabled, bool agents)
    {
        string host = server.GetValue();
        string folder = GetHostFolder(host, false);
        var state = ReadState(host);
        LogGeneration generation = enabled && agents ? LogGeneration.Hooked : LogGeneration.Simple;
        var files = new List<LogFileInfo>();
        foreach (string index in new[] { GetLogIndexPath(host, false), GetLogIndexPath(host, true) }.Where(File.Exists))
        {
            LogFile log = LogFile.ReadLogFile(index, generation);
            foreach (string path in log.GetRelatedPaths())
            {
                if (LogFileInfo.TryParse(path, generation, log.GetIsClosed(), out LogFileInfo info) && File.Exists(path))
                {
                    files.Add(info);
                }
            }
        }
        using (var records = new LogEntryEnumerator(files, settings.GetScopeSettings().Name))
        {
            while (records.MoveNext())
            {
                AuditRecord record = records.Current;
                if (record == null || string.IsNullOrEmpty(record.GetMailbox()) || record.GetIdentity() == null)
                {
                    continue;
                }
                DateTime time = record.GetTimestamp().ToUniversalTime();
                if (!state.TryGetValue(record.GetMailbox(), out var last) || DateTime.Parse(last[ResultSink.TimestampKey], CultureInfo.InvariantCulture, DateTimeStyles.AdjustToUniversal | DateTimeStyles.AssumeUniversal) <= time)
                {
                    state[record.GetMailbox()] = new Dictionary<string, string> { { ResultSink.TimestampKey, time.ToString("o", CultureInfo.InvariantCulture) }, { ResultSink.RecordKey, record.GetIdentity() } };
                }
            }
        }
        File.WriteAllLines(Path.Combine(folder, StateFileName), state.Select(pair => pair.Key + "\t" + pair.Value[ResultSink.TimestampKey] + "\t" + pair.Value[ResultSink.RecordKey]));
        foreach (string file in Directory.GetFiles(folder).Where(file => File.GetLastWriteTimeUtc(file) < DateTime.UtcNow.AddDays(-days)))
        {
            FileDeleter.DeleteFileSafely(file);
        }
    }

    // An error or warning of the run, for the health log and the report.
    internal sealed class ContextEntry : IComparable<ContextEntry>
    {
        private readonly string message;
        private readonly bool isError;
        private readonly int order;
        private readonly string location;
        private readonly DateTime time;
        private bool isCritical;

        public ContextEntry(string message, bool isError, int order, string location, DateTime time)
        {
            this.message = message;
            this.isError = isError;
            this.order = order;
            this.location = location;
            this.time = time;
        }

        public string GetMessage() => message;

        public string GetLocation() => location;

        public bool IsError() => isError || isCritical;

        public bool IsCritical() => isCritical;

        public void SetIsCritical(bool value) => isCritical = value;

        public int CompareTo(ContextEntry other)
        {
            int result = order.CompareTo(other.order);
            if (result == 0)
            {
                result = string.Compare(location, other.location, StringComparison.OrdinalIgnoreCase);
            }
            return result != 0 ? result : time.CompareTo(other.time);
        }

        public override string ToString() => string.IsNullOrEmpty(location) ? message : location + ": " + message;
    }
}
