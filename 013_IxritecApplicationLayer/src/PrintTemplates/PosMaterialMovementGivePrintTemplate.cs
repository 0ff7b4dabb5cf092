/*
 * Wraps a business-layer material movement give template, handing it to PrintTemplate and keeping
 * a typed reference for code in this assembly.
 */
namespace Ixritec.ApplicationLayer.PrintTemplates
{
    public class PosMaterialMovementGivePrintTemplate : PrintTemplate
    {
        private readonly BusinessLayer.PrintTemplates.PosMaterialMovementGivePrintTemplate
            _posMaterialMovementPrintTemplate;

        internal PosMaterialMovementGivePrintTemplate(
            BusinessLayer.PrintTemplates.PosMaterialMovementGivePrintTemplate posMaterialMovementPrintTemplate) : base(
            posMaterialMovementPrintTemplate)
        {
            _posMaterialMovementPrintTemplate = posMaterialMovementPrintTemplate;
        }

        /// <summary>
        /// Despite its shorter name, this property returns the PosMaterialMovementGivePrintTemplate
        /// stored at construction.
        /// </summary>
        internal BusinessLayer.PrintTemplates.PosMaterialMovementGivePrintTemplate BlPosMaterialMovementPrintTemplate =>
            _posMaterialMovementPrintTemplate;
    }
}
