using System;
using System.Globalization;
using System.Text.RegularExpressions;

internal static class FileTimeUtils
{
    public static DateTime UnixSecondsToDateTime(uint seconds)
    {
        try
        {
            // 116444736000000000 is the FILETIME tick count at the Unix epoch, with 10,000,000
            // ticks per second. Example: 60 seconds adds 600,000,000 ticks.
            ulong fileTime = (ulong)seconds * 10000000ul + 116444736000000000ul;
            return DateTime.FromFileTimeUtc((long)fileTime);
        }
        catch
        {
            // Failure maps to DateTime.MinValue instead of throwing.
            return DateTime.MinValue;
        }
    }
    public static uint DateTimeToUnixSeconds(DateTime value)
    {
        // Integer division drops sub-second precision.
        return (uint)((value.ToFileTimeUtc() - 116444736000000000L) / 10000000L);
    }
    public static string GetPrefixBeforeMarker(string text)
    {
        string prefix = string.Empty;
        // A marker at index 0 gives an empty prefix, the same as no marker.
        bool hasMarker = text.IndexOf(ResourceStrings.GetString(884597708)) > 0;
        if (hasMarker)
        {
            prefix = text.Substring(0, text.IndexOf(ResourceStrings.GetString(884597708)));
        }
        return prefix;
    }
    public static string FormatRecord(string hostName, string keyPath, uint firstValue, DateTime firstTime, uint secondValue, DateTime secondTime)
    {
        return string.Format(ResourceStrings.GetString(884589959), new object[]
        {
            hostName,
            keyPath,
            firstValue,
            DateTimeToUnixSeconds(firstTime),
            secondValue,
            DateTimeToUnixSeconds(secondTime)
        });
    }
    public static void ParseLogLine(string line, out string hostName, out string keyPath, out uint firstValue, out DateTime firstTime, out uint secondValue, out DateTime secondTime)
    {
        Match match = Regex.Match(line, ResourceStrings.GetString(884590003), RegexOptions.IgnoreCase);
        if (match.Success)
        {
            hostName = match.Groups[1].Value;
            keyPath = match.Groups[2].Value;
            int start = 0;
            // The host name is recut from after the last separator to one character before the key
            // path. Example: start 0 and key path at 6 give 5 characters.
            bool hasSeparator = line.LastIndexOf(ResourceStrings.GetString(884597806)) != -1;
            if (hasSeparator)
            {
                start = line.LastIndexOf(ResourceStrings.GetString(884597806)) + 1;
            }
            try
            {
                hostName = line.Substring(start, line.IndexOf(keyPath) - 1 - start);
            }
            catch
            {
                // Reached when the key path is absent or lies before the last separator.
                hostName = string.Empty;
            }
            firstValue = uint.Parse(match.Groups[3].Value, NumberStyles.HexNumber);
            firstTime = UnixSecondsToDateTime(uint.Parse(match.Groups[4].Value, NumberStyles.HexNumber));
            secondValue = uint.Parse(match.Groups[5].Value, NumberStyles.HexNumber);
            secondTime = UnixSecondsToDateTime(uint.Parse(match.Groups[6].Value, NumberStyles.HexNumber));
        }
        else
        {
            // The fallback format has no key path group, so a fixed key path is used.
            match = Regex.Match(line, ResourceStrings.GetString(884589835), RegexOptions.IgnoreCase);
            if (!match.Success)
            {
                throw new Exception(ResourceStrings.GetString(884589915));
            }
            hostName = match.Groups[1].Value;
            keyPath = ResourceStrings.GetString(884589949);
            firstValue = uint.Parse(match.Groups[2].Value, NumberStyles.HexNumber);
            firstTime = UnixSecondsToDateTime(uint.Parse(match.Groups[3].Value, NumberStyles.HexNumber));
            secondValue = uint.Parse(match.Groups[4].Value, NumberStyles.HexNumber);
            secondTime = UnixSecondsToDateTime(uint.Parse(match.Groups[5].Value, NumberStyles.HexNumber));
        }
    }
}
