using System.Collections.Generic;

// The records each server's logs held last time (per mailbox: the time and the identity of its last record),
// handed from the audit work item to the provider, whose CacheBuilder turns them into the seen-records filter.
internal sealed class ResultSink
{
    public static readonly string TimestampKey = ResourceStrings.GetString(884602584);
    public static readonly string RecordKey = ResourceStrings.GetString(884602604);

    private readonly List<IDictionary<string, IDictionary<string, string>>> targets = new List<IDictionary<string, IDictionary<string, string>>>();

    public void Add(IDictionary<string, IDictionary<string, string>> serverTargets)
    {
        lock (targets)
        {
            targets.Add(serverTargets);
        }
    }

    public IList<IDictionary<string, IDictionary<string, string>>> GetTargets() => targets;
}

internal sealed partial class CacheBuilder
{
    private sealed partial class EntrySource
    {
        public IEnumerable<IDictionary<string, IDictionary<string, string>>> Enumerate() => Source.GetTargets();
    }
}
