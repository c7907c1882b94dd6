/*
 * Builds folder paths under one root directory that is passed to the constructor. Each getter
 * joins that root with fixed folder names, or with a GUID in "D" format (hyphenated, no braces),
 * and some getters nest on others. The methods only compute strings and never touch the disk. For
 * example, root R and id G give R/.ArchiveG/.Logs/ShortTermArchive.
 */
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

    public string GetSettingsFolder() => Path.Combine(GetArchivePath(), ".Settings");
    public string GetScopeFolder(ScopeCommonSettings settings) => Path.Combine(GetSettingsFolder(), settings.Name);
    public string GetContainerFolder(Guid itemAuditSystemId) => Path.Combine(GetArchivePath(), itemAuditSystemId.ToString("D"));

    public string GetSubscribedLogsFolder(Guid itemAuditSystemId) => Path.Combine(GetContainerFolder(itemAuditSystemId), "SubscribedLogs");

    /// <summary>
    /// ".Archive" is joined straight to the GUID with no separator, so the result is one folder
    /// named like ".Archive1b2c…" next to the plain GUID folder.
    /// </summary>
    public string GetContainerArchiveFolder(Guid itemAuditSystemId) => Path.Combine(GetArchivePath(), ".Archive" + itemAuditSystemId.ToString("D"));

    public string GetContainerLogsFolder(Guid itemAuditSystemId) => Path.Combine(GetContainerArchiveFolder(itemAuditSystemId), ".Logs");

    public string GetShortTermArchiveFolder(Guid itemAuditSystemId) => Path.Combine(GetContainerLogsFolder(itemAuditSystemId), "ShortTermArchive");
}
