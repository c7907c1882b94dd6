/*
 * Maps domain names to the Active Directory forests that contain them, caching one ForestContext
 * per forest under its lowercased name. LoadForestName does the work: it scans the cache for a
 * forest that lists the domain and, only on a miss, asks the directory for the domain's forest,
 * registers every domain of that forest and stores the context. FindCachedForest and FindForest
 * return the cached context or its Forest. ResolveDomainName and CanResolveDomain turn lookup
 * failures into an empty result and keep the message for GetLastError.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.DirectoryServices.ActiveDirectory;
using System.Linq;
using AdConnectionFactoryCreator = Ellavan.Common.ActiveDirectory.AdConnectionFactory.AdConnectionFactoryCreator;

public sealed class ForestLocator : InstanceFactory<ForestLocator>
{
    #region Fields
    /// <summary>
    /// Holds copy of Dictionary
    /// </summary>
    private Dictionary<string, ForestContext> forestCache = new Dictionary<string, ForestContext>();

    private string _LastError = String.Empty;
    #endregion

    #region Constructors
    private ForestLocator() { }
    #endregion

    #region Methods
    public string GetLastError()
    {
        return _LastError;
    }

    public Forest FindForest(string ForestName, string userName, System.Security.SecureString securePassword)
    {
        return FindCachedForest(ForestName.ToLower(), userName, securePassword)?.GetForest();
    }

    public ForestContext FindCachedForest(string Domain, string userName, System.Security.SecureString securePassword)
    {
        // LoadForestName stores a loaded forest under the same lowercased name it returns, so the
        // indexer below finds it; directory errors from LoadForestName are not caught here.
        var forestName = LoadForestName(Domain.ToLower(), userName, securePassword).ToLower();
        ForestContext context;

        if (!string.IsNullOrEmpty(forestName))
        {
            lock (forestCache)
            {
                context = forestCache[forestName];

                // A context whose table lacks the requested domain gives null.
                if (context.GetDomainEntries().ContainsKey(Domain.ToLower()))
                {
                    return context;
                }
            }
        }
        return null;
    }

    public bool IsRootDomain(string Domain)
    {
        return string.Compare(Domain, EllaVanLib.ADChangeSecure.GetRootDomainCName(Domain), StringComparison.OrdinalIgnoreCase) == 0;
    }

    /// <summary>
    ///     Verify if the given domain or host name is part of the forest or not 
    /// </summary>
    /// <param name="Domain"></param>
    /// <returns></returns>
    public bool CanResolveDomain(string Domain, string userName, System.Security.SecureString securePassword)
    {
        return !string.IsNullOrEmpty(ResolveDomainName(Domain, userName, securePassword));
    }

    public string ResolveDomainName(string Domain, string userName, System.Security.SecureString securePassword)
    {
        var forestName = string.Empty;
        try
        {
            // The value is the forest's name, not the domain's: a child domain yields the name of
            // the forest that holds it.
            forestName = LoadForestName(Domain, userName, securePassword);
        }
        catch (Exception ex)
        {
            Trace.TraceWarning(ResourceStrings.GetString(884594305), Domain, ex.ToString());
            lock (_LastError)
            {
                _LastError = ex.Message;
            }
            // Any exception yields an empty name, which CanResolveDomain reports as false.
            forestName = string.Empty;
        }

        return forestName;
    }

    /// <summary>
    ///     Get the forest name by the domain name
    /// </summary>
    /// <param name="Domain"></param>
    /// <returns></returns>
    public string LoadForestName(string Domain, string userName, System.Security.SecureString securePassword)
    {
        var forestName = string.Empty;
        Domain = Domain.ToLower();
        
        forestName = FindCachedForestName(Domain);
        
        if (string.IsNullOrEmpty(forestName))
       {
            // Two directory calls: the domain gives its forest's name, then a forest context for
            // that name is opened to list its domains. Failures propagate to the caller.
            var ForestTarget = System.DirectoryServices.ActiveDirectory.Domain.GetDomain(AdConnectionFactoryCreator.Instance.ActiveDirectoryConnectionFactory.GetDirectoryContext(DirectoryContextType.Domain, Domain)).Forest.Name;
            Forest forest = Forest.GetForest(AdConnectionFactoryCreator.Instance.ActiveDirectoryConnectionFactory.GetDirectoryContext(DirectoryContextType.Forest, ForestTarget));
            DomainCollection domains = forest.Domains;

            var context = new ForestContext(forest);

            // Registering all domains lets later lookups of sibling domains be answered from the
            // cache.
            foreach (Domain forestDomain in domains)
                context.GetDomainEntries().Add(forestDomain.Name.ToLower(), new DomainInfo(forestDomain));

            // Indexer assignment, so reloading a forest replaces its context instead of throwing.
            lock (this.forestCache)
                this.forestCache[context.GetDomainName().ToLower()] = context;

            forestName = context.GetDomainName().ToLower();
        }

        return forestName;
    }

  
    /// <summary>
    ///     Get the forest name corresponding to the given domain from our map
    /// </summary>
    protected string FindCachedForestName(string Domain)
    {
        Domain = Domain.ToLower();
        lock (forestCache)
        {
            foreach (ForestContext entry in forestCache.Values)
            {
                if (entry.GetDomainEntries().ContainsKey(Domain))
                {
                    // Returned as stored, not lowercased; callers lowercase it.
                    return entry.GetDomainName();
                }
            }
        }

        return string.Empty;
    }
    #endregion
}
