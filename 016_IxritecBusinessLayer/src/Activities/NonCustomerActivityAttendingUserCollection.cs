/*
 * Keeps the users attending a non-customer activity in memory, keyed by each user's internal id.
 * Init must run first: it fills the dictionary from a UserCollection built for the activity. Until
 * then, lookups, add, remove and count throw InvalidOperationException.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Ixritec.BusinessLayer.Users;

namespace Ixritec.BusinessLayer.Activities {
	public class NonCustomerActivityAttendingUserCollection : IEnumerable<User> {
		private readonly NonCustomerActivity _activity;
		private readonly User _user;
		/// <summary>
		/// Null until Init runs. Because keys are UserInternalId, each user appears at most once.
		/// </summary>
		private Dictionary<int, User> _allActivityAttendingItems;

		internal NonCustomerActivityAttendingUserCollection( NonCustomerActivity activity ) {
			_activity = activity;
		}

		internal IEnumerable<User> AllActivityAttendingItems => _allActivityAttendingItems.Values;

		public bool IsLoaded { get; private set; }

		/// <summary>
		/// Returns null when no attending user has that id. Keys are the ids, so SingleOrDefault
		/// never sees two matches.
		/// </summary>
		public User GetAttendingUser( int userInternalId ) {
			if ( _allActivityAttendingItems == null ) {
				throw new System.InvalidOperationException();
			}

			return _allActivityAttendingItems.Values.SingleOrDefault( x => x.UserInternalId == userInternalId );
		}

		/// <summary>
		/// ElementAtOrDefault yields null past the end, so with three users, index 3 throws
		/// InvalidOperationException instead of returning null.
		/// </summary>
		public User GetAttendingUserAtIndex( int index ) {
			if ( _allActivityAttendingItems == null ) {
				throw new System.InvalidOperationException();
			}

			var result = _allActivityAttendingItems.Values.ElementAtOrDefault( index );

			if ( result == null ) {
				throw new System.InvalidOperationException();
			}

			return result;
		}

		/// <summary>
		/// Only sets the flag and returns the ids of users already held; it reads nothing itself.
		/// </summary>
		public IEnumerable<int> LoadItems() {
			IsLoaded = true;

			return _allActivityAttendingItems.Values.Select( x => x.UserInternalId );
		}

		/// <summary>
		/// A user whose id is already present is ignored, and removing an absent user likewise does
		/// nothing.
		/// </summary>
		public void AddNewAttendingUser( User user ) {
			if ( _allActivityAttendingItems == null ) {
				throw new System.InvalidOperationException();
			}

			if ( !_allActivityAttendingItems.ContainsKey( user.UserInternalId ) ) {
				_allActivityAttendingItems.Add( user.UserInternalId, user );
			}
		}

		public void RemoveAttendingUser( User user ) {
			if ( _allActivityAttendingItems == null ) {
				throw new System.InvalidOperationException();
			}

			if ( _allActivityAttendingItems.ContainsKey( user.UserInternalId ) ) {
				_allActivityAttendingItems.Remove( user.UserInternalId );
			}
		}

		public int Count() {
			if ( _allActivityAttendingItems == null ) {
				throw new System.InvalidOperationException();
			}

			return _allActivityAttendingItems.Count;
		}

		#region IEnumerable<User>

		public IEnumerator<User> GetEnumerator() {
			return _allActivityAttendingItems.Values.GetEnumerator();
		}

		IEnumerator IEnumerable.GetEnumerator() {
			return GetEnumerator();
		}

		#endregion

		#region

		/// <summary>
		/// Dictionary.Add throws ArgumentException if the loaded collection yields two users with
		/// the same UserInternalId.
		/// </summary>
		internal void Init() {
			_allActivityAttendingItems = new Dictionary<int, User>();

			var userCollection = new UserCollection( _activity );
			userCollection.LoadItems();

			foreach ( var user in userCollection ) {
				_allActivityAttendingItems.Add( user.UserInternalId, user );
			}
		}

		#endregion
	}
}
