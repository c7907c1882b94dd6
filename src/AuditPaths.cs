// The program's second string table: file and folder names, report and health texts.
internal static class AuditPaths
{
    // Default content of the module settings file (StartupConfigurator), Name=Value lines.
    public static string GetDefaultModuleSettings() => "ScopeRunningTimeout=0\nContainerThreadPoolMinThreads=8\nContainerThreadPoolMaxThreads=32\nScopeThreadPoolMinThreads=4\nScopeThreadPoolMaxThreads=16\n";

    // Id of the accumulated common settings of the container run.
    public static string GetAccumulatedSettingsId() => "5d0c6e8a-3b1f-4e47-9a2d-7c5e1f0b9a32";

    public static string GetTrialExpiredMessage() => "The NOMBA trial period has expired; mailbox access is no longer audited. Contact Ellavan to purchase a license.";

    public static string GetLicenseExpiredMessage() => "The NOMBA license has expired; mailbox access is no longer audited. Renew the license to resume auditing.";

    public static string GetProductName() => "Non-owner Mailbox Access Reporter for Exchange";

    public static string GetDetailedModeLabel() => "Detailed (every access)";

    public static string GetSummaryModeLabel() => "Summary (repeated accesses within 30 minutes merged)";

    public static string GetFolderLabel() => "Folder";

    public static string GetMailboxItemLabel() => "Mailbox item";

    public static string GetMailboxLabel() => "Mailbox";

    public static string GetFailedStatusFormat() => "Cannot save the state of the collected mailbox audit logs: {0}";

    public static string GetProcessingFailedText() => "process the collected mailbox audit logs: ";

    public static string GetInvalidFileNameMessage() => "The file name is not a mailbox audit log name.";

    public static string GetUnknownOwnersWarning() => "Some mailbox owners could not be found in Active Directory; their mailbox access events are not reported.";

    // The report's first line when the mailbox audit logs hold non-owner access.
    public static string GetNonOwnerAccessFoundText() => "Non-owner access to mailboxes was found in the mailbox audit logs.";

    // ExchangeChecker: AuditEnabled values that need no warning (GetAuditDisabledValue only on Exchange 2019, which audits by default).
    public static string GetAuditEnabledValue() => "True";

    public static string GetAuditDisabledValue() => "False";

    public static string GetPowershellConnectionErrorFormat() => "Cannot connect to the Exchange server {0} through PowerShell: {1}";

    public static string GetAuditNotEnabledFormat() => "Mailbox audit logging is not enabled for the mailbox {0} on the Exchange server {1}.";

    public static string GetSidResolveErrorFormat() => "Cannot resolve the SID {0} in the domain {1}: {2}";

    // Default content of an omit file (OmitProtectedObjects_NOMBA.cfg).
    public static string GetDefaultOmitFileContent() => "# Exchange servers (host.domain) to leave out of NOMBA auditing, one a line; * and ? are wildcards.\n";

    // The audit configurator, a program in NOMBA's folder (ReportLauncher), and where its converted files go.
    public static string GetConverterFileName() => "NOMBA.Configurator";

    public static string GetConvertedFolderName() => "Converted";

    public static string GetConvertedFileNameFormat() => "{0}_{1}.xml";

    // AuditFileArchiver: the change files and the folder of the files ready for the node.
    public static string GetStorageName() => "Changes.csv";

    public static string GetAlternateStorageName() => "Messages.csv";

    public static string GetReadyFolderName() => "Ready";
}
