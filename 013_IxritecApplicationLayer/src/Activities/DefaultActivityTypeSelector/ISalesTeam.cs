/*
 * Minimal sales team view that exposes only its internal id.
 */
namespace Ixritec.ApplicationLayer.Activities.DefaultActivityTypeSelector
{
    public interface ISalesTeam
    {
        int SalesTeamInternalId { get; }
    }
}
