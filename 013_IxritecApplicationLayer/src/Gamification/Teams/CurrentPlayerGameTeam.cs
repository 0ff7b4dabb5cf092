/*
 * Team for the current player, named after its territory and carrying the sales team, the
 * territory and the list of users. Both leaderboard methods hand the shared retrieval function the
 * game, this team's users, the team itself and a flag. The public method passes true and the
 * internal method passes false, as in the all-players team.
 */
using System;
using System.Collections.Generic;
using Ixritec.ApplicationLayer.SalesTeams;
using Ixritec.BusinessLayer.Territories;
using Ixritec.BusinessLayer.Users;

namespace Ixritec.ApplicationLayer.Gamification.Teams
{
    public class CurrentPlayerGameTeam : GameTeam
    {
        public override GameTeamType Type => GameTeamType.CurrentPlayer;
        public override string DisplayName => Territory.Name;

        internal SalesTeam SalesTeam { get; }

        internal Territory Territory { get; }
        
        internal CurrentPlayerGameTeam(IGameTeamFormatter gameTeamFormatter, SalesTeam salesTeam, Territory territory,
            List<User> users, Func<Game, List<User>, GameTeam, bool, List<ILeaderboardItem>> leaderboardPlayerRetrievalFunc) : 
            base(gameTeamFormatter, users, leaderboardPlayerRetrievalFunc)
        {
            SalesTeam = salesTeam;
            Territory = territory;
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
