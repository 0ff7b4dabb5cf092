using System.Collections.Generic;
using Ixritec.ApplicationLayer.Gamification.JsonSerializableData.Config;

namespace Ixritec.ApplicationLayer.Gamification.Components
{
    /// <summary>
    /// Holds a quest's query text, its parameters and whether the query is run for a single object.
    /// </summary>
    class SqlData
    {
        internal CalculationMode CalculationMode { get; }
        internal string Sql { get; }
        internal List<SqlParameter> SqlParameters { get; }
        internal bool IsCalcuisCaclulateForSingleObject { get; }

        internal SqlData(CalculationMode calculationMode, string sql, List<SqlParameter> sqlParameters, bool isCalcuisCaclulateForSingleObject)
        {
            CalculationMode = calculationMode;
            Sql = sql;
            SqlParameters = sqlParameters;
            IsCalcuisCaclulateForSingleObject = isCalcuisCaclulateForSingleObject;
        }
    }
}
