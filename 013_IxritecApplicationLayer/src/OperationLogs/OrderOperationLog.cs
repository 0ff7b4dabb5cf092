/*
 * Adapts DocumentOperationLog to an editable order draft, using the Order and OrderSave pair. The
 * draft's order internal id serves as the document id, and the code-list item id of the draft's
 * type serves as the definition id.
 */
using System.Threading.Tasks;
using Ixritec.ApplicationLayer.Documents.Orders;
using Ixritec.BusinessLayer.OperationLogs;

namespace Ixritec.ApplicationLayer.OperationLogs
{
    public class OrderOperationLog : DocumentOperationLog
    {
        private readonly EditableOrderDraft _orderDraft;

        public OrderOperationLog(EditableOrderDraft orderDraft) : base(OperationCode.Order, OperationCode.OrderSave)
        {
            _orderDraft = orderDraft;
        }

        protected override long? DocumentId => _orderDraft.BlOrderDraft.OrderInternalId;

        protected override async Task<int?> GetDefinitionIdAsync()
        {
            // The type is looked up asynchronously through the draft each time the definition id
            // is requested.
            return (await _orderDraft.GetTypeAsync()).Type.CodelistItemInternalId;
        }
    }
}
