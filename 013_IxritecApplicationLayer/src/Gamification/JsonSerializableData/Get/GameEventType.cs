/*
 * Kinds of game events. Numbering starts at 1, so LevelUp is 1 and ProgressIncreased is 5, and the
 * default value 0 matches no member.
 */
using System.Runtime.Serialization;

namespace Ixritec.ApplicationLayer.Gamification.JsonSerializableData.Get
{
    [DataContract]
    public enum GameEventType
    {
        LevelUp = 1,
        QuestCompleted,
        PointsEarned,
        CustomerCompletionIncreased,
        ProgressIncreased
    }
}
