/*
 * Criteria a task list can be filtered by, from sales team through to deadline.
 */
namespace Ixritec.ApplicationLayer.Tasks.Filters
{
    public enum TaskFilterType
    {
        SalesTeam,
        Status,
        Type,
        Priority,
        Mandatory,
        Deadline
    }
}
