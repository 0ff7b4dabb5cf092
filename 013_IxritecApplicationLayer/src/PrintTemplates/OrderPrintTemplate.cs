/*
 * Wraps a business-layer order print template, giving it to PrintTemplate and exposing the same
 * object, typed as an order template, to internal code through BlOrderPrintTemplate.
 */
namespace Ixritec.ApplicationLayer.PrintTemplates
{
    public class OrderPrintTemplate : PrintTemplate
    {
        private readonly BusinessLayer.PrintTemplates.OrderPrintTemplate _orderPrintTemplate;

        internal OrderPrintTemplate(BusinessLayer.PrintTemplates.OrderPrintTemplate orderPrintTemplate) : base(
            orderPrintTemplate)
        {
            _orderPrintTemplate = orderPrintTemplate;
        }

        internal BusinessLayer.PrintTemplates.OrderPrintTemplate BlOrderPrintTemplate => _orderPrintTemplate;
    }
}
