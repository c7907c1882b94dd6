// Stand-in for the maker's mailbox-audit collector (NOMBA.Collector) that ReportJob starts from NOMBA's folder, one run
// per Exchange server, with the arguments /config:"<ReportDocument file>". It reads the ReportDocument (parameters
// ExchangeServer/Server/Name = the server's IP or name, Collector/Files/Data = the data file, Collector/Files/EventLog =
// the companion file), then the server's mailbox audit records from <NOMBA_RECORDS>/<host>.txt (default
// stubs/sample/records; <host> = the part of the data file name before its first '_', else the IP or name parameter). It writes the mailbox-audit lines (ChangeEvent format: TAB-separated Name=Value fields) to the
// data file, giving each record without one an Identity "<MailboxGuid>/<n>" (n = its place among that mailbox's records),
// and the event-log lines (starting with '#') to the companion file. No records file: error on stderr, exit code 1.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using System.Xml.Linq;

namespace NombaStubs.Collector
{
    public static class CollectorProgram
    {
        public static int Main(string[] args)
        {
            string docPath = args.Select(a => Regex.Replace(a, @"^[/-][A-Za-z]\w*[:=]", string.Empty).Trim().Trim('"'))
                .FirstOrDefault(File.Exists);
            if (docPath == null)
            {
                Console.Error.WriteLine("collector: no ReportDocument file in the arguments: " + string.Join(" ", args));
                return 2;
            }
            XDocument doc = XDocument.Load(docPath);
            string ip = Parameter(doc, "ExchangeServer", "Server", "Name"), output = Parameter(doc, "Collector", "Files", "Data"),
                companion = Parameter(doc, "Collector", "Files", "EventLog");
            if (string.IsNullOrEmpty(output))
            {
                Console.Error.WriteLine("collector: the ReportDocument names no data file (Collector/Files/Data)");
                return 2;
            }
            companion = string.IsNullOrEmpty(companion) ? output + ".events" : companion;

            string folder = Environment.GetEnvironmentVariable("NOMBA_RECORDS") is { Length: > 0 } r ? r : Path.Combine("stubs", "sample", "records");
            // The data file is named <host>_MailboxAuditLog_... (FileTimeUtils.FormatRecord): the host comes before the first '_'.
            string outName = Path.GetFileName(output), host = outName.Split('_')[0].ToLowerInvariant();
            string source = new[] { host, ip?.ToLowerInvariant() }.Where(h => !string.IsNullOrEmpty(h))
                .Select(h => Path.Combine(folder, h + ".txt")).FirstOrDefault(File.Exists);
            if (source == null)
            {
                Console.Error.WriteLine($"collector: cannot reach server {ip}: no records file {host}.txt or {ip}.txt in {Path.GetFullPath(folder)}");
                return 1;
            }

            var changes = new List<string>();
            var events = new List<string>();
            var perMailbox = new Dictionary<string, int>(StringComparer.OrdinalIgnoreCase);
            foreach (string raw in File.ReadLines(source))
            {
                string line = raw.TrimEnd('\r');
                if (line.Trim().Length == 0 || line.StartsWith("//")) continue;
                if (line.StartsWith("#")) { events.Add(line); continue; }
                var fields = line.Split('\t').Where(f => f.Length > 0).ToList();
                string guid = fields.Select(f => f.Split('=', 2)).Where(p => p.Length == 2 && p[0] == "MailboxGuid").Select(p => p[1]).FirstOrDefault();
                if (!string.IsNullOrEmpty(guid))
                {
                    int n = perMailbox[guid] = perMailbox.GetValueOrDefault(guid) + 1;
                    if (!fields.Any(f => f.StartsWith("Identity="))) fields.Add($"Identity={guid}/{n}");
                }
                changes.Add(string.Join("\t", fields));
            }
            var utf8 = new UTF8Encoding(false);
            Directory.CreateDirectory(Path.GetDirectoryName(Path.GetFullPath(output)));
            File.WriteAllLines(output, changes, utf8);
            File.WriteAllLines(companion, events, utf8);
            Console.WriteLine($"collector: {changes.Count} mailbox audit records and {events.Count} event-log records of {ip} from {source}");
            return 0;
        }

        // <ReportDocument><Section Name><Group Name><Parameter Name Value/></Group></Section></ReportDocument>
        static string Parameter(XDocument doc, string section, string group, string name) =>
            doc.Root?.Elements("Section").Where(e => (string)e.Attribute("Name") == section)
                .Elements("Group").Where(e => (string)e.Attribute("Name") == group)
                .Elements("Parameter").Where(e => (string)e.Attribute("Name") == name)
                .Select(e => (string)e.Attribute("Value")).FirstOrDefault();
    }
}
