using System.Collections.Generic;
using System;
using System.Diagnostics;
using EllaVanLib;
using NOMBA.Logging;

internal sealed class HostResolver
{
    public static List<NameMapEntry> ResolveAddresses(List<string> hostNames, string serviceName, string serviceLocation, IList<ServiceRecord> records)
    {
        NameMapEntry entry;
        List<NameMapEntry> entries = new List<NameMapEntry>();
        string ipAddress;
        string message;
        bool resolved;

        foreach (string hostName in hostNames)
        {
            entry = new NameMapEntry();
            entry.SetValue(hostName);
            entry.SetSource(ExchangeVersion.Unknown);

            try
            {
                resolved = AD_Utils.ResolveIP(hostName, out ipAddress);
                if (resolved)
                {
                    Trace.TraceInformation("Host name {1} converted to IPv{0}.", ipAddress, hostName);
                    entry.SetValue(ipAddress);
                }

                if (resolved)
                {
                    entry.SetValue(ipAddress);
                    entries.Add(entry);
                }
                else
                {

                    message = string.Format("Failed to resolve IP address for given computer name {0}", hostName);

                    records.Add(new ServiceRecord { Message = message, Location = hostName, Status = Status.Error });
                    Trace.TraceError("Unable to convert host: {0}", message);
                }
            }
            catch (Exception ex)
            {
                message = string.Format("Unable to resolve IP address for given computer name: {0}", ex.Message);

                records.Add(new ServiceRecord { Message = message, Location = hostName, Status = Status.Error });
                Trace.TraceError("Unable to convert host: {0}", ex.ToString());
                continue;
            }

        }

        return entries;
    }

    public static List<NameMapEntry> ApplyCredentials(List<NameMapEntry> servers, IList<ServiceRecord> records, AppSettings settings)
    {
        for (int i = servers.Count - 1; i >= 0; i--)
        {
            NameMapEntry server = servers[i];
            try
            {
                if (server.GetSource() >= ExchangeVersion.Exchange2013)
                    PowershellRunner.TestConnection(server.GetValue(), settings.GetScopeSettings().AccountInfo.UserName, settings.GetScopeSettings().AccountInfo.Password);
            }
            catch (Exception ex)
            {
                string message = String.Format("Unable to communicate with the server \"{0}\": {1}", server.GetValue(), ex.Message);

                records.Add(new ServiceRecord { Message = message, Location = server.GetValue(), Status = Status.CriticalError });
                Trace.TraceError("Unable to communicate with the server: {0}_{1}", ex.ToString(), server.GetValue());

                servers.RemoveAt(i);
                continue;
            }
        }
        return servers;
    }
}
