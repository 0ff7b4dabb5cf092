/*
 * Lists the users attending an activity and the users who may be chosen as attendees, filtering
 * both by search text with RegexFilter before wrapping them in a CollectionPresenter. The attendee
 * list is held by reference from the constructor, so ActivityAttendingUserCount follows changes
 * the owner makes to it. Available users are the current user's subordinates, loaded on the custom
 * task scheduler, with the current user placed first when not already among them.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using Ixritec.ApplicationLayer.Core;
using Ixritec.ApplicationLayer.Core.AyncSupport;
using Ixritec.ApplicationLayer.Core.Presenters;
using Ixritec.ApplicationLayer.Core.RegexFilters;
using Ixritec.ApplicationLayer.Users;
using BlUsers = Ixritec.BusinessLayer.Users;

namespace Ixritec.ApplicationLayer.Activities
{
	public class ActivityAttendingUsersPresenter
	{
		private readonly List<User> _attendees;

		internal ActivityAttendingUsersPresenter(List<User> attendees)
		{
			_attendees = attendees;
		}

		public int ActivityAttendingUserCount => _attendees.Count;

		public CollectionPresenter<User> GetAttendingUsers(string? searchText = null)
		{
			var regexFilter = new RegexFilter<User>();

			return new CollectionPresenter<User>(regexFilter.FilterCollection(searchText, _attendees));
		}

		public static async Task<CollectionPresenter<User>> GetAvailableUsersAsync(string? searchText = null)
		{
			List<User> users = new ();

			await CustomTaskScheduler.Schedule(() =>
				{
					BlUsers.UserCollection subordinates = new BlUsers.UserCollection();
					BlUsers.UserCollectionFilterBuilder subordinatesFilter = new BlUsers.UserCollectionFilterBuilder();
					subordinatesFilter.FilterSubordinatesOfUser(ApplicationSessionContext.Instance.CurrentUser.BlUser);

					subordinates.LoadItems(subordinatesFilter);
					foreach (var blUser in subordinates)
					{
						users.Add(new User(blUser));
					}

					// Contains relies on User's equality; when the current user is missing, it is
					// inserted at index 0.
					if (!users.Contains(ApplicationSessionContext.Instance.CurrentUser))
					{
						users.Insert(0, ApplicationSessionContext.Instance.CurrentUser);
					}
				});

			var regexFilter = new RegexFilter<User>();
			return new CollectionPresenter<User>(regexFilter.FilterCollection(searchText, users));
		}
	}
}
