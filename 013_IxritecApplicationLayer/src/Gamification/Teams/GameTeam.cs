/*
 * Base for leaderboard teams. It holds the display formatter, the team's users and a retrieval
 * function, which subclasses call with the game, the users, the team itself and a flag to build
 * leaderboard items. Subclasses supply the team type, the display name, and a public and an
 * internal way to get the leaderboard.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Ixritec.BusinessLayer.Users;

namespace Ixritec.ApplicationLayer.Gamification.Teams
{
    public abstract class GameTeam
    {
        public abstract GameTeamType Type { get; }
        public abstract string DisplayName { get; }

        public abstract List<ILeaderboardItem> GetLeaderboardItemsForGame(Game game);
        internal abstract List<ILeaderboardItem> GetLeaderboardItemsForGameInternal(Game game);

        internal List<User> Users { get; }
        protected Func<Game, List<User>, GameTeam, bool, List<ILeaderboardItem>> LeaderboardPlayerRetrievalFunc { get; }
        protected IGameTeamFormatter GameTeamFormatter { get; }

        protected GameTeam(IGameTeamFormatter gameTeamFormatter, List<User> users, Func<Game, List<User>, GameTeam, bool, List<ILeaderboardItem>> leaderboardPlayerRetrievalFunc)
        {
            GameTeamFormatter = gameTeamFormatter;
            Users = users;
            LeaderboardPlayerRetrievalFunc = leaderboardPlayerRetrievalFunc;
        }

        /// <summary>
        /// Compares each user's internal id with the item's UserId; true if any user matches, false
        /// for an empty list.
        /// </summary>
        internal bool ContainsPlayer(ILeaderboardItem player)
        {
            return Users.Any(x => x.UserInternalId == player.UserId);
        }
    }
}
