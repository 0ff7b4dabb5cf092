/*
 * Wraps a business-layer monitoring print template, passing it to PrintTemplate and keeping a
 * typed reference for internal code; the constructor is public, so creation is not limited to this
 * assembly.
 */
namespace Ixritec.ApplicationLayer.PrintTemplates
{
    public class MonitoringPrintTemplate : PrintTemplate
    {
        private readonly BusinessLayer.PrintTemplates.MonitoringPrintTemplate _monitoringPrintTemplate;

        public MonitoringPrintTemplate(BusinessLayer.PrintTemplates.MonitoringPrintTemplate
            monitoringPrintTemplate) : base(monitoringPrintTemplate)
        {
            _monitoringPrintTemplate = monitoringPrintTemplate;
        }

        internal BusinessLayer.PrintTemplates.MonitoringPrintTemplate BlMonitoringPrintTemplate =>
            _monitoringPrintTemplate;
    }
}
