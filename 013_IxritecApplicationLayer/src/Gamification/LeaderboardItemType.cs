/*
 * Tells whether a leaderboard item is a player or a game team.
 */
namespace Ixritec.ApplicationLayer.Gamification
{
    public enum LeaderboardItemType
    {
        LeaderboardPlayer,
        LeaderboardGameTeam
    }
}
