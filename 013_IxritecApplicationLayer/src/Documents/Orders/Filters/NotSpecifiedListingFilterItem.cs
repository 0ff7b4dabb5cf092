using Ixritec.BusinessLayer.Documents.Orders;
using Ixritec.BusinessLayer.Products;

namespace Ixritec.ApplicationLayer.Documents.Orders.Filters
{
    using Order = Ixritec.BusinessLayer.Documents.Orders.Order;

    /// <summary>
    /// listing filter
    /// </summary>
    public class NotSpecifiedListingFilterItem : ListingFilterItem
    {
        #region Constructor

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="representsEmptyValue">represents Empty Value</param>
        public NotSpecifiedListingFilterItem(bool representsEmptyValue)
        {
            // The flag is fixed at construction; the property has no setter, so it can only be
            // assigned here.
            RepresentsEmptyValue = representsEmptyValue;
        }
        #endregion

        #region Properties

        /// <summary>
        /// get Item LabelType
        /// </summary>
        public override ListingFilterItemLabelType ItemLabelType
        {
            // Marks this as the "not specified" listing choice, so the screen can tell it apart
            // from a named listing.
            get { return ListingFilterItemLabelType.NotSpecified; }
        }

        /// <summary>
        /// represents Empty Value
        /// </summary>
        public override bool RepresentsEmptyValue
        {
            // A getter-only auto property, so the value never changes after the constructor runs.
            get;
        }

        #endregion

        #region Public methods

        /// <summary>
        /// Set Filter For NotSpecifiedListingFilterItem
        /// This class does not require a filter
        /// </summary>
        /// <param name="filterBuilder">filter Builder</param>
        /// <param name="order">order</param>
        public override void SetFilter(ProductCollectionFilterBuilder filterBuilder, Order order)
        {

        }
        #endregion
    }
}
