/*
 * The not-specified listing choice: it reports the NotSpecified label and leaves the filter
 * builder untouched, so choosing it adds no listing restriction.
 */
using Ixritec.BusinessLayer.Products;

namespace Ixritec.ApplicationLayer.Products.Filters
{
    public class NotSpecifiedListingFilterItem : ListingFilterItem {
        #region properties
        public override ListingFilterItemLabelType ItemLabelType => ListingFilterItemLabelType.NotSpecified;
        #endregion
        #region methods
        public override void SetFilter(ProductCollectionFilterBuilder filterBuilder) {
        }
        #endregion
    }
}
