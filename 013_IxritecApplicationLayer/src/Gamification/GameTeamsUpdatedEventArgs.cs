using System.Collections.Generic;
using Ixritec.ApplicationLayer.Gamification.Teams;

namespace Ixritec.ApplicationLayer.Gamification
{
    /// <summary>
    /// Teams is the full updated list for the game, not just the changes.
    /// </summary>
    public class GameTeamsUpdatedEventArgs
    {
        /// <summary>
        /// Affected game.
        /// </summary>
        public Game Game { get; }
        /// <summary>
        /// The updated list of teams.
        /// </summary>
        public List<GameTeam> Teams { get; }

        internal GameTeamsUpdatedEventArgs(Game game, List<GameTeam> teams)
        {
            Game = game;
            Teams = teams;
        }
    }
}
