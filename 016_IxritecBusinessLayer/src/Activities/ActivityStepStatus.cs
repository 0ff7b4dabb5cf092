/*
 * Completion state of a step: 0 not completed, 1 completed.
 */
namespace Ixritec.BusinessLayer.Activities
{
    public enum ActivityStepStatus
    {
        NotCompleted = 0,
        Completed = 1
    }
}
