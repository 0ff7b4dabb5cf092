/*
 * Filter kinds for statistics. Sales team and customer come first, then groups named by area for
 * orders, compensations, booking sheet orders, outgoing payments, expenses and tasks.
 */
namespace Ixritec.ApplicationLayer.Statistics.Filters
{
    public enum StatisticsFilterType
    {
        SalesTeam,
        Customer,
        OrderType,
        OrderMyOnly,
        OrderStatus,
        OrderWholesaler,
        CompensationType,
        CompensationMyOnly,
        CompensationStatus,
        BookingSheetOrderType,
        BookingSheetOrderStatus,
        OutgoingPaymentType,
        OutgoingPaymentStatus,
        ExpenseType,
        ExpenseBudget,
        TaskType,
        TaskPriority,
        TaskMandatory
    }
}
