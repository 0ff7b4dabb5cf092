/*
 * Timeline event read from the server or local store. GameId has no JsonProperty, so Json.NET
 * binds it under its own name "GameId" rather than a camelCase key.
 */
using System;
using Newtonsoft.Json;

namespace Ixritec.ApplicationLayer.Gamification.JsonSerializableData.Get
{
	public class GameEvent
	{
		public int GameId;
		[JsonProperty("guid")]
		public Guid Guid;
		[JsonProperty("type")]
		public GameEventType Type;
		[JsonProperty("refValue1")]
		public int? RefValue1;
		[JsonProperty("refValue2")]
		public string RefValue2;
		[JsonProperty("refValue3")]
		public int? RefValue3;
		[JsonProperty("timestamp")]
		public DateTime Timestamp;
	}
}
