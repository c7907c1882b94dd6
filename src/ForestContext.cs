using System.Collections.Generic;
using System.DirectoryServices.ActiveDirectory;

public sealed class ForestContext
{
	protected string domainName;

	protected Forest forest;

	protected Dictionary<string, DomainInfo> domainEntries = new Dictionary<string, DomainInfo>();

	public ForestContext()
	{
	}

	public ForestContext(string name)
	{
		domainName = name;
	}

	public ForestContext(Forest forest)
		: this(forest.Name)
	{
		this.forest = forest;
	}

	public string GetDomainName()
	{
		string result = domainName;
		return result;
	}

	public void SetDomainName(string value)
	{
		domainName = value;
	}

	public Forest GetForest()
	{
		Forest result = forest;
		return result;
	}

	public void SetForest(Forest value)
	{
		forest = value;
	}

	public Dictionary<string, DomainInfo> GetDomainEntries()
	{
		Dictionary<string, DomainInfo> result = domainEntries;
		return result;
	}

	public void SetDomainEntries(Dictionary<string, DomainInfo> value)
	{
		domainEntries = value;
	}
}
