/*
 * Turns one audited Change and its ChangeMetadata into a tree of IACNode objects. Convert hands
 * the work to ConvertData, which creates the root node and fills in its identity, timing and
 * metadata attributes. AuditNodeBuilder then appends the "what" part. Child collections for object
 * properties and change details are attached only when those lists are non-empty.
 * ToMultiValueString flattens property values to one string, and each detail entry goes to one of
 * the attribute-node builders according to its flags. The only state is the count given to the
 * constructor, which is stamped on every root node.
 */
using Ellavan.Auditing.Workflow;
using Ellavan.AuditCore;
using NOMBA.DataModel;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

public sealed class ChangeNodeConverter : IAuditDataToNodeConverter<Change>, IDisposable
{
    /// <summary>
    /// Set once at construction and written as the record-id attribute of every root node this
    /// instance produces.
    /// </summary>
    readonly int _writeChangesCount;

    public ChangeNodeConverter(int writeChangesCount)
    {
        _writeChangesCount = writeChangesCount;
    }

    /// <summary>
    /// Always returns a list holding exactly one node, built with the count stored at construction.
    /// </summary>
    public IEnumerable<IACNode> Convert(Change data, ChangeMetadata metadata)
    {
        var parameters = new List<IACNode>();

        var node = ConvertData(data, metadata, _writeChangesCount);
        parameters.Add(node);

        return parameters;
    }
  
    private static IACNode ConvertData(Change data, ChangeMetadata srcMetadata, int recId)
    {
        var change = ACNodeFactory.CreateNode();
        change.NodeType = ResourceStrings.GetString(884592299);

        // A change type of -1 takes its own branch: the object type becomes the mailbox label from
        // AuditPaths, and the action attribute is the constant 7 instead of the change's own
        // action.
        if ((int)data.GetChangeType() == -1)
        {
            change.SetAttribute(ResourceStrings.GetString(884592320), AuditPaths.GetMailboxLabel());
            change.SetAttribute(ResourceStrings.GetString(884592337), 7);
            change.SetAttribute(ResourceStrings.GetString(884602541), data.GetServerName());
        }
        else
        {
            change.SetAttribute(ResourceStrings.GetString(884592320), data.GetObjectType());
            change.SetAttribute(ResourceStrings.GetString(884602541), data.GetServerName());
            change.SetAttribute(ResourceStrings.GetString(884592337), (int)data.GetAction());
        }

        change.SetAttribute(ResourceStrings.GetString(884592350), recId);
        // Both timestamp attributes get the same value, the subject timestamp converted to UTC and
        // then to a Windows file time (100-nanosecond ticks since 1601).
        change.SetAttribute(ResourceStrings.GetString(884592366), data.GetSubjectInfo().GetTimestamp().ToUniversalTime().ToFileTimeUtc());
        change.SetAttribute(ResourceStrings.GetString(884592377), data.GetSubjectInfo().GetTimestamp().ToUniversalTime().ToFileTimeUtc());
        change.SetAttribute(ResourceStrings.GetString(884592136), data.GetChangeId());
        change.SetAttribute(ResourceStrings.GetString(884592156), srcMetadata.AuditSystemGuid);
        change.SetAttribute(ResourceStrings.GetString(884592174), srcMetadata.ManagedObjectGuid);
        change.SetAttribute(ResourceStrings.GetString(884592194), srcMetadata.ManagedObjectDisplayName);
        change.SetAttribute(ResourceStrings.GetString(884592214), srcMetadata.AuditItemType);
        change.SetAttribute(ResourceStrings.GetString(884592234), srcMetadata.AuditItemValue);

        AddWhatObject(change, data, srcMetadata);

        // Children are added only for non-empty lists, so a change with no properties or details
        // gets no empty collection nodes.
        if (data.GetObjectProperties().Count > 0)
        {
            change.AddChild(AddModifiedProperties(data));
        }

        if(data.GetChangeDetails().Count > 0)
            change.AddChild(AddDetails(data));

        return change;
    }

    /// <summary>
    /// Adds what.
    /// </summary>
    /// <param name="change">The change.</param>
    /// <param name="data"></param>
    /// <param name="srcMetadata"></param>
    private static void AddWhatObject(IACNode change, Change data, ChangeMetadata srcMetadata)
    {
        //fill "what"
        var cw = new AuditNodeBuilder();
        cw.AppendChange(change, data, srcMetadata);
    }


    /// <summary>
    /// Adds the modified properties.
    /// </summary>
    /// <param name="data">The data.</param>
    private static IACNode AddModifiedProperties(IChange data)
    {
        var r = new NodeCollection<DictionaryEntry>(
                ResourceStrings.GetString(884591895),
                x =>
                {
                    var node = ACNodeFactory.CreateNode();
                    node.NodeType = ResourceStrings.GetString(884591895);
                    node.SetAttribute(ResourceStrings.GetString(884591884), x.Key.ToString());
                    // ToMultiValueString returns null for an empty value list, so such a property
                    // keeps its name attribute but gets no value attribute.
                    if (x.Value != null)
                    {
                        node.SetAttribute(ResourceStrings.GetString(884598377), x.Value.ToString());
                    }                      
                    return node;
                });

        foreach (var p in data.GetObjectProperties())
        {
            r.Add(new DictionaryEntry(p.GetPropertyName(), ToMultiValueString(p.GetValues())));
        }

        return r.Node;
    }

    private static IACNode AddDetails(IChange data)
    {
        var r = new NodeCollection<ChangeDetail>(
            ResourceStrings.GetString(884592255),
            x => x.GetIsChanged() ? CreateAttributeNode(x, ResourceStrings.GetString(884592016)) : x.GetIsVisible() ? CreateGroupPermissionNode(x) : CreateAttributeNode(x));
        foreach (var p in data.GetChangeDetails())
        {
            r.Add(p);
        }
        return r.Node;
    }

    private static IACNode CreateGroupPermissionNode(ChangeDetail change)
    {
        IACNode node = CreateAttributeNode(change, ResourceStrings.GetString(884592041));

        return node;
    }

    private static IACNode CreateAttributeNode(ChangeDetail change)
    {
        IACNode node = CreateAttributeNode(change, ResourceStrings.GetString(884592070));


        // Only the first previous value and the first current value are kept; an empty list leaves
        // that attribute off the node.
        if (change.GetPreviousValues().Count > 0)
        {
            node.SetAttribute(ResourceStrings.GetString(884592091), change.GetPreviousValues()[0]);
        }

        if (change.GetCurrentValues().Count > 0)
        {
            node.SetAttribute(ResourceStrings.GetString(884592106), change.GetCurrentValues()[0]);
        }

        return node;
    }

    private static IACNode CreateAttributeNode(ChangeDetail change, string nodeName)
    {
        IACNode node = ACNodeFactory.CreateNode();
        node.NodeType = nodeName;
        // The display name is written only when it is non-empty, but the field name is set on
        // every node.
        if (!string.IsNullOrEmpty(change.GetDisplayName()))
        {
            node.SetAttribute(ResourceStrings.GetString(884592121), change.GetDisplayName());
        }
        node.SetAttribute(ResourceStrings.GetString(884591884), change.GetFieldName());
        return node;
    }

    private static string ToMultiValueString(IList<string> items)
    {
        // For example, the values a and b become one string joined by the resource separator. An
        // empty list gives null rather than an empty string.
        string r = items.Any()
            ? string.Join(ResourceStrings.GetString(884602678), items.ToArray())
            : null;

        return r;
    }

    public void Dispose()
    {
        
    }
}
