/*
 * Saves a user's profile picture file name. One update sets USR_ProfilePicture_StorageFileName on
 * the User_tab row whose USR_ID equals the user's internal id, taking both values from the User
 * object as it stands.
 */
using Ixritec.BusinessLayer.Infrastructure.Database.DbWrappers;

namespace Ixritec.BusinessLayer.Users
{
    internal class UserRepository
    {
        private const string UpdateUserProfilePhotoNameStatement = @"
         update User_tab 
            set USR_ProfilePicture_StorageFileName = @ProfilePicture
          where USR_ID = @UserInternalId ";

        internal void UpdateProfilePhotoName(User user)
        {
            DatabaseContext.Current.Database.ExecuteNonQuery(UpdateUserProfilePhotoNameStatement, true,
                new DbIntParameter("UserInternalId", user.UserInternalId),
                new DbStringParameter("ProfilePicture", user.ProfilePictureFileName));
        }
    }
}
