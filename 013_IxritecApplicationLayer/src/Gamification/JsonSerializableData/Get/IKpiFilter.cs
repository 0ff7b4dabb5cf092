/*
 * A KPI filter from JSON data: two ids, a value, raw JSON, an operator, and whether that operator
 * uses a value.
 */
using Newtonsoft.Json.Linq;

namespace Ixritec.ApplicationLayer.Gamification.JsonSerializableData.Get
{
    internal interface IKpiFilter
    {
        string Id { get; }

        string Id2 { get; }

        string Value { get; }

        JRaw Json { get; }

        string Operator { get; }

        bool IsOperatorWithValue { get; }
    }
}
