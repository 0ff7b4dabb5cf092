/*
 * Activity priority with explicit gaps: Low 0, Normal 5, High 9.
 */
namespace Ixritec.ApplicationLayer.Activities
{
    public enum ActivityPriority
    {
        Low = 0,

        Normal = 5,

        High = 9,
    }
}
