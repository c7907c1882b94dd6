using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using NOMBA.DataModel;
using NOMBA.Powershell.Settings;
using ActionType = NOMBA.DataModel.ActionType;
using ChangeType = EllaVanLib.NOMBA.ChangeType;
using IdentityParser = Ellavan.ADA.Powershell.Helper.MailboxAuditLog.IdentityParser.IdentityParser;

// Records to changes, as MailboxAuditDataProvider hands them on: event-log records ('#' lines) to AdChangeProcessor,
// mailbox audit records to ChangeReportBuilder; the exclusion lists, the duplicate filter and the seen-records filter.
public class ChangeRulesTests
{
    private const string Source = "EXCH1.nomba.test";
    private const string Ceo = "3f2504e0-4f89-41d3-9a0c-0305e82c3301";
    private const string Hr = "7c9e6679-7425-40de-944b-e07fc1f90ae7";
    private const string Event1016 = "#EI~1016#TWN~6B03F208#TW~2026-11-23T07:58:00Z#IS01~NOMBA\\assistant#IS02~ceo@nomba.test";

    private readonly StandInHost host = new StandInHost();
    private readonly ChangeReportBuilder builder = new ChangeReportBuilder();
    private readonly AdChangeProcessor adProcessor = new AdChangeProcessor("nomba.test");

    // A delegate's FolderBind on ceo's mailbox; the given '|'-separated fields override it (the last of a name counts).
    private static string Line(string fields) =>
        ("Kind=Change|Operation=FolderBind|ItemType=Folder|MailboxGuid=" + Ceo + "|MailboxOwner=ceo@nomba.test|LogonUser=NOMBA\\assistant|" +
         "LogonType=Delegate|FolderPath=\\Inbox|OriginatingServer=EXCH1 (15.1.2507.6)|Time=2026-11-23T08:12:05Z|" + fields).Replace('|', '\t');

    private List<Change> Changes(string line, AppSettings settings = null)
    {
        var index = new ChangeIndex();
        if (line.StartsWith("#"))
        {
            adProcessor.ProcessChange(new ServerConfig(line, Source), ref index);
        }
        else
        {
            builder.ConvertChange(ref index, new ChangeEvent(line, Source, false, null), settings ?? new AppSettings());
        }
        return index.GetChangesByKey().Values.SelectMany(changes => changes).ToList();
    }

    [Theory]
    [InlineData("Operation=FolderBind|ItemType=Folder", ActionType.Read, "Folder")]
    [InlineData("Operation=MailboxLogin|ItemType=MailboxItem", ActionType.Read, "Mailbox item")]
    [InlineData("Operation=AddFolderPermissions|ItemType=Folder", ActionType.Removed, "Folder")]
    [InlineData("Operation=Create|ItemType=Email", ActionType.Added, "Email")]
    [InlineData("Operation=Create|ItemType=Folder", ActionType.Added, "Folder")]
    [InlineData("Operation=Update|ItemType=Email", ActionType.Modified, "Email")]
    [InlineData("Operation=SendAs|ItemType=Email", ActionType.Sent, "Email")]
    [InlineData("Operation=Move|ItemType=Email", ActionType.Moved, "Email")]
    [InlineData("Operation=Copy|ItemType=Email", ActionType.Moved, "Email")]
    public void AuditRecordGivesActionObjectTypeWhoAndWhen(string fields, ActionType action, string objectType)
    {
        Change change = Assert.Single(Changes(Line(fields)));

        Assert.Equal((action, objectType, "ceo@nomba.test"), (change.GetAction(), change.GetObjectType(), change.GetServerName()));
        Subject subject = change.GetSubjectInfo();
        Assert.Equal(("NOMBA\\assistant", "exch1.nomba.test"), (subject.GetInitiator(), subject.GetOriginatingServer()));
        Assert.Equal(new DateTime(2026, 11, 23, 8, 12, 5), subject.GetTimestamp());
    }

    [Theory]
    [InlineData("Operation=MessageBind|ItemType=Email", "ceo@nomba.test <- \\Inbox\\..\\")]
    [InlineData("Operation=MessageBind|ItemType=Email|ItemSubject=Q4 board minutes", "ceo@nomba.test <- \\Inbox")]
    [InlineData("Operation=MailboxLogin|ItemType=MailboxItem|FolderPath=", "ceo@nomba.test <- \\..\\")]
    [InlineData("Operation=Move|ItemType=Email|ItemSubject=Salary review|DestFolderPath=\\Inbox\\Reviewed", "ceo@nomba.test -> \\Inbox -> Salary review")]
    [InlineData("Operation=Copy|ItemType=Folder|DestFolderPath=\\Inbox|DestMailbox=auditor@nomba.test", "ceo@nomba.test -> auditor@nomba.test")]
    public void ObjectNameTellsMailboxFolderAndItem(string fields, string objectName)
    {
        Assert.Equal(objectName, Assert.Single(Changes(Line(fields))).GetObjectName());
    }

    [Fact]
    public void SentItemCarriesRecipientsSendAsUserClassAndImportance()
    {
        var settings = new AppSettings();
        settings.GetUserSettings().SetCopyEnabled(false);
        string line = Line("Operation=SendOnBehalf|ItemType=Email|Recipients=board@nomba.test;travel@nomba.test|SendAs=SendOnBehalf|SendAsUser=hr@nomba.test|" +
                           "ItemClass=IPM.Note|Importance=MessageImportanceNormal=[High] (2)");

        Change change = Assert.Single(Changes(line, settings));

        Assert.Equal("hr@nomba.test", change.GetServerName());
        Assert.Equal(new[] { "Recipients=board@nomba.test,travel@nomba.test", "SendOnBehalf=hr@nomba.test", "Message class=IPM.Note", "Importance=HIGH" },
            change.GetObjectProperties().Select(p => p.GetPropertyName() + "=" + string.Join(",", p.GetValues())));
    }

    [Theory]
    [InlineData("Operation=FolderBind")]
    [InlineData("Operation=Move|ItemType=Email")]
    [InlineData("Operation=SendAs|ItemType=Email|SendAs=SendAs|SendAsUser=ceo@nomba.test")]
    public void OwnerAccessIsNoChange(string fields)
    {
        Assert.Empty(Changes(Line(fields + "|LogonUser=NOMBA\\ceo|LogonType=Owner")));
    }

    [Theory]
    [InlineData("Operation=FolderBind", 0)]
    [InlineData("Operation=Move|ItemType=Email", 0)]
    [InlineData("Operation=SendAs|ItemType=Email", 1)]
    public void ChangeTypesExcludedInTheSettingsAreNoChange(string fields, int count)
    {
        File.WriteAllText(Path.Combine(host.Archive, ".Settings", "NOMBA.settings"), "ExcludedChangeTypes=ReadContent, Move\n");
        new NombaSettingsManager(host.Archive).Load();

        Assert.Equal(count, Changes(Line(fields)).Count);
    }

    [Fact]
    public void MessageRecordIsAContextEntryAndNoChange()
    {
        Assert.Empty(Changes("Kind=Message\tOriginatingServer=EXCH1 (15.1.2507.6)\tTime=2026-11-27T08:00:00Z\tMessage=Search on EXCH1 finished."));

        AuditContext.ContextEntry entry = Assert.Single(builder.GetEntries());
        Assert.EndsWith(": Search on EXCH1 finished.", entry.GetMessage());
        Assert.Equal(Source, entry.GetLocation());
        Assert.False(entry.IsError());
    }

    [Fact]
    public void Event1016ByAUserIsOneReadOfTheOwnersMailbox()
    {
        Change change = Assert.Single(Changes(Event1016));

        Assert.Equal((ActionType.Read, ChangeType.Unknown, "ceo@nomba.test"), (change.GetAction(), change.GetChangeType(), change.GetServerName()));
        Subject subject = change.GetSubjectInfo();
        Assert.Equal(("NOMBA\\assistant", "exch1.nomba.test"), (subject.GetInitiator(), subject.GetOriginatingServer()));
        Assert.Equal(new DateTime(2026, 11, 23, 7, 58, 0), subject.GetTimestamp());
    }

    [Theory]
    [InlineData("#EI~1016#TW~2026-11-26T02:00:00Z#IS01~nt authority\\network service#IS02~hr@nomba.test")]
    [InlineData("#EI~1016#TW~2026-11-26T02:00:00Z#IS01~NOMBA\\assistant#IS02~EXCH1 microsoft system attendant/o=NOMBA/cn=EXCH1")]
    [InlineData("#EI~1000#TW~2026-11-26T02:00:00Z#IS01~NOMBA\\assistant#IS02~hr@nomba.test")]
    public void ServiceCallerSystemAttendantAndOtherEventsAreNoChange(string line)
    {
        Assert.Empty(Changes(line));
    }

    // A 1009 event whose caller and mailbox were both looked up before (the caches): the owner's SID in the caller's
    // SID history makes them one account; any other owner is a non-owner access.
    [Fact]
    public void Event1009FromTheCachesIsNoChangeWhenTheOwnerIsInTheCallersSidHistory()
    {
        byte[] caller = { 1, 5, 0, 9 }, owner = { 1, 5, 0, 1 }, other = { 1, 5, 0, 2 };
        ServiceStarter.CallerSidCache["NOMBA\\migrated"] = caller;
        ServiceStarter.SidHistoryMap[caller] = new List<byte[]> { owner };
        foreach (var (label, sid) in new[] { ("/o=NOMBA/cn=ceo", owner), ("/o=NOMBA/cn=hr", other) })
        {
            var entry = new DirectoryCacheEntry(label);
            entry.SetResolved(true);
            entry.SetSid(sid);
            entry.SetResolvedName(label.Substring(12) + "@nomba.test");
            ServiceStarter.MailboxOwnerCache[label] = entry;
        }

        Assert.Empty(Changes("#EI~1009#TW~2026-11-26T02:00:00Z#IS01~NOMBA\\migrated#IS02~/o=NOMBA/cn=ceo"));
        Assert.Equal("hr@nomba.test", Assert.Single(Changes("#EI~1009#TW~2026-11-26T02:00:00Z#IS01~NOMBA\\migrated#IS02~/o=NOMBA/cn=hr")).GetServerName());
    }

    [Theory]
    [InlineData("LogonUser=NOMBA\\svc-backup")]
    [InlineData("MailboxOwner=DiscoverySearchMailbox{D919BA05-46A6-415f-80AD-7E09334BB852}@nomba.test")]
    [InlineData("#EI~1016#TW~2026-11-25T14:19:30Z#IS01~NOMBA\\svc-backup#IS02~hr@nomba.test")]
    [InlineData("#EI~1016#TW~2026-11-25T14:19:30Z#IS01~NOMBA\\auditor#IS02~SystemMailbox{1f05a927}@nomba.test")]
    public void ExcludedUserOrMailboxIsNoChange(string fields)
    {
        Assert.Empty(Changes(fields.StartsWith("#") ? fields : Line(fields)));
    }

    [Theory]
    [InlineData("Operation=MessageBind|ItemType=Email|ItemSubject=Q4 board minutes|Identity=" + Ceo + "/2")]
    [InlineData(Event1016)]
    public void SameRecordTwiceIsOneChange(string fields)
    {
        string line = fields.StartsWith("#") ? fields : Line(fields);

        Assert.Single(Changes(line));
        Assert.Empty(Changes(line));
        Assert.Single(Changes(line.Replace("2026-11-23", "2026-11-24")));
    }

    private static Dictionary<string, IDictionary<string, string>> LastRecord(string mailbox, string time, int counter) =>
        new Dictionary<string, IDictionary<string, string>>
        {
            [mailbox] = new Dictionary<string, string> { [ResultSink.TimestampKey] = time, [ResultSink.RecordKey] = mailbox + "/" + counter },
        };

    [Theory]
    [InlineData(Ceo, "2026-11-23T08:00:00Z", 9, false)]
    [InlineData(Ceo, "2026-11-24T08:00:00Z", 5, false)]
    [InlineData(Ceo, "2026-11-23T08:12:41Z", 4, false)]
    [InlineData(Ceo, "2026-11-23T08:12:41Z", 6, true)]
    [InlineData(Ceo, "2026-11-24T08:00:00Z", 7, true)]
    [InlineData(Hr, "2026-11-20T08:00:00Z", 1, true)]
    public void RecordsSeenOnTheLastRunAreDropped(string mailbox, string time, int counter, bool kept)
    {
        var sink = new ResultSink();
        sink.Add(LastRecord(Ceo, "2026-11-23T08:12:41.0000000Z", 5));
        sink.Add(LastRecord(Ceo, "2026-11-22T08:00:00.0000000Z", 3));
        var record = new ChangeEvent(Line($"MailboxGuid={mailbox}|Time={time}|Identity={mailbox}/{counter}"), Source, false, null);

        var result = new AuditRecord[] { record }.FilterAuditEvents(CacheBuilder.BuildEntries(sink), new IdentityParser());

        Assert.Equal(kept, result.Contains(record));
    }

    [Fact]
    public void LastRecordOfANewMailboxWithAnUnreadableTimeIsSkipped()
    {
        var sink = new ResultSink();
        sink.Add(LastRecord(Ceo, "not a time", 5));
        var record = new ChangeEvent(Line($"MailboxGuid={Ceo}|Time=2026-11-23T08:00:00Z|Identity={Ceo}/4"), Source, false, null);

        Assert.Contains(record, new AuditRecord[] { record }.FilterAuditEvents(CacheBuilder.BuildEntries(sink), new IdentityParser()));
    }
}
