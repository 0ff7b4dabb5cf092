/*
 * Wraps a KpiSqlFactory that it creates itself and forwards every call to it. The relevance tests
 * and the customer filter SQL pass on only their own arguments. The filter and sort SQL methods
 * also pass the UserGamificationData that Invalidate stores, so Invalidate must run before
 * GetFilterSqlAsync or GetSortBySqlAsync, or those calls receive null data. The DbParameter lists
 * go to the factory unchanged.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using Ixritec.ApplicationLayer.Gamification.Components;
using Ixritec.ApplicationLayer.Gamification.JsonSerializableData.Get;
using Ixritec.BusinessLayer.Infrastructure.Database.DbWrappers;

namespace Ixritec.ApplicationLayer.Gamification.Filters
{
    internal class CustomerFilterProvider
    {
        /// <summary>
        /// Null until Invalidate is first called, and replaced as a whole on each later call.
        /// </summary>
        private UserGamificationData _gamificationData;
        private readonly KpiSqlFactory _kpiSqlFactory;

        internal CustomerFilterProvider()
        {
            _kpiSqlFactory = new KpiSqlFactory();
        }

        internal async Task<bool> GetIsKpiRelevantToGameContextAsync(GameKpi gameKpi, GameContext context)
        {
            return await _kpiSqlFactory.TestKpiAgainstGameContextAsync(gameKpi, context);
        }

        internal async Task<bool> GetIsKpiRelevantToTempObjectAsync(GameKpi gameKpi, string tempObjectId)
        {
            return await _kpiSqlFactory.TestKpiTemporaryObject(gameKpi, tempObjectId);
        }

        internal async Task<string> GetFilterSqlAsync(GameContext context, bool positive, List<DbParameter> parameters)
        {
            return await _kpiSqlFactory.GetFilterSqlAsync(_gamificationData, context, positive, parameters);
        }

        internal async Task<string> GetFilterCustomersSqlAsync(GameKpi gameKpi, GameContext gameContext, List<DbParameter> parameters)
        {
            return await _kpiSqlFactory.GetFilterForCustomersKpiAsync(gameKpi, gameContext, parameters);
        }

        internal async Task<string> GetSortBySqlAsync(GameContext context, List<DbParameter> parameters)
        {
            return await _kpiSqlFactory.GetSortBySqlAsync(_gamificationData, context, parameters);
        }

        public void Invalidate(UserGamificationData gamificationData, bool fullInvalidate)
        {
            _gamificationData = gamificationData;
            // fullInvalidate is only passed on here; what the factory clears for each value is
            // decided inside the factory.
            _kpiSqlFactory.Invalidate(fullInvalidate);
        }
    }
}
