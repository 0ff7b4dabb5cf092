/*
 * One leaderboard row, which Type marks as either a player or a game team. It carries name parts
 * and initials, rank, level, score, target values, and a profile picture that is loaded
 * asynchronously.
 */
using System;
using System.Threading.Tasks;
using Ixritec.ApplicationLayer.Gamification.JsonSerializableData.Get;
using Ixritec.ApplicationLayer.Infrastructure.Blobs;

namespace Ixritec.ApplicationLayer.Gamification
{
    public interface ILeaderboardItem
    {
        LeaderboardItemType Type { get; }

        /// <summary>
        /// UserId, Rank, MandatoryFinished and LatestEarnedPointsTimeTicks have setters, so callers
        /// can update them after the item is created.
        /// </summary>
        int UserId { get; set; }

        string FirstName { get; }

        string LastName { get; }

        string Initials { get; }

        int Rank { get; set; }

        int Level { get; }

        decimal Score { get; }

        short MandatoryFinished { get; set; }

        long LatestEarnedPointsTimeTicks { get; set; }

        bool IsRelatedToCurrentPlayer { get; }

        decimal Target { get; }

        decimal TargetPercentage { get; }

        bool IsTargetMode { get; }

        Task<BlobFile> GetProfilePictureDataAsync();
    }
}
