/*
 * Holds a user's player info and games from JSON, with the time of the last update. ApplyUpdates
 * builds a new instance whose games each have the update event applied, stamped with the event's
 * timestamp. The three query methods split the games by the local current time into active,
 * planned and finished.
 */
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json;
using Ixritec.ApplicationLayer.Gamification.Components;

namespace Ixritec.ApplicationLayer.Gamification.JsonSerializableData.Get
{
    internal class UserGamificationData
    {
        [JsonProperty("player")]
        internal Player Player { get; set; }

        [JsonProperty("games")]
        internal List<UserGame> Games { get; private set; }

        [JsonProperty("updated")]
        internal long Updated { get; private set; }

        internal UserGamificationData ApplyUpdates(GamificationUpdateEvent updateEvent)
        {
            return new UserGamificationData
            {
                Player = Player,
                Games = Games.Select(x => x.ApplyUpdates(updateEvent)).ToList(),
                Updated = updateEvent.Timestamp
            };
        }

        internal IEnumerable<UserGame> GetActiveGames()
        {
            // now is read once when the method is called, not each time the lazy result is
            // enumerated.
            var now = System.DateTime.Now;
            // Both ends are inclusive, so a game whose ActiveFrom equals now counts as active.
            return Games.Where(game => game.ActiveTill >= now && game.ActiveFrom <= now);

        }
        internal IEnumerable<UserGame> GetPlannedGames()
        {
            var now = System.DateTime.Now;
            // Planned means not yet started. A null ShowFrom counts as now, so such games are
            // listed right away.
            return Games.Where(game => game.ActiveFrom > now && (game.ShowFrom ?? now) <= now);
        }

        internal IEnumerable<UserGame> GetFinishedGames()
        {
            var now = System.DateTime.Now;
            // Ended games stay listed until ShowTill. A null ShowTill counts as now, so ended
            // games without one are always listed.
            return Games.Where(game => game.ActiveTill < now && (game.ShowTill ?? now) >= now);
        }
    }
}
