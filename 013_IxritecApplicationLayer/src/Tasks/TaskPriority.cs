/*
 * Task priority on a spaced scale: Low is 0, Normal is 5 and High is 9.
 */
namespace Ixritec.ApplicationLayer.Tasks
{
    public enum TaskPriority
    {
        Low = 0,
        Normal = 5,
        High = 9
    }
}
