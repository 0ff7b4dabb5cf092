/*
 * One player row of a leaderboard, deserialized from JSON and exposed through ILeaderboardItem.
 * Most properties map straight to JSON fields. IsRelatedToCurrentPlayer and IsTargetMode have
 * internal setters, and Type is fixed to LeaderboardPlayer. Initials are built from the player on
 * first read, upper-cased and cached.
 */
using Newtonsoft.Json;
using System.Threading.Tasks;
using Ixritec.ApplicationLayer.Gamification.Components;
using Ixritec.ApplicationLayer.Infrastructure.Blobs;

namespace Ixritec.ApplicationLayer.Gamification.JsonSerializableData.Get
{
    public class LeaderboardPlayer : ILeaderboardItem
    {
        /// <summary>
        /// FirstName and LastName stay settable, but once the initials have been read, a later name
        /// change is not reflected here.
        /// </summary>
        string _initials;

        [JsonProperty("id")]
        internal int Id { get; set; }

        [JsonProperty("userId")]
        public int UserId { get; set; }

        [JsonProperty("firstName")]
        public string FirstName { get; set; }

        [JsonProperty("lastName")]
        public string LastName { get; set; }

        [JsonProperty("picture")]
        internal string ProfilePicture { get; set; }

        [JsonProperty("rank")]
        public int Rank { get; set; }

        [JsonProperty("level")]
        public int Level { get; set; }

        [JsonProperty("score")]
        public decimal Score { get; set; }

        [JsonProperty("target")]
        public decimal Target { get; set; }

        [JsonProperty("targetPercentage")]
        public decimal TargetPercentage { get; set; }

        [JsonProperty("mandatoryFinished")]
        public short MandatoryFinished { get; set; }

        [JsonProperty("latestEarnedPointsTimeTicks")]
        public long LatestEarnedPointsTimeTicks { get; set; }

        public string Initials
        {
            get
            {
                InitInitialsIfNeeded();
                return _initials;
            }
        }

        public bool IsRelatedToCurrentPlayer { get; internal set; }
        public bool IsTargetMode { get; internal set; }

        public LeaderboardItemType Type => LeaderboardItemType.LeaderboardPlayer;

        /// <summary>
        /// Loads the blob named by ProfilePicture on every call; the result is not cached.
        /// </summary>
        public async Task<BlobFile> GetProfilePictureDataAsync() =>
            await BlobFile.LoadExistingFileAsync(ProfilePicture, true);

        void InitInitialsIfNeeded()
        {
            if (_initials == null)
            {
                var initials = GamificationObjectsToInitialsConverter.ForLeaderboardPlayer(this);
                _initials = initials.ToUpper();
            }
        }
    }
}
