/*
 * Holds a player's name and profile picture reference from JSON. Initials are built once by
 * GamificationObjectsToInitialsConverter, upper-cased and cached, and the picture is loaded from
 * blob storage only when requested.
 */
using System.Threading.Tasks;
using Newtonsoft.Json;
using Ixritec.ApplicationLayer.Infrastructure.Blobs;

namespace Ixritec.ApplicationLayer.Gamification.JsonSerializableData.Get
{
    public class Player
    {
        private string _initials;

        [JsonProperty("id")]
        internal int Id { get; set; }

        [JsonProperty("firstName")]
        public string FirstName { get; internal set; }

        [JsonProperty("lastName")]
        public string LastName { get; internal set; }

        public string Initials
        {
            get
            {
                InitInitialsIfNeeded();
                return _initials;
            }
        }

        [JsonProperty("picture")]
        internal string ProfilePicture { get; set; }

        public async Task<BlobFile> GetProfilePictureDataAsync()
        {
            return await BlobFile.LoadExistingFileAsync(ProfilePicture, true);
        }

        private void InitInitialsIfNeeded()
        {
            // Built only on first read, so later changes to FirstName or LastName do not change
            // the cached initials.
            if (_initials == null)
            {
                var initials = GamificationObjectsToInitialsConverter.ForPlayer(this);
                _initials = initials.ToUpper();
            }
        }
    }
}
