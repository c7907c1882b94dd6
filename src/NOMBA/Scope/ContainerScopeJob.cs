using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using Ellavan.Auditing.Workflow;
using Ellavan.Common.Reporting.MailNotification.Common;

// The scope run: collects, reports and stores the changes of one scope, then writes the run's status
// (line 1: a WorkflowComponentStatus name, then the description) to the file the container run reads.
internal sealed class ContainerScopeJob
{
    private readonly Guid containerId;
    private readonly Guid scopeId;
    private readonly string statusFilePath;

    public ContainerScopeJob(Guid containerId, Guid scopeId, string statusFilePath)
    {
        this.containerId = containerId;
        this.scopeId = scopeId;
        this.statusFilePath = statusFilePath;
    }

    public void Run()
    {
        WorkflowComponentStatus status;
        string description;
        try
        {
            AppSettings settings = ScopeSettingsBuilder.ApplyScopeSettings(containerId, scopeId);
            var context = new AuditContext(settings);
            new AuditWorkflowExecutor(settings, context).Execute(TimeSpan.FromSeconds(ConfigDefaults.GetMaxAgeSeconds()));
            status = GetStatus(context);
            description = string.Join(Environment.NewLine, new[] { context.ErrorMessage }.Concat(context.GetEntries().Select(entry => entry.ToString())).Where(text => !string.IsNullOrEmpty(text)));
        }
        catch (Exception ex)
        {
            Trace.TraceError("Scope {0} failed: {1}", scopeId, ex);
            status = WorkflowComponentStatus.Error;
            description = ex.Message;
        }
        File.WriteAllText(statusFilePath, status + Environment.NewLine + description);
        Trace.TraceInformation("Scope {0} finished: {1}", scopeId, status);
    }

    private static WorkflowComponentStatus GetStatus(AuditContext context)
    {
        switch (NotificationEvaluator.GetCollectionState(context))
        {
            case CollectionState.Success:
                return WorkflowComponentStatus.Success;
            case CollectionState.Warning:
                return WorkflowComponentStatus.Warning;
            default:
                return WorkflowComponentStatus.Error;
        }
    }
}
