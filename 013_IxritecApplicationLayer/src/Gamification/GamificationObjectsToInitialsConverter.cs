/*
 * Builds short initials strings for players, leaderboard players and leaderboard teams. People get
 * the first character of their first name followed by that of their last name, and a blank part is
 * left out. A team's name gives the first letters of its first two space-separated words, or only
 * its first character when it has one word. A blank name yields an empty string.
 */
using System;
using Ixritec.ApplicationLayer.Gamification.JsonSerializableData.Get;
using Ixritec.ApplicationLayer.Gamification.Teams;

namespace Ixritec.ApplicationLayer.Gamification
{
    internal static class GamificationObjectsToInitialsConverter
    {
        public static string ForPlayer(Player player)
        {
            return GetInitialsForFirstAndLastName(player.FirstName, player.LastName);
        }

        public static string ForLeaderboardPlayer(LeaderboardPlayer leaderboardPlayer)
        {
            return GetInitialsForFirstAndLastName(leaderboardPlayer.FirstName, leaderboardPlayer.LastName);
        }

        public static string ForLeaderboardGameTeam(LeaderboardGameTeam leaderboardGameTeam)
        {
            return GetInitialsForFirstName(leaderboardGameTeam.FirstName);
        }

        private static string GetInitialsForFirstAndLastName(string firstName, string lastName)
        {
            var initials = string.Empty;

            if (!string.IsNullOrWhiteSpace(firstName))
            {
                initials += firstName.Substring(0, 1);
            }

            // Each part is checked on its own, so "Ann" with a blank last name gives "A" and two
            // blank names give "".
            if (!string.IsNullOrWhiteSpace(lastName))
            {
                initials += lastName.Substring(0, 1);
            }

            return initials;
        }

        private static string GetInitialsForFirstName(string firstName)
        {
            var initials = string.Empty;

            if (!string.IsNullOrWhiteSpace(firstName))
            {
                var splittedName = firstName.Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);
                // "Red Fox Team" splits into three words and yields "RF". Words after the second
                // are ignored, and RemoveEmptyEntries keeps repeated spaces from producing empty
                // words.
                if (splittedName.Length > 1)
                {
                    initials = splittedName[0].Substring(0, 1);
                    initials += splittedName[1].Substring(0, 1);
                }
                else
                {
                    // A single word uses the first character of the unsplit name.
                    initials = firstName.Substring(0, 1);
                }
            }

            return initials;
        }
    }
}
