// Stand-in for Ellavan.Auditing.Workflow (workflow engine): work items run in order, workflows composed in order,
// audit data providers and handlers that read a batch through a bookmark-committing reader.
using System;
using System.Collections.Generic;
using System.Diagnostics;

namespace Ellavan.Auditing.Workflow
{
    public interface IWorkflow
    {
        void Run();
    }

    public interface IWorkItem
    {
        string Name { get; }
        void Process();
    }

    public interface IWorkflowExceptionHandler
    {
        void HandleError(Exception ex);
    }

    // Runs its work items in order. An item's exception is traced; with stopOnError the remaining items are skipped
    // and the exception leaves Run, otherwise the next item runs.
    public class Workflow : IWorkflow
    {
        private readonly List<IWorkItem> items = new List<IWorkItem>();
        private readonly bool stopOnError;

        public Workflow(bool stopOnError)
        {
            this.stopOnError = stopOnError;
        }

        public Workflow(IWorkItem item, bool stopOnError) : this(stopOnError)
        {
            AddWorkItem(item);
        }

        public void AddWorkItem(IWorkItem item) => items.Add(item);

        public virtual void Run()
        {
            foreach (IWorkItem item in items)
            {
                try
                {
                    Trace.TraceInformation("Work item '{0}' started.", item.Name);
                    item.Process();
                    Trace.TraceInformation("Work item '{0}' completed.", item.Name);
                }
                catch (Exception ex)
                {
                    Trace.TraceError("Work item '{0}' failed: {1}", item.Name, ex);
                    if (stopOnError) throw;
                }
            }
        }
    }

    // Runs its workflows in order; an exception leaving one ends the run.
    public class CompositeWorkflow : IWorkflow
    {
        private readonly List<IWorkflow> workflows = new List<IWorkflow>();

        public void AddWorkflow(IWorkflow workflow) => workflows.Add(workflow);

        public void Run()
        {
            foreach (IWorkflow workflow in workflows) workflow.Run();
        }
    }

    public sealed class ActionWorkItem : IWorkItem
    {
        private readonly Action action;

        public ActionWorkItem(Action action, string name = null)
        {
            this.action = action ?? throw new ArgumentNullException(nameof(action));
            Name = name ?? "Action";
        }

        public string Name { get; }

        public void Process() => action();
    }

    public interface IAuditDataProvider<T>
    {
        IEnumerable<T> CollectAuditData();
    }

    [Serializable]
    public sealed class Bookmark
    {
        public Bookmark(long index)
        {
            Index = index;
        }

        // Number of the item (0-based) in the batch.
        public long Index { get; }
        public override string ToString() => Index.ToString();
    }

    public sealed class BookmarkedItem<T>
    {
        public BookmarkedItem(T item, Bookmark bookmark)
        {
            Item = item;
            Bookmark = bookmark;
        }

        public T Item { get; }
        public Bookmark Bookmark { get; }
    }

    public interface IBatchReader<T>
    {
        bool EndOfContext { get; }
        BookmarkedItem<T> Read();
        void Commit(Bookmark bookmark);
    }

    public interface IBookmarkBasedBatch<T>
    {
        IBatchReader<T> BatchReader { get; }
    }

    public abstract class AuditDataHandler<T>
    {
        public string Name { get; set; }
        public abstract void Process(IBookmarkBasedBatch<T> batch);
        public override string ToString() => Name ?? GetType().Name;

        // The items of the batch and the bookmark of its last item (null when empty).
        protected static List<T> ReadAll(IBookmarkBasedBatch<T> batch, out Bookmark last)
        {
            var items = new List<T>();
            last = null;
            while (!batch.BatchReader.EndOfContext)
            {
                BookmarkedItem<T> item = batch.BatchReader.Read();
                items.Add(item.Item);
                last = item.Bookmark;
            }
            return items;
        }
    }

    // A reporting handler's failure: reported as a warning rather than an error.
    public sealed class ReportingHandlerException : Exception
    {
        public ReportingHandlerException(string message) : base(message) { }
        public ReportingHandlerException(string message, Exception inner) : base(message, inner) { }
    }
}
