/*
 * Wraps a business-layer compensation print template for the application layer and gives internal
 * code typed access to it; its constructor is public, so any code holding a business-layer
 * compensation template can wrap it.
 */
namespace Ixritec.ApplicationLayer.PrintTemplates
{
    public class CompensationPrintTemplate : PrintTemplate
    {
        private readonly BusinessLayer.PrintTemplates.CompensationPrintTemplate _compensationPrintTemplate;

        public CompensationPrintTemplate(BusinessLayer.PrintTemplates.CompensationPrintTemplate
            compensationPrintTemplate) : base(compensationPrintTemplate)
        {
            _compensationPrintTemplate = compensationPrintTemplate;
        }

        internal BusinessLayer.PrintTemplates.CompensationPrintTemplate BlCompensationPrintTemplate =>
            _compensationPrintTemplate;
    }
}
