/*
 * Records start-edit and finish-edit entries for a monitoring answer, giving DocumentOperationLog
 * the answer's internal id and its monitoring definition id.
 */
using System.Threading.Tasks;
using Ixritec.ApplicationLayer.Monitorings;
using Ixritec.BusinessLayer.OperationLogs;

namespace Ixritec.ApplicationLayer.OperationLogs
{
    public class MonitoringOperationLog : DocumentOperationLog
    {
        private readonly EditableMonitoringAnswer _monitoringAnswer;

        public MonitoringOperationLog(EditableMonitoringAnswer monitoringAnswer) :
            base(OperationCode.GPSMonitoringAnswerStartEdit, OperationCode.GPSMonitoringAnswerFinishEdit)
        {
            _monitoringAnswer = monitoringAnswer;
        }

        /// <summary>
        /// Null while the answer's internal id is null; otherwise that id is converted to long.
        /// </summary>
        protected override long? DocumentId => _monitoringAnswer.BlEditableMonitoringAnswer.MonitoringAnswerInternalId == null ? (long?)null :
                (long)_monitoringAnswer.BlEditableMonitoringAnswer.MonitoringAnswerInternalId;

        /// <summary>
        /// Returns a completed task wrapping a value read synchronously from the attached
        /// monitoring definition.
        /// </summary>
        protected override Task<int?> GetDefinitionIdAsync()
        {
            return Task.FromResult((int?)_monitoringAnswer.MonitoringDefinition.MonitoringDefinitionInternalId);
        }
    }
}
