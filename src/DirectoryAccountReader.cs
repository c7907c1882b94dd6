/*
 * Finds domain controller entries over LDAP and turns each search result into a MailboxInfo; it
 * also probes a remote server's version number through WMI or remote PowerShell. Every
 * QueryAccounts and QueryAllAccounts overload goes through GetAccounts, which runs one subtree
 * search under the configuration naming context on port 636. Each returned entry is converted by
 * GetDomainControllerInforFromDirectoryEntry, and the results are filtered by domain suffix unless
 * every entry was requested. TryValidateExchange tries WMI first and falls back to PowerShell.
 * Search and parse errors are traced rather than thrown, so callers may get an empty or partial
 * list.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Diagnostics;
using System.Linq;
using System.Security;
using System.DirectoryServices.Protocols;
using System.Management;
using System.Management.Automation;
using Ellavan.Powershell.PowershellHelpers;
using Ellavan.Powershell.Exchange;
using Ellavan.AuditCoreHelpers.ConfigurationDataModel;
using Ellavan.Common.ActiveDirectory;
using Ellavan.Common.ActiveDirectory.AdConnectionFactory;
using Ellavan.Common.Services.Security;
using Ellavan.Powershell;

/// <summary>
/// Holds no instance state; the instance methods only choose the includeAll flag and delegate to
/// the static LDAP reader.
/// </summary>
public sealed class DirectoryAccountReader : InstanceFactory<DirectoryAccountReader>
{
    /// <summary>
    /// Takes the user name and password from the AccountInfo and returns only entries whose suffix
    /// equals localDomainName.
    /// </summary>
    public List<MailboxInfo> QueryAccounts(string localDomainName, AccountInfo adAccountInfo)
    {
        return GetAccounts(localDomainName, false, adAccountInfo.UserName, adAccountInfo.Password);
    }

    public List<MailboxInfo> QueryAccounts(string localDomainName, string username, SecureString password)
    {
        return GetAccounts(localDomainName, false, username, password);
    }

    /// <summary>
    /// Passes includeAll as true, so the unfiltered list from the LDAP search is returned,
    /// including entries from other domains.
    /// </summary>
    public List<MailboxInfo> QueryAllAccounts(string localDomainName, string username, SecureString password)
    {
        return GetAccounts(localDomainName, true, username, password);
    }

    private List<MailboxInfo> GetAccounts(string localDomainName, bool includeAll, string username, SecureString password)
    {
        // A null domain name throws here; an empty one passes and is rejected by the LDAP reader's
        // own check.
        ArgumentValidator.ThrowIfNull(localDomainName, ResourceStrings.GetString(884594349));
        List<MailboxInfo> dcInfos = GetDomainControllersInforFromLdap(localDomainName, includeAll, username, password, AuthType.Negotiate);
        if (includeAll)
        {
            return dcInfos;
        }

        // The suffix comparison ignores case, so "Corp.Local" keeps entries whose suffix is
        // "corp.local"; entries with an empty suffix are dropped.
        return dcInfos.Where(p => p.GetSuffix().Equals(localDomainName, StringComparison.OrdinalIgnoreCase)).ToList();
    }

    private static List<MailboxInfo> GetDomainControllersInforFromLdap(string localDomainName, bool includeAll, string username, SecureString password, AuthType authType)
    {
        if (string.IsNullOrEmpty(localDomainName)) throw new ArgumentException("LocalDomainName is required parameter to take Domain Controllers", "localDomainName");

        Trace.TraceInformation("Try to get Domain Controllers' info for domain: " + (includeAll ? ResourceStrings.GetString(884594233) : ResourceStrings.GetString(884594219)) + localDomainName);

        List<MailboxInfo> result = new List<MailboxInfo>();

        // The directory identifier is the domain name plus port 636, the standard LDAP-over-SSL
        // port, so a domain "corp.local" connects to "corp.local:636" with the given auth type.
        using (LdapConnection connection = AdConnectionFactoryCreator.Instance.DirectoryServiceProtocolConnectionFactory.GetLdapConnection(new LdapDirectoryIdentifier(localDomainName + ":636"), authType))
        {
            // Bind is outside any try block, so a connection or authentication failure reaches the
            // caller as an exception instead of an empty list.
            connection.Bind();
            // The fifth attribute name comes from the same resource id that the entry parser's
            // default branch compares against, so the two must stay in step.
            string[] attributes = new[] { "dNSHostName", "serverReferenceBL", "distinguishedName", "objectSid", ResourceStrings.GetString(884594065) };
            // RootDse is read over the already bound connection; its configuration context becomes
            // the search base and its root domain context is embedded between two resource
            // fragments to form the filter.
            RootDse rootDse = new RootDse(connection);
            string base_DN = rootDse.ConfigurationNamingContext;
            Trace.TraceInformation("Trying to get ADconnectionManager.GetDomainControllersInforFromLdap " + base_DN);
            string filter = ResourceStrings.GetString(884594160) + rootDse.RootDomainNamingContext + ResourceStrings.GetString(884593983);
            Trace.TraceInformation(ResourceStrings.GetString(884594026) + filter);
            SearchRequest request = new SearchRequest(base_DN, filter, System.DirectoryServices.Protocols.SearchScope.Subtree, attributes);
            SearchResponse response = null;
            try
            {
                // The request waits at most 100 seconds; any failure is traced and leaves response
                // null, which skips parsing and returns an empty list.
                response = (SearchResponse)connection.SendRequest(request, TimeSpan.FromSeconds(100));
            }
            catch (Exception ex)
            {
                Trace.TraceError("GetDomainControllersInforFromLdap" + ex.ToString());
            }
            if ((response != null) && (response.Entries.Count > 0))
            {
                // One try block wraps the whole loop, so an exception from any entry stops the
                // loop, keeps the entries already added and skips TraceAccounts.
                try
                {
                    Trace.TraceInformation(ResourceStrings.GetString(884593822) + response.Entries.Count.ToString());
                    foreach (SearchResultEntry resultEntry in response.Entries)
                    {
                        result.Add(GetDomainControllerInforFromDirectoryEntry(resultEntry));
                    }
                    TraceAccounts(result);
                }
                catch (Exception ex)
                {
                    Trace.TraceError("GetDomainControllersInforFromLdap: SearchResultEntry ResultSet : {0}; Exception: {1}", ex.Message, ex.StackTrace);
                }
            }
        }
        Trace.TraceInformation("Discover DomainControllers from domain " + (includeAll ? ResourceStrings.GetString(884594233) : ResourceStrings.GetString(884594219)) + localDomainName);
        return result;
    }

    /// <summary>
    /// Joins every string value of the attribute with ';', so values "a" and "b" give "a;b". It
    /// returns null when the attribute or its values are null, and on an exception it returns
    /// whatever was built before it.
    /// </summary>
    private static String GetStringAttribute(System.DirectoryServices.Protocols.DirectoryAttribute entry)
    {
        String attrDirectoryName = null;
        try
        {
            Object[] directoryNameCollection = entry?.GetValues(typeof(String));
            if (directoryNameCollection != null)
            {
                attrDirectoryName = string.Empty;

                foreach (object directoryName in directoryNameCollection)
                {
                    attrDirectoryName += (attrDirectoryName.Length > 0 ? ";" : string.Empty) + directoryName.ToString();
                }
            }

        }
        catch (Exception ex)
        {
            Trace.TraceInformation("GetStringAttribute: Attribute SearchResultEntry = " + ex.ToString());
        }
        return attrDirectoryName;
    }

    private static MailboxInfo GetDomainControllerInforFromDirectoryEntry(SearchResultEntry resultEntry)
    {
        string dnsHostName = String.Empty;
        string serverReferenceBL = String.Empty;
        string directoryName = String.Empty;
        string domainSuffix = String.Empty;
        string address = String.Empty;
        string rawServerReferenceBL = string.Empty;
        string extraValue = string.Empty;
        string sobjectSid = string.Empty;

        // Each attribute is parsed inside its own try block, so one bad value is traced while the
        // other attributes are still read.
        foreach (DirectoryAttribute attribute in resultEntry.Attributes.Values)
        {
            if (attribute != null)
            {
                try
                {
                    string attributeName = attribute.Name;
                    switch (attributeName)
                    {
                        case "dNSHostName":
                            dnsHostName = GetStringAttribute(attribute);
                            break;
                        case "serverReferenceBL":
                            rawServerReferenceBL = serverReferenceBL = GetStringAttribute(attribute);
                            // Strips the "CN=NTDS Settings" text and cuts everything from the
                            // first '(' onward; "X (y)" becomes "X". The unmodified value is kept
                            // in rawServerReferenceBL for the display label.
                            serverReferenceBL = serverReferenceBL.Replace("CN=NTDS Settings", string.Empty).Trim();
                            int index = serverReferenceBL.IndexOf('(');
                            if (index > -1)
                                serverReferenceBL = serverReferenceBL.Remove(index).Trim();
                            break;
                        case "distinguishedName":
                            directoryName = GetStringAttribute(attribute);
                            const string dcName = "CN=";
                            // The name starts just after the first "CN=" and ends at the following
                            // "CN=Servers,CN=" marker. "CN=DC1,CN=Servers,CN=Site" gives
                            // startIndex 3 and endIndex 7, so the value becomes "DC1,". Without
                            // the marker the full string is kept.
                            int startIndex = directoryName.IndexOf(dcName) + dcName.Length;
                            int endIndex = directoryName.IndexOf("CN=Servers,CN=", startIndex);
                            if (endIndex > startIndex)
                                directoryName = directoryName.Substring(startIndex, endIndex - startIndex).Trim();
                            break;
                        case "objectSid":
                            sobjectSid = GetStringAttribute(attribute);
                            break;
                        default:
                            if (attributeName == ResourceStrings.GetString(884594065))
                            {
                                extraValue = GetStringAttribute(attribute);
                            }
                            break;
                    }
                }
                catch (Exception ex)
                {
                    Trace.TraceError(ResourceStrings.GetString(884593760), attribute.Name, ex.ToString());
                }
            }
        }

        // Both the remarks address and the domain suffix are parsed out of the joined objectSid
        // text, and the suffix also needs the host name read above.
        address = ExtractAddress(sobjectSid);
        domainSuffix = ExtractDomainSuffix(sobjectSid, dnsHostName);
        MailboxInfo dcInfo = new MailboxInfo(dnsHostName, serverReferenceBL, directoryName, domainSuffix, extraValue);
        dcInfo.SetRemarks(address);
        dcInfo.SetDisplayLabel(rawServerReferenceBL);
        return dcInfo;
    }

    /// <summary>
    /// Splits on ';', lowercases each part, and returns the first part that contains the resource
    /// marker with that marker removed and the result trimmed. With no match it returns an empty
    /// string.
    /// </summary>
    private static string ExtractAddress(string value)
    {
        string address = string.Empty;
        foreach (string part in value.Split(';'))
        {
            string lowerPart = part.ToLower();
            if (lowerPart.Contains(ResourceStrings.GetString(884595611)))
            {
                address = lowerPart.Replace(ResourceStrings.GetString(884595611), string.Empty).Trim();
                break;
            }
        }
        return address;
    }

    private static string ExtractDomainSuffix(string value, string hostName)
    {
        string details = string.Empty;
        string hostValue = string.Empty;
        // The loop overwrites hostValue for every part, so when no part holds the marker,
        // hostValue ends as the last part in lowercase.
        foreach (string part in value.Split(';'))
        {
            hostValue = part.ToString().ToLower();
            if (hostValue.Contains(ResourceStrings.GetString(884595626)))
            {
                hostValue = hostValue.Replace(ResourceStrings.GetString(884595626), string.Empty).Trim();
                break;
            }
        }

        string suffix = string.Empty;
        if (hostValue.Length > hostName.Length)
        {
            // Removes the host name and one separator character. With hostName "dc1" (length 3)
            // and hostValue "dc1.corp.local", four characters are removed, leaving "corp.local".
            // When hostValue is not longer than hostName, a warning is traced and an empty suffix
            // is returned.
            suffix = hostValue.Remove(0, hostName.Length + 1);
        }
        else
        {
            string message = ResourceStrings.GetString(884595646) + hostName + ResourceStrings.GetString(884595669) + hostValue;
            Trace.TraceWarning(message + Environment.NewLine + ResourceStrings.GetString(884595475) + details);
        }
        return suffix.ToLower();
    }

    /// <summary>
    /// Throws on a null list; otherwise writes one trace line per account from its alias, server
    /// version, category, suffix and remarks.
    /// </summary>
    public static void TraceAccounts(List<MailboxInfo> accounts)
    {
        if (accounts == null)
        {
            throw new ArgumentNullException(ResourceStrings.GetString(884595488));
        }

        foreach (MailboxInfo account in accounts)
        {
            Trace.TraceInformation(ResourceStrings.GetString(884595499) + account.GetAlias()
                + ResourceStrings.GetString(884595520) + account.GetServerVersion()
                + ResourceStrings.GetString(884595537) + account.GetCategory()
                + ResourceStrings.GetString(884595559) + account.GetSuffix()
                + ResourceStrings.GetString(884595575) + account.GetRemarks());
        }
    }

    /// <summary>
    /// Returns true when either probe parses a version number; isMatchingVersion is true only when
    /// that number equals 15. When both probes fail it returns false and isMatchingVersion stays
    /// false.
    /// </summary>
    public static bool TryValidateExchange(string serverName, string username, string password, out bool isMatchingVersion)
    {
        Trace.TraceInformation(ResourceStrings.GetString(884595340) + serverName);
        isMatchingVersion = false;
        int version = 0;
        if (TryGetVersionByWmi(serverName, username, password, out version))
        {
            Trace.TraceInformation(ResourceStrings.GetString(884595374) + serverName + ResourceStrings.GetString(884595390) + version.ToString());
            isMatchingVersion = version == 15;
            return true;
        }

        if (TryGetVersionByPowershell(serverName, username, password, out version))
        {
            Trace.TraceInformation(ResourceStrings.GetString(884595374) + serverName + ResourceStrings.GetString(884595433) + version.ToString());
            isMatchingVersion = version == 15;
            return true;
        }

        Trace.TraceInformation(ResourceStrings.GetString(884595227) + serverName + ResourceStrings.GetString(884595245));
        return false;
    }

    /// <summary>
    /// Any exception, including one from opening the connection, is traced and leads to a false
    /// result with version 0.
    /// </summary>
    private static bool TryGetVersionByPowershell(string serverName, string username, string password, out int version)
    {
        Trace.TraceInformation(ResourceStrings.GetString(884595267));
        version = 0;
        bool success = false;
        try
        {
            using (PowershellConnection connection = OpenConnection(serverName, username, password))
            {
                string command = string.Format(ResourceStrings.GetString(884595311), CommonHelper.EscapeString(serverName));
                Trace.TraceInformation(ResourceStrings.GetString(884596887), CommonHelper.EscapeString(serverName));
                using (IPowershellCommand psCommand = connection.CreateCommand())
                {
                    Collection<PSObject> results = psCommand.Execute(command);
                    // Only a result set of exactly one object is parsed; zero or several results
                    // leave success false.
                    if (results.Count == 1)
                    {
                        string value = PSObjectHelper.GetAttribute(results[0], ResourceStrings.GetString(884595087));
                        if (!string.IsNullOrEmpty(value))
                        {
                            // Cuts the value at the marker when it appears after the first
                            // character; a marker at index 0 is left in place.
                            int index = value.IndexOf(ResourceStrings.GetString(884600334));
                            if (index > 0)
                            {
                                value = value.Substring(0, index);
                            }
                            // When the lowercased value contains the second marker anywhere, the
                            // first eight characters are dropped, whatever the marker's position.
                            index = value.ToLower().IndexOf(ResourceStrings.GetString(884595113));
                            if (index >= 0)
                            {
                                value = value.Substring(8);
                            }
                            success = int.TryParse(value, out version);
                        }
                    }
                }
            }
        }
        catch (Exception ex)
        {
            Trace.TraceInformation(ResourceStrings.GetString(884595128) + serverName + ResourceStrings.GetString(884600291) + ex.ToString());
        }
        Trace.TraceInformation(ResourceStrings.GetString(884594947) + success.ToString() + ResourceStrings.GetString(884595000) + version.ToString());
        return success;
    }

    /// <summary>
    /// The caller owns the returned connection and must dispose it. Retry count and intervals come
    /// from configuration defaults, and the password is handed over as a SecureString.
    /// </summary>
    private static PowershellConnection OpenConnection(string serverName, string username, string password)
    {
        var builder = new Exchange2010ConnectionStringBuilder(true);
        builder.ComputerName = serverName;
        builder.UserName = username;
        builder.Password = password;
        Trace.TraceInformation(ResourceStrings.GetString(884596939), serverName);
        int attempts = ConfigDefaults.GetAttemptLimit();
        int interval = ConfigDefaults.GetMinuteIntervalSeconds();
        int shortInterval = ConfigDefaults.GetHalfMinuteSeconds();
        var connection = new PowershellConnection(builder.ConnectionString, username, SecureStringServices.StringToSecureString(password), attempts, interval, shortInterval);
        try
        {
            connection.Open(ResourceStrings.GetString(884595019));
        }
        catch
        {
            connection.Dispose();
            throw;
        }
        Trace.TraceInformation(ResourceStrings.GetString(884597304), serverName);
        return connection;
    }

    private static bool TryGetVersionByWmi(string serverName, string username, string password, out int version)
    {
        Trace.TraceInformation(ResourceStrings.GetString(884595044));
        version = 0;
        bool success = false;
        try
        {
            ConnectionOptions options = new ConnectionOptions();
            options.Username = username;
            options.Password = password;
            options.Impersonation = ImpersonationLevel.Impersonate;
            options.EnablePrivileges = true;
            ManagementScope scope = null;
            // Connects with the given credentials first; if that throws, it reconnects with
            // default options, which use the current process identity. A failure on that second
            // connect reaches the outer catch.
            try
            {
                scope = new ManagementScope(ResourceStrings.GetString(884599965) + serverName + ResourceStrings.GetString(884594825), options);
                scope.Connect();
            }
            catch (Exception ex)
            {
                Trace.TraceInformation(ResourceStrings.GetString(884594843) + ex.ToString());
                scope = new ManagementScope(ResourceStrings.GetString(884599965) + serverName + ResourceStrings.GetString(884594825));
                scope.Connect();
            }

            SelectQuery query = new SelectQuery(ResourceStrings.GetString(884594914), ResourceStrings.GetString(884594934));
            using (ManagementObjectSearcher searcher = new ManagementObjectSearcher(scope, query))
            {
                using (ManagementObjectCollection collection = searcher.Get())
                {
                    // A version is parsed only when the query returns exactly one object; anything
                    // else leaves success false and version 0.
                    if (collection.Count == 1)
                    {
                        foreach (ManagementObject item in collection)
                        {
                            string value = (string)item[ResourceStrings.GetString(884594900)];
                            int index = value.IndexOf(ResourceStrings.GetString(884600334));
                            if (index > 0)
                            {
                                value = value.Substring(0, index);
                            }
                            success = int.TryParse(value, out version);
                        }
                    }
                }
            }
        }
        catch (Exception ex)
        {
            Trace.TraceInformation(ResourceStrings.GetString(884594746) + serverName + ResourceStrings.GetString(884600291) + ex.ToString());
        }
        Trace.TraceInformation(ResourceStrings.GetString(884594814) + success.ToString() + ResourceStrings.GetString(884595000) + version.ToString());
        return success;
    }
}
