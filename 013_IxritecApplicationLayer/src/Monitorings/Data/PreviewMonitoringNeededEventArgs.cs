/*
 * Carries the historical monitoring answer that should be previewed. The answer is set in the
 * constructor and exposed through a read-only property, and the class does not derive from
 * EventArgs.
 */
namespace Ixritec.ApplicationLayer.Monitorings.Data
{
    public class PreviewMonitoringNeededEventArgs
    {
        private readonly HistoricalMonitoringAnswer _historicalMonitoringAnswerToPreview;

        public PreviewMonitoringNeededEventArgs(HistoricalMonitoringAnswer historicalMonitoringAnswerToPreview)
        {
            _historicalMonitoringAnswerToPreview = historicalMonitoringAnswerToPreview;
        }


        public HistoricalMonitoringAnswer MonitoringAnswerToPreview
        {
            get { return _historicalMonitoringAnswerToPreview; }
        }
    }
}
