/*
 * Print template for the activities list. It hands every stored value unchanged to PrintTemplate
 * and only fixes Type to ActivitiesList, so code that switches on Type can select this layout.
 */
namespace Ixritec.BusinessLayer.PrintTemplates
{
    public class ActivitiesListPrintTemplate : PrintTemplate
    {
        #region Infrastructure

        /// <summary>
        /// Internal, so only code in this assembly can build these templates.
        /// </summary>
        internal ActivitiesListPrintTemplate(
            int printTemplateInternalId, string name, string friendlyName, PrintTemplateCompatibility compatibility, string version, byte[] content)
            : base(printTemplateInternalId, name, friendlyName, compatibility, version, content)
        {
        }

        #endregion
        #region Public properties

        public override PrintTemplateType Type
        {
        get { return PrintTemplateType.ActivitiesList; }
        }

        #endregion
    }
}
