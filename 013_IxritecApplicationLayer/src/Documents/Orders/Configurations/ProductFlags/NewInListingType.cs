/*
 * Flag type registered as "NewInListing": active when the business-layer product counts as new in
 * the listing of the draft's customer, checked for the draft's sales team only.
 */
using Ixritec.ApplicationLayer.Documents.Orders.Configurations.Xml;
using Ixritec.ApplicationLayer.Products;

namespace Ixritec.ApplicationLayer.Documents.Orders.Configurations.ProductFlags
{
    class NewInListingType : ProductFlagsType
    {
        #region Constructors

        internal NewInListingType()
            : base("NewInListing")
        {
        }

        #endregion

        #region Internal Methods

        internal override OrderProductBuiltInFlag GetProductFlag(OrderProduct orderProduct, EditableOrderDraft editableOrderDraft, ProductFlagsXmlData productFlagsXmlData)
        {
            // As with the other listing flags, the sales team is passed as a single-element array.
            return new OrderProductBuiltInFlag(BuiltInProductFlagType.NewInListing, orderProduct.BlProduct.CheckIfIsNewInListing(editableOrderDraft.BlOrderDraft.Customer, new[] { editableOrderDraft.BlOrderDraft.SalesTeam }), productFlagsXmlData.Color);
        }

        #endregion
    }
}
