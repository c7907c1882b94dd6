using System;
using System.Text;
using System.IO;
using System.Collections.Generic;
using System.DirectoryServices.ActiveDirectory;
using Ellavan.Common.ActiveDirectory.AdConnectionFactory;
using System.DirectoryServices;
using Ellavan.Common.ActiveDirectory;
using System.Diagnostics;
using System.Management;
using Threading = System.Threading;

/// <summary>
/// Resolves the domain paths of a forest through the shared connection factory, and holds the
/// process-wide file locations.
/// </summary>
internal static class ActiveDirectoryHelper
{
	/// <summary>
	/// Caches the first non-empty result for all later calls, whatever domain name those calls
	/// pass.
	/// </summary>
	private static List<string> cachedDomainPaths;
    public static Encoding ReadEncoding = Encoding.Unicode;
    public static Encoding WriteEncoding = Encoding.Unicode;
    /// <summary>
    /// Folder of the running executable; ConfigDirectory and DataDirectory share it.
    /// </summary>
    public static readonly string BaseDirectory = Path.GetDirectoryName(Process.GetCurrentProcess().MainModule.FileName);
    public static readonly string ConfigDirectory = BaseDirectory;
    public static readonly string DataDirectory = BaseDirectory;
    public static List<string> GetDomainPaths(string domainName)
    {
        // An empty result is not cached, so the next call retries. The cached list itself is
        // returned to callers.
        List<string> paths = cachedDomainPaths ?? CollectDomainPaths(domainName);
        cachedDomainPaths = paths;
        if (paths.Count == 0) cachedDomainPaths = null;
        return paths;
    }
    public static string GetBooleanLabel(bool value)
    {
        string label;
        if (value)
        {
            label = ResourceStrings.GetString(884600085);
        }
        else
        {
            label = ResourceStrings.GetString(884600098);
        }
        return label;
    }
    private static List<string> CollectDomainPaths(string domainName)
    {
        List<string> paths = new List<string>();
        try
        {
            // A failure resolving the domain or forest is traced, not thrown, and yields an empty
            // list.
            Domain domain = Domain.GetDomain(Ellavan.Common.ActiveDirectory.AdConnectionFactory.AdConnectionFactoryCreator.Instance.ActiveDirectoryConnectionFactory.GetDirectoryContext(DirectoryContextType.Domain, domainName));
            string forestName = domain.Forest.Name;
            // Reopened by name through the factory, so the forest uses the same context settings
            // as the domain.
            Forest forest = Forest.GetForest(Ellavan.Common.ActiveDirectory.AdConnectionFactory.AdConnectionFactoryCreator.Instance.ActiveDirectoryConnectionFactory.GetDirectoryContext(DirectoryContextType.Forest, forestName));
            foreach (Domain forestDomain in forest.Domains)
            {
                // A domain that fails to bind is traced and skipped.
                try
                {
                    DirectoryEntry entry = forestDomain.GetDirectoryEntry();
                    paths.Add(entry.Path);
                    entry.Dispose();
                }
                catch (Exception domainError)
                {
                    Trace.TraceError(ResourceStrings.GetString(884600112), new object[]
                    {
                        domainError.Message
                    });
                }
            }
        }
        catch (Exception forestError)
        {
            Trace.TraceError(ResourceStrings.GetString(884600153), new object[]
            {
                forestError.Message
            });
        }
        Trace.TraceInformation(ResourceStrings.GetString(884600190), new object[]
        {
            paths.Count
        });
        return paths;
    }
    private static string GetDnsRoot(string server)
    {
        string dnsRoot = string.Empty;
        ManagementObjectCollection results;
        ManagementScope scope = Ellavan.Common.ActiveDirectory.AdConnectionFactory.AdConnectionFactoryCreator.Instance.ManagementConnectionFactory.GetManagementScope(ResourceStrings.GetString(884599965) + server + ResourceStrings.GetString(884599974));
        ObjectQuery query = new ObjectQuery(ResourceStrings.GetString(884599992));
        ManagementObjectSearcher searcher = new ManagementObjectSearcher(scope, query);
        results = searcher.Get();
        // Anything but exactly one result leaves the DNS root empty.
        if (results.Count == 1)
        {
            foreach (ManagementObject item in results)
            {
                dnsRoot = (string)item.Properties[ResourceStrings.GetString(884600033)].Value;
            }
        }
        results.Dispose();
        searcher.Dispose();
        return dnsRoot;
    }
	/// <summary>
	/// Static initializers run in textual order, so this must stay below ConfigDirectory and
	/// BaseDirectory.
	/// </summary>
	internal static StoreFile DefaultStore = new StoreFile(ConfigDirectory, ResourceStrings.GetString(884600312));
}
