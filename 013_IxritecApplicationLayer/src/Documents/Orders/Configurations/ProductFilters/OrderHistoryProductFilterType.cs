using Ixritec.ApplicationLayer.Documents.Orders.Filters;

namespace Ixritec.ApplicationLayer.Documents.Orders.Configurations.ProductFilters
{
    /// <summary>
    /// Filter in order product search page - Filter products from customer order history
    /// </summary>
    internal class OrderHistoryProductFilterType : ConfigurationProductFilterType
    {
        #region ctor

        /// <summary>
        /// "OrderHistory" must match the configuration file name stem; the filter parameter and
        /// order draft are not used by this filter.
        /// </summary>
        internal OrderHistoryProductFilterType() : base("OrderHistory")
        {
        }

        #endregion

        #region Methods

        /// <summary>
        /// Both arguments are ignored, so every order draft gets the same filter regardless of its
        /// sales team or configuration parameter.
        /// </summary>
        internal override OrderProductFilterBase GetFilter(string filterParameter, EditableOrderDraft editableOrderDraft)
        {
            return new OrderHistoryProductFilter();
        }

        #endregion
    }
}
