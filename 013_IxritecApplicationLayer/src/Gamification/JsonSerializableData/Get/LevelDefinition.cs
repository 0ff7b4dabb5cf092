/*
 * Holds a level definition's integer threshold, read from JSON.
 */
using Newtonsoft.Json;

namespace Ixritec.ApplicationLayer.Gamification.JsonSerializableData.Get
{
    class LevelDefinition
    {
        [JsonProperty("threshold")]
        internal int Threshold { get; private set; }
    }
}
