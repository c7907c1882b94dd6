using System.Net.NetworkInformation;
using Ellavan.AuditCore;
using Ellavan.AuditCoreHelpers.ConfigurationDataModel;
using Ellavan.AuditCoreHelpers.LicenseHelper;
using Ellavan.Common.Reporting.MailNotification;
using NOMBA.DataModel;
using System;
using System.Collections.Generic;
using Ellavan.Common.Services;

internal sealed class ReportBuilder
{
    public static ReportMetaInfo CreateReportMetaInfo(AuditSystemCommonSettings settings)
    {
        IPGlobalProperties properties = IPGlobalProperties.GetIPGlobalProperties();
        LicenseManager licenseManager = new LicenseManager(settings.Id);
        // ComputerFqdn is the host name, the separator and the domain name, lowercased. The domain
        // part is dropped when empty, so host SRV alone gives srv.
        ReportMetaInfo metaInfo = new ReportMetaInfo
        {
            ProductCode = ResourceStrings.GetString(884590258),
            ProductDisplayName = AuditPaths.GetProductName(),
            ComputerFqdn = (properties.HostName + (string.IsNullOrEmpty(properties.DomainName) ? string.Empty : ResourceStrings.GetString(884600334) + properties.DomainName)).ToLower(),
            DaysLeft = licenseManager.GetDaysLeft,
            LicenseType = licenseManager.Type,
            IsOutOfCompliance = new LicenseVerifier().IsOutOfCompliance(),
            DisplayWorkstation = false,
            ContainsChangesInAttachment = settings.AttachDetailsAsCSV,
            AttachmentFileName = ResourceStrings.GetString(884590268),
            CompressAttachment = settings.CompressAttachments
        };
        return metaInfo;
    }

    public static string GetModeLabel(AuditMailSettings settings)
    {
        return settings.GetCopyEnabled() ? AuditPaths.GetDetailedModeLabel() : AuditPaths.GetSummaryModeLabel();
    }

    public static List<IACNode> BuildIacNodes(AuditSystemCommonSettings settings, List<Change> changes)
    {
        List<IACNode> nodes = new List<IACNode>();
        ChangeNodeProvider provider = new ChangeNodeProvider(settings);
        // One change may yield several nodes; change order is kept.
        changes.ForEach(change =>
        {
            nodes.AddRange(provider.ConvertChange(change));
        });
        return nodes;
    }

    /// <summary>
    /// Ignores a null list and null elements, then empties the list so its nodes cannot be disposed
    /// again through it.
    /// </summary>
    public static void DisposeAndClear(List<IACNode> nodes)
    {
        if (nodes == null)
            return;

        foreach (var node in nodes)
        {
            if (node != null)
            {
                node.Dispose();
            }
        }

        nodes.Clear();
    }
}
