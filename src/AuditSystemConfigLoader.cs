/*
 * Copies audit settings from a configuration server tree into an AuditMailSettings object.
 * ApplyConfiguration runs the common settings updater first, then reads the system, notifications
 * and recipients nodes in that order, returning at the first missing node so later settings keep
 * their earlier values.
 */
using System;
using System.Linq;
using Ellavan.AuditCore;
using Ellavan.AuditCoreHelpers.ConfigServerHelpers;

internal sealed class AuditSystemConfigLoader
{
    private readonly Guid m_configurationId;
    private readonly IConfigServer m_configServer;
    private readonly Guid m_settingsId = AuditMailSettings.DefaultSettingsId;

    public AuditSystemConfigLoader(Guid configurationId, IConfigServer configServer)
    {
        m_configurationId = configurationId;
        m_configServer = configServer;
    }

    internal void ApplyConfiguration(AuditMailSettings settings)
    {
        var updater = new AuditSystemCommonSettingsUpdater(m_configServer, m_settingsId, m_configurationId);
        updater.UpdateAuditSystemCommonSettings(settings);
        settings.SetCopyEnabled(settings.Agents);
        IACNode auditedSystemNode = EllavanAuditorNodesProvider.GetAuditedSystemNode(m_configServer, m_configurationId, m_settingsId);
        IACNode systemNode = auditedSystemNode.CheckChildByName(LookupKeys.SystemNodeName);
        if (systemNode == null)
        {
            return;
        }
        // The AND can only switch Enabled off: true stays true only if the attribute is true, and
        // a missing attribute counts as false.
        settings.Enabled &= systemNode.GetAttributeBool(LookupKeys.EnabledAttribute, false);
        // AutoAudit is overwritten outright and is true when the attribute is absent.
        settings.AutoAudit = systemNode.GetAttributeBool(LookupKeys.AutoAuditAttribute, true);
        IACNode notificationNode = systemNode.CheckChildByName(LookupKeys.NotificationsNodeName);
        if (notificationNode == null)
        {
            return;
        }
        settings.SetNotificationsEnabled(notificationNode.GetAttributeBool(LookupKeys.NotificationsEnabledAttribute, false));
        settings.SetDigestEnabled(notificationNode.GetAttributeBool(LookupKeys.DigestAttribute, false));
        IACNode recipientsNode = notificationNode.CheckChildByName(LookupKeys.RecipientsNodeName);
        if (recipientsNode == null)
        {
            return;
        }
        // Clearing first makes the node's children replace the recipient list instead of appending
        // to it.
        settings.GetRecipients().Clear();
        settings.GetRecipients().AddRange(recipientsNode.GetChildrenDict().Values.Select(node => ContainerConfigurationLoader.ConvertTo(node)));
    }
}
