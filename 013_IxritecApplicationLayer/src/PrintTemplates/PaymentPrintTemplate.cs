/*
 * Wraps a business-layer payment print template; the internal constructor passes it to
 * PrintTemplate and stores a typed reference that BlPaymentPrintTemplate returns unchanged to code
 * in this assembly.
 */
namespace Ixritec.ApplicationLayer.PrintTemplates
{
    public class PaymentPrintTemplate : PrintTemplate
    {
        private readonly BusinessLayer.PrintTemplates.PaymentPrintTemplate _paymentPrintTemplate;

        internal PaymentPrintTemplate(BusinessLayer.PrintTemplates.PaymentPrintTemplate paymentPrintTemplate) : base(
            paymentPrintTemplate)
        {
            _paymentPrintTemplate = paymentPrintTemplate;
        }

        internal BusinessLayer.PrintTemplates.PaymentPrintTemplate BlPaymentPrintTemplate => _paymentPrintTemplate;
    }
}
