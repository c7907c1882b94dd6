/*
 * Holds an Active Directory domain by name, and optionally by Domain object, and lists its domain
 * controller names on demand.
 */
using System.Collections.Generic;
using System.DirectoryServices.ActiveDirectory;

public sealed class DomainInfo
{
	protected string DomainName;

	protected Domain Domain;

	protected List<string> ControllerNames;

	public DomainInfo(string domainName)
	{
		this.DomainName = domainName;
	}

	public DomainInfo(Domain domain) : this(domain.Name)
	{
		this.Domain = domain;
	}

	public string GetDomainName()
	{
		return DomainName;
	}

	public void SetDomainName(string value)
	{
		DomainName = value;
	}

	public Domain GetDomain()
	{
		return Domain;
	}

	public void SetDomain(Domain value)
	{
		Domain = value;
	}

	public List<string> GetControllerNames()
	{
		// The list is built once and cached, so later calls return the same list even after
		// SetDomain or SetDomainName.
		if (ControllerNames == null)
		{
			ControllerNames = new List<string>();

			// Without a stored Domain, the domain is looked up by name, which needs the directory
			// to be reachable.
			foreach (DomainController dc in (Domain ?? Domain.GetDomain(new DirectoryContext(DirectoryContextType.Domain, DomainName))).DomainControllers)
			{
				ControllerNames.Add(dc.Name);
			}
		}

		return ControllerNames;
	}
}
