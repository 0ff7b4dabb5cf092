/*
 * Print template whose Type is always Recommendation. Its internal constructor forwards the loaded
 * id, names, compatibility, version and content to PrintTemplate, as PrintTemplateFactory calls
 * it.
 */
namespace Ixritec.BusinessLayer.PrintTemplates
{
   public class RecommendationPrintTemplate : PrintTemplate
   {
      internal RecommendationPrintTemplate(int printTemplateInternalId, string name, string friendlyName, PrintTemplateCompatibility compatibility, string version, byte[] content) : base(printTemplateInternalId, name, friendlyName, compatibility, version, content)
      {
      }

      public override PrintTemplateType Type
      {
         get { return PrintTemplateType.Recommendation; }
      }
   }
}
