using System;
using System.Collections;

namespace NOMBA
{
    class NOMBAChanges
    {
        public Hashtable nomba_changes;

        public NOMBAChanges()
        {
            this.nomba_changes = new Hashtable();
        }
    }

    class NOMBAElem
    {
        public ChangeType m_ChangeType;

        public string m_Caller;
        public string m_Owner;
        public DateTime m_time;

        public NOMBAElem()
        {
        }
    }
}
