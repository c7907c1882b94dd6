// Stand-in for Ellavan.ADA.Powershell.Helper.MailboxAuditLog: what a mailbox audit record's identity tells.
using System;

namespace Ellavan.ADA.Powershell.Helper.MailboxAuditLog
{
    public sealed class AuditEventExtendedInfo
    {
        public Guid Mailbox { get; set; }

        // The record's running number within its mailbox (0 when the identity carries none).
        public long Counter { get; set; }
    }
}
