/*
 * Keys tasks can be sorted by: status, priority, mandatory flag and deadline.
 */
namespace Ixritec.ApplicationLayer.Tasks
{
    public enum TaskSorting
    {
        Status,
        Priority,
        Mandatory,
        Deadline
    }
}
