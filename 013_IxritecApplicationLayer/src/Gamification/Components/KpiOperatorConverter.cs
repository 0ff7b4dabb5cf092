/*
 * Translates the two null-check KPI operators into their SQL spellings and reports whether an
 * operator needs a comparison value.
 */
using Ixritec.ApplicationLayer.Gamification.JsonSerializableData.Get;

namespace Ixritec.ApplicationLayer.Gamification.Components
{
    internal class KpiOperatorConverter
    {
        /// <summary>
        /// Expects a non-null operator and matches case-sensitively; any other operator, such as
        /// "&gt;=", is returned unchanged.
        /// </summary>
        internal static string KpiOperatorToSqlOperator(string kpiOperator)
        {
            if (kpiOperator.Equals("isNull"))
            {
                return "is null";
            }
            if (kpiOperator.Equals("isNotNull"))
            {
                return "is not null";
            }

            return kpiOperator;
        }

        /// <summary>
        /// A null operator counts as taking a value; only "isNull" and "isNotNull" return false.
        /// </summary>
        internal static bool IsOperatorWithValue(string kpiOperator)
        {
            var result = true;

            if (kpiOperator != null && (
                    kpiOperator.Equals("isNull") ||
                    kpiOperator.Equals("isNotNull")))
            {
                result = false;
            }

            return result;
        }
    }
}
