/*
 * Priority levels with gapped values 0, 5 and 9.
 */
namespace Ixritec.BusinessLayer.Activities
{
    public enum ActivityPriority
    {
        Low = 0,
        Normal = 5,
        High = 9
    }
}
