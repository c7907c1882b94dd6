using System;
using System.Collections.Generic;
using System.Diagnostics;
using Ellavan.ADA.Powershell.Helper.MailboxAuditLog;
using Ellavan.ADA.Powershell.Helper.MailboxAuditLog.IdentityParser;

public static class AuditEventExtensions
{
    public static IEnumerable<AuditRecord> FilterAuditEvents(this IEnumerable<AuditRecord> sourceRecords, IDictionary<string, CacheEntry> dbLastRecords, IIdentityParser guidParser)
    {
        var lastEventInfoCache = new Dictionary<Guid, AuditEventExtendedInfo>(8);
        foreach (AuditRecord record in sourceRecords)
        {
            CacheEntry last;

            if (dbLastRecords.TryGetValue(record.GetServer(), out last))
            {
                bool isDuplicateRecord = last.GetTimestamp() > record.GetTimestamp() || record.GetWorkstation().Equals(last.GetValue());
                if (isDuplicateRecord)
                {
                    Trace.TraceInformation(ResourceStrings.GetString(884592552) + record.GetWorkstation() + ResourceStrings.GetString(884592579));
                    continue;
                }

                if (last.GetTimestamp() == record.GetTimestamp())
                {
                    Guid guid;
                    bool isValidMailboxGuid = Guid.TryParse(record.GetServer(), out guid);
                    if (isValidMailboxGuid)
                    {
                        AuditEventExtendedInfo cachedExtendedInfo;
                        bool recordAlreadyPresent = lastEventInfoCache.TryGetValue(guid, out cachedExtendedInfo);
                        if (!recordAlreadyPresent)
                        {
                            cachedExtendedInfo = guidParser.Parse(last.GetValue(), guid);
                            lastEventInfoCache.Add(guid, cachedExtendedInfo);
                        }
                        AuditEventExtendedInfo iterationExtendedInfo = guidParser.Parse(record.GetWorkstation(), guid);

                        if (cachedExtendedInfo.Counter > iterationExtendedInfo.Counter)
                        {
                            Trace.TraceInformation(ResourceStrings.GetString(884592552) + record.GetWorkstation() + ResourceStrings.GetString(884592579));
                            continue;
                        }
                    }
                    Trace.TraceWarning(ResourceStrings.GetString(884592628));
                }
            }
            yield return record;
        }
    }
}
