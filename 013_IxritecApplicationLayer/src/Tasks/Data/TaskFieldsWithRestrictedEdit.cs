/*
 * Task fields whose editing can be restricted: sales team, customer, user group, to-be-done-by and
 * to-fill-in.
 */
namespace Ixritec.ApplicationLayer.Tasks.Data
{
    public enum TaskFieldsWithRestrictedEdit
    {
        SalesTeam,
        Customer,

        UserGroup,
        ToBeDoneBy,
        ToFillIn
    }
}
