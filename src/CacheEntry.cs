/*
 * Holds one config string and its timestamp as a mutable struct, so changing a copy read from a
 * dictionary leaves the stored entry unchanged.
 */
using System;

public struct CacheEntry
{
    [System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)]
    string _Config;

    [System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)]
    DateTime _Timestamp;

    public string GetValue()
    {
        return _Config;
    }

    public void SetValue(string value)
    {
        _Config = value;
    }

    public DateTime GetTimestamp()
    {
        return _Timestamp;
    }

    public void SetTimestamp(DateTime value)
    {
        _Timestamp = value;
    }
}
