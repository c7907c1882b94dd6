/*
 * Builds HTML notification emails and sends one message per recipient over SMTP, using the server,
 * port, sender and address lists held by the CTaskInfo given to the constructor. The admin and
 * policy-admin loops each build a message. The body is the stored report text, or an error body
 * made from resource strings and CTaskInfo.strError. An attachment is added if attach names a
 * file. Each message then goes to SendMail, which sets up the SmtpClient and the sender address. A
 * failure for one address is logged and stored in strLastError, and the loop goes on to the next
 * recipient. Set attach, addSubject and reportPolicy before calling the send methods.
 */
using System;
using System.Net.Mail;
using System.Runtime.InteropServices;
using EllaVanLib;
using System.Collections;
using System.Text.RegularExpressions;
using System.Net;
using System.Text;


namespace NOMBA
{
    public class CMailer
    {
        /// <summary>
        /// Supplies the recipient lists, the SMTP host and port, the sender user name and the
        /// domain used by SendMail.
        /// </summary>
        private CTaskInfo ti;
        /// <summary>
        /// Used as the admin mail body when non-empty; an empty report makes admin mails fall back
        /// to the error body.
        /// </summary>
        private string report;
        private string _reportPolicy;
        /// <summary>
        /// File path read once per message, so each message opens its own Attachment; null or empty
        /// means no attachment.
        /// </summary>
        public string attach
        {
            get { return _attach; }
            set { _attach = value; }

        }
        public string reportPolicy
        {
            get { return _reportPolicy; }
            set { _reportPolicy = value; }
        }
        /// <summary>
        /// Appended only to the admin subject; policy mails keep their fixed subject.
        /// </summary>
        public string addSubject
        {
            get { return _addSubject; }
            set { _addSubject = value; }
        }

        private string _attach = "";
        private string _addSubject = "";
        /// <summary>
        /// Reset before each send, so after a loop it holds only the last recipient's error, or ""
        /// if that send succeeded.
        /// </summary>
        public string strLastError = "";

        public CMailer(CTaskInfo ti, string report)
        {
            this.ti = ti;
            this.report = report;
        }

        /// <summary>
        /// Returns true only if every address was sent without an exception; an empty admin list
        /// also returns true.
        /// </summary>
        public bool SendMailToAdmins()
        {
            bool bAllMessagesSent = true;
            foreach (string strAddr in ti.lstAdminAddrs)
            {
                MailMessage msg = new MailMessage();

                msg.Subject = Properties.Resources.STR_MAIL_SUBJ_ADMIN + addSubject;
                msg.IsBodyHtml = true;
                if (report.Length > 0)
                    msg.Body = report;
                else
                {
                    msg.Body = Properties.Resources.STR_REPORT_STYLES_HEADER;
                    // The error format gets an empty string as its first argument and the shared
                    // static CTaskInfo.strError as its second.
                    msg.Body += String.Format(Properties.Resources.STR_MAIL_BODY_ERR, "" , CTaskInfo.strError) + "<br>"+ Properties.Resources.STR_MAIL_BODY_ADMIN_FOOTER;
                    msg.Body += Properties.Resources.STR_REPORT_STYLES_FOOTER;
                }

                if (!String.IsNullOrEmpty(attach))
                {
                    Attachment att = new Attachment(attach);
                    msg.Attachments.Add(att);
                }


                strLastError = "";
                msg.To.Clear();
                try
                {
                    msg.To.Add(strAddr);
                    SendMail(ti,msg);
                }
                catch (System.Runtime.InteropServices.COMException e)
                {
                    // Both catch branches do the same work; a failure only clears the overall flag
                    // and is logged as a warning.
                    bAllMessagesSent = false;
                    // The inner exception text is joined straight onto the outer message, with no
                    // separator.
                    strLastError = e.Message + (e.InnerException != null ? e.InnerException.Message : "");
                    CEventLog.GetInstance().LogEvent("WRN", String.Format(Properties.Resources.STR_WRN_FAIL_NOTIF_ADMIN, strAddr, strLastError));
                    System.Diagnostics.Trace.TraceInformation(String.Format(Properties.Resources.STR_WRN_FAIL_NOTIF_ADMIN, strAddr, strLastError), "WRN");
                }
                catch (Exception e)
                {
                    bAllMessagesSent = false;
                    strLastError = e.Message + (e.InnerException != null ? e.InnerException.Message : "");
                    CEventLog.GetInstance().LogEvent("WRN", String.Format(Properties.Resources.STR_WRN_FAIL_NOTIF_ADMIN, strAddr, strLastError));
                    System.Diagnostics.Trace.TraceInformation(String.Format(Properties.Resources.STR_WRN_FAIL_NOTIF_ADMIN, strAddr, strLastError), "WRN");
                }
                msg.Dispose();
            }
            return bAllMessagesSent;
        }

        /// <summary>
        /// Works like the admin loop but uses the policy list, a fixed subject and reportPolicy as
        /// body, and reports no overall result.
        /// </summary>
        private void SendMailToPolicyAdmins()
        {
            foreach (string strAddr in ti.lstPolicyAdminAddrs)
            {
                MailMessage msg = new MailMessage();

                msg.Subject =  Properties.Resources.STR_MAIL_SUBJ_ADMIN_POLICY;
                msg.IsBodyHtml = true;
                if (!String.IsNullOrEmpty(reportPolicy))
                    msg.Body = reportPolicy;
                else
                {
                    msg.Body = Properties.Resources.STR_REPORT_STYLES_HEADER;
                    msg.Body += String.Format(Properties.Resources.STR_MAIL_BODY_ERR, "", CTaskInfo.strError) + "<br>" + Properties.Resources.STR_MAIL_BODY_ADMIN_POLICY_FOOTER;
                    msg.Body += Properties.Resources.STR_REPORT_STYLES_FOOTER;
                }

                if (!String.IsNullOrEmpty(attach))
                {
                    Attachment att = new Attachment(attach);
                    msg.Attachments.Add(att);
                }

                strLastError = "";
                msg.To.Clear();
                try
                {
                    msg.To.Add(strAddr);
                    SendMail(ti, msg);
                }
                catch (System.Runtime.InteropServices.COMException e)
                {
                    strLastError = e.Message + (e.InnerException != null ? e.InnerException.Message : "");
                    CEventLog.GetInstance().LogEvent("WRN", String.Format(Properties.Resources.STR_WRN_FAIL_NOTIF_ADMIN, strAddr, strLastError));
                    System.Diagnostics.Trace.TraceInformation(String.Format(Properties.Resources.STR_WRN_FAIL_NOTIF_ADMIN, strAddr, strLastError), "WRN");
                }
                catch (Exception e)
                {
                    strLastError = e.Message + (e.InnerException != null ? e.InnerException.Message : "");
                    CEventLog.GetInstance().LogEvent("WRN", String.Format(Properties.Resources.STR_WRN_FAIL_NOTIF_ADMIN, strAddr, strLastError));
                    System.Diagnostics.Trace.TraceInformation(String.Format(Properties.Resources.STR_WRN_FAIL_NOTIF_ADMIN, strAddr, strLastError), "WRN");
                }
                msg.Dispose();
            }
        }

        private void SendMail(CTaskInfo ti, MailMessage message)
        {
            SmtpClient client = new SmtpClient();
            client.Host = ti.strSmtpServer;
            client.Port = ti.nSmtpPort; ;
            // SmtpClient.Timeout is in milliseconds, so 1,000,000 gives about 16.7 minutes per
            // send.
            client.Timeout = 1000000;
            NetworkCredential cred = new NetworkCredential();
            client.Credentials = cred; // Anonymous user ;
            message.SubjectEncoding = System.Text.Encoding.UTF8;
            message.BodyEncoding = System.Text.Encoding.UTF8;
            // A bare user name gets the domain appended: user "svc" with domain "lan" becomes
            // "svc@lan".
            if (ti.strSmtpUser.Contains("@"))
            {
                message.From = new MailAddress(ti.strSmtpUser);
            }
            else
            {
                message.From = new MailAddress(ti.strSmtpUser + "@" + ti.strDomainName);
            }
            // The send is synchronous; any exception reaches the caller's catch blocks, and the
            // dispose calls below are skipped.
            client.Send(message);
            message.Dispose();
            client.Dispose();
        }

        /// <summary>
        /// Matches case-insensitively against glob-style patterns: "*.log" becomes "^.*\.log$",
        /// which matches "Error.LOG"; a blank pattern matches anything and an empty list returns
        /// false.
        /// </summary>
        bool IsInWildcards(string searchedStr, ArrayList wildcards)
        {
            foreach (string wildcard in wildcards)
            {
                string curWildcard = wildcard;
                curWildcard = curWildcard.Trim();
                // Dots must be escaped before "*" becomes ".*", otherwise the dot inserted for the
                // star would also be escaped.
                curWildcard = curWildcard.Replace(".", "\\.");
                curWildcard = curWildcard.Replace("*", ".*");
                curWildcard = curWildcard.Replace("?", ".");
                if( curWildcard.Length == 0)
                    curWildcard = ".*";
                // Ignore case sensetive
                if (Regex.IsMatch(searchedStr, "^" + curWildcard + "$", System.Text.RegularExpressions.RegexOptions.IgnoreCase))
                {
                    return true;
                }
            }

            return false;
        }

    }
}
