using System.Collections.Generic;
using System.Linq;
using Ellavan.AuditCore;
using NOMBA.DataModel;
using Ellavan.Auditing.Workflow;

using Strings = Ellavan.Strings.GeneratedStrings;

#nullable enable
internal sealed class AuditNodeBuilder
{
    public void AppendChange(IACNode node, Change change, ChangeMetadata metadata)
    {
        Subject? subject = change.GetSubjectInfo();
        if (subject != null)
        {
            AppendSubject(node, subject, metadata);
        }
    }

    private void AppendSubject(IACNode node, Subject subject, ChangeMetadata metadata)
    {
        node.SetAttribute(Strings.NOMBA_UserSid, subject.GetOriginatingServer());
        var userTypeNode = ACNodeFactory.CreateNode();
        userTypeNode.NodeType = Strings.NOMBA_User;
        userTypeNode.Name = Strings.NOMBA_User;
        var value = subject.GetInitiator();
        if (subject.HasDefaultInitiator())
        {
            value = string.Empty;
        }

        userTypeNode.SetAttribute(Strings.NOMBA_DomainName, value);
        node.AddChild(userTypeNode);
        var networkTypeNode = BuildNetworkNode(subject.GetNetworkInfo());
        if (networkTypeNode != null)
        {
            node.AddChild(networkTypeNode);
        }
    }

    private IACNode? BuildNetworkNode(IEnumerable<NetworkInfo> networkInfos)
    {
        IACNode? networkTypeNode = null;
        var tmpArray = new List<string>();
        var tmpArray2 = new List<string>();
        foreach (var networkType in networkInfos)
        {
            if (!string.IsNullOrEmpty(networkType.GetName()))
            {
                tmpArray.Add(networkType.GetName());
            }

            if (!string.IsNullOrEmpty(networkType.GetAddress()))
            {
                tmpArray2.Add(networkType.GetAddress());
            }
        }

        if (tmpArray.Count > 0 || tmpArray2.Count > 0)
        {
            networkTypeNode = ACNodeFactory.CreateNode();
            networkTypeNode.NodeType = Strings.NOMBA_NetworkInfo;
            networkTypeNode.Name = Strings.NOMBA_Network;
            if (tmpArray.Count > 0)
            {
                networkTypeNode.SetAttribute(Strings.NOMBA_IPAddress, tmpArray.ToArray());
            }

            if (tmpArray2.Count > 0)
            {
                networkTypeNode.SetAttribute(Strings.NOMBA_MacAddress, tmpArray2.ToArray());
            }
        }

        return networkTypeNode;
    }
}
