/*
 * Queries the business layer for users matched by the synchronized-user filter: one method reports
 * whether any exist, and the other wraps the first match as a User. Both build the same filter and
 * run the collection load inside a delegate passed to CustomTaskScheduler.Schedule. The outcome is
 * captured in a local variable that is read after the await.
 */
using System.Threading.Tasks;

using Ixritec.ApplicationLayer.Core.AyncSupport;
using Ixritec.BusinessLayer.Users;

namespace Ixritec.ApplicationLayer.Users
{
    internal class UserRepository
    {
        internal async Task<bool> HasAnySynchronizedUser()
        {
            var filter = new UserCollectionFilterBuilder();

            filter.FilterSynchronizedUser();

            bool hasSynchronizedUser = false;

            await CustomTaskScheduler.Schedule(() =>
            {
                var userList = new UserCollection();

                userList.LoadItems(filter);

                hasSynchronizedUser = userList.Count > 0;
            });

            return hasSynchronizedUser;
        }

        internal async Task<User> GetSynchronizedUser()
        {
            var filter = new UserCollectionFilterBuilder();

            filter.FilterSynchronizedUser();

            User result = null;

            await CustomTaskScheduler.Schedule(() =>
            {
                var userList = new UserCollection();

                userList.LoadItems(filter);

                // Index 0 is the first match; a null from GetUserAtIndex leaves the result null.
                var resultBusinessObject = userList.GetUserAtIndex(0);

                if (null != resultBusinessObject)
                {
                    result = new User(resultBusinessObject);
                }                
            });
            
            return result;
        }
    }
}
