/*
 * Records start-edit and finish-edit entries for a compensation draft. It gives
 * DocumentOperationLog the draft's internal id and, as the definition id, the codelist item id of
 * the draft's type.
 */
using System.Threading.Tasks;
using Ixritec.ApplicationLayer.Documents.Compensations;
using Ixritec.BusinessLayer.OperationLogs;

namespace Ixritec.ApplicationLayer.OperationLogs
{
    public class CompensationOperationLog : DocumentOperationLog
    {
        private readonly EditableCompensationDraft _compensationDraft;

        public CompensationOperationLog(EditableCompensationDraft compensationDraft) :
            base(OperationCode.GPSCompensationDraftStartEdit, OperationCode.GPSCompensationDraftFinishEdit)
        {
            _compensationDraft = compensationDraft;
        }

        protected override long? DocumentId => _compensationDraft.CompensationBlDraft.CompensationDraftInternalId == null ? (long?)null :
                (long)_compensationDraft.CompensationBlDraft.CompensationDraftInternalId;

        /// <summary>
        /// Awaits GetTypeAsync on every log call, so the draft's type is resolved again before each
        /// entry is written.
        /// </summary>
        protected override async Task<int?> GetDefinitionIdAsync()
        {
            var type = await _compensationDraft.GetTypeAsync();
            return type.Type.CodelistItemInternalId;
        }
    }
}
