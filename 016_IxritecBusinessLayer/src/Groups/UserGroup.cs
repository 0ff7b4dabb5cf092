using System;
using Ixritec.BusinessLayer.Users;

namespace Ixritec.BusinessLayer.Groups
{
    /// <summary>
    /// A class for managing user groups.
    /// </summary>
    public class UserGroup : Group
    {
        private readonly Lazy<UserCollection> _userCollection;

        public UserGroup(int groupId) : base(groupId)
        {
            _userCollection = new Lazy<UserCollection>(() => new UserCollection(groupId));
        }

        /// <summary>
        /// Returns all active users of the group.
        /// </summary>
        public UserCollection Users => _userCollection.Value;
    }
}
