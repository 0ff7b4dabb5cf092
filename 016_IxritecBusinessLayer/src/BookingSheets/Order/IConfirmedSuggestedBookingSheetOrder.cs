/*
 * Internal contract exposing product groups and an edit flag, plus a confirmed-rebate
 * recalculation.
 */
namespace Ixritec.BusinessLayer.BookingSheets.Order
{
    internal interface IConfirmedSuggestedBookingSheetOrder
    {
        ConfirmedSuggestedBookingSheetOrderProductGroupCollection ProductGroups { get; }
        bool IsEdit { get; }

        void RecalculateConfirmedRebate();
    }
}
