using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Xml.Linq;
using Ellavan.AuditCoreHelpers.ConfigurationDataModel;
using Ellavan.Auditing.Workflow;
using NOMBA.DataModel;

// The container run: from its real start the licence stand-in refuses; behind the licence, the scope processes and
// the summary report as ContainerWorkflowRunner joins them past the check of ContainerWorkflowExecutionManager.Execute.
public class ContainerRunTests
{
    private static readonly Guid SecondScopeId = Guid.Parse("33333333-3333-3333-3333-333333333333");

    private sealed class NoCancellation : ICancellationToken
    {
        public bool IsCancellationRequested => false;
    }

    [Fact]
    public void LicenceRefusedEndsInTheExpiredAlertAndHealthError()
    {
        var host = new StandInHost();

        new ContainerWorkflowRunner(StandInHost.ContainerId, TimeSpan.FromMinutes(5)).Execute();

        Assert.Contains("Summary Alert", host.ReadAll(host.Mail, "*.eml"));
        Assert.Contains("GeneralError\tSample container |  | " + AuditPaths.GetLicenseExpiredMessage(), File.ReadAllText(host.HealthLog));
    }

    [Fact]
    public void ContainerRunStartsEachScopeAndMailsOneSummaryOfTheStoredChanges()
    {
        var host = new StandInHost(root => root.Descendants("Scope").Single().AddAfterSelf(new XElement("Scope",
            new XAttribute("Id", SecondScopeId), new XAttribute("Name", "second.test"), new XAttribute("Type", "Domain"), new XAttribute("Enabled", "true"),
            new XElement("Account", new XAttribute("UserName", "NOMBA\\auditor"), new XAttribute("Password", "secret")))));
        var archive = new ArchivePaths(host.Archive);
        DateTime time = new DateTime(2026, 11, 24, 9, 0, 0, DateTimeKind.Utc);
        string first = Store(archive.GetSubscribedLogsFolder(StandInHost.ScopeId), Change("NOMBA\\assistant", "ceo@nomba.test", time), Change("NOMBA\\intern", "hr@nomba.test", time.AddHours(1)));
        string second = Store(archive.GetSubscribedLogsFolder(SecondScopeId), Change("NOMBA\\assistant", "ceo@nomba.test", time.AddMinutes(10)), Change("NOMBA\\auditor", "hr@nomba.test", time.AddHours(2)));
        var runner = new ContainerWorkflowRunner(StandInHost.ContainerId, TimeSpan.FromMinutes(5));
        object Join(string name, object argument) => typeof(ContainerWorkflowRunner).GetMethod(name, BindingFlags.NonPublic | BindingFlags.Instance).Invoke(runner, new[] { argument });
        Assembly.SetEntryAssembly(typeof(ContainerWorkflowRunner).Assembly);

        var results = runner.CommonContainerConfiguration.ScopeCommonSettings
            .Select(scope => new ScopeItemWorkflowExecutionResult(scope, ((WorkflowComponent)Join("CreateWorkflowComponent", scope)).Run(new NoCancellation()))).ToList();
        Join("OnComponentsExecuted", results);

        Assert.Equal(new[] { WorkflowComponentStatus.Success, WorkflowComponentStatus.Success }, results.Select(result => result.Status));
        string[] mails = host.Files(host.Mail, "*.eml").Select(File.ReadAllText).ToArray();
        Assert.Equal(2, mails.Count(mail => mail.Contains("Summary Alert")));
        string summary = Assert.Single(mails, mail => !mail.Contains("Summary Alert"));
        Assert.Contains("Changes: 3", summary);
        Assert.Contains("NOMBA\\auditor", summary);
        Assert.False(File.Exists(first) || File.Exists(second));
    }

    [Fact]
    public void ScopeProcessReturnsItsStatusThroughAnArchivePathWithASpace()
    {
        new StandInHost(root => root.Descendants("AuditArchive").Single().Attribute("ShortTermArchivePath").Value += " 2");
        var runner = new ContainerWorkflowRunner(StandInHost.ContainerId, TimeSpan.FromMinutes(5));
        Assembly.SetEntryAssembly(typeof(ContainerWorkflowRunner).Assembly);
        var component = (WorkflowComponent)typeof(ContainerWorkflowRunner).GetMethod("CreateWorkflowComponent", BindingFlags.NonPublic | BindingFlags.Instance)
            .Invoke(runner, new object[] { runner.CommonContainerConfiguration.ScopeCommonSettings.Single() });

        Assert.Equal(WorkflowComponentStatus.Success, component.Run(new NoCancellation()).Status);
    }

    private static Change Change(string user, string mailbox, DateTime time)
    {
        var change = new Change();
        change.SetAction(ActionType.Read);
        change.SetChangeType(EllaVanLib.NOMBA.ChangeType.ReadContent);
        change.SetObjectType("Folder");
        change.SetObjectName("\\Inbox\\..\\");
        change.SetServerName(mailbox);
        change.SetComment("nomba.test");
        change.SetChangeId(Guid.NewGuid());
        change.GetSubjectInfo().SetInitiator(user);
        change.GetSubjectInfo().SetOriginatingServer("exch1.nomba.test");
        change.GetSubjectInfo().SetTimestamp(time);
        return change;
    }

    private static string Store(string folder, params Change[] changes)
    {
        Directory.CreateDirectory(folder);
        string path = new SafeFileRepositoryManager(folder).CreateFilePath(DateTime.UtcNow);
        var serializer = new BinarySerializer<Change>();
        using (var stream = File.Create(path))
        {
            Array.ForEach(changes, change => serializer.Serialize(stream, change));
        }
        return path;
    }
}
