// Stand-in for Ellavan.Common.ActiveDirectory: the root DSE of an LDAP server (its naming contexts).
using System;
using System.DirectoryServices.Protocols;

namespace Ellavan.Common.ActiveDirectory
{
    public sealed class RootDse
    {
        public RootDse(LdapConnection connection)
        {
            var request = new SearchRequest(string.Empty, "(objectClass=*)", SearchScope.Base,
                "configurationNamingContext", "rootDomainNamingContext");
            var response = (SearchResponse)connection.SendRequest(request, TimeSpan.FromSeconds(30));
            if (response.Entries.Count == 0) throw new InvalidOperationException("The LDAP server returned no root DSE.");
            SearchResultEntry entry = response.Entries[0];
            ConfigurationNamingContext = Read(entry, "configurationNamingContext");
            RootDomainNamingContext = Read(entry, "rootDomainNamingContext");
        }

        public string ConfigurationNamingContext { get; }
        public string RootDomainNamingContext { get; }

        private static string Read(SearchResultEntry entry, string name)
        {
            DirectoryAttribute attribute = entry.Attributes[name];
            return attribute != null && attribute.Count > 0 ? attribute.GetValues(typeof(string))[0] as string : null;
        }
    }
}
