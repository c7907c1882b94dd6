/*
 * Reads a string or integer from one of two HKEY_LOCAL_MACHINE subkeys, chosen by process bitness.
 * It returns the caller's default when the value is missing or the read fails, and logs the
 * failure.
 */
using System;
using System.Diagnostics;
using Microsoft.Win32;

public static class RegistryValues
{
    public static string ReadStringValue(string name, string defaultValue)
    {
        try
        {
            object value = ReadRawValue(name);
            if (value != null)
            {
                // A value of another registry type makes the cast throw; the error is logged and
                // the default returned.
                return (string)value;
            }
        }
        catch (Exception ex)
        {
            Trace.TraceError(ResourceStrings.GetString(884590569), ex.ToString());
        }
        return defaultValue;
    }

    public static int ReadIntValue(string name, int defaultValue)
    {
        try
        {
            object value = ReadRawValue(name);
            if (value != null)
            {
                return Convert.ToInt32(value);
            }
        }
        catch (Exception ex)
        {
            Trace.TraceError(ResourceStrings.GetString(884590569), ex.ToString());
        }
        return defaultValue;
    }

    private static object ReadRawValue(string name)
    {
        RegistryKey key = null;
        // IntPtr.Size is 8 in a 64-bit process, so the choice follows the process, not the OS.
        if (IntPtr.Size == 8)
        {
            key = Registry.LocalMachine.OpenSubKey(ResourceStrings.GetString(884604619));
        }
        else
        {
            key = Registry.LocalMachine.OpenSubKey(ResourceStrings.GetString(884604453));
        }
        using (key)
        {
            // A missing subkey leaves key null and this throws; both callers then return the
            // default.
            return key.GetValue(name);
        }
    }
}
