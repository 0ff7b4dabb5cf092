/*
 * The users belonging to one distribution list, read as USR_ID values from DistributionListMember
 * and loaded as User objects. The only default condition ties the query to the parent list id,
 * which a new list sets through SetParentId after its first insert. Adding and removing members
 * changes only the collection; the rows are written when the list is saved.
 */
using Ixritec.BusinessLayer.Infrastructure;
using Ixritec.BusinessLayer.Infrastructure.Database.DbWrappers;
using Ixritec.BusinessLayer.Users;

namespace Ixritec.BusinessLayer.DistributionLists
{
    public class PersonalDistributionListMembersCollection : BusinessObjectCollection<int, User>
    {
        private const string DataSourceStatement = @"
         DistributionListMember";

        private const string OnlyDistributionListStatement = @"
         and DISTL_ID = @distributionListId";

        internal PersonalDistributionListMembersCollection(int? distributionListId = null)
            : base(@"USR_ID", DataSourceStatement)
        {
            this.SetParentId(distributionListId);
        }

        public User GetDistributionListMember(int userInternalId)
        {
            return this.GetObjectByInternalId(userInternalId);
        }

        public User GetDistributionListMemberAtIndex(int index)
        {
            return this.GetObjectAtIndex(index);
        }

        public void AddMember(User member)
        {
            this.InsertItem(member);
        }

        public void RemoveMember(User member)
        {
            this.DeleteItem(member);
        }

        internal void SetParentId(int? distributionId)
        {
            // Clearing first keeps a single DISTL_ID condition when the id changes, for example
            // from null to the newly generated id.
            this.ClearDefaultCondition();
            this.AddDefaultCondition(OnlyDistributionListStatement, new DbIntParameter("distributionListId", distributionId));
        }

        protected override User Load(int primaryKey)
        {
            return new User(primaryKey);
        }
    }
}
