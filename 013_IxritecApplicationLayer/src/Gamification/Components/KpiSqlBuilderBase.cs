/*
 * Builds the main KPI query from the CustomData fragments of the definition, and returns it with
 * its parameters and calculation settings. The calculation type chosen by
 * KpiData.CalculationData.Id supplies the mode and a second set of base fragments. Every filter or
 * config value becomes a numbered parameter, which is reused when the same filter is rendered
 * again.
 */
using System.Collections.Generic;
using System.Linq;
using Ixritec.ApplicationLayer.Gamification.JsonSerializableData.Config;
using Ixritec.ApplicationLayer.Gamification.JsonSerializableData.Get;

namespace Ixritec.ApplicationLayer.Gamification.Components
{
    internal class KpiSqlBuilderBase : KpiSqlBuilder
    {
        internal const string ParameterId = "@objectId";
        private readonly Dictionary<IKpiFilter, SqlParameter> _parameterValues;
        private readonly List<SqlParameter> _sqlParameters;
        private readonly KpiCalculationType _calculationTypeData;

        internal KpiSqlBuilderBase(KpiData kpiData, KpiDefinition kpiDefinition) : base(kpiData, kpiDefinition)
        {
            _parameterValues = new Dictionary<IKpiFilter, SqlParameter>();
            _sqlParameters = new List<SqlParameter>();
            _calculationTypeData = kpiDefinition.CalculationTypes[kpiData.CalculationData.Id];
        }

        internal SqlData Build()
        {
            CalculationMode calculationMode = _calculationTypeData.CustomData.CalculationMode;
            // The SQL is built before the parameters are collected, because
            // ReplaceValuePlaceholder fills _parameterValues while the query is being assembled.
            string mainQuery = BuildSql().Build();
            bool supportsCalculationForSpecificObject = _calculationTypeData.CustomData.SupportsCalculationForSpecificObject;
            // Filter and config parameters come first in the list, followed by the entries of
            // _sqlParameters.
            List<SqlParameter> sqlParameters = _parameterValues.Values.ToList();
            sqlParameters.AddRange(_sqlParameters);

            return new SqlData(calculationMode, mainQuery, sqlParameters, supportsCalculationForSpecificObject);
        }

        internal override void AddBaseQueryParts(KpiDefinition kpiDefinition, KpiSqlWrapper kpiSqlWriter)
        {
            AddQueryPart(kpiDefinition.CustomData, kpiSqlWriter);
            AddQueryPart(_calculationTypeData.CustomData, kpiSqlWriter);
        }

        internal override List<KpiCustomSqlData> GetFilterSqlData(KpiFilterDefinition filterDefinition)
        {
            return new List<KpiCustomSqlData> { filterDefinition.CustomData };
        }

        internal override List<KpiCustomSqlData> GetAdditionalConfigSqlData(AdditionalConfigDefinition configDefinition)
        {
            return new List<KpiCustomSqlData> {configDefinition.CustomData};
        }

        internal override string ReplaceValuePlaceholder(IKpiFilter filter, SqlParameterType valueType)
        {
            // Cached per filter because the base class asks once per rendered clause. Example: the
            // first filter gets @p0 and the next distinct one gets @p1, while a repeat of the
            // first filter returns @p0 again.
            _parameterValues.TryGetValue(filter, out SqlParameter foundParameterData);
            if (foundParameterData == null)
            {
                foundParameterData = new SqlParameter($"@p{_parameterValues.Count}", filter.Value, filter.Json, valueType);
                _parameterValues.Add(filter, foundParameterData);
            }

            return foundParameterData.Name;
        }
    }
}
