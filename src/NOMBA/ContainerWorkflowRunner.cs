using Ellavan.AuditCore;
using Ellavan.AuditCoreHelpers.ConfigServerHelpers;
using Ellavan.AuditCoreHelpers.ConfigurationDataModel;
using Ellavan.AuditCoreHelpers.LicenseHelper;
using Ellavan.Auditing.Workflow;
using Ellavan.Common.Reporting.MailNotification.Common;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;

public sealed class ContainerWorkflowRunner : ContainerWorkflowExecutionManager
{
    /// <summary>
    /// GetStoragePath runs before the base constructor, loading the container configuration and
    /// creating the storage folder.
    /// </summary>
    public ContainerWorkflowRunner(Guid containerId, TimeSpan timeout) : base(containerId, AuditMailSettings.DefaultSettingsId, ResourceStrings.GetString(884604568), GetStoragePath(containerId), timeout)
    {
        scopeTimeout = timeout;

        // This runs after the base constructor, so its configuration is available. The container's
        // common settings are applied to the accumulated settings.
        CommonContainerConfiguration commonContainerConfiguration = base.CommonContainerConfiguration;
        CommonSettingsUpdater settingsUpdater = new CommonSettingsUpdater(ConfigServerFactory.GetInstance(), AuditMailSettings.DefaultSettingsId);
        CommonSettingsUpdaterAccumulated accumulatedSettingsUpdater = new CommonSettingsUpdaterAccumulated(new Guid(AuditPaths.GetAccumulatedSettingsId()), settingsUpdater);
        accumulatedSettingsUpdater.UpdateCommonSettings(commonContainerConfiguration.CommonSettings);
    }

    /// <summary>
    /// The summary report is processed before the expiry error is logged. Trial licenses get a
    /// separate message.
    /// </summary>
    protected override void OnLicenseExpired()
    {
        SummaryReportWorkItem summaryItem = new SummaryReportWorkItem(CommonContainerConfiguration.AuditSystemSettings);
        summaryItem.Process();

        LicenseManager lic = new LicenseManager(CommonContainerConfiguration.AuditSystemSettings.Id);
        HealthLog.ReportError(lic.Trial ? AuditPaths.GetTrialExpiredMessage() : AuditPaths.GetLicenseExpiredMessage(), string.Empty);
    }
    protected override WorkflowComponent CreateWorkflowComponent(ScopeCommonSettings scopeSettings)
    {
        // Every scope component gets the same timeout, and GetStoragePath reloads the
        // configuration on each call.
        WorkflowComponent component = new ImpersonatedWorkflowRunner(scopeSettings, base.ContainerId, scopeTimeout, GetStoragePath(base.ContainerId));
        return component;
    }
    protected override void OnComponentsExecuted(IEnumerable<ScopeItemWorkflowExecutionResult> results)
    {
        try
        {
            string startMessage = ResourceStrings.GetString(884591761);
            Trace.TraceInformation(startMessage);
            // One aggregated status drives both the health status and the collection state handed
            // to the follow-up workflow.
            WorkflowComponentStatus status = ComponentsExecutionResultHelper.AggregateResults(results).Status;
            CollectionState state = WorkflowStatusConverter.GetCollectionState(status);

            HealthLog.RaiseStatus(WorkflowStatusConverter.GetLoggerStatus(status));
            AuditWorkflowFactory workflowFactory = new AuditWorkflowFactory(base.CommonContainerConfiguration, state);
            IWorkflow workflow = workflowFactory.CreateWorkflow();
            workflow.Run();
            Trace.TraceInformation(ResourceStrings.GetString(884591798));
            return;
        }
        catch (Exception exception)
        {
            Trace.TraceError(ResourceStrings.GetString(884591836), new object[]
            {
                base.CommonContainerConfiguration.AuditSystemSettings.ContainerName,
                exception
            });
            // Rethrown with its original stack after being logged with the container name.
            throw;
        }
    }

    protected override void LogStart()
    {
        HealthLog.SetContextName(base.CommonContainerConfiguration.AuditSystemSettings.ContainerName);
        HealthLog.Flush();
    }

    protected override void LogStop()
    {
        HealthLog.WriteSummary();
    }

    protected override void LogError(Exception exception, string details)
    {
        HealthLog.ReportError(exception.Message, details);
    }

    private static string GetStoragePath(Guid containerId)
    {
        CommonContainerConfigurationProvider provider = new CommonContainerConfigurationProvider(containerId, AuditMailSettings.DefaultSettingsId);
        CommonContainerConfiguration configuration = provider.GetConfiguration();
        string storagePath = Path.Combine(configuration.CommonSettings.AuditArchive.ShortTermArchivePath, ResourceStrings.GetString(884591645));
        // Creation errors are swallowed; the path is returned even if the folder does not exist.
        if (!Directory.Exists(storagePath))
        {
            try
            {
                Directory.CreateDirectory(storagePath);
            }
            catch
            {
            }
        }
        return storagePath;
    }

    private readonly TimeSpan scopeTimeout;
}
