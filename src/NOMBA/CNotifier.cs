using System;
using System.Collections;
using System.Text;
using System.IO;
using System.DirectoryServices;
using System.Diagnostics;
using EllaVanLib;

namespace NOMBA
{
    class CNotifier
    {
        protected CTaskInfo m_TaskInfo;

        private NOMBAChanges fsc = null;

        public CNotifier()
        {
            m_TaskInfo = Program.TaskInfo;
        }

       
        // This method checks if the action for which we run the application (according to
        // command line parameter) is to send report to auditor and runs the workflow defined in this
        // scenario
        public void Run(string[] args)
        {
            Trace.TraceInformation("<<<<< Start notifier." );
            CEventLog.GetInstance().LogEvent("INFO", Properties.Resources.STR_INFO_STARTING);
            // Parse command line

            if (ParseCmdLine(args))
            {
                {
                    // First collect data and store in snapshot file
                    FSSnapshot snap = CollectData();

                    // Then compare data w/ previous or base snapshot
                    string strReport = BuildReport(snap);

                    SendMails(snap, strReport);
                    if (!String.IsNullOrEmpty(CTaskInfo.strError))
                    {
                        Trace.TraceError(String.Format(Properties.Resources.STR_ERR_FINISHED, CTaskInfo.strError));
                        CEventLog.GetInstance().LogEvent("ERROR", String.Format(Properties.Resources.STR_ERR_FINISHED, CTaskInfo.strError));
                    }
                    else
                    {
                        Trace.TraceInformation(Properties.Resources.STR_INFO_FINISHED);
                        CEventLog.GetInstance().LogEvent("INFO", Properties.Resources.STR_INFO_FINISHED);
                    }
                }
            } else {
                Trace.TraceError(Properties.Resources.STR_ERR_PARSING);
                CEventLog.GetInstance().LogEvent("ERROR", Properties.Resources.STR_ERR_PARSING);
            }
            Trace.TraceInformation("End notifier. >>>>>");
        }

        public void SendMail_EvalFinished(string[] args) {
            CEventLog.GetInstance().LogEvent("INFO", Properties.Resources.STR_INFO_STARTING);
            if (ParseCmdLine(args)) {
                string strReport = Properties.Resources.STR_REPORT_HEADER;
                strReport += Properties.Resources.STR_REPORT_STYLES_HEADER;
                strReport += string.Format(Properties.Resources.STR_ERR_FINISHED, Properties.Resources.STR_EVAL_FINISHED);
                strReport += "<br><br>";
                strReport += Properties.Resources.STR_MAIL_BODY_ADMIN_FOOTER;
                strReport += Properties.Resources.STR_REPORT_STYLES_FOOTER;
                strReport += Properties.Resources.STR_REPORT_FOOTER;
                CMailer mailer = new CMailer(m_TaskInfo, strReport);
                mailer.SendMailToAdmins();
                
            }
        }


        private FSSnapshot CollectData() {
            FSSnapshot snap = new FSSnapshot(m_TaskInfo);
            try {
                snap.SaveSnapshot();
                try {
                    for (int i = 0; i < snap.lstPathDumps.Count; i++) {
                        FSSnapshot.ManageOldDumps(
                            snap.lstPathDumps[i],
                            m_TaskInfo.bSaveHistory ? m_TaskInfo.iMonthsToSave * 31 : 0
                            );
                    }
                }
                catch (Exception exT) {
                    CEventLog.GetInstance().LogEvent("ERROR", String.Format(Properties.Resources.STR_MANAGE_OLD_DUMPS, exT.Message));
                    Trace.TraceError(String.Format(Properties.Resources.STR_MANAGE_OLD_DUMPS, exT.Message + exT.StackTrace));
                    // THis exception belongs to History only
                }
            }
            catch (Exception ex) {
                CTaskInfo.strError = "NOTIFIER: Error saving Exchange Server logs: " + ex.Message;
                Trace.TraceError("NOMBA save error: " + ex.Message + " stack: " + ex.StackTrace);
            }
            return snap;
        }

        private string BuildReport(FSSnapshot snap)
        {
            string strReport = "";
            StringBuilder sReportHeadAndData = new StringBuilder();
            StringBuilder sReportHeaders = new StringBuilder();
            StringBuilder sReportData = new StringBuilder();
            int theBestPriorityForReportHeader = 0;
            string reportHeader = "";
            StringBuilder stringBuilderSErr = new StringBuilder();
            // Report data summary
            ReportPuzzle.InitAccumulateSummary();

            int rcWithChanges = 0;
            int rc = 0;// number of reports
            int cSuccessMC = 0;
            int cSuccessRC = 0;
            string bodyNoChangeReport = "";
            string bodyNoChange = "";
            string bodyNoChangeAlternate = "";
            for (int i = 0; i < snap.lstPathDumps.Count; i++)
            {
                string fnameFirst = snap.lstPathDumps[i];
                string fnamePrev = "";
                if (fnameFirst.Length > 0)
                    fnamePrev = FSSnapshot.GetPreviousDump(fnameFirst);

                Trace.TraceInformation("file dump=" + fnameFirst);
                Trace.TraceInformation("file prev dump=" + fnamePrev);

                ReportPuzzle reportPuzzle;
				if (Program.m_bFullVersion) {
					ArrayList files = new ArrayList();
					files.Add( fnamePrev );
					files.Add( fnameFirst );
					reportPuzzle = new ReportPuzzle( files,m_TaskInfo );
				}
				else {
					reportPuzzle = new ReportPuzzle( fnamePrev,fnameFirst );
				}


                reportPuzzle.serverName = FSSnapshot.GetServerNameByPathDamp(snap.lstPathDumps[i]);

                reportPuzzle.isAccumulateSummary = true;
                for (int countSErr = 0; countSErr < snap.snapErrors.Count; countSErr++)
                {
                    if (snap.snapErrors[countSErr].index == i)
                    {
                        reportPuzzle.isAttach = true;
                        reportPuzzle.isAuditProblem = snap.snapErrors[countSErr].isAuditProblem;
                        break;
                    }
                }

                try
                {
                    rc++;
                    reportPuzzle.CreateReport(ref fsc);

                    // Report header
                    const int minpriority1 = 70;
                    const int minpriority2 = 60;
                    const int minpriority3 = 50;
                    const int minpriority4 = 40;
                    const int minpriority5 = 30;
                    const int minpriority6 = 20;
                    if (reportPuzzle.isAuditProblem && theBestPriorityForReportHeader < minpriority2)
                    {
                        reportHeader = reportPuzzle.reportHeader;
                        theBestPriorityForReportHeader = minpriority2;
                    }
                    else if (reportPuzzle.isAttach && theBestPriorityForReportHeader < minpriority3)
                    {
                        reportHeader = reportPuzzle.reportHeader;
                        theBestPriorityForReportHeader = minpriority3;
                    }
                    else if (reportPuzzle.reportErrors.Count > 0 && theBestPriorityForReportHeader < minpriority4)
                    {
                        reportHeader = reportPuzzle.reportHeader;
                        theBestPriorityForReportHeader = minpriority4;
                    }
                    else if (!reportPuzzle.isNoChanges && theBestPriorityForReportHeader < minpriority5)
                    {
                        reportHeader = reportPuzzle.reportHeader;
                        theBestPriorityForReportHeader = minpriority5;
                    }
                    else if (reportPuzzle.resultFirstRun == ReportFirstRunResult.Warnings && theBestPriorityForReportHeader < minpriority1)
                    {
                        reportHeader = reportPuzzle.reportHeader;
                        theBestPriorityForReportHeader = minpriority1;
                    }
                    else if (reportPuzzle.resultFirstRun == ReportFirstRunResult.Success && theBestPriorityForReportHeader < minpriority6)
                    {
                        reportHeader = reportPuzzle.reportHeader;
                        theBestPriorityForReportHeader = minpriority6;
                    }
                    else if (theBestPriorityForReportHeader < 1)
                    {
                        reportHeader = reportPuzzle.reportHeader;
                        theBestPriorityForReportHeader = 1;
                    }
                    // Report errors
                    if (reportPuzzle.reportErrors.Count > 0)
                    {
                        foreach (string serr in reportPuzzle.reportErrors)
                        {
                            Trace.TraceInformation("serr=" + serr);
                            stringBuilderSErr.Append(serr + "<br>");
                        }
                    }
                    else
                    {
                        // Report changes
                        if (!reportPuzzle.isNoChanges)
                        {
                            rcWithChanges++;
                            sReportHeaders.Append(reportPuzzle.reportBodyHeader);
                            if (i != snap.lstPathDumps.Count - 1)
                                sReportHeaders.Replace(Properties.Resources.STR_MAIL_BODY_ADMIN_FULL + "<br><br>", null);
                            if (rcWithChanges == 1)
                            {
                                sReportData.Append(reportPuzzle.reportBodyColumnNames);
                            }
                            sReportData.Append(reportPuzzle.reportBodyRows);
                        }
                        else
                        {
                            if (reportPuzzle.resultFirstRun != ReportFirstRunResult.None)
                            {
                                if (reportPuzzle.resultFirstRun == ReportFirstRunResult.Success)
                                {
                                    if (cSuccessRC == 0 && cSuccessMC == 0)
                                    {
                                        bodyNoChange = reportPuzzle.reportBodyHeader;
                                        bodyNoChangeAlternate = reportPuzzle.reportBodyHeaderAlternate;
                                    }
                                    cSuccessMC++;
                                }
                                else
                                {
                                    if (cSuccessRC == 0)
                                    {
                                        bodyNoChange = reportPuzzle.reportBodyHeader;
                                        bodyNoChangeAlternate = reportPuzzle.reportBodyHeaderAlternate;
                                    }
                                    cSuccessRC++;
                                }
                            }
                            else
                            {
                                if (bodyNoChangeReport.Length == 0) bodyNoChangeReport = reportPuzzle.reportNoChanges;
                                Trace.TraceInformation("bodyHeaderNoChange=" + bodyNoChangeReport);
                            }
                        }

                    }
                }
                catch (Exception ex)
                {
                    Trace.TraceInformation("NOTIFIER: Error generating report:");
                    Trace.TraceInformation(ex.Message);
                    Trace.TraceInformation(ex.StackTrace);
                    if (String.IsNullOrEmpty(CTaskInfo.strError))
                    {
                        CTaskInfo.strError = "NOTIFIER: " + Properties.Resources.STR_ERR_REPORT_GENERAL + ex.Message;
                        CEventLog.GetInstance().LogEvent("ERROR", CTaskInfo.strError);
                    }
                    if (String.IsNullOrEmpty(m_TaskInfo.strErrorGP))
                    {
                        m_TaskInfo.strErrorGP = "NOTIFIER: " + Properties.Resources.STR_ERR_REPORT_GENERAL + ex.Message;
                        Trace.TraceError(m_TaskInfo.strErrorGP);
                        CEventLog.GetInstance().LogEvent("ERROR", m_TaskInfo.strErrorGP);
                    }
                }
                finally
                {
                    if (i == snap.lstPathDumps.Count - 1)
                    {
                        if (rcWithChanges > 0)
                        {
                            sReportHeadAndData.Append(sReportHeaders.ToString());
                            sReportHeadAndData.Append(sReportData.ToString());
                            sReportHeadAndData.Append(reportPuzzle.reportBodyFooter);
                            reportPuzzle.SetReportAccumulateSummary();
                            sReportHeadAndData.Append(reportPuzzle.reportSummary);
                        }
                        if (bodyNoChange.Length > 0)
                        {
                            if (cSuccessRC + cSuccessMC == rc)
                                stringBuilderSErr.Append(bodyNoChange);
                            else
                                stringBuilderSErr.Append(bodyNoChangeAlternate);
                        }
                        if (rcWithChanges == 0 && !string.IsNullOrEmpty(bodyNoChangeReport))
                        {
                            if (cSuccessRC + cSuccessMC != rc)
                            {
                                stringBuilderSErr.Append((stringBuilderSErr.Length == 0 ? "" : "<br>") + bodyNoChangeReport);
                            }
                        }
                        sReportHeadAndData.Append(reportPuzzle.reportFooter);
                    }
                }
            }
            strReport = reportHeader + stringBuilderSErr.ToString() + (stringBuilderSErr.Length == 0 ? "" : "<br>") + sReportHeadAndData.ToString();
            return strReport;
        }
        


        private void SendMails(FSSnapshot snap, string report)
        {
            CMailer mailer = new CMailer(m_TaskInfo, report);

            if (snap.snapErrors.Count > 0)
            {
                string fnameAttach = Environment.GetFolderPath(Environment.SpecialFolder.Personal) + "\\Warnings.txt";
                Trace.TraceInformation("fnameAttach=" + fnameAttach);
                StreamWriter wr = new StreamWriter(fnameAttach);
                for (int i = 0; i < snap.snapErrors.Count; i++)
                {
                    wr.WriteLine(snap.snapErrors[i].serr);
                    wr.Flush();
                }
                wr.Close();
                mailer.attach = fnameAttach;
            }
            mailer.SendMailToAdmins();
        }

        private void CreateGPSnapShot()
        {
        }

        
        protected bool ParseCmdLine(string[] args)
        {
            bool bParsed = CmdLineParser.ParseParams(args, m_TaskInfo);

            return bParsed;
        }
    }
    
}
