namespace Ixritec.ApplicationLayer.Gamification.Teams
{
    /// <summary>
    /// Interface for providing a GameTeam name formatting operations
    /// <br/> The app may call any of these methods when some internal data (that you cannot edit) must be shown as a string value to the app's user
    /// </summary>
    public interface IGameTeamFormatter
    {
        /// <summary>
        /// Formats label for all players game team item
        /// </summary>
        string AllPlayersGameTeamName { get; }

        /// <summary>
        /// Formats label for known territory game team item
        /// </summary>
        string KnownTerritoryGameTeamName { get; }

        /// <summary>
        /// Formats label for known territory level game team item
        /// </summary>
        string KnownTerritoryLevelGameTeamName { get; }

        /// <summary>
        /// Formats label for unknown territory level game team item
        /// </summary>
        string UnknownTerritoryLevelGameTeamName { get; }
    }
}
