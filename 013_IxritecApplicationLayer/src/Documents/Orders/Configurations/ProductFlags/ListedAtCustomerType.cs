/*
 * Flag type registered as "ListedAtCustomer": active when the business-layer product is listed at
 * the order's customer, as checked for the draft's sales team.
 */
using Ixritec.ApplicationLayer.Documents.Orders.Configurations.Xml;
using Ixritec.ApplicationLayer.Products;

namespace Ixritec.ApplicationLayer.Documents.Orders.Configurations.ProductFlags
{
    class ListedAtCustomerType : ProductFlagsType
    {
        #region Constructors

        internal ListedAtCustomerType()
            : base("ListedAtCustomer")
        {
        }

        #endregion

        #region Internal Methods

        internal override OrderProductBuiltInFlag GetProductFlag(OrderProduct orderProduct, EditableOrderDraft editableOrderDraft, ProductFlagsXmlData productFlagsXmlData)
        {
            // The listing check takes a set of sales teams; here it gets a one-element array that
            // holds only the draft's team.
            return new OrderProductBuiltInFlag(BuiltInProductFlagType.ListedAtCustomer, orderProduct.BlProduct.CheckIfIsListedAtCustomer(editableOrderDraft.BlOrder.Customer, new[] { editableOrderDraft.BlOrderDraft.SalesTeam }), productFlagsXmlData.Color);
        }

        #endregion
    }
}
