/*
 * Ten comparison operators for question validation, implicitly valued 0 to 9, so their declaration
 * order fixes their values.
 */
namespace Ixritec.BusinessLayer.Monitorings
{
    public enum MonitoringQuestionValidationComparator  // Ensure matches MonitoringQuestionCore.MonitoringQuestionCoreValidationComparator
    {
        Equals,
        NotEquals,
        Contains,
        GreaterThan,
        GreaterThanOrEqual,
        LessThan,
        LessThanOrEqual,
        Between,
        Empty,
        NotEmpty
    }
}
