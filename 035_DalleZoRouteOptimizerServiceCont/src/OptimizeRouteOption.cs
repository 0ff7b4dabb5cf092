/*
 * Serializable set of three route optimization choices; EnumMember keeps each value's name in the
 * serialized form.
 */
using System.Runtime.Serialization;

namespace DalleZo.RouteOptimizerService.Contract
{
    [DataContract]
    public enum OptimizeRouteOption
    {
        [EnumMember]
        OptimizeWithTravelTimes,

        [EnumMember]
        OptimizeWithoutTravelTimes,

        [EnumMember]
        DoNotOptimize
    }
}
