using Ellavan.ADA.ActiveDirectory.Services;
using Ellavan.Common.ActiveDirectory;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.DirectoryServices;
using System.Runtime.InteropServices;
using System.Text;

public sealed class SidNameResolver : EllaVanLib.ADChangeSecure
{
	private static object syncRoot = new object();

	private static Dictionary<string, INameTranslator> translators = new Dictionary<string, INameTranslator>();

	private static IList<string> objectClasses = new List<string>(new string[2]
	{
		ResourceStrings.GetString(884602392),
		ResourceStrings.GetString(884602416)
	});

	private static IList<string> domainNames = null;

	private bool TryTranslateSid(string sidString, string domainName, out string userName)
	{
		userName = string.Empty;
		bool result = false;
		try
		{
			userName = GetTranslator(domainName).ConvertName(sidString);
			result = !string.IsNullOrEmpty(userName);
		}
		catch (Exception ex)
		{
			Trace.TraceInformation(ResourceStrings.GetString(884602440) + ex);
		}
		return result;
	}

	private INameTranslator GetTranslator(string serverName)
	{
		INameTranslator result = null;
		lock (syncRoot)
		{
			string key = serverName.ToUpper();
			if (translators.ContainsKey(key))
			{
				result = translators[key];
			}
			else
			{
				result = NameTranslatorFactory.Instance.CreateSidToNt4NameTranslator(serverName, false);
				translators.Add(key, result);
			}
		}
		return result;
	}

	public string GetNameFromSid(string sid, string domain)
	{
		string name = string.Empty;
		if (!string.IsNullOrEmpty(domain))
		{
			if (TryTranslateSid(sid, domain, out name))
			{
				return name;
			}
		}
		name = GetNameBySID(sid, domain);
		if (!string.IsNullOrEmpty(name) && !name.Contains(ResourceStrings.GetString(884597806)))
		{
			name = (string.IsNullOrEmpty(domain) ? string.Format(ResourceStrings.GetString(884602473), Environment.UserDomainName, name) : string.Format(ResourceStrings.GetString(884602473), domain, name));
		}
		return name;
	}

	public string ResolveSid(string sid, string domain)
	{
		bool resolved = false;
		return ResolveSid(sid, domain, ref resolved);
	}

	public string ResolveSid(string sid, string domain, ref bool resolved)
	{
		resolved = false;
		Guid guid = new Guid(sid);
		Trace.TraceInformation(string.Format(ResourceStrings.GetString(884602487), sid));
		if (guid == Guid.Empty)
		{
			return ResourceStrings.GetString(884602264);
		}
		string octetSid = ToOctetString(guid);
		Trace.TraceInformation(string.Format(ResourceStrings.GetString(884602487), octetSid));
		if (domainNames == null)
		{
			LoadDomainNames(domain);
		}
		foreach (string domainName in domainNames)
		{
			foreach (string objectClass in objectClasses)
			{
				try
				{
					Trace.TraceInformation(string.Format(ResourceStrings.GetString(884602285), domainName, objectClass));
					string name = FindObjectName(octetSid, objectClass, domainName, sid);
					if (!string.IsNullOrEmpty(name))
					{
						resolved = true;
						Trace.TraceInformation(ResourceStrings.GetString(884602339));
						return name;
					}
				}
				catch (Exception ex)
				{
					Trace.TraceInformation(ResourceStrings.GetString(884602121), ex.ToString());
				}
			}
		}
		return sid;
	}

	private static void LoadDomainNames(string domainName)
	{
		Trace.TraceInformation(string.Format(ResourceStrings.GetString(884602158), domainName));
		if (domainNames == null)
		{
			domainNames = new List<string>();
			string distinguishedName = string.Empty;
			string dnsName = string.Empty;
			EllaVanLib.AD_Utils.GetDomainParameters(domainName, ref dnsName, ref distinguishedName);
			domainNames.Add(distinguishedName);
			Trace.TraceInformation(string.Format(ResourceStrings.GetString(884602186), distinguishedName));
			using (DirectoryEntry directoryEntry = AdConnectionFactory.AdConnectionFactoryCreator.Instance.DirectoryServiceConnectionFactory.GetDirectoryEntry(string.Format(ResourceStrings.GetString(884602222), distinguishedName)))
			{
				using (DirectorySearcher directorySearcher = AdConnectionFactory.AdConnectionFactoryCreator.Instance.DirectoryServiceConnectionFactory.GetDirectorySearcher(directoryEntry, ResourceStrings.GetString(884601993)))
				{
					using (SearchResultCollection searchResultCollection = directorySearcher.FindAll())
					{
						foreach (SearchResult searchResult in searchResultCollection)
						{
							try
							{
								string name = searchResult.Properties[ResourceStrings.GetString(884599689)][0].ToString();
								if (string.IsNullOrEmpty(name))
								{
									continue;
								}
								domainNames.Add(name);
								Trace.TraceInformation(string.Format(ResourceStrings.GetString(884602027), name));
							}
							catch (Exception ex)
							{
								Trace.TraceError(string.Format(ResourceStrings.GetString(884602064), ex, searchResult.Path));
							}
						}
					}
				}
			}
		}
	}

	private static string FindObjectName(string objectSID, string objectClass, string domain, string origSid)
	{
		string message = null;
		using (DirectoryEntry directoryEntry = AdConnectionFactory.AdConnectionFactoryCreator.Instance.DirectoryServiceConnectionFactory.GetDirectoryEntry(string.Format(ResourceStrings.GetString(884601864), domain)))
		{
			using (DirectorySearcher directorySearcher = AdConnectionFactory.AdConnectionFactoryCreator.Instance.DirectoryServiceConnectionFactory.GetDirectorySearcher(directoryEntry, string.Format(ResourceStrings.GetString(884601881), objectClass, objectSID)))
			{
				try
				{
					SearchResult searchResult = directorySearcher.FindOne();
					return searchResult?.Properties?[ResourceStrings.GetString(884601918)][0] as string;
				}
				catch (Exception ex)
				{
					message = string.Format(AuditPaths.GetSidResolveErrorFormat(), origSid, domain, ex.Message);
					if (ex.InnerException is COMException && (ex.InnerException as COMException).ErrorCode == -2147016646)
					{
						message = string.Format(AuditPaths.GetSidResolveErrorFormat(), origSid, domain, ex.InnerException.Message);
					}
					Trace.TraceWarning(ResourceStrings.GetString(884601929), origSid, domain, ex);
					throw new Exception(message, ex);
				}
			}
		}
	}

	private static string ToOctetString(Guid guid)
	{
		StringBuilder stringBuilder = new StringBuilder(50);
		foreach (byte b in guid.ToByteArray())
		{
			stringBuilder.AppendFormat(ResourceStrings.GetString(884603777), b.ToString(ResourceStrings.GetString(884603788)));
		}
		return stringBuilder.ToString();
	}
}
