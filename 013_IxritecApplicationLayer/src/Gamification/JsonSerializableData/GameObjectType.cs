/*
 * Kinds of business objects that gamification data refers to.
 */
namespace Ixritec.ApplicationLayer.Gamification.JsonSerializableData
{
    public enum GameObjectType
    {
        Orders,
        Appointment,
        Trip,
        Monitorings,
        Task,
        Forms
    }
}
