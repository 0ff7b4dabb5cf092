/*
 * Image monitoring question whose StringToAnswer returns the raw string unchanged, so null or
 * empty input passes straight through.
 */
namespace Ixritec.BusinessLayer.Monitorings
{
    public class ImageMonitoringQuestion : MonitoringQuestion
    {
        internal ImageMonitoringQuestion(int monitoringId, int monitoringRowId) : base(monitoringId, monitoringRowId)
        {
        }

        public override MonitoringQuestionDataType DataType
        {
            get { return MonitoringQuestionDataType.Image; }
        }

        public string StringToAnswer(string rawString)
        {
            return rawString;
        }
    }
}
