using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Ixritec.ApplicationLayer.Activities.ExternalActivitySupport;
using Ixritec.BusinessLayer.Users;

namespace Ixritec.ApplicationLayer.Activities.ActivityExternalCalendar
{
    /// <summary>
    /// Read-only user collection over the attendees of an external calendar event. Keys run from 1
    /// to the attendee count, and key n maps to list index n - 1.
    /// </summary>
    internal class AttendeesFromExternalActivity : IUserCollection
    {
        internal AttendeesFromExternalActivity(List<ExternalCalendarActivityUser> atendees)
        {
            _atendees = atendees;

            if (_usersCache == null)
            {
                _usersCache = new Dictionary<int, IUser>();

            }

            int id = 1;
            foreach (ExternalCalendarActivityUser atend in atendees)
            {
                // Keys are only reserved here with a null value; the wrapper for each attendee is
                // created on first access.
                _usersCache.Add(id, null);
                id++;
            }
        }

        private readonly List<ExternalCalendarActivityUser> _atendees;
        private readonly Dictionary<int, IUser> _usersCache;


        /// <summary>
        /// Gets the count of cached users
        /// </summary>
        public int Count => _usersCache.Count;

        public IEnumerator<IUser> GetEnumerator()
        {
            return new UserCollectionEnumerator(GetUserAtIndex, _atendees.Count);
        }

        /// <summary>
        /// Gets the value indicating whether the collection has been allready loaded.
        /// </summary>
        public bool IsLoaded { get; private set; }


        /// <summary>
        /// Gets the user with the specified ID
        /// </summary>
        /// <param name="userInternalId">ID of the required user.</param>
        public IUser GetUser(int userInternalId)
        {
            // A key outside 1..count makes the dictionary indexer throw KeyNotFoundException; it
            // does not return null.
            if (_usersCache[userInternalId] == null)
            {
                CreateUser(userInternalId);
            }
            return _usersCache[userInternalId];
        }

        /// <summary>
        /// Gets the user at the specific index
        /// </summary>
        /// <param name="index">Index of the required user.</param>
        public IUser GetUserAtIndex(int index)
        {
            // Relies on the key order following insertion order, so index 0 maps to key 1 while no
            // entry has been removed.
            return GetUser(_usersCache.Keys.ElementAt(index));
        }

        /// <summary>
        /// Does pretty nothing, becasue the conllection is cached localy.
        /// </summary>
        public IEnumerable<int> LoadItems()
        {
            // Nothing is fetched here; the keys already exist from construction, and this only
            // sets IsLoaded.
            IsLoaded = true;
            return _usersCache.Keys;
        }

        public void AddUser(User user)
        {
            // The attendee list comes from the external event and cannot be edited through this
            // collection.
            throw new NotSupportedException();
        }

        public void RemoveUser(User user)
        {
            throw new NotSupportedException();
        }

        private void CreateUser(int userId)
        {
            // Converts the 1-based key back to the 0-based position in the attendee list.
            _usersCache[userId] = new ExternalActivityUserWrapper(_atendees[userId - 1]);
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }
    }
}
