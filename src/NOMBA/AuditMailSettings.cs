/*
 * Defines mail send types and the audit mail settings, which pass a fixed ID, parsed from a
 * resource string, to their base and hold notification, digest and copy flags plus a recipient
 * list. Setters store values as given, so the recipient list is shared with callers, not copied.
 */
using System.Security;
using System;
using System.Collections.Generic;
using Ellavan.AuditCoreHelpers.ConfigurationDataModel;
using Ellavan;

namespace NOMBA
{
    internal enum MailSendType
    {
        NotDefined,
        SendAs,
        SendOnBehalf,
    }
}

public sealed class AuditMailSettings : AuditSystemCommonSettings
{
    private bool notificationsEnabled;
    private bool digestEnabled;
    private List<MailAddressInfo> recipients;
    private bool copyEnabled;

    public AuditMailSettings()
        : base(DefaultSettingsId)
    {
        // Recipients start as an empty list, not null.
        SetRecipients(new List<MailAddressInfo>());
    }

    /// <summary>
    /// Must stay above DefaultSettingsId, because static initializers run in text order; moved
    /// below, it would still be null when the Guid constructor reads it, which throws.
    /// </summary>
    private static string defaultSettingsIdText = ResourceStrings.GetString(884598458);
    public static readonly Guid DefaultSettingsId = new Guid(defaultSettingsIdText);

    public bool GetNotificationsEnabled()
    {
        return notificationsEnabled;
    }

    public void SetNotificationsEnabled(bool value)
    {
        notificationsEnabled = value;
    }

    public bool GetDigestEnabled()
    {
        return digestEnabled;
    }

    public void SetDigestEnabled(bool value)
    {
        digestEnabled = value;
    }

    public List<MailAddressInfo> GetRecipients()
    {
        return recipients;
    }

    public void SetRecipients(List<MailAddressInfo> value)
    {
        recipients = value;
    }

    public bool GetCopyEnabled()
    {
        return copyEnabled;
    }

    public void SetCopyEnabled(bool value)
    {
        copyEnabled = value;
    }
}
