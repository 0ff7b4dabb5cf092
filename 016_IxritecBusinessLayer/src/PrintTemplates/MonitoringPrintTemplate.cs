/*
 * Print template for monitoring output. It only forwards the constructor values to PrintTemplate
 * and returns the constant Monitoring as its Type.
 */
namespace Ixritec.BusinessLayer.PrintTemplates
{
    public class MonitoringPrintTemplate : PrintTemplate
    {
        #region Infrastructure

        /// <summary>
        /// Internal, so only this assembly can create it, with the values it has loaded.
        /// </summary>
        internal MonitoringPrintTemplate(
            int printTemplateInternalId, string name, string friendlyName, PrintTemplateCompatibility compatibility, string version, byte[] content)
            : base(printTemplateInternalId, name, friendlyName, compatibility, version, content)
        {
        }

        #endregion
        #region Public properties

        public override PrintTemplateType Type
        {
        get { return PrintTemplateType.Monitoring; }
        }

        #endregion
    }
}
