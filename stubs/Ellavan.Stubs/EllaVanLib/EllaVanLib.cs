// Stand-in for EllaVanLib (the maker's utility library): name resolution, text lists, domain names, registry keys,
// time stamps of event-log lines, and the collector's parameter document (ReportDocument, an XML file).
using System;
using System.Collections;
using System.Diagnostics;
using System.DirectoryServices.Protocols;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Xml.Linq;
using Ellavan.Common.ActiveDirectory;
using Ellavan.Common.ActiveDirectory.AdConnectionFactory;
using Microsoft.Win32;

namespace EllaVanLib
{
    public static class AD_Utils
    {
        // The host's address (IPv4 first) by DNS; false when the name does not resolve.
        public static bool ResolveIP(string host, out string ip)
        {
            ip = null;
            try
            {
                IPAddress address = Dns.GetHostAddresses(host).OrderBy(a => a.AddressFamily == AddressFamily.InterNetwork ? 0 : 1).FirstOrDefault();
                ip = address?.ToString();
            }
            catch (Exception ex) when (ex is SocketException || ex is ArgumentException)
            {
                Trace.TraceInformation("{0} does not resolve: {1}", host, ex.Message);
            }
            return ip != null;
        }

        // The lines of a text file as keys (blank lines and '#' comments skipped); '\' separators are read as '/'.
        public static void LoadTxtToHash(string path, Hashtable table)
        {
            string file = Path.DirectorySeparatorChar == '/' ? path.Replace('\\', '/') : path;
            if (!File.Exists(file))
            {
                Trace.TraceInformation("List {0} does not exist.", file);
                return;
            }
            foreach (string raw in File.ReadAllLines(file))
            {
                string line = raw.Trim();
                if (line.Length > 0 && !line.StartsWith("#") && !table.ContainsKey(line)) table.Add(line, line);
            }
        }

        // For a DNS domain name: the name itself (lower case) and its distinguished name (DC=...,DC=...).
        public static void GetDomainParameters(string domainName, ref string dnsName, ref string distinguishedName)
        {
            string[] labels = (domainName ?? string.Empty).Trim().TrimEnd('.').ToLowerInvariant().Split('.', StringSplitOptions.RemoveEmptyEntries);
            dnsName = string.Join(".", labels);
            distinguishedName = string.Join(",", labels.Select(l => "DC=" + l));
        }
    }

    public class ADChangeSecure
    {
        // The forest root domain's DNS name, from the root DSE of the directory (null when it cannot be read).
        public static string GetRootDomainCName(string domain)
        {
            try
            {
                using (LdapConnection connection = AdConnectionFactoryCreator.Instance.DirectoryServiceProtocolConnectionFactory.GetLdapConnection(new LdapDirectoryIdentifier(domain), AuthType.Anonymous))
                {
                    connection.Bind();
                    string dn = new RootDse(connection).RootDomainNamingContext ?? string.Empty;
                    return string.Join(".", dn.Split(',').Select(p => p.Trim()).Where(p => p.StartsWith("DC=", StringComparison.OrdinalIgnoreCase)).Select(p => p.Substring(3)));
                }
            }
            catch (Exception ex)
            {
                Trace.TraceWarning("Root domain of {0} not found: {1}", domain, ex.Message);
                return null;
            }
        }
    }

    public static class DB_Utils
    {
        // The key under the given root, opened (or created when missing).
        public static RegistryKey GetWorkedRegistryKey(string path, RegistryKey root, bool writable) =>
            root.OpenSubKey(path, writable) ?? root.CreateSubKey(path);
    }

    public static class Repository_Utils
    {
        // An event-log line's time: ISO 8601 / invariant text (UTC unless it says otherwise), or hex seconds since 1970 UTC.
        public static DateTime ParseDateTime(string text)
        {
            string value = (text ?? string.Empty).Trim();
            if (DateTime.TryParse(value, CultureInfo.InvariantCulture, DateTimeStyles.AssumeUniversal | DateTimeStyles.AdjustToUniversal, out DateTime time)) return time;
            if (uint.TryParse(value, NumberStyles.HexNumber, CultureInfo.InvariantCulture, out uint seconds)) return DateTime.UnixEpoch.AddSeconds(seconds);
            return DateTime.MinValue;
        }
    }

    // Parameters by section, group and name; saved as
    // <ReportDocument><Section Name><Group Name><Parameter Name Value/></Group></Section></ReportDocument>.
    public sealed class ReportDocument
    {
        private readonly XElement root = new XElement("ReportDocument");

        public void SetParameter(string section, string group, string name, string value)
        {
            XElement groupElement = Child(Child(root, "Section", section, true), "Group", group, true);
            Child(groupElement, "Parameter", name, true).SetAttributeValue("Value", value ?? string.Empty);
        }

        public string GetParameter(string section, string group, string name) =>
            (string)Child(Child(Child(root, "Section", section, false), "Group", group, false), "Parameter", name, false)?.Attribute("Value");

        public void Save(string path) => new XDocument(root).Save(path);

        public static ReportDocument Load(string path)
        {
            var document = new ReportDocument();
            document.root.Add(XDocument.Load(path).Root.Elements());
            return document;
        }

        private static XElement Child(XElement parent, string kind, string name, bool create)
        {
            if (parent == null) return null;
            XElement child = parent.Elements(kind).FirstOrDefault(e => (string)e.Attribute("Name") == name);
            if (child == null && create) parent.Add(child = new XElement(kind, new XAttribute("Name", name)));
            return child;
        }
    }
}
