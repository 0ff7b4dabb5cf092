/*
 * Holds the fixed internal type strings for the four kinds of document: order, compensation,
 * invoice with delivery and replenishment order.
 */
namespace Ixritec.BusinessLayer.Documents
{
    internal class DocumentTypes
    {
        internal const string OrderIntType = "Order";
        internal const string CompensationIntType = "Compensation";
        internal const string InvoiceWithDeliveryIntType = "InvoiceWithDelivery";
        internal const string ReplenishmentOrderIntType = "ReplenishmentOrder";
    }
}
