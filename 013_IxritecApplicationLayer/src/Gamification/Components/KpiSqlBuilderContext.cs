using System.Collections.Generic;
using Ixritec.ApplicationLayer.Gamification.Filters;
using Ixritec.ApplicationLayer.Gamification.JsonSerializableData.Config;
using Ixritec.ApplicationLayer.Gamification.JsonSerializableData.Get;

namespace Ixritec.ApplicationLayer.Gamification.Components
{
    /// <summary>
    /// Filter values are put into the SQL as raw text and no parameters are created. Only parts
    /// whose context field has a value in GameContext are used.
    /// </summary>
    internal abstract class KpiSqlBuilderContext : KpiSqlBuilder
    {
        protected const string PlaceholderContext = "{{context}}";

        protected readonly GameContext GameContext;

        internal KpiSqlBuilderContext(KpiData kpiData, KpiDefinition kpiDefinition, GameContext gameContext) :
            base(kpiData, kpiDefinition)
        {
            GameContext = gameContext;
        }

        /// <summary>
        /// Builds a separate wrapper from KpiData.CustomData.CustomDataContexts and keeps only
        /// contexts whose field has a value. Each context is passed as the root, so
        /// ReplaceContextualValue receives it.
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
            // This goes through the static AddQueryPart, which does not check
            // ShouldAddToConditions, so it is added whatever the context holds.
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
            return filter.Value;
        }

        internal override bool ShouldAddToConditions(KpiCustomSqlData kpiCustomSqlData)
        {
            bool shouldAdd = false;
            if(kpiCustomSqlData != null) {
                GameContextFieldType gameContextFieldType =
                    GameContextField.GetGameContextFieldTypeByName(((KpiCustomDataContextSql) kpiCustomSqlData).Context);
                shouldAdd = GameContext.ContainsFieldValue(gameContextFieldType);
            }

            return shouldAdd;
        }

        internal override bool ShouldAddFilterGroupIfContainsIrrelevantFilter()
        {
            // With false, a group other than "and" is dropped unless every child filter added a
            // where part.
            return false;
        }
    }
}
