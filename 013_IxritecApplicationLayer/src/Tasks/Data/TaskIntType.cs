/*
 * Task kinds by what they link to: a form, a monitoring, a POS audit, a booking sheet, or nothing.
 */
namespace Ixritec.ApplicationLayer.Tasks.Data
{
    public enum TaskIntType
    {
        LinkedToForm,
        LinkedToMonitoring,
        LinkedToPosAudit,
        LinkedToBookingSheet,
        Unlinked
    }
}
