using System;
using System.Collections.Generic;
using NOMBA.DataModel;

// The changes made from one record, by key (the server the record came from).
internal sealed class ChangeIndex
{
    private readonly Dictionary<string, List<Change>> changesByKey = new Dictionary<string, List<Change>>(StringComparer.OrdinalIgnoreCase);

    public Dictionary<string, List<Change>> GetChangesByKey() => changesByKey;
}

// Ties each change to the scope it was collected for (the audited item of its AuditCore node) and orders the
// changes of each key by time.
internal sealed class GroupedChangeBuilder
{
    private readonly string scopeName;

    public GroupedChangeBuilder(string scopeName)
    {
        this.scopeName = scopeName;
    }

    public ChangeIndex Group(ChangeIndex index)
    {
        foreach (List<Change> changes in index.GetChangesByKey().Values)
        {
            changes.ForEach(change => change.SetComment(scopeName));
            changes.Sort((first, second) => first.GetSubjectInfo().GetTimestamp().CompareTo(second.GetSubjectInfo().GetTimestamp()));
        }
        return index;
    }
}
