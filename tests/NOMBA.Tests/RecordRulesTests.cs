using System;
using System.IO;
using NOMBA;
using ChangeStage = EllaVanLib.NOMBA.ChangeStage;
using ChangeType = EllaVanLib.NOMBA.ChangeType;

// How the collected logs are read: the event-log records (ServerConfig), the mailbox audit records (ChangeEvent),
// the log index files (LogFile) and the data file names (LogFileInfo).
public class RecordRulesTests
{
    private const string Guid1 = "3f2504e0-4f89-41d3-9a0c-0305e82c3301";

    [Theory]
    [InlineData("#EI~1016#TWN~6B03F208#TW~2026-11-23T07:58:00Z#IS01~NOMBA\\assistant#IS02~ceo@nomba.test#IS03~hr@nomba.test", 1016, "ceo@nomba.test")]
    [InlineData("#EI~1029#TWN~6B03F208#TW~2026-11-23T07:58:00Z#IS01~NOMBA\\assistant#IS02~ceo@nomba.test#IS03~hr@nomba.test", 1029, "hr@nomba.test")]
    public void EventLogLineGivesEventTimeCallerAndOwner(string line, long eventId, string label)
    {
        var record = new ServerConfig(line, "exch1.nomba.test");

        Assert.Equal(eventId, record.EventId);
        Assert.Equal(new DateTime(2026, 11, 23, 7, 58, 0, DateTimeKind.Utc), record.GetTimestamp());
        Assert.Equal("NOMBA\\assistant", record.ServerName);
        Assert.Equal(label, record.Label);
        Assert.Equal("ceo@nomba.test", record.GetMailbox());
        Assert.Equal(line, record.GetIdentity());
    }

    [Theory]
    [InlineData("FolderBind", "Folder", ChangeType.ReadContent)]
    [InlineData("mailboxlogin", "MailboxItem", ChangeType.ReadPermission)]
    [InlineData("SendOnBehalf", "Email", ChangeType.Sent)]
    [InlineData("MoveToDeletedItems", "Email", ChangeType.Move)]
    [InlineData("Copy", "Email", ChangeType.FileCopied)]
    [InlineData("Create", "Email", ChangeType.Added)]
    [InlineData("Create", "Folder", ChangeType.FolderCreated)]
    [InlineData("RemoveFolderPermissions", "Folder", ChangeType.ModifiedPermissions)]
    [InlineData("Frobnicate", "Email", ChangeType.Modified)]
    public void OperationGivesChangeType(string operation, string itemType, ChangeType expected)
    {
        var record = new ChangeEvent($"Kind=Change\tOperation={operation}\tItemType={itemType}\tMailboxGuid={Guid1}", "exch1.nomba.test", false, null);

        Assert.Equal(expected, record.GetChangeType());
    }

    [Fact]
    public void AuditLineGivesUtcTimeIdentityMailboxAndOriginatingServer()
    {
        string line = $"Kind=Change\tOperation=MessageBind\tItemType=Email\tMailboxGuid={Guid1}\tMailboxOwner=ceo@nomba.test\tLogonUser=NOMBA\\assistant\t" +
                      $"LogonType=Delegate\tFolderPath=\\Inbox\tOriginatingServer=EXCH1 (15.1.2507.6)\tTime=2026-11-23T09:12:41+01:00\tIdentity={Guid1}/2";
        var record = new ChangeEvent(line, "exch1.nomba.test", false, null);

        Assert.Equal(new DateTime(2026, 11, 23, 8, 12, 41), record.GetTimestamp());
        Assert.Equal(DateTimeKind.Utc, record.GetTimestamp().Kind);
        Assert.Equal(Guid1 + "/2", record.GetIdentity());
        Assert.Equal(Guid1, record.GetMailbox());
        Assert.Equal("EXCH1 (15.1.2507.6)", record.GetOriginatingServer());
    }

    [Theory]
    [InlineData("Kind=Change\tLogonType=Delegate", ChangeStage.Change, true)]
    [InlineData("Kind=Change\tLogonType=owner", ChangeStage.Change, false)]
    [InlineData("Kind=Message\tMessage=Search finished", ChangeStage.Message, null)]
    public void KindGivesStageAndLogonTypeTellsNonOwnerAccess(string fields, ChangeStage stage, bool? nonOwner)
    {
        var record = new ChangeEvent($"Operation=MessageBind\tMailboxGuid={Guid1}\t{fields}", "exch1.nomba.test", false, null);

        Assert.Equal(stage, record.GetStage());
        Assert.Equal(nonOwner, record.GetLogon()?.IsNonOwner());
    }

    private const string Data1 = "exch1.nomba.test_MailboxAuditLog_00000005_6B03F208_00000007_6B03F300.log";
    private const string Latest = "exch1.nomba.test_MailboxAuditLog_00000009_6B03F208_0000000B_6B0EBDD7.log";
    private const string Data2 = "exch1.nomba.test_MailboxAuditLog_00000002_6B03F208_00000003_6B03F250.log.events";

    private static string WriteIndex(params string[] lines)
    {
        string folder = Directory.CreateTempSubdirectory("nomba-test-index-").FullName;
        string path = Path.Combine(folder, "exch1.nomba.test.idx");
        File.WriteAllLines(path, lines);
        return path;
    }

    [Theory]
    [InlineData(true)]
    [InlineData(false)]
    public void IndexListsItsDataFilesKeepsTheLatestSummaryAndTellsClosed(bool closed)
    {
        string index = WriteIndex(Data1, "* " + Latest, "", Data2, closed ? "[CLOSED]" : "");

        LogFile log = LogFile.ReadLogFile(index, LogGeneration.Simple);

        string folder = Path.GetDirectoryName(index);
        Assert.Equal(new[] { Path.Combine(folder, Data1), Path.Combine(folder, Data2) }, log.GetRelatedPaths());
        Assert.Equal(closed, log.GetIsClosed());
        Assert.Equal((9u, 0xBu, DateTime.UnixEpoch.AddSeconds(0x6B0EBDD7)), (log.GetSummary().GetSize(), log.GetSummary().GetTokenIndex(), log.GetSummary().GetTimestamp()));
    }

    [Fact]
    public void IndexLineThatIsNoLogNameThrows()
    {
        string index = WriteIndex(Data1, "Collecting the mailbox audit records from exch1.nomba.test failed.", "[CLOSED]");

        Assert.ThrowsAny<Exception>(() => LogFile.ReadLogFile(index, LogGeneration.Simple));
    }

    [Theory]
    [InlineData("/archive/exch1.nomba.test/exch1.nomba.test_MailboxAuditLog_00000005_6B0E93A7_00000007_6B0EBDD7.log", "exch1.nomba.test", 5u, 0x6B0E93A7u, 7u, 0x6B0EBDD7u)]
    [InlineData("exch2_EventLog_0000000a_6B03F208_0000000C_6B06EE72.log.events", "exch2", 10u, 0x6B03F208u, 12u, 0x6B06EE72u)]
    [InlineData("exch1.nomba.test_00000001_6B03F208_00000002_6B03F209.log", "exch1.nomba.test", 1u, 0x6B03F208u, 2u, 0x6B03F209u)]
    public void LogFileNameGivesHostIdsAndTimes(string name, string host, uint firstId, uint firstSeconds, uint lastId, uint lastSeconds)
    {
        Assert.True(LogFileInfo.TryParse(name, LogGeneration.Hooked, false, out LogFileInfo info));

        Assert.Equal(host, info.GetSource());
        Assert.Equal((firstId, DateTime.UnixEpoch.AddSeconds(firstSeconds)), (info.GetFirstId(), info.GetStartTime()));
        Assert.Equal((lastId, DateTime.UnixEpoch.AddSeconds(lastSeconds)), (info.GetLastId(), info.GetEndTime()));
    }

    [Theory]
    [InlineData("exch1.nomba.test.idx")]
    [InlineData("exch1.nomba.test_MailboxAuditLog_0000005_6B0E93A7_00000007_6B0EBDD7.log")]
    [InlineData("exch1_nomba_MailboxAuditLog_00000005_6B0E93A7_00000007_6B0EBDD7.log")]
    [InlineData("Collecting the mailbox audit records from exch1.nomba.test failed.log")]
    public void NameThatIsNoLogFileIsRefused(string name)
    {
        Assert.False(LogFileInfo.TryParse(name, LogGeneration.Hooked, false, out LogFileInfo info));
        Assert.Null(info);
    }
}
