using Ixritec.BusinessLayer.Products;

namespace Ixritec.ApplicationLayer.Products.Filters {
    /// <summary>
    /// One selectable entry of the listing filter; each entry adds its own constraints to the
    /// builder.
    /// </summary>
    public abstract class ListingFilterItem {
        #region methods
        public abstract ListingFilterItemLabelType ItemLabelType { get; }
        public abstract void SetFilter(ProductCollectionFilterBuilder filterBuilder);
        #endregion
    }
}
