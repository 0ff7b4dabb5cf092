/*
 * Kinds a step can be assigned to, numbered 0 to 6.
 */
namespace Ixritec.BusinessLayer.Activities
{
    public enum ActivityStepAssignmentType
    {
        Form = 0,
        Monitoring = 1,
        Planogram = 2,
        OrderTemplate = 3,
        Task = 4,
        BookingSheet = 5,
        SalesFolderDocument = 6
    }
}
