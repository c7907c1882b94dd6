using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using NOMBA.DataModel;
using Ellavan.AuditCore;
using Ellavan.Auditing.Workflow;
using Ellavan.AuditCoreHelpers.ConfigurationDataModel;
using Ellavan.Common.Reporting.MailNotification;
using Ellavan.Common.Reporting.MailNotification.Common;
using Ellavan.Common.Services.IO;
using Ellavan.Common.Services.Time;

public sealed class AuditWorkflowFactory
{
    private readonly CommonContainerConfiguration m_settings;
    private readonly AuditMailSettings m_netAppConnectionSettingsStorage;
    private readonly ArchivePaths m_auditArchiveFileControl;
    private readonly CollectionState m_collectionState;

    public AuditWorkflowFactory(CommonContainerConfiguration settings, CollectionState collectionState)
    {
        m_settings = settings;
        m_collectionState = collectionState;
        m_auditArchiveFileControl = new ArchivePaths(m_settings.CommonSettings.AuditArchive.ShortTermArchivePath);
        m_netAppConnectionSettingsStorage = new AuditMailSettings();
        var configLoader = new AuditSystemConfigLoader(m_settings.Id, Ellavan.AuditCoreHelpers.ConfigServerHelpers.ConfigServerFactory.GetInstance());
        configLoader.ApplyConfiguration(m_netAppConnectionSettingsStorage);
    }

    public IWorkflow CreateWorkflow()
    {
        return CreateWorkflow(CollectDumps);
    }

    protected IEnumerable<DumpInfo> CollectDumps()
    {
        var result = new List<DumpInfo>();
        Trace.TraceInformation("Reading in bulk mode...");
        foreach (var item in m_settings.ScopeCommonSettings)
        {
            var dataPath = m_auditArchiveFileControl.GetWorkingFolder(item.Id);
            var repository = new SafeFileRepositoryManager(dataPath);
            var files = repository.GetFiles();
            foreach (var f in files)
                Trace.TraceInformation(f);

            files.ToList().ForEach(f => result.Add(new DumpInfo { DumpPath = f, ItemSettings = item }));
        }
        return result;
    }

    internal IWorkflow CreateWorkflow(Func<IEnumerable<DumpInfo>> dataProvider)
    {
        Trace.TraceInformation("Building workflow...");
        DateTime now = DateTime.UtcNow;
        CompositeWorkflow compositeWorkflow = new CompositeWorkflow();
        var bufferDirectoryPath = m_auditArchiveFileControl.GetNestedFolder(m_settings.Id);
        DirectoryFileRepository buffer = new DirectoryFileRepository(bufferDirectoryPath, ResourceStrings.GetString(884590103));
        var bufferContextPathCreator = new BufferContextPathCreator(bufferDirectoryPath);
        Workflow cleanerWorkflow = CreateCleanerWorkflow(buffer, bufferContextPathCreator, ResourceStrings.GetString(884590119));
        compositeWorkflow.AddWorkflow(cleanerWorkflow);
        string bufferPath = buffer.CreateFilePath(now);
        List<DumpInfo> list = new List<DumpInfo>();
        list.AddRange(dataProvider());
        Trace.TraceInformation("Catch dumps with parameters: date - from {0}, to {1} ;");
        list.ForEach(dump => Trace.TraceInformation(dump.DumpPath));
        var dataProviderSorted = new SortedDumpsCompletedAuditDataProvider<Change, DateTime>(list, SerializableCollectionStorageReaderFactory<Change>.CreateRetryBinaryReader, (change => change.GetSubjectInfo().GetTimestamp()), new DateTimeComparer(), new DumpInfoUpdater(), delegate(IEnumerable<DumpInfo> dumpsToDelete)
        {
            foreach (var item in dumpsToDelete)
            {
                var filepath = item.DumpPath;
                FileHelper.DeleteFileSafe(filepath);
            }
        }, null);
        BinaryBufferedWorkflowBuilder<Change> binaryBufferedWorkflowBuilder = new BinaryBufferedWorkflowBuilder<Change>(bufferPath, bufferContextPathCreator, dataProviderSorted, new WorkflowErrorHandler());
        var localCommonSettingsPath = m_auditArchiveFileControl.GetContainerSubfolder(m_settings.Id);
        SummaryReportHandler configurationHandler = new SummaryReportHandler(m_netAppConnectionSettingsStorage, m_collectionState, localCommonSettingsPath);
        configurationHandler.Name = ResourceStrings.GetString(884590119);
        binaryBufferedWorkflowBuilder.Handlers.Add(configurationHandler);
        compositeWorkflow.AddWorkflow(binaryBufferedWorkflowBuilder.CreateWorkflow());
        return compositeWorkflow;
    }

    private static Workflow CreateCleanerWorkflow(DirectoryFileRepository buffer, IBufferContextPathCreator bufferContextPathCreator, string fileName)
    {
        Workflow fileCleanerWorkflow = new Workflow(true);
        IList<string> files = buffer.GetFiles();
        bool hasFilesToClean = files.Count > 0;
        if (hasFilesToClean)
        {
            Trace.TraceInformation("Preparing buffer and temporary files for workflow...");
            files.ToList().ForEach(f => Trace.TraceInformation(f));
            fileCleanerWorkflow.AddWorkItem(new ActionWorkItem(() =>
            {
                files.ToList().ForEach(FileHelper.DeleteFileSafe);
            }));
        }
        fileCleanerWorkflow.AddWorkItem(new ActionWorkItem(() =>
        {
            var path = bufferContextPathCreator.CreatePath(fileName);
            FileHelper.DeleteFileSafe(path);
        }));
        return fileCleanerWorkflow;
    }
}

internal sealed class SummaryReportHandler : AuditDataHandler<Change>
{
    private readonly AuditMailSettings _netAppConnectionSettingsStorage;
    private readonly CollectionState _CollectionState;
    private readonly string _localCommonSettingsPath;

    public SummaryReportHandler(AuditMailSettings netAppConnectionSettingsStorage, CollectionState collectionState, string localCommonSettingsPath)
    {
        _netAppConnectionSettingsStorage = netAppConnectionSettingsStorage;
        _CollectionState = collectionState;
        _localCommonSettingsPath = localCommonSettingsPath;
        Name = "Configuration handler";
    }

    override public void Process(IBookmarkBasedBatch<Change> batch)
    {
        Trace.TraceInformation("Processing configuration...");
        List<Change> changesFromDumps = new List<Change>();
        Bookmark bookmark = null;
        while (!batch.BatchReader.EndOfContext)
        {
            var item = batch.BatchReader.Read();
            bookmark = item.Bookmark;
            Change change = item.Item;
            changesFromDumps.Add(change);
        }
        Trace.TraceInformation("Completed processing configuration.");
        var shouldSkip = !_netAppConnectionSettingsStorage.GetCopyEnabled();
        if (shouldSkip)
        {
            changesFromDumps = ChangeBatchHelper.FilterDuplicates(changesFromDumps, 1800);
            ChangeBatchHelper.MarkAsRead(changesFromDumps);
        }
        var recipients = _netAppConnectionSettingsStorage.SummaryReportRecipients.Where(i => i.Checked).Select(i => i.Mail);
        var subscriberLangCode = ReportBuilder.GetModeLabel(_netAppConnectionSettingsStorage);
        var reportMetaInfo = ReportBuilder.CreateReportMetaInfo(_netAppConnectionSettingsStorage);
        var xslt = _netAppConnectionSettingsStorage.GetCopyEnabled() ? XsltPack.SDDL : XsltPack.NoSDDL;
        Trace.TraceInformation("Preparing to buffer data...");
        var list = new List<IACNode>();
        try
        {
            var nodesProvider = new ChangeNodeProvider(_netAppConnectionSettingsStorage);
            using (var mailSender = new MailSender(xslt, _netAppConnectionSettingsStorage.ContainerId, _netAppConnectionSettingsStorage.Id, recipients, _localCommonSettingsPath))
            {
                mailSender.Init(reportMetaInfo, subscriberLangCode, false, _CollectionState);
                foreach (var item in changesFromDumps)
                {
                    var nodes = nodesProvider.ConvertChange(item);
                    mailSender.AddChanges(nodes);
                    list.AddRange(nodes);
                }
                mailSender.Send();
            }
        }
        catch (Exception ex)
        {
            Trace.TraceInformation("Exception in workflow handler..." + ex);
            throw new ReportingHandlerException("Report generation error." + ex.Message, ex);
        }
        finally
        {
            ReportBuilder.DisposeAndClear(list);
        }
        if (bookmark != null)
            batch.BatchReader.Commit(bookmark);
        Trace.TraceInformation("Completed processing workflow batch.");
    }
}
