/*
 * Outcomes of an activity optimization request: success or a failure reason.
 */
namespace Ixritec.ApplicationLayer.Activities
{
    public enum OptimizationResultType
    {
        Successfully,
        OptimizedActivitiesExceededDay,
        InternetNotAvailable,
        OptimizerServiceError,
    }
}
