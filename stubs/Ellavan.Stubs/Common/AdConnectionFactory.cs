// Stand-in for Ellavan.Common.ActiveDirectory.AdConnectionFactory: every LDAP connection goes to NOMBA_LDAP
// (host:port, anonymous bind, LDAP v3, no TLS); the Windows-only framework objects are just constructed.
using System;
using System.DirectoryServices;
using System.DirectoryServices.ActiveDirectory;
using System.DirectoryServices.Protocols;
using System.Management;
using Ellavan.StandIn;

namespace Ellavan.Common.ActiveDirectory.AdConnectionFactory
{
    public sealed class AdConnectionFactoryCreator
    {
        public static AdConnectionFactoryCreator Instance { get; } = new AdConnectionFactoryCreator();

        public ActiveDirectoryConnectionFactory ActiveDirectoryConnectionFactory { get; } = new ActiveDirectoryConnectionFactory();
        public DirectoryServiceConnectionFactory DirectoryServiceConnectionFactory { get; } = new DirectoryServiceConnectionFactory();
        public ManagementConnectionFactory ManagementConnectionFactory { get; } = new ManagementConnectionFactory();
        public DirectoryServiceProtocolConnectionFactory DirectoryServiceProtocolConnectionFactory { get; } = new DirectoryServiceProtocolConnectionFactory();
    }

    public sealed class ActiveDirectoryConnectionFactory
    {
        public DirectoryContext GetDirectoryContext(DirectoryContextType type, string name) => new DirectoryContext(type, name);
    }

    public sealed class DirectoryServiceConnectionFactory
    {
        public DirectoryEntry GetDirectoryEntry(string path) => new DirectoryEntry(path);

        public DirectorySearcher GetDirectorySearcher(DirectoryEntry root, string filter) => new DirectorySearcher(root, filter);

        public DirectorySearcher GetDirectorySearcher(DirectoryEntry root, string filter, string[] propertiesToLoad) => new DirectorySearcher(root, filter, propertiesToLoad);
    }

    public sealed class ManagementConnectionFactory
    {
        public ManagementScope GetManagementScope(string path) => new ManagementScope(path);
    }

    public sealed class DirectoryServiceProtocolConnectionFactory
    {
        // The server asked for is ignored: the connection goes to NOMBA_LDAP.
        public LdapConnection GetLdapConnection(LdapDirectoryIdentifier identifier, AuthType authType)
        {
            string value = StandInSettings.Ldap;
            int colon = value.LastIndexOf(':');
            string host = colon > 0 ? value.Substring(0, colon) : value;
            int port = colon > 0 && int.TryParse(value.Substring(colon + 1), out int p) ? p : 389;
            var connection = new LdapConnection(new LdapDirectoryIdentifier(host, port), null, AuthType.Anonymous);
            connection.SessionOptions.ProtocolVersion = 3;
            connection.SessionOptions.SecureSocketLayer = false;
            connection.Timeout = TimeSpan.FromSeconds(30);
            return connection;
        }
    }
}
