/*
 * Forms the application-layer base for print templates. Each public property reads straight
 * through to the business-layer object given to the constructor, so the values follow that
 * object's current state.
 */
using Ixritec.BusinessLayer.PrintTemplates;

namespace Ixritec.ApplicationLayer.PrintTemplates
{
    public abstract class PrintTemplate
    {
        private readonly BusinessLayer.PrintTemplates.PrintTemplate _printTemplate;
        
        internal PrintTemplate(BusinessLayer.PrintTemplates.PrintTemplate printTemplate)
        {
            _printTemplate = printTemplate;
        }

        public int PrintTemplateInternalId => _printTemplate.PrintTemplateInternalId;

        public string Name => _printTemplate.Name;

        public string FriendlyName => _printTemplate.FriendlyName;

        /// <summary>
        /// The cast maps by underlying numeric value, not by member name, so the business-layer
        /// enum and PrintTemplateType must keep matching numbers.
        /// </summary>
        public PrintTemplateType Type => (PrintTemplateType)_printTemplate.Type;

        public byte[] Content => _printTemplate.Content;

        internal BusinessLayer.PrintTemplates.PrintTemplate BlPrintTemplate => _printTemplate;
    }
}
