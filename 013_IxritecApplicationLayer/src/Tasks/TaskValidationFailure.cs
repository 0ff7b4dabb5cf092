/*
 * Task validation failures. EmptySubject is explicitly zero, so a default-initialized value reads
 * as EmptySubject. The remaining members cover date order and sales team membership.
 */
namespace Ixritec.ApplicationLayer.Tasks
{
    public enum TaskValidationFailure
    {
        EmptySubject = 0,
        EmptyValidFrom,
        ValidTillDateIsSoonerThanValidFromDate,
        DeadlineDateIsSoonerThanValidFromDate,
        ValidTillDateIsSoonerThanDeadlineDate,
        UserGroupNotFromSalesTeam,
        CustomerNotFromSalesTeam,
        AssignedObjectNotFromSalesTeamOrNotAssignedToCustomer
    }
}
