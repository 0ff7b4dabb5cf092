/*
 * Holds the id from a KPI's calculation data, read from JSON as a string.
 */
using Newtonsoft.Json;
using System;

namespace Ixritec.ApplicationLayer.Gamification.JsonSerializableData.Get
{
    class KpiCalculationData
    {
        [JsonProperty("id")]
        internal String Id { get; private set; }
    }
}
