using System;
using System.Collections.Generic;
using System.Text;
using System.IO;
using EllaVanLib;
using RepositoryLib;

namespace NOMBA {
    class ELEntry {
        public string m_str;
        public Int64 m_eventid;
        public int m_timestamp;
        public string m_Computer;
        public string m_Caller;
        public string m_Owner;
        public string m_time;
        public DateTime m_dt;

        public ELEntry(string str) {
            m_str = str;
            m_eventid = -1;
            Process1016();
        }

        private void Process1016() {
            string[] parts = m_str.Split('#');
            foreach (string part in parts) {
                if (part.Length > 0) {
                    string[] sides = part.Split('~');
                    if (sides.Length == 2) {
                        if (sides[0].CompareTo("EI") == 0) {
                            m_eventid = Convert.ToInt32(sides[1]);
                        }
                        if (sides[0].CompareTo("TWN") == 0) {
                            int.TryParse(sides[1], System.Globalization.NumberStyles.AllowHexSpecifier, null, out m_timestamp);
                        }
                        if (sides[0].CompareTo("TW") == 0) {
                            m_time = sides[1];
                            m_dt = Repository_Utils.ParseDateTime(m_time);
                        }
                        if (sides[0].CompareTo("IS01") == 0) {
                            m_Caller = sides[1];
                        }
                        if (sides[0].CompareTo("IS02") == 0) {
                            m_Owner = sides[1];
                        }
                    }
                }
            }
        }
    }

    class FSEventAnalyzer {
        public ProgressBarF pbar;
        private String sTaskCanceled = "Task canceled";

        private void ThrowIfCancelTask() {
            if (pbar != null) {
                if (pbar.doCancel) {
                    throw (new ApplicationException(sTaskCanceled));
                }
            }
        }

        // Analyze event log for snapshot
        public void AddInformation(
             NOMBAChanges changes
            ,List<string> elnames
        ) {
            int ci = 0;
            int progressstep = 1;
            if (pbar != null) {
                pbar.current = 0;
                pbar.min = 0;
                pbar.max = elnames.Count;
                if (pbar.max < 1) pbar.max = 1;
                ci = pbar.current;
                progressstep = pbar.max / 100;
                if (progressstep < 1) progressstep = 1;
            }
            foreach (string elname in elnames) {
                if (pbar != null) {
                    ThrowIfCancelTask();
                    ci++;
                    if ((ci % progressstep == 0) | ci == pbar.max) pbar.ShowProgress(ci, String.Format(NOMBA.Properties.Resources.STR_PROGRESS_ANALYZINGEVENTLOG, ci.ToString(), pbar.max.ToString()));
                }
                FileInfo finfo = new FileInfo(elname);
                string ComputerName = Repository.GetComputerNameFromLogName(finfo.Name);
                CompressedFile ecf = new RepositoryLib.CompressedFile(elname);
                string elnameUncopressed = ecf.BeginUsing();
                ProcessEventLog(changes, elnameUncopressed, ComputerName);
                ecf.StopUsing();
            }
            if (pbar != null) pbar.ShowProgress(Properties.Resources.STR_PROGRESS_ADEVENTANALYZING);
        }

        public void ProcessEventLog(
              NOMBAChanges changes
            , string elname
            , string ComputerName
        ) {
            StreamReader sr = new StreamReader(elname, Encoding.UTF8);
            while (true) {
                String str = sr.ReadLine();
                if (str == null) {
                    break;
                }
                ELEntry ele = new ELEntry(str);
                ele.m_Computer = ComputerName;
                ProcessLogEntry(changes, ele);
            }
            sr.Close();
        }

        public void ProcessLogEntry(NOMBAChanges changes, ELEntry ele) {
            if (ele.m_eventid < 0) return;
            if (ele.m_eventid == 1016) {
                System.Collections.ArrayList computerChanges = null;
                if (changes.nomba_changes.Contains(ele.m_Computer)) {
                    computerChanges = (System.Collections.ArrayList)changes.nomba_changes[ele.m_Computer];
                } else {
                    computerChanges = new System.Collections.ArrayList();
                    changes.nomba_changes[ele.m_Computer] = computerChanges;
                }
                NOMBAElem elem = new NOMBAElem();
                elem.m_Caller = ele.m_Caller;
                elem.m_Owner = ele.m_Owner;
                elem.m_time = ele.m_dt;
                elem.m_ChangeType = ChangeType.ctMBAccess;
                computerChanges.Add(elem);
            }
        }

    }
}
