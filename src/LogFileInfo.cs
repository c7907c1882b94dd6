/*
 * Parses a binary log file name into its source host, first and last record ids, and start and end
 * times, and keeps them alongside the file's generation and compression flag. TryParse is the only
 * way to build one. It strips the directory, picks a regex by a marker found in the name, reads
 * five capture groups, and reports any failure as false instead of throwing. Because the setters
 * are private, values cannot change once parsing returns.
 */
using System;
using System.Text.RegularExpressions;
using NOMBA;
using Ellavan.Common.Services.Time;

internal sealed class LogFileInfo
{
    private string m_fileName;
    private string m_source;
    private DateTime m_startTime;
    private DateTime m_endTime;
    private uint m_firstId;
    private uint m_lastId;
    private LogGeneration m_generation;
    private bool m_isCompressed;

    private LogFileInfo(string filePath, LogGeneration logGeneration, bool isCompressed)
    {
        SetFileName(filePath);
        SetGeneration(logGeneration);
        SetIsCompressed(isCompressed);
    }

    public string GetFileName()
    {
        return m_fileName;
    }

    private void SetFileName(string value)
    {
        m_fileName = value;
    }

    public string GetSource()
    {
        return m_source;
    }

    private void SetSource(string value)
    {
        m_source = value;
    }

    public DateTime GetStartTime()
    {
        return m_startTime;
    }

    private void SetStartTime(DateTime value)
    {
        m_startTime = value;
    }

    public DateTime GetEndTime()
    {
        return m_endTime;
    }

    private void SetEndTime(DateTime value)
    {
        m_endTime = value;
    }

    public uint GetFirstId()
    {
        return m_firstId;
    }

    private void SetFirstId(uint value)
    {
        m_firstId = value;
    }

    public uint GetLastId()
    {
        return m_lastId;
    }

    private void SetLastId(uint value)
    {
        m_lastId = value;
    }

    public LogGeneration GetGeneration()
    {
        return m_generation;
    }

    private void SetGeneration(LogGeneration value)
    {
        m_generation = value;
    }

    public bool GetIsCompressed()
    {
        return m_isCompressed;
    }

    private void SetIsCompressed(bool value)
    {
        m_isCompressed = value;
    }

    // returns true if file parsed correctly, false otherwise
    public static bool TryParse(string filePath, LogGeneration logGeneration, bool isCompressed, out LogFileInfo logFile)
    {
        logFile = null;
        try
        {
            ParseBinaryFileName(filePath, out var hostName, out var firstId, out var startTime, out var lastId, out var endTime);

            var info = new LogFileInfo(filePath, logGeneration, isCompressed);
            info.SetSource(hostName);
            info.SetStartTime(startTime);
            info.SetFirstId(firstId);
            info.SetEndTime(endTime);
            info.SetLastId(lastId);
            logFile = info;

            return true;
        }
        catch { }

        return false;
    }

    /// <summary>
    /// Markers are checked in a fixed order and the first hit wins; a marker counts only when found
    /// after the first character, because the index must be greater than zero. A name containing
    /// none of them throws the invalid-file-name message.
    /// </summary>
    private static String GetLogMatchingPattern(String sFilePath)
    {
        string result;
        if (sFilePath.IndexOf(ResourceStrings.GetString(884593599), StringComparison.OrdinalIgnoreCase) > 0)
        {
            result = ResourceStrings.GetString(884593619);
        }
        else if (sFilePath.IndexOf(ResourceStrings.GetString(884597839), StringComparison.OrdinalIgnoreCase) > 0)
        {
            result = ResourceStrings.GetString(884593453);
        }
        else if (sFilePath.IndexOf(ResourceStrings.GetString(884593291), StringComparison.OrdinalIgnoreCase) > 0)
        {
            result = ResourceStrings.GetString(884593311);
        }
        else if (sFilePath.IndexOf(ResourceStrings.GetString(884593399), StringComparison.OrdinalIgnoreCase) > 0)
        {
            result = ResourceStrings.GetString(884593188);
        }
        else
        {
            throw new System.Exception(AuditPaths.GetInvalidFileNameMessage());
        }
        return result;
    }

    private static void ParseBinaryFileName(string sFilePath, out string sHostName, out uint firstId, out DateTime startTime, out uint lastId, out DateTime endTime)
    {
        // Only the file name itself is matched, so folder names cannot trigger a marker.
        sFilePath = System.IO.Path.GetFileName(sFilePath);
        string pattern = GetLogMatchingPattern(sFilePath);
        System.Text.RegularExpressions.Match match = System.Text.RegularExpressions.Regex.Match(sFilePath, pattern, System.Text.RegularExpressions.RegexOptions.IgnoreCase);
        if (!match.Success)
        {
            throw new Exception(AuditPaths.GetInvalidFileNameMessage());
        }
        sHostName = match.Groups[1].Value.Trim();
        // Ids and times are hexadecimal: a group of 1A parses to 26, and more than eight hex
        // digits overflow uint and throw.
        firstId = uint.Parse(match.Groups[2].Value, System.Globalization.NumberStyles.HexNumber);
        try
        {
            // Only the second backslash-separated part is kept, so DOMAIN\host gives host and
            // a\b\c gives b.
            if (sHostName.Contains(@"\"))
            {
                sHostName = sHostName.Split(@"\".ToCharArray())[1];
            }
        }
        catch
        {
            sHostName = String.Empty;
        }
        // Both times are 32-bit hex values converted to DateTime by DWORDToTime.
        startTime = DateTimeFunctions.DWORDToTime(uint.Parse(match.Groups[3].Value, System.Globalization.NumberStyles.HexNumber));
        lastId = uint.Parse(match.Groups[4].Value, System.Globalization.NumberStyles.HexNumber);
        endTime = DateTimeFunctions.DWORDToTime(uint.Parse(match.Groups[5].Value, System.Globalization.NumberStyles.HexNumber));
        // Dots are trimmed last, so host. becomes host.
        sHostName = sHostName.Trim('.');
    }
}
