/*
 * Represents one open start operation on the stack kept by OperationLogsManager: its code, id and
 * reference id, plus the log record written when it was opened. Two items are equal when they are
 * the same reference or have the same Code and Id; RefInternalId is not compared.
 */
using Ixritec.BusinessLayer.OperationLogs;

namespace Ixritec.ApplicationLayer.OperationLogs
{
    internal class OperationLogStackItem
    {
        internal OperationLogStackItem(OperationCode code, int id, long? refInternalId)
        {
            Code = code;
            Id = id;
            RefInternalId = refInternalId;
        }

        internal OperationCode Code { get; }
        internal int Id { get; }
        internal long? RefInternalId { get; }
        /// <summary>
        /// Filled in after the start entry has been logged; the matching end entry passes it to the
        /// business-layer Log call.
        /// </summary>
        internal BusinessLayer.OperationLogs.OperationLog OperationLog { get; set; }

        public override bool Equals(object obj)
        {
            var isEquals = false;
            var item = obj as OperationLogStackItem;
            if (item != null)
            {
                isEquals = base.Equals(obj);
                if (!isEquals)
                {
                    // Example: (VisitStart, 5, 10) and (VisitStart, 5, null) are equal, because
                    // only Code and Id are compared once the reference check fails.
                    isEquals = Code == item.Code && Id == item.Id;
                }
            }

            return isEquals;
        }
    }
}
