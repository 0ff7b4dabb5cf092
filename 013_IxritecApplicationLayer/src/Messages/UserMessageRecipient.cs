using System.Threading.Tasks;
using Ixritec.ApplicationLayer.Infrastructure.Blobs;
using Ixritec.ApplicationLayer.Users;

namespace Ixritec.ApplicationLayer.Messages
{
    public class UserMessageRecipient : MessageRecipient
    {
        /// <summary>
        /// All name, email and picture members read through this wrapped user.
        /// </summary>
        internal readonly User User;

        internal UserMessageRecipient(User user) => User = user;

        public string LastName => User.LastName;

        public string FirstName => User.FirstName;

        public string Email => User.Email;

        public override MessageRecipientType Type => MessageRecipientType.User;

        /// <summary>
        /// Equivalence is whatever User.Equals defines for the wrapped user; a null argument is
        /// passed straight to that method.
        /// </summary>
        public bool IsEquivalent(Users.User user) => User.Equals(user);

        /// <summary>
        ///   Asynchronously loads the message recipient's profile picture (if exists).
        /// </summary>
        /// <returns>
        ///   Returns a <see cref="BlobFile" /> which contains the profile picture.
        /// </returns>
        public async Task<BlobFile> GetProfilePictureDataAsync() => await User.GetProfilePictureDataAsync();
    }
}
