namespace Ixritec.ApplicationLayer.Tasks
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Threading.Tasks;
    using Ixritec.ApplicationLayer.Core;
    using Ixritec.ApplicationLayer.Core.AyncSupport;
    using Ixritec.ApplicationLayer.Core.Presenters;
    using Ixritec.ApplicationLayer.Customers;
    using Ixritec.BusinessLayer.Tasks;

    /// <summary>
    /// Presents the execution tasks of the customer (or of the user without one) and keeps the
    /// loaded list in step with saves, removals and transformations reported by <see cref="TaskPresenter"/>.
    /// </summary>
    public class ExecutionTaskPresenter
    {
        private readonly TaskPresenter _taskPresenter;
        private readonly TaskCollectionFilterBuilder _filterBuilder;
        private List<ExecutionTask> _tasks;

        internal ExecutionTaskPresenter(TaskPresenter taskPresenter, Customer customer)
        {
            this._taskPresenter = taskPresenter;
            this._filterBuilder = new TaskCollectionFilterBuilder();
            this._filterBuilder.FilterOnlyStandardTasks();
            this._filterBuilder.FilterOnlyValidTasks();
        }

        public event EventHandler<CollectionItemAddEventArgs<ExecutionTask>> ExecutionTaskAdded;

        public event EventHandler<CollectionItemRemoveEventArgs<ExecutionTask>> ExecutionTaskRemoved;

        public async Task<CollectionPresenter<ExecutionTask>> GetExecutionTasksAsync()
        {
            CollectionPresenter<ExecutionTask> collectionPresenter = null;

            this._taskPresenter.DisposeTaskInternal();
            this._tasks = new List<ExecutionTask>();

            await CustomTaskScheduler.Schedule(() =>
            {
                this._tasks = this._taskPresenter.GetExecutionTasks(this._filterBuilder, true).ToList();
                collectionPresenter = new CollectionPresenter<ExecutionTask>(this._tasks);
            });

            this._taskPresenter.AddRangeToInternalList(this._tasks.Select(x => (Task) x).ToList(), true);
            return collectionPresenter;
        }

        internal void TaskRemoved(ExecutionTask task)
        {
            int removeIndex;
            if (this._tasks != null && (removeIndex = this._tasks.IndexOf(task)) >= 0)
            {
                this._tasks.Remove(task);
                this.OnExecutionTaskRemoved(new CollectionItemRemoveEventArgs<ExecutionTask>(task, removeIndex));
            }
        }

        internal async System.Threading.Tasks.Task TaskSavedAsync(ExecutionTask task, bool isNew)
        {
            if (this._tasks != null)
            {
                await CustomTaskScheduler.Schedule(() =>
                {
                    List<ExecutionTask> tasksForCompare = this._taskPresenter.GetExecutionTasks(this._filterBuilder, true).ToList();
                    int removeIndex = isNew ? -1 : this._tasks.IndexOf(task);
                    int insertIndex = tasksForCompare.IndexOf(task);

                    if (isNew || removeIndex != insertIndex)
                    {
                        if (removeIndex >= 0)
                        {
                            this._tasks.Remove(task);
                            this.OnExecutionTaskRemoved(new CollectionItemRemoveEventArgs<ExecutionTask>(task, removeIndex));
                        }

                        if (insertIndex >= 0)
                        {
                            this._tasks.Insert(insertIndex, task);
                            this.OnExecutionTaskAdded(new CollectionItemAddEventArgs<ExecutionTask>(task, insertIndex));
                        }
                    }

                    foreach (var compareTask in tasksForCompare)
                    {
                        compareTask.InternalDispose();
                    }
                });
            }
        }

        internal void TransformedToOtherTask(ExecutionTask transformedTask)
        {
            int changedIndex = this._tasks.IndexOf(transformedTask);
            if (changedIndex >= 0)
            {
                this._tasks[changedIndex] = transformedTask;
            }
        }

        private void OnExecutionTaskRemoved(CollectionItemRemoveEventArgs<ExecutionTask> e)
        {
            var removed = this.ExecutionTaskRemoved;
            if (removed != null)
            {
                ApplicationSessionContext.Instance.PostInUiContext(() => removed(this, e));
            }
        }

        private void OnExecutionTaskAdded(CollectionItemAddEventArgs<ExecutionTask> e)
        {
            var added = this.ExecutionTaskAdded;
            if (added != null)
            {
                ApplicationSessionContext.Instance.PostInUiContext(() => added(this, e));
            }
        }
    }
}
