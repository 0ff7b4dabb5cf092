/*
 * Enumerable set of IUser with lookup by internal id or by position, a count and a loaded flag,
 * explicit loading, and adding or removing business-layer users.
 */
using System.Collections.Generic;

namespace Ixritec.ApplicationLayer.Activities.ExternalActivitySupport
{
    internal interface IUserCollection : IEnumerable<IUser>
    {
        #region Public members

        int Count { get; }

        bool IsLoaded { get; }

        #endregion

        #region Public methods

        IUser GetUser(int userInternalId);

        IUser GetUserAtIndex(int index);

        IEnumerable<int> LoadItems();

        void AddUser(Ixritec.BusinessLayer.Users.User user);

        void RemoveUser(Ixritec.BusinessLayer.Users.User user);

        #endregion
    }
}
