using Ellavan.Auditing.Workflow;
using Ellavan.AuditCore;
using NOMBA.DataModel;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

public sealed class ChangeNodeConverter : IAuditDataToNodeConverter<Change>, IDisposable
{
    readonly int _recordId;

    public ChangeNodeConverter(int recordId)
    {
        _recordId = recordId;
    }

    public IEnumerable<IACNode> Convert(Change data, ChangeMetadata metadata)
    {
        var nodes = new List<IACNode>();

        nodes.Add(ConvertData(data, metadata, _recordId));

        return nodes;
    }
  
    private static IACNode ConvertData(Change data, ChangeMetadata srcMetadata, int recordId)
    {
        var change = ACNodeFactory.CreateNode();
        change.NodeType = ResourceStrings.GetString(884592299);

        if (data.GetChangeType() == EllaVanLib.NOMBA.ChangeType.Unknown)
        {
            change.SetAttribute(ResourceStrings.GetString(884592320), AuditPaths.GetMailboxLabel());
            change.SetAttribute(ResourceStrings.GetString(884592337), (int)ActionType.Read);
            change.SetAttribute(ResourceStrings.GetString(884602541), data.GetServerName());
        }
        else
        {
            change.SetAttribute(ResourceStrings.GetString(884592320), data.GetObjectType());
            change.SetAttribute(ResourceStrings.GetString(884602541), data.GetServerName());
            change.SetAttribute(ResourceStrings.GetString(884592337), (int)data.GetAction());
        }

        change.SetAttribute(ResourceStrings.GetString(884592350), recordId);
        change.SetAttribute(ResourceStrings.GetString(884592366), data.GetSubjectInfo().GetTimestamp().ToUniversalTime().ToFileTimeUtc());
        change.SetAttribute(ResourceStrings.GetString(884592377), data.GetSubjectInfo().GetTimestamp().ToUniversalTime().ToFileTimeUtc());
        change.SetAttribute(ResourceStrings.GetString(884592136), data.GetChangeId());
        change.SetAttribute(ResourceStrings.GetString(884592156), srcMetadata.AuditSystemGuid);
        change.SetAttribute(ResourceStrings.GetString(884592174), srcMetadata.ManagedObjectGuid);
        change.SetAttribute(ResourceStrings.GetString(884592194), srcMetadata.ManagedObjectDisplayName);
        change.SetAttribute(ResourceStrings.GetString(884592214), srcMetadata.AuditItemType);
        change.SetAttribute(ResourceStrings.GetString(884592234), srcMetadata.AuditItemValue);

        AddWhatObject(change, data, srcMetadata);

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
        var nodeBuilder = new AuditNodeBuilder();
        nodeBuilder.AppendChange(change, data, srcMetadata);
    }


    /// <summary>
    /// Adds the modified properties.
    /// </summary>
    /// <param name="data">The data.</param>
    private static IACNode AddModifiedProperties(IChange data)
    {
        var properties = new NodeCollection<DictionaryEntry>(
                ResourceStrings.GetString(884591895),
                x =>
                {
                    var node = ACNodeFactory.CreateNode();
                    node.NodeType = ResourceStrings.GetString(884591895);
                    node.SetAttribute(ResourceStrings.GetString(884591884), x.Key.ToString());
                    if (x.Value != null)
                    {
                        node.SetAttribute(ResourceStrings.GetString(884598377), x.Value.ToString());
                    }                      
                    return node;
                });

        foreach (var property in data.GetObjectProperties())
        {
            properties.Add(new DictionaryEntry(property.GetPropertyName(), ToMultiValueString(property.GetValues())));
        }

        return properties.Node;
    }

    private static IACNode AddDetails(IChange data)
    {
        var details = new NodeCollection<ChangeDetail>(
            ResourceStrings.GetString(884592255),
            x => x.GetIsChanged() ? CreateAttributeNode(x, ResourceStrings.GetString(884592016)) : x.GetIsVisible() ? CreateGroupPermissionNode(x) : CreateAttributeNode(x));
        foreach (var detail in data.GetChangeDetails())
        {
            details.Add(detail);
        }
        return details.Node;
    }

    private static IACNode CreateGroupPermissionNode(ChangeDetail detail)
    {
        return CreateAttributeNode(detail, ResourceStrings.GetString(884592041));
    }

    private static IACNode CreateAttributeNode(ChangeDetail detail)
    {
        IACNode node = CreateAttributeNode(detail, ResourceStrings.GetString(884592070));


        if (detail.GetPreviousValues().Count > 0)
        {
            node.SetAttribute(ResourceStrings.GetString(884592091), detail.GetPreviousValues()[0]);
        }

        if (detail.GetCurrentValues().Count > 0)
        {
            node.SetAttribute(ResourceStrings.GetString(884592106), detail.GetCurrentValues()[0]);
        }

        return node;
    }

    private static IACNode CreateAttributeNode(ChangeDetail detail, string nodeName)
    {
        IACNode node = ACNodeFactory.CreateNode();
        node.NodeType = nodeName;
        if (!string.IsNullOrEmpty(detail.GetDisplayName()))
        {
            node.SetAttribute(ResourceStrings.GetString(884592121), detail.GetDisplayName());
        }
        node.SetAttribute(ResourceStrings.GetString(884591884), detail.GetFieldName());
        return node;
    }

    private static string ToMultiValueString(IList<string> items)
    {
        return items.Any()
            ? string.Join(ResourceStrings.GetString(884602678), items.ToArray())
            : null;
    }

    public void Dispose()
    {
        
    }
}
