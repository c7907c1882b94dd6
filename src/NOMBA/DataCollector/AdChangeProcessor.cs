/*
 * Decides whether an event entry becomes a Change and, if so, files it in a ChangeIndex under the
 * entry's Source. ProcessChange calls IsTrackedChange first. For event 1009, IsTrackedChange
 * resolves both the account in ServerName and the owner in Label to binary identifiers, using the
 * static caches on ServiceStarter before querying the directory, and keeps the event only when the
 * two differ. IsTrackedChange also rewrites messageEntry.Label, so the Change built afterwards
 * carries the resolved owner name.
 */
using System;
using System.Collections.Generic;
using System.DirectoryServices;
using System.Diagnostics;
using NOMBA;
using NOMBA.DataModel;
using AdConnectionFactoryCreator = Ellavan.Common.ActiveDirectory.AdConnectionFactory.AdConnectionFactoryCreator;

internal sealed class AdChangeProcessor : ChangeProcessorBase
{
    private readonly string DomainName;
    /// <summary>
    /// This flag is set the first time an owner cannot be resolved and is never cleared, so one
    /// processor adds the unknown-owners dump entry at most once.
    /// </summary>
    private bool DumpCreated = false;
    private string CancelMessage = ResourceStrings.GetString(884591438);

    public AdChangeProcessor(string domainName)
    {
        DomainName = domainName;
    }

    private void ThrowIfCancelled()
    {
        // With no CancelState assigned, nothing is checked.
        if (CancelState != null)
        {
            if (CancelState.doCancel)
                throw new ApplicationException(CancelMessage);
        }
    }

    public bool IsTrackedChange(ServerConfig messageEntry)
    {
        try
        {
            // Entries whose uppercased ServerName contains this text are dropped before any
            // event-specific check.
            if (messageEntry.ServerName.ToUpper().Contains(ResourceStrings.GetString(884591458)))
            {
                return false;
            }
            if (messageEntry.EventId == 1016)
            {
                // For 1016 only the Label segment before the first separator character is tested.
                // An ending that matches, ignoring case, drops the entry; anything else keeps it.
                string[] originalContainer = messageEntry.Label.Split(ResourceStrings.GetString(884591477).ToCharArray());
                if (originalContainer[0].EndsWith(ResourceStrings.GetString(884591485), StringComparison.InvariantCultureIgnoreCase))
                    return false;
                else
                    return true;
            }
            else if (messageEntry.EventId == 1009)
            {
                byte[] Identifier = null;
                byte[] AccountIdentifier = null;
                byte[] HistoryIdentifier = null;
                DirectoryCacheEntry Entry = null;
                bool Success = false;
                bool AccountResolved = false;
                bool HasHistory = false;

                // A cached null means an earlier lookup failed or found nothing. It leaves Success
                // false and stops the directory from being queried again for that name.
                if (ServiceStarter.CallerSidCache.TryGetValue(messageEntry.ServerName, out Identifier))
                {
                    if (Identifier != null)
                    {
                        Success = true;
                        HasHistory = ServiceStarter.SidHistoryMap.ContainsKey(Identifier);
                    }
                }
                else
                {
                    try
                    {
                        string[] Attributes = { ResourceStrings.GetString(884591239), ResourceStrings.GetString(884602416) };
                        // ServerName is split into two segments: the first, lowercased, completes
                        // the search root path, and the second goes into the search filter. Fewer
                        // than two segments throw, and the catch below caches null.
                        string[] AdsPath = messageEntry.ServerName.Split(ResourceStrings.GetString(884599965).ToCharArray());

                        using DirectoryEntry DirectoryEntryRepo = AdConnectionFactoryCreator.Instance.DirectoryServiceConnectionFactory.
                            GetDirectoryEntry(ResourceStrings.GetString(884591256) + AdsPath[0].ToLower());
                        using DirectorySearcher Searcher = AdConnectionFactoryCreator.Instance.DirectoryServiceConnectionFactory.
                            GetDirectorySearcher(DirectoryEntryRepo, String.Format(ResourceStrings.GetString(884591270), AdsPath[1]), Attributes);
                        SearchResult Result = Searcher.FindOne();

                        if (Result != null)
                        {
                            Identifier = Result.Properties[Attributes[0]][0] as byte[];
                            // The second attribute may be absent; then no history is recorded.
                            if (Result.Properties[Attributes[1]] != null && Result.Properties[Attributes[1]].Count > 0)
                                HistoryIdentifier = Result.Properties[Attributes[1]][0] as byte[];

                            // The name is cached even when the identifier read from the result is
                            // null.
                            ServiceStarter.CallerSidCache.Add(messageEntry.ServerName, Identifier);

                            if (HistoryIdentifier != null)
                            {
                                // History identifiers accumulate per account identifier, and a
                                // value already in the list is not added again.
                                if (!ServiceStarter.SidHistoryMap.ContainsKey(Identifier))
                                    ServiceStarter.SidHistoryMap.Add(Identifier, new List<byte[]> { HistoryIdentifier });
                                else if (!ServiceStarter.SidHistoryMap[Identifier].Contains(HistoryIdentifier))
                                    ServiceStarter.SidHistoryMap[Identifier].Add(HistoryIdentifier);

                                HasHistory = true;
                            }
                            Success = true;
                        }
                        else
                            ServiceStarter.CallerSidCache.Add(messageEntry.ServerName, Identifier);

                        Searcher.Dispose();
                        DirectoryEntryRepo.Dispose();
                    }
                    catch (Exception)
                    {
                        // Any failure during the search caches null, so the name stays unresolved
                        // and is not searched again.
                        ServiceStarter.CallerSidCache.Add(messageEntry.ServerName, null);
                    }
                }

                // Only a cached entry marked resolved supplies an identifier and replaces Label. A
                // cached unresolved entry leaves AccountResolved false without a new search.
                if (ServiceStarter.MailboxOwnerCache.TryGetValue(messageEntry.Label, out Entry))
                {
                    if (Entry.GetResolved())
                    {
                        AccountIdentifier = Entry.GetSid();
                        messageEntry.Label = Entry.GetResolvedName();
                        AccountResolved = true;
                    }
                }
                else
                {
                    // Domain paths are tried in order, and the first match ends the loop. An error
                    // on one path is swallowed and the next path is tried.
                    foreach (string domainPath in ActiveDirectoryHelper.GetDomainPaths(DomainName))
                    {
                        AccountResolved = false;
                        try
                        {
                            using (DirectoryEntry deRepo = AdConnectionFactoryCreator.Instance.DirectoryServiceConnectionFactory.GetDirectoryEntry(domainPath))
                            using (DirectorySearcher searcher = AdConnectionFactoryCreator.Instance.DirectoryServiceConnectionFactory.
                                GetDirectorySearcher(deRepo, String.Format(ResourceStrings.GetString(884591295), messageEntry.Label)))
                            {
                                SearchResult result = searcher.FindOne();
                                if (result != null)
                                {
                                    Entry = new DirectoryCacheEntry(messageEntry.Label);
                                    Entry.SetResolved(true);
                                    Entry.SetSid(result.Properties[ResourceStrings.GetString(884591239)][0] as byte[]);
                                    AccountIdentifier = Entry.GetSid();
                                    Entry.SetResolvedName(result.Properties[ResourceStrings.GetString(884601918)][0].ToString());
                                    ServiceStarter.MailboxOwnerCache.Add(Entry.GetKey(), Entry);
                                    messageEntry.Label = Entry.GetResolvedName();
                                    AccountResolved = true;
                                    break;
                                }
                            }
                        }
                        catch (Exception)
                        {
                        }
                    }

                    // An owner found on no path is cached as unresolved, so later entries with the
                    // same Label skip the directory.
                    if (!AccountResolved)
                    {
                        if (!DumpCreated)
                        {
                            DumpCreated = true;
                            DumpFileEntry dumpEntry = new DumpFileEntry();
                            dumpEntry.SetTimestamp(DateTime.Now);
                            dumpEntry.SetFileName(AuditPaths.GetUnknownOwnersWarning());
                            DumpEntries.Add(dumpEntry);
                        }
                        Entry = new DirectoryCacheEntry(messageEntry.Label);
                        Entry.SetResolved(false);
                        ServiceStarter.MailboxOwnerCache.Add(Entry.GetKey(), Entry);
                    }
                }

                // Outcomes: if both sides are resolved, their identifiers are compared. If neither
                // is resolved, the entry is dropped. If only the owner is resolved, it is kept. If
                // only the caller is resolved, Label gets a fixed text and the entry is dropped.
                if (Success && AccountResolved)
                {
                    // If any history identifier stored for the caller equals the owner's
                    // identifier, the two count as one account and the entry is dropped.
                    if (HasHistory)
                    {
                        byte[] cachedIdentifier = AccountIdentifier;
                        foreach (byte[] history in ServiceStarter.SidHistoryMap[Identifier])
                        {
                            if (IsSameAccount(history, cachedIdentifier))
                                return false;
                        }
                    }
                    // The entry is kept only when the identifiers differ: {1,2,3} against {1,2,4}
                    // gives true, and identical arrays give false.
                    return !IsSameAccount(Identifier, AccountIdentifier);
                }

                if (!Success && !AccountResolved)
                    return false;

                if (!Success && AccountResolved)
                    return true;

                messageEntry.Label = ResourceStrings.GetString(884591324);
                return false;
            }

            // Any other event id is not tracked.
            return false;
        }
        catch (Exception ex)
        {
            // An exception anywhere in the checks drops the entry after a warning.
            Trace.TraceWarning(ResourceStrings.GetString(884591352) + ex.Message);
            return false;
        }
    }

    private bool IsSameAccount(byte[] first, byte[] second)
    {
        bool ReturnBool = true;
        // Arrays of different length are unequal without a byte comparison; otherwise the first
        // differing byte ends the loop.
        if (first.Length != second.Length)
            return false;

        for (int i = 0; i < first.Length; i++)
        {
            if (second[i] != first[i])
            {
                ReturnBool = false;
                break;
            }
        }
        return ReturnBool;
    }

    public void ProcessChange(ServerConfig messageEntry, ref ChangeIndex index)
    {
        // DumpEntries is replaced on each call, so it holds only what this call added.
        DumpEntries = new List<DumpFileEntry>();

        // IsTrackedChange runs first and may rewrite messageEntry.Label, which becomes the
        // Change's server name below.
        if (!IsTrackedChange(messageEntry))
            return;

        if (messageEntry.EventId < 0)
            return;

        if (messageEntry.EventId == 1016 || messageEntry.EventId == 1009 || messageEntry.EventId == 1029)
        {
            List<Change> changes = null;
            // The list for this Source is stored in the index before the duplicate and acceptance
            // checks, so a source can end up with an empty list.
            if (index.GetChangesByKey().ContainsKey(messageEntry.Source))
            {
                changes = index.GetChangesByKey()[messageEntry.Source];
            }
            else
            {
                changes = new List<Change>();
                index.GetChangesByKey()[messageEntry.Source] = changes;
            }

            Change change = new Change();
            change.GetSubjectInfo().SetInitiator(messageEntry.ServerName);
            change.GetSubjectInfo().SetOriginatingServer(messageEntry.Source.ToLower());
            change.SetServerName(messageEntry.Label);
            change.GetSubjectInfo().SetTimestamp(messageEntry.GetTimestamp());
            change.SetChangeType(EllaVanLib.NOMBA.ChangeType.Unknown);
            change.SetLogGeneration(LogGeneration.Simple);
            change.SetAction(ActionType.Read);
            change.SetChangeId(Guid.NewGuid());

            if (IsDuplicate(change))
                return;

            if (IsAccepted(change))
                changes.Add(change);
        }
    }
}
