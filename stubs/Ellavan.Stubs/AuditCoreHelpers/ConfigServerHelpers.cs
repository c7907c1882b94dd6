// Stand-in for Ellavan.AuditCoreHelpers.ConfigServerHelpers: the configuration server is one XML file of node trees
// (path from NOMBA_CONFIG); the updaters and providers fill the settings objects from its nodes.
// File shape: <Configuration> <CommonSettings [Id]><AuditArchive ShortTermArchivePath/></CommonSettings> <MetaConfiguration .../>
// <Container Id Name Enabled AutoAudit Agents AttachDetailsAsCSV CompressAttachments> <SummaryReportRecipients><Recipient Mail Checked/>...
// <NOMBA Enabled AutoAudit><Notifications Enabled Digest><Recipients><Recipient Mail Checked/>... <Scope Id Name Type Enabled><Account UserName Password/>
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml.Linq;
using Ellavan.AuditCore;
using Ellavan.AuditCoreHelpers.ConfigurationDataModel;
using Ellavan.StandIn;

namespace Ellavan.AuditCoreHelpers.ConfigServerHelpers
{
    public static class ConfigServerFactory
    {
        private static readonly object sync = new object();
        private static XmlConfigServer cached;

        public static IConfigServer GetInstance()
        {
            string path = StandInSettings.ConfigPath;
            lock (sync)
            {
                if (!File.Exists(path)) throw new FileNotFoundException("The configuration file (NOMBA_CONFIG) does not exist: " + path, path);
                DateTime stamp = File.GetLastWriteTimeUtc(path);
                if (cached == null || cached.Path != path || cached.Stamp != stamp)
                {
                    cached = new XmlConfigServer(path, stamp, ACNodeXml.FromXml(XDocument.Load(path).Root));
                }
                return cached;
            }
        }

        private sealed class XmlConfigServer : IConfigServer
        {
            public XmlConfigServer(string path, DateTime stamp, IACNode root)
            {
                Path = path;
                Stamp = stamp;
                Root = root;
            }

            public string Path { get; }
            public DateTime Stamp { get; }
            public IACNode Root { get; }
        }
    }

    // Node lookups shared by the updaters.
    internal static class ConfigNodes
    {
        public static IEnumerable<IACNode> OfType(IACNode parent, string type) =>
            parent.Children.Where(c => string.Equals(c.NodeType, type, StringComparison.OrdinalIgnoreCase));

        public static Guid Id(IACNode node) => Guid.TryParse(node.GetAttributeString("Id", null), out Guid id) ? id : Guid.Empty;

        public static IACNode Container(IConfigServer server, Guid containerId) =>
            OfType(server.Root, "Container").FirstOrDefault(c => Id(c) == containerId)
            ?? throw new InvalidOperationException("Container " + containerId + " is not in the configuration file.");

        public static string FullPath(string path) => string.IsNullOrEmpty(path) ? path : System.IO.Path.GetFullPath(path);

        public static List<MailAddressInfo> Addresses(IACNode list) =>
            list == null ? new List<MailAddressInfo>() : list.Children.Select(ContainerConfigurationLoader.ConvertTo).Where(m => m.Mail != null).ToList();
    }

    public sealed class CommonSettingsUpdater
    {
        private readonly IConfigServer server;
        private readonly Guid settingsId;

        public CommonSettingsUpdater(IConfigServer server, Guid settingsId)
        {
            this.server = server;
            this.settingsId = settingsId;
        }

        // Applies the CommonSettings nodes without an Id and those with this updater's Id.
        public void UpdateCommonSettings(CommonSettings settings) => Apply(server, settingsId, settings, true);

        internal static void Apply(IConfigServer server, Guid id, CommonSettings settings, bool includeShared)
        {
            foreach (IACNode node in ConfigNodes.OfType(server.Root, "CommonSettings"))
            {
                Guid nodeId = ConfigNodes.Id(node);
                if (!(nodeId == id || (includeShared && nodeId == Guid.Empty))) continue;
                IACNode archive = node.CheckChildByName("AuditArchive");
                string path = archive?.GetAttributeString("ShortTermArchivePath", null);
                if (!string.IsNullOrEmpty(path)) settings.AuditArchive.ShortTermArchivePath = ConfigNodes.FullPath(path);
            }
        }

        internal IConfigServer Server => server;
    }

    // The common settings of the inner updater, then those stored under its own id.
    public sealed class CommonSettingsUpdaterAccumulated
    {
        private readonly Guid id;
        private readonly CommonSettingsUpdater inner;

        public CommonSettingsUpdaterAccumulated(Guid id, CommonSettingsUpdater inner)
        {
            this.id = id;
            this.inner = inner;
        }

        public void UpdateCommonSettings(CommonSettings settings)
        {
            inner.UpdateCommonSettings(settings);
            CommonSettingsUpdater.Apply(inner.Server, id, settings, false);
        }
    }

    public sealed class AuditSystemCommonSettingsUpdater
    {
        private readonly IConfigServer server;
        private readonly Guid containerId;

        public AuditSystemCommonSettingsUpdater(IConfigServer server, Guid settingsId, Guid containerId)
        {
            this.server = server;
            this.containerId = containerId;
        }

        public void UpdateAuditSystemCommonSettings(AuditSystemCommonSettings settings)
        {
            IACNode node = ConfigNodes.Container(server, containerId);
            settings.ContainerId = containerId;
            settings.ContainerName = node.Name;
            settings.Enabled = node.GetAttributeBool("Enabled", true);
            settings.AutoAudit = node.GetAttributeBool("AutoAudit", false);
            settings.Agents = node.GetAttributeBool("Agents", false);
            settings.AttachDetailsAsCSV = node.GetAttributeBool("AttachDetailsAsCSV", false);
            settings.CompressAttachments = node.GetAttributeBool("CompressAttachments", false);
            settings.SummaryReportRecipients = ConfigNodes.Addresses(node.CheckChildByName("SummaryReportRecipients"));
        }
    }

    public sealed class ScopeCommonSettingsUpdater
    {
        private readonly IConfigServer server;
        private readonly Guid containerId;
        private readonly Guid scopeId;

        public ScopeCommonSettingsUpdater(IConfigServer server, Guid containerId, Guid scopeId)
        {
            this.server = server;
            this.containerId = containerId;
            this.scopeId = scopeId;
        }

        public void UpdateSettings(ScopeCommonSettings settings)
        {
            IACNode scope = ConfigNodes.OfType(ConfigNodes.Container(server, containerId), "Scope").FirstOrDefault(s => ConfigNodes.Id(s) == scopeId)
                ?? throw new InvalidOperationException("Scope " + scopeId + " is not in container " + containerId + ".");
            Fill(scope, containerId, settings);
        }

        internal static ScopeCommonSettings Fill(IACNode scope, Guid containerId, ScopeCommonSettings settings)
        {
            settings.Id = ConfigNodes.Id(scope);
            settings.Name = scope.Name;
            settings.Type = scope.GetAttributeString("Type", "Domain");
            settings.ContainerId = containerId;
            settings.Enabled = scope.GetAttributeBool("Enabled", true);
            IACNode account = scope.CheckChildByName("Account");
            settings.AccountInfo = new AccountInfo(account?.GetAttributeString("UserName", null),
                Ellavan.Common.Services.Security.SecureStringServices.StringToSecureString(account?.GetAttributeString("Password", string.Empty) ?? string.Empty));
            return settings;
        }
    }

    public sealed class CommonContainerConfigurationProvider
    {
        private readonly Guid containerId;
        private readonly Guid settingsId;

        public CommonContainerConfigurationProvider(Guid containerId, Guid settingsId)
        {
            this.containerId = containerId;
            this.settingsId = settingsId;
        }

        public CommonContainerConfiguration GetConfiguration()
        {
            IConfigServer server = ConfigServerFactory.GetInstance();
            var configuration = new CommonContainerConfiguration { Id = containerId, AuditSystemSettings = new AuditSystemCommonSettings(settingsId) };
            new CommonSettingsUpdater(server, settingsId).UpdateCommonSettings(configuration.CommonSettings);
            new AuditSystemCommonSettingsUpdater(server, settingsId, containerId).UpdateAuditSystemCommonSettings(configuration.AuditSystemSettings);
            foreach (IACNode scope in ConfigNodes.OfType(ConfigNodes.Container(server, containerId), "Scope"))
            {
                configuration.ScopeCommonSettings.Add(ScopeCommonSettingsUpdater.Fill(scope, containerId, new ScopeCommonSettings()));
            }
            return configuration;
        }
    }

    public static class EllavanAuditorNodesProvider
    {
        // The audited system's node: the container node (it holds the NOMBA child).
        public static IACNode GetAuditedSystemNode(IConfigServer server, Guid containerId, Guid settingsId) => ConfigNodes.Container(server, containerId);
    }

    public static class ContainerConfigurationLoader
    {
        public static MailAddressInfo ConvertTo(IACNode node) =>
            new MailAddressInfo(node.GetAttributeString("Mail", null) ?? node.GetAttributeString("Value", null), node.GetAttributeBool("Checked", true));
    }

    // Upload tuning (root node MetaConfiguration, all attributes optional).
    public sealed class MetaConfigurationLoader
    {
        public MetaConfigurationLoader(Guid auditSystemId)
        {
            IACNode node = ConfigNodes.OfType(ConfigServerFactory.GetInstance().Root, "MetaConfiguration").FirstOrDefault() ?? new ACNode();
            AuditCoreCopyRetryCount = Int(node, "AuditCoreCopyRetryCount", 3);
            AuditCoreCopyRetryDelayMilliseconds = Int(node, "AuditCoreCopyRetryDelayMilliseconds", 500);
            AuditCoreCopyRetryDelayMultiplier = Int(node, "AuditCoreCopyRetryDelayMultiplier", 2);
            ActivityRecordUploadBatchSize = Int(node, "ActivityRecordUploadBatchSize", 500);
        }

        public int AuditCoreCopyRetryCount { get; }
        public int AuditCoreCopyRetryDelayMilliseconds { get; }
        public int AuditCoreCopyRetryDelayMultiplier { get; }
        public int ActivityRecordUploadBatchSize { get; }

        private static int Int(IACNode node, string name, int defaultValue) =>
            int.TryParse(node.GetAttributeString(name, null), out int value) ? value : defaultValue;
    }
}
