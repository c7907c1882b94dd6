using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;

// The one instance of a service class (the classes have private constructors).
public abstract class InstanceFactory<T> where T : InstanceFactory<T>
{
    private static readonly Lazy<T> instance = new Lazy<T>(() => (T)Activator.CreateInstance(typeof(T), true));

    public static T Create() => instance.Value;
}

internal static class ThrowHelper
{
    public static void ThrowIfDisposed(bool disposed, string objectName)
    {
        if (disposed)
        {
            throw new ObjectDisposedException(objectName);
        }
    }
}

// An account SID that no domain of the forest knows.
internal sealed class UnknownAccountException : Exception
{
    public UnknownAccountException(string sid) : base("Unknown account: " + sid)
    {
    }
}

public enum ExchangeVersionId
{
    Unknown,
    Exchange2003,
    Exchange2007,
    Exchange2007SP1,
    Exchange2007SP2,
    Exchange2007SP3,
    Exchange2010,
    Exchange2010SP1,
    Exchange2010SP2,
    Exchange2010SP3,
    Exchange2013,
    Exchange2016,
    Exchange2019
}

// The scope run's thread pool limits (module settings file, see StartupConfigurator).
public sealed class ScopeThreadPoolSettings
{
    public int ScopeThreadPoolMinThreads { get; set; } = 4;

    public int ScopeThreadPoolMaxThreads { get; set; } = 16;

    public int GetMinThreads() => ScopeThreadPoolMinThreads;

    public int GetMaxThreads() => ScopeThreadPoolMaxThreads;

    public override string ToString() => $"ScopeThreadPoolMinThreads={GetMinThreads()}, ScopeThreadPoolMaxThreads={GetMaxThreads()}";
}

// A file the program keeps in a folder of its own (the default store of ActiveDirectoryHelper).
internal sealed class StoreFile
{
    public StoreFile(string directory, string fileName)
    {
        FilePath = Path.Combine(directory, fileName);
    }

    public string FilePath { get; }
}

// A log index being written: the names of the data files of one collection and, last, the closed marker.
internal sealed class LogIndexWriter
{
    private readonly List<string> lines = new List<string>();

    public LogIndexWriter(string filePath)
    {
        FilePath = filePath;
    }

    public string FilePath { get; }

    // closing: the line is the closed marker rather than a data file's name.
    public void AddFile(string fileName, bool closing) => lines.Add(closing ? fileName.Trim() : Path.GetFileName(fileName));

    public void Close()
    {
        Directory.CreateDirectory(Path.GetDirectoryName(FilePath));
        File.WriteAllLines(FilePath, lines);
    }
}

// Splits a text file into pieces of at most the given number of lines (<name>.<n>), removing the original.
internal static class FileChunker
{
    public static void SplitFile(string path, int maxLines)
    {
        if (!File.Exists(path))
        {
            return;
        }
        string[] lines = File.ReadAllLines(path);
        for (int start = 0, part = 0; start < lines.Length; start += maxLines, part++)
        {
            File.WriteAllLines(path + "." + part, lines[start..Math.Min(lines.Length, start + maxLines)]);
        }
        File.Delete(path);
        Trace.TraceInformation("{0} split into pieces of {1} lines", path, maxLines);
    }
}
