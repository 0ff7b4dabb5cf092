/*
 * Common base for filter items, told apart by their item type.
 */
namespace Ixritec.ApplicationLayer.SalesFolder.Filters
{
    public abstract class SalesFolderFilterItem
    {
        public abstract SalesFolderFilterItemType Type { get; }
    }
}
