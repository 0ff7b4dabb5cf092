/*
 * Reuses the customer completion event and changes only its type to ProgressIncreased. The time,
 * progress text, quest name and customer name go to the base constructor unchanged.
 */
using System;
using Ixritec.ApplicationLayer.Gamification.JsonSerializableData.Get;

namespace Ixritec.ApplicationLayer.Gamification
{
    public class ProgressIncreasedGameEvent : CustomerCompletionIncreasedGameEvent
    {
        public override GameEventType GameEventType { get; } = GameEventType.ProgressIncreased;

        internal ProgressIncreasedGameEvent(DateTime dateTime, string progress, string questName, string customerName) 
            : base(dateTime, progress, questName, customerName)
        {
        }
    }
}
