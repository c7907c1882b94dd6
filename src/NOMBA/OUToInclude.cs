using System;
using System.DirectoryServices;
using System.Collections;
using System.Text;


namespace NOMBA
{
    class OUToInclude
    {
        private CTaskInfo ti;
        private Hashtable cash;
        private const string ADSPATH = "adspath";
        private const string CANONICALNAME ="canonicalName";
        private const string LDAPOU = "OU=";
        private const string LDAPDC = "DC=";

        public OUToInclude(CTaskInfo ti)
        {
            this.ti = ti;
            cash = new Hashtable();
            
            
        }

        public bool IsInIncludeList(string item)
        {
          
            if (!ti.bFilterByOU || ti.lstOUs.Count == 0)
            {
                return true;
            }

            if (cash.ContainsKey(item))
            {
                return UserIsIncludeList((string)cash[item]);
            }

       
            string DC = item.Substring(item.IndexOf("@") + 1);
            string path = "LDAP://" + DC;
            DirectoryEntry searchRoot = new DirectoryEntry(path);

            DirectorySearcher dSearch = new DirectorySearcher(
                searchRoot,
                "(&(|(objectClass=computer)(objectClass=user))(mail=" + EscapeLdapFilterValue(item) + "))");
            SearchResult result = dSearch.FindOne();
            if (result == null)
            {
                MailBoxNotFoundedException ex = new MailBoxNotFoundedException();
                ex.NotFoundedMailbox = item;
                dSearch.Dispose();
                searchRoot.Dispose();
                throw ex;
            }

            DirectoryEntry accountEntry = result.GetDirectoryEntry();
            accountEntry.RefreshCache(new string[] { CANONICALNAME });
            string canonicalName = (string)accountEntry.Properties[CANONICALNAME][0];
            accountEntry.Dispose();
            dSearch.Dispose();
            searchRoot.Dispose();

            cash[item] = canonicalName;
            return UserIsIncludeList(canonicalName);
        }

        private bool UserIsIncludeList(string canonicalName)
        {
            foreach (string ou in ti.lstOUs)
            {
                string ouPath = ou;
                if(ou.LastIndexOf('/') != ou.Length - 1)
                ouPath = ouPath + "/";
               if (canonicalName.ToUpper().Contains(ouPath.ToUpper()))
                {
                    return true;
                }

            }
            return false;

        }

        private static string EscapeLdapFilterValue(string value)
        {
            StringBuilder sb = new StringBuilder();
            foreach (char ch in value)
            {
                switch (ch)
                {
                    case '\\': sb.Append("\\5c"); break;
                    case '*': sb.Append("\\2a"); break;
                    case '(': sb.Append("\\28"); break;
                    case ')': sb.Append("\\29"); break;
                    case '\0': sb.Append("\\00"); break;
                    default: sb.Append(ch); break;
                }
            }
            return sb.ToString();
        }
    }
}
