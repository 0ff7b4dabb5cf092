/*
 * Timeline event queued for upload, with the same fields as GameEvent but an explicit "gameId"
 * key. It is built from stored events awaiting upload and handed back afterwards to mark them
 * uploaded.
 */
using System;
using Newtonsoft.Json;
using Ixritec.ApplicationLayer.Gamification.JsonSerializableData.Get;

namespace Ixritec.ApplicationLayer.Gamification.JsonSerializableData.Post
{
	internal class GameEventUpdateItem
	{
		[JsonProperty("gameId")]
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
