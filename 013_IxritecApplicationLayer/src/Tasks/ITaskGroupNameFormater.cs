/*
 * Contract supplying group header labels for tasks grouped by status or priority, or having no
 * type.
 */
namespace Ixritec.ApplicationLayer.Tasks
{
    public interface ITaskGroupNameFormater
    {
        string GetTaskGroupStatusLabel(TaskStatus status);
        string GetTaskGroupPriorityLabel(TaskPriority priority);
        string GetTaskGroupWithoutTypeLabel();
    }
}
