/*
 * Exposes a NonCustomerActivityAttendingUserCollection as an IUserCollection. Counting, loading,
 * adding and removing are forwarded to it, and each user it returns is wrapped in a new
 * BlWrapperUser.
 */
namespace Ixritec.ApplicationLayer.Activities.ExternalActivitySupport
{
    using System.Collections;
    using System.Collections.Generic;
    using System.Linq;
    using BusinessLayer.Activities;
    using BusinessLayer.Users;

    internal class BlWrapperUserCollection : IUserCollection
    {
        internal BlWrapperUserCollection(NonCustomerActivityAttendingUserCollection userCollection)
        {
            _userCollection = userCollection;
        }

        private readonly NonCustomerActivityAttendingUserCollection _userCollection;
        public int Count => _userCollection.Count();

        public bool IsLoaded => _userCollection.IsLoaded;

        public IEnumerator<IUser> GetEnumerator()
        {
            // A fresh enumerator is created on every call, taking the current count of users.
            return new UserCollectionEnumerator(GetUserAtIndex, _userCollection.Count());
        }

        /// <summary>
        /// Each call builds a new wrapper, so two lookups of the same user give different IUser
        /// instances over the same underlying User.
        /// </summary>
        public IUser GetUser(int userInternalId)
        {
            return new BlWrapperUser(_userCollection.GetAttendingUser(userInternalId));
        }

        public IUser GetUserAtIndex(int index)
        {
            return new BlWrapperUser(_userCollection.GetAttendingUserAtIndex(index));
        }

        public IEnumerable<int> LoadItems()
        {
            return _userCollection.LoadItems();
        }

        /// <summary>
        /// Adds and removes change the wrapped collection directly, but an enumerator created
        /// earlier keeps the count it was given.
        /// </summary>
        public void AddUser(User user)
        {
            _userCollection.AddNewAttendingUser(user);
        }

        public void RemoveUser(User user)
        {
            _userCollection.RemoveAttendingUser(user);
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }
    }
}
