/*
 * Gamification network operations. They load the user's gamification data, send KPI updates, and
 * fetch the leaderboard and the events of a given game.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using Ixritec.ApplicationLayer.Gamification.JsonSerializableData.Get;

namespace Ixritec.ApplicationLayer.Gamification.Components
{
    /// <summary>
    /// Interface for gamification network operations.
    /// </summary>
    internal interface IGamificationNetworkManager
    {
        Task<UserGamificationData> LoadGamificationDataFromNetworkAsync();

        /// <summary>
        /// The outcome of the KPI update request comes back as a bool.
        /// </summary>
        Task<bool> SendKpiUpdateRequestAsync(UserGamificationData gamificationData);

        Task<IEnumerable<LeaderboardPlayer>> LoadLeaderboardForGameAsync(Game game);

        Task<IEnumerable<GameEvent>> LoadGameEventsForGameAsync(Game game);
    }
}
