/*
 * Traces every exception. For the first error of an AuditContext it also stores a composed message
 * there and reports it to the health log under the source name; later errors are only traced.
 */
using System;
using System.Diagnostics;
using Ellavan.Auditing.Workflow;

internal sealed class ScopeWorkflowErrorHandler : IWorkflowExceptionHandler
{
    private AuditContext _context;
    private string _sourceName;

    public ScopeWorkflowErrorHandler(AuditContext context, string sourceName)
    {
        _context = context;
        _sourceName = sourceName;
    }

    public void HandleError(Exception ex)
    {
        Trace.TraceInformation(ResourceStrings.GetString(884592700));
        Trace.TraceInformation(ex.Message);
        Trace.TraceInformation(ex.StackTrace);

        if (string.IsNullOrEmpty(_context.ErrorMessage))
        {
            string message = ResourceStrings.GetString(884592741) + AuditPaths.GetProcessingFailedText() + ex.Message;
            _context.ErrorMessage = message;
            HealthLog.ReportError(message, _sourceName);
        }
    }
}
