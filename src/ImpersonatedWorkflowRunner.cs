/*
 * Runs a scope's workflow in a child copy of the current executable started under the scope's
 * account and reads the child's result back through a status server tied to a temporary file. Run
 * creates that file path, opens the server before launching, passes executor id, scope id, file
 * path and /t on the command line, waits for the process component to finish, then takes the
 * status. SummaryReportWorkItem builds report metadata from audit settings and mails a summary to
 * the checked recipients, tracing and rethrowing any failure.
 */
using System;
using System.Linq;
using Ellavan.Auditing.Workflow;
using Ellavan.Common.Services;
using Ellavan.Common.Services.IO;
using Ellavan.Common.Services.Threading;
using Ellavan.AuditCoreHelpers.ConfigurationDataModel;
using Ellavan.Common.Reporting.MailNotification;
using System.Reflection;
using System.Diagnostics;

public sealed class ImpersonatedWorkflowRunner : WorkflowComponent
{
    private ScopeCommonSettings scopeSettings;
    private readonly TimeSpan timeout;
    private Guid executorId;
    private string m_temporaryFilePath;

    public ImpersonatedWorkflowRunner(ScopeCommonSettings scopeSettings, Guid executorId, TimeSpan timeout, string temporaryFilePath)
    {
        this.executorId = executorId;
        this.scopeSettings = scopeSettings;
        this.timeout = timeout;
        this.m_temporaryFilePath = temporaryFilePath;
    }

    public override WorkflowComponentExecutionResult Run(ICancellationToken cancellationToken)
    {
        // The same path goes to the server and, quoted so spaces survive, to the child via
        // /filepath.
        string statusFilePath = FileHelper.CreateTempFileName(this.m_temporaryFilePath);
        using (var statusServer = new IpcWorkflowResultStatusServer(statusFilePath, this.scopeSettings.Name))
        {
            // Opened before the child starts so the child has something to report to.
            statusServer.OpenConnection();

            // The child is the same entry executable, told by its arguments to run the given
            // scope.
            string exePath = Assembly.GetEntryAssembly().Location;

            WorkflowComponent processComponent = CreateProcessComponent(exePath, string.Format("/executorid:{0} /scopeid:{1}", this.executorId, this.scopeSettings.Id) + " /filepath:\"" + statusFilePath + "\" /t");
            processComponent.Run(cancellationToken);

            // Read only after Run returns; the server is disposed when the using block ends.
            WorkflowComponentExecutionResult result = statusServer.GetStatus();

            Trace.TraceInformation("Component completed with Status: {0}_{1}", result.Status, result.Description);

            return result;
        }
    }

    /// <summary>
    /// Domain and Password are set only on Windows. A DownLevelLogonName account passes
    /// InitialAccount unchanged as the user name; other formats pass the parsed UserName.
    /// </summary>
    public WorkflowComponent CreateProcessComponent(string exePath, string arguments)
    {
        Account scopeAccount = new Account(scopeSettings.AccountInfo.UserName);
        var startInfo = new ProcessStartInfo(exePath, arguments);
        startInfo.UseShellExecute = false;
        //Specify the path to the executable and the command line arguments, UserShellExecute = false
        //indicates that a new process will be created by using the CreateProcessWithLogonW API.
        if (OperatingSystem.IsWindows()) startInfo.Domain = scopeAccount.Domain;
        if (scopeAccount.Format == AccountFormat.DownLevelLogonName)
            startInfo.UserName = scopeAccount.InitialAccount;
        else
            startInfo.UserName = scopeAccount.UserName;
        if (OperatingSystem.IsWindows()) startInfo.Password = scopeSettings.AccountInfo.Password;
        return new Ellavan.Auditing.Workflow.ImpersonatedProcessWorkflowComponent(startInfo, timeout);
    }
}

internal sealed class SummaryReportWorkItem : IWorkItem
{
    private readonly AuditSystemCommonSettings auditSettings;

    private string nameCache;

    public SummaryReportWorkItem(AuditSystemCommonSettings auditSettings)
    {
        this.auditSettings = auditSettings;
    }

    public string Name
    {
        get
        {
            // Computed on first access and cached; "D" gives the hyphenated Guid form, e.g.
            // SummaryReportExecutor# followed by 32 hex digits in 8-4-4-4-12 groups.
            return nameCache ?? (nameCache = "SummaryReportExecutor#" + this.auditSettings.Id.ToString("D"));
        }
    }
    public void Process()
    {
        Trace.TraceInformation("Collecting report data...");
        // Deferred query: only recipients with Checked set are included, evaluated when the sender
        // enumerates it.
        var mails = auditSettings.SummaryReportRecipients.Where(i => i.Checked).Select(i => i.Mail);

        ReportMetaInfo reportmetainfo = ReportBuilder.CreateReportMetaInfo(auditSettings);

        Ellavan.Common.Reporting.MailNotification.Common.CollectionState collectionState = Ellavan.Common.Reporting.MailNotification.Common.CollectionState.None;
        string emailSubject = "Ellavan Nomba: Summary Alert";
        using (var mailSender = new Ellavan.Common.Reporting.MailNotification.MailSender(Ellavan.Common.Reporting.MailNotification.Common.XsltPack.Internal, auditSettings.ContainerId, auditSettings.Id, mails, null))
        {
            try
            {
                mailSender.Init(reportmetainfo, emailSubject, false, collectionState);
                mailSender.Send();
            }
            catch (Exception ex)
            {
                Trace.TraceInformation("Error processing summary report: " + ex);
                // Rethrow keeps the original stack trace; the using block still disposes the
                // sender.
                throw;
            }
        }
    }
}
