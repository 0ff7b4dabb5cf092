/*
 * Carries a monitoring answer to be filled together with the asynchronous callback that saves it
 * and reports an EditableMonitoringAnswerSaveValidationStatus; both are fixed at construction and
 * exposed read-only.
 */
using System;
using System.Threading.Tasks;
using Ixritec.ApplicationLayer.Monitorings.Data;

namespace Ixritec.ApplicationLayer.Monitorings.Data
{
    public class FillMonitoringNeededEventArgs
    {
        private readonly EditableMonitoringAnswer _editableMonitoringAnswerToFill;
        private readonly Func<Task<EditableMonitoringAnswerSaveValidationStatus>> _saveFilledMonitoringAnswerAsync;

        /// <summary>
        /// Internal, so instances come only from this assembly; receivers get the answer and the
        /// save callback exactly as passed here, with no null checks.
        /// </summary>
        internal FillMonitoringNeededEventArgs(
            EditableMonitoringAnswer editableMonitoringAnswerToFill,
            Func<Task<EditableMonitoringAnswerSaveValidationStatus>> saveFilledMonitoringAnswerAsync)
        {
            _editableMonitoringAnswerToFill = editableMonitoringAnswerToFill;

            _saveFilledMonitoringAnswerAsync = saveFilledMonitoringAnswerAsync;
        }

        public EditableMonitoringAnswer MonitoringAnswerToFill
        {
            get { return _editableMonitoringAnswerToFill; }
        }

        public Func<Task<EditableMonitoringAnswerSaveValidationStatus>> SaveFilledMonitoringAnswerActionAsync
        {
            get { return _saveFilledMonitoringAnswerAsync; }
        }
    }
}
