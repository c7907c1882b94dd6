using System;
using System.Collections.Generic;
using System.Diagnostics;
using NOMBA.Logging;

internal static class ExchangeChecker
{
    public static void CheckAccounts(NameMapEntry exchangeClient, IList<ServiceRecord> serviceRecords,
        AppSettings emailMgmt, ref bool logMessageToConOnly)
    {
        try
        {
            foreach (var pair in PowershellRunner.RunScript(exchangeClient, emailMgmt.GetScopeSettings().AccountInfo, ref logMessageToConOnly))
            {
                if (pair.Value.Equals(AuditPaths.GetAuditDisabledValue(), StringComparison.OrdinalIgnoreCase)
                    && exchangeClient.GetSource() == ExchangeVersion.Exchange2019)
                {
                    continue;
                }

                if (pair.Value.Equals(AuditPaths.GetAuditEnabledValue(), StringComparison.OrdinalIgnoreCase))
                {
                    continue;
                }

                var message = AuditPaths.GetAuditNotEnabledFormat();
                message = string.Format(message, pair.Key, exchangeClient.GetValue());
                serviceRecords.Add(new ServiceRecord()
                {
                    Location = exchangeClient.GetValue(),
                    Message = message,
                    Status = Status.CriticalError
                });
            }
        }
        catch (Exception ex)
        {
            Trace.TraceError(ResourceStrings.GetString(884599291), exchangeClient.GetValue(), ex.ToString());
            if (!logMessageToConOnly)
            {
                serviceRecords.Add(new ServiceRecord()
                {
                    Location = exchangeClient.GetValue(),
                    Message = ex.Message,
                    Status = Status.CriticalError
                });
            }
            else
            {
                var message = string.Format(AuditPaths.GetPowershellConnectionErrorFormat(), exchangeClient.GetValue(), ex.Message);
                serviceRecords.Add(new ServiceRecord()
                {
                    Location = exchangeClient.GetValue(),
                    Message = message,
                    Status = Status.Error
                });
            }
        }
    }
}
