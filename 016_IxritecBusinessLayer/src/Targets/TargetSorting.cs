/*
 * Target sort orders, with ascending before descending for each name key, then creation order and
 * definition order.
 */
namespace Ixritec.BusinessLayer.Targets
{
    public enum TargetSorting
    {
        TargetGroupNameAscending,
        TargetGroupNameDescending,
        TargetSubjectAscending,
        TargetSubjectDescending,
        CreatedOn,
        DefinitionOrder,
    }
}
