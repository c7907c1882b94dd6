using System;
using System.Collections.Generic;
using System.Linq;
using Ellavan.Auditing.Workflow;
using Ellavan.Common.Reporting.MailNotification.Common;
using NOMBA.DataModel;
using LoggerStatus = Ellavan.Auditing.Services.EllavanLogging.Status;

// Report rules for a batch of changes when copy (full detail) mode is off.
internal static class ChangeBatchHelper
{
    // Keeps the first of the changes by the same user on the same object with the same action within the window.
    public static List<Change> FilterDuplicates(List<Change> changes, int windowSeconds)
    {
        var lastKept = new Dictionary<string, DateTime>(StringComparer.OrdinalIgnoreCase);
        var result = new List<Change>();
        foreach (Change change in changes.OrderBy(change => change.GetSubjectInfo().GetTimestamp()))
        {
            string key = string.Join("|", change.GetSubjectInfo().GetInitiator(), change.GetServerName(), change.GetObjectName(), change.GetAction());
            DateTime time = change.GetSubjectInfo().GetTimestamp();
            if (lastKept.TryGetValue(key, out DateTime kept) && (time - kept).TotalSeconds < windowSeconds)
            {
                continue;
            }
            lastKept[key] = time;
            result.Add(change);
        }
        return result;
    }

    // Without copy mode the report only says who read whose mailbox.
    public static void MarkAsRead(List<Change> changes) => changes.ForEach(change => change.SetAction(ActionType.Read));
}

// The collection state of a scope run's report, from its context entries.
internal static class NotificationEvaluator
{
    public static CollectionState GetCollectionState(AuditContext context)
    {
        if (context.GetEntries().Any(entry => entry.IsError()) || !string.IsNullOrEmpty(context.ErrorMessage))
        {
            return CollectionState.Error;
        }
        return context.GetEntries().Count > 0 ? CollectionState.Warning : CollectionState.Success;
    }
}

// The container run's view of the aggregated scope results.
internal static class WorkflowStatusConverter
{
    public static CollectionState GetCollectionState(WorkflowComponentStatus status)
    {
        switch (status)
        {
            case WorkflowComponentStatus.Success:
                return CollectionState.Success;
            case WorkflowComponentStatus.Warning:
                return CollectionState.Warning;
            default:
                return CollectionState.Error;
        }
    }

    public static LoggerStatus GetLoggerStatus(WorkflowComponentStatus status)
    {
        switch (status)
        {
            case WorkflowComponentStatus.Success:
                return LoggerStatus.Information;
            case WorkflowComponentStatus.Warning:
            case WorkflowComponentStatus.Canceled:
                return LoggerStatus.Warning;
            default:
                return LoggerStatus.Error;
        }
    }
}
