namespace Ixritec.ApplicationLayer.Gamification.Teams
{
    /// <summary>
    /// Enum of game team types
    /// <br/> The application just initializes a value of this type. It later uses the value to instantiate a certain leaderboard item strategy
    /// <br/> The arrangement of the types is meaningful for building a list of leaderboard item definitions and therefore must correspond with the similar enumeration in App
    /// </summary>
    public enum GameTeamType
    {
        /// <summary>
        /// Values follow declaration order and must match the enumeration in App. AllPlayers is 0
        /// and therefore the default.
        /// </summary>
        AllPlayers,
        CurrentPlayer,
        Territorial
    }
}
