using System;
using System.IO;
using System.Linq;
using System.Reflection;
using Ellavan.Auditing.Workflow;
using Ellavan.Common.Services.IO;
using NOMBA;
using NOMBA.DataModel;

// The scope run behind the licence: the work item, provider and handlers joined as WorkflowBuilder.BuildWorkflow
// joins them past its licence check (which the stand-in always refuses); and from the real start, where the refused licence ends the run. Needs the LDAP stand-in (stubs/ldap/start-slapd.sh).
public class ScopeRunTests
{
    internal static AuditContext RunScope(StandInHost host)
    {
        AppSettings settings = ScopeSettingsBuilder.ApplyScopeSettings(StandInHost.ContainerId, StandInHost.ScopeId);
        var context = new AuditContext(settings);
        var builder = new WorkflowBuilder(LogGeneration.Simple, settings, context);
        T Join<T>(string name, object argument) => (T)typeof(WorkflowBuilder).GetMethod(name, BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.Static).Invoke(builder, new[] { argument });
        var sink = new ResultSink();
        var workflow = new CompositeWorkflow();
        workflow.AddWorkflow(new Workflow(new AuditWorkItem(settings, context, sink), true));
        var archive = new ArchivePaths(host.Archive);
        string streamingFolder = Path.Combine(archive.GetStagingFolder(), ".Logs", StandInHost.ScopeId.ToString("D"));
        Directory.CreateDirectory(streamingFolder);
        string streamingFile = new DirectoryFileRepository(streamingFolder, ".stream").CreateFilePath(DateTime.UtcNow);
        var streaming = new BinaryBufferedWorkflowBuilder<Change>(streamingFile, Join<IAuditDataProvider<Change>>("ProviderFor", sink), new ScopeWorkflowErrorHandler(context, settings.GetScopeSettings().Name));
        streaming.Handlers.Add(Join<AuditDataHandler<Change>>("UploadHandlerFor", streamingFile));
        streaming.Handlers.Add(Join<AuditDataHandler<Change>>("ReportHandlerFor", streamingFile));
        Directory.CreateDirectory(archive.GetSubscribedLogsFolder(StandInHost.ScopeId));
        streaming.Handlers.Add(Join<AuditDataHandler<Change>>("StorageHandlerFor", new SafeFileRepositoryManager(archive.GetSubscribedLogsFolder(StandInHost.ScopeId)).CreateFilePath(DateTime.UtcNow)));
        workflow.AddWorkflow(streaming.CreateWorkflow());
        workflow.AddWorkflow(new Workflow(new ActionWorkItem(() =>
        {
            context.GetEntries().Sort();
            foreach (var entry in context.GetEntries())
            {
                if (entry.IsError())
                {
                    HealthLog.ReportError(entry.ToString(), settings.GetScopeSettings().Name);
                }
                else
                {
                    HealthLog.ReportWarning(entry.ToString(), settings.GetScopeSettings().Name);
                }
            }
        }), true));
        workflow.Run();
        return context;
    }

    [Fact]
    public void ScopeRunCollectsUploadsStoresAndMailsTheChangesOfTheReachableServer()
    {
        var host = new StandInHost();
        AuditContext context = RunScope(host);

        Assert.Contains(context.GetEntries(), entry => entry.IsError() && entry.ToString().Contains("exch2.nomba.test"));
        Assert.Contains("exch2.nomba.test", File.ReadAllText(host.HealthLog));
        string uploaded = host.ReadAll(host.AuditCore);
        Assert.Contains("board@nomba.test", uploaded);
        Assert.Contains("NOMBA\\assistant", uploaded);
        Assert.DoesNotContain("svc-backup", uploaded);
        Assert.DoesNotContain("DiscoverySearchMailbox", uploaded);
        Assert.DoesNotContain("NOMBA\\ceo", uploaded);
        string stored = Assert.Single(host.Files(new ArchivePaths(host.Archive).GetSubscribedLogsFolder(StandInHost.ScopeId)));
        Assert.True(new FileInfo(stored).Length > 0);
        Assert.Contains("board@nomba.test", host.ReadAll(host.Mail));

        int uploads = host.Files(host.AuditCore).Length;
        RunScope(host);
        Assert.Equal(uploads, host.Files(host.AuditCore).Length);
    }

    [Fact]
    public void RefusedLicenceStopsTheScopeRunEvenWhenNombaIsDisabled()
    {
        var host = new StandInHost(root => root.Descendants("NOMBA").Single().SetAttributeValue("Enabled", "false"));

        new ContainerScopeJob(StandInHost.ContainerId, StandInHost.ScopeId, Path.Combine(host.Root, "status.txt")).Run();

        Assert.Empty(host.Files(host.AuditCore));
        Assert.Empty(host.Files(new ArchivePaths(host.Archive).GetSubscribedLogsFolder(StandInHost.ScopeId)));
        Assert.Contains("Summary Alert", Assert.Single(host.Files(host.Mail, "*.eml").Select(File.ReadAllText)));
    }
}
