/*
 * A distribution list shared by all users, with a read-only name and a member collection that is
 * built on the first access of Members and bound to this list.
 */
using System;
using Ixritec.BusinessLayer.Users;

namespace Ixritec.BusinessLayer.DistributionLists
{
    public class GlobalDistributionList : DistributionList
    {
        private readonly Lazy<UserCollection> _members;

        internal GlobalDistributionList(int distributionListInternalId)
            : base(distributionListInternalId)
        {
            this._members = new Lazy<UserCollection>(() => new UserCollection(this));
        }

        public string Name
        {
            get { return this.NameInternal; }
        }
        public UserCollection Members
        {
            get { return this._members.Value; }
        }

        public override DistributionListType Type
        {
            get { return DistributionListType.Global; }
        }
    }
}
