/*
 * Loads users from the business layer, wraps them in a cached presenter, and returns either that
 * presenter or a new filtered one for a search text. Each call records its search text so callers
 * can later check whether a text matches it.
 */
using System.Linq;
using System.Threading.Tasks;
using Ixritec.ApplicationLayer.Core.AyncSupport;
using Ixritec.ApplicationLayer.Core.Presenters;
using Ixritec.ApplicationLayer.Core.RegexFilters;
using Bl = Ixritec.BusinessLayer;

namespace Ixritec.ApplicationLayer.Users
{
    public class UserListPresenter
    {
        private CollectionPresenter<User> _collection;

        private string _lastSearchText;

        public async Task<CollectionPresenter<User>> GetUserCollectionAsync(string searchText = null)
        {
            // This is recorded before any loading, so it is updated even if the load throws.
            _lastSearchText = searchText;

            if (_collection == null)
            {
                // The load runs only while nothing is cached; later calls reuse the same
                // unfiltered list.
                await CustomTaskScheduler.Schedule(() =>
                {
                    var userCollection = new Bl.Users.UserCollection();
                    userCollection.LoadItems();

                    var users = userCollection.Select(user => new Users.User(user)).ToList();

                    _collection = new CollectionPresenter<User>(users);
                });
            }

            if (!string.IsNullOrWhiteSpace(searchText))
            {
                var filter = new RegexFilter<User>();
                // Each search builds a new presenter, so the cached full list is never narrowed.
                // Null, empty or whitespace text skips this and returns the cache.
                return new CollectionPresenter<User>(filter.FilterCollection(searchText, _collection));
            }

            return _collection;
        }

        public bool CompareFilterSettings(string searchText)
        {
            // Plain string equality: null matches only null, and case matters.
            return _lastSearchText == searchText;
        }
    }
}
