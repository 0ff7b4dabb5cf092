/*
 * Lazily filled user collection keyed by internal user ID. The constructor registers the IDs with
 * null placeholders, and a user is wrapped in BlWrapperUser only when first requested by ID or by
 * position. The enumerator is given GetUserAtIndex and the count, so enumerating creates users on
 * demand. AddUser and RemoveUser change the same dictionary, which shifts the positions used by
 * index lookups. LoadItems only marks the collection as loaded and returns the keys.
 */
namespace Ixritec.ApplicationLayer.Activities.ActivityCalendarPlanningService
{
    using System;
    using System.Collections.Generic;
    using System.Linq;

    using Ixritec.ApplicationLayer.Activities.ExternalActivitySupport;
    using Ixritec.BusinessLayer.Users;

    using IUser = Ixritec.ApplicationLayer.Activities.ExternalActivitySupport.IUser;

    internal class UserCollectionFromService : IUserCollection
    {
        /// <summary>
        /// Dictionary of all users. Where key is user ID and Value is User class instance.
        /// When value null then User in still not loaded.
        /// </summary>
        private readonly Dictionary<int, IUser> _usersCache;

        internal UserCollectionFromService(IEnumerable<int> userIds)
        {
            // The readonly field has no initializer, so it is always null here and the dictionary
            // is always created.
            if (this._usersCache == null)
            {
                this._usersCache = new Dictionary<int, IUser>();
            }

            foreach (var userId in userIds)
            {
                // A duplicate ID makes Dictionary.Add throw ArgumentException.
                this._usersCache.Add(userId, null);
            }
        }

        public int Count
        {
            get
            {
                return this._usersCache.Count;
            }
        }

        public bool IsLoaded { get; private set; }

        public System.Collections.Generic.IEnumerator<IUser> GetEnumerator()
        {
            return new UserCollectionEnumerator(this.GetUserAtIndex, this._usersCache.Count);
        }

        public IUser GetUser(int userInternalId)
        {
            // An ID never registered throws KeyNotFoundException from the indexer; a null value
            // means the user has not been created yet.
            if (this._usersCache[userInternalId] == null)
            {
                this.CreateUser(userInternalId);
            }

            return this._usersCache[userInternalId];
        }

        public IUser GetUserAtIndex(int index)
        {
            // Position follows the dictionary's key order, and ElementAt walks the keys, so each
            // lookup costs time proportional to the index.
            return this.GetUser(this._usersCache.Keys.ElementAt(index));
        }

        public IEnumerable<int> LoadItems()
        {
            this.IsLoaded = true;
            return this._usersCache.Keys;
        }

        public void AddUser(User user)
        {
            // Throws ArgumentException if the ID is already present, even as an unloaded
            // placeholder.
            this._usersCache.Add(user.UserInternalId, new BlWrapperUser(user));
        }

        public void RemoveUser(User user)
        {
            if (this._usersCache.ContainsKey(user.UserInternalId))
            {
                this._usersCache.Remove(user.UserInternalId);
            }
        }

        private void CreateUser(int userId)
        {
            this._usersCache[userId] = new BlWrapperUser(new User(userId));
        }

        System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator()
        {
            return this.GetEnumerator();
        }
    }
}
