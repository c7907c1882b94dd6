using System;
using System.IO;
using Ellavan.AuditCoreHelpers.ConfigurationDataModel;

/// <summary>
/// Responsible for generating folder paths in the storage location
/// </summary>
internal sealed class ArchivePaths
{
    private readonly string _shortTermArchivePath;

    public ArchivePaths(string shortTermArchivePath)
    {
        _shortTermArchivePath = shortTermArchivePath;
    }

    public string GetArchivePath() => _shortTermArchivePath;

    public string GetStagingFolder() => Path.Combine(GetArchivePath(), ".Ellavan MailboxAuditLog");

    public string GetArchiveFolder() => Path.Combine(GetArchivePath(), ".Settings");
    public string GetScopeFolder(ScopeCommonSettings settings) => Path.Combine(GetArchiveFolder(), settings.Name);
    public string GetContainerFolder(Guid itemAuditSystemId) => Path.Combine(GetArchivePath(), itemAuditSystemId.ToString("D"));

    public string GetWorkingFolder(Guid itemAuditSystemId) => Path.Combine(GetContainerFolder(itemAuditSystemId), "SubscribedLogs");

    public string GetPrefixedFolder(Guid itemAuditSystemId) => Path.Combine(GetArchivePath(), ".Archive" + itemAuditSystemId.ToString("D"));

    public string GetNestedFolder(Guid itemAuditSystemId) => Path.Combine(GetPrefixedFolder(itemAuditSystemId), ".Logs");

    public string GetContainerSubfolder(Guid itemAuditSystemId) => Path.Combine(GetNestedFolder(itemAuditSystemId), "ShortTermArchive");
}
