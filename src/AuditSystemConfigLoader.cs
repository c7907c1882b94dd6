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
        IACNode systemNode = auditedSystemNode.CheckChildByName(LookupKeys.SettingKeyTwo);
        if (systemNode == null)
        {
            return;
        }
        settings.Enabled &= systemNode.GetAttributeBool(LookupKeys.SettingKeyThree, false);
        settings.AutoAudit = systemNode.GetAttributeBool(LookupKeys.SettingKeyOne, true);
        IACNode notificationNode = systemNode.CheckChildByName(LookupKeys.SettingKeyFour);
        if (notificationNode == null)
        {
            return;
        }
        settings.SetNotificationsEnabled(notificationNode.GetAttributeBool(LookupKeys.SettingKeyFive, false));
        settings.SetDigestEnabled(notificationNode.GetAttributeBool(LookupKeys.SettingKeySix, false));
        IACNode recipientsNode = notificationNode.CheckChildByName(LookupKeys.SettingKeyEight);
        if (recipientsNode == null)
        {
            return;
        }
        settings.GetRecipients().Clear();
        settings.GetRecipients().AddRange(recipientsNode.GetChildrenDict().Values.Select(node => ContainerConfigurationLoader.ConvertTo(node)));
    }
}
