// Stand-in for Ellavan.Common.Services.Time: date comparison and the DWORD (seconds since 1970 UTC) times of log file names.
using System;
using System.Collections.Generic;

namespace Ellavan.Common.Services.Time
{
    public sealed class DateTimeComparer : IComparer<DateTime>
    {
        public int Compare(DateTime x, DateTime y) => x.ToUniversalTime().CompareTo(y.ToUniversalTime());
    }

    public static class DateTimeFunctions
    {
        public static DateTime DWORDToTime(uint seconds) => DateTime.UnixEpoch.AddSeconds(seconds);
    }
}
