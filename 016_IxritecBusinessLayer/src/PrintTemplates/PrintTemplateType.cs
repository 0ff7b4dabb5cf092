/*
 * Document kinds a print template can render, from orders and payments to audits, activity lists
 * and recommendations, valued 0 to 12 in declaration order.
 */
namespace Ixritec.BusinessLayer.PrintTemplates
{
    public enum PrintTemplateType
    {
        Order,
        Payment,
        BookingSheetOfficial,
        BookingSheetSuggested,
        Compensation,
        Monitoring,
        ReceivablePayment,
        PosMaterialMovementGive,
        PosMaterialMovementTake,
        PosAudit,
        ActivitiesList,
        CustomerExtendedSummary,
        Recommendation
    }
}
