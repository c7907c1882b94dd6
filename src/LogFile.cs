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
        return lgType;
    }

    public string GetFilePath() {
        return realPath;
    }

    public void SetFilePath(string path) {
        realPath = path;
    }

    public bool GetIsClosed() {
        LogFile abs = this;
        return abs.isClosed;
    }

    private void SetIsClosed(bool closed) {
        isClosed = closed;
    }

    public string GetOriginalPath() {
        return originalPath;
    }

    public void SetOriginalPath(string f) {
        originalPath = f;
    }

    public List<string> GetRelatedPaths() {
        return hookfiles;
    }

    public LogSummary GetSummary() {
        return hookedBlob;
    }
    
    public bool HasNoRelatedPaths()
    {
        return hookfiles.Count == 0;
    }

    public void DeleteFiles()
    {
        DeleteFile(realPath);
        DeleteFile(originalPath);
        foreach (string path in hookfiles)
        {
            DeleteFile(path);
            DeleteFile(path + ResourceStrings.GetString(884598052));
        }
        filesDeleted = true;
    }

    private void DeleteFile(string path)
    {
        bool flag = default;
        Exception e = default;
        try
        {
            bool flag2 = !string.IsNullOrEmpty(path) && File.Exists(path);
            if (flag2)
            {
                File.Delete(path);
            }
        }
        catch (Exception ex)
        {
            flag = true;
            e = ex;
        }
        if (flag)
        {
            Trace.TraceWarning(ResourceStrings.GetString(884598071), new object[]
            {
                realPath,
                e.ToString()
            });
        }
    }

    public override string ToString()
    {
        return creationTime.ToLocalTime().ToString();
    }

    public static LogFile ReadLogFile(string realpath, LogGeneration lgType)
    {
        LogFile be = new LogFile();
        string fileName = Path.GetFileName(realpath);
        string directoryName = Path.GetDirectoryName(realpath);
        be.originalPath = realpath;
        be.realPath = Path.Combine(directoryName, fileName + ResourceStrings.GetString(884598110));
        be.creationTime = AuditContext.ParseTimestamp(fileName);
        be.lgType = lgType;
        using (StreamReader streamReader = File.OpenText(realpath))
        {
            while (!streamReader.EndOfStream)
            {
                string text = streamReader.ReadLine().Trim();
                bool flag2 = text == ResourceStrings.GetString(884598128);
                if (flag2)
                {
                    be.SetIsClosed(true);
                }
                else
                {
                    bool flag3 = !string.IsNullOrEmpty(text);
                    if (flag3)
                    {
                        LogSummary hookedSE = LogSummary.CreateEmpty();
                        bool flag4 = text.StartsWith(ResourceStrings.GetString(884598143));
                        if (flag4)
                        {
                            hookedSE = LogSummary.Parse(text.Substring(2));
                        }
                        else
                        {
                            be.hookfiles.Add(Path.Combine(directoryName, text));
                            hookedSE = LogSummary.Parse(text);
                        }

                        bool flag6 = (be.hookedBlob.GetSize() == 0u) || (hookedSE.GetTimestamp().Ticks > be.hookedBlob.GetTimestamp().Ticks);
                        if (flag6)
                        {
                            be.hookedBlob = hookedSE;
                        }
                    }
                }
            }
        }
        return be;
    }

    public static string FindLatestPath(string rootFilesFolder, bool hook, string name, bool hooked)
    {
        string path = Path.Combine(rootFilesFolder, (hooked ? ResourceStrings.GetString(884597915) : ResourceStrings.GetString(884597896)) + name);
        List<LogFile> logs = new List<LogFile>();
        logs.AddRange(ReadDirectory(hook, path, LogGeneration.Hooked));
        string text = string.Empty;
        DateTime t = DateTime.MinValue;
        foreach (LogFile b in logs)
        {
            bool flag = b.GetTimestamp() > t;
            if (flag)
            {
                t = b.GetTimestamp();
                text = ((b.GetRelatedPaths().Count > 0) ? b.GetRelatedPaths()[0] : text);
            }
        }
        return text;
    }

    public static List<LogFile> GetLogFiles(string basepath, bool hook, string name)
    {
        string path = Path.Combine(basepath, name);
        string path2 = Path.Combine(basepath, ResourceStrings.GetString(884597896) + name);
        string path3 = Path.Combine(basepath, ResourceStrings.GetString(884597915) + name);
        List<LogFile> list = new List<LogFile>();
        list.AddRange(ReadDirectory(hook, path, LogGeneration.Old));
        list.AddRange(ReadDirectory(hook, path2, LogGeneration.Simple));
        list.AddRange(ReadDirectory(hook, path3, LogGeneration.Hooked));
        return list;
    }

    private static List<LogFile> ReadDirectory(bool hook, string path, LogGeneration logGen)
    {
        List<LogFile> list = new List<LogFile>();
        try
        {
            bool flag = Directory.Exists(path);
            if (flag)
            {
                string[] files = Directory.GetFiles(path, ResourceStrings.GetString(884597934) + AuditContext.GetFileSuffix(hook), SearchOption.TopDirectoryOnly);
                foreach (string realPath in files)
                {
                    try
                    {
                        list.Add(ReadLogFile(realPath, logGen));
                    }
                    catch (Exception ex)
                    {
                        Trace.TraceWarning(ResourceStrings.GetString(884597943), new object[]
                        {
                            realPath,
                            ex.Message
                        });
                    }
                }
            }
        }
        catch (Exception)
        {
        }
        return list;
    }

    public int CompareTo(LogFile other)
    {
        bool flag = other == null;
        int result;
        if (flag)
        {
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
        bool flag = false;
        bool flag2 = obj == null || !(obj is LogFile);
        bool result;
        if (flag2)
        {
            result = flag;
        }
        else
        {
            LogFile be = (LogFile)obj;
            bool flag3 = hookfiles != null && be != null && be.hookfiles != null;
            if (flag3)
            {
                List<string> list = null;
                List<string> list2 = null;
                bool flag4 = hookfiles.Count > be.hookfiles.Count;
                if (flag4)
                {
                    list = hookfiles;
                    list2 = be.hookfiles;
                }
                else
                {
                    list2 = hookfiles;
                    list = be.hookfiles;
                }
                foreach (string item in list)
                {
                    if (!list2.Contains(item))
                    {
                        result = flag;
                        return result;
                    }
                }
            }
            bool flag6 = realPath == be.realPath && lgType == be.lgType && originalPath == be.originalPath && creationTime == be.creationTime;
            if (flag6)
            {
                result = true;
            }
            else
            {
                result = flag;
            }
        }
        return result;
    }

    public override int GetHashCode()
    {
        return originalPath.GetHashCode();
    }

    internal static LogSummary ComputeSummary(string rootFilesFolder, bool hook, string mailbox, string insName, LogGeneration lgen)
    {
        LogSummary result = LogSummary.CreateEmpty();
        List<LogFile> logs = GetLogFiles(rootFilesFolder, hook, insName);
        foreach (LogFile be in logs)
        {
            bool flag = lgen == be.GetGeneration() && be.GetSummary().GetSize() > 0u && (result.GetSize() == 0u || be.GetSummary().GetTokenIndex() > result.GetTokenIndex());
            if (flag)
            {
                result = be.GetSummary();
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

    protected LogFile()
    {
    }

	private bool filesDeleted;

	private DateTime creationTime;

	private LogGeneration lgType;

	private string realPath;

	[DebuggerBrowsable(DebuggerBrowsableState.Never)]
	private bool isClosed;

	private string originalPath;

	private List<string> hookfiles = new List<string>();

	private LogSummary hookedBlob = LogSummary.CreateEmpty();
}
