/*
 * Describes one audit log index file on disk and the data files it lists. ReadLogFile parses an
 * index into its paths, a closed flag and the newest summary line. GetLogFiles scans three
 * generation folders through ReadDirectory, and FindLatestPath and ComputeSummary then choose one
 * log from such scans. DeleteFiles removes every known path and records in filesDeleted whether
 * all the deletions succeeded. Instances sort by creation time.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;

using NOMBA;

internal sealed class LogFile : IComparable<LogFile>
{
    public bool GetFilesDeleted() {
        return filesDeleted;
    }

    public void SetFilesDeleted(bool deleted) {
        filesDeleted = deleted;
    }

    public DateTime GetTimestamp() {
        return creationTime;
    }

    public LogGeneration GetGeneration() {
        return generation;
    }

    public string GetFilePath() {
        return realPath;
    }

    public void SetFilePath(string path) {
        realPath = path;
    }

    public bool GetIsClosed() {
        return isClosed;
    }

    private void SetIsClosed(bool closed) {
        isClosed = closed;
    }

    public string GetOriginalPath() {
        return originalPath;
    }

    public void SetOriginalPath(string path) {
        originalPath = path;
    }

    public List<string> GetRelatedPaths() {
        return relatedPaths;
    }

    public LogSummary GetSummary() {
        return summary;
    }
    
    public bool HasNoRelatedPaths()
    {
        return relatedPaths.Count == 0;
    }

    public void DeleteFiles()
    {
        // The flag is set before deleting, and any failed delete in DeleteFile clears it. One
        // failure therefore leaves it false even if later deletions succeed.
        filesDeleted = true;
        DeleteFile(realPath);
        DeleteFile(originalPath);
        foreach (string path in relatedPaths)
        {
            DeleteFile(path);
            // Each related path also has a companion file, named with a fixed suffix, that is
            // removed with it.
            DeleteFile(path + ResourceStrings.GetString(884598052));
        }
    }

    private void DeleteFile(string path)
    {
        bool failed = default;
        Exception error = default;
        try
        {
            // Null, empty or already missing paths are skipped without counting as a failure.
            if (!string.IsNullOrEmpty(path) && File.Exists(path))
            {
                File.Delete(path);
            }
        }
        catch (Exception ex)
        {
            failed = true;
            error = ex;
        }
        if (failed)
        {
            filesDeleted = false;
            // The warning is given realPath and the full exception text.
            Trace.TraceWarning(ResourceStrings.GetString(884598071), new object[]
            {
                realPath,
                error.ToString()
            });
        }
    }

    public override string ToString()
    {
        return creationTime.ToLocalTime().ToString();
    }

    public static LogFile ReadLogFile(string indexPath, LogGeneration generation)
    {
        LogFile logFile = new LogFile();
        string fileName = Path.GetFileName(indexPath);
        string directoryName = Path.GetDirectoryName(indexPath);
        logFile.originalPath = indexPath;
        // The data file sits next to the index, named as the index file name plus a fixed suffix.
        logFile.realPath = Path.Combine(directoryName, fileName + ResourceStrings.GetString(884598110));
        // The creation time is parsed from the file name. An exception from parsing or from
        // opening the file reaches the caller; ReadDirectory catches it and skips that file.
        logFile.creationTime = AuditContext.ParseTimestamp(fileName);
        logFile.generation = generation;
        using (StreamReader streamReader = File.OpenText(indexPath))
        {
            while (!streamReader.EndOfStream)
            {
                string line = streamReader.ReadLine().Trim();
                // A line equal to the marker marks the log as closed and contributes no summary.
                if (line == ResourceStrings.GetString(884598128))
                {
                    logFile.SetIsClosed(true);
                }
                else
                {
                    if (!string.IsNullOrEmpty(line))
                    {
                        LogSummary lineSummary = LogSummary.CreateEmpty();
                        // Prefixed lines are parsed as a summary after their first two characters
                        // are dropped. Unprefixed lines are recorded as a related path and are
                        // also parsed as a summary.
                        if (line.StartsWith(ResourceStrings.GetString(884598143)))
                        {
                            lineSummary = LogSummary.Parse(line.Substring(2));
                        }
                        else
                        {
                            logFile.relatedPaths.Add(Path.Combine(directoryName, line));
                            lineSummary = LogSummary.Parse(line);
                        }

                        // While the current summary has size 0, any line replaces it. After that,
                        // only a strictly newer timestamp does. For example, with lines at 10:00
                        // then 09:00, the 10:00 summary is kept.
                        if ((logFile.summary.GetSize() == 0u) || (lineSummary.GetTimestamp().Ticks > logFile.summary.GetTimestamp().Ticks))
                        {
                            logFile.summary = lineSummary;
                        }
                    }
                }
            }
        }
        return logFile;
    }

    public static string FindLatestPath(string rootFilesFolder, bool hook, string name, bool hooked)
    {
        // The hooked flag picks which folder prefix to use, while hook only affects the file-name
        // pattern. Logs read this way are always tagged Hooked.
        string path = Path.Combine(rootFilesFolder, (hooked ? ResourceStrings.GetString(884597915) : ResourceStrings.GetString(884597896)) + name);
        List<LogFile> logs = new List<LogFile>();
        logs.AddRange(ReadDirectory(hook, path, LogGeneration.Hooked));
        string latestPath = string.Empty;
        DateTime latestTime = DateTime.MinValue;
        foreach (LogFile logFile in logs)
        {
            // Only a strictly later timestamp wins, so on a tie the file listed first is kept.
            if (logFile.GetTimestamp() > latestTime)
            {
                latestTime = logFile.GetTimestamp();
                // If the newest log has no related paths, the path from an earlier, older log is
                // kept. If no logs are found, the result is the empty string.
                latestPath = ((logFile.GetRelatedPaths().Count > 0) ? logFile.GetRelatedPaths()[0] : latestPath);
            }
        }
        return latestPath;
    }

    public static List<LogFile> GetLogFiles(string basepath, bool hook, string name)
    {
        // The bare name folder is the Old generation, and the two prefixed folders are Simple and
        // Hooked. Results are concatenated in that order without sorting.
        string oldPath = Path.Combine(basepath, name);
        string simplePath = Path.Combine(basepath, ResourceStrings.GetString(884597896) + name);
        string hookedPath = Path.Combine(basepath, ResourceStrings.GetString(884597915) + name);
        List<LogFile> list = new List<LogFile>();
        list.AddRange(ReadDirectory(hook, oldPath, LogGeneration.Old));
        list.AddRange(ReadDirectory(hook, simplePath, LogGeneration.Simple));
        list.AddRange(ReadDirectory(hook, hookedPath, LogGeneration.Hooked));
        return list;
    }

    private static List<LogFile> ReadDirectory(bool hook, string path, LogGeneration logGen)
    {
        List<LogFile> list = new List<LogFile>();
        try
        {
            if (Directory.Exists(path))
            {
                // Only top-level files matching a fixed pattern plus the hook-dependent suffix are
                // read.
                string[] files = Directory.GetFiles(path, ResourceStrings.GetString(884597934) + AuditContext.GetFileSuffix(hook), SearchOption.TopDirectoryOnly);
                foreach (string indexPath in files)
                {
                    try
                    {
                        list.Add(ReadLogFile(indexPath, logGen));
                    }
                    catch (Exception ex)
                    {
                        // An unreadable index is logged with its path and skipped, so the other
                        // files are still returned.
                        Trace.TraceWarning(ResourceStrings.GetString(884597943), new object[]
                        {
                            indexPath,
                            ex.Message
                        });
                    }
                }
            }
        }
        catch (Exception)
        {
        }
        // An exception while checking or listing the directory is swallowed, and an empty list
        // comes back.
        return list;
    }

    public int CompareTo(LogFile other)
    {
        int result;
        if (other == null)
        {
            // Any instance sorts after null; otherwise ordering is by creation time alone.
            result = 1;
        }
        else
        {
            result = creationTime.CompareTo(other.GetTimestamp());
        }
        return result;
    }

    public override bool Equals(object obj)
    {
        bool result;
        if (obj == null || !(obj is LogFile))
        {
            result = false;
        }
        else
        {
            LogFile other = (LogFile)obj;
            if (relatedPaths != null && other != null && other.relatedPaths != null)
            {
                List<string> longerPaths = null;
                List<string> shorterPaths = null;
                // The paths of the longer list must all appear in the shorter list. With duplicate
                // entries, lists of different lengths can still pass this check.
                if (relatedPaths.Count > other.relatedPaths.Count)
                {
                    longerPaths = relatedPaths;
                    shorterPaths = other.relatedPaths;
                }
                else
                {
                    shorterPaths = relatedPaths;
                    longerPaths = other.relatedPaths;
                }
                foreach (string path in longerPaths)
                {
                    if (!shorterPaths.Contains(path))
                    {
                        result = false;
                        return result;
                    }
                }
            }
            // The closed flag, the summary and the deletion flag take no part in equality.
            if (realPath == other.realPath && generation == other.generation && originalPath == other.originalPath && creationTime == other.creationTime)
            {
                result = true;
            }
            else
            {
                result = false;
            }
        }
        return result;
    }

    public override int GetHashCode()
    {
        // Equal instances share originalPath, which keeps the hash consistent with Equals. A null
        // originalPath makes this throw NullReferenceException.
        return originalPath.GetHashCode();
    }

    internal static LogSummary ComputeSummary(string rootFilesFolder, bool hook, string mailbox, string insName, LogGeneration generation)
    {
        LogSummary result = LogSummary.CreateEmpty();
        List<LogFile> logs = GetLogFiles(rootFilesFolder, hook, insName);
        foreach (LogFile logFile in logs)
        {
            // Among logs of the requested generation that have a non-empty summary, the one with
            // the highest token index wins. On a tie, the first one found is kept. If none match,
            // the empty summary is returned.
            if (generation == logFile.GetGeneration() && logFile.GetSummary().GetSize() > 0u && (result.GetSize() == 0u || logFile.GetSummary().GetTokenIndex() > result.GetTokenIndex()))
            {
                result = logFile.GetSummary();
            }
        }
        Trace.TraceInformation(ResourceStrings.GetString(884597992), new object[]
        {
            insName,
            result.GetSize(),
            result.GetTimestamp().ToString()
        });
        return result;
    }

    /// <summary>
    /// The class is sealed, so instances can only be created inside it, through ReadLogFile.
    /// </summary>
    protected LogFile()
    {
    }

	/// <summary>
	/// True only after a DeleteFiles call in which every deletion succeeded.
	/// </summary>
	private bool filesDeleted;

	private DateTime creationTime;

	private LogGeneration generation;

	private string realPath;

	[DebuggerBrowsable(DebuggerBrowsableState.Never)]
	private bool isClosed;

	private string originalPath;

	private List<string> relatedPaths = new List<string>();

	private LogSummary summary = LogSummary.CreateEmpty();
}
