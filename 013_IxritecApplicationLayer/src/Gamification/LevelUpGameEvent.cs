/*
 * Marks a level-up with the fixed LevelUp type. Only the level's number is copied from the given
 * Level, so no reference to the Level is kept.
 */
using System;
using Ixritec.ApplicationLayer.Gamification.JsonSerializableData.Get;

namespace Ixritec.ApplicationLayer.Gamification
{
    public class LevelUpGameEvent : IGameEvent
    {
        public GameEventType GameEventType { get; } = GameEventType.LevelUp;

        public DateTime DateTime { get; }

        public int LevelNumber { get; }

        internal LevelUpGameEvent(Level level, DateTime dateTime)
        {
            LevelNumber = level.LevelNumber;
            DateTime = dateTime;
        }
    }
}
