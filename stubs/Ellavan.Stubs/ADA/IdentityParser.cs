// Stand-in for Ellavan.ADA.Powershell.Helper.MailboxAuditLog.IdentityParser: record identities of the form
// "<mailbox guid>/<counter>" (the collector writes them; the counter increases per mailbox).
using System;
using Ellavan.ADA.Powershell.Helper.MailboxAuditLog;

namespace Ellavan.ADA.Powershell.Helper.MailboxAuditLog.IdentityParser
{
    public interface IIdentityParser
    {
        AuditEventExtendedInfo Parse(string identity, Guid mailbox);
    }

    public sealed class IdentityParser : IIdentityParser
    {
        public AuditEventExtendedInfo Parse(string identity, Guid mailbox)
        {
            var info = new AuditEventExtendedInfo { Mailbox = mailbox };
            string text = identity ?? string.Empty;
            int slash = text.LastIndexOf('/');
            if (slash > 0 && Guid.TryParse(text.Substring(0, slash), out Guid parsed)) info.Mailbox = parsed;
            if (long.TryParse(text.Substring(slash + 1), out long counter)) info.Counter = counter;
            return info;
        }
    }
}
