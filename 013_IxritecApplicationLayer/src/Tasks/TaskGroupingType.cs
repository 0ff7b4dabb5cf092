/*
 * Ways to group tasks: None first at zero, then sales team, status, type and priority.
 */
namespace Ixritec.ApplicationLayer.Tasks
{
    public enum TaskGroupingType
    {
        None,
        SalesTeam,
        Status,
        Type,
        Priority
    }
}
