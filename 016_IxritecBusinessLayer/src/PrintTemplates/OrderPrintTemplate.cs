/*
 * Print template for orders. It is a thin subclass that passes every constructor value to
 * PrintTemplate and reports Type as Order.
 */
namespace Ixritec.BusinessLayer.PrintTemplates
{
    public class OrderPrintTemplate : PrintTemplate
    {
        #region Infrastructure

        internal OrderPrintTemplate(
            int printTemplateInternalId, string name, string friendlyName,
            PrintTemplateCompatibility compatibility, string version, byte[] content)
            : base(printTemplateInternalId, name, friendlyName, compatibility, version, content)
        {
        }

        #endregion
        #region Public properties

        public override PrintTemplateType Type
        {
        // The same value is returned on every call, because nothing is stored for Type.
        get { return PrintTemplateType.Order; }
        }

        #endregion
    }
}
