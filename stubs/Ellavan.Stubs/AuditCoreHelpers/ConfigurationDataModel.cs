// Stand-in for Ellavan.AuditCoreHelpers.ConfigurationDataModel: the settings objects the configuration server fills
// (common settings, the container's audit system settings, the scopes).
using System;
using System.Collections.Generic;
using System.Security;

namespace Ellavan.AuditCoreHelpers.ConfigurationDataModel
{
    public sealed class AuditArchive
    {
        public string ShortTermArchivePath { get; set; }
    }

    public sealed class CommonSettings
    {
        public AuditArchive AuditArchive { get; set; } = new AuditArchive();
    }

    [Serializable]
    public sealed class MailAddressInfo
    {
        public MailAddressInfo() { }

        public MailAddressInfo(string mail, bool isChecked)
        {
            Mail = mail;
            Checked = isChecked;
        }

        public string Mail { get; set; }
        public bool Checked { get; set; }
        public override string ToString() => Mail + (Checked ? "" : " (unchecked)");
    }

    public sealed class AccountInfo
    {
        public AccountInfo() { }

        public AccountInfo(string userName, SecureString password)
        {
            UserName = userName;
            Password = password;
        }

        public string UserName { get; set; }
        public SecureString Password { get; set; }
    }

    // The settings of one audit system (the container's monitoring plan).
    public class AuditSystemCommonSettings
    {
        public AuditSystemCommonSettings(Guid id)
        {
            Id = id;
        }

        public Guid Id { get; set; }
        public Guid ContainerId { get; set; }
        public string ContainerName { get; set; }
        public bool Enabled { get; set; }
        public bool AutoAudit { get; set; }
        public bool Agents { get; set; }
        public bool AttachDetailsAsCSV { get; set; }
        public bool CompressAttachments { get; set; }
        public List<MailAddressInfo> SummaryReportRecipients { get; set; } = new List<MailAddressInfo>();
    }

    // One monitored scope (a domain) of a container.
    public sealed class ScopeCommonSettings
    {
        public Guid Id { get; set; }
        public string Name { get; set; }
        public string Type { get; set; }
        public Guid ContainerId { get; set; }
        public bool Enabled { get; set; } = true;
        public AccountInfo AccountInfo { get; set; } = new AccountInfo();
        public override string ToString() => Name + " (" + Id.ToString("D") + ")";
    }

    public sealed class CommonContainerConfiguration
    {
        public Guid Id { get; set; }
        public CommonSettings CommonSettings { get; set; } = new CommonSettings();
        public AuditSystemCommonSettings AuditSystemSettings { get; set; }
        public List<ScopeCommonSettings> ScopeCommonSettings { get; set; } = new List<ScopeCommonSettings>();
    }
}
