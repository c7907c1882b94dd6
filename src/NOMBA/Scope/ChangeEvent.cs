using System;
using System.Collections.Generic;
using System.Globalization;
using EllaVanLib.NOMBA;
using NOMBA;

// One mailbox audit record of a collected log, as the collector writes it: one record a line, fields separated by
// TAB, each Name=Value (values hold no TAB or line break):
//   Kind              Change (an audited operation) or Message (a line of the collector's own, text in Message)
//   Operation         the Exchange operation: FolderBind, MessageBind, MailboxLogin, SendAs, SendOnBehalf, Move,
//                     MoveToDeletedItems, Copy, Create, Update, SoftDelete, HardDelete, AddFolderPermissions,
//                     ModifyFolderPermissions, RemoveFolderPermissions, UpdateFolderPermissions, ApplyRecord
//   ItemType          a NOMBA.MessageType name (Folder, Email, MailboxItem, ...)
//   MailboxGuid       the mailbox the record belongs to        MailboxOwner   its owner (UPN)
//   LogonUser         who did it (DOMAIN\user)                 LogonType      Owner, Delegate or Admin
//   FolderPath        the folder (\Inbox)                      DestFolderPath the target folder of a move or copy
//   DestMailbox       the target mailbox of a copy             ItemSubject    the item's subject
//   ItemClass         the item's message class (IPM.Note)      Importance     MessageImportanceNormal=[High] ...
//   Recipients        the recipients of a sent item, ';'-separated
//   SendAs            NotDefined, SendAs or SendOnBehalf       SendAsUser     the user sent as / on behalf of
//   OriginatingServer the server that logged it ("EXCH1 (15.1.2507.6)")
//   Time              when (ISO 8601, UTC)                     Identity       the record's unique id: <MailboxGuid>/<counter>
//   Message           the text of a Message line
internal sealed class ChangeEvent : AuditRecord
{
    private static readonly Dictionary<string, ChangeType> Operations = new Dictionary<string, ChangeType>(StringComparer.OrdinalIgnoreCase)
    {
        { "FolderBind", ChangeType.ReadContent }, { "MessageBind", ChangeType.ReadContent }, { "MailboxLogin", ChangeType.ReadPermission },
        { "SendAs", ChangeType.Sent }, { "SendOnBehalf", ChangeType.Sent }, { "Move", ChangeType.Move }, { "MoveToDeletedItems", ChangeType.Move },
        { "Copy", ChangeType.FileCopied }, { "Create", ChangeType.Added }, { "Update", ChangeType.Modified }, { "SoftDelete", ChangeType.Removed },
        { "HardDelete", ChangeType.Removed }, { "AddFolderPermissions", ChangeType.ModifiedPermissions }, { "ModifyFolderPermissions", ChangeType.ModifiedPermissions },
        { "RemoveFolderPermissions", ChangeType.ModifiedPermissions }, { "UpdateFolderPermissions", ChangeType.ModifiedPermissions }, { "ApplyRecord", ChangeType.Label },
    };

    private Dictionary<string, string> fields;
    private readonly bool isCompressed;

    public ChangeEvent(string line, string source, bool isCompressed, string context) : base(line, source)
    {
        this.isCompressed = isCompressed;
    }

    protected override void InitializeRecord()
    {
        fields = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
        foreach (string field in Line.Split('\t'))
        {
            int index = field.IndexOf('=');
            if (index > 0)
            {
                fields[field.Substring(0, index).Trim()] = field.Substring(index + 1).Trim();
            }
        }
        if (DateTime.TryParse(Get("Time"), CultureInfo.InvariantCulture, DateTimeStyles.AdjustToUniversal | DateTimeStyles.AssumeUniversal, out DateTime time))
        {
            SetTimestamp(time);
        }
        SetMailbox(Get("MailboxGuid"));
        SetIdentity(fields.TryGetValue("Identity", out string identity) ? identity : null);
        SetOriginatingServer(Get("OriginatingServer"));
    }

    private string Get(string name) => fields.TryGetValue(name, out string value) ? value : string.Empty;

    public ChangeStage GetStage() => Get("Kind").Equals("Message", StringComparison.OrdinalIgnoreCase) ? ChangeStage.Message : ChangeStage.Change;

    public ChangeType GetChangeType()
    {
        if (!Operations.TryGetValue(Get("Operation"), out ChangeType type))
        {
            return ChangeType.Modified;
        }
        return type == ChangeType.Added && GetItemType() == MessageType.Folder ? ChangeType.FolderCreated : type;
    }

    public MessageType GetItemType() => Enum.TryParse(Get("ItemType"), true, out MessageType type) ? type : MessageType.Undefined;

    // The folder, the item's subject, the target folder and the target mailbox (or folder) of a move or copy.
    public string GetFolderPath() => Get("FolderPath");

    public string GetItemSubject() => Get("ItemSubject");

    public string GetDestFolderPath() => Get("DestFolderPath");

    public string GetDestination() => string.IsNullOrEmpty(Get("DestMailbox")) ? GetDestFolderPath() : Get("DestMailbox");

    // The mailbox owner and the user who did it.
    public string GetMailboxOwner() => Get("MailboxOwner");

    public string GetLogonUser() => Get("LogonUser");

    // The item went out of the folder or mailbox (move, copy, send).
    public bool IsOutgoing()
    {
        string operation = Get("Operation");
        return operation.StartsWith("Move", StringComparison.OrdinalIgnoreCase) || operation.Equals("Copy", StringComparison.OrdinalIgnoreCase) || GetChangeType() == ChangeType.Sent;
    }

    public string[] GetRecipients() => Get("Recipients").Split(new[] { ';' }, StringSplitOptions.RemoveEmptyEntries);

    public MailSendType GetSendAs() => Enum.TryParse(Get("SendAs"), true, out MailSendType type) ? type : MailSendType.NotDefined;

    public string GetSendAsUser() => Get("SendAsUser");

    public string GetItemClass() => Get("ItemClass");

    public string GetImportance() => Get("Importance");

    public string GetMessage() => Get("Message");

    public bool IsCompressed() => isCompressed;

    // The logon of the record; null when the record does not say.
    public LogonInfo GetLogon() => fields.ContainsKey("LogonType") ? new LogonInfo(Get("LogonType")) : null;

    internal sealed class LogonInfo
    {
        private readonly string logonType;

        public LogonInfo(string logonType)
        {
            this.logonType = logonType;
        }

        // A non-owner logon (delegate or administrator): the accesses NOMBA reports.
        public bool IsNonOwner() => !logonType.Equals("Owner", StringComparison.OrdinalIgnoreCase);
    }
}
