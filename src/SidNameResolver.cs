/*
 * Resolves security identifiers and object GUIDs to names through the directory. GetNameFromSid
 * first tries a per-server translator and then the inherited GetNameBySID lookup. ResolveSid
 * searches each known domain for each object class by the GUID's octet form. The translator cache
 * and domain list are static, so all instances share them under syncRoot.
 */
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

	/// <summary>
	/// Keys are upper-cased server names, so "dc1" and "DC1" share one translator created on first
	/// use.
	/// </summary>
	private static Dictionary<string, INameTranslator> translators = new Dictionary<string, INameTranslator>();

	private static IList<string> objectClasses = new List<string>(new string[2]
	{
		ResourceStrings.GetString(884602392),
		ResourceStrings.GetString(884602416)
	});

	/// <summary>
	/// Filled on the first ResolveSid and reused afterwards, whatever domain later calls pass.
	/// </summary>
	private static IList<string> domainNames = null;

	/// <summary>
	/// Any exception is traced and reported as false, as is an empty name.
	/// </summary>
	private bool TryTranslateSid(string sidString, string domainName, out string userName)
	{
		userName = string.Empty;
		bool result = false;
		try
		{
			INameTranslator nameTranslator = GetTranslator(domainName);
			userName = nameTranslator.ConvertName(sidString);
			result = !string.IsNullOrEmpty(userName);
		}
		catch (Exception arg)
		{
			Trace.TraceInformation(ResourceStrings.GetString(884602440) + arg);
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

	/// <summary>
	/// A translator hit is returned as is. Otherwise, if the fallback result is non-empty and lacks
	/// a marker string, it is prefixed through a format string with the given domain, or with the
	/// current user's domain when none was given.
	/// </summary>
	public string GetNameFromSid(string sid, string domain)
	{
		string text = string.Empty;
		bool flag = !string.IsNullOrEmpty(domain);
		if (flag)
		{
			if (TryTranslateSid(sid, domain, out text))
			{
				return text;
			}
		}
		text = GetNameBySID(sid, domain);
		if (!string.IsNullOrEmpty(text) && !text.Contains(ResourceStrings.GetString(884597806)))
		{
			bool flag4 = string.IsNullOrEmpty(domain);
			text = (flag4 ? string.Format(ResourceStrings.GetString(884602473), Environment.UserDomainName, text) : string.Format(ResourceStrings.GetString(884602473), domain, text));
		}
		return text;
	}

	public string ResolveSid(string sid, string domain)
	{
		bool flag = false;
		return ResolveSid(sid, domain, ref flag);
	}

	/// <summary>
	/// sid must be GUID text, or the Guid constructor throws. The empty GUID yields a fixed string.
	/// Otherwise each domain and object class pair is tried in order, errors are traced and
	/// skipped, and the first non-empty name wins. If none matches, the input is returned with
	/// resolved false.
	/// </summary>
	public string ResolveSid(string sid, string domain, ref bool resolved)
	{
		resolved = false;
		Guid guid = new Guid(sid);
		Trace.TraceInformation(string.Format(ResourceStrings.GetString(884602487), sid));
		if (guid == Guid.Empty)
		{
			return ResourceStrings.GetString(884602264);
		}
		string text = ToOctetString(guid);
		Trace.TraceInformation(string.Format(ResourceStrings.GetString(884602487), text));
		lock (syncRoot)
		if (domainNames == null)
		{
			LoadDomainNames(domain);
		}
		foreach (string item in domainNames)
		{
			foreach (string item2 in objectClasses)
			{
				try
				{
					Trace.TraceInformation(string.Format(ResourceStrings.GetString(884602285), item, item2));
					string text2 = FindObjectName(text, item2, item, sid);
					if (!string.IsNullOrEmpty(text2))
					{
						resolved = true;
						Trace.TraceInformation(ResourceStrings.GetString(884602339));
						return text2;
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

	/// <summary>
	/// The NetBIOS name from GetDomainParameters goes first, followed by the non-empty names found
	/// by one search from that domain; a result that fails to read is logged and skipped.
	/// </summary>
	private static void LoadDomainNames(string domainName)
	{
		Trace.TraceInformation(string.Format(ResourceStrings.GetString(884602158), domainName));
		if (domainNames == null)
		{
			domainNames = new List<string>();
			string nETBIOSDOMAINNAME = string.Empty;
			string domain = string.Empty;
			EllaVanLib.AD_Utils.GetDomainParameters(domainName, ref domain, ref nETBIOSDOMAINNAME);
			domainNames.Add(nETBIOSDOMAINNAME);
			Trace.TraceInformation(string.Format(ResourceStrings.GetString(884602186), nETBIOSDOMAINNAME));
			using (DirectoryEntry directoryEntry = AdConnectionFactory.AdConnectionFactoryCreator.Instance.DirectoryServiceConnectionFactory.GetDirectoryEntry(string.Format(ResourceStrings.GetString(884602222), nETBIOSDOMAINNAME)))
			{
				using (DirectorySearcher directorySearcher = AdConnectionFactory.AdConnectionFactoryCreator.Instance.DirectoryServiceConnectionFactory.GetDirectorySearcher(directoryEntry, ResourceStrings.GetString(884601993)))
				{
					using (SearchResultCollection searchResultCollection = directorySearcher.FindAll())
					{
						foreach (SearchResult item in searchResultCollection)
						{
							try
							{
								string text = item.Properties[ResourceStrings.GetString(884599689)][0].ToString();
								bool flag = string.IsNullOrEmpty(text);
								if (flag)
								{
									continue;
								}
								domainNames.Add(text);
								Trace.TraceInformation(string.Format(ResourceStrings.GetString(884602027), text));
							}
							catch (Exception ex)
							{
								Trace.TraceError(string.Format(ResourceStrings.GetString(884602064), ex, item.Path));
							}
						}
					}
				}
			}
		}
	}

	/// <summary>
	/// Returns the first value of the loaded property, or null when nothing is found. On error it
	/// builds a message naming the original SID and domain, using the inner COM error's text for
	/// one specific error code, and throws it wrapping the cause.
	/// </summary>
	private static string FindObjectName(string objectSID, string objectClass, string domain, string origSid)
	{
		string result = null;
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
					result = string.Format(AuditPaths.GetSidResolveErrorFormat(), origSid, domain, ex.Message);
					if (ex.InnerException is COMException && (ex.InnerException as COMException).ErrorCode == -2147016646)
					{
						result = string.Format(AuditPaths.GetSidResolveErrorFormat(), origSid, domain, ex.InnerException.Message);
					}
					Trace.TraceWarning(ResourceStrings.GetString(884601929), origSid, domain, ex);
					throw new Exception(result, ex);
				}
			}
		}
	}

	/// <summary>
	/// Bytes follow Guid.ToByteArray order, which stores the first three fields little-endian,
	/// unlike the usual GUID text.
	/// </summary>
	private static string ToOctetString(Guid guid)
	{
		StringBuilder stringBuilder = new StringBuilder(50);
		byte[] array = guid.ToByteArray();
		foreach (byte b in array)
		{
			stringBuilder.AppendFormat(ResourceStrings.GetString(884603777), b.ToString(ResourceStrings.GetString(884603788)));
		}
		return stringBuilder.ToString();
	}
}
