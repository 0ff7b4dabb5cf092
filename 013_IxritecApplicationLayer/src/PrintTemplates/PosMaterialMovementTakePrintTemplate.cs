/*
 * Wraps a business-layer material-movement take print template for the application layer. The base
 * class serves the shared name, type and content properties, and this class keeps the same object
 * under its derived type for internal callers.
 */
using Ixritec.BusinessLayer.PrintTemplates;

namespace Ixritec.ApplicationLayer.PrintTemplates
{
    public class PosMaterialMovementTakePrintTemplate : PrintTemplate
    {
        private readonly BusinessLayer.PrintTemplates.PosMaterialMovementTakePrintTemplate _posMaterialMovementPrintTemplate;
        
        internal PosMaterialMovementTakePrintTemplate(BusinessLayer.PrintTemplates.PosMaterialMovementTakePrintTemplate posMaterialMovementPrintTemplate) : base(posMaterialMovementPrintTemplate)
        {
            _posMaterialMovementPrintTemplate = posMaterialMovementPrintTemplate;
        }

        /// <summary>
        /// Returns the derived business-layer type, so internal code needs no cast from the base
        /// BlPrintTemplate.
        /// </summary>
        internal BusinessLayer.PrintTemplates.PosMaterialMovementTakePrintTemplate BlPosMaterialMovementPrintTemplate => _posMaterialMovementPrintTemplate;
    }
}
