/*
 * Print template for point-of-sale material taken back, the take direction. It forwards all values
 * to PrintTemplate and returns PosMaterialMovementTake as its Type.
 */
namespace Ixritec.BusinessLayer.PrintTemplates
{
    public class PosMaterialMovementTakePrintTemplate : PrintTemplate
    {
        #region Infrastructure

        internal PosMaterialMovementTakePrintTemplate(
            int printTemplateInternalId, string name, string friendlyName, PrintTemplateCompatibility compatibility, string version, byte[] content)
            : base(printTemplateInternalId, name, friendlyName, compatibility, version, content)
        {
        }

        #endregion
        #region Public properties

        public override PrintTemplateType Type
        {
            // This is the only difference from the give template.
            get { return PrintTemplateType.PosMaterialMovementTake; }
        }

        #endregion
    }
}
