/*
 * Pulls audit records lazily and removes records whose identity repeats. It filters the rest
 * against the last records cached from the result sink, then turns each remaining record into
 * changes. Server-config records go through AdChangeProcessor and all other records through
 * ChangeReportBuilder. Entries from either are appended to the shared context. Each record's
 * changes are grouped, then yielded key by key.
 */
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using Ellavan.ADA.Powershell.Helper.MailboxAuditLog.IdentityParser;
using Ellavan.Auditing.Workflow;
using NOMBA;
using NOMBA.DataModel;

internal sealed class MailboxAuditDataProvider : IAuditDataProvider<NOMBA.DataModel.Change>
{
    private readonly LazyRecordEnumerator recordEnumerator;

    private readonly AdChangeProcessor adProcessor;

    private readonly ChangeReportBuilder reportBuilder;

    private readonly GroupedChangeBuilder groupedBuilder;

    private readonly AuditContext context;

    private readonly AppSettings settings;

    private readonly ResultSink resultSink;

    private readonly IIdentityParser identityParser;

    public IEnumerable<NOMBA.DataModel.Change> CollectAuditData()
    {
        // Because this is an iterator, the cache is built only when enumeration begins.
        IDictionary<string, CacheEntry> lastRecords = CacheBuilder.BuildEntries(resultSink);
        Trace.TraceInformation(ResourceStrings.GetString(884592275));
        // The using block disposes the record enumerator when enumeration ends or the caller
        // abandons it.
        using (recordEnumerator)
        foreach (AuditRecord record in AuditEventExtensions.FilterAuditEvents(ReadRecords().Distinct(new ItemEqualityComparer()), lastRecords, identityParser))
        {
            ChangeIndex changes = new ChangeIndex();
            ServerConfig serverConfig = record as ServerConfig;
            if (serverConfig != null)
            {
                adProcessor.ProcessChange(serverConfig, ref changes);
                context.GetEntries().AddRange(adProcessor.GetEntries());
            }
            else
            {
                reportBuilder.ConvertChange(ref changes, record as ChangeEvent, settings);
                context.GetEntries().AddRange(reportBuilder.GetEntries());
            }
            // Grouping is applied per record, so changes from different records are never merged
            // here.
            changes = groupedBuilder.Group(changes);
            // All changes for one record are gathered before any is yielded, in the order
            // GetChangesByKey returns its keys.
            List<NOMBA.DataModel.Change> recordChanges = new List<NOMBA.DataModel.Change>();
            foreach (KeyValuePair<string, List<NOMBA.DataModel.Change>> keyValuePair in changes.GetChangesByKey())
            {
                recordChanges.AddRange(keyValuePair.Value);
            }
            foreach (NOMBA.DataModel.Change change in recordChanges)
            {
                yield return change;
            }
        }
    }

    private IEnumerable<AuditRecord> ReadRecords()
    {
        AuditRecord record;
        // Reading stops at the first null record.
        while ((record = recordEnumerator.GetNextRecord()) != null)
        {
            yield return record;
        }
        yield break;
    }

    public MailboxAuditDataProvider(NOMBA.LogGeneration logGen, AuditContext context, AppSettings settings, ResultSink sink, IIdentityParser identityParser)
    {
        this.settings = settings;
        this.context = context;
        SourceScanner scanner = new SourceScanner(context, logGen);
        this.recordEnumerator = new LazyRecordEnumerator(scanner, this.settings);
        this.adProcessor = new AdChangeProcessor(settings.GetScopeSettings().Name);
        this.reportBuilder = new ChangeReportBuilder();
        this.groupedBuilder = new GroupedChangeBuilder(settings.GetScopeSettings().Name);
        this.resultSink = sink;
        this.identityParser = identityParser;
    }

    private sealed class ItemEqualityComparer : IEqualityComparer<AuditRecord>
    {
        public bool Equals(AuditRecord x, AuditRecord y)
        {
            // Two distinct records match only when both have a non-null identity and those
            // identities compare equal with ==. A record with a null identity equals only itself.
            return object.ReferenceEquals(x, y) || (!(x == null) && !(y == null) && x.GetIdentity() != null && y.GetIdentity() != null && x.GetIdentity() == y.GetIdentity());
        }

        public int GetHashCode(AuditRecord x)
        {
            // Records with a null identity all hash to 0, so they land in the same bucket but are
            // still kept apart by Equals.
            return x.GetIdentity() == null ? 0 : x.GetIdentity().GetHashCode();
        }
    }
}
