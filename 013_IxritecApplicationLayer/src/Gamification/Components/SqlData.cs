/*
 * Holds a KPI's query as produced by KpiSqlFactory: its SQL text, configured parameters and
 * calculation mode, plus a flag for single-object SQL, which makes KpiValueCalculator add object
 * parameters and cache per object.
 */
using System.Collections.Generic;
using Ixritec.ApplicationLayer.Gamification.JsonSerializableData.Config;

namespace Ixritec.ApplicationLayer.Gamification.Components
{
    class SqlData
    {
        internal CalculationMode CalculationMode { get; }
        internal string Sql { get; }
        internal List<SqlParameter> SqlParameters { get; }
        internal bool IsCalculatedForSingleObject { get; }

        internal SqlData(CalculationMode calculationMode, string sql, List<SqlParameter> sqlParameters, bool isCalculatedForSingleObject)
        {
            CalculationMode = calculationMode;
            Sql = sql;
            SqlParameters = sqlParameters;
            IsCalculatedForSingleObject = isCalculatedForSingleObject;
        }
    }
}
