/*
 * Opens a remote PowerShell connection to a server with an account's credentials, runs one command
 * formatted around the escaped NameMapEntry value, and turns the returned objects into a
 * user-to-server dictionary. GetPowershellConnection builds the connection string, passes the
 * configured retry settings and disposes the connection itself when Open fails, so callers dispose
 * only connections they received. TestConnection opens and disposes one connection just to surface
 * failures.
 */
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

    internal static IDictionary<string, string> RunScript(NameMapEntry Parent, AccountInfo WhoAccountInfo, ref bool ErrorReported)
    {
        string command;

        // Stays true if opening throws and is cleared once the connection is open, so the caller
        // can tell a connection failure from a command failure.
        ErrorReported = true;
        // The SecureString is turned into plain text for the connection builder and back into a
        // SecureString for the connection.
        using (var PowershellConnection = GetPowershellConnection(Parent.GetValue(), WhoAccountInfo.UserName, Ellavan.Common.Services.Security.SecureStringServices.SecureStringToString(WhoAccountInfo.Password)))
        {
            ErrorReported = false;
            command = ResourceStrings.GetString(884597093);
        
        string FormattedCommand = string.Format(command, Ellavan.Powershell.PowershellHelpers.CommonHelper.EscapeString(Parent.GetValue()));
        
        Trace.TraceInformation(ResourceStrings.GetString(884596887), Ellavan.Powershell.PowershellHelpers.CommonHelper.EscapeString(Parent.GetValue()));
            using (var PowershellCommand = PowershellConnection.CreateCommand())
                return ParseAttributes(PowershellCommand.Execute(FormattedCommand));
        }
    }
    internal static void TestConnection(string serverName, string username, System.Security.SecureString password)
    {
        using (GetPowershellConnection(serverName, username, Ellavan.Common.Services.Security.SecureStringServices.SecureStringToString(password))) { }
    }

    #region Fetch AgentDirectory Users

    private static PowershellConnection GetPowershellConnection(string ex2010ServerName, string username, string password)
    {
        var exchange2010ConnectionStringBuilder = new Exchange2010ConnectionStringBuilder(true)
        {
            ComputerName = ex2010ServerName,
            UserName = username,
            Password = password
        };
        Trace.TraceInformation(ResourceStrings.GetString(884596939), ex2010ServerName);

        // The attempt limit and two intervals from ConfigDefaults become the connection's last
        // three constructor arguments.
        var maxRetryAttempts = ConfigDefaults.GetAttemptLimit();
            var sleepDurationBetweenRetryAttempts = ConfigDefaults.GetMinuteIntervalSeconds();
            var retryInterval = ConfigDefaults.GetHalfMinuteSeconds();

        var PowershellConnection = new PowershellConnection(exchange2010ConnectionStringBuilder.ConnectionString, username, Ellavan.Common.Services.Security.SecureStringServices.StringToSecureString(password), maxRetryAttempts, sleepDurationBetweenRetryAttempts, retryInterval);
        try
        {
            PowershellConnection.Open(ResourceStrings.GetString(884596973));
        }
        catch
        {
            // No caller receives a connection whose Open failed, so it is disposed here and the
            // exception is rethrown unchanged.
            PowershellConnection.Dispose();
            throw;
        }
        Trace.TraceInformation(ResourceStrings.GetString(884597304), ex2010ServerName);
        return PowershellConnection;
    }

    public static IDictionary<string, string> ParseAttributes(IEnumerable<System.Management.Automation.PSObject> resultCollection)
    {
        Trace.TraceInformation(ResourceStrings.GetString(884597126), resultCollection.Count());

        string UserName, Database;
        var RetVal = new Dictionary<string, string>();
        foreach (System.Management.Automation.PSObject Result in resultCollection)
        {
            UserName = Ellavan.Powershell.PowershellHelpers.PSObjectHelper.GetAttribute(Result, ResourceStrings.GetString(884596753));
            Database = Ellavan.Powershell.PowershellHelpers.PSObjectHelper.GetAttribute(Result, ResourceStrings.GetString(884596772));

            Trace.TraceInformation(ResourceStrings.GetString(884597184) + UserName + ResourceStrings.GetString(884597194) + Database);


            // Only objects whose database attribute equals a fixed text, ignoring case, are kept;
            // an empty or different value skips the object.
            if (string.IsNullOrEmpty(Database) || string.Compare(Database, ResourceStrings.GetString(884597170), true) != 0)
            {
                Trace.TraceInformation(ResourceStrings.GetString(884597184) + UserName + ResourceStrings.GetString(884597222));
                continue;
            }
            if (!string.IsNullOrEmpty(UserName))
            {
                var ServerName = Ellavan.Powershell.PowershellHelpers.PSObjectHelper.GetAttribute(Result, ResourceStrings.GetString(884596785));
                // A repeated user name makes Dictionary.Add throw, ending the parse.
                RetVal.Add(UserName, ServerName);
                Trace.TraceInformation(ResourceStrings.GetString(884596809), UserName, ServerName);
            }
            else
            {
                // A matching object without a user name is skipped with a warning.
                Trace.TraceWarning(ResourceStrings.GetString(884596852));
            }

            #endregion
        }
        return RetVal;
    }
    #endregion
}
