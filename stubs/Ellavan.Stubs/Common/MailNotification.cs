// Stand-in for Ellavan.Common.Reporting.MailNotification: composes a plain-text report of change nodes and sends it
// with SmtpClient to the pickup folder NOMBA_MAIL (or to the SMTP server when NOMBA_MAIL is host:port).
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Mail;
using System.Text;
using System.Text.RegularExpressions;
using Ellavan.AuditCore;
using Ellavan.AuditCoreHelpers.LicenseHelper;
using Ellavan.Common.Reporting.MailNotification.Common;
using Ellavan.StandIn;

namespace Ellavan.Common.Reporting.MailNotification
{
    public sealed class ReportMetaInfo
    {
        public string ProductCode { get; set; }
        public string ProductDisplayName { get; set; }
        public string ComputerFqdn { get; set; }
        public int DaysLeft { get; set; }
        public LicenseType LicenseType { get; set; }
        public bool IsOutOfCompliance { get; set; }
        public bool DisplayWorkstation { get; set; }
        public bool ContainsChangesInAttachment { get; set; }
        public string AttachmentFileName { get; set; }
        public bool CompressAttachment { get; set; }
    }

    public sealed class MailSender : IDisposable
    {
        private readonly XsltPack pack;
        private readonly Guid containerId;
        private readonly Guid auditSystemId;
        private readonly List<string> recipients;
        private readonly StringBuilder changes = new StringBuilder();
        private int changeCount;
        private ReportMetaInfo meta = new ReportMetaInfo();
        private string title = string.Empty;
        private bool test;
        private CollectionState state;

        // localSettingsPath: the container's local report settings folder (the stand-in has no local templates).
        public MailSender(XsltPack pack, Guid containerId, Guid auditSystemId, IEnumerable<string> recipients, string localSettingsPath)
        {
            this.pack = pack;
            this.containerId = containerId;
            this.auditSystemId = auditSystemId;
            this.recipients = (recipients ?? Enumerable.Empty<string>()).Where(r => !string.IsNullOrWhiteSpace(r)).Distinct(StringComparer.OrdinalIgnoreCase).ToList();
        }

        // title: the subject text (or the report mode); isTestMessage marks the subject as a test.
        public void Init(ReportMetaInfo metaInfo, string title, bool isTestMessage, CollectionState collectionState)
        {
            meta = metaInfo ?? new ReportMetaInfo();
            this.title = title ?? string.Empty;
            test = isTestMessage;
            state = collectionState;
        }

        public void AddChanges(IEnumerable<IACNode> nodes)
        {
            foreach (IACNode node in nodes ?? Enumerable.Empty<IACNode>())
            {
                changeCount++;
                changes.Append(changeCount).Append(". ");
                Append(node, 0);
            }
        }

        internal string Subject
        {
            get
            {
                string product = meta.ProductDisplayName;
                string subject = string.IsNullOrEmpty(product) || title.Contains(product) ? title : product + ": " + title;
                return (test ? "[Test] " : "") + subject;
            }
        }

        internal string Body
        {
            get
            {
                var body = new StringBuilder();
                body.AppendLine(Subject).AppendLine();
                body.AppendLine("Container: " + containerId.ToString("D") + "   Audit system: " + auditSystemId.ToString("D"));
                body.AppendLine("Collection state: " + state + "   Report: " + pack);
                body.AppendLine("Generated on " + meta.ComputerFqdn + " at " + DateTime.UtcNow.ToString("u"));
                body.AppendLine("Licence: " + meta.LicenseType + ", days left " + meta.DaysLeft + ", out of compliance: " + (meta.IsOutOfCompliance ? "yes" : "no"));
                body.AppendLine().AppendLine("Changes: " + changeCount);
                return body.Append(changes).ToString();
            }
        }

        public void Send()
        {
            if (recipients.Count == 0)
            {
                Trace.TraceInformation("Report '{0}' not sent: no checked recipient.", Subject);
                return;
            }
            using (var message = new MailMessage())
            {
                message.From = new MailAddress(Sender());
                recipients.ForEach(r => message.To.Add(r));
                message.Subject = Subject;
                message.Body = Body;
                bool ascii = message.Body.All(c => c < 128);
                message.BodyEncoding = ascii ? Encoding.ASCII : Encoding.UTF8;
                message.BodyTransferEncoding = ascii ? System.Net.Mime.TransferEncoding.SevenBit : System.Net.Mime.TransferEncoding.QuotedPrintable;
                message.SubjectEncoding = Encoding.UTF8;
                using (SmtpClient client = CreateClient()) client.Send(message);
            }
            Trace.TraceInformation("Report '{0}' with {1} changes sent to {2}.", Subject, changeCount, string.Join(", ", recipients));
        }

        public void Dispose() => changes.Clear();

        private void Append(IACNode node, int depth)
        {
            string indent = new string(' ', depth * 3);
            changes.Append(depth == 0 ? "" : indent).Append(node.NodeType);
            if (!string.IsNullOrEmpty(node.Name) && node.Name != node.NodeType) changes.Append(" '").Append(node.Name).Append('\'');
            changes.AppendLine();
            foreach (KeyValuePair<string, object> attribute in node.Attributes.Where(a => a.Value != null))
            {
                changes.Append(indent).Append("   ").Append(attribute.Key).Append(" = ").AppendLine(ACNodeXml.Format(attribute.Value));
            }
            foreach (IACNode child in node.Children) Append(child, depth + 1);
        }

        private static string Sender()
        {
            string host = Regex.Replace(Dns.GetHostName().ToLowerInvariant(), "[^a-z0-9.-]", "");
            return "nomba@" + (host.Length == 0 ? "localhost" : host);
        }

        private static SmtpClient CreateClient()
        {
            string target = StandInSettings.Mail;
            Match server = Regex.Match(target, @"^([^/\\:]+):(\d+)$");
            if (server.Success) return new SmtpClient(server.Groups[1].Value, int.Parse(server.Groups[2].Value));
            string folder = Path.GetFullPath(target);
            Directory.CreateDirectory(folder);
            return new SmtpClient { DeliveryMethod = SmtpDeliveryMethod.SpecifiedPickupDirectory, PickupDirectoryLocation = folder };
        }
    }
}
