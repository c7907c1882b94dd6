using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using NOMBA.Logging;

internal sealed partial class ReportLauncher
{
    // Has the audit configurator enable mailbox auditing on each server and returns the records it reported.
    public static List<ServiceRecord> ConvertPaths(List<NameMapEntry> servers, AppSettings settings)
    {
        var records = new List<ServiceRecord>();
        string programFolder = Path.GetDirectoryName(Process.GetCurrentProcess().MainModule.FileName);
        foreach (NameMapEntry server in servers)
        {
            var options = new ReportOptions();
            options.SetTemplate(server);
            options.SetSubject(settings.GetScopeSettings().Name);
            options.SetSender(programFolder);
            options.SetHeader(GetConvertedFilePath(settings.GetCommonSettings().AuditArchive.ShortTermArchivePath, server.GetValue()));
            options.SetFooter(settings.GetScopeSettings().ContainerId.ToString("D"));
            options.SetGreeting(settings.GetScopeSettings().Id.ToString("D"));
            options.SetSignature(settings.GetScopeSettings().AccountInfo.UserName);
            options.SetDisclaimer(TraceConfigurator.LastTracePath);
            ConvertPaths(options);
            if (File.Exists(options.GetHeader()))
            {
                records.AddRange(XmlFile.ReadXmlFile<List<ServiceRecord>>(options.GetHeader()));
                File.Delete(options.GetHeader());
            }
        }
        Trace.TraceInformation("Audit configuration of {0} server(s): {1} record(s)", servers.Count, records.Count);
        return records;
    }
}
