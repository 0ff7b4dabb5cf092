/*
 * Task assignment modes Everyone and Anyone, with the same members and values as the user group
 * assignment type.
 */
namespace Ixritec.ApplicationLayer.Tasks.Data
{
    public enum AssignedTaskType
    {
        Everyone,
        Anyone
    }
}
