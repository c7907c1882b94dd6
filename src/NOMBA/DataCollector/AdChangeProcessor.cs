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
    private bool UnknownOwnersWarned = false;
    private string CancelMessage = ResourceStrings.GetString(884591438);

    public AdChangeProcessor(string domainName)
    {
        DomainName = domainName;
    }

    private void ThrowIfCancelled()
    {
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
            if (messageEntry.ServerName.ToUpper().Contains(ResourceStrings.GetString(884591458)))
            {
                return false;
            }
            if (messageEntry.EventId == 1016)
            {
                string[] mailboxParts = messageEntry.Label.Split(ResourceStrings.GetString(884591477).ToCharArray());
                if (mailboxParts[0].EndsWith(ResourceStrings.GetString(884591485), StringComparison.InvariantCultureIgnoreCase))
                    return false;
                else
                    return true;
            }
            else if (messageEntry.EventId == 1009)
            {
                byte[] callerSid = null;
                byte[] ownerSid = null;
                byte[] callerSidHistory = null;
                DirectoryCacheEntry ownerEntry = null;
                bool callerResolved = false;
                bool ownerResolved = false;
                bool hasSidHistory = false;

                if (ServiceStarter.CallerSidCache.TryGetValue(messageEntry.ServerName, out callerSid))
                {
                    if (callerSid != null)
                    {
                        callerResolved = true;
                        hasSidHistory = ServiceStarter.SidHistoryMap.ContainsKey(callerSid);
                    }
                }
                else
                {
                    try
                    {
                        string[] Attributes = { ResourceStrings.GetString(884591239), ResourceStrings.GetString(884602416) };
                        string[] callerParts = messageEntry.ServerName.Split(ResourceStrings.GetString(884599965).ToCharArray());

                        DirectoryEntry domainEntry = AdConnectionFactoryCreator.Instance.DirectoryServiceConnectionFactory.
                            GetDirectoryEntry(ResourceStrings.GetString(884591256) + callerParts[0].ToLower());
                        DirectorySearcher Searcher = AdConnectionFactoryCreator.Instance.DirectoryServiceConnectionFactory.
                            GetDirectorySearcher(domainEntry, String.Format(ResourceStrings.GetString(884591270), callerParts[1]), Attributes);
                        SearchResult Result = Searcher.FindOne();

                        if (Result != null)
                        {
                            callerSid = Result.Properties[Attributes[0]][0] as byte[];
                            if (Result.Properties[Attributes[1]] != null && Result.Properties[Attributes[1]].Count > 0)
                                callerSidHistory = Result.Properties[Attributes[1]][0] as byte[];

                            ServiceStarter.CallerSidCache.Add(messageEntry.ServerName, callerSid);

                            if (callerSidHistory != null)
                            {
                                if (!ServiceStarter.SidHistoryMap.ContainsKey(callerSid))
                                    ServiceStarter.SidHistoryMap.Add(callerSid, new List<byte[]> { callerSidHistory });
                                else if (!ServiceStarter.SidHistoryMap[callerSid].Contains(callerSidHistory))
                                    ServiceStarter.SidHistoryMap[callerSid].Add(callerSidHistory);

                                hasSidHistory = true;
                            }
                            callerResolved = true;
                        }
                        else
                            ServiceStarter.CallerSidCache.Add(messageEntry.ServerName, callerSid);

                        Searcher.Dispose();
                        domainEntry.Dispose();
                    }
                    catch (Exception)
                    {
                        ServiceStarter.CallerSidCache.Add(messageEntry.ServerName, null);
                    }
                }

                if (ServiceStarter.MailboxOwnerCache.TryGetValue(messageEntry.Label, out ownerEntry))
                {
                    if (ownerEntry.GetResolved())
                    {
                        ownerSid = ownerEntry.GetSid();
                        messageEntry.Label = ownerEntry.GetResolvedName();
                        ownerResolved = true;
                    }
                }
                else
                {
                    foreach (string domainPath in ActiveDirectoryHelper.GetDomainPaths(DomainName))
                    {
                        ownerResolved = false;
                        try
                        {
                            using (DirectoryEntry domainEntry = AdConnectionFactoryCreator.Instance.DirectoryServiceConnectionFactory.GetDirectoryEntry(domainPath))
                            using (DirectorySearcher searcher = AdConnectionFactoryCreator.Instance.DirectoryServiceConnectionFactory.
                                GetDirectorySearcher(domainEntry, String.Format(ResourceStrings.GetString(884591295), messageEntry.Label)))
                            {
                                SearchResult result = searcher.FindOne();
                                if (result != null)
                                {
                                    ownerEntry = new DirectoryCacheEntry(messageEntry.Label);
                                    ownerEntry.SetResolved(true);
                                    ownerEntry.SetSid(result.Properties[ResourceStrings.GetString(884591239)][0] as byte[]);
                                    ownerSid = ownerEntry.GetSid();
                                    ownerEntry.SetResolvedName(result.Properties[ResourceStrings.GetString(884601918)][0].ToString());
                                    ServiceStarter.MailboxOwnerCache.Add(ownerEntry.GetKey(), ownerEntry);
                                    messageEntry.Label = ownerEntry.GetResolvedName();
                                    ownerResolved = true;
                                    break;
                                }
                            }
                        }
                        catch (Exception)
                        {
                        }
                    }

                    if (!ownerResolved)
                    {
                        if (!UnknownOwnersWarned)
                        {
                            UnknownOwnersWarned = true;
                            DumpFileEntry dumpEntry = new DumpFileEntry();
                            dumpEntry.SetTimestamp(DateTime.Now);
                            dumpEntry.SetFileName(AuditPaths.GetUnknownOwnersWarning());
                            DumpEntries.Add(dumpEntry);
                        }
                        ownerEntry = new DirectoryCacheEntry(messageEntry.Label);
                        ownerEntry.SetResolved(false);
                        ServiceStarter.MailboxOwnerCache.Add(ownerEntry.GetKey(), ownerEntry);
                    }
                }

                if (callerResolved && ownerResolved)
                {
                    if (hasSidHistory)
                    {
                        foreach (byte[] history in ServiceStarter.SidHistoryMap[callerSid])
                        {
                            if (IsSameAccount(history, ownerSid))
                                return false;
                        }
                    }
                    return !IsSameAccount(callerSid, ownerSid);
                }

                if (!callerResolved && !ownerResolved)
                    return false;

                if (!callerResolved && ownerResolved)
                    return true;

                messageEntry.Label = ResourceStrings.GetString(884591324);
                return false;
            }

            return false;
        }
        catch (Exception ex)
        {
            Trace.TraceWarning(ResourceStrings.GetString(884591352) + ex.Message);
            return false;
        }
    }

    private bool IsSameAccount(byte[] first, byte[] second)
    {
        bool isSame = true;
        if (first.Length != second.Length)
            return false;

        for (int i = 0; i < first.Length; i++)
        {
            if (second[i] != first[i])
            {
                isSame = false;
                break;
            }
        }
        return isSame;
    }

    public void ProcessChange(ServerConfig messageEntry, ref ChangeIndex index)
    {
        DumpEntries = new List<DumpFileEntry>();

        if (!IsTrackedChange(messageEntry))
            return;

        if (messageEntry.EventId < 0)
            return;

        if (messageEntry.EventId == 1016 || messageEntry.EventId == 1009 || messageEntry.EventId == 1029)
        {
            List<Change> changes = null;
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
