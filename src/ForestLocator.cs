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
    private Dictionary<string, ForestContext> ConnectionCache = new Dictionary<string, ForestContext>();

    private string _LastError = String.Empty;
    #endregion

    #region Constructors
    private ForestLocator() { }
    #endregion

    #region Methods
    public string GetLastError()
    {
        var RetVal = _LastError;

        return RetVal;
    }

    public Forest FindForest(string ForestName, string userName, System.Security.SecureString securePassword)
    {
        var Connection = FindCachedForest(ForestName.ToLower(), userName, securePassword);
      
        var RetVal = Connection?.GetForest();
        
        return RetVal;
    }

    public ForestContext FindCachedForest(string Domain, string userName, System.Security.SecureString securePassword)
    {
        var forest = LoadForestName(Domain.ToLower(), userName, securePassword).ToLower();
        ForestContext RetVal;

        if (!string.IsNullOrEmpty(forest))
        {
            lock (ConnectionCache)
            {
                RetVal = ConnectionCache[forest];

                if (RetVal.GetDomainEntries().ContainsKey(Domain.ToLower()))
                {
                    return RetVal;
                }
            }
        }
        return null;
    }

    public bool IsRootDomain(string Domain)
    {
        var RetVal = string.Compare(Domain, EllaVanLib.ADChangeSecure.GetRootDomainCName(Domain), StringComparison.OrdinalIgnoreCase) == 0;

        return RetVal;
    }

    /// <summary>
    ///     Verify if the given domain or host name is part of the forest or not 
    /// </summary>
    /// <param name="Domain"></param>
    /// <returns></returns>
    public bool CanResolveDomain(string Domain, string userName, System.Security.SecureString securePassword)
    {
        var Forest = ResolveDomainName(Domain, userName, securePassword);

        var RetVal = !string.IsNullOrEmpty(Forest);

        return RetVal;
    }

    public string ResolveDomainName(string Domain, string userName, System.Security.SecureString securePassword)
    {
        var RetVal = string.Empty;
        try
        {
            RetVal = LoadForestName(Domain, userName, securePassword);
        }
        catch (Exception ex)
        {
            Trace.TraceWarning(ResourceStrings.GetString(884594305), Domain, ex.ToString());
            lock (_LastError)
            {
                _LastError = ex.Message;
            }
            RetVal = string.Empty;
        }

        return RetVal;
    }

    /// <summary>
    ///     Get the forest name by the domain name
    /// </summary>
    /// <param name="Domain"></param>
    /// <returns></returns>
    public string LoadForestName(string Domain, string userName, System.Security.SecureString securePassword)
    {
        var RetVal = string.Empty;
        Domain = Domain.ToLower();
        
        RetVal = FindCachedForestName(Domain);
        
        if (string.IsNullOrEmpty(RetVal))
       {
            var ForestTarget = System.DirectoryServices.ActiveDirectory.Domain.GetDomain(AdConnectionFactoryCreator.Instance.ActiveDirectoryConnectionFactory.GetDirectoryContext(DirectoryContextType.Domain, Domain)).Forest.Name;
            Forest forest = Forest.GetForest(AdConnectionFactoryCreator.Instance.ActiveDirectoryConnectionFactory.GetDirectoryContext(DirectoryContextType.Forest, ForestTarget));
            DomainCollection DomainCollection = forest.Domains;

            var Context = new ForestContext(forest);

            foreach (Domain DomainY in DomainCollection)
                Context.GetDomainEntries().Add(DomainY.Name.ToLower(), new DomainInfo(DomainY));

            lock (this.ConnectionCache)
                this.ConnectionCache[Context.GetDomainName().ToLower()] = Context;

            RetVal = Context.GetDomainName().ToLower();
        }

        return RetVal;
    }

  
    /// <summary>
    ///     Get the forest name corresponding to the given domain from our map
    /// </summary>
    protected string FindCachedForestName(string Domain)
    {
        Domain = Domain.ToLower();
        string RetVal;
        lock (ConnectionCache)
        {
            foreach (ForestContext entry in ConnectionCache.Values)
            {
                if (entry.GetDomainEntries().ContainsKey(Domain))
                {
                    RetVal = entry.GetDomainName();

                    return RetVal;
                }
            }
        }

        RetVal = string.Empty;

        return RetVal;
    }
    #endregion
}
