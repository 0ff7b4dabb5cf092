/*
 * Selects user rows for a user collection by passing the shared collection base a data source, key
 * column and default SQL condition, chosen per constructor. The choices are all active users,
 * active members of a global distribution list, active users on an activity, or active users of a
 * group who also have a User_tabST row. Each condition fragment begins with and or AND, so
 * fragments are joined as plain string concatenation. Load turns a key into a User.
 */
using System.Collections.Generic;
using System.Linq;
using Ixritec.BusinessLayer.Activities;
using Ixritec.BusinessLayer.DistributionLists;
using Ixritec.BusinessLayer.Infrastructure;
using Ixritec.BusinessLayer.Infrastructure.Database.DbWrappers;

namespace Ixritec.BusinessLayer.Users
{
    public class UserCollection : BusinessObjectCollection<int, User>
    {
        private const string OnlyGlobalDistributionListMemberStatement = @"
         and DISTL_ID = @distlId";

        private const string OnlyEventUserStatement = @"
         and APP_ID = @appId";

        private const string OnlyGroupUsersStatement =
            @" AND
         User_tab.USR_ID in (select UserGroup.USR_ID
                      from UserGroup 
                     where UserGroup.GRP_ID = @grpId)";

        private const string OnlyUsersWithSTStatement =
            " AND exists (select 1 from User_tabST where User_tab.USR_ID = User_tabST.USR_ID)";

        private const string OnlyActiveUserStatement = @"
         and Active = 1";

        private const string DistributionListMemberDataSourceStatement =
            @"
         DistributionListMember
            join User_tab
              on User_tab.USR_ID = DistributionListMember.USR_ID";

        private const string EventUserDataSourceStatement =
            @"
         EventUser
            join User_tab
              on User_tab.USR_ID = EventUser.USR_ID";

        /// <summary>
        /// Only this constructor sets an order: by last name and then by first name, both
        /// ascending.
        /// </summary>
        public UserCollection()
            : base(
                primaryKeyFieldName: "USR_ID",
                dataSource: "User_tab",
                defaultConditionStatement: OnlyActiveUserStatement)
        {
            this.SetItemsOrder(new SortingDescription("User_tab.USR_LastName", SortingDirection.Ascending),
                new SortingDescription("User_tab.USR_FirstName", SortingDirection.Ascending));
        }

        /// <summary>
        /// The key is qualified with the table name because the joined data source holds USR_ID in
        /// both DistributionListMember and User_tab.
        /// </summary>
        internal UserCollection(GlobalDistributionList globalDistributionList)
            : base(primaryKeyFieldName: "DistributionListMember.USR_ID",
                dataSource: DistributionListMemberDataSourceStatement,
                defaultConditionStatement: OnlyGlobalDistributionListMemberStatement + OnlyActiveUserStatement,
                defaultConditionParameters: new DbIntParameter("distlId", globalDistributionList.DistributionListInternalId))
        {
        }

        internal UserCollection(NonCustomerActivity activity)
            : base(primaryKeyFieldName: "EventUser.USR_ID", dataSource: EventUserDataSourceStatement,
                defaultConditionStatement: OnlyEventUserStatement + OnlyActiveUserStatement,
                defaultConditionParameters: new DbIntParameter("appId", activity.ActivityInternalId))
        {
        }

        /// <summary>
        /// Resulting condition: the group subselect, then the exists test on User_tabST, then and
        /// Active = 1, all bound to the single grpId parameter.
        /// </summary>
        internal UserCollection(int customerGroupId)
            : base(primaryKeyFieldName: "User_tab.USR_ID", dataSource: "User_tab",
                defaultConditionStatement: OnlyGroupUsersStatement + OnlyUsersWithSTStatement + OnlyActiveUserStatement,
                defaultConditionParameters: new DbIntParameter("grpId", customerGroupId))
        {
        }

        public User GetUser(int userInternalId)
        {
            return GetObjectByInternalId(userInternalId);
        }

        public User GetUserAtIndex(int index)
        {
            return GetObjectAtIndex(index);
        }

        public IEnumerable<int> LoadItems(UserCollectionFilterBuilder filterBuilder)
        {
            // The cast picks the base overload, so the call does not resolve back to this method.
            return LoadItems((BusinessObjectCollectionFilterBuilder)filterBuilder);
        }

        /// <summary>
        /// Builds a fresh User for the key i each time it is called.
        /// </summary>
        protected override User Load(int i)
        {
            return new User(i);
        }
    }
}
