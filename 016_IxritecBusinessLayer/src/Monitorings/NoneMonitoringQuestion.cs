/*
 * Monitoring question with no answer data: it passes both ids to the base constructor and reports
 * the None data type.
 */
namespace Ixritec.BusinessLayer.Monitorings
{
    public class NoneMonitoringQuestion : MonitoringQuestion
    {
        internal NoneMonitoringQuestion(int monitoringId, int monitoringRowId) : base(monitoringId, monitoringRowId)
        {
        }

        public override MonitoringQuestionDataType DataType
        {
            get { return MonitoringQuestionDataType.None; }
        }
    }
}
