/*
 * Reasons finishing an activity is refused: status, orders without a no-order reason, mandatory
 * forms, monitorings and tasks, uncompleted high-priority items, locked steps, out-of-position
 * checks, unpaid receivables due today, and a non-empty shopping list.
 */
namespace Ixritec.ApplicationLayer.Activities.ActivityActionsValidations
{
    public enum FinishActivityValidationFailure
    {
        WrongActivityStatus,
        OrderNotFilledAndNoNoOrderReasonSelected,
        MandatoryFormNotFilled,
        MandatoryMonitoringNotFilled,
        MandatoryTaskNotFilled,
        MonitoringForDigitalMerchandisingNotSubbitted,
        HighPriorityTaskNotCompleted,
        UnfinishedOrders,
        ShoppingListNotEmpty,
        LockedActivityStepsNotCompleted,
        ActivityOutOfPosition,
        NoOutOfPositionReasonSelected,
        ReceivablesIssuedAndDueTodayAreUnpaid,
        HighPriorityMonitoringsNotCompleted,
        HighPriorityFormsNotCompleted,
        HighPriorityBookingSheetsNotCompleted,
        HighPriorityRecommendationsNotCompleted
    }
}
