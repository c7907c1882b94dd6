using System;
using System.Collections.Generic;
using System.Linq;
using NOMBA.DataModel;
using NOMBA.Powershell.Settings;

// What the two record processors share: the dump entries (messages for the run's context) of the last record,
// the duplicate filter and the exclusion lists (mailboxes and users to leave out).
internal abstract class ChangeProcessorBase
{
    private static readonly string MailboxesToExclude = "mailboxestoexclude.txt";
    private static readonly string UsersToExclude = "userstoexclude.txt";
    private readonly HashSet<string> seen = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
    private ExclusionList mailboxes;
    private ExclusionList users;

    protected List<DumpFileEntry> DumpEntries = new List<DumpFileEntry>();

    // Set by a caller that can cancel the processing (none in this program).
    public CancellationState CancelState { get; set; }

    public List<AuditContext.ContextEntry> GetEntries() => DumpEntries.Select(entry => entry.ToRecord()).ToList();

    // True when the same change (who, which mailbox/server, what, when) was already made by this processor.
    protected bool IsDuplicate(Change change)
    {
        Subject subject = change.GetSubjectInfo();
        string key = string.Join("|", subject.GetInitiator(), subject.GetOriginatingServer(), change.GetServerName(), change.GetObjectName(), change.GetAction(), subject.GetTimestamp().Ticks);
        return !seen.Add(key);
    }

    // False when the change's mailbox or user is in the exclusion lists.
    protected bool IsAccepted(Change change)
    {
        if (mailboxes == null)
        {
            string folder = NombaSettingsManager.Current?.GetSettingsFolder() ?? ActiveDirectoryHelper.ConfigDirectory;
            mailboxes = new ExclusionList(folder, MailboxesToExclude);
            users = new ExclusionList(folder, UsersToExclude);
        }
        return !mailboxes.MatchesAny(change.GetServerName() ?? string.Empty) && !users.MatchesAny(change.GetSubjectInfo().GetInitiator() ?? string.Empty);
    }

    public sealed class CancellationState
    {
        public bool doCancel;
    }
}
