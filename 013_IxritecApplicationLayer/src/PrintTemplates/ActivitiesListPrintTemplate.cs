/*
 * Adapts a business-layer activities list print template to the application layer: the constructor
 * hands it to the PrintTemplate base and keeps a typed reference, which internal code reads
 * through BlActivitiesListPrintTemplate.
 */
namespace Ixritec.ApplicationLayer.PrintTemplates
{
    public class ActivitiesListPrintTemplate : PrintTemplate
    {
        private readonly BusinessLayer.PrintTemplates.ActivitiesListPrintTemplate _activitiesListPrintTemplate;

        internal ActivitiesListPrintTemplate(BusinessLayer.PrintTemplates.ActivitiesListPrintTemplate
            activitiesListPrintTemplate) : base(activitiesListPrintTemplate)
        {
            _activitiesListPrintTemplate = activitiesListPrintTemplate;
        }

        internal BusinessLayer.PrintTemplates.ActivitiesListPrintTemplate BlActivitiesListPrintTemplate =>
            _activitiesListPrintTemplate;
    }
}
