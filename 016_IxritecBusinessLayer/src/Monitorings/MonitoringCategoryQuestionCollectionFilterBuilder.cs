/*
 * Declares an internal class with no members, fields or methods.
 */
namespace Ixritec.BusinessLayer.Monitorings
{
    internal class MonitoringCategoryQuestionCollectionFilterBuilder
    {
    }
}
