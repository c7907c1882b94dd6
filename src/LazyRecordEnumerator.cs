/*
 * Hands out records from a log-entry enumerator over the scanner's collected entries and fills in
 * a resolved server name on each one. The enumerator is created on the first GetNextRecord call.
 * The resolver, which queries directory accounts and builds a translation table, is built only
 * when the first non-null record needs it. Dispose releases the enumerator, and a later call would
 * start a new one.
 */
using System;
using System.Linq;
using NOMBA.DataModel;

#nullable enable
// ReSharper disable once CheckNamespace
internal sealed class LazyRecordEnumerator : IDisposable
{
    private readonly SourceScanner scanner;

    private readonly Lazy<ITryResolver> resolver;

    private readonly AppSettings settings;

    private LogEntryEnumerator? enumerator;

    public LazyRecordEnumerator(SourceScanner scanner, AppSettings settings)
    {
        // The lambda reads this.settings only when first evaluated, so assigning settings after
        // this line still works.
        this.resolver = new Lazy<ITryResolver>(() => CreateResolver(this.settings));
        this.settings = settings;
        this.scanner = scanner;
    }

    private ITryResolver CreateResolver(AppSettings settings)
    {
        var servers = InstanceFactory<DirectoryAccountReader>.Create().QueryAllAccounts(settings.GetScopeSettings().Name, settings.GetScopeSettings().AccountInfo.UserName, settings.GetScopeSettings().AccountInfo.Password);
        var entries = servers.Select(server =>
        {
            var entry = new NameMapEntry();
            entry.SetSource(server.GetExchangeVersion());
            entry.SetValue(server.FormatKey());
            entry.SetKey(server.GetAlias());
            entry.SetLabel(server.GetSuffix());
            return entry;
        });
        return new TranslationTable(entries);
    }

    public AuditRecord? GetNextRecord()
    {
        if (enumerator == null)
        {
            enumerator = new(scanner.CollectEntries(), settings.GetScopeSettings().Name);
        }

        enumerator.MoveNext();
        var current = enumerator.Current;
        // Records whose server the table can't resolve are returned unchanged.
        if (current != null && resolver.Value.TryResolve(current.GetOriginatingServer(), out var serverName))
        {
            current.SetResolvedServerName(serverName);
        }

        return current;
    }

    public void Dispose()
    {
        if (enumerator != null)
        {
            enumerator.Dispose();
            enumerator = null;
        }
    }
}
