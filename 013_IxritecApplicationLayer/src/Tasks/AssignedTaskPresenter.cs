namespace Ixritec.ApplicationLayer.Tasks
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Threading.Tasks;
    using Ixritec.ApplicationLayer.Core;
    using Ixritec.ApplicationLayer.Core.AyncSupport;
    using Ixritec.ApplicationLayer.Core.Presenters;
    using Ixritec.ApplicationLayer.Tasks.Data;
    using Ixritec.BusinessLayer.Tasks;

    /// <summary>
    /// Správce přiřazených úloh, které slouží pro práci s opakovanými úlohami.
    /// </summary>
    public class AssignedTaskPresenter
    {
        /// <summary>
        /// Zaobaluje správce úloh <see cref="TaskPresenter"/> sloužící pro načítání opakovaných úloh.
        /// </summary>
        private readonly TaskPresenter _taskPresenter;

        /// <summary>
        /// Indikuje, zda-li je aktivní nějaký filtr.
        /// </summary>
        private bool _isAnyFilterActive;

        /// <summary>
        /// Filtr opakovaných úloh.
        /// </summary>
        private TaskCollectionFilterBuilder _filterBuilder;

        /// <summary>
        /// Načtený seznam opakovaných úloh.
        /// </summary>
        private List<AssignedTask> _tasks;

        /// <summary>
        /// Inicializuje novou instanci třídy <see cref="AssignedTaskPresenter"/>.
        /// </summary>
        /// <param name="taskPresenter">Obsahuje obecný správce úloh <see cref="TaskPresenter"/>.</param>
        internal AssignedTaskPresenter(TaskPresenter taskPresenter)
        {
            // Every filter always keeps only standard, valid tasks; SetTaskFilter rebuilds these
            // two conditions too.
            this._taskPresenter = taskPresenter;
            this._isAnyFilterActive = false;
            this._filterBuilder = new TaskCollectionFilterBuilder();
            this._filterBuilder.FilterOnlyStandardTasks();
            this._filterBuilder.FilterOnlyValidTasks();

        }

        /// <summary>
        /// Událost, která je volána po úspěšném přidání nové opakované úlohy.
        /// </summary>
        public event EventHandler<CollectionItemAddEventArgs<AssignedTask>> AssignedTaskAdded;

        /// <summary>
        /// Událost, která je volána po úspěšném smazání opakované úlohy.
        /// </summary>
        public event EventHandler<CollectionItemRemoveEventArgs<AssignedTask>> AssignedTaskRemoved;

        /// <summary>
        /// Indikuje, zda-li je aktivní nějaký filtr.
        /// </summary>
        public bool IsAnyFilterActive => this._isAnyFilterActive;

        /// <summary>
        /// Asynchronně načte seznam aktuálních opakovaných úloh s aplikovaným aktuálním filtrem.
        /// </summary>
        /// <returns>Vrací kolekci opakovaných úloh.</returns>
        public async Task<CollectionPresenter<AssignedTask>> GetAssignedTasksAsync()
        {
            CollectionPresenter<AssignedTask> collectionPresenter = null;

            // The previously tracked tasks are released before reloading, so old AssignedTask
            // instances must not be used after this call.
            this._taskPresenter.DisposeTaskInternal();
            _tasks = new List<AssignedTask>();

            await CustomTaskScheduler.Schedule(() =>
            {
                // The second argument is passed as true here and in TaskSavedAsync, so both lists
                // are built the same way and their indexes can be compared.
                this._tasks = this._taskPresenter.GetAssignedTasks(this._filterBuilder, true).ToList();
                collectionPresenter = new CollectionPresenter<AssignedTask>(this._tasks);
            });

            // The loaded tasks are registered with the shared presenter without raising its events
            // (false).
            this._taskPresenter.AddRangeToInternalList(this._tasks.Select(x => (Task) x).ToList(), false);
            return collectionPresenter;
        }

        /// <summary>
        /// Nastaví filtrovací parametry úloh.
        /// </summary>
        /// <param name="fulltextSearch">Obsahuje text hledaný ve všech dostupných poznámkách úlohy. Může být <c>null</c> nebo prázdnou hodnotou.</param>
        public void SetTaskFilter(string fulltextSearch)
        {
            bool isAnyFilterActive = false;

            var filterBuilder = new TaskCollectionFilterBuilder();
            filterBuilder.FilterOnlyStandardTasks();
            filterBuilder.FilterOnlyValidTasks();

            // A null, empty or whitespace-only search text leaves only the base filter and reports
            // no active filter.
            if (!string.IsNullOrWhiteSpace(fulltextSearch))
            {
                filterBuilder.FilterTasksAndUserGroupUsingFulltext(fulltextSearch);
                isAnyFilterActive = true;
            }

            this._isAnyFilterActive = isAnyFilterActive;
            // The new filter applies from the next GetAssignedTasksAsync call; the loaded list is
            // not refreshed here.
            this._filterBuilder = filterBuilder;
        }

        /// <summary>
        /// Zajistí po odstranění úlohy, že je událost pro smazání této úlohy předána.
        /// </summary>
        /// <param name="task">Odstraňovaná opakovaná úloha <see cref="AssignedTask"/>.</param>
        internal void TaskRemoved(AssignedTask task)
        {
            // Before the first load there is no list, so nothing is removed and no event is
            // raised.
            if (this._tasks != null)
            {
                int removeIndex;

                // The index is taken before removal, so the event reports the position the task
                // had.
                if ((removeIndex = this._tasks.IndexOf(task)) >= 0)
                {
                    this._tasks.Remove(task);
                    this.OnAssignedTaskRemoved(new CollectionItemRemoveEventArgs<AssignedTask>(task, removeIndex));
                }
            }
        }

        /// <summary>
        /// Zajistí po uložení úlohy ,že jsou předany události pro update/smazání/přidání této úlohy.
        /// </summary>
        /// <param name="task">Uložená opakovaná úloha <see cref="AssignedTask"/>.</param>
        /// <param name="isNew">Pokud je <c>true</c>, tak se jedná o novou opakovanou úlohu, jinak se jedná o existující opakovanou úlohu.</param>
        internal async System.Threading.Tasks.Task TaskSavedAsync(AssignedTask task, bool isNew)
        {
            if (this._tasks != null)
            {
                await CustomTaskScheduler.Schedule(() =>
                {
                    // A fresh filtered query gives the task's new position; a task that the filter
                    // excludes gets index -1.
                    List<AssignedTask> tasksForCompare = this._taskPresenter.GetAssignedTasks(this._filterBuilder, true).ToList();

                    if (isNew)
                    {
                        // The query result is compared as a list of base Task objects, so IndexOf
                        // relies on Task equality, not on reference identity.
                        var insertIndex = tasksForCompare.Select(x => (Task) x).ToList().IndexOf(task);
                        if (insertIndex >= 0)
                        {
                            this._tasks.Insert(insertIndex, task);
                            this.OnAssignedTaskAdded(new CollectionItemAddEventArgs<AssignedTask>(task, insertIndex));
                        }
                    }
                    else
                    {
                        // Example: a task moved from index 2 to index 0 first raises a Removed
                        // event at 2 and then an Added event at 0; if it now falls outside the
                        // filter, only the removal is raised.
                        int removeIndex = this._tasks.IndexOf(task);
                        int insertIndex = tasksForCompare.IndexOf(task);

                        //if index has changed -> remove old index and move task for new index
                        if (removeIndex != insertIndex)
                        {
                            if (removeIndex >= 0)
                            {
                                this._tasks.Remove(task);
                                this.OnAssignedTaskRemoved(new CollectionItemRemoveEventArgs<AssignedTask>(task, removeIndex));
                            }

                            if (insertIndex >= 0)
                            {
                                this._tasks.Insert(insertIndex, task);
                                this.OnAssignedTaskAdded(new CollectionItemAddEventArgs<AssignedTask>(task, insertIndex));
                            }
                        }
                    }

                    // The comparison tasks are only used to find indexes, so they are disposed;
                    // the saved task instance itself stays in the list.
                    foreach (var compareTask in tasksForCompare)
                    {
                        compareTask.InternalDispose();
                    }
                });
            }
        }

        /// <summary>
        /// Zajistí po transformaci úlohy, na jinou opakovanou úlohu, nastavení správných informací.
        /// </summary>
        /// <param name="transformedTask">Tranformovaná úloha <see cref="AssignedTask"/>.</param>
        internal void TransformedToOtherTask(AssignedTask transformedTask)
        {
            // Relies on equality to find the old entry and then replaces it with the transformed
            // instance; this throws if called before the first load.
            int changedIndex = this._tasks.IndexOf(transformedTask);
            if (changedIndex >= 0)
            {
                this._tasks[changedIndex] = transformedTask;
            }
        }

        /// <summary>
        /// Vyvolá událost pro smazání asociované opakované úlohy.
        /// </summary>
        /// <param name="e">Argument události pro smazání opakované úlohy.</param>
        private void OnAssignedTaskRemoved(CollectionItemRemoveEventArgs<AssignedTask> e)
        {
            // The delegate is copied first so that a concurrent unsubscribe cannot null it between
            // the check and the call.
            var removed = this.AssignedTaskRemoved;

            if (removed != null)
            {
                // Handlers run later on the UI context, so the index in the event args may no
                // longer match the list by the time they run.
                ApplicationSessionContext.Instance.PostInUiContext(() => removed(this, e));
            }
        }

        /// <summary>
        /// Vyvolá událost pro přidání asociované opakované úlohy.
        /// </summary>
        /// <param name="e">Argument události pro přidání opakované úlohy.</param>
        private void OnAssignedTaskAdded(CollectionItemAddEventArgs<AssignedTask> e)
        {
            var added = this.AssignedTaskAdded;

            if (added != null)
            {
                ApplicationSessionContext.Instance.PostInUiContext(() => added(this, e));
            }
        }
    }
}
