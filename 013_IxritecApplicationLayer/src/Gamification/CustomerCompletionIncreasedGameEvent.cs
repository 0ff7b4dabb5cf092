/*
 * Holds an immutable record of a game event whose type is always CustomerCompletionIncreased. It
 * keeps when the event happened, the progress text, the quest name and the customer name, all set
 * once through the internal constructor. The event type property is virtual.
 */
using System;
using Ixritec.ApplicationLayer.Gamification.JsonSerializableData.Get;

namespace Ixritec.ApplicationLayer.Gamification
{
    public class CustomerCompletionIncreasedGameEvent : IGameEvent
    {
		#region Constructor
		internal CustomerCompletionIncreasedGameEvent(DateTime dateTime, string progress, string questName, string customerName)
		{
			DateTime = dateTime;
			Progress = progress;
			QuestName = questName;
			CustomerName = customerName;
		}

		#endregion

		public virtual GameEventType GameEventType => GameEventType.CustomerCompletionIncreased;

        public DateTime DateTime { get; }
        public string Progress { get; }
        public string QuestName { get; }
        public string CustomerName { get; }
	}
}
