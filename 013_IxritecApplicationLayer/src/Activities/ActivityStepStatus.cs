/*
 * Step completion states with explicit values 0, 1 and 999.
 */
namespace Ixritec.ApplicationLayer.Activities
{
    public enum ActivityStepStatus
    {
        NotCompleted = 0,
        Completed = 1,
        MarkedAsTodo = 999
    }
}
