/*
 * Reads and writes named values under one registry path. The path is built on first use from an
 * HKEY_LOCAL_MACHINE subkey plus ServiceStarter.DefaultSettingsPath and then kept. Reads fall back
 * to the default on any error; writes let errors through.
 */
using System.IO;
using Microsoft.Win32;

internal static class RegistryStore
{
    private static string _registryPath;

    public static string GetRegistryPath()
    {
        string path = _registryPath;
        if (path == null)
        {
            path = BuildRegistryPath();
        }
        _registryPath = path;
        return _registryPath;
    }

    private static string BuildRegistryPath()
    {
        string path = EllaVanLib.DB_Utils.GetWorkedRegistryKey(ResourceStrings.GetString(884604688), Registry.LocalMachine, true).Name;
        path = Path.Combine(path, ServiceStarter.DefaultSettingsPath);
        return path;
    }

    public static object ReadValue(string name, object defaultValue)
    {
        try
        {
            // Registry.GetValue returns the default for a missing value name and null for a
            // missing key.
            return Registry.GetValue(GetRegistryPath(), name, defaultValue);
        }
        catch
        {
            return defaultValue;
        }
    }

    public static void WriteValue(string name, object value)
    {
        Registry.SetValue(GetRegistryPath(), name, value);
    }
}
