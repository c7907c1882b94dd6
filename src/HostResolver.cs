/*
 * Builds the host list for later calls, appending problems to the caller's ServiceRecord list
 * instead of throwing. ResolveAddresses maps each name to a NameMapEntry holding its resolved IP
 * and records an Error for names that fail or throw. ApplyCredentials tests a connection for
 * entries whose source is Exchange2013 or later and drops those whose test throws, recording a
 * CriticalError.
 */
using System.Collections.Generic;
using System;
using System.Diagnostics;
using EllaVanLib;
using NOMBA.Logging;

internal sealed class HostResolver
{
    /// <summary>
    /// The result holds only names that resolved, in input order; a repeated input name yields a
    /// repeated entry.
    /// </summary>
    public static List<NameMapEntry> ResolveAddresses(List<string> ch_list, string serviceName, string serviceLocation, IList<ServiceRecord> context_records)
    {
        NameMapEntry new_ch;
        List<NameMapEntry> new_ch_list = new List<NameMapEntry>();
        string IPaddress;
        string record_message;
        bool success;

        foreach (string ch in ch_list)
        {
            new_ch = new NameMapEntry();
            new_ch.SetValue(ch);
            // ApplyCredentials tests only entries whose source is at least Exchange2013.
            new_ch.SetSource(ExchangeVersion.Unknown);

            try
            {
                success = AD_Utils.ResolveIP(ch, out IPaddress);
                if (success)
                {
                    Trace.TraceInformation("Host name {1} converted to IPv{0}.", IPaddress, ch);
                    new_ch.SetValue(IPaddress);
                }

                if (success)
                {
                    new_ch.SetValue(IPaddress);
                    new_ch_list.Add(new_ch);
                }
                else
                {

                    record_message = string.Format("Failed to resolve IP address for given computer name {0}", ch);

                    // The host name is the record's Location and no entry is added for it.
                    context_records.Add(new ServiceRecord { Message = record_message, Location = ch, Status = Status.Error });
                    Trace.TraceError("Unable to convert host: {0}", record_message);
                }
            }
            catch (Exception ex)
            {
                record_message = string.Format("Unable to resolve IP address for given computer name: {0}", ex.Message);

                context_records.Add(new ServiceRecord { Message = record_message, Location = ch, Status = Status.Error });
                Trace.TraceError("Unable to convert host: {0}", ex.ToString());
                continue;
            }

        }

        return new_ch_list;
    }

    /// <summary>
    /// Mutates and returns the same list instance it was given.
    /// </summary>
    public static List<NameMapEntry> ApplyCredentials(List<NameMapEntry> ch_list, IList<ServiceRecord> records, AppSettings ac)
    {
        bool verified;

        // Walking backwards keeps RemoveAt from shifting unvisited entries: removing index 2 of 4
        // leaves indexes 0 and 1 where they were.
        for (int i = ch_list.Count - 1; i >= 0; i--)
        {
            NameMapEntry ch = ch_list[i];
            try
            {
                // Entries below Exchange2013 skip the test and always stay in the list.
                verified = ch.GetSource() >= ExchangeVersion.Exchange2013;
                if (verified)
                    PowershellRunner.TestConnection(ch.GetValue(), ac.GetScopeSettings().AccountInfo.UserName, ac.GetScopeSettings().AccountInfo.Password);
            }
            catch (Exception ex)
            {
                string record_message = String.Format("Unable to communicate with the server \"{0}\": {1}", ch.GetValue(), ex.Message);

                records.Add(new ServiceRecord { Message = record_message, Location = ch.GetValue(), Status = Status.CriticalError });
                Trace.TraceError("Unable to communicate with the server: {0}_{1}", ex.ToString(), ch.GetValue());

                ch_list.RemoveAt(i);
                continue;
            }
        }
        return ch_list;
    }
}
