/*
 * Lazily filters audit records against a per-mailbox map of last-seen entries and yields only
 * those past the stored position, keeping their input order. A record whose mailbox has no entry
 * always passes. When timestamps tie and the mailbox parses as a Guid, both identities are parsed
 * into extended info and compared by Counter. Nothing runs until the result is enumerated.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using Ellavan.ADA.Powershell.Helper.MailboxAuditLog;
using Ellavan.ADA.Powershell.Helper.MailboxAuditLog.IdentityParser;

public static class AuditEventExtensions
{
    public static IEnumerable<AuditRecord> FilterAuditEvents(this IEnumerable<AuditRecord> sourceRecords, IDictionary<string, CacheEntry> dbLastRecords, IIdentityParser identityParser)
    {
        // Created per enumeration, so each stored last record is parsed at most once per mailbox
        // Guid during one pass.
        var lastEventInfoCache = new Dictionary<Guid, AuditEventExtendedInfo>(8);
        foreach (AuditRecord record in sourceRecords)
        {
            CacheEntry lastRecord;

            if (dbLastRecords.TryGetValue(record.GetMailbox(), out lastRecord))
            {
                // Example: stored 10:05 and record 10:00 is skipped, and so is any record whose
                // identity equals the stored value, whatever its time.
                bool isDuplicateRecord = lastRecord.GetTimestamp() > record.GetTimestamp() || record.GetIdentity().Equals(lastRecord.GetValue());
                if (isDuplicateRecord)
                {
                    Trace.TraceInformation(ResourceStrings.GetString(884592552) + record.GetIdentity() + ResourceStrings.GetString(884592579));
                    continue;
                }

                // Equal timestamps cannot order the two records by time, so the parsed Counter
                // decides.
                if (lastRecord.GetTimestamp() == record.GetTimestamp())
                {
                    Guid guid;
                    bool isValidMailboxGuid = Guid.TryParse(record.GetMailbox(), out guid);
                    if (isValidMailboxGuid)
                    {
                        AuditEventExtendedInfo cachedExtendedInfo;
                        bool recordAlreadyPresent = lastEventInfoCache.TryGetValue(guid, out cachedExtendedInfo);
                        if (!recordAlreadyPresent)
                        {
                            cachedExtendedInfo = identityParser.Parse(lastRecord.GetValue(), guid);
                            lastEventInfoCache.Add(guid, cachedExtendedInfo);
                        }
                        AuditEventExtendedInfo recordExtendedInfo = identityParser.Parse(record.GetIdentity(), guid);

                        // Only a strictly greater stored counter drops the record: stored 7
                        // against record 5 is skipped, while 7 against 7 passes.
                        if (cachedExtendedInfo.Counter > recordExtendedInfo.Counter)
                        {
                            Trace.TraceInformation(ResourceStrings.GetString(884592552) + record.GetIdentity() + ResourceStrings.GetString(884592579));
                            continue;
                        }
                    }
                    // Reached on a tie when the mailbox is not a Guid or the counter did not
                    // reject the record, which is still yielded below.
                    Trace.TraceWarning(ResourceStrings.GetString(884592628));
                }
            }
            yield return record;
        }
    }
}
