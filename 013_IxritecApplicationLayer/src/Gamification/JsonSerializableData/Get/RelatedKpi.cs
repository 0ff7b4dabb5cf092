/*
 * Refers to a KPI by id alone, read from JSON.
 */
using Newtonsoft.Json;

namespace Ixritec.ApplicationLayer.Gamification.JsonSerializableData.Get
{
    internal class RelatedKpi
    {
        [JsonProperty("id")]
        internal int Id { get; private set; }
    }
}
