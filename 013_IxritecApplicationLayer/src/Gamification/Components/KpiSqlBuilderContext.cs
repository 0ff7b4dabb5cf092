/*
 * Builds KPI SQL for a game context, using a custom SQL part or condition only when the current
 * GameContext holds a value for the field named by that part's Context. Filter values become
 * numbered SQL parameters gathered in Parameters, which the caller must pass along with the built
 * SQL. The overrides give the base KpiSqlBuilder the context-specific SQL data for base parts,
 * additional configs and filters.
 */
using System.Collections.Generic;
using Ixritec.ApplicationLayer.Gamification.Filters;
using Ixritec.ApplicationLayer.Gamification.JsonSerializableData.Config;
using Ixritec.ApplicationLayer.Gamification.JsonSerializableData.Get;
using Ixritec.BusinessLayer.Infrastructure.Database.DbWrappers;

namespace Ixritec.ApplicationLayer.Gamification.Components
{
    internal abstract class KpiSqlBuilderContext : KpiSqlBuilder
    {
        protected const string PlaceholderContext = "{{context}}";

        /// <summary>
        /// Its field values decide which context parts and conditions are included.
        /// </summary>
        protected readonly GameContext GameContext;

        /// <summary>
        /// The filter values of the built SQL, passed with it; queries joined into one statement
        /// share one list, so the parameter names stay distinct.
        /// </summary>
        internal List<DbParameter> Parameters { get; set; } = new List<DbParameter>();

        internal KpiSqlBuilderContext(KpiData kpiData, KpiDefinition kpiDefinition, GameContext gameContext) :
            base(kpiData, kpiDefinition)
        {
            GameContext = gameContext;
        }

        /// <summary>
        /// Each custom data context whose field has a value in GameContext is added in list order;
        /// a null list or no matching field returns a wrapper with no parts added.
        /// </summary>
        internal KpiSqlWrapper BuildCustomSql()
        {
            KpiSqlWrapper sqlWrapper = new KpiSqlWrapper();
            List<KpiCustomDataContextSql> customDataContexts = KpiData.CustomData.CustomDataContexts;
            if (customDataContexts != null)
            {
                foreach (KpiCustomDataContextSql context in customDataContexts)
                {
                    GameContextFieldType gameContextFieldType =
                        GameContextField.GetGameContextFieldTypeByName(context.Context);
                    if (GameContext.ContainsFieldValue(gameContextFieldType))
                    {
                        AddQueryPart(context, sqlWrapper, null, context, null);
                    }
                }
            }

            return sqlWrapper;
        }

        internal override void AddBaseQueryParts(KpiDefinition kpiDefinition, KpiSqlWrapper kpiSqlWrapper)
        {
            AddQueryPart(kpiDefinition.CustomDataContext, kpiSqlWrapper);
        }

        internal override List<KpiCustomSqlData> GetAdditionalConfigSqlData(
            AdditionalConfigDefinition configDefinition)
        {
            return new List<KpiCustomSqlData> {configDefinition.CustomDataContext};
        }

        internal override List<KpiCustomSqlData> GetFilterSqlData(KpiFilterDefinition filterDefinition)
        {
            return new List<KpiCustomSqlData> {filterDefinition.CustomDataContext};
        }

        internal override string ReplaceValuePlaceholder(IKpiFilter filter, SqlParameterType valueType)
        {
            // The name is numbered by the list size before adding, so the first filter gets
            // kpiFilterValue0 and the next kpiFilterValue1, keeping names distinct while the list
            // is shared.
            DbParameter parameter = new SqlParameter($"@kpiFilterValue{Parameters.Count}", filter.Value, filter.Json, valueType).GetAsDbParameter();
            Parameters.Add(parameter);
            // The name is prefixed with "@" so the SQL text can refer to the parameter.
            return "@" + parameter.Name;
        }

        internal override bool ShouldAddToConditions(KpiCustomSqlData kpiCustomSqlData)
        {
            bool shouldAdd = false;
            // A null entry is never added to the conditions.
            if(kpiCustomSqlData != null) {
                // The cast throws InvalidCastException if the data is not a
                // KpiCustomDataContextSql.
                GameContextFieldType gameContextFieldType =
                    GameContextField.GetGameContextFieldTypeByName(((KpiCustomDataContextSql) kpiCustomSqlData).Context);
                shouldAdd = GameContext.ContainsFieldValue(gameContextFieldType);
            }

            return shouldAdd;
        }

        internal override bool ShouldAddFilterGroupIfContainsIrrelevantFilter()
        {
            return false;
        }
    }
}
