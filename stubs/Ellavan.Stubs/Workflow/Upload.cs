// Stand-in for Ellavan.Auditing.Workflow (AuditCore upload): the audit database is a folder (NOMBA_AUDITCORE);
// the uploader converts the items to change nodes and writes them as XML files, one file per upload batch.
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading;
using System.Xml.Linq;
using Ellavan.AuditCore;
using Ellavan.StandIn;

namespace Ellavan.Auditing.Workflow
{
    public sealed class Session
    {
        public Guid AuditSystem { get; set; }
        public string ManagedObjectName { get; set; }
        public Guid ManagedObject { get; set; }
        public int ProductId { get; set; }
        public string AuditItemType { get; set; }
        public string AuditItemValue { get; set; }
    }

    public sealed class ChangeMetadata
    {
        public Guid AuditSystemGuid { get; set; }
        public Guid ManagedObjectGuid { get; set; }
        public string ManagedObjectDisplayName { get; set; }
        public string AuditItemType { get; set; }
        public string AuditItemValue { get; set; }
    }

    public interface IAuditDataToNodeConverter<T>
    {
        IEnumerable<IACNode> Convert(T data, ChangeMetadata metadata);
    }

    public sealed class AuditCoreTimeoutSettings
    {
        public int AuditCoreCopyRetryCount { get; set; } = 3;
        public int AuditCoreCopyRetryDelayMilliseconds { get; set; } = 500;
        public int AuditCoreCopyRetryDelayMultiplier { get; set; } = 2;
    }

    public sealed class AuditArchiveUploadSettings
    {
        public AuditCoreTimeoutSettings TimeoutSettings { get; } = new AuditCoreTimeoutSettings();
        public int BatchSize { get; set; } = 500;
    }

    public sealed class AttemptTimeoutService
    {
        private readonly AuditCoreTimeoutSettings settings;

        public AttemptTimeoutService(AuditCoreTimeoutSettings settings)
        {
            this.settings = settings;
        }

        // The wait before retry number `attempt` (1-based), or null when no retry is left.
        public TimeSpan? GetAttemptTimeout(int attempt)
        {
            if (attempt > settings.AuditCoreCopyRetryCount) return null;
            double ms = settings.AuditCoreCopyRetryDelayMilliseconds * Math.Pow(Math.Max(1, settings.AuditCoreCopyRetryDelayMultiplier), attempt - 1);
            return TimeSpan.FromMilliseconds(ms);
        }
    }

    // Runs an action, retrying after the waits the timeout function gives until it gives none.
    public sealed class TimeoutExecutor
    {
        private readonly Func<int, TimeSpan?> attemptTimeout;

        public TimeoutExecutor(Func<int, TimeSpan?> attemptTimeout)
        {
            this.attemptTimeout = attemptTimeout;
        }

        public void Execute(Action action)
        {
            for (int attempt = 1; ; attempt++)
            {
                try
                {
                    action();
                    return;
                }
                catch (Exception ex)
                {
                    TimeSpan? wait = attemptTimeout(attempt);
                    if (wait == null) throw;
                    Trace.TraceWarning("Attempt {0} failed ({1}); retrying in {2}.", attempt, ex.Message, wait);
                    Thread.Sleep(wait.Value);
                }
            }
        }
    }

    public sealed class AuditCoreChangesUploader<T>
    {
        private readonly IAuditDataToNodeConverter<T> converter;
        private readonly int batchSize;
        private readonly TimeoutExecutor executor;

        public AuditCoreChangesUploader(IAuditDataToNodeConverter<T> converter, int batchSize, TimeoutExecutor executor)
        {
            this.converter = converter;
            this.batchSize = batchSize > 0 ? batchSize : 500;
            this.executor = executor ?? new TimeoutExecutor(attempt => null);
        }

        // Writes the items' nodes to <NOMBA_AUDITCORE>/<ManagedObject>_<AuditItemValue>_<utc time>_<n>.xml; returns the files.
        public IList<string> Upload(Session session, IEnumerable<T> items)
        {
            var metadata = new ChangeMetadata
            {
                AuditSystemGuid = session.AuditSystem,
                ManagedObjectGuid = session.ManagedObject,
                ManagedObjectDisplayName = session.ManagedObjectName,
                AuditItemType = session.AuditItemType,
                AuditItemValue = session.AuditItemValue
            };
            string folder = StandInSettings.AuditCore;
            string stamp = DateTime.UtcNow.ToString("yyyyMMddHHmmssfff");
            string value = string.Concat((session.AuditItemValue ?? "").Select(c => Path.GetInvalidFileNameChars().Contains(c) ? '_' : c));
            var files = new List<string>();
            foreach (T[] chunk in items.Chunk(batchSize))
            {
                List<IACNode> nodes = chunk.SelectMany(item => converter.Convert(item, metadata)).ToList();
                var root = new XElement("AuditCoreUpload",
                    new XAttribute("AuditSystem", session.AuditSystem), new XAttribute("ManagedObject", session.ManagedObject),
                    new XAttribute("ManagedObjectName", session.ManagedObjectName ?? ""), new XAttribute("ProductId", session.ProductId),
                    new XAttribute("AuditItemType", session.AuditItemType ?? ""), new XAttribute("AuditItemValue", session.AuditItemValue ?? ""),
                    nodes.Select(ACNodeXml.ToXml));
                nodes.ForEach(n => n.Dispose());
                string path = Path.Combine(folder, $"{session.ManagedObject:D}_{value}_{stamp}_{files.Count + 1}.xml");
                executor.Execute(() =>
                {
                    Directory.CreateDirectory(folder);
                    root.Save(path);
                });
                files.Add(path);
                Trace.TraceInformation("Uploaded {0} changes to {1}", chunk.Length, path);
            }
            return files;
        }
    }

    public sealed class AuditCoreAuditDataHandler<T> : AuditDataHandler<T>
    {
        private readonly Session session;
        private readonly AuditCoreChangesUploader<T> uploader;

        public AuditCoreAuditDataHandler(Session session, AuditCoreChangesUploader<T> uploader)
        {
            this.session = session;
            this.uploader = uploader;
        }

        public override void Process(IBookmarkBasedBatch<T> batch)
        {
            List<T> items = ReadAll(batch, out Bookmark last);
            uploader.Upload(session, items);
            if (last != null) batch.BatchReader.Commit(last);
        }
    }
}
