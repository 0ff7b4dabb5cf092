/*
 * Records start-edit and finish-edit entries for a booking sheet order. It gives the shared
 * logging flow in DocumentOperationLog the order's id and its booking sheet definition id.
 */
using System.Threading.Tasks;
using Ixritec.ApplicationLayer.BookingSheets.Order;
using Ixritec.BusinessLayer.OperationLogs;

namespace Ixritec.ApplicationLayer.OperationLogs
{
    public class BookingSheetOrderOperationLog : DocumentOperationLog
    {
        private readonly EditableBookingSheetOrder _editableBookingSheetOrder;

        public BookingSheetOrderOperationLog(EditableBookingSheetOrder editableBookingSheetOrder) :
            base(OperationCode.GPSBookingSheetOrderStartEdit, OperationCode.GPSBookingSheetOrderFinishEdit)
        {
            _editableBookingSheetOrder = editableBookingSheetOrder;
        }

        /// <summary>
        /// Null while the order's internal id is null; otherwise that id is converted to long for
        /// the log entry.
        /// </summary>
        protected override long? DocumentId => _editableBookingSheetOrder.BookingSheetOrderInternalId == null ? (long?)null :
            (long)_editableBookingSheetOrder.BookingSheetOrderInternalId;

        protected override Task<int?> GetDefinitionIdAsync()
        {
            return Task.FromResult((int?)_editableBookingSheetOrder.BookingSheetDefinition.BookingSheetDefinitionInternalId);
        }
    }
}
