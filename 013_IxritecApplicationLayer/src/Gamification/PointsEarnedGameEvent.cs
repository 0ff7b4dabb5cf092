/*
 * Records earned points with the fixed PointsEarned type. Only the quest's name is stored, not the
 * quest itself, so the constructor dereferences the quest and needs a non-null one.
 */
using System;
using Ixritec.ApplicationLayer.Gamification.JsonSerializableData.Get;

namespace Ixritec.ApplicationLayer.Gamification
{
    public class PointsEarnedGameEvent : IGameEvent
    {
        public GameEventType GameEventType { get; } = GameEventType.PointsEarned;

        public DateTime DateTime { get; }

        public decimal Points { get; }

        public string QuestName { get; }

        internal PointsEarnedGameEvent(decimal points, Quest quest, DateTime dateTime)
        {
            Points = points;
            QuestName = quest.Name;
            DateTime = dateTime;
        }
    }
}
