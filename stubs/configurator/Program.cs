// Stand-in for the maker's mailbox audit configurator (AuditPaths.GetConverterFileName()), which ReportLauncher starts
// (NOMBA.Configurator) from NOMBA's folder to turn on mailbox auditing on an Exchange server. Arguments (884597746):
// /server:<base64 server fqdn> /scope:<base64 scope name> /container:<id> /scopeid:<id> /result:"<results XML path>"
// /user:"<account>" /trace:"<trace file>" /batch:<n>.
// "Enabling auditing" = writing <NOMBA_RECORDS>/<server>.auditconfig (AuditEnabled=True, time, ...). A server without a
// records file <NOMBA_RECORDS>/<server>.txt counts as unreachable: its failure goes to the results XML (the XmlSerializer
// form of List<NOMBA.Logging.ServiceRecord>), no file is written otherwise. Exit code 0 unless the arguments are unusable.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using System.Xml.Serialization;

namespace NombaStubs.Configurator
{
    public enum Status { Information = 1, Warning = 2, Error = 4, CriticalError = 8 }

    public class ServiceRecord
    {
        public string Message { get; set; } = string.Empty;
        public string Location { get; set; } = string.Empty;
        public Status Status { get; set; } = Status.Warning;
        public DateTime Registered { get; set; } = DateTime.Now;
        public string ErrorCode { get; set; } = string.Empty;
    }

    public static class ConfiguratorProgram
    {
        public static int Main(string[] args)
        {
            // /server:{0} /scope:{1} /container:{2} /scopeid:{3} /result:"{4}" /user:"{5}" /trace:"{6}" /batch:{7}
            var named = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
            foreach (string a in args)
                if (Regex.Match(a, @"^[/-]([A-Za-z]\w*)[:=](.*)$", RegexOptions.Singleline) is { Success: true } m)
                    named[m.Groups[1].Value] = m.Groups[2].Value.Trim().Trim('"');
            string[] names = { "server", "scope", "container", "scopeid", "result", "user", "trace", "batch" };
            List<string> v = names.Select(n => named.GetValueOrDefault(n)).ToList();
            if (v[0] == null || v[1] == null || string.IsNullOrEmpty(v[4]))
            {
                Console.Error.WriteLine("usage: /server:<base64> /scope:<base64> /container:<id> /scopeid:<id> /result:\"<xml>\" [/user:\"<name>\"] [/trace:\"<file>\"] [/batch:<n>]");
                return 2;
            }
            string server, scope;
            try
            {
                server = Encoding.UTF8.GetString(Convert.FromBase64String(v[0])).Trim();
                scope = Encoding.UTF8.GetString(Convert.FromBase64String(v[1])).Trim();
            }
            catch (FormatException ex)
            {
                Console.Error.WriteLine("bad base64 argument: " + ex.Message);
                return 2;
            }
            string results = v[4], user = v.ElementAtOrDefault(5) ?? string.Empty, trace = v.ElementAtOrDefault(6) ?? string.Empty;
            string folder = Path.GetFullPath(Environment.GetEnvironmentVariable("NOMBA_RECORDS") is { Length: > 0 } r ? r : Path.Combine("stubs", "sample", "records"));
            string records = Path.Combine(folder, server.ToLowerInvariant() + ".txt");
            string line;
            if (File.Exists(records))
            {
                File.WriteAllLines(Path.Combine(folder, server.ToLowerInvariant() + ".auditconfig"), new[]
                {
                    "Server=" + server, "Scope=" + scope, "AuditEnabled=True", "AuditLogAgeLimit=90.00:00:00",
                    "AuditDelegate=Update,Move,MoveToDeletedItems,SoftDelete,HardDelete,FolderBind,SendAs,SendOnBehalf,Create",
                    "AuditAdmin=Update,Move,MoveToDeletedItems,SoftDelete,HardDelete,FolderBind,SendAs,SendOnBehalf,Create,Copy,MessageBind",
                    "ContainerId=" + v[2], "ScopeId=" + v[3], "SetBy=" + user, "BatchSize=" + (v.ElementAtOrDefault(7) ?? string.Empty),
                    "Time=" + DateTime.UtcNow.ToString("o")
                });
                line = $"auditing enabled on {server} (scope {scope})";
            }
            else
            {
                var list = new List<ServiceRecord>
                {
                    new ServiceRecord
                    {
                        Message = $"Failed to enable mailbox auditing on {server}: the server cannot be reached.",
                        Location = server, Status = Status.Error, ErrorCode = "0x800706BA"
                    }
                };
                Directory.CreateDirectory(Path.GetDirectoryName(Path.GetFullPath(results)));
                using (var w = new StreamWriter(results, false, new UTF8Encoding(false)))
                    new XmlSerializer(typeof(List<ServiceRecord>)).Serialize(w, list);
                line = $"auditing NOT enabled on {server}: no records file {records}";
            }
            Console.WriteLine(line);
            if (trace.Length > 0)
                try { File.AppendAllText(trace, $"{DateTime.Now:yyyy-MM-dd HH:mm:ss} configurator: {line}{Environment.NewLine}"); } catch (IOException) { }
            return 0;
        }
    }
}
