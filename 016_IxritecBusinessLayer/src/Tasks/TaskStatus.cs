/*
 * Task statuses 0, 10, 20 and 40; 30 is not assigned.
 */
namespace Ixritec.BusinessLayer.Tasks
{
    public enum TaskStatus // Ensure matches TaskCore.TaskCoreStatus
    {
        NotStarted = 0,
        InProgress = 10,
        Completed = 20,
        Rejected = 40
    }
}
