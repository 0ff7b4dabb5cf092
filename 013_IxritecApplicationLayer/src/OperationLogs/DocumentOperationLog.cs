/*
 * Base for logging the start and finish of editing a document. Subclasses supply the document id
 * and an async definition id. Each log call fetches the definition id, then passes its operation
 * code, a per-instance id, the document id and the definition id to the session's
 * OperationLogsManager.
 */
using System.Threading.Tasks;
using Ixritec.BusinessLayer.OperationLogs;

namespace Ixritec.ApplicationLayer.OperationLogs
{
    public abstract class DocumentOperationLog
    {
        private readonly OperationCode _startOperationCode;
        private readonly OperationCode _finishOperationCode;
        private int? _id;

        protected DocumentOperationLog(OperationCode startOperationCode, OperationCode finishOperationCode)
        {
            _startOperationCode = startOperationCode;
            _finishOperationCode = finishOperationCode;
        }

        /// <summary>
        /// Cached from GetHashCode on first use, so the start and finish entries from one instance
        /// carry the same id.
        /// </summary>
        private int Id
        {
            get
            {
                if (_id == null)
                {
                    _id = GetHashCode();
                }

                return _id.Value;
            }
        }

        protected abstract long? DocumentId { get; }

        public async Task LogStartEditAsync()
        {
            var defId = await GetDefinitionIdAsync();
            await ApplicationSessionContext.Instance.OperationLogsManager.LogAsync(_startOperationCode, Id, DocumentId, defId);
        }

        public async Task LogFinishEditAsync()
        {
            var defId = await GetDefinitionIdAsync();
            await ApplicationSessionContext.Instance.OperationLogsManager.LogAsync(_finishOperationCode, Id, DocumentId, defId);
        }

        protected abstract Task<int?> GetDefinitionIdAsync();
    }
}
