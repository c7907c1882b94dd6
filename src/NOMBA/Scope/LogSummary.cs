using System;

// One line of a log index: a data file's name as FileTimeUtils.FormatRecord writes it (host, key path, size,
// first time, token index, last time).
internal sealed class LogSummary
{
    private uint size;
    private uint tokenIndex;
    private DateTime timestamp = DateTime.MinValue;

    public static LogSummary CreateEmpty() => new LogSummary();

    // Throws when the line is not a log file name.
    public static LogSummary Parse(string line)
    {
        FileTimeUtils.ParseLogLine(line.Trim(), out _, out _, out uint first, out _, out uint second, out DateTime last);
        return new LogSummary { size = first, tokenIndex = second, timestamp = last };
    }

    public uint GetSize() => size;

    public uint GetTokenIndex() => tokenIndex;

    public DateTime GetTimestamp() => timestamp;
}
