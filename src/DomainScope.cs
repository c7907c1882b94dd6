/*
 * Decides whether directory objects belong to a configured set of domain paths. The constructor
 * binds each configured path and keeps those that answer as valid. IsInScope turns a SID into an
 * account name by searching the domains under baseAdObject, caches names and cleanly unfound SIDs,
 * then prefix-matches the name against the configured entries. TranslationTable maps a name by its
 * first space-separated word.
 */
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

	/// <summary>
	/// SIDs that no domain returned while no search failed; later calls treat them as in scope
	/// instead of throwing.
	/// </summary>
	private List<string> unknownSids;

	private readonly string baseAdObject;

	private List<string> validDomains = new List<string>();

	public DomainScope(List<string> recipients, bool isActiveDirectoryPath, string baseAdObject)
	{
		domains = recipients;
		useDomainFilter = isActiveDirectoryPath;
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

	/// <summary>
	/// True when nothing is configured or at least one configured path bound; with two paths that
	/// both fail validation it is false.
	/// </summary>
	public bool HasUsableDomains()
	{
		return domains.Count == 0 || validDomains.Count > 0;
	}

	public bool IsRestricted()
	{
		return useDomainFilter && !HasUsableDomains();
	}

	/// <summary>
	/// Needs at least one '/'. The first segment goes through GetDomainParameters and its second
	/// output is the base; each later segment is escaped by two replacements and combined with the
	/// text so far, in order.
	/// </summary>
	private static string BuildLdapPath(string mailAddress)
	{
		string text = string.Empty;
		string[] array = mailAddress.Split('/');
		if (array.Length < 2)
		{
			throw new ArgumentException(ResourceStrings.GetString(884602885));
		}
		string[] array2 = new string[2];
		EllaVanLib.AD_Utils.GetDomainParameters(array[0], ref array2[0], ref array2[1]);
		text = array2[1];
		for (int num = 1; num < array.Length; num++)
		{
			string text2 = array[num].Replace(ResourceStrings.GetString(884602922), ResourceStrings.GetString(884602930)).Replace(ResourceStrings.GetString(884602939), ResourceStrings.GetString(884602947));
			text = string.Format(ResourceStrings.GetString(884602956), text2, text);
		}
		return string.Format(ResourceStrings.GetString(884601864), text);
	}

	private void ValidateDomains()
	{
		foreach (string text in domains)
		{
			try
			{
				using DirectoryEntry directoryEntry = Ellavan.Common.ActiveDirectory.AdConnectionFactory.AdConnectionFactoryCreator.Instance.DirectoryServiceConnectionFactory.GetDirectoryEntry(BuildLdapPath(text));
				// Reading Guid forces the bind; a failure logs a warning and leaves the path out
				// of validDomains.
				_ = directoryEntry.Guid;
				validDomains.Add(text);
			}
			catch (Exception ex)
			{
				System.Diagnostics.Trace.TraceWarning(ResourceStrings.GetString(884602974), text, ex.Message);
			}
		}
	}

	/// <summary>
	/// Accepts everything when filtering is off or no path is usable, then uses cached answers. A
	/// new SID is searched domain by domain and the first hit is cached. If none finds it,
	/// UnknownAccountException is thrown; the SID is remembered as unknown only when every search
	/// ran without error, so failed lookups are retried.
	/// </summary>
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
		bool flag = false;
		bool lookupFailed = false;
		foreach (string domainName in ActiveDirectoryHelper.GetDomainPaths(baseAdObject))
		{
			try
			{
				using DirectoryEntry directoryEntry = Ellavan.Common.ActiveDirectory.AdConnectionFactory.AdConnectionFactoryCreator.Instance.DirectoryServiceConnectionFactory.GetDirectoryEntry(domainName);
				using DirectorySearcher directorySearcher = Ellavan.Common.ActiveDirectory.AdConnectionFactory.AdConnectionFactoryCreator.Instance.DirectoryServiceConnectionFactory.GetDirectorySearcher(directoryEntry, ResourceStrings.GetString(884603006) + adObjectSID + ResourceStrings.GetString(884604868));
				directorySearcher.PropertiesToLoad.Add(ResourceStrings.GetString(884604877));
				SearchResult searchResult = directorySearcher.FindOne();
				if (searchResult != null)
				{
					sidNames.Add(adObjectSID, searchResult.Properties[ResourceStrings.GetString(884604877)][0]);
					flag = true;
					break;
				}
				directoryEntry.Dispose();
			}
			catch (Exception)
			{
				lookupFailed = true;
			}
		}
		if (!flag)
		{
			if (!lookupFailed)
			{
				unknownSids.Add(adObjectSID);
			}
			throw new UnknownAccountException(adObjectSID);
		}
		return MatchesDomain((string)sidNames[adObjectSID]);
	}

	/// <summary>
	/// Each configured entry is made to end with a fixed suffix before a case-insensitive prefix
	/// test; the first match returns true.
	/// </summary>
	private bool MatchesDomain(string userName)
	{
		foreach (string recipient in domains)
		{
			string text = recipient;
			string text3;
			if (text.EndsWith(ResourceStrings.GetString(884601219)))
			{
				text3 = text;
			}
			else
			{
				text3 = text + ResourceStrings.GetString(884601219);
			}
			bool flag = userName.StartsWith(text3, StringComparison.InvariantCultureIgnoreCase);
			if (flag)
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

	public TranslationTable(IEnumerable<NameMapEntry> metaInfo)
	{
		Load(metaInfo);
	}

	private void Load(IEnumerable<NameMapEntry> metaInfo)
	{
		foreach (NameMapEntry item in metaInfo)
		{
			// The first entry per key wins; later duplicates are only traced.
			if (!nameMap.ContainsKey(item.GetKey()))
			{
				nameMap.Add(item.GetKey(), item.GetValue());
				continue;
			}
			System.Diagnostics.Trace.TraceInformation(ResourceStrings.GetString(884594658) + item.GetKey() + ResourceStrings.GetString(884594682));
		}
	}

	/// <summary>
	/// The key is the text before the first space, so "abc def" gives "abc". A leading space keeps
	/// the whole string, and null or blank input returns false.
	/// </summary>
	public bool TryResolve(string oldName, out string newName)
	{
		newName = null;
		if (string.IsNullOrWhiteSpace(oldName) || oldName.Length == 0)
		{
			return false;
		}
		int num = oldName.IndexOf(' ');
		string key = oldName;
		if (num > 0)
		{
			key = oldName.Substring(0, num);
		}
		return nameMap.TryGetValue(key, out newName);
	}
}
