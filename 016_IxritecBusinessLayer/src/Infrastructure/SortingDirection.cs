/*
 * Sort direction; Ascending is 0 and therefore the default.
 */
namespace Ixritec.BusinessLayer.Infrastructure
{
    public enum SortingDirection
    {
        Ascending,
        Descending,
    }
}
