/// <summary>
/// Reads a set of integer settings and one on/off flag. Each getter looks up a name with
/// ResourceStrings.GetString using a fixed numeric id, then passes that name and a literal second
/// argument to RegistryValues.ReadIntValue. Nothing is cached here, so every call repeats the read
/// and returns the current result. No state is shared, so the methods can be called in any order.
/// </summary>
public static class ConfigDefaults
{
    public static int GetRetryLimit()
    {
        int value = RegistryValues.ReadIntValue(ResourceStrings.GetString(884603303), 5);
        return value;
    }

    public static int GetConcurrencyLimit()
    {
        int value = RegistryValues.ReadIntValue(ResourceStrings.GetString(884603327), 10);
        return value;
    }

    public static int GetThreadCount()
    {
        int value = RegistryValues.ReadIntValue(ResourceStrings.GetString(884603350), 4);
        return value;
    }

    public static int GetMaxAgeSeconds()
    {
        // 10800 seconds is three hours, three times the 3600 that GetHourIntervalSeconds passes.
        int value = RegistryValues.ReadIntValue(ResourceStrings.GetString(884603377), 10800);
        return value;
    }

    public static int GetHourIntervalSeconds()
    {
        int value = RegistryValues.ReadIntValue(ResourceStrings.GetString(884603144), 3600);
        return value;
    }

    public static int GetPageSize()
    {
        int value = RegistryValues.ReadIntValue(ResourceStrings.GetString(884603170), 400);
        return value;
    }

    public static int GetDelaySeconds()
    {
        // The second argument here is 0, while every other getter passes a positive number.
        int value = RegistryValues.ReadIntValue(ResourceStrings.GetString(884603196), 0);
        return value;
    }

    public static int GetMinuteIntervalSeconds()
    {
        int value = RegistryValues.ReadIntValue(ResourceStrings.GetString(884603222), 60);
        return value;
    }

    public static int GetHalfMinuteSeconds()
    {
        int value = RegistryValues.ReadIntValue(ResourceStrings.GetString(884603248), 30);
        return value;
    }

    public static int GetAttemptLimit()
    {
        int value = RegistryValues.ReadIntValue(ResourceStrings.GetString(884603023), 3);
        return value;
    }

    public static bool IsFeatureEnabled()
    {
        // Only a result of exactly 1 counts as enabled, so 0, 2 or -1 all give false.
        bool enabled = RegistryValues.ReadIntValue(ResourceStrings.GetString(884603050), 1) == 1;
        return enabled;
    }
}
