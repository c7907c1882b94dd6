using System;
using System.Collections.Generic;
using System.Linq;
using Ellavan.AuditCore;
using Ellavan.Auditing.Workflow;
using Ellavan.Common.Reporting.MailNotification.Common;
using NOMBA.DataModel;
using ActionType = NOMBA.DataModel.ActionType;
using ChangeType = EllaVanLib.NOMBA.ChangeType;
using LoggerStatus = Ellavan.Auditing.Services.EllavanLogging.Status;

// What the reports and the upload make of the changes: the batch rules, the run's state and the AuditCore change nodes.
public class ReportRulesTests
{
    private static readonly DateTime At = new DateTime(2026, 11, 23, 9, 3, 17, DateTimeKind.Utc);

    private static readonly ChangeMetadata Metadata = new ChangeMetadata
    {
        AuditSystemGuid = Guid.Parse("11111111-1111-1111-1111-111111111111"),
        ManagedObjectGuid = Guid.Parse("22222222-2222-2222-2222-222222222222"),
        ManagedObjectDisplayName = "nomba.test",
        AuditItemType = "Domain",
        AuditItemValue = "NOMBA",
    };

    private static Change NewChange(string user, string objectName, ActionType action, int seconds)
    {
        var change = new Change();
        change.GetSubjectInfo().SetInitiator(user);
        change.GetSubjectInfo().SetOriginatingServer("exch1.nomba.test");
        change.GetSubjectInfo().SetTimestamp(At.AddSeconds(seconds));
        change.SetServerName("ceo@nomba.test");
        change.SetObjectName(objectName);
        change.SetObjectType("Email");
        change.SetAction(action);
        change.SetChangeType(ChangeType.Sent);
        change.SetChangeId(Guid.NewGuid());
        return change;
    }

    [Fact]
    public void FilterDuplicatesKeepsTheFirstOfTheSameAccessWithinTheWindow()
    {
        Change first = NewChange("NOMBA\\assistant", "\\Inbox", ActionType.Read, 0);
        Change again = NewChange("NOMBA\\assistant", "\\Inbox", ActionType.Read, 40);
        Change later = NewChange("NOMBA\\assistant", "\\Inbox", ActionType.Read, 70);
        Change otherUser = NewChange("NOMBA\\auditor", "\\Inbox", ActionType.Read, 10);
        Change otherObject = NewChange("NOMBA\\assistant", "\\Calendar", ActionType.Read, 20);
        Change otherAction = NewChange("NOMBA\\assistant", "\\Inbox", ActionType.Sent, 30);

        List<Change> kept = ChangeBatchHelper.FilterDuplicates(new List<Change> { later, again, otherAction, first, otherUser, otherObject }, 60);

        Assert.Equal(new[] { first, otherUser, otherObject, otherAction, later }, kept);
    }

    [Fact]
    public void MarkAsReadMakesEveryActionARead()
    {
        var changes = new List<Change> { NewChange("NOMBA\\assistant", "\\Inbox", ActionType.Sent, 0), NewChange("NOMBA\\auditor", "\\Inbox", ActionType.Moved, 1) };

        ChangeBatchHelper.MarkAsRead(changes);

        Assert.All(changes, change => Assert.Equal(ActionType.Read, change.GetAction()));
    }

    [Theory]
    [InlineData(WorkflowComponentStatus.Success, CollectionState.Success, LoggerStatus.Information)]
    [InlineData(WorkflowComponentStatus.Warning, CollectionState.Warning, LoggerStatus.Warning)]
    [InlineData(WorkflowComponentStatus.Error, CollectionState.Error, LoggerStatus.Error)]
    [InlineData(WorkflowComponentStatus.Canceled, CollectionState.Error, LoggerStatus.Warning)]
    public void ScopeStatusGivesReportStateAndHealthLevel(WorkflowComponentStatus status, CollectionState state, LoggerStatus level)
    {
        Assert.Equal(state, WorkflowStatusConverter.GetCollectionState(status));
        Assert.Equal(level, WorkflowStatusConverter.GetLoggerStatus(status));
    }

    // entries: w = a warning, e = an error, c = a warning made critical, m = the context's error message.
    [Theory]
    [InlineData("", CollectionState.Success)]
    [InlineData("w", CollectionState.Warning)]
    [InlineData("we", CollectionState.Error)]
    [InlineData("c", CollectionState.Error)]
    [InlineData("m", CollectionState.Error)]
    public void ReportStateFollowsTheContextEntries(string entries, CollectionState state)
    {
        var context = new AuditContext(new AppSettings());
        foreach (char kind in entries)
        {
            if (kind == 'm')
            {
                context.ErrorMessage = "Collection failed";
                continue;
            }
            var entry = new AuditContext.ContextEntry("exch2.nomba.test is unreachable", kind == 'e', 0, "nomba.test", At);
            entry.SetIsCritical(kind == 'c');
            context.GetEntries().Add(entry);
        }

        Assert.Equal(state, NotificationEvaluator.GetCollectionState(context));
    }

    private static ChangeDetail Detail(string displayName, string name, bool changed, bool visible, string previous, string current)
    {
        var detail = new ChangeDetail();
        detail.SetDisplayName(displayName);
        detail.SetFieldName(name);
        detail.SetIsChanged(changed);
        detail.SetIsVisible(visible);
        detail.GetPreviousValues().Add(previous);
        detail.GetCurrentValues().Add(current);
        return detail;
    }

    private static IEnumerable<string> Items(IACNode collection) =>
        collection.Children.Select(node => node.NodeType + " " + string.Join(" ", node.Attributes.Keys.OrderBy(key => key, StringComparer.Ordinal).Select(key => key + "=" + node.GetAttributeString(key, null))));

    [Fact]
    public void ChangeNodeCarriesTimesIdsUserPropertiesAndDetails()
    {
        Change change = NewChange("NOMBA\\assistant", "ceo@nomba.test -> \\Sent Items", ActionType.Sent, 0);
        var recipients = new ChangeObjectProperty("Recipients");
        recipients.GetValues().AddRange(new[] { "board@nomba.test", "hr@nomba.test" });
        change.GetObjectProperties().Add(recipients);
        change.GetObjectProperties().Add(new ChangeObjectProperty("Message class"));
        change.GetChangeDetails().Add(Detail("Owner", "owner", true, true, "ceo", "hr"));
        change.GetChangeDetails().Add(Detail("Reviewers", "reviewers", false, true, "", "auditor"));
        change.GetChangeDetails().Add(Detail("Moved from", "Moved to", false, false, "\\Inbox", "\\Inbox\\Reviewed"));

        IACNode node = Assert.Single(new ChangeNodeConverter(5).Convert(change, Metadata));

        Assert.Equal("Change", node.NodeType);
        Assert.Equal(5, node.GetAttribute("RecordId"));
        Assert.Equal(At.ToFileTimeUtc(), node.GetAttribute("When"));
        Assert.Equal(At.ToFileTimeUtc(), node.GetAttribute("DetectedOn"));
        Assert.Equal(change.GetChangeId(), node.GetAttribute("ChangeId"));
        Assert.Equal(Metadata.AuditSystemGuid, node.GetAttribute("AuditSystem"));
        Assert.Equal(Metadata.ManagedObjectGuid, node.GetAttribute("ManagedObject"));
        Assert.Equal(("nomba.test", "Domain", "NOMBA"), (node.GetAttributeString("ManagedName", null), node.GetAttributeString("AuditItemType", null), node.GetAttributeString("AuditItemValue", null)));
        Assert.Equal("exch1.nomba.test", node.GetAttributeString("UserSid", null));
        Assert.Equal("NOMBA\\assistant", node.CheckChildByName("User").GetAttributeString("DomainName", null));
        Assert.Equal(new[] { "Property Name=Recipients Value=board@nomba.test; hr@nomba.test", "Property Name=Message class" }, Items(node.CheckChildByName("Property")));
        Assert.Equal(new[]
        {
            "ChangedAttribute DisplayName=Owner Name=owner",
            "GroupPermission DisplayName=Reviewers Name=reviewers",
            "Attribute DisplayName=Moved from Name=Moved to NewValue=\\Inbox\\Reviewed OldValue=\\Inbox",
        }, Items(node.CheckChildByName("Details")));
    }

    [Theory]
    [InlineData(ChangeType.Sent, ActionType.Sent, "Email", 21)]
    [InlineData(ChangeType.Unknown, ActionType.Moved, "Mailbox", 7)]
    public void ChangeNodeObjectTypeAndActionFollowTheChangeType(ChangeType type, ActionType action, string objectType, int nodeAction)
    {
        Change change = NewChange("NOMBA\\assistant", "ceo@nomba.test", action, 0);
        change.SetChangeType(type);

        IACNode node = Assert.Single(new ChangeNodeConverter(1).Convert(change, Metadata));

        Assert.Equal((objectType, "ceo@nomba.test"), (node.GetAttributeString("ObjectType", null), node.GetAttributeString("Who", null)));
        Assert.Equal(nodeAction, node.GetAttribute("Action"));
        Assert.Null(node.CheckChildByName("Property"));
        Assert.Null(node.CheckChildByName("Details"));
    }
}
