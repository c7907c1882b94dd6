/*
 * Builds the audit workflow for one container as a composite of two parts. The first is a cleaner
 * that deletes leftover buffer files and a context file. The second is a buffered workflow that
 * reads dump files from every scope's subscribed-logs folder, in change-timestamp order, and
 * passes them to one summary-report handler. Mail settings are loaded once in the constructor and
 * shared with that handler, which commits the batch bookmark only after its report has been sent.
 */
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
    private readonly AuditMailSettings m_mailSettings;
    private readonly ArchivePaths m_archivePaths;
    private readonly CollectionState m_collectionState;

    /// <summary>
    /// Mail settings start empty and are filled by the configuration loader for this container id;
    /// every handler this factory builds later shares that one instance.
    /// </summary>
    public AuditWorkflowFactory(CommonContainerConfiguration settings, CollectionState collectionState)
    {
        m_settings = settings;
        m_collectionState = collectionState;
        m_archivePaths = new ArchivePaths(m_settings.CommonSettings.AuditArchive.ShortTermArchivePath);
        m_mailSettings = new AuditMailSettings();
        var configLoader = new AuditSystemConfigLoader(m_settings.Id, Ellavan.AuditCoreHelpers.ConfigServerHelpers.ConfigServerFactory.GetInstance());
        configLoader.ApplyConfiguration(m_mailSettings);
    }

    public IWorkflow CreateWorkflow()
    {
        return CreateWorkflow(CollectDumps);
    }

    /// <summary>
    /// Goes scope by scope and pairs each file found in that scope's subscribed-logs folder with
    /// the scope's settings; a scope with no files adds nothing, so the result can be empty.
    /// </summary>
    protected IEnumerable<DumpInfo> CollectDumps()
    {
        var result = new List<DumpInfo>();
        Trace.TraceInformation("Reading in bulk mode...");
        foreach (var scopeSettings in m_settings.ScopeCommonSettings)
        {
            var dataPath = m_archivePaths.GetSubscribedLogsFolder(scopeSettings.Id);
            var repository = new SafeFileRepositoryManager(dataPath);
            var files = repository.GetFiles();
            foreach (var f in files)
                Trace.TraceInformation(f);

            files.ToList().ForEach(f => result.Add(new DumpInfo { DumpPath = f, ItemSettings = scopeSettings }));
        }
        return result;
    }

    /// <summary>
    /// The provider is called once, while the workflow is being built, so the dump list is fixed at
    /// creation time and not at run time; the parameter lets a caller supply dumps other than those
    /// from CollectDumps.
    /// </summary>
    internal IWorkflow CreateWorkflow(Func<IEnumerable<DumpInfo>> dataProvider)
    {
        Trace.TraceInformation("Building workflow...");
        DateTime now = DateTime.UtcNow;
        CompositeWorkflow compositeWorkflow = new CompositeWorkflow();
        var bufferDirectoryPath = m_archivePaths.GetContainerLogsFolder(m_settings.Id);
        DirectoryFileRepository buffer = new DirectoryFileRepository(bufferDirectoryPath, ResourceStrings.GetString(884590103));
        var bufferContextPathCreator = new BufferContextPathCreator(bufferDirectoryPath);
        // The cleaner is added to the composite before the buffered workflow, and its context file
        // name is the same resource string later used as the handler's name.
        Workflow cleanerWorkflow = CreateCleanerWorkflow(buffer, bufferContextPathCreator, ResourceStrings.GetString(884590119));
        compositeWorkflow.AddWorkflow(cleanerWorkflow);
        string bufferPath = buffer.CreateFilePath(now);
        List<DumpInfo> dumps = new List<DumpInfo>();
        dumps.AddRange(dataProvider());
        Trace.TraceInformation("Catch dumps with parameters: date - from {0}, to {1} ;");
        dumps.ForEach(dump => Trace.TraceInformation(dump.DumpPath));
        // Dumps are read with a retrying binary reader and ordered by each change's subject
        // timestamp using DateTimeComparer; dumps that the provider passes to the delegate are
        // deleted from disk one at a time.
        var dataProviderSorted = new SortedDumpsCompletedAuditDataProvider<Change, DateTime>(dumps, SerializableCollectionStorageReaderFactory<Change>.CreateRetryBinaryReader, (change => change.GetSubjectInfo().GetTimestamp()), new DateTimeComparer(), new DumpInfoUpdater(), delegate(IEnumerable<DumpInfo> dumpsToDelete)
        {
            foreach (var dump in dumpsToDelete)
            {
                FileHelper.DeleteFileSafe(dump.DumpPath);
            }
        }, null);
        BinaryBufferedWorkflowBuilder<Change> binaryBufferedWorkflowBuilder = new BinaryBufferedWorkflowBuilder<Change>(bufferPath, bufferContextPathCreator, dataProviderSorted, new WorkflowErrorHandler());
        var localCommonSettingsPath = m_archivePaths.GetShortTermArchiveFolder(m_settings.Id);
        SummaryReportHandler summaryReportHandler = new SummaryReportHandler(m_mailSettings, m_collectionState, localCommonSettingsPath);
        summaryReportHandler.Name = ResourceStrings.GetString(884590119);
        binaryBufferedWorkflowBuilder.Handlers.Add(summaryReportHandler);
        compositeWorkflow.AddWorkflow(binaryBufferedWorkflowBuilder.CreateWorkflow());
        return compositeWorkflow;
    }

    private static Workflow CreateCleanerWorkflow(DirectoryFileRepository buffer, IBufferContextPathCreator bufferContextPathCreator, string fileName)
    {
        Workflow fileCleanerWorkflow = new Workflow(true);
        // The file list is taken when the workflow is built, so the delete step removes only the
        // files present at that moment.
        IList<string> files = buffer.GetFiles();
        if (files.Count > 0)
        {
            Trace.TraceInformation("Preparing buffer and temporary files for workflow...");
            files.ToList().ForEach(f => Trace.TraceInformation(f));
            fileCleanerWorkflow.AddWorkItem(new ActionWorkItem(() =>
            {
                files.ToList().ForEach(FileHelper.DeleteFileSafe);
            }));
        }
        // This step is added even when the buffer is empty, so the context file for fileName is
        // deleted in both cases.
        fileCleanerWorkflow.AddWorkItem(new ActionWorkItem(() =>
        {
            FileHelper.DeleteFileSafe(bufferContextPathCreator.CreatePath(fileName));
        }));
        return fileCleanerWorkflow;
    }
}

internal sealed class SummaryReportHandler : AuditDataHandler<Change>
{
    private readonly AuditMailSettings _mailSettings;
    private readonly CollectionState _CollectionState;
    private readonly string _localCommonSettingsPath;

    public SummaryReportHandler(AuditMailSettings mailSettings, CollectionState collectionState, string localCommonSettingsPath)
    {
        _mailSettings = mailSettings;
        _CollectionState = collectionState;
        _localCommonSettingsPath = localCommonSettingsPath;
        Name = "Configuration handler";
    }

    override public void Process(IBookmarkBasedBatch<Change> batch)
    {
        Trace.TraceInformation("Processing configuration...");
        List<Change> changesFromDumps = new List<Change>();
        Bookmark bookmark = null;
        // Reads every item until the end of the context and keeps only the last bookmark; an empty
        // batch leaves the bookmark null.
        while (!batch.BatchReader.EndOfContext)
        {
            var bookmarkedItem = batch.BatchReader.Read();
            bookmark = bookmarkedItem.Bookmark;
            changesFromDumps.Add(bookmarkedItem.Item);
        }
        Trace.TraceInformation("Completed processing configuration.");
        // Without copy mode, duplicates are filtered with the fixed argument 1800 and the
        // remaining changes are marked as read; with copy mode every change is kept, and the SDDL
        // stylesheet is chosen below.
        if (!_mailSettings.GetCopyEnabled())
        {
            changesFromDumps = ChangeBatchHelper.FilterDuplicates(changesFromDumps, 1800);
            ChangeBatchHelper.MarkAsRead(changesFromDumps);
        }
        // This query is deferred, so unchecked recipients are skipped whenever MailSender
        // enumerates it.
        var recipients = _mailSettings.SummaryReportRecipients.Where(i => i.Checked).Select(i => i.Mail);
        var modeLabel = ReportBuilder.GetModeLabel(_mailSettings);
        var reportMetaInfo = ReportBuilder.CreateReportMetaInfo(_mailSettings);
        var xslt = _mailSettings.GetCopyEnabled() ? XsltPack.SDDL : XsltPack.NoSDDL;
        Trace.TraceInformation("Preparing to buffer data...");
        var allNodes = new List<IACNode>();
        try
        {
            var nodesProvider = new ChangeNodeProvider(_mailSettings);
            // Init and Send run even when no changes were read, so an empty batch still produces a
            // report; converted nodes are also kept in allNodes so they can be disposed
            // afterwards.
            using (var mailSender = new MailSender(xslt, _mailSettings.ContainerId, _mailSettings.Id, recipients, _localCommonSettingsPath))
            {
                mailSender.Init(reportMetaInfo, modeLabel, false, _CollectionState);
                foreach (var change in changesFromDumps)
                {
                    var nodes = nodesProvider.ConvertChange(change);
                    mailSender.AddChanges(nodes);
                    allNodes.AddRange(nodes);
                }
                mailSender.Send();
            }
        }
        catch (Exception ex)
        {
            // Any failure, including one from Send, is rethrown wrapped in
            // ReportingHandlerException, which also skips the bookmark commit below and leaves the
            // batch unconfirmed.
            Trace.TraceInformation("Exception in workflow handler..." + ex);
            throw new ReportingHandlerException("Report generation error." + ex.Message, ex);
        }
        finally
        {
            // Runs on both success and failure and disposes every node converted so far.
            ReportBuilder.DisposeAndClear(allNodes);
        }
        // The commit uses the last bookmark read, which confirms the whole batch at once; when
        // there were no items, nothing is committed.
        if (bookmark != null)
            batch.BatchReader.Commit(bookmark);
        Trace.TraceInformation("Completed processing workflow batch.");
    }
}
