/*
 * Holds a mail server's host name, version text, server name, suffix and role text, and derives
 * keys, labels and version identifiers from them. ParseServerVersion splits the version text at
 * dots and matches the leading part against resource strings, then passes the second part to
 * SelectByMinor to pick a specific release. GetExchangeVersion folds that release into a broader
 * version family. HasMailboxRole reads the role text as a flags enum. The text builders join the
 * host name, server fields and suffix with resource-string separators.
 */
using System;
using Ellavan.NOMBA.Exchange;

public sealed class MailboxInfo
{
    private string hostName;
    private string serverVersion;
    private string serverName;
    private string suffix;
    private string address;
    /// <summary>
    /// rawVersion and address are not set by the constructor, so they stay null until their setters
    /// are called.
    /// </summary>
    private string rolesText;
    private string rawVersion;

    public MailboxInfo(string hostName, string serverVersion, string serverName, string suffix, string rolesText)
    {
        this.hostName = hostName;
        this.serverVersion = serverVersion;
        this.serverName = serverName;
        this.suffix = suffix;
        this.rolesText = rolesText;
    }

    /// <summary>
    /// Reads rawVersion, not serverVersion, so it is independent of the text that
    /// ParseServerVersion uses.
    /// </summary>
    public string GetDisplayLabel()
    {
        return rawVersion;
    }

    public void SetDisplayLabel(string value)
    {
        rawVersion = value;
    }

    public string GetRemarks()
    {
        return address;
    }

    public void SetRemarks(string value)
    {
        address = value;
    }

    /// <summary>
    /// The alias pair reads and writes hostName, so SetAlias changes the output of FormatKey,
    /// ToString and BuildDisplayName.
    /// </summary>
    public string GetAlias()
    {
        return hostName;
    }

    public void SetAlias(string value)
    {
        hostName = value;
    }

    public string GetServerVersion()
    {
        return serverVersion;
    }

    public void SetServerVersion(string value)
    {
        serverVersion = value;
    }

    /// <summary>
    /// The category pair maps to serverName, which ToString also prints.
    /// </summary>
    public string GetCategory()
    {
        return serverName;
    }

    public void SetCategory(string value)
    {
        serverName = value;
    }

    public string GetSuffix()
    {
        return suffix;
    }

    public void SetSuffix(string value)
    {
        suffix = value;
    }

    public string GetRolesText()
    {
        return rolesText;
    }

    public string FormatKey()
    {
        // Both hostName and suffix must be non-null here. Lowercasing them makes two instances
        // whose names differ only in case produce the same key.
        return string.Format(ResourceStrings.GetString(884600230), hostName.ToLower(), suffix.ToLower());
    }

    public override string ToString()
    {
        return hostName + ResourceStrings.GetString(884595520) + serverVersion + ResourceStrings.GetString(884595537) + serverName + ResourceStrings.GetString(884595559) + suffix;
    }

    public static string BuildDisplayName(MailboxInfo info)
    {
        // A null suffix throws here. With alias "mx1" and an empty suffix, the result is just
        // "MX1".
        if (info.GetSuffix().Length > 0)
            return info.GetAlias().ToUpper() + ResourceStrings.GetString(884600334) + info.GetSuffix().ToUpper();
        return info.GetAlias().ToUpper();
    }

    public bool HasMailboxRole()
    {
        try
        {
            // Enum.Parse takes member names, including comma-separated lists, or numeric text. A
            // null or unknown value throws and is reported as false.
            ExchangeRoles roles = (ExchangeRoles)Enum.Parse(typeof(ExchangeRoles), rolesText);
            return (roles & ExchangeRoles.MailboxRole) != 0;
        }
        catch (Exception)
        {
            return false;
        }
    }

    public ExchangeVersion GetExchangeVersion()
    {
        switch (ParseServerVersion())
        {
            // Exchange2003 is treated the same as an unparsed version. Each service-pack id
            // collapses into its base family.
            case ExchangeVersionId.Unknown:
            case ExchangeVersionId.Exchange2003:
                return ExchangeVersion.Unknown;
            case ExchangeVersionId.Exchange2007:
            case ExchangeVersionId.Exchange2007SP1:
            case ExchangeVersionId.Exchange2007SP2:
            case ExchangeVersionId.Exchange2007SP3:
                return ExchangeVersion.Exchange2007;
            case ExchangeVersionId.Exchange2010:
            case ExchangeVersionId.Exchange2010SP1:
            case ExchangeVersionId.Exchange2010SP2:
            case ExchangeVersionId.Exchange2010SP3:
                return ExchangeVersion.Exchange2010;
            case ExchangeVersionId.Exchange2013:
                return ExchangeVersion.Exchange2013;
            case ExchangeVersionId.Exchange2016:
                return ExchangeVersion.Exchange2016;
            case ExchangeVersionId.Exchange2019:
                return ExchangeVersion.Exchange2019;
            default:
                return ExchangeVersion.Unknown;
        }
    }

    public ExchangeVersionId ParseServerVersion()
    {
        ExchangeVersionId version = ExchangeVersionId.Unknown;
        try
        {
            if (string.IsNullOrEmpty(serverVersion))
                return ExchangeVersionId.Unknown;

            // Split always yields at least one element, so parts[0] exists. For "a.b.c", major is
            // "a" and minor is "b", and later parts are ignored.
            string[] parts = serverVersion.Trim().Split('.');
            string major = parts[0];
            string minor = parts.Length >= 2 ? parts[1] : null;

            if (major == ResourceStrings.GetString(884596652))
                version = ExchangeVersionId.Exchange2003;
            else if (major == ResourceStrings.GetString(884596660))
                version = SelectByMinor(minor, ExchangeVersionId.Exchange2007, ExchangeVersionId.Exchange2007SP1, ExchangeVersionId.Exchange2007SP2, ExchangeVersionId.Exchange2007SP3);
            else if (major == ResourceStrings.GetString(884596668))
                version = SelectByMinor(minor, ExchangeVersionId.Exchange2010, ExchangeVersionId.Exchange2010SP1, ExchangeVersionId.Exchange2010SP2, ExchangeVersionId.Exchange2010SP3);
            else if (major == ResourceStrings.GetString(884596677))
                version = SelectByMinor(minor, ExchangeVersionId.Exchange2013, ExchangeVersionId.Exchange2016, ExchangeVersionId.Exchange2019);
            else
                version = ExchangeVersionId.Unknown;
        }
        catch (Exception)
        {
        }
        // If an exception occurs before a branch assigns version, the method returns Unknown.
        return version;
    }

    private static ExchangeVersionId SelectByMinor(string minor, params ExchangeVersionId[] versions)
    {
        // A missing minor part selects the first, base id.
        if (string.IsNullOrEmpty(minor) || minor == ResourceStrings.GetString(884596686))
            return versions[0];
        // The Length guards stop a minor part that matches a later string from indexing past a
        // shorter id list.
        if (versions.Length > 1 && minor == ResourceStrings.GetString(884596694))
            return versions[1];
        if (versions.Length > 2 && minor == ResourceStrings.GetString(884596702))
            return versions[2];
        if (versions.Length > 3 && minor == ResourceStrings.GetString(884596710))
            return versions[3];
        // Any minor part that matches nothing falls back to the base id.
        return versions[0];
    }
}
