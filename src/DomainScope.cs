using Ellavan.Common.ActiveDirectory;
using System;
using System.Collections;
using System.Collections.Generic;
using System.DirectoryServices;

internal sealed class DomainScope
{
	private bool useDomainFilter;

	private List<string> domains;

	private Hashtable sidNames;

	private List<string> unknownSids;

	private readonly string baseAdObject;

	private List<string> validDomains = new List<string>();

	public DomainScope(List<string> domains, bool useDomainFilter, string baseAdObject)
	{
		this.domains = domains;
		this.useDomainFilter = useDomainFilter;
		sidNames = new Hashtable();
		unknownSids = new List<string>();
		this.baseAdObject = baseAdObject;
		ValidateDomains();
	}

	public bool GetUseDomainFilter()
	{
		return useDomainFilter;
	}

	public List<string> GetValidDomains()
	{
		return validDomains;
	}

	public List<string> GetDomains()
	{
		return domains;
	}

	public bool HasUsableDomains()
	{
		return domains.Count == 0 || validDomains.Count > 0;
	}

	public bool IsRestricted()
	{
		return useDomainFilter && !HasUsableDomains();
	}

	private static string BuildLdapPath(string ouPath)
	{
		string distinguishedName = string.Empty;
		string[] parts = ouPath.Split('/');
		if (parts.Length < 2)
		{
			throw new ArgumentException(ResourceStrings.GetString(884602885));
		}
		string[] domainParameters = new string[2];
		EllaVanLib.AD_Utils.GetDomainParameters(parts[0], ref domainParameters[0], ref domainParameters[1]);
		distinguishedName = domainParameters[1];
		for (int i = 1; i < parts.Length; i++)
		{
			string ouName = parts[i].Replace(ResourceStrings.GetString(884602922), ResourceStrings.GetString(884602930)).Replace(ResourceStrings.GetString(884602939), ResourceStrings.GetString(884602947));
			distinguishedName = string.Format(ResourceStrings.GetString(884602956), ouName, distinguishedName);
		}
		return string.Format(ResourceStrings.GetString(884601864), distinguishedName);
	}

	private void ValidateDomains()
	{
		foreach (string domain in domains)
		{
			try
			{
				DirectoryEntry directoryEntry = Ellavan.Common.ActiveDirectory.AdConnectionFactory.AdConnectionFactoryCreator.Instance.DirectoryServiceConnectionFactory.GetDirectoryEntry(BuildLdapPath(domain));
				_ = directoryEntry.Guid;
				validDomains.Add(domain);
			}
			catch (Exception ex)
			{
				System.Diagnostics.Trace.TraceWarning(ResourceStrings.GetString(884602974), domain, ex.Message);
			}
		}
	}

	public bool IsInScope(string adObjectSID)
	{
		if (!useDomainFilter || !HasUsableDomains())
		{
			return true;
		}
		if (unknownSids.Contains(adObjectSID))
		{
			return true;
		}
		if (sidNames.ContainsKey(adObjectSID))
		{
			return MatchesDomain((string)sidNames[adObjectSID]);
		}
		bool found = false;
		foreach (string domainPath in ActiveDirectoryHelper.GetDomainPaths(baseAdObject))
		{
			try
			{
				DirectoryEntry directoryEntry = Ellavan.Common.ActiveDirectory.AdConnectionFactory.AdConnectionFactoryCreator.Instance.DirectoryServiceConnectionFactory.GetDirectoryEntry(domainPath);
				DirectorySearcher directorySearcher = Ellavan.Common.ActiveDirectory.AdConnectionFactory.AdConnectionFactoryCreator.Instance.DirectoryServiceConnectionFactory.GetDirectorySearcher(directoryEntry, ResourceStrings.GetString(884603006) + adObjectSID + ResourceStrings.GetString(884604868));
				directorySearcher.PropertiesToLoad.Add(ResourceStrings.GetString(884604877));
				SearchResult searchResult = directorySearcher.FindOne();
				if (searchResult != null)
				{
					sidNames.Add(adObjectSID, searchResult.Properties[ResourceStrings.GetString(884604877)][0]);
					found = true;
					break;
				}
				directoryEntry.Dispose();
			}
			catch (Exception)
			{
			}
		}
		if (!found)
		{
			unknownSids.Add(adObjectSID);
			throw new UnknownAccountException(adObjectSID);
		}
		return MatchesDomain((string)sidNames[adObjectSID]);
	}

	private bool MatchesDomain(string userName)
	{
		foreach (string domain in domains)
		{
			string prefix;
			if (domain.EndsWith(ResourceStrings.GetString(884601219)))
			{
				prefix = domain;
			}
			else
			{
				prefix = domain + ResourceStrings.GetString(884601219);
			}
			if (userName.StartsWith(prefix, StringComparison.InvariantCultureIgnoreCase))
			{
				return true;
			}
		}
		return false;
	}
}
internal sealed class TranslationTable : ITryResolver
{
	private readonly Dictionary<string, string> nameMap = new Dictionary<string, string>(64);

	public TranslationTable(IEnumerable<NameMapEntry> entries)
	{
		Load(entries);
	}

	private void Load(IEnumerable<NameMapEntry> entries)
	{
		foreach (NameMapEntry entry in entries)
		{
			if (!nameMap.ContainsKey(entry.GetKey()))
			{
				nameMap.Add(entry.GetKey(), entry.GetValue());
				continue;
			}
			System.Diagnostics.Trace.TraceInformation(ResourceStrings.GetString(884594658) + entry.GetKey() + ResourceStrings.GetString(884594682));
		}
	}

	public bool TryResolve(string oldName, out string newName)
	{
		newName = null;
		if (string.IsNullOrWhiteSpace(oldName) || oldName.Length == 0)
		{
			return false;
		}
		int spaceIndex = oldName.IndexOf(' ');
		string key = oldName;
		if (spaceIndex > 0)
		{
			key = oldName.Substring(0, spaceIndex);
		}
		return nameMap.TryGetValue(key, out newName);
	}
}
