/*
 * Presents a business-layer custom sorting through IOrderProductSorting: its label is the entry's
 * Text, and its SortingType is always CustomSorting. The wrapped object and its extension id stay
 * internal.
 */
using BlCustomOrderProductSorting = Ixritec.BusinessLayer.Documents.Orders.CustomOrderProductSorting;
using Ixritec.ApplicationLayer.Documents.Orders;

namespace Ixritec.ApplicationLayer.Documents.Orders
{
    public class CustomOrderProductSorting : IOrderProductSorting
    {
        private readonly BlCustomOrderProductSorting _customOrderProductSorting;

        internal CustomOrderProductSorting(BlCustomOrderProductSorting customOrderProductSorting)
        {
           _customOrderProductSorting = customOrderProductSorting;
        }

        public OrderProductSorting SortingType
        {
            // Fixed for every instance, so different custom sortings are told apart by Id or the
            // wrapped object, not by this value.
            get { return OrderProductSorting.CustomSorting; }
        }

        public string Label
        {
            get { return _customOrderProductSorting.Text; }
        }

        internal BlCustomOrderProductSorting BlCustomOrderProductSorting
        {
            get { return _customOrderProductSorting; }
        }

        /// <summary>
        /// The extension id serves as the identifier.
        /// </summary>
        internal string Id
        {
            get { return _customOrderProductSorting.ExtensionId; }
        }
    }
}
