/*
 * Hands a game, one of its teams and the leaderboard items to event handlers. The constructor is
 * internal, so only this assembly creates these arguments.
 */
using System.Collections.Generic;
using Ixritec.ApplicationLayer.Gamification.Teams;

namespace Ixritec.ApplicationLayer.Gamification
{
    public class LeaderboardDataUpdatedEventArgs
    {
        public Game Game { get; }
        public GameTeam GameTeam { get; }
        public IEnumerable<ILeaderboardItem> Leaderboard { get; }

        internal LeaderboardDataUpdatedEventArgs(Game game, GameTeam gameTeam, IEnumerable<ILeaderboardItem> leaderboards)
        {
            Game = game;
            GameTeam = gameTeam;
            Leaderboard = leaderboards;
        }
    }
}
