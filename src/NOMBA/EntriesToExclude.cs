using System.Collections;
using EllaVanLib;
using RepositoryLib;

namespace NOMBA
{
    class EntriesToExclude
    {
        private Hashtable hash = new Hashtable();

        public EntriesToExclude(string path,string fname)
        {

            AD_Utils.LoadTxtToHash(
                path + "\\" + fname, hash);
        }

        public bool IsInExcludeList(string item)
        {
            if (hash.Count == 0) return false;
            foreach (DictionaryEntry entry in hash)
            {
                if (AD_Utils.IsInWildcards(item,(string)entry.Key))
                {
                    return true;
                }
                
            }

            return false;
            
        }

    }
}
