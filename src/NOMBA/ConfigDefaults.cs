public static class ConfigDefaults
{
    public static int GetRetryLimit()
    {
        return RegistryValues.ReadIntValue(ResourceStrings.GetString(884603303), 5);
    }

    public static int GetConcurrencyLimit()
    {
        return RegistryValues.ReadIntValue(ResourceStrings.GetString(884603327), 10);
    }

    public static int GetThreadCount()
    {
        return RegistryValues.ReadIntValue(ResourceStrings.GetString(884603350), 4);
    }

    public static int GetMaxAgeSeconds()
    {
        return RegistryValues.ReadIntValue(ResourceStrings.GetString(884603377), 10800);
    }

    public static int GetHourIntervalSeconds()
    {
        return RegistryValues.ReadIntValue(ResourceStrings.GetString(884603144), 3600);
    }

    public static int GetPageSize()
    {
        return RegistryValues.ReadIntValue(ResourceStrings.GetString(884603170), 400);
    }

    public static int GetDelaySeconds()
    {
        return RegistryValues.ReadIntValue(ResourceStrings.GetString(884603196), 0);
    }

    public static int GetMinuteIntervalSeconds()
    {
        return RegistryValues.ReadIntValue(ResourceStrings.GetString(884603222), 60);
    }

    public static int GetHalfMinuteSeconds()
    {
        return RegistryValues.ReadIntValue(ResourceStrings.GetString(884603248), 30);
    }

    public static int GetAttemptLimit()
    {
        return RegistryValues.ReadIntValue(ResourceStrings.GetString(884603023), 3);
    }

    public static bool IsFeatureEnabled()
    {
        return RegistryValues.ReadIntValue(ResourceStrings.GetString(884603050), 1) == 1;
    }
}
