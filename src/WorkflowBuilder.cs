/*
 * Assembles the audit workflow for one scope. If the license check fails, it returns only a
 * summary-report workflow. Otherwise it builds a composite, adding in order an audit work item,
 * then a streaming workflow that feeds provider output to upload, optional report and storage
 * handlers, then one upload-only workflow per file listed in the staging folder, and lastly a
 * health-report step. The audit work item and the provider share one ResultSink, and the shared
 * AuditContext collects the entries that the health step reports.
 */
using System;
using System.Diagnostics;
using System.IO;
using Ellavan.Auditing.Workflow;
using Ellavan.AuditCoreHelpers;
using Ellavan.AuditCoreHelpers.ConfigServerHelpers;
using Ellavan.Common.Services;
using Ellavan.ADA.Powershell.Helper.MailboxAuditLog.IdentityParser;
using Ellavan.Common.Services.IO;
using NOMBA;
using NOMBA.DataModel;

internal sealed class WorkflowBuilder
{
    private readonly LogGeneration _logGeneration;
    private readonly AuditContext _context;
    private readonly AppSettings _settings;
    public WorkflowBuilder(LogGeneration logGeneration, AppSettings settings, AuditContext context)
    {
        _logGeneration = logGeneration;
        _context = context;
        _settings = settings;
    }
    public IWorkflow BuildWorkflow()
    {
        // When the license check for the user settings Id fails, no folders are created and no
        // upload handlers are built; only the summary report item is wrapped.
        if (!new Ellavan.AuditCoreHelpers.LicenseHelper.LicenseVerifier().CheckLicense(_settings.GetUserSettings().Id))
        {
            return
                new Ellavan.Auditing.Workflow.Workflow(
                    new SummaryReportWorkItem(_settings.GetUserSettings()), true);
        }
        var compositeWorkflow = new CompositeWorkflow();
        var resultSink = new ResultSink();
        compositeWorkflow.AddWorkflow(new Ellavan.Auditing.Workflow.Workflow(new AuditWorkItem(_settings, _context, resultSink), true));
        var exceptionHandler = new ScopeWorkflowErrorHandler(
            _context, _settings.GetScopeSettings().Name);
        // The time is read once, so the streaming file path and the subscription log path are both
        // derived from the same moment.
        var checkUtcTime = DateTime.UtcNow;
        var auditArchivePath = new ArchivePaths(_settings.GetCommonSettings().AuditArchive.ShortTermArchivePath);
        // The path is the staging folder, then ".Logs", then the scope Id in "D" format, so each
        // scope stages into its own folder.
        var streamingFolderPath = Path.Combine(Path.Combine(auditArchivePath.GetStagingFolder(), ".Logs"), _settings.GetScopeSettings().Id.ToString("D"));
        // The folder must exist before the file repository is built over it and before a file path
        // inside it is used.
        if (!Directory.Exists(streamingFolderPath))
        {
            Directory.CreateDirectory(streamingFolderPath);
        }
        var fileRepository = new DirectoryFileRepository(streamingFolderPath, ResourceStrings.GetString(884598701));
        var streamingFilePath = fileRepository.CreateFilePath(checkUtcTime);
        Trace.TraceInformation("Started workflow building. File {0} will be used for initial storage", streamingFilePath);
        // This is the only builder given a data provider. Its output buffers in the new streaming
        // file, and failures go to the scope's error handler.
        var streamingWorkflowBuilder = new BinaryBufferedWorkflowBuilder<Change>(
                streamingFilePath, ProviderFor(resultSink), exceptionHandler);
        // Handlers are added in the order upload, report (only with notifications enabled), then
        // storage.
        streamingWorkflowBuilder.Handlers.Add(UploadHandlerFor(streamingFilePath));
        if (_settings.GetUserSettings().GetNotificationsEnabled())
        {
            streamingWorkflowBuilder.Handlers.Add(ReportHandlerFor(streamingFilePath));
        }

        // This resolves to root/<scope Id>/SubscribedLogs, keyed by the scope Id rather than the
        // user ContainerId.
        var subscriptionLogFolderPath = auditArchivePath.GetSubscribedLogsFolder(_settings.GetScopeSettings().Id);
        if (!Directory.Exists(subscriptionLogFolderPath))
        {
            Directory.CreateDirectory(subscriptionLogFolderPath);
        }
        var logFilePathBuilder = new SafeFileRepositoryManager(subscriptionLogFolderPath);
        var subscriptionLogFilePath = logFilePathBuilder.CreateFilePath(checkUtcTime);
        streamingWorkflowBuilder.Handlers.Add(StorageHandlerFor(subscriptionLogFilePath));
        compositeWorkflow.AddWorkflow(streamingWorkflowBuilder.CreateWorkflow());

        // The context entries are sorted in place, then each error is sent to HealthLog as an
        // error and each other entry as a warning, tagged with the scope name. The step is added
        // last to the composite.
        var healthReportWorkItem = new ActionWorkItem(
            () =>
            {
                _context.GetEntries().Sort();
                foreach (var item in _context.GetEntries())
                {
                    if (item.IsError())
                    {
                        HealthLog.ReportError(item.ToString(), _settings.GetScopeSettings().Name);
                    }
                    else
                    {
                        HealthLog.ReportWarning(item.ToString(), _settings.GetScopeSettings().Name);
                    }
                }
            }, null);
        // Each file path returned here gets its own buffered builder. That builder is constructed
        // from only the path and the shared error handler, with no provider, and carries a single
        // upload handler.
        var storageFilePaths = fileRepository.GetFiles();
        foreach (var storageFilePath in storageFilePaths)
        {
            var storageWorkflowBuilder =
                new BinaryBufferedWorkflowBuilder<Change>(
                    storageFilePath, exceptionHandler);

            storageWorkflowBuilder.Handlers.Add(UploadHandlerFor(storageFilePath));
            compositeWorkflow.AddWorkflow(storageWorkflowBuilder.CreateWorkflow());
        }
        compositeWorkflow.AddWorkflow(new Ellavan.Auditing.Workflow.Workflow(healthReportWorkItem, true));
        return compositeWorkflow;
    }
    /// <summary>
    /// The provider receives the same ResultSink that was passed to AuditWorkItem, together with
    /// the shared context and a new IdentityParser.
    /// </summary>
    private IAuditDataProvider<Change> ProviderFor(ResultSink resultSink)
    {
        Trace.TraceInformation("Creating the provider that will produce audit records");
        var identityParser = new IdentityParser();
        IAuditDataProvider<Change> provider = new MailboxAuditDataProvider(_logGeneration, _context, _settings, resultSink, identityParser);
        return provider;
    }
    private AuditDataHandler<Change> HandlerFor(string fileName)
    {
        var handlerName = "Console Output handler for " + Path.GetFileNameWithoutExtension(fileName);
        AuditDataHandler<Change> handler = new ChangeSummaryHandler(_settings, _context);
        handler.Name = handlerName;
        return handler;
    }
    private AuditDataHandler<Change> ReportHandlerFor(string fileName)
    {
        var handlerName = "Report Handler for " + Path.GetFileNameWithoutExtension(fileName);
        var auditArchivePath = new ArchivePaths(_settings.GetCommonSettings().AuditArchive.ShortTermArchivePath);
        var shortTermArchivePath = auditArchivePath.GetShortTermArchiveFolder(_settings.GetUserSettings().ContainerId);
        AuditDataHandler<Change> handler = new ChangeSummaryHandler(_settings, _context) { Name = handlerName };
        return handler;
    }
    /// <summary>
    /// Each received Change is written with BinarySerializer into fileName. The method is static
    /// because it reads no instance state.
    /// </summary>
    private static AuditDataHandler<Change> StorageHandlerFor(string fileName)
    {
        var msg =
            @"Storage Handler for {0} will store all received audit records in that file to be processed and dispatched to target applications";
        Trace.TraceInformation(msg, fileName);
        AuditDataHandler<NOMBA.DataModel.Change> handler =
            new AuditDataStorageHandler<NOMBA.DataModel.Change>(fileName,
            new BinarySerializer<NOMBA.DataModel.Change>())
            {
                Name = $@"Change file storage for {Path.GetFileNameWithoutExtension(fileName)}",
            };
        return handler;
    }
    /// <summary>
    /// Each call builds a fresh session and loads upload settings for that session's audit system.
    /// It wraps the uploader in a TimeoutExecutor that asks AttemptTimeoutService for each
    /// attempt's timeout. It runs once for the streaming file and once per listed staged file.
    /// </summary>
    private AuditDataHandler<Change> UploadHandlerFor(string fileName)
    {
        var handlerName =
            "AuditCore Change Data provider. All audit data from " +
            Path.GetFileNameWithoutExtension(fileName);
        var session = CreateInitialSession();
        var uploadSettings = UploadSettingsFrom(session.AuditSystem);
        var timeoutService = new AttemptTimeoutService(uploadSettings.TimeoutSettings);
        var converter = new ChangeNodeConverter(AppSettings.Version());
        var uploader = new AuditCoreChangesUploader<Change>(converter, uploadSettings.BatchSize,
            executor: new TimeoutExecutor(timeoutService.GetAttemptTimeout));
        var handler = new AuditCoreAuditDataHandler<Change>(session, uploader);
        handler.Name = handlerName;
        return handler;
    }
    /// <summary>
    /// The retry count, retry delay, delay multiplier and batch size are copied from the meta
    /// configuration for the given audit system into new settings.
    /// </summary>
    private static AuditArchiveUploadSettings UploadSettingsFrom(Guid auditSystemId)
    {
        var metaConfig = new MetaConfigurationLoader(auditSystemId);
        var settings = new AuditArchiveUploadSettings();
        settings.TimeoutSettings.AuditCoreCopyRetryCount = metaConfig.AuditCoreCopyRetryCount;
        settings.TimeoutSettings.AuditCoreCopyRetryDelayMilliseconds = metaConfig.AuditCoreCopyRetryDelayMilliseconds;
        settings.TimeoutSettings.AuditCoreCopyRetryDelayMultiplier = metaConfig.AuditCoreCopyRetryDelayMultiplier;
        settings.BatchSize = metaConfig.ActivityRecordUploadBatchSize;
        return settings;
    }
    /// <summary>
    /// The audit system and the managed object come from the user settings, and the audited item's
    /// type and value come from the scope settings.
    /// </summary>
    private Session CreateInitialSession() =>
        new Session
        {
            AuditSystem = _settings.GetUserSettings().Id,
            ManagedObjectName = _settings.GetUserSettings().ContainerName,
            ManagedObject = _settings.GetUserSettings().ContainerId,
            ProductId = AppSettings.Version(),
            AuditItemType = _settings.GetScopeSettings().Type,
            AuditItemValue = _settings.GetScopeSettings().Name,
        };
}
