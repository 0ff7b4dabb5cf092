/*
 * Wraps a business-layer receivable-payment print template. The object goes to the PrintTemplate
 * base for the shared properties and is also kept under its own type for internal access.
 */
using BlReceivablePaymentPrintTemplate=Ixritec.BusinessLayer.PrintTemplates.ReceivablePaymentPrintTemplate;

namespace Ixritec.ApplicationLayer.PrintTemplates
{
    public class ReceivablePaymentPrintTemplate : PrintTemplate
    {
        private readonly BlReceivablePaymentPrintTemplate _receivablePaymentPrintTemplate;
        
        /// <summary>
        /// This constructor is public, unlike the internal constructors of the other wrappers, so
        /// code outside the assembly can create it.
        /// </summary>
        public ReceivablePaymentPrintTemplate(BlReceivablePaymentPrintTemplate receivablePaymentPrintTemplate) : base(receivablePaymentPrintTemplate)
        {
            _receivablePaymentPrintTemplate = receivablePaymentPrintTemplate;
        }

        internal BlReceivablePaymentPrintTemplate BlReceivablePaymentPrintTemplate => _receivablePaymentPrintTemplate;
    }
}
