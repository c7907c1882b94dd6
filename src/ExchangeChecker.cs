/*
 * Runs a PowerShell account-info script against one server and turns each returned account whose
 * audit value is not the enabled value into a critical ServiceRecord. The disabled value is
 * skipped only when the server's source is Exchange2019. Any exception is traced and recorded
 * once, either as a critical error carrying the exception message or, when the runner has set
 * connectionFailed, as a plain error in the connection-failure format.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using NOMBA.Logging;

internal static class ExchangeChecker
{
    public static void CheckAccounts(NameMapEntry server, IList<ServiceRecord> serviceRecords,
        AppSettings settings, ref bool connectionFailed)
    {
        try
        {
            // Records added for earlier pairs stay in the list if the enumeration throws partway.
            foreach (var pair in PowershellRunner.RunScript(server, settings.GetScopeSettings().AccountInfo, ref connectionFailed))
            {
                if (pair.Value.Equals(AuditPaths.GetAuditDisabledValue(), StringComparison.OrdinalIgnoreCase)
                    && server.GetSource() == ExchangeVersion.Exchange2019)
                {
                    continue;
                }

                if (pair.Value.Equals(AuditPaths.GetAuditEnabledValue(), StringComparison.OrdinalIgnoreCase))
                {
                    continue;
                }

                var message = string.Format(AuditPaths.GetAuditNotEnabledFormat(), pair.Key, server.GetValue());
                serviceRecords.Add(new ServiceRecord()
                {
                    Location = server.GetValue(),
                    Message = message,
                    Status = Status.CriticalError
                });
            }
        }
        catch (Exception ex)
        {
            Trace.TraceError(ResourceStrings.GetString(884599291), server.GetValue(), ex.ToString());
            // The flag is read after the exception, so it reflects whatever the runner set through
            // the ref parameter.
            if (!connectionFailed)
            {
                serviceRecords.Add(new ServiceRecord()
                {
                    Location = server.GetValue(),
                    Message = ex.Message,
                    Status = Status.CriticalError
                });
            }
            else
            {
                var message = string.Format(AuditPaths.GetPowershellConnectionErrorFormat(), server.GetValue(), ex.Message);
                serviceRecords.Add(new ServiceRecord()
                {
                    Location = server.GetValue(),
                    Message = message,
                    Status = Status.Error
                });
            }
        }
    }
}
