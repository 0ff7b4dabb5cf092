/*
 * Carries the task a collection change concerns and the kind of change; only this assembly creates
 * it, setting both in the constructor.
 */
namespace Ixritec.ApplicationLayer.Tasks.Data
{
    public class TaskCollectionChangedEventArgs
    {
        internal TaskCollectionChangedEventArgs(Task task, TaskCollectionAction action)
        {
            Task = task;
            Action = action;
        }

        public Task Task { get; private set; }
        public TaskCollectionAction Action { get; private set; }
    }
}
