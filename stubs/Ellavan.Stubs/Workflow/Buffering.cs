// Stand-in for Ellavan.Auditing.Workflow (buffered streaming): provider items are appended to a binary buffer file,
// each handler reads the whole buffer as one batch and commits its bookmark; a fully committed buffer is deleted.
// Also the binary storage of items (SubscribedLogs dumps) and the sorted reading of those dumps.
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Runtime.Serialization.Formatters.Binary;
using System.Threading;
using Ellavan.AuditCoreHelpers.ConfigurationDataModel;

namespace Ellavan.Auditing.Workflow
{
    // One item after another in a stream, with the BinaryFormatter (the model classes are [Serializable]).
    public sealed class BinarySerializer<T>
    {
        private readonly BinaryFormatter formatter = new BinaryFormatter();

        public void Serialize(Stream stream, T item) => formatter.Serialize(stream, item);

        public T Deserialize(Stream stream) => (T)formatter.Deserialize(stream);

        internal IEnumerable<T> ReadAll(Stream stream)
        {
            while (stream.Position < stream.Length) yield return Deserialize(stream);
        }

        internal void AppendAll(string path, IEnumerable<T> items)
        {
            string folder = Path.GetDirectoryName(Path.GetFullPath(path));
            Directory.CreateDirectory(folder);
            using (var stream = new FileStream(path, FileMode.Append, FileAccess.Write, FileShare.Read))
            {
                foreach (T item in items) Serialize(stream, item);
            }
        }
    }

    public interface IBufferContextPathCreator
    {
        string CreatePath(string name);
    }

    // Context files (a handler's committed bookmark) beside the buffers: <folder>/<name>.context (the folder is created)
    public sealed class BufferContextPathCreator : IBufferContextPathCreator
    {
        private readonly string folder;

        public BufferContextPathCreator(string folder)
        {
            this.folder = folder;
            Directory.CreateDirectory(folder);
        }

        public string CreatePath(string name)
        {
            string safe = string.Concat((name ?? "handler").Select(c => Path.GetInvalidFileNameChars().Contains(c) ? '_' : c));
            return Path.Combine(folder, safe + ".context");
        }
    }

    public sealed class BinaryBufferedWorkflowBuilder<T>
    {
        private readonly string bufferPath;
        private readonly IBufferContextPathCreator contextPaths;
        private readonly IAuditDataProvider<T> provider;
        private readonly IWorkflowExceptionHandler exceptionHandler;

        public BinaryBufferedWorkflowBuilder(string bufferPath, IAuditDataProvider<T> provider, IWorkflowExceptionHandler exceptionHandler)
            : this(bufferPath, null, provider, exceptionHandler) { }

        // Hands an existing buffer file (left by an earlier run) to the handlers.
        public BinaryBufferedWorkflowBuilder(string bufferPath, IWorkflowExceptionHandler exceptionHandler)
            : this(bufferPath, null, null, exceptionHandler) { }

        public BinaryBufferedWorkflowBuilder(string bufferPath, IBufferContextPathCreator contextPaths, IAuditDataProvider<T> provider, IWorkflowExceptionHandler exceptionHandler)
        {
            this.bufferPath = bufferPath;
            this.contextPaths = contextPaths;
            this.provider = provider;
            this.exceptionHandler = exceptionHandler;
        }

        public List<AuditDataHandler<T>> Handlers { get; } = new List<AuditDataHandler<T>>();

        public IWorkflow CreateWorkflow() => new BufferedWorkflow(this);

        private sealed class BufferedWorkflow : IWorkflow
        {
            private readonly BinaryBufferedWorkflowBuilder<T> b;
            private readonly BinarySerializer<T> serializer = new BinarySerializer<T>();

            public BufferedWorkflow(BinaryBufferedWorkflowBuilder<T> builder)
            {
                b = builder;
            }

            public void Run()
            {
                if (b.provider != null)
                {
                    Trace.TraceInformation("Buffering audit data into {0}", b.bufferPath);
                    Guard(() => serializer.AppendAll(b.bufferPath, b.provider.CollectAuditData()), "provider");
                }
                if (!File.Exists(b.bufferPath))
                {
                    Trace.TraceInformation("No buffer {0}: nothing to hand to the handlers.", b.bufferPath);
                    return;
                }
                long count = 0;
                bool allCommitted = true;
                foreach (AuditDataHandler<T> handler in b.Handlers)
                {
                    string contextPath = b.contextPaths?.CreatePath(handler.Name);
                    using (var reader = new BufferReader(b.bufferPath, serializer, contextPath))
                    {
                        Guard(() => handler.Process(reader), handler.Name);
                        count = reader.Count;
                        allCommitted &= reader.Committed >= reader.Count - 1;
                        Trace.TraceInformation("Handler '{0}' committed {1} of {2} items.", handler.Name, reader.Committed + 1, reader.Count);
                    }
                }
                if (allCommitted || count == 0)
                {
                    Trace.TraceInformation("Buffer {0} fully processed: deleted.", b.bufferPath);
                    File.Delete(b.bufferPath);
                    if (b.contextPaths != null)
                    {
                        foreach (AuditDataHandler<T> handler in b.Handlers) File.Delete(b.contextPaths.CreatePath(handler.Name));
                    }
                }
                else
                {
                    Trace.TraceWarning("Buffer {0} kept: not every handler committed it.", b.bufferPath);
                }
            }

            private void Guard(Action action, string what)
            {
                try
                {
                    action();
                }
                catch (Exception ex)
                {
                    Trace.TraceError("Buffered workflow step '{0}' failed: {1}", what, ex);
                    if (b.exceptionHandler == null) throw;
                    b.exceptionHandler.HandleError(ex);
                }
            }
        }

        // The whole buffer as one batch; starts after the bookmark stored in the context file, if any.
        private sealed class BufferReader : IBookmarkBasedBatch<T>, IBatchReader<T>, IDisposable
        {
            private readonly FileStream stream;
            private readonly BinarySerializer<T> serializer;
            private readonly string contextPath;
            private long next;

            public BufferReader(string path, BinarySerializer<T> serializer, string contextPath)
            {
                this.serializer = serializer;
                this.contextPath = contextPath;
                stream = new FileStream(path, FileMode.Open, FileAccess.Read, FileShare.ReadWrite | FileShare.Delete);
                Committed = -1;
                if (contextPath != null && File.Exists(contextPath) && long.TryParse(File.ReadAllText(contextPath).Trim(), out long stored))
                {
                    Committed = stored;
                }
                while (next <= Committed && !EndOfContext)
                {
                    serializer.Deserialize(stream);
                    next++;
                }
            }

            public long Committed { get; private set; }

            // Items seen so far; all of them once the end was reached.
            public long Count
            {
                get
                {
                    while (!EndOfContext)
                    {
                        serializer.Deserialize(stream);
                        next++;
                    }
                    return next;
                }
            }

            public IBatchReader<T> BatchReader => this;

            public bool EndOfContext => stream.Position >= stream.Length;

            public BookmarkedItem<T> Read()
            {
                if (EndOfContext) throw new InvalidOperationException("The batch has no more items.");
                T item = serializer.Deserialize(stream);
                return new BookmarkedItem<T>(item, new Bookmark(next++));
            }

            public void Commit(Bookmark bookmark)
            {
                Committed = Math.Max(Committed, bookmark.Index);
                if (contextPath != null)
                {
                    Directory.CreateDirectory(Path.GetDirectoryName(contextPath));
                    File.WriteAllText(contextPath, Committed.ToString());
                }
            }

            public void Dispose() => stream.Dispose();
        }
    }

    // Appends the batch to a file of binary items (read back with SerializableCollectionStorageReaderFactory).
    public sealed class AuditDataStorageHandler<T> : AuditDataHandler<T>
    {
        private readonly string fileName;
        private readonly BinarySerializer<T> serializer;

        public AuditDataStorageHandler(string fileName, BinarySerializer<T> serializer)
        {
            this.fileName = fileName;
            this.serializer = serializer;
        }

        public override void Process(IBookmarkBasedBatch<T> batch)
        {
            List<T> items = ReadAll(batch, out Bookmark last);
            if (items.Count > 0) serializer.AppendAll(fileName, items);
            Trace.TraceInformation("Stored {0} items in {1}", items.Count, fileName);
            if (last != null) batch.BatchReader.Commit(last);
        }
    }

    public static class SerializableCollectionStorageReaderFactory<T>
    {
        // Reads every item of a binary item file; a file still locked by a writer is retried a few times.
        public static IEnumerable<T> CreateRetryBinaryReader(string path)
        {
            for (int attempt = 1; ; attempt++)
            {
                try
                {
                    using (var stream = new FileStream(path, FileMode.Open, FileAccess.Read, FileShare.Read))
                    {
                        return new BinarySerializer<T>().ReadAll(stream).ToList();
                    }
                }
                catch (IOException ex) when (attempt < 5 && !(ex is FileNotFoundException) && !(ex is DirectoryNotFoundException))
                {
                    Thread.Sleep(200 * attempt);
                }
            }
        }
    }

    public sealed class DumpInfo
    {
        public string DumpPath { get; set; }
        public ScopeCommonSettings ItemSettings { get; set; }
        public int ItemsRead { get; set; } = -1;
    }

    public sealed class DumpInfoUpdater
    {
        public void Update(DumpInfo dump, int itemsRead)
        {
            dump.ItemsRead = itemsRead;
            Trace.TraceInformation("Dump {0}: {1} items read.", dump.DumpPath, itemsRead);
        }
    }

    // Reads every item of the dumps, yields them ordered by key and, after the last one, hands the dumps read to onCompleted.
    public sealed class SortedDumpsCompletedAuditDataProvider<T, K> : IAuditDataProvider<T>
    {
        private readonly IEnumerable<DumpInfo> dumps;
        private readonly Func<string, IEnumerable<T>> readerFactory;
        private readonly Func<T, K> keySelector;
        private readonly IComparer<K> comparer;
        private readonly DumpInfoUpdater updater;
        private readonly Action<IEnumerable<DumpInfo>> onCompleted;
        private readonly Func<T, bool> filter;

        public SortedDumpsCompletedAuditDataProvider(IEnumerable<DumpInfo> dumps, Func<string, IEnumerable<T>> readerFactory, Func<T, K> keySelector,
            IComparer<K> comparer, DumpInfoUpdater updater, Action<IEnumerable<DumpInfo>> onCompleted, Func<T, bool> filter)
        {
            this.dumps = dumps;
            this.readerFactory = readerFactory;
            this.keySelector = keySelector;
            this.comparer = comparer ?? Comparer<K>.Default;
            this.updater = updater ?? new DumpInfoUpdater();
            this.onCompleted = onCompleted;
            this.filter = filter;
        }

        public IEnumerable<T> CollectAuditData()
        {
            var items = new List<T>();
            var read = new List<DumpInfo>();
            foreach (DumpInfo dump in dumps)
            {
                try
                {
                    List<T> dumpItems = readerFactory(dump.DumpPath).ToList();
                    updater.Update(dump, dumpItems.Count);
                    items.AddRange(filter == null ? dumpItems : dumpItems.Where(filter));
                    read.Add(dump);
                }
                catch (Exception ex)
                {
                    Trace.TraceError("Dump {0} could not be read: {1}", dump.DumpPath, ex.Message);
                }
            }
            foreach (T item in items.OrderBy(keySelector, comparer)) yield return item;
            onCompleted?.Invoke(read);
        }
    }
}
