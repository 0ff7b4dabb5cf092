/*
 * Wraps a business-layer customer extended summary print template: the internal constructor gives
 * the object to the PrintTemplate base and also stores it with its concrete type, so internal
 * callers reach its specific members through BlCustomerExtendedSummaryPrintTemplate without
 * casting.
 */
namespace Ixritec.ApplicationLayer.PrintTemplates
{
    public class CustomerExtendedSummaryPrintTemplate : PrintTemplate
    {
        private readonly BusinessLayer.PrintTemplates.CustomerExtendedSummaryPrintTemplate
            _customerExtendedSummaryPrintTemplate;

        internal CustomerExtendedSummaryPrintTemplate(BusinessLayer.PrintTemplates.CustomerExtendedSummaryPrintTemplate
            customerExtendedSummaryPrintTemplate) : base(customerExtendedSummaryPrintTemplate)
        {
            _customerExtendedSummaryPrintTemplate = customerExtendedSummaryPrintTemplate;
        }

        internal BusinessLayer.PrintTemplates.CustomerExtendedSummaryPrintTemplate
            BlCustomerExtendedSummaryPrintTemplate => _customerExtendedSummaryPrintTemplate;
    }
}
