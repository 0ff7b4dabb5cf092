/*
 * Game event for a finished quest: it stores the quest's name and the supplied time, and always
 * reports the QuestCompleted type.
 */
using System;
using Ixritec.ApplicationLayer.Gamification.JsonSerializableData.Get;

namespace Ixritec.ApplicationLayer.Gamification
{
    public class QuestCompletedGameEvent : IGameEvent
    {
        public GameEventType GameEventType => GameEventType.QuestCompleted;
        public DateTime DateTime { get; }
        public string QuestName { get; }

        internal QuestCompletedGameEvent(Quest quest, DateTime dateTime)
        {
            QuestName = quest.Name;
            DateTime = dateTime;
        }
    }
}
