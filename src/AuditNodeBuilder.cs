/*
 * Attaches a change's subject to an audit tree node. The originating server goes on the node as an
 * attribute, a user child node carries the initiator, and an optional network child node carries
 * the names and addresses gathered from the subject's network entries. AppendChange does nothing
 * when the change has no subject. BuildNetworkNode returns null rather than an empty node when no
 * entry has a name or an address, so the network child is added only when it has something to
 * hold.
 */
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
        var initiator = subject.GetInitiator();
        // A default initiator is written as an empty string, so the user node still gets the
        // attribute but with no value.
        if (subject.HasDefaultInitiator())
        {
            initiator = string.Empty;
        }

        userTypeNode.SetAttribute(Strings.NOMBA_DomainName, initiator);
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
        var names = new List<string>();
        var addresses = new List<string>();
        // Names and addresses are filtered separately, so an entry with only an address still
        // contributes it; duplicates are kept in input order.
        foreach (var networkInfo in networkInfos)
        {
            if (!string.IsNullOrEmpty(networkInfo.GetName()))
            {
                names.Add(networkInfo.GetName());
            }

            if (!string.IsNullOrEmpty(networkInfo.GetAddress()))
            {
                addresses.Add(networkInfo.GetAddress());
            }
        }

        if (names.Count > 0 || addresses.Count > 0)
        {
            networkTypeNode = ACNodeFactory.CreateNode();
            networkTypeNode.NodeType = Strings.NOMBA_NetworkInfo;
            networkTypeNode.Name = Strings.NOMBA_Network;
            if (names.Count > 0)
            {
                networkTypeNode.SetAttribute(Strings.NOMBA_IPAddress, names.ToArray());
            }

            if (addresses.Count > 0)
            {
                networkTypeNode.SetAttribute(Strings.NOMBA_MacAddress, addresses.ToArray());
            }
        }

        return networkTypeNode;
    }
}
