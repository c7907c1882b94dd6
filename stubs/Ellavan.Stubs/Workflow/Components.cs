// Stand-in for Ellavan.Auditing.Workflow (components and executors): workflow components with results, the scope
// process started as the current user, its status passed through a status file, the per-instance lock of a
// synchronized executor, and the container execution manager (its licence check always refuses).
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading;
using Ellavan.AuditCoreHelpers.ConfigServerHelpers;
using Ellavan.AuditCoreHelpers.ConfigurationDataModel;
using Ellavan.AuditCoreHelpers.LicenseHelper;
using Ellavan.StandIn;

namespace Ellavan.Auditing.Workflow
{
    public enum WorkflowComponentStatus
    {
        Success,
        Warning,
        Error,
        Canceled
    }

    public class WorkflowComponentExecutionResult
    {
        public WorkflowComponentExecutionResult() { }

        public WorkflowComponentExecutionResult(WorkflowComponentStatus status, string description)
        {
            Status = status;
            Description = description;
        }

        public WorkflowComponentStatus Status { get; set; }
        public string Description { get; set; }
        public override string ToString() => Status + (string.IsNullOrEmpty(Description) ? "" : ": " + Description);
    }

    public sealed class ScopeItemWorkflowExecutionResult : WorkflowComponentExecutionResult
    {
        public ScopeItemWorkflowExecutionResult(ScopeCommonSettings scope, WorkflowComponentExecutionResult result)
            : base(result?.Status ?? WorkflowComponentStatus.Error, result?.Description)
        {
            Scope = scope;
        }

        public ScopeCommonSettings Scope { get; }
    }

    public static class ComponentsExecutionResultHelper
    {
        // The worst status of the results (Success < Warning < Canceled < Error) with their descriptions.
        public static WorkflowComponentExecutionResult AggregateResults(IEnumerable<WorkflowComponentExecutionResult> results)
        {
            List<WorkflowComponentExecutionResult> list = (results ?? Enumerable.Empty<WorkflowComponentExecutionResult>()).Where(r => r != null).ToList();
            int Rank(WorkflowComponentStatus s) => s == WorkflowComponentStatus.Error ? 3 : s == WorkflowComponentStatus.Canceled ? 2 : (int)s;
            WorkflowComponentStatus worst = list.Select(r => r.Status).DefaultIfEmpty(WorkflowComponentStatus.Success).OrderByDescending(Rank).First();
            return new WorkflowComponentExecutionResult(worst, string.Join(Environment.NewLine, list.Where(r => !string.IsNullOrEmpty(r.Description)).Select(r => r.Description)));
        }
    }

    public interface ICancellationToken
    {
        bool IsCancellationRequested { get; }
    }

    internal sealed class CancellationTokenAdapter : ICancellationToken
    {
        private readonly CancellationToken token;

        public CancellationTokenAdapter(CancellationToken token)
        {
            this.token = token;
        }

        public bool IsCancellationRequested => token.IsCancellationRequested;
    }

    public abstract class WorkflowComponent
    {
        public abstract WorkflowComponentExecutionResult Run(ICancellationToken cancellationToken);
    }

    // Starts the process as the current user (the user/password/domain of the start info are dropped on this machine).
    public sealed class ImpersonatedProcessWorkflowComponent : WorkflowComponent
    {
        private readonly ProcessStartInfo startInfo;
        private readonly TimeSpan timeout;

        public ImpersonatedProcessWorkflowComponent(ProcessStartInfo startInfo, TimeSpan timeout)
        {
            this.startInfo = startInfo;
            this.timeout = timeout;
        }

        public override WorkflowComponentExecutionResult Run(ICancellationToken cancellationToken)
        {
            if (cancellationToken != null && cancellationToken.IsCancellationRequested)
                return new WorkflowComponentExecutionResult(WorkflowComponentStatus.Canceled, "Canceled before start.");
            try
            {
                int? exitCode = ProcessRunner.RunAndWait(startInfo, timeout);
                if (exitCode == null) return new WorkflowComponentExecutionResult(WorkflowComponentStatus.Error, "The process did not finish within " + timeout + ".");
                return exitCode == 0
                    ? new WorkflowComponentExecutionResult(WorkflowComponentStatus.Success, null)
                    : new WorkflowComponentExecutionResult(WorkflowComponentStatus.Error, "The process exited with code " + exitCode + ".");
            }
            catch (Exception ex)
            {
                Trace.TraceError("Process {0} could not run: {1}", startInfo.FileName, ex);
                return new WorkflowComponentExecutionResult(WorkflowComponentStatus.Error, ex.Message);
            }
        }
    }

    // The status a scope process leaves in its status file: line 1 = a WorkflowComponentStatus name, then the description.
    public sealed class IpcWorkflowResultStatusServer : IDisposable
    {
        private readonly string filePath;
        private readonly string name;

        public IpcWorkflowResultStatusServer(string filePath, string name)
        {
            this.filePath = filePath;
            this.name = name;
        }

        public void OpenConnection()
        {
            Directory.CreateDirectory(Path.GetDirectoryName(Path.GetFullPath(filePath)));
            File.WriteAllText(filePath, string.Empty);
        }

        public WorkflowComponentExecutionResult GetStatus()
        {
            string text = File.Exists(filePath) ? File.ReadAllText(filePath) : string.Empty;
            if (string.IsNullOrWhiteSpace(text)) return new WorkflowComponentExecutionResult(WorkflowComponentStatus.Error, "no status");
            string[] lines = text.Replace("\r\n", "\n").Split('\n');
            string description = string.Join(Environment.NewLine, lines.Skip(1)).Trim();
            return Enum.TryParse(lines[0].Trim(), true, out WorkflowComponentStatus status)
                ? new WorkflowComponentExecutionResult(status, description)
                : new WorkflowComponentExecutionResult(WorkflowComponentStatus.Error, name + ": unreadable status: " + text.Trim());
        }

        public void Dispose()
        {
            try { File.Delete(filePath); } catch (Exception ex) { Trace.TraceWarning("Status file {0} not deleted: {1}", filePath, ex.Message); }
        }
    }

    // Runs one workflow per instance id at a time (a lock file under the temp folder, held while the workflow runs).
    public abstract class SynchronizedWorkflowExecutor
    {
        private readonly string instanceId;
        private FileStream lockFile;

        protected SynchronizedWorkflowExecutor(string instanceId)
        {
            this.instanceId = instanceId;
        }

        public static string CreateInstanceId(Guid id, string name) => name + "_" + id.ToString("N");

        protected abstract IWorkflow CreateWorkflow();

        public void Execute(TimeSpan timeout)
        {
            EnterCore(timeout);
            try
            {
                CreateWorkflow().Run();
            }
            finally
            {
                LeaveCore();
            }
        }

        protected virtual void EnterCore(TimeSpan timeout)
        {
            string folder = Path.Combine(Path.GetTempPath(), "nomba-locks");
            Directory.CreateDirectory(folder);
            string path = Path.Combine(folder, string.Concat(instanceId.Select(c => Path.GetInvalidFileNameChars().Contains(c) ? '_' : c)) + ".lock");
            Stopwatch watch = Stopwatch.StartNew();
            while (true)
            {
                try
                {
                    lockFile = new FileStream(path, FileMode.OpenOrCreate, FileAccess.ReadWrite, FileShare.None);
                    return;
                }
                catch (IOException) when (timeout < TimeSpan.Zero || watch.Elapsed < timeout)
                {
                    Thread.Sleep(200);
                }
                catch (IOException ex)
                {
                    throw new TimeoutException("The lock " + instanceId + " was not free within " + timeout + ".", ex);
                }
            }
        }

        protected virtual void LeaveCore()
        {
            lockFile?.Dispose();
            lockFile = null;
        }
    }

    // Runs one workflow component per enabled scope of a container (the licence check refuses: then only OnLicenseExpired).
    // storagePath and timeout are the derived class's business (its components get their own timeout).
    public abstract class ContainerWorkflowExecutionManager
    {
        private readonly Guid settingsId;
        private readonly string name;

        protected ContainerWorkflowExecutionManager(Guid containerId, Guid settingsId, string name, string storagePath, TimeSpan timeout)
        {
            ContainerId = containerId;
            this.settingsId = settingsId;
            this.name = name;
            CommonContainerConfiguration = new CommonContainerConfigurationProvider(containerId, settingsId).GetConfiguration();
        }

        public Guid ContainerId { get; }
        public CommonContainerConfiguration CommonContainerConfiguration { get; }

        protected abstract void OnLicenseExpired();
        protected abstract WorkflowComponent CreateWorkflowComponent(ScopeCommonSettings scopeSettings);
        protected abstract void OnComponentsExecuted(IEnumerable<ScopeItemWorkflowExecutionResult> results);
        protected virtual void LogStart() { }
        protected virtual void LogStop() { }
        protected virtual void LogError(Exception exception, string details) => Trace.TraceError("{0}: {1}", details, exception);

        public void Execute()
        {
            LogStart();
            try
            {
                if (!new LicenseVerifier().CheckLicense(CommonContainerConfiguration.AuditSystemSettings.Id))
                {
                    Trace.TraceWarning("{0}: the licence is expired.", name);
                    OnLicenseExpired();
                    return;
                }
                var token = new CancellationTokenAdapter(CancellationToken.None);
                var results = new List<ScopeItemWorkflowExecutionResult>();
                foreach (ScopeCommonSettings scope in CommonContainerConfiguration.ScopeCommonSettings.Where(s => s.Enabled))
                {
                    WorkflowComponentExecutionResult result;
                    try
                    {
                        result = CreateWorkflowComponent(scope).Run(token);
                    }
                    catch (Exception ex)
                    {
                        LogError(ex, scope.Name);
                        result = new WorkflowComponentExecutionResult(WorkflowComponentStatus.Error, ex.Message);
                    }
                    results.Add(new ScopeItemWorkflowExecutionResult(scope, result));
                }
                OnComponentsExecuted(results);
            }
            catch (Exception ex)
            {
                LogError(ex, CommonContainerConfiguration.AuditSystemSettings?.ContainerName ?? name);
            }
            finally
            {
                LogStop();
            }
        }
    }
}
