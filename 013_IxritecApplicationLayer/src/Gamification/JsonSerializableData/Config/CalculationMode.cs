/*
 * Gamification calculation modes read from JSON configuration. Conversion goes through
 * CalculationModeEnumConverter, and the EnumMember values give the wire names; for example,
 * AppointmentThresholds is "appointment_thresholds".
 */
using System.Runtime.Serialization;
using Newtonsoft.Json;

namespace Ixritec.ApplicationLayer.Gamification.JsonSerializableData.Config
{
    [JsonConverter(typeof(CalculationModeEnumConverter))]
    [DataContract]
    public enum CalculationMode
    {
        [EnumMember(Value = "incremental")]
        Incremental,

        [EnumMember(Value = "customer")]
        Customer,

        [EnumMember(Value = "thresholds")]
        Thresholds,

        [EnumMember(Value = "appointment_thresholds")]
        AppointmentThresholds
    }
}
