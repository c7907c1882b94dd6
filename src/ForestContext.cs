/*
 * Holds a forest name, an optional Forest object and a table of DomainInfo keyed by string, as
 * plain get/set values with no checks. The Forest constructor reads forest.Name, so a null
 * argument throws NullReferenceException.
 */
using System.Collections.Generic;
using System.DirectoryServices.ActiveDirectory;

public sealed class ForestContext
{
	protected string forestName;

	protected Forest forest;

	protected Dictionary<string, DomainInfo> domainEntries = new Dictionary<string, DomainInfo>();

	public ForestContext()
	{
	}

	public ForestContext(string name)
	{
		forestName = name;
	}

	public ForestContext(Forest forest)
		: this(forest.Name)
	{
		this.forest = forest;
	}

	public string GetDomainName()
	{
		return forestName;
	}

	public void SetDomainName(string value)
	{
		forestName = value;
	}

	public Forest GetForest()
	{
		return forest;
	}

	public void SetForest(Forest value)
	{
		forest = value;
	}

	public Dictionary<string, DomainInfo> GetDomainEntries()
	{
		return domainEntries;
	}

	public void SetDomainEntries(Dictionary<string, DomainInfo> value)
	{
		domainEntries = value;
	}
}
