/*
 * Builds the variant of the KPI query that draws on the CustomDataTemp fragments of the
 * definition, its calculation type, its filters and its configs. Build returns null instead of
 * SqlData when nothing ended up in the wrapper. KpiFilter values become numbered @p parameters,
 * while other filters, such as additional configs, become @context_ parameters named after their
 * Id and kept in a separate list.
 */
using System.Collections.Generic;
using Ixritec.ApplicationLayer.Gamification.JsonSerializableData.Config;
using Ixritec.ApplicationLayer.Gamification.JsonSerializableData.Get;

namespace Ixritec.ApplicationLayer.Gamification.Components
{
    internal class KpiSqlBuilderTemp : KpiSqlBuilder
    {
        internal const string ParameterTempId = "@temporaryObjectId";
        private readonly Dictionary<IKpiFilter, SqlParameter> _parameterValues;
        private readonly List<SqlParameter> _sqlParameters;
        private readonly KpiCalculationType _calculationTypeData;

        internal KpiSqlBuilderTemp(KpiData kpiData, KpiDefinition kpiDefinition) : base(kpiData, kpiDefinition)
        {
            _parameterValues = new Dictionary<IKpiFilter, SqlParameter>();
            _sqlParameters = new List<SqlParameter>();
            _calculationTypeData = kpiDefinition.CalculationTypes[kpiData.CalculationData.Id];
        }

        internal SqlData Build()
        {
            SqlData sqlData = null;
            KpiSqlWrapper sqlWrapper = BuildSql();
            // When the wrapper reports that it is empty, no SqlData is created and the caller
            // receives null.
            if (!sqlWrapper.IsEmpty())
            {
                string query = sqlWrapper.Build();
                CalculationMode calculationMode = _calculationTypeData.CustomData.CalculationMode;
                List<SqlParameter> sqlParameters = new List<SqlParameter>();
                sqlParameters.AddRange(_parameterValues.Values);
                sqlParameters.AddRange(_sqlParameters);
                sqlData = new SqlData(calculationMode, query, sqlParameters,
                    _calculationTypeData.CustomData.SupportsCalculationForSpecificObject);
            }

            return sqlData;
        }

        internal override void AddBaseQueryParts(KpiDefinition kpiDefinition, KpiSqlWrapper kpiSqlWriter)
        {
            // Either temp fragment may be null, in which case the static AddQueryPart adds nothing
            // for it.
            AddQueryPart(kpiDefinition.CustomDataTemp, kpiSqlWriter);
            AddQueryPart(_calculationTypeData.CustomDataTemp, kpiSqlWriter);
        }

        internal override List<KpiCustomSqlData> GetFilterSqlData(KpiFilterDefinition filterDefinition)
        {
            return new List<KpiCustomSqlData> { filterDefinition.CustomDataTemp };
        }

        internal override List<KpiCustomSqlData> GetAdditionalConfigSqlData(
            AdditionalConfigDefinition configDefinition)
        {
            return new List<KpiCustomSqlData>() { configDefinition.CustomDataTemp };
        }

        internal override string ReplaceValuePlaceholder(IKpiFilter filter, SqlParameterType valueType)
        {
            string name;
            // KpiFilter values are cached by filter and numbered @p0, @p1 and so on by the cache
            // size, as in the main builder, but they are created without Json.
            if(filter is KpiFilter) {
                _parameterValues.TryGetValue(filter, out SqlParameter foundParameterData);
                if (foundParameterData == null)
                {
                    foundParameterData = new SqlParameter($"@p{_parameterValues.Count}", filter.Value, null, valueType);
                    _parameterValues.Add(filter, foundParameterData);
                }
                name = foundParameterData.Name;
            } else
            {
                string variableName = "@context_" + filter.Id;
                SqlParameter parameter = new SqlParameter(variableName, filter.Value, filter.Json, valueType);
                _sqlParameters.Add(parameter);
                name = variableName;
            }
            return name;
        }
    }
}
