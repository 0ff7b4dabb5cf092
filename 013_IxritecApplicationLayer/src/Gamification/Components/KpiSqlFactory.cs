using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Threading.Tasks;
using Newtonsoft.Json;
using Ixritec.ApplicationLayer.Core.AyncSupport;
using Ixritec.ApplicationLayer.Gamification.Filters;
using Ixritec.ApplicationLayer.Gamification.JsonSerializableData.Config;
using Ixritec.ApplicationLayer.Gamification.JsonSerializableData.Get;
using Ixritec.BusinessLayer.Gamification;
using Ixritec.BusinessLayer.Infrastructure;
using Ixritec.BusinessLayer.Infrastructure.Database.DbWrappers;

namespace Ixritec.ApplicationLayer.Gamification.Components
{
    /// <summary>
    /// Builds the SQL of the quests from the KPI definitions (configuration item
    /// "GamificationKpiDefinitions", keyed by the metric name of a quest) and the quest's own data,
    /// and answers whether a quest belongs to a context or to a temporary object. The definitions
    /// and the built queries are cached until Invalidate.
    /// </summary>
    class KpiSqlFactory
    {
        private const string ConfigurationItemKpiDefinitions = "GamificationKpiDefinitions";

        private readonly JsonConfigurationRepository _configurationRepository;
        private readonly Dictionary<int, SqlData> _sqlDataCache;
        private KpiDefinitions _kpiDefinitions;

        internal KpiSqlFactory()
        {
            _configurationRepository = new JsonConfigurationRepository();
            _sqlDataCache = new Dictionary<int, SqlData>();
        }

        /// <summary>
        /// Null when the quest has no definition or no data.
        /// </summary>
        internal async Task<SqlData> GetSqlAsync(GameKpi gameKpi)
        {
            SqlData sqlData;
            if (!_sqlDataCache.TryGetValue(gameKpi.Id, out sqlData))
            {
                var kpiDefinition = await GetKpiDefinitionAsync(gameKpi);
                sqlData = kpiDefinition != null ? new KpiSqlBuilderBase(gameKpi.KpiData, kpiDefinition).Build() : null;
                _sqlDataCache[gameKpi.Id] = sqlData;
            }

            return sqlData;
        }

        /// <summary>
        /// A quest whose definition puts no condition on the context belongs to every context.
        /// </summary>
        internal async Task<bool> TestKpiAgainstGameContextAsync(GameKpi gameKpi, GameContext context)
        {
            var kpiDefinition = await GetKpiDefinitionAsync(gameKpi);
            if (kpiDefinition == null)
            {
                return false;
            }

            var builder = new KpiSqlBuilderContextWithSqlParameter(gameKpi.KpiData, kpiDefinition, context);
            var sqlWrapper = builder.BuildSql();
            if (sqlWrapper.IsEmpty())
            {
                return true;
            }

            int? belongs = null;
            var parameters = context.GameContextFields.Select(x => x.DbParameter).ToList();
            parameters.AddRange(builder.Parameters);
            await CustomTaskScheduler.Schedule(() => belongs = new KpiValueQueryExecutor().GetKpiBelongsToContext(sqlWrapper.Build(), parameters));

            return belongs.GetValueOrDefault() > 0;
        }

        internal async Task<bool> TestKpiTemporaryObject(GameKpi gameKpi, string tempObjectId)
        {
            var kpiDefinition = await GetKpiDefinitionAsync(gameKpi);
            var sqlData = kpiDefinition != null ? new KpiSqlBuilderTemp(gameKpi.KpiData, kpiDefinition).Build() : null;
            if (sqlData == null)
            {
                return false;
            }

            int? belongs = null;
            var parameters = sqlData.SqlParameters.Select(x => x.GetAsDbParameter()).ToList();
            parameters.Add(new DbStringParameter(KpiSqlBuilderTemp.ParameterTempId, tempObjectId, true));
            await CustomTaskScheduler.Schedule(() => belongs = new KpiValueQueryExecutor().GetKpiBelongsToTempObject(sqlData.Sql, parameters));

            return belongs.GetValueOrDefault() > 0;
        }

        /// <summary>
        /// A condition, starting with "and", on the objects of the context for which the quest
        /// counts; empty when the quest puts no condition on them. Its filter values are added to
        /// the parameters.
        /// </summary>
        internal async Task<string> GetFilterForCustomersKpiAsync(GameKpi gameKpi, GameContext gameContext, List<DbParameter> parameters)
        {
            var existsQuery = await GetExistsQueryAsync(gameKpi, gameContext, parameters);
            return existsQuery != null ? " and " + existsQuery : string.Empty;
        }

        /// <summary>
        /// A condition, starting with "and", on the objects of the context with (positive) or
        /// without any quest of the active games. The quests' filter values are added to the
        /// parameters.
        /// </summary>
        internal async Task<string> GetFilterSqlAsync(UserGamificationData gamificationData, GameContext context, bool positive, List<DbParameter> parameters)
        {
            var existsQueries = (await GetExistsQueriesAsync(gamificationData, context, parameters)).Select(x => x.Item2).ToList();
            string result;
            if (existsQueries.Any())
            {
                result = (positive ? " and (" : " and not (") + string.Join(" or ", existsQueries) + ")";
            }
            else
            {
                result = positive ? " and 1 = 0" : string.Empty;
            }

            return result;
        }

        /// <summary>
        /// An expression giving the points an object of the context can still collect in the active
        /// games; it is sorted on descending. The points and filter values of each quest are added
        /// to the parameters.
        /// </summary>
        internal async Task<string> GetSortBySqlAsync(UserGamificationData gamificationData, GameContext context, List<DbParameter> parameters)
        {
            var sortBy = new StringBuilder("(0");
            foreach (var existsQuery in await GetExistsQueriesAsync(gamificationData, context, parameters))
            {
                var points = new DbIntParameter("questPoints" + parameters.Count, existsQuery.Item1.GetDisplayPoints());
                parameters.Add(points);
                sortBy.Append($" + (case when {existsQuery.Item2} then @{points.Name} else 0 end)");
            }

            return sortBy.Append(")").ToString();
        }

        internal void Invalidate(bool fullInvalidate)
        {
            _sqlDataCache.Clear();
            if (fullInvalidate)
            {
                _kpiDefinitions = null;
            }
        }

        private async Task<List<System.Tuple<GameKpi, string>>> GetExistsQueriesAsync(UserGamificationData gamificationData, GameContext context, List<DbParameter> parameters)
        {
            var result = new List<System.Tuple<GameKpi, string>>();
            if (gamificationData != null)
            {
                foreach (var game in gamificationData.GetActiveGames())
                {
                    foreach (var gameKpi in game.Kpis.Where(x => context.GetIsKpiValidForContext(x, game)))
                    {
                        var existsQuery = await GetExistsQueryAsync(gameKpi, context, parameters);
                        if (existsQuery != null)
                        {
                            result.Add(System.Tuple.Create(gameKpi, existsQuery));
                        }
                    }
                }
            }

            return result;
        }

        /// <summary>
        /// The context query of the quest with the context values put in place, as "exists (...)";
        /// null when there is none. Its filter values are added to the parameters.
        /// </summary>
        private async Task<string> GetExistsQueryAsync(GameKpi gameKpi, GameContext gameContext, List<DbParameter> parameters)
        {
            var kpiDefinition = await GetKpiDefinitionAsync(gameKpi);
            if (kpiDefinition == null)
            {
                return null;
            }

            var sqlWrapper = new KpiSqlBuilderContextWithValue(gameKpi.KpiData, kpiDefinition, gameContext) { Parameters = parameters }.BuildSql();
            return sqlWrapper.IsEmpty() ? null : "exists (" + sqlWrapper.Build() + ")";
        }

        private async Task<KpiDefinition> GetKpiDefinitionAsync(GameKpi gameKpi)
        {
            if (_kpiDefinitions == null)
            {
                string json = null;
                await CustomTaskScheduler.Schedule(() => _configurationRepository.InitConfiguration(ConfigurationItemKpiDefinitions, out json));
                _kpiDefinitions = json != null ? JsonConvert.DeserializeObject<KpiDefinitions>(json) : null;
            }

            KpiDefinition kpiDefinition = null;
            if (gameKpi.KpiData != null && gameKpi.MetricName != null && _kpiDefinitions?.Definitions != null)
            {
                _kpiDefinitions.Definitions.TryGetValue(gameKpi.MetricName, out kpiDefinition);
            }

            return kpiDefinition;
        }
    }
}
