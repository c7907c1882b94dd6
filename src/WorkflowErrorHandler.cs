/*
 * Sends workflow exceptions to the health log by message only, as warnings for
 * ReportingHandlerException and as errors otherwise.
 */
using System;
using Ellavan.Auditing.Workflow;

// ReSharper disable once CheckNamespace
internal sealed class WorkflowErrorHandler : IWorkflowExceptionHandler
{
    public void HandleError(Exception ex)
    {
        // The is check also matches any type derived from ReportingHandlerException.
        if (ex is ReportingHandlerException)
        {
            HealthLog.ReportWarning(ex.Message, null);
        }
        else
        {
            HealthLog.ReportError(ex.Message, null);
        }
    }
}
