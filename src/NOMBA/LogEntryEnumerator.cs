using Ellavan.Common.Services;
using Ellavan.Common.Services.IO;
using NOMBA;
using NOMBA.DataModel;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Text;

/// <summary>
/// Yields records from several log files merged by timestamp. Files are indexed lazily on the first
/// MoveNext. Every reader stays open until Dispose, because entries re-seek it for each record.
/// </summary>
internal sealed class LogEntryEnumerator : IEnumerator<AuditRecord>, IDisposable, IEnumerator
{
    private int position;
    private bool disposed;
    private readonly string scopeName;
    private List<LogFileEntry> entries;
    [DebuggerBrowsable(DebuggerBrowsableState.Never)]
    private AuditRecord current;
    private List<LogFileInfo> logFiles = new List<LogFileInfo>();
    private List<PositionableStreamReader> readers = new List<PositionableStreamReader>();

    public LogEntryEnumerator(IEnumerable<LogFileInfo> files, string scopeName)
    {
        this.scopeName = scopeName;
        // Files are indexed in end-time order. The final sort by timestamp is not stable, so equal
        // timestamps keep no guaranteed order.
        logFiles.AddRange(files.OrderBy(file => file.GetEndTime()));
    }
    private List<LogFileEntry> GetEntries()
    {
        if (entries == null)
        {
            entries = new List<LogFileEntry>();
            LoadEntries();
        }
        return entries;
    }
    public AuditRecord Current
    {
        get
        {
            return current;
        }
    }
    private void SetCurrent(AuditRecord record)
    {
        current = record;
    }
    /// <summary>
    /// Disposes the readers once; later calls do nothing.
    /// </summary>
    public void Dispose()
    {
        if (!disposed)
        {
            readers.ForEach(reader =>
            {
                reader.Dispose();
            });
            disposed = true;
        }
    }
    object IEnumerator.Current
    {
        get
        {
            return Current;
        }
    }
    public bool MoveNext()
    {
        ThrowHelper.ThrowIfDisposed(disposed, ResourceStrings.GetString(884593047));
        bool result;
        // With no files, this returns false without changing Current.
        if (!CollectionHelpers.HasEntries<LogFileInfo>(logFiles))
        {
            result = false;
        }
        else
        {
            if (position >= GetEntries().Count)
            {
                SetCurrent(null);
                result = false;
            }
            else
            {
                List<LogFileEntry> list = GetEntries();
                int index = position;
                position = index + 1;
                LogFileEntry entry = list[index];
                // All entries of a file share one reader, which LoadEntries leaves at its end, so
                // seek to the record's offset first.
                entry.GetReader().Position = entry.GetOffset();
                SetCurrent(ReadRecord(entry.GetReader(), entry.GetSource(), scopeName));
                result = true;
            }
        }
        return result;
    }
    public void Reset()
    {
        ThrowHelper.ThrowIfDisposed(disposed, ResourceStrings.GetString(884593047));
        // Only rewinds. Loaded entries are kept, so files are not read again.
        position = 0;
    }
    private static AuditRecord ReadRecord(TextReader reader, LogFileInfo file, string scopeName)
    {
        string line = reader.ReadLine();
        AuditRecord record;
        // An empty line ends reading, so records after a blank line in a file are never loaded.
        if (string.IsNullOrEmpty(line))
        {
            record = null;
        }
        else
        {
            // Uncompressed files that are not of the hooked generation become ServerConfig
            // records; all others become ChangeEvent records.
            bool isPlain = !file.GetIsCompressed() && !(file.GetGeneration() == LogGeneration.Hooked);
            if (isPlain)
            {
                record = new ServerConfig(line, file.GetSource());
            }
            else
            {
                record = new ChangeEvent(line, file.GetSource(), file.GetIsCompressed(), scopeName);
            }
        }
        return record;
    }
    private void LoadEntries()
    {
        foreach (LogFileInfo file in logFiles)
        {
            CompressedFile compressedFile = new CompressedFile(file.GetFileName());
            PositionableStreamReader reader = new PositionableStreamReader(compressedFile.BeginUsingStream(), Encoding.UTF8, false);
            readers.Add(reader);
            while (true)
            {
                // The offset is taken before the line is read, so MoveNext can return to the
                // line's start.
                long offset = reader.Position;
                AuditRecord record = ReadRecord(reader, file, scopeName);
                if (record == null)
                {
                    break;
                }
                DateTime timestamp = record.GetTimestamp();
                // Records without a timestamp are skipped, but reading continues.
                if (timestamp != DateTime.MinValue)
                {
                    LogFileEntry entry = new LogFileEntry();
                    entry.SetTimestamp(timestamp);
                    entry.SetReader(reader);
                    entry.SetOffset(offset);
                    entry.SetSource(file);
                    entries.Add(entry);
                }
            }
        }
        entries.Sort((LogFileEntry left, LogFileEntry right) => left.GetTimestampValue().CompareTo(right.GetTimestampValue()));
    }
    private sealed class LogFileEntry
    {
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private DateTime timestamp;
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private PositionableStreamReader reader;
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private long offset;
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private LogFileInfo source;
        internal DateTime GetTimestampValue()
        {
            return this.timestamp;
        }
        internal void SetTimestamp(DateTime value)
        {
            timestamp = value;
        }
        internal PositionableStreamReader GetReader()
        {
            return reader;
        }
        internal void SetReader(PositionableStreamReader value)
        {
            reader = value;
        }
        internal long GetOffset()
        {
            return offset;
        }
        internal void SetOffset(long value)
        {
            offset = value;
        }
        internal LogFileInfo GetSource()
        {
            return source;
        }
        internal void SetSource(LogFileInfo value)
        {
            source = value;
        }
    }
}
