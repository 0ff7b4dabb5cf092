/*
 * Two KpiSqlBuilderContext variants fill the context placeholder in a SQL fragment differently.
 * One puts in a parameter name built from "@context_" and the field's database name. The other
 * puts in the current game context's value for that field.
 */
using System;
using System.Text;
using Ixritec.ApplicationLayer.Gamification.Filters;
using Ixritec.ApplicationLayer.Gamification.JsonSerializableData.Config;
using Ixritec.ApplicationLayer.Gamification.JsonSerializableData.Get;

namespace Ixritec.ApplicationLayer.Gamification.Components
{
    internal class KpiSqlBuilderContextWithSqlParameter : KpiSqlBuilderContext
    {
        internal KpiSqlBuilderContextWithSqlParameter(KpiData kpiData, KpiDefinition kpiDefinition, GameContext gameContext) : base(kpiData, kpiDefinition, gameContext)
        {
        }

        internal override void ReplaceContextualValue(StringBuilder part, KpiCustomSqlData kpiCustomSqlData)
        {
            string contextFieldParameterValue = "";
            // The cast throws InvalidCastException for any other KpiCustomSqlData subtype; the
            // named context is then resolved to a field type.
            var contextFieldType = GameContextField.GetGameContextFieldTypeByName(((KpiCustomDataContextSql)kpiCustomSqlData).Context);

            contextFieldParameterValue = $"@context_{GameContextField.GetDbNameForContextFieldType(contextFieldType)}";
            // StringBuilder.Replace changes every occurrence of the placeholder, not just the
            // first.
            part.Replace(PlaceholderContext, contextFieldParameterValue);
        }
    }

    internal class KpiSqlBuilderContextWithValue : KpiSqlBuilderContext
    {
        internal KpiSqlBuilderContextWithValue(KpiData kpiData, KpiDefinition kpiDefinition, GameContext gameContext) : base(kpiData, kpiDefinition, gameContext)
        {
        }

        internal override void ReplaceContextualValue(StringBuilder part, KpiCustomSqlData kpiCustomSqlData)
        {
            var contextFieldType = GameContextField.GetGameContextFieldTypeByName(((KpiCustomDataContextSql)kpiCustomSqlData).Context);
            // The value is read from the base class's GameContext, so the fragment holds the
            // literal value rather than a parameter name.
            var contextFieldParameterValue = GameContext.GetFieldValue(contextFieldType);

            part.Replace(PlaceholderContext, contextFieldParameterValue);
        }
    }
}
