/*
 * Chooses the activity type to preselect for a new activity, reading teams and types only through
 * an ISalesTeamsDataProvider. For the current user it first takes the default type of the only
 * available team. Failing that, it takes the default type of the user's default team, if that team
 * is available, or else the lowest-sequenced default among all available teams. It falls back to
 * the lowest-sequenced type among all available types. For a subordinate it goes straight to that
 * fallback.
 */
using System.Collections.Generic;
using System.Linq;

namespace Ixritec.ApplicationLayer.Activities.DefaultActivityTypeSelector
{
    internal class DefaultActivityTypeSelector
    {
        public ICodelistItem GetDefaultActivityTypeForCurrentUser(ISalesTeamsDataProvider salesTeamsDataProvider)
        {
            ICodelistItem activityType;
            // Materialized once so that Count, Single and the later passes do not query the
            // provider again.
            IEnumerable<ISalesTeam> salesTeams = salesTeamsDataProvider.GetAvailableSalesTeams().ToList();
            if (salesTeams.Count() == 1)
            {
                activityType = salesTeamsDataProvider.GetSalesTeamDefaultActivityType(salesTeams.Single());
            }
            else
            {
                ISalesTeam defaultSalesTeam = salesTeamsDataProvider.GetDefaultSalesTeam();
                // The match relies on ISalesTeam.Equals; if the default team is not among the
                // available ones, its default type is ignored.
                ISalesTeam salesTeamOfSameType = salesTeams.FirstOrDefault(x => x.Equals(defaultSalesTeam));
                if (salesTeamOfSameType != null)
                {
                    activityType = salesTeamsDataProvider.GetSalesTeamDefaultActivityType(defaultSalesTeam);
                }
                else
                {
                    IEnumerable<ICodelistItem> salesTeamsDefaultActivityTypes = GetSalesTeamsDefaultActivityTypes(salesTeamsDataProvider, salesTeams);
                    activityType = GetActivityTypeWithLowestSeqNo(salesTeamsDefaultActivityTypes);
                }
            }
            // Any branch may yield null, for example when the chosen team has no default type or
            // no team has one, so the search widens to all available types. The result is still
            // null if that list is empty too.
            if (activityType == null)
            {
                activityType = GetDefaultActivityTypeFromAllAvailableTypes(salesTeamsDataProvider);
            }

            return activityType;
        }

        public ICodelistItem GetDefaultActivityTypeForSubordinate(ISalesTeamsDataProvider salesTeamsDataProvider)
        {
            return GetDefaultActivityTypeFromAllAvailableTypes(salesTeamsDataProvider);
        }

        private ICodelistItem GetActivityTypeWithLowestSeqNo(IEnumerable<ICodelistItem> activityTypes)
        {
            // Items without a sequence number sort last. For example, 5, null and 2 order as 2, 5,
            // null, giving the item numbered 2. Ties keep input order because OrderBy is stable,
            // and an empty input gives null.
            return activityTypes.OrderBy(x => x.SequenceNumber ?? int.MaxValue).FirstOrDefault();
        }

        private ICodelistItem GetDefaultActivityTypeFromAllAvailableTypes(ISalesTeamsDataProvider salesTeamsDataProvider)
        {
            IEnumerable<ICodelistItem> activityTypes = salesTeamsDataProvider.GetAllAvailableActivityTypes();
            return GetActivityTypeWithLowestSeqNo(activityTypes);
        }

        private IEnumerable<ICodelistItem> GetSalesTeamsDefaultActivityTypes(ISalesTeamsDataProvider salesTeamsDataProvider, IEnumerable<ISalesTeam> salesTeams)
        {
            List<ICodelistItem> activityTypes = new List<ICodelistItem>();
            foreach (ISalesTeam salesTeam in salesTeams)
            {
                ICodelistItem defaultActivityType = salesTeamsDataProvider.GetSalesTeamDefaultActivityType(salesTeam);
                if (defaultActivityType != null)
                {
                    activityTypes.Add(defaultActivityType);
                }
            }

            return activityTypes;
        }
    }
}
