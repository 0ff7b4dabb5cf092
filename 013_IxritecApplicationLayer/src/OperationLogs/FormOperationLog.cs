/*
 * Records start-edit and finish-edit entries for a form answer, giving DocumentOperationLog the
 * answer's internal id and its form definition id.
 */
using System.Threading.Tasks;
using Ixritec.ApplicationLayer.Forms;
using Ixritec.BusinessLayer.OperationLogs;

namespace Ixritec.ApplicationLayer.OperationLogs
{
    public class FormOperationLog : DocumentOperationLog
    {
        private readonly EditableFormAnswer _formAnswer;

        public FormOperationLog(EditableFormAnswer formAnswer) :
            base(OperationCode.GPSFormAnswerStartEdit, OperationCode.GPSFormAnswerFinishEdit)
        {
            _formAnswer = formAnswer;
        }

        /// <summary>
        /// Null while the answer's internal id is null; otherwise that id is converted to long, the
        /// type DocumentOperationLog expects.
        /// </summary>
        protected override long? DocumentId => _formAnswer.BlFormAnswer.AnswerInternalId == null ? (long?)null :
                (long)_formAnswer.BlFormAnswer.AnswerInternalId;

        protected override Task<int?> GetDefinitionIdAsync()
        {
            return Task.FromResult((int?)_formAnswer.FormDefinition.FormDefinitionBl.FormDefinitionInternalId);
        }
    }
}
