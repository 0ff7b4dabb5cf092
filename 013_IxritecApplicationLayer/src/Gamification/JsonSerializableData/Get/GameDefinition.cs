/*
 * Game definition read from JSON, with level settings keyed by level number.
 */
using System.Collections.Generic;
using Newtonsoft.Json;

namespace Ixritec.ApplicationLayer.Gamification.JsonSerializableData.Get
{
	internal class GameDefinition
	{
		[JsonProperty("levels")]
		internal Dictionary<int, LevelDefinition> Levels { get; private set; }

		internal LevelDefinition GetLevelDefinition(int level)
		{
			LevelDefinition levelDefinition = null;
			// Gives null when "levels" was absent from the JSON or has no entry for the requested
			// level.
			Levels?.TryGetValue(level, out levelDefinition);
			return levelDefinition;
		}
	}
}
