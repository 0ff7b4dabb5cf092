/*
 * Wraps one category type as a filter item; the internal constructor limits creation to this
 * assembly.
 */
using Ixritec.BusinessLayer.SalesFolder;

namespace Ixritec.ApplicationLayer.SalesFolder.Filters
{
    public class SalesFolderFilterCategoryItem : SalesFolderFilterItem
    {
        internal SalesFolderFilterCategoryItem(SalesFolderCategoryType categoryType)
        {
            CategoryType = categoryType;
        }

        public override SalesFolderFilterItemType Type => SalesFolderFilterItemType.Category;

        public SalesFolderCategoryType CategoryType { get; }
    }
}
