/*
 * Priorities 0, 5 and 9, with gaps between the levels.
 */
namespace Ixritec.BusinessLayer.Tasks
{
    public enum TaskPriority // Ensure matches TaskCore.TaskCorePriority
    {
        Low = 0,
        Normal = 5,
        High = 9
    }
}
