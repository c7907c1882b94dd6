using System;

public static class ArgumentValidator
{
    public static void ThrowIfNull(object value, string name)
    {
        if (value == null)
        {
            throw new ArgumentNullException(name);
        }
    }

    /// <summary>
    /// Rejects empty strings as well as null, with ArgumentException in both cases.
    /// </summary>
    public static void ThrowIfNullOrEmpty(string value, string name)
    {
        if (string.IsNullOrEmpty(value))
        {
            throw new ArgumentException(name + ResourceStrings.GetString(884596718), name);
        }
    }

    /// <summary>
    /// Only Guid.Empty is rejected; any other value passes.
    /// </summary>
    public static void ThrowIfEmptyGuid(Guid value, string name)
    {
        if (value == Guid.Empty)
        {
            throw new ArgumentException(name + ResourceStrings.GetString(884596494), name);
        }
    }
}
