// Stand-in for Ellavan.Common.Services: account names in their usual forms (DOMAIN\user, user@domain, user).
using System;

namespace Ellavan.Common.Services
{
    public enum AccountFormat
    {
        Name,
        DownLevelLogonName,
        UserPrincipalName
    }

    public sealed class Account
    {
        public Account(string name)
        {
            InitialAccount = name ?? string.Empty;
            int slash = InitialAccount.IndexOf('\\');
            int at = InitialAccount.LastIndexOf('@');
            if (slash > 0)
            {
                Format = AccountFormat.DownLevelLogonName;
                Domain = InitialAccount.Substring(0, slash);
                UserName = InitialAccount.Substring(slash + 1);
            }
            else if (at > 0)
            {
                Format = AccountFormat.UserPrincipalName;
                Domain = InitialAccount.Substring(at + 1);
                UserName = InitialAccount.Substring(0, at);
            }
            else
            {
                Format = AccountFormat.Name;
                Domain = string.Empty;
                UserName = InitialAccount;
            }
        }

        public string InitialAccount { get; }
        public AccountFormat Format { get; }
        public string Domain { get; }
        public string UserName { get; }
        public override string ToString() => InitialAccount;
    }
}
