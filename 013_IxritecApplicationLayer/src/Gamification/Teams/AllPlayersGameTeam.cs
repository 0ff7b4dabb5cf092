/*
 * Team that stands for all players. Its display name comes from the formatter, and the base
 * receives null as its user list, so the retrieval function gets null for Users. The public method
 * passes true as the flag and the internal method passes false.
 */
using System;
using System.Collections.Generic;
using Ixritec.BusinessLayer.Users;

namespace Ixritec.ApplicationLayer.Gamification.Teams
{
    public class AllPlayersGameTeam : GameTeam
    {
        public override GameTeamType Type => GameTeamType.AllPlayers;
        public override string DisplayName => GameTeamFormatter.AllPlayersGameTeamName;

        internal AllPlayersGameTeam(IGameTeamFormatter gameTeamFormatter, Func<Game, List<User>, GameTeam, bool, List<ILeaderboardItem>> leaderboardPlayerRetrievalFunc) : 
            base(gameTeamFormatter, null, leaderboardPlayerRetrievalFunc)
        {
        }

        public override List<ILeaderboardItem> GetLeaderboardItemsForGame(Game game)
        {
            return LeaderboardPlayerRetrievalFunc(game, Users, this, true);
        }

        internal override List<ILeaderboardItem> GetLeaderboardItemsForGameInternal(Game game)
        {
            return LeaderboardPlayerRetrievalFunc(game, Users, this, false);
        }
    }
}
