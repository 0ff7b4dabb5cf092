/*
 * Supplies the data for choosing a default activity type: all available types, the available
 * teams, the default team, and each team's default type.
 */
using Ixritec.BusinessLayer.Codelists;
using System.Collections.Generic;

namespace Ixritec.ApplicationLayer.Activities.DefaultActivityTypeSelector
{
    internal interface ISalesTeamsDataProvider
    {
        #region Public methods

        IEnumerable<ICodelistItem> GetAllAvailableActivityTypes();

        IEnumerable<ISalesTeam> GetAvailableSalesTeams();

        ISalesTeam GetDefaultSalesTeam();

        ICodelistItem GetSalesTeamDefaultActivityType(ISalesTeam salesTeam);

        #endregion
    }
}
