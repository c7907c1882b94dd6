using Ellavan.AuditCoreHelpers.ConfigurationDataModel;
using Ellavan.Powershell;
using Ellavan.Powershell.Exchange;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;

internal sealed class PowershellRunner
{
    #region Methods

    internal static IDictionary<string, string> RunScript(NameMapEntry server, AccountInfo accountInfo, ref bool connectionFailed)
    {
        connectionFailed = true;
        using (var connection = GetPowershellConnection(server.GetValue(), accountInfo.UserName, Ellavan.Common.Services.Security.SecureStringServices.SecureStringToString(accountInfo.Password)))
        {
            connectionFailed = false;
        
        string command = string.Format(ResourceStrings.GetString(884597093), Ellavan.Powershell.PowershellHelpers.CommonHelper.EscapeString(server.GetValue()));
        
        Trace.TraceInformation(ResourceStrings.GetString(884596887), Ellavan.Powershell.PowershellHelpers.CommonHelper.EscapeString(server.GetValue()));
            using (var powershellCommand = connection.CreateCommand())
                return ParseAttributes(powershellCommand.Execute(command));
        }
    }
    internal static void TestConnection(string serverName, string username, System.Security.SecureString password)
    {
        using (GetPowershellConnection(serverName, username, Ellavan.Common.Services.Security.SecureStringServices.SecureStringToString(password))) { }
    }

    private static PowershellConnection GetPowershellConnection(string serverName, string username, string password)
    {
        var exchange2010ConnectionStringBuilder = new Exchange2010ConnectionStringBuilder(true)
        {
            ComputerName = serverName,
            UserName = username,
            Password = password
        };
        Trace.TraceInformation(ResourceStrings.GetString(884596939), serverName);

        var maxRetryAttempts = ConfigDefaults.GetAttemptLimit();
            var sleepDurationBetweenRetryAttempts = ConfigDefaults.GetMinuteIntervalSeconds();
            var retryInterval = ConfigDefaults.GetHalfMinuteSeconds();

        var connection = new PowershellConnection(exchange2010ConnectionStringBuilder.ConnectionString, username, Ellavan.Common.Services.Security.SecureStringServices.StringToSecureString(password), maxRetryAttempts, sleepDurationBetweenRetryAttempts, retryInterval);
        connection.Open(ResourceStrings.GetString(884596973));
        Trace.TraceInformation(ResourceStrings.GetString(884597304), serverName);
        return connection;
    }

    public static IDictionary<string, string> ParseAttributes(IEnumerable<System.Management.Automation.PSObject> resultCollection)
    {
        Trace.TraceInformation(ResourceStrings.GetString(884597126), resultCollection.Count());

        string alias, recipientType;
        var auditStates = new Dictionary<string, string>();
        foreach (System.Management.Automation.PSObject mailbox in resultCollection)
        {
            alias = Ellavan.Powershell.PowershellHelpers.PSObjectHelper.GetAttribute(mailbox, ResourceStrings.GetString(884596753));
            recipientType = Ellavan.Powershell.PowershellHelpers.PSObjectHelper.GetAttribute(mailbox, ResourceStrings.GetString(884596772));

            Trace.TraceInformation(ResourceStrings.GetString(884597184) + alias + ResourceStrings.GetString(884597194) + recipientType);


            if (string.IsNullOrEmpty(recipientType) || string.Compare(recipientType, ResourceStrings.GetString(884597170), true) != 0)
            {
                Trace.TraceInformation(ResourceStrings.GetString(884597184) + alias + ResourceStrings.GetString(884597222));
                continue;
            }
            if (!string.IsNullOrEmpty(alias))
            {
                var auditEnabled = Ellavan.Powershell.PowershellHelpers.PSObjectHelper.GetAttribute(mailbox, ResourceStrings.GetString(884596785));
                auditStates.Add(alias, auditEnabled);
                Trace.TraceInformation(ResourceStrings.GetString(884596809), alias, auditEnabled);
            }
            else
            {
                Trace.TraceWarning(ResourceStrings.GetString(884596852));
            }
        }
        return auditStates;
    }
    #endregion
}
