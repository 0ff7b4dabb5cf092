/*
 * All statistic kinds, grouped by blank lines: orders with monitoring and form counts,
 * receivables, compensations, booking sheet orders, outgoing payments, time tracking, expenses,
 * tasks together with Expense, configuration built-in, and recommendations.
 */
namespace Ixritec.ApplicationLayer.Statistics
{
    public enum StatisticType
    {
        /// <summary>
        /// Values are implicit and start at zero, so inserting a member shifts every later value.
        /// Here OrderNetValueWithoutTax is 0, ReceivablesCleared is 13, and the last member is 30.
        /// </summary>
        OrderNetValueWithoutTax,
        OrderNetValueWithTax,
        OrderBaseValue,
        NumberOfOrders,
        SalesTrend,
        TopSalesByOrderType,
        SalesByOrderType,
        TopProductCategories,
        TopOrdersByValue,
        SalesValueByCategory,
        ItemWeightByCategory,
        MonitoringFilled,
        FormsFilled,

        ReceivablesCleared,

        TotalValueGivenWithTax,
        TotalValueGivenWithoutTax,
        TotalValueTakenWithTax,
        TotalValueTakenWithoutTax,
        TotalValueTakenByReason,
        NumberOfCompensations,

        NumberOfBookingSheetOrder,
        TotalValueBookingSheetOrder,
        TotalRebateBookingSheetOrder,

        TotalValueOutgoingPayment,

        TimeTrackingPerCostCenter,

        TotalValueExpense,

        CompletedTask,
        Expense,

        ConfigurationBuildIn,

        NumberOfRecommendations,
        TotalValueOfSuccessfullyAddressedRecommendations
    }
}
