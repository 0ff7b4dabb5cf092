/*
 * Adapts DocumentOperationLog to an editable POS audit, using the PosAudit and PosAuditSave pair
 * and taking the audit's POS detail internal id as the document id.
 */
using System.Threading.Tasks;
using Ixritec.ApplicationLayer.PosMaterials.PosAudits;
using Ixritec.BusinessLayer.OperationLogs;

namespace Ixritec.ApplicationLayer.OperationLogs
{
    public class PosAuditOperationLog : DocumentOperationLog
    {
        private readonly EditablePosAudit _audit;

        public PosAuditOperationLog(EditablePosAudit audit) : base(OperationCode.PosAudit, OperationCode.PosAuditSave)
        {
            _audit = audit;
        }

        protected override long? DocumentId => _audit.BlPosAudit.PosDetailInternalId;

        /// <summary>
        /// Audits supply no definition id, so an already completed task holding null is returned.
        /// </summary>
        protected override Task<int?> GetDefinitionIdAsync()
        {
            return Task.FromResult(default(int?));
        }
    }
}
